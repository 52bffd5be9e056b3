using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene singleton playing the face visual effects. Each effect is a prefab named after the effect;
/// a cued effect lives for effectDuration seconds.
/// </summary>
public class DiceVFX : MonoBehaviour
{
    private static DiceVFX _instance;
    public static DiceVFX instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<DiceVFX>().GetComponent<DiceVFX>();
            return _instance;
        }
    }

    public GameObject[] effectPrefabs;
    public float effectDuration = 2f;

    /// <summary>
    /// Effect names in menu order; the first entry is the empty string for "no effect".
    /// </summary>
    public static List<string> faceVFXNames = new List<string>() { "" };

    private static List<GameObject> activeVFX = new List<GameObject>();
    private static List<float> activeVFXEndTimes = new List<float>();

    void Awake()
    {
        faceVFXNames = new List<string>();
        faceVFXNames.Add("");
        for (int i = 0; i < effectPrefabs.Length; i++)
        {
            faceVFXNames.Add(effectPrefabs[i].name);
        }
    }

    /// <summary>
    /// Plays the named effect at the face, carried along by the die. An empty or unknown name
    /// plays nothing.
    /// </summary>
    public void CueVFX(string vfxName, Transform die, Transform face)
    {
        for (int i = 0; i < effectPrefabs.Length; i++)
        {
            if (effectPrefabs[i].name == vfxName)
            {
                GameObject fx = Instantiate(effectPrefabs[i]);
                fx.transform.position = face.position;
                fx.transform.rotation = face.rotation;
                fx.transform.SetParent(die, true);
                activeVFX.Add(fx);
                activeVFXEndTimes.Add(Time.time + effectDuration);
                return;
            }
        }
    }

    void Update()
    {
        // An effect goes when its time is up, or earlier with its die.
        for (int i = activeVFX.Count - 1; i >= 0; i--)
        {
            if (activeVFX[i] == null || Time.time >= activeVFXEndTimes[i])
            {
                if (activeVFX[i] != null)
                    Destroy(activeVFX[i]);
                activeVFX.RemoveAt(i);
                activeVFXEndTimes.RemoveAt(i);
            }
        }
    }

    public static bool VFXActive()
    {
        return activeVFX.Count > 0;
    }

    public static void ClearVFX()
    {
        for (int i = 0; i < activeVFX.Count; i++)
        {
            if (activeVFX[i] != null)
                Destroy(activeVFX[i]);
        }
        activeVFX.Clear();
        activeVFXEndTimes.Clear();
    }
}
