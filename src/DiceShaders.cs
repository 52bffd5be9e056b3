using UnityEngine;

/// <summary>
/// Scene singleton holding the die surface materials, normal textures, marbling patterns and frame
/// materials. A null normal texture means smooth.
/// </summary>
public class DiceShaders : MonoBehaviour
{
    private static DiceShaders _instance;
    public static DiceShaders instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<DiceShaders>().GetComponent<DiceShaders>();
            return _instance;
        }
    }

    /// <summary>
    /// One base material per DieShaderType, in the enum's order.
    /// </summary>
    public Material[] shaderMaterials;
    public Texture[] diceNormalTextures;
    public Texture[] marblingPatterns;
    /// <summary>
    /// Indexed by DieFrameMaterial; entry 0 (Match) is never read, and the other names equal the
    /// enum's names.
    /// </summary>
    public Material[] secondaryMaterials;

    /// <summary>
    /// Returns a new material for a die, so the caller may recolour it.
    /// </summary>
    public static Material GetMat(DieShaderType shader, bool metallic, float smoothness, int normalTexture, int marblePattern)
    {
        Material m = new Material(instance.shaderMaterials[(int)shader]);
        m.SetFloat("_Metallic", metallic ? 1f : 0f);
        m.SetFloat("_Glossiness", smoothness);
        m.SetTexture("_BumpMap", instance.diceNormalTextures[normalTexture]);
        m.SetTexture("_MainTex", instance.marblingPatterns[marblePattern]);
        if (shader == DieShaderType.Magic)
        {
            m.SetTexture("_ParallaxMap", instance.marblingPatterns[marblePattern]);
        }
        return m;
    }

    public static Material GetSecondaryMat(int frameMatIndex)
    {
        return instance.secondaryMaterials[frameMatIndex];
    }

    public string GetNormalTexName(int i)
    {
        if (diceNormalTextures[i] == null)
            return "Smooth";
        return diceNormalTextures[i].name;
    }

    /// <summary>
    /// An unknown name gives 0.
    /// </summary>
    public int indexOfNormalTex(string n)
    {
        for (int i = 0; i < diceNormalTextures.Length; i++)
        {
            if (GetNormalTexName(i) == n)
                return i;
        }
        return 0;
    }

    /// <summary>
    /// An unknown name gives 0.
    /// </summary>
    public int indexOfMarbleTex(string n)
    {
        for (int i = 0; i < marblingPatterns.Length; i++)
        {
            if (marblingPatterns[i].name == n)
                return i;
        }
        return 0;
    }
}
