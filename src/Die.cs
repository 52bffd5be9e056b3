/*
 * Stores one die's definition as a Unity asset: face count and values, label, prefab and scale,
 * surface shader, colours, marbling, face text style, roll hotkey and a small physical bias. Init
 * resets a die to numbered defaults, RandomAppearance and RandomiseColor give it a random look,
 * and CopyFrom or CopyStyleFrom copy everything or only the look from another die.
 * MakeDiceCharacterBias turns the current settings into a repeatable weighting vector, and
 * CacheMaterial builds the runtime material from the surface and colour fields.
 */
using UnityEngine;

[CreateAssetMenu]
public class Die : ScriptableObject
{
    public string localPath = "";

    /// <summary>
    /// Number of faces in use; an edit copy's faces array is longer, so MakeDiceCharacterBias loops
    /// to faceCount rather than faces.Length.
    /// </summary>
    public int faceCount;
    public int maxValue;

    public string label;
    public GameObject diePrefab;

    public float dieScale = 1f;
    public float stretch = 1f;

    public bool useSharpEdgeModel;

    public DieShaderType surface_shader;
    public bool surface_metallic = false;
    public float surface_smoothness = 0.75f;
    public int surface_normalTexture = 0;
    public DieFrameMaterial frameMat;

    public Color dieColor = Color.gray;
    public Color dieColorB = Color.gray;

    public float marbleContrastValue = 1f;
    public int marblePattern = 0;

    public int faceFont = 0;
    public string externalFont = "";

    public Color faceValueColor = Color.white;
    public Color highlightedFaceValueColor = Color.yellow;

    public float facesScale = 1f;
    public float facesSpin = 0f;

    public bool hasCharacterBias = false;

    public KeyCode rollHotkey = KeyCode.None;

    public DieFaceData[] faces;

    [System.NonSerialized]
    public Sprite iconSprite;
    /// <summary>
    /// Runtime-only values that are not saved with the asset.
    /// </summary>
    [System.NonSerialized]
    public Material cachedMaterial;

    public void Init(GameObject prefabObject, int newFaces, bool randomiseAppearance = true)
    {
        // Cleared so no material built from the previous settings stays attached to the reset die.
        cachedMaterial = null;

        faceCount = newFaces;
        maxValue = newFaces;
        localPath = "";
        label = "d" + newFaces;
        // A null prefab keeps whatever prefab the die already had; Init(prefab, 20) gives
        // faceCount and maxValue 20 and the label d20.
        if(prefabObject != null)
            diePrefab = prefabObject;
        dieScale = 1f;
        stretch = 1f;

        useSharpEdgeModel = false;
        // With randomiseAppearance false, the surface, colour, marbling, frame and face colour
        // fields keep their current values, as does weighting.
        if (randomiseAppearance)
            RandomAppearance();

        faceFont = 0;
        externalFont = "";
        facesScale = 1f;
        facesSpin = 0f;
        hasCharacterBias = false;

        rollHotkey = KeyCode.None;

        faces = new DieFaceData[newFaces];
        for(int i = 0; i < newFaces; i++)
        {
            // Face index i gets value i + 1, so faces run from 1 to newFaces.
            faces[i] = DieFaceData.NewFace(i + 1);
        }
    }

