/*
 * Runs a die editor screen: InitEditDie copies a Die into the static working copy editDie and
 * spawns its prefab as editObj under this transform, and the public handlers, wired to buttons,
 * sliders and fields, each change one property on editDie. A handler then pushes the change to
 * editObj's materials, meshes, scale or faces and refreshes the controls through UpdateUI. The
 * rows listing the faces are rebuilt by UpdateFaceUI. Most handlers read editDie without a null
 * check, and UpdateUI reads editObj without one, so InitEditDie must run before them. Each frame,
 * Update turns this transform by mouse drag and eases it toward a target that RotateToFace can set
 * so an edited face turns toward the main camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using NativeGalleryNamespace;

/// <summary>
/// Per-screen editor state that other code reads, such as the working die, its model and the copied
/// style, is kept in static fields, so it is shared by every DieEdit.
/// </summary>
public class DieEdit : MonoBehaviour {
        
    /// <summary>
    /// Serializable so that Unity can show the dieShapeSets array in the inspector; nothing in this
    /// class reads its fields.
    /// </summary>
    [System.Serializable]
    public class DieShapeSet
    {
        public DieShape[] diePrefabs;
        /// <summary>
        /// Both bounds default to -1.
        /// </summary>
        public int minFaceCount = -1; //-1 means no max face count
        public int maxFaceCount = -1;
    }

    static private DieEdit _instance;
    static public DieEdit instance
    {
        get
        {
            // Looked up only on first use and cached; if no DieEdit is found, FindObjectOfType
            // returns null and the GetComponent call throws.
            if( _instance == null )
            {
                _instance = FindObjectOfType<DieEdit>().GetComponent<DieEdit>();
            }

            return _instance;
        }
    }

    // *********************************** LevelData
    public GameObject panelAboveDieProperties;
    public RectTransform saveButtonsPanelRect;

    public GameObject diePropertiesPanel; // = properties panel in design
    public RectTransform diePropertiesRect;
    public RectTransform facePropertiesRect;
    public GameObject showDiePropertiesButton;
    public GameObject showFacePropertiesButton;
    public GameObject showDiePreviewButton;

    /// <summary>
    /// Index into ShapeList.shapes of the current shape; set by InitEditDie and SelectShape, and
    /// read by UpdateUI for the shape name and whether it stretches.
    /// </summary>
    int prefabIndex;
    /// <summary>
    /// "die" and "faces" pick a panel in UpdateEditPanels; any other value, such as "diepreview",
    /// takes the preview branch.
    /// </summary>
    string currentPanel = "die";

    /// <summary>
    /// A separate copy made in InitEditDie, so edits land here and not on sourceDie.
    /// </summary>
    public static Die editDie; // = data
    public static DieObject editObj; // = object of data

    // *unique to DieEdit

    public static Die styleCopyDie;
    /// <summary>
    /// Records whether the model had a secondary frame mesh when the style was copied.
    /// </summary>
    public static bool copiedStyleIsFramed;

    // die properties
    public Text dieCharacterButtonText;
    public Text hotkeyText;

    public Text metallicityButtonText;
    public Slider smoothnessSlider;
    public GameObject metallicityPanel;
    public GameObject marblingPatternPanel;
    public Text marblingPatternText;

    public Slider stretchSlider;
    public Slider sizeSlider;
    public Slider facesSizeSlider;
    public Slider facesSpinSlider;
    public InputField labelInputField;

    public NewColorPanel dieColorSelectorNew;
    /// <summary>
    /// True when the die's two colours match; it sets the two-colour toggle and whether the
    /// contrast and marbling controls are shown.
    /// </summary>
    bool oneColorDie = false;

    public GameObject dieContrastStuff;
    public Slider dieContrastSlider;

    bool oneColorFaces = false;
    public NewColorPanel faceColorSelectorNew;

    // die properties text
    public Text shapeText;
    public Text shaderText;
    public Text normalTextureText;
    public Text secondaryMatText;
    public Text fontText;
    public Text smoothLabelText;
    public Text sizeLabelText;
    public Text facesizeLabelText;
    public Text facespinLabelText;
    public Text stretchLabelText;

    public GameObject stretchPanel;
    public GameObject secondaryMatPanel;
    public GameObject edgesPanel;
    public Text edgesLabelText;

    public static bool isEditing;
    public static bool isEditingNewDie;

    public GameObject saveAsCopyButton;

    /// <summary>
    /// One flag per face, sized in InitEditDie from editDie.faces.
    /// </summary>
    public static bool[] facesShowMore;

    public static Die sourceDie;

    public GameObject faceSetupUIPrefab;
    /// <summary>
    /// Rows parallel to editDie.faces: row i shows face i and is updated by the per-face handlers
    /// with the same index.
    /// </summary>
    List< FaceSetupReferences > faceUIs;
    public Transform faceSetupListHolder;

    /// <summary>
    /// Zero-based face index remembered by BeginChooseImage until SelectImage applies the chosen
    /// image.
    /// </summary>
    int targetFaceIndexForImageSelect;

    /// <summary>
    /// Target Euler angles for this transform; dragging and RotateToFace set it, and Update eases
    /// toward it.
    /// </summary>
    Vector3 rot = Vector3.zero;
    
    /// <summary>
    /// Makes the first frame of a drag turn nothing, so axis movement from that frame is ignored.
    /// </summary>
    bool waitAFrameToDrag = true;
    bool dragRotatingDie = false;

    /// <summary>
    /// Update eases the model's local rotation toward this; nothing here assigns it, so the model
    /// settles at identity.
    /// </summary>
    Quaternion instanceTargetRot = Quaternion.identity;

    /// <summary>
    /// Helper transform created on first use by RotateToFace and kept for later calls.
    /// </summary>
    Transform rotHelper;

    public DieShapeSet[] dieShapeSets;

    void Start()
    {
        // Lays out the panels now and again on every display size change.
        UpdateEditPanels();

        UIStuff.instance.displaySizeChange.AddListener( delegate() {
            UpdateEditPanels();
        });
    }

    public bool hasCopiedStyle()
    {
        return styleCopyDie != null;
    }

    public void StyleCopy()
    {
        // Replaces any earlier copied style with a fresh Die that holds only the working die's
        // style.
        styleCopyDie = ScriptableObject.CreateInstance<Die>();
        styleCopyDie.CopyStyleFrom( editDie );

        copiedStyleIsFramed = false;
        // The framed flag comes from the live model, so it stays false when no model exists.
        if( editObj && editObj.dieShape.secondaryDieMeshFilter != null )
        {
            copiedStyleIsFramed = true;
        }
    }

    public void StylePaste()
    {
        StylePaste( editDie );
    }

    public void StylePaste( Die dieToPasteInto )
    {
        // Pasting before any copy does nothing.
        if( styleCopyDie == null )
        {
            return;
        }

        dieToPasteInto.CopyStyleFrom( styleCopyDie );

        // Only the working die gets its UI flags, model and controls refreshed; any other die just
        // receives the style data.
        if( dieToPasteInto == editDie )
        {
            oneColorDie = false;
            // The one-colour flags are recomputed because the pasted colours may differ from the
            // old ones.
            if( dieToPasteInto.dieColor == dieToPasteInto.dieColorB )
            {
                oneColorDie = true;
            }

            oneColorFaces = false;
            if( dieToPasteInto.faceValueColor == dieToPasteInto.highlightedFaceValueColor )
            {
                oneColorFaces = true;
            }

            metallicityPanel.SetActive( (dieToPasteInto.surface_shader != DieShaderType.Clear) );

            // The model is spawned again because the pasted style can change its materials and
            // meshes.
            InstantiateDiceModel();
            UpdateUI();
        }
    }

    public void StyleRandom()
    {
        editDie.RandomAppearance();
        // Random.Range with ints excludes the upper bound, so this picks a built-in face font from
        // 0 to the prefab count minus one; clearing externalFont keeps UpdateUI from replacing
        // that index.
        editDie.faceFont = UnityEngine.Random.Range( 0, DieFonts.instance.faceTextPrefabs.Length );
        editDie.externalFont = "";
        editDie.useSharpEdgeModel = ( UnityEngine.Random.value >= 0.5f );
        // Picks a frame material from 0 to 6, the same seven values SecondaryMatChange cycles
        // through.
        editDie.frameMat = ( DieFrameMaterial )UnityEngine.Random.Range( 0, 7 );

        oneColorDie = false;
        if( editDie.dieColor == editDie.dieColorB )
        {
            oneColorDie = true;
        }

        oneColorFaces = false;
        if( editDie.faceValueColor == editDie.highlightedFaceValueColor )
        {
            oneColorFaces = true;
        }

        metallicityPanel.SetActive( (editDie.surface_shader != DieShaderType.Clear) );

        InstantiateDiceModel();
        UpdateUI();
    }

    public void ToggleCharacterBias()
    {
        editDie.hasCharacterBias = !editDie.hasCharacterBias; 
        // The label is set to the unbiased text first and changed only when bias is on.
        dieCharacterButtonText.text = "Perfectly Fair";

        if( editDie.hasCharacterBias )
        {
            dieCharacterButtonText.text = "Realistic Bias";
        }
    }

    public void SetHotkey()
    {
        // Puts RollHotkeys into listen mode 0; EndHotkeyListen then stores a key and shows its
        // name, with KeyCode.None shown as "No Hotkey".
        RollHotkeys.listenMode = 0;
        RollHotkeys.instance.BeginListen();
    }

    public void EndHotkeyListen( KeyCode keyCode )
    {
        editDie.rollHotkey = keyCode;
        hotkeyText.text = editDie.rollHotkey.ToString();

        if( editDie.rollHotkey == KeyCode.None )
        {
            hotkeyText.text = "No Hotkey";
        }
    }

    public void ClearHotkey()
    {
        editDie.rollHotkey = KeyCode.None;
        hotkeyText.text = "No Hotkey";
    }

    // *********************************** Colours Menu

    public void ToggleMetallicity()
    {
        editDie.surface_metallic = !editDie.surface_metallic; 
        metallicityButtonText.text = "Non-metallic";

        if( editDie.surface_metallic )
        {
            metallicityButtonText.text = "Metallic";
        }

        // The live material gets _Metallic set to 1 or 0 to match the flag.
        if( editObj )
        {
            if( editDie.surface_metallic )
            {
                editObj.dieRenderer.material.SetFloat( "_Metallic", 1.0f );
            }
            else
            {
                editObj.dieRenderer.material.SetFloat( "_Metallic", 0.0f );
            }
        }

        // Applied again so that a frame set to Match takes the updated main material.
        ApplySecondaryMat();
    }

    public void SmoothnessChange()
    {
        editDie.surface_smoothness = smoothnessSlider.value;

        smoothLabelText.text = "Gloss:\n" + editDie.surface_smoothness.ToString("F2");

        if( editObj )
        {
            // The slider value goes straight into the material's _Glossiness.
            editObj.dieRenderer.material.SetFloat( "_Glossiness", editDie.surface_smoothness );
        }

        ApplySecondaryMat();
    }

    // *********************************** Shader Menu

    public void ShaderChange( int change )
    {
        // The index wraps over five shader types: 4 plus 1 gives 5, which becomes 0, and 0 minus 1
        // becomes 4.
        int typeIndex = ( int )editDie.surface_shader;
        typeIndex += change;
        if( typeIndex < 0 )
        {
            typeIndex = 4;
        }

        if( typeIndex >= 5 )
        {
            typeIndex = 0;
        }

        editDie.surface_shader = ( DieShaderType )typeIndex;

        if( editObj )
        {
            // GetMat returns a new main material, so the colours and marble contrast are set on it
            // again below.
            editObj.dieRenderer.material = DiceShaders.GetMat( editDie.surface_shader, editDie.surface_metallic, editDie.surface_smoothness, editDie.surface_normalTexture, editDie.marblePattern );
            editObj.dieRenderer.material.color = editDie.dieColor;
            editObj.dieRenderer.material.SetColor( "_ColorB", editDie.dieColorB );
            editObj.dieRenderer.material.SetFloat( "_MarbleContrast", editDie.marbleContrastValue );
        }

        ApplySecondaryMat();

        // The metallic control is hidden for the Clear shader.
        metallicityPanel.SetActive( (editDie.surface_shader != DieShaderType.Clear) );

        UpdateUI();
    }

    public void SecondaryMatChange( int change )
    {
        // The index wraps over seven frame materials, 0 to 6, where 0 means Match.
        int secondaryMatTypeIndex = ( int )editDie.frameMat;
        secondaryMatTypeIndex += change;

        if( secondaryMatTypeIndex < 0 )
        {
            secondaryMatTypeIndex = 6;
        }

        if( secondaryMatTypeIndex >= 7 )
        {
            secondaryMatTypeIndex = 0;
        }

        editDie.frameMat = ( DieFrameMaterial )secondaryMatTypeIndex;

        ApplySecondaryMat();

        UpdateUI();
    }

    void ApplySecondaryMat()
    {
        // Only shapes whose model has a secondary mesh filter get a frame material.
        if( editObj && editObj.dieShape.secondaryDieMeshFilter != null )
        {
            if( ( int )editDie.frameMat == 0 ) //match
            {
                // Match makes the frame use the main renderer's current material.
                editObj.dieRendererB.material = editObj.dieRenderer.material;
            }
            else
            {
                editObj.dieRendererB.material = DiceShaders.GetSecondaryMat( ( int )editDie.frameMat );
            }
        }
    }

    public void MarblePatternChange( int change )
    {
        // The index wraps over the marbling patterns: with three patterns, 2 plus 1 becomes 0 and
        // 0 minus 1 becomes 2.
        editDie.marblePattern += change;

        if( editDie.marblePattern < 0 )
        {
            editDie.marblePattern = DiceShaders.instance.marblingPatterns.Length - 1;
        }

        if( editDie.marblePattern >= DiceShaders.instance.marblingPatterns.Length )
        {
            editDie.marblePattern = 0;
        }

        if( editObj )
        {
            editObj.dieRenderer.material.SetTexture( "_MainTex", DiceShaders.instance.marblingPatterns[ editDie.marblePattern ] );
            // The Magic shader also uses the pattern as its _ParallaxMap.
            if( editDie.surface_shader == DieShaderType.Magic )
            {
                editObj.dieRenderer.material.SetTexture( "_ParallaxMap", DiceShaders.instance.marblingPatterns[ editDie.marblePattern ] );
            }
        }

        ApplySecondaryMat();

        UpdateUI();
    }


    public void NormalTextureChange( int change )
    {
        // The index wraps over diceNormalTextures the same way; UpdateUI shows "Smooth" for a null
        // entry.
        editDie.surface_normalTexture += change;

        if( editDie.surface_normalTexture < 0 )
        {
            editDie.surface_normalTexture = DiceShaders.instance.diceNormalTextures.Length-1;
        }

        if( editDie.surface_normalTexture >= DiceShaders.instance.diceNormalTextures.Length )
        {
            editDie.surface_normalTexture = 0;
        }

        if( editObj )
        {
            editObj.dieRenderer.material.SetTexture( "_BumpMap", DiceShaders.instance.diceNormalTextures[ editDie.surface_normalTexture ] );
        }

        ApplySecondaryMat();

        UpdateUI();
    }

    public void FontChange( int change )
    {
        // The index wraps over DieFonts.builtinAndFolderFonts entries.
        editDie.faceFont += change;
        
        if( editDie.faceFont < 0 )
        {
            editDie.faceFont = DieFonts.instance.builtinAndFolderFonts - 1;
        }

        if( editDie.faceFont >= DieFonts.instance.builtinAndFolderFonts )
        {
            editDie.faceFont = 0;
        }

        ApplyFontChange();
    }

    public void FontChangeFromDropdown()
    {
        editDie.faceFont = DieFonts.instance.fontDropdown.value;
        ApplyFontChange();
    }

    void ApplyFontChange()
    {
        // Fonts that DieFonts reports as external are also stored by name, which UpdateUI then
        // resolves back to an index.
        if( !DieFonts.IsExternalFont( editDie.faceFont ) )
        {
            editDie.externalFont = "";
        }
        else
        {
            editDie.externalFont = DieFonts.GetFontName( editDie.faceFont ); 
        }

        // UpdateUI runs before the faces are rebuilt, so a stored external name has already been
        // turned back into faceFont.
        UpdateUI();
        BuildDiceFaces();
    }

    void ScaleInstance()
    {            
        if( editObj )
        {
            // The prefab's own scale is multiplied by dieScale, and stretchable shapes also
            // multiply z by stretch: prefab scale 1, dieScale 1.5 and stretch 2 give (1.5, 1.5,
            // 3).
            Vector3 scaleObj = ( editDie.diePrefab.transform.localScale * editDie.dieScale );
            if( editDie.diePrefab.GetComponent<DieShape>().stretchable )
            {
                scaleObj.z *= editDie.stretch;
            }

            editObj.transform.localScale = scaleObj;
        }
    }

    public void StretchChange()
    {
        editDie.stretch = stretchSlider.value;
        // The value goes through SnapValues with points 1, 1.5 and 2 and 0.08, and the result is
        // written back without notify so this handler is not called again.
        editDie.stretch = HelperFuncs.SnapValues( editDie.stretch, new float[3]{ 1f, 1.5f, 2f }, 0.08f );
        stretchSlider.SetValueWithoutNotify( editDie.stretch );

        stretchLabelText.text = "Stretch:\n" + editDie.stretch.ToString("F2");

        if( editObj )
        {
            ScaleInstance();
            // The faces are rebuilt after the rescale.
            BuildDiceFaces();
        }
    }

    public void SizeChange()
    {
        editDie.dieScale = sizeSlider.value;
        // Same snap step as stretch, with points 1 and 1.5 and 0.04.
        editDie.dieScale = HelperFuncs.SnapValues( editDie.dieScale, new float[2]{ 1f, 1.5f }, 0.04f );
        sizeSlider.SetValueWithoutNotify( editDie.dieScale );

        sizeLabelText.text = "Size:\n" + editDie.dieScale.ToString("F2");


        if( editObj )
        {
            ScaleInstance();
        }
    }

    public void FacesSizeChange()
    {
        editDie.facesScale = facesSizeSlider.value;
        // Same snap step for face size, with points 1 and 1.5 and 0.04.
        editDie.facesScale = HelperFuncs.SnapValues( editDie.facesScale, new float[2]{ 1f, 1.5f }, 0.04f );
        facesSizeSlider.SetValueWithoutNotify( editDie.facesScale );

        facesizeLabelText.text = "Face Size:\n" + editDie.facesScale.ToString("F2");

        if( editObj )
        {
            BuildDiceFaces();
        }
    }

    public void FacesSpinChange()
    {
        editDie.facesSpin = facesSpinSlider.value;
        // Same snap step for face spin, with points every 45 degrees from 45 to 315 and 8.
        editDie.facesSpin = HelperFuncs.SnapValues( editDie.facesSpin, new float[7]{ 45f, 90f, 135f, 180f, 225f, 270f, 315f }, 8f );
        facesSpinSlider.SetValueWithoutNotify( editDie.facesSpin );

        facespinLabelText.text = "Face Spin:\n" + editDie.facesSpin.ToString("F2");

        if( editObj )
        {
            BuildDiceFaces();
        }
    }

    public void LabelChange()
    {
        // An empty label turns into "d" plus the face count, such as "d20", before sanitising, so
        // the label is never left empty here.
        if( labelInputField.text == "" )
        {
            labelInputField.text = "d" + editDie.faceCount.ToString();
        }

        labelInputField.text = DiceIO.Sanitise( labelInputField.text );
        editDie.label = labelInputField.text;

        UpdateUI();
    }

    public void EdgesChange()
    {
        editDie.useSharpEdgeModel = !editDie.useSharpEdgeModel;

        if( editDie.useSharpEdgeModel )
        {
            edgesLabelText.text = "Sharp";

        }
        else
        {
            edgesLabelText.text = "Rounded";
        }

        // Swaps the shared meshes on the live model between the sharp and rounded versions; the
        // secondary filter is swapped only when the shape has one.
        if( editObj )
        {
            if( editDie.useSharpEdgeModel )
            {
                editObj.dieShape.dieMeshFilter.sharedMesh = editObj.dieShape.sharpEdgeModel;
                
                if( editObj.dieShape.secondaryDieMeshFilter )
                {
                    editObj.dieShape.secondaryDieMeshFilter.sharedMesh = editObj.dieShape.secondarySharpEdgeModel;
                }
            }
            else
            {
                editObj.dieShape.dieMeshFilter.sharedMesh = editObj.dieShape.normalModel;
                
                if( editObj.dieShape.secondaryDieMeshFilter )
                {
                    editObj.dieShape.secondaryDieMeshFilter.sharedMesh = editObj.dieShape.secondaryNormalModel;
                }
            }
        }
    }
    public void DieColorChangeNew()
    {
        // The selector's toggle off means one colour, which also hides the contrast and marbling
        // controls.
        oneColorDie = !dieColorSelectorNew.toggle.isOn;

        dieContrastStuff.SetActive( !oneColorDie );
        marblingPatternPanel.SetActive( !oneColorDie );
        if( !oneColorDie )
        {
            marblingPatternText.text = DiceShaders.instance.marblingPatterns[ editDie.marblePattern ].name;
        }

        editDie.dieColor = dieColorSelectorNew.colorA;

        // In one-colour mode colour A is written into the selector's second slot (UpdateUI passes
        // false for dieColorB), so the colorB read next matches it.
        if( oneColorDie )
        {
            dieColorSelectorNew.SetColorWithoutNotify( editDie.dieColor, false );
        }

        editDie.dieColorB = dieColorSelectorNew.colorB;

        if( editObj )
        {
            // The live material gets both colours at once; _ColorB holds the second colour.
            editObj.dieRenderer.material.color = editDie.dieColor;
            editObj.dieRenderer.material.SetColor( "_ColorB", editDie.dieColorB );
        }

        ApplySecondaryMat();
    }

    public void DieContrastChange()
    {
        editDie.marbleContrastValue = dieContrastSlider.value;

        if( editObj )
        {
            editObj.dieRenderer.material.SetFloat( "_MarbleContrast", editDie.marbleContrastValue );
        }

        ApplySecondaryMat();
    }

    public void FaceColorChangeNew()
    {
        // Same toggle and one-colour rule as the die colour; only the data is changed and the
        // model's faces are not rebuilt here.
        oneColorFaces = !faceColorSelectorNew.toggle.isOn;

        editDie.faceValueColor = faceColorSelectorNew.colorA;

        if( oneColorFaces )
        {
            faceColorSelectorNew.SetColorWithoutNotify( editDie.faceValueColor, false );
        }

        editDie.highlightedFaceValueColor = faceColorSelectorNew.colorB;
    }

    void SetAlphaSliderVisibility()
    {
        // Alpha is allowed only for the Glitter, Clear and Glow shaders.
        bool allowAlpha = false;
        if( editDie.surface_shader == DieShaderType.Glitter )
        {
            allowAlpha = true;
        }

        if( editDie.surface_shader == DieShaderType.Clear )
        {
            allowAlpha = true;
        }

        if( editDie.surface_shader == DieShaderType.Glow )
        {
            allowAlpha = true;
        }

        dieColorSelectorNew.SetAlphaUsage( allowAlpha );
    }

    /// <summary>
    /// Writes every control from editDie and the UI flags; it dereferences editObj, so a model must
    /// exist before it is called.
    /// </summary>
    public void UpdateUI()
    {
        shapeText.text = ShapeList.shapes[ prefabIndex ].shape;

        shaderText.text = editDie.surface_shader.ToString();

        if( DiceShaders.instance.diceNormalTextures[ editDie.surface_normalTexture ] != null )
        {
            normalTextureText.text = DiceShaders.instance.diceNormalTextures[ editDie.surface_normalTexture ].name;
        }
        else
        {
            normalTextureText.text = "Smooth";
        }

        if( ( int )editDie.frameMat == 0 )
        {
            secondaryMatText.text = "Match"; 
        }
        else
        {
            secondaryMatText.text = DiceShaders.instance.secondaryMaterials[ ( int )editDie.frameMat ].name;
        }

        // The frame material control is shown only when the model has a secondary mesh.
        if( editObj.dieShape.secondaryDieMeshFilter != null )
        {
            secondaryMatPanel.SetActive( true );
        }
        else
        {
            secondaryMatPanel.SetActive( false );
        }

        // A stored external font name wins: faceFont is overwritten with the index DieFonts
        // reports for that name.
        if( editDie.externalFont != "" )
        {
            editDie.faceFont = DieFonts.instance.GetFontIndex( editDie.externalFont );
        }

        fontText.text = DieFonts.GetFontName( editDie.faceFont );
        DieFonts.instance.fontDropdown.SetValueWithoutNotify( editDie.faceFont );

        labelInputField.text = editDie.label;

        sizeLabelText.text = "Size:\n" + editDie.dieScale.ToString("F2");
        sizeSlider.value = editDie.dieScale;

        facesizeLabelText.text = "Face Size:\n" + editDie.facesScale.ToString("F2");
        facesSizeSlider.value = editDie.facesScale;

        facespinLabelText.text = "Face Spin:\n" + editDie.facesSpin.ToString("F2");
        facesSpinSlider.value = editDie.facesSpin;

        dieCharacterButtonText.text = "Perfectly Fair";

        if( editDie.hasCharacterBias )
        {
            dieCharacterButtonText.text = "Realistic Bias";
        }
        
        // Shapes that cannot stretch have stretch forced back to 1 and its control hidden.
        if( !ShapeList.shapes[ prefabIndex ].stretchable )
        {
            editDie.stretch = 1f;
            stretchPanel.SetActive( false );
        }
        else
        {
            stretchPanel.SetActive( true );
        }
        stretchLabelText.text = "Stretch:\n" + editDie.stretch.ToString("F2");
        stretchSlider.value = editDie.stretch;

        smoothLabelText.text = "Gloss:\n" + editDie.surface_smoothness.ToString("F2");
        // Gloss is set without notify, so SmoothnessChange is not run from here.
        smoothnessSlider.SetValueWithoutNotify( editDie.surface_smoothness );

        shaderText.text = editDie.surface_shader.ToString();

        metallicityButtonText.text = "Non-metallic"; 
        if( editDie.surface_metallic )
        {
            metallicityButtonText.text = "Metallic";
        }
        
        metallicityPanel.SetActive( (editDie.surface_shader != DieShaderType.Clear) );

        edgesPanel.SetActive( true );
        if( editDie.useSharpEdgeModel )
        {
            edgesLabelText.text = "Sharp";

        }
        else
        {
            edgesLabelText.text = "Rounded";
        }

        dieColorSelectorNew.SetColorWithoutNotify( editDie.dieColor, true );
        dieColorSelectorNew.SetColorWithoutNotify( editDie.dieColorB, false );
        // The toggle is on when the die has two colours.
        dieColorSelectorNew.toggle.SetIsOnWithoutNotify( !oneColorDie );
        dieColorSelectorNew.UpdatePanelDisplay();

        dieContrastSlider.SetValueWithoutNotify( editDie.marbleContrastValue );
        dieContrastStuff.SetActive( !oneColorDie );
        marblingPatternPanel.SetActive( !oneColorDie );
        marblingPatternText.text = DiceShaders.instance.marblingPatterns[ editDie.marblePattern ].name;
        SetAlphaSliderVisibility();

        faceColorSelectorNew.SetColorWithoutNotify( editDie.faceValueColor, true );
        faceColorSelectorNew.SetColorWithoutNotify( editDie.highlightedFaceValueColor, false );
        faceColorSelectorNew.toggle.SetIsOnWithoutNotify( !oneColorFaces );
        faceColorSelectorNew.UpdatePanelDisplay();

        hotkeyText.text = editDie.rollHotkey.ToString();

        if( editDie.rollHotkey == KeyCode.None )
        {
            hotkeyText.text = "No Hotkey";
        }
    }

    public void InitEditDie( Die die, bool isNew )
    {
        // The copy button is hidden when editing a new die.
        isEditingNewDie = isNew;

        sourceDie = die;

        currentPanel = "die";
        
        if( isEditingNewDie )
        {
            saveAsCopyButton.SetActive( false );
        }
        else
        {
            saveAsCopyButton.SetActive( true );
        }

        oneColorDie = false;
        oneColorFaces = false;

        // The one-colour flags come from the source die's colours before any edits.
        if( die.dieColor == die.dieColorB )
        {
            oneColorDie = true;
        }

        if( die.faceValueColor == die.highlightedFaceValueColor )
{
            oneColorFaces = true;
        }

        // Edits go to this new instance, while sourceDie keeps a reference to the die passed in.
        editDie = ScriptableObject.CreateInstance<Die>();
        editDie.CopyFrom( die, true );

        facesShowMore = new bool[ editDie.faces.Length ];

        // Finds the shape whose DieShape matches the die's prefab; if several match, the last one
        // wins, and if none do, prefabIndex keeps its old value.
        for( int i = 0; i < ShapeList.shapes.Length; i++ )
        {
            if( ShapeList.shapes[ i ] == die.diePrefab.GetComponent<DieShape>() )
            {
                prefabIndex = i;
            }
        }

        // The model is spawned before the panels and face rows are built.
        InstantiateDiceModel();
        UpdateEditPanels(); //for FaceUpdateUI
        UpdateFaceUI();
    }
    void UpdateEditPanels()
    {
        bool narrowScreen = false;
        // The width is measured in canvas units: 1280 pixels at scale factor 2.5 gives 512, below
        // 640, so the screen counts as narrow.
        if( Screen.width / UIStuff.instance.canvasScaler.scaleFactor < 640 )
        {
            narrowScreen = true;
        }

        // Portrait or narrow screens show one panel at a time, with buttons to switch between
        // them.
        if( Screen.width < Screen.height || narrowScreen )
{
            panelAboveDieProperties.SetActive( true );

            if( currentPanel == "die" )
            {
                diePropertiesPanel.SetActive( true );
                HelperFuncs.ScaleUI( diePropertiesRect, saveButtonsPanelRect, panelAboveDieProperties.GetComponent<RectTransform>(), true );
            }
            else if( currentPanel == "faces" )
            {
                diePropertiesPanel.SetActive( false );
                HelperFuncs.ScaleUI( facePropertiesRect, saveButtonsPanelRect, panelAboveDieProperties.GetComponent<RectTransform>(), true );
            }
            else // preview
            {
                diePropertiesPanel.SetActive( false );
                HelperFuncs.ScaleUI( facePropertiesRect, saveButtonsPanelRect, panelAboveDieProperties.GetComponent<RectTransform>(), true );
            }

            //only display one panel at a time
            if( currentPanel != "faces" )
            {
                // The face panel is moved far off screen to the left, five screen widths away,
                // whenever it is not the current panel.
                facePropertiesRect.anchoredPosition = new Vector2( -Screen.width * 5, 2.5f );
                facePropertiesRect.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, Screen.height - 100 );
            }

            showDiePropertiesButton.SetActive( true );
            showFacePropertiesButton.SetActive( true );
            showDiePreviewButton.SetActive( true );
        }
        else // Landscape
        {
            // Landscape shows the die panel and keeps the face panel anchored to the right edge,
            // 320 units wide, with the switch buttons hidden.
            panelAboveDieProperties.SetActive( false );

            diePropertiesPanel.SetActive( true );
            HelperFuncs.ScaleUI( diePropertiesRect, saveButtonsPanelRect, null, false );

            //single panel display set below:
            facePropertiesRect.anchorMin = Vector3.right;
            facePropertiesRect.anchorMax = Vector3.one;
            facePropertiesRect.anchoredPosition = new Vector2( 1f, 0.5f );
            facePropertiesRect.offsetMax = new Vector2( 0, 0 );
            facePropertiesRect.offsetMin = new Vector2( 0, 0 );
            facePropertiesRect.sizeDelta = new Vector2( 320, facePropertiesRect.sizeDelta.y );

            showDiePropertiesButton.SetActive( false );
            showFacePropertiesButton.SetActive( false );
            showDiePreviewButton.SetActive( false );
        }
    }

    public void GoToDieProperties()
    {
        // Each GoTo method sets the panel name and then lays out again.
        currentPanel = "die";
        UpdateEditPanels();
    }

    public void GoToFaceProperties()
    {
        currentPanel = "faces";
        UpdateEditPanels();
    }

    public void GoToPreviewDie()
    {
        currentPanel = "diepreview";
        UpdateEditPanels();
    }

    void UpdateFaceUI()
    {
        //clear all faceContent children
        foreach( Transform child in faceSetupListHolder )
        {
            // Destroy takes effect at the end of the frame, so the old rows are still children
            // while the new ones are added.
            Destroy( child.gameObject );
        }
                
        faceUIs = new List< FaceSetupReferences >();
        // One row per faceCount entry, paired with editDie.faces at the same index, so faces must
        // hold at least faceCount entries.
        for( int i = 0; i < editDie.faceCount; i++ )
        {
            GameObject faceSetupObj = Instantiate( faceSetupUIPrefab );
            faceSetupObj.transform.SetParent( faceSetupListHolder, false );
            faceUIs.Add( faceSetupObj.GetComponent<FaceSetupReferences>() );
            faceUIs[ i ].UpdateFaceUI( editDie.faces[ i ], i );
        }
    }

    void InstantiateDiceModel()
    {
        //Destroy last instance
        if( editObj )
        {
            // The old model is removed before a new one is spawned from the current prefab.
            Destroy( editObj.gameObject );
        }

        editObj = Instantiate( editDie.diePrefab ).GetComponent<DieObject>();
        editObj.dieSO = editDie;
        // Parented with worldPositionStays false and set to the local origin, so the model sits at
        // this transform's pivot.
        editObj.transform.SetParent( transform, false );
        editObj.transform.localPosition = Vector3.zero;

        editObj.isEditDie = true;

        // Scale is set before the faces are built.
        ScaleInstance();
        BuildDiceFaces();
    }

    void BuildDiceFaces()
    {
        if( !editObj )
        {
            return;
        }

        for( int i = 0; i < editObj.faces.Count; i++ )
        {
            editObj.faces[ i ].BuildFace();
        }
    }

    void BuildDiceFace( int index )
    {
        if( !editObj )
        {
            return;
        }

        // Editor face indexes start at 0, model faceIndex values at 1, so face 0 rebuilds the
        // model face whose faceIndex is 1.
        index++;

        for( int i = 0; i < editObj.faces.Count; i++ )
        {
            if( editObj.faces[ i ].faceIndex == index )
            {
                editObj.faces[ i ].BuildFace();
            }
        }
    }

    public void SelectShape( int diePrefabIndex )
    {
        // Selections made while the shape list is still being built are ignored.
        if( ShapeList.buildingShapeUI )
        {
            return;
        }

        prefabIndex = diePrefabIndex;

        // The index wraps: -1 becomes the last shape and the shape count becomes 0.
        if( prefabIndex < 0 )
        {
            prefabIndex = ShapeList.shapes.Length-1;
        }

        if( prefabIndex >= ShapeList.shapes.Length )
        {
            prefabIndex = 0;
        }

        editDie.diePrefab = ShapeList.shapes[ prefabIndex ].gameObject;

        //change label with change in shape
        if( !NameIsCustom( editDie.label ) )
        {
            editDie.label = "d" + ShapeList.shapes[ prefabIndex ].modelFaceCount;
        }

        editDie.faceCount = ShapeList.shapes[ prefabIndex ].modelFaceCount;
        // Stretch goes back to 1 on every shape change.
        editDie.stretch = 1f;

        // The model, controls and face rows are rebuilt in that order, then the shape chooser is
        // closed.
        InstantiateDiceModel();
        UpdateUI();
        UpdateFaceUI();

        ShapeList.instance.CancelChooseShape();
    }

    bool NameIsCustom( string n )
    {
        // UNLESS:
        // dN
        // dN Copy
        // New d4
        // New d4 Copy

        if( n.Length > 4 && n.Substring( 0 , 4 ) == "New " ) 
        {
            // A "New " prefix is removed and the rest checked again, so "New d4 Copy" is judged as
            // "d4 Copy" and is not custom.
            return NameIsCustom( n.Substring( 4 ) );
        }

        // The name must be non-empty here; LabelChange replaces an empty label with "dN".
        if( n.Substring( 0 , 1 ) != "d" ) 
        {
            return true; //is custom, name doesn't start with d
        }

        int dSides = 0;
        string[] words = n.Split( ' ' );

        // The part after the "d" must parse as an integer: "dragon" fails and is custom.
        if( !int.TryParse( words[ 0 ].Substring( 1 ), out dSides ) )
        {
            return true; //name starts with a d but then isn't a number, so custom
        }

        // A second word other than "copy", in any case, makes the name custom, so "d6 Red" is
        // custom and "d6 COPY" is not; later words are not checked.
        if( words.Length >= 2 && ( words[ 1 ].ToLower() != "copy" ) )
        {
            return true; //name is valid number then more stuff
        }

        return false;
    }

    public void SelectImage( int imageMatIndex )
    {
        // The face is turned toward the camera before its image changes.
        RotateToFace( targetFaceIndexForImageSelect );
        editDie.faces[ targetFaceIndexForImageSelect ].textureName = DieImages.GetNameByIndex( imageMatIndex );
        faceUIs[ targetFaceIndexForImageSelect ].UpdateFaceUI( editDie.faces[ targetFaceIndexForImageSelect ], targetFaceIndexForImageSelect );
        
        BuildDiceFace( targetFaceIndexForImageSelect );
        // All rows are rebuilt afterwards so the image button shows the new choice.
        UpdateFaceUI(); //update the select image button in faceUI
    }

    public void BeginChooseImage( int index )
    {
        DieImages.showingImageUI = true;
        targetFaceIndexForImageSelect = index;
        UIStuff.ShowMenu( "imageSelect" );
    }

    void Update()
    {
        // The shape and image lists are built a little more each frame.
        ShapeList.instance.ProgressiveShapeUIBuilding();
        DieImages.instance.ProgressiveImageUIBuilding();
                
        // The rotation at the start of the frame, kept so the end of Update can ease from it.
        Quaternion startRot = transform.rotation;
                
        // A press starts a drag only when neither the mouse nor any touch is over UI.
        if( Input.GetKeyDown( "mouse 0" ) )
        {
            bool mouseOverUI = false;

            if( UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() )
            {
                mouseOverUI = true;
            }

            for( int i = 0; i < Input.touches.Length; i++ )
            {
                if( UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject( Input.touches[ i ].fingerId ) )
                {
                    mouseOverUI = true;
                }
            }

            if( !mouseOverUI )
            {
                dragRotatingDie = true;
            }
        }

        // Releasing the button ends the drag.
        if( !Input.GetKey( "mouse 0" ) )
        {
            dragRotatingDie = false;
        }

        if( dragRotatingDie )
        {
            if( !waitAFrameToDrag )
            {
                // Each axis unit turns the pivot 3 degrees about the parent's right and up axes in
                // world space, and the result becomes the new target.
                transform.Rotate( transform.parent.right, Sinput.GetAxis( "Look Vertical" ) * 3f, Space.World );
                transform.Rotate( transform.parent.up, -Sinput.GetAxis( "Look Horizontal" ) * 3f, Space.World );
                rot = transform.eulerAngles;
            }
            else
            {
                waitAFrameToDrag = false;
            }
        }
        else
        {
            waitAFrameToDrag = true;
        }

        // The target is applied and then blended from the start rotation by deltaTime times 5: at
        // 60 frames per second that covers about 8 percent of the gap each frame.
        transform.eulerAngles = rot;
        
        transform.rotation = Quaternion.Slerp( startRot, transform.rotation, Time.deltaTime * 5 );

        if( editObj )
        {
            // The model's own local rotation eases toward instanceTargetRot at the same rate.
            editObj.transform.localRotation = Quaternion.Slerp( editObj.transform.localRotation, instanceTargetRot, Time.deltaTime * 5 );
        }
    }

    //one time action, rotates "camera" to pose for user to edit a remote face 
    void RotateToFace( int faceIndex )
    {
        if( !editObj )
        {
            return;
        }

        if( rotHelper == null )
        {
            rotHelper = new GameObject().transform;
            rotHelper.name = "dieEdit_RotationHelper";
        }

        // Finds the model face whose one-based faceIndex equals faceIndex plus 1; the last match
        // wins, and with no match nothing turns.
        int dieFaceArrayIndex = -1;
        for( int i = 0; i < editObj.faces.Count; i++ )
        {
            if( editObj.faces[ i ].faceIndex == faceIndex+1 )
            {
                dieFaceArrayIndex = i;
            }
        }

        if( dieFaceArrayIndex == -1 )
        {
            return;
        }

        Transform parentTransform = editObj.faces[ dieFaceArrayIndex ].transform;
        // The face's first value display is used when it has one, otherwise the face transform.
        if( editObj.faces[ dieFaceArrayIndex ].valueDisplay.Length != 0 )
        {
            parentTransform = editObj.faces[ dieFaceArrayIndex ].valueDisplay[ 0 ];
        }
        
        Quaternion currCamRot = transform.rotation;

        // Parenting the helper to the face and zeroing its local angles gives it the face's
        // orientation.
        rotHelper.SetParent( parentTransform, true );
        rotHelper.localEulerAngles = Vector3.zero;

        // The helper is then moved beside the pivot, at the pivot's local position under the same
        // parent.
        rotHelper.SetParent( transform.parent, true );
        rotHelper.localPosition = transform.localPosition;
        rotHelper.localScale = Vector3.one;

        // With the pivot under the helper, LookAt turns both, which points the face's forward axis
        // at the camera.
        transform.SetParent( rotHelper, true );
        rotHelper.LookAt( Camera.main.transform.position, Camera.main.transform.up );

        // The pivot's new angles become the target, and its old rotation is restored so Update
        // eases toward the target over the next frames.
        transform.SetParent( rotHelper.parent, true );
        rot = transform.eulerAngles;
        transform.rotation = currCamRot;
        // Scale is reset to one after the reparenting.
        transform.localScale = Vector3.one;
    }

    public void ToggleFaceValueType( int faceIndex )
    {
        RotateToFace( faceIndex );
        // Cycles Number, String, RandomRange, Reroll; Reroll and any other type fall to default
        // and go back to Number.
        switch( editDie.faces[ faceIndex ].valueType )
        {
            default:
            {
                editDie.faces[ faceIndex ].valueType = FaceValueType.Number;
                break;
            }

            case FaceValueType.Number:
            {
                editDie.faces[ faceIndex ].valueType = FaceValueType.String;
                break;
            }

            case FaceValueType.String:
            {
                editDie.faces[ faceIndex ].valueType = FaceValueType.RandomRange;
                break;
            }

            case FaceValueType.RandomRange:
            {
                editDie.faces[ faceIndex ].valueType = FaceValueType.Reroll;
                break;
            }
        }

        faceUIs[ faceIndex ].UpdateFaceUI( editDie.faces[ faceIndex ], faceIndex );
        BuildDiceFace( faceIndex );
    }

    public void ToggleFaceDisplayType( int faceIndex )
    {
        RotateToFace( faceIndex );

        // Cycles CopyValue, String, Image; Image and any other type fall to default and go back to
        // CopyValue.
        switch( editDie.faces[ faceIndex ].displayType )
        {
            default:
            {
                editDie.faces[ faceIndex ].displayType = FaceDisplayType.CopyValue;
                break;
            }

            case FaceDisplayType.CopyValue:
            {
                editDie.faces[ faceIndex ].displayType = FaceDisplayType.String;
                break;
            }

            case FaceDisplayType.String:
            {
                editDie.faces[ faceIndex ].displayType = FaceDisplayType.Image;
                break;
            }
        }

        faceUIs[ faceIndex ].UpdateFaceUI( editDie.faces[ faceIndex ], faceIndex );
        BuildDiceFace( faceIndex );
    }

    public void UpdatePips( int faceIndex, bool pipsOn, float pipScale )
    {
        RotateToFace( faceIndex );
        // Pip use and scale are stored, then the row and the model face are refreshed.
        editDie.faces[ faceIndex ].pipTexture = pipsOn;
        editDie.faces[ faceIndex ].pipScale = pipScale;

        faceUIs[ faceIndex ].UpdateFaceUI( editDie.faces[ faceIndex ], faceIndex );
        BuildDiceFace( faceIndex );
    }

    public void FaceDataUpdate( int faceIndex, InputField valueNumber, InputField valueString, InputField valueRangeMin, InputField valueRangeMax, InputField displayString, Slider scaleSlider, Slider spinSlider )
    {
        RotateToFace( faceIndex );
        
        // An empty field, or one that holds no whole number yet (such as "-"), keeps the old number.
        if( int.TryParse( valueNumber.text, out int parsedValue ) )
        {
            editDie.faces[ faceIndex ].faceValue = parsedValue;
        }

        // The string fields and both sliders are copied even when empty, unlike the numeric
        // fields.
        editDie.faces[ faceIndex ].stringValue = valueString.text;

        if( int.TryParse( valueRangeMin.text, out int parsedMin ) )
        {
            editDie.faces[ faceIndex ].minValue = parsedMin;
        }

        if( int.TryParse( valueRangeMax.text, out int parsedMax ) )
        {
            editDie.faces[ faceIndex ].maxValue = parsedMax;
        }

        editDie.faces[ faceIndex ].stringDisplay = displayString.text;

        editDie.faces[ faceIndex ].faceScale = scaleSlider.value; 
        editDie.faces[ faceIndex ].faceSpin = spinSlider.value; 

        // Refreshes the face's row, text fields included, unless the row asked to skip this update.
        faceUIs[ faceIndex ].UpdateFaceUI( editDie.faces[ faceIndex ], faceIndex ); //currently handles valueType and DisplayType and scale and spin

        // Only the model face that matches is rebuilt.
        BuildDiceFace( faceIndex );
    }

    public void FaceColorUpdate( int faceIndex, bool overwriteCol, Color col )
    {
        RotateToFace( faceIndex );
        
        editDie.faces[ faceIndex ].overwriteColour = overwriteCol;
        editDie.faces[ faceIndex ].customColor = col;

        // Only the model face is rebuilt; the face's row is not refreshed.
        BuildDiceFace( faceIndex );
    }

    public void FaceSoundEffectUpdate( int faceIndex, string soundEffectName )
    {
        // Stores the name only; the model is not turned or rebuilt.
        editDie.faces[ faceIndex ].soundEffectName = soundEffectName;
    }

    public void FaceVisualEffectUpdate( int faceIndex, string vfxName )
    {
        // Stores the effect name only, like the sound effect.
        editDie.faces[ faceIndex ].vfxName = vfxName;
    }
}
