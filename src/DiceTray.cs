using UnityEngine;

/// <summary>
/// Scene singleton for the dice tray; HotbarIconGen switches its light and reflection probe off
/// while it renders icons.
/// </summary>
public class DiceTray : MonoBehaviour
{
    private static DiceTray _instance;
    public static DiceTray instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<DiceTray>().GetComponent<DiceTray>();
            return _instance;
        }
    }

    public Light light;
    public ReflectionProbe reflectionProbe;
}