    public void CopyFrom(Die copySource, bool initForEdit = false)
    {
        // Material is a reference type, so both dice share one material object until either calls
        // CacheMaterial.
        cachedMaterial = copySource.cachedMaterial;

        faceCount = copySource.faceCount;
        maxValue = copySource.maxValue;
        localPath = copySource.localPath;

        label = copySource.label;
        diePrefab = copySource.diePrefab;

        dieScale = copySource.dieScale;
        stretch = copySource.stretch;

        useSharpEdgeModel = copySource.useSharpEdgeModel;

        surface_shader = copySource.surface_shader;
        surface_metallic = copySource.surface_metallic;
        surface_smoothness = copySource.surface_smoothness;
        surface_normalTexture = copySource.surface_normalTexture;
        frameMat = copySource.frameMat;

        dieColor = copySource.dieColor;
        dieColorB = copySource.dieColorB;
        marbleContrastValue = copySource.marbleContrastValue;
        marblePattern = copySource.marblePattern;

        faceFont = copySource.faceFont;
        externalFont = copySource.externalFont;
        faceValueColor = copySource.faceValueColor;
        highlightedFaceValueColor = copySource.highlightedFaceValueColor;
        facesScale = copySource.facesScale;
        facesSpin = copySource.facesSpin;

        hasCharacterBias = copySource.hasCharacterBias;
        weighting = copySource.weighting;

        rollHotkey = copySource.rollHotkey;

        if (!initForEdit)
        {
            faces = new DieFaceData[copySource.faces.Length];
        }
        else
        {
            // An edit copy gets a fixed buffer of 240 faces, so the source must have no more than
            // 240; slots past the source's faces get fresh numbered faces, e.g. a six-sided source
            // leaves slots 6 to 239 holding values 7 to 240.
            faces = new DieFaceData[240];
            for (int i = copySource.faces.Length; i < faces.Length; i++)
            {
                faces[i] = DieFaceData.NewFace(i + 1);
            }
        }
        // Each face is copied into a new DieFaceData, so the two dice never share face objects.
        for (int i = 0; i < copySource.faces.Length; i++)
        {
            faces[i] = new DieFaceData();
            faces[i].CopyFrom(copySource.faces[i]);
        }
    }

    /// <summary>
    /// Copies only the look; counts, values, label, prefab, scale, stretch, bias, weighting and
    /// hotkey stay, and cachedMaterial keeps the old look until CacheMaterial runs.
    /// </summary>
    public void CopyStyleFrom(Die copySource)
    {
        useSharpEdgeModel = copySource.useSharpEdgeModel;

        surface_shader = copySource.surface_shader;
        surface_metallic = copySource.surface_metallic;
        surface_smoothness = copySource.surface_smoothness;
        surface_normalTexture = copySource.surface_normalTexture;
        frameMat = copySource.frameMat;

        dieColor = copySource.dieColor;
        dieColorB = copySource.dieColorB;
        marbleContrastValue = copySource.marbleContrastValue;
        marblePattern = copySource.marblePattern;

        faceFont = copySource.faceFont;
        externalFont = copySource.externalFont;
        faceValueColor = copySource.faceValueColor;
        highlightedFaceValueColor = copySource.highlightedFaceValueColor;
        facesScale = copySource.facesScale;
        facesSpin = copySource.facesSpin;
    }

    /// <summary>
    /// Offset produced by MakeDiceCharacterBias, zero until that runs; CopyFrom carries it over and
    /// Init leaves it alone.
    /// </summary>
    public Vector3 weighting = Vector3.zero;

    public void RandomAppearance()
    {
        RandomiseColor();

        useSharpEdgeModel = (Random.value >= 0.5f);
        
        int shader = Random.Range(-1,5);
        // Case -1 is a high-gloss look that uses the normal texture named Stone instead of a
        // random one.
        if(shader == -1)
        {
            surface_shader = DieShaderType.Standard;
            surface_smoothness = 0.9f + Random.Range(-0.05f, 0.05f);
            surface_metallic = false;
            surface_normalTexture = DiceShaders.instance.indexOfNormalTex("Stone");
        }
        if (shader == 0)
        {
            surface_shader = DieShaderType.Standard;
            surface_smoothness = 0.75f + Random.Range(-0.1f, 0.1f);
            surface_metallic = false;
            // Integer Random.Range excludes its upper bound, so with ten normal textures this
            // picks 0 to 7 and never the last two entries.
            surface_normalTexture = Random.Range(0, DiceShaders.instance.diceNormalTextures.Length - 2);//minus the shatter and foam
        }
        if (shader == 1)
        {
            surface_shader = DieShaderType.Standard;
            surface_smoothness = 0.36f + Random.Range(0f, 0.15f);
            surface_metallic = true;
            surface_normalTexture = Random.Range(0, DiceShaders.instance.diceNormalTextures.Length - 2);
        }
        if(shader == 2)
        {
            surface_shader = DieShaderType.Standard;
            surface_smoothness = 0.7f + Random.Range(0f,0.25f);
            surface_metallic = true;
            surface_normalTexture = Random.Range(0, DiceShaders.instance.diceNormalTextures.Length - 2);
        }
        if (shader == 3)
        {
            surface_shader = DieShaderType.Standard;
            surface_smoothness = 0.517f + Random.Range(-0.1f,0.1f);
            surface_metallic = false;
            surface_normalTexture = Random.Range(0, DiceShaders.instance.diceNormalTextures.Length - 2);
        }
        if (shader == 4)
        {
            surface_shader = DieShaderType.Standard;
            surface_smoothness = 0.046f + Random.Range(0f, 0.1f);
            surface_metallic = false;
            surface_normalTexture = Random.Range(0, DiceShaders.instance.diceNormalTextures.Length - 2);
        }
        if (shader == 5)
        {
            surface_shader = DieShaderType.Glitter;
            surface_smoothness = 0.68f + Random.Range(-0.1f, 0.1f);
            surface_metallic = false;
            surface_normalTexture = Random.Range(0, DiceShaders.instance.diceNormalTextures.Length - 2);
        }
        if (shader == 6)
        {
            surface_shader = DieShaderType.Clear;
            surface_smoothness = 1f - Random.Range(0f, 0.1f);
            surface_metallic = false;
            surface_normalTexture = Random.Range(0, DiceShaders.instance.diceNormalTextures.Length - 2);
        }
        if (shader == 7)
        {
            surface_shader = DieShaderType.Magic;
            surface_smoothness = 0.517f + Random.Range(-0.1f,0.1f);
            surface_metallic = false;
            surface_normalTexture = Random.Range(0, DiceShaders.instance.diceNormalTextures.Length - 2);
        }
        if (shader == 8)
        {
            surface_shader = DieShaderType.Glow;
            surface_smoothness = 0.517f + Random.Range(-0.1f, 0.1f);
            surface_metallic = false;
            surface_normalTexture = Random.Range(0, DiceShaders.instance.diceNormalTextures.Length - 2);
        }
    }

    public void RandomiseColor()
    {
        // The second hue sits up to 0.3 further round the colour wheel and is wrapped back below
        // 1.
        float hue = Random.value;

        dieColor = Color.HSVToRGB(hue, Random.Range(0.5f, 1f),Random.Range(0.6f, 1f));

        float hueB = hue + Random.Range(0f, 0.3f);

        // midHue is averaged before hueB wraps, so it stays between the two hues: hue 0.9 and hueB
        // 1.1 give midHue 1.0 and hueB 0.1.
        float midHue = (hue + hueB) * 0.5f;
        if (midHue > 1f)
            midHue--;
        if (hueB > 1f)
            hueB--;

        // A value range of 0.3 to 0.7 makes the second colour tend darker than dieColor's 0.6 to
        // 1.
        dieColorB = Color.HSVToRGB(hueB, Random.Range(0.5f, 1f), Random.Range(0.3f, 0.7f));
        marbleContrastValue = Random.Range(1f, 3f);
        marblePattern = Random.Range(0, DiceShaders.instance.marblingPatterns.Length);

        frameMat = (DieFrameMaterial)(Random.Range(0, 7));

        // On average one die in four gets a single colour.
        if (Random.value < 0.25f)
            dieColorB = dieColor;

        dieColor .a= 1f;
        dieColorB.a = 1f;

        faceValueColor = Color.white;
        // The highlight hue is half a turn from midHue, wrapped into range: hue 0.2 and hueB 0.4
        // give midHue 0.3 and highlight hue 0.8.
        if (midHue + 0.5f > 1f)
            midHue--;
        highlightedFaceValueColor = Color.HSVToRGB(midHue + 0.5f, 1f ,1f);
    }

    public void MakeDiceCharacterBias()
    {
        // The seed comes only from the die's settings, so identical dice always get the same
        // weighting; label must be non-null and faces must hold at least faceCount entries.
        int fakeSeed = 0;

        fakeSeed -= label.Length * 13;
        fakeSeed += faceCount * 29;
        fakeSeed -= Mathf.RoundToInt(dieScale * 123);
        if (useSharpEdgeModel)
            fakeSeed++;
        fakeSeed += faceFont * 7;
        fakeSeed += Mathf.RoundToInt(dieColor.r * 371);
        fakeSeed += Mathf.RoundToInt(dieColorB.r * 547);
        fakeSeed -= Mathf.RoundToInt(dieColor.g * 37);
        fakeSeed -= Mathf.RoundToInt(dieColorB.g * 54);
        fakeSeed += Mathf.RoundToInt(dieColor.b * 3715);
        fakeSeed += Mathf.RoundToInt(dieColorB.b * 5479);
        fakeSeed -= Mathf.RoundToInt(marbleContrastValue * 69);
        fakeSeed += marblePattern * 2;
        fakeSeed += -3;
        fakeSeed += (int)surface_shader * 3;
        // Smoothness counts in steps of one eighth: 0.75 rounds to 6 and adds 18.
        fakeSeed += Mathf.RoundToInt(surface_smoothness * 8) * 3;
        if (surface_metallic)
            fakeSeed -= 67;
        fakeSeed += surface_normalTexture * 2;
        // Each face term is multiplied by its index, so the first face adds nothing; a Number face
        // at index 2 with value 3 adds 2 * 3 * 15 = 90.
        for (int i = 0; i < faceCount; i++)
        {
            if(faces[i].valueType == FaceValueType.Number)
            {
                fakeSeed += i * faces[i].faceValue    * (13 + i);
            }
            else if (faces[i].valueType == FaceValueType.RandomRange)
            {
                fakeSeed += i * (faces[i].maxValue + faces[i].minValue)*(2 + i);
            }
            else if (faces[i].valueType == FaceValueType.Reroll)
            {
                fakeSeed += i * (5 + i);
            }
            else if (faces[i].valueType == FaceValueType.String)
            {
                fakeSeed += i * faces[i].stringValue.Length * (18 + i);
            }
        }

        // The global random state is saved and restored around the seeded draws, so other code's
        // random sequence carries on undisturbed.
        Random.State cachedState = Random.state;

        Random.InitState(fakeSeed);
        // Rotating the up vector by a uniform random rotation gives a random direction; its length
        // is then set between 0 and 0.0008.
        weighting = Random.rotationUniform * Vector3.up;
        weighting = weighting.normalized * Random.Range(0f, 0.0008f);

        Random.state = cachedState;
    }

    public void CacheMaterial()
    {
        // Fields are read at call time, so later changes to the surface or colours reach the
        // material only when this runs again.
        cachedMaterial = DiceShaders.GetMat(surface_shader, surface_metallic, surface_smoothness, surface_normalTexture, marblePattern);
        cachedMaterial.color = dieColor;
        cachedMaterial.SetColor("_ColorB", dieColorB);
        cachedMaterial.SetFloat("_MarbleContrast", marbleContrastValue);
    }

    /// <summary>
    /// Comparison for sorting dice by label through HelperFuncs.AlphanumericSort; a null on either
    /// side counts as equal.
    /// </summary>
    public static int HotbarSort(Die x, Die y)
    {
        if (x == null || y == null)
        {
            return 0;
        }

        return HelperFuncs.AlphanumericSort(x.label, y.label);
    }

    public void SetRandomRange(int min, int max)
    {
        // Every face becomes a min-to-max random range and the label follows max, e.g. (1, 100)
        // gives d100; the number of faces and faceCount are unchanged.
        label = "d" + max;
        for(int i = 0; i < faces.Length; i++)
        {
            faces[i] = DieFaceData.NewFace(min, max);
        }
    }

    public void SetString(string s)
    {
        label = s;
        for(int i = 0; i < faces.Length; i++)
        {
            faces[i] = DieFaceData.NewFace(s);
        }

        SetStretchToFitCharacterCount(s.Length);
    }

    /// <summary>
    /// stretch grows by 0.28 per character, floored at 1 and capped at 4: 3 characters give 1, 5
    /// give 1.4, 12 give 3.36 halved to 1.68. facesScale is multiplied, so each call over ten
    /// characters halves it again.
    /// </summary>
    public void SetStretchToFitCharacterCount(int count)
    {
        stretch = Mathf.Max(count * 0.28f, 1f);
        if(count > 10)
        {
            stretch *= 0.5f;
            facesScale *= 0.5f;
        }
        stretch = Mathf.Min(stretch, 4f);
    }
}
