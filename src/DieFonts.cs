/*
 * Keeps the catalogue of fonts available for die faces, together with the TextMeshPro prefabs and
 * font assets that render them. The list starts with one entry per built-in prefab, and
 * LoadFontInfo appends folder fonts and builds their assets straight away. UpdateSystemFontsInList
 * adds or removes operating-system fonts according to loadSystemFonts, and GetAsset builds their
 * assets on first request. Static helpers reach the scene instance through the lazily found
 * singleton, pick a prefab by index and culling mode, and reassign shaders when the bevel setting
 * changes. Start initialises the list, syncs system fonts, then refreshes the selection UI.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.TextCore.LowLevel;

public class DieFonts : MonoBehaviour {
	public Shader TMPShader_Bevelled;
	public Shader TMPShader_Flat;
	public Shader TMPShader_Mobile_Flat;
	public Shader TMPShader_Bevelled_CullBack;
	public Shader TMPShader_Flat_CullBack;
	public Shader TMPShader_Mobile_Flat_CullBack;

	public static bool bevelledDiceFonts = true;
	public static bool loadSystemFonts = false;

	private static DieFonts _instance;
	/// <summary>
	/// The first access searches the scene, so a DieFonts component must exist there before any
	/// static member is used.
	/// </summary>
	public static DieFonts instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<DieFonts>().GetComponent<DieFonts>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// These two arrays are parallel: SetShaders and GetPrefab use the same index in both, so
	/// faceTextPrefabsNoCull must be at least as long as faceTextPrefabs.
	/// </summary>
	public GameObject[] faceTextPrefabs;
	public GameObject[] faceTextPrefabsNoCull;

	// Goes: builtin -> "DICE!" folder -> system fonts.
	class FaceFontInfo {
		public bool isBuiltInFont = false;
		public bool isDiceFolderFont = false;
		public bool isSystemFont = false;
		public string fontPath = "";
		public string fontName = "";
	}

	List<FaceFontInfo> fontList = new List<FaceFontInfo>();
	List<TMP_FontAsset> tmpFonts = new List<TMP_FontAsset>();

	private bool systemFontsLoaded = false;

	public GameObject FontSelectPanel_LeftRight;
	public GameObject FontSelectPanel_Dropdown;
	public Dropdown fontDropdown;

	private bool fontListInitialised = false;

	public int builtinAndFolderFonts = 0;




	/// <summary>
	/// Matches prefab names without regard to case. An unknown name returns 0, which is
	/// indistinguishable from a match on the first prefab.
	/// </summary>
	public int indexOfFont(string fontName){
		for (int i = 0; i < faceTextPrefabs.Length; i++){
			if (fontName.ToLower() == faceTextPrefabs[i].name.ToLower()){
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// An index past the end of the list counts as external.
	/// </summary>
	public static bool IsExternalFont(int index)
	{
		if(index >= instance.fontList.Count)
		{
			return true;
		}

		return !instance.fontList[index].isBuiltInFont;
	}

	public static string GetFontName(int index)
	{
		instance.InitialiseFontList();

		if(index >= instance.fontList.Count)
		{
			return "";
		}

		return instance.fontList[index].fontName;
	}

	public void LoadFontInfo(string path, bool isSystemFont = false)
	{
		InitialiseFontList();

		FaceFontInfo f = new FaceFontInfo();
		if (isSystemFont == false)
		{
			f.isDiceFolderFont = true;
		}
		else
		{
			f.isSystemFont = true;
		}

		f.fontPath = path;
		// Reads family and style names through the font engine; the engine is torn down afterwards
		// so the file is not held open. A file the engine cannot open is left out of the list.
		if (FontEngine.LoadFontFace(path) != FontEngineError.Success)
		{
			return;
		}
		// The name is the family plus the style, for example "Serif" and "Bold" give "Serif Bold".
		// That combined name is the key LoadFont and GetAsset search by.
		f.fontName = FontEngine.GetFaceInfo().familyName;
		f.fontName = f.fontName + " " + FontEngine.GetFaceInfo().styleName;
		FontEngine.DestroyFontEngine();

		fontList.Add(f);

		// The tmpFonts in this class are all pre-made for builtinAndFolderFonts. If we're using system fonts (which we won't) then these need to be made later, when they're a.) needed, and b.) actually exist.
		// Yes, this list should ideally be one list.
		if (isSystemFont == false)
		{
			tmpFonts.Add(BuildTMPFontAsset(f.fontName));
			builtinAndFolderFonts++;
		}

	}


	public void UpdateSystemFontsInList()
	{
		if (DieFonts.loadSystemFonts)
		{
			LoadSystemFontsNow();
		}
		else
		{
			UnloadSystemFontsNow();
		}
	}

	/// <summary>
	/// The systemFontsLoaded guard stops repeated calls from adding duplicate entries.
	/// </summary>
	private void LoadSystemFontsNow()
	{
		if (systemFontsLoaded)
		{
			return;
		}

		string[] systemFonts = Font.GetPathsToOSFonts();
		for(int i = 0; i < systemFonts.Length; i++)
		{
			LoadFontInfo(systemFonts[i], true);
		}

		systemFontsLoaded = true;
	}

	private void UnloadSystemFontsNow()
	{
		if (!systemFontsLoaded){
			return;
		}
		
		for(int i = 0; i < fontList.Count; i++)
		{
			if (fontList[i].isSystemFont)
			{
				fontList.RemoveAt(i);
				// Stepping back after RemoveAt keeps the loop on the element that shifted into the
				// freed slot.
				i--;
			}
		}

		systemFontsLoaded = false;
	}

	public void UpdateFontSelectionUI()
	{
		if (fontDropdown == null)
		{
			return;
		}

		List<Dropdown.OptionData> fontDropdownList = new List<Dropdown.OptionData>();
		// Built-in fonts are listed plainly, folder fonts with a "~" prefix, and system fonts with
		// a "*" prefix, in list order.
		for (int i = 0; i < fontList.Count; i++)
		{
			if (fontList[i].isBuiltInFont)
			{
				fontDropdownList.Add(new Dropdown.OptionData(fontList[i].fontName));
			}
			if(fontList[i].isDiceFolderFont)
			{
				fontDropdownList.Add(new Dropdown.OptionData("~" + fontList[i].fontName));
			}
			if (fontList[i].isSystemFont)
			{
				fontDropdownList.Add(new Dropdown.OptionData("*" + fontList[i].fontName));
			}
		}

		fontDropdown.options = fontDropdownList;

		// The dropdown panel is shown only while system fonts are loaded; otherwise the left-right
		// selector is shown.
		if (loadSystemFonts)
		{
			FontSelectPanel_LeftRight.SetActive(false);
			FontSelectPanel_Dropdown.SetActive(true);

			if (GlobalStuff.IsMobile())
			{
				UIStuff.SetDropdownToMobileHeight(fontDropdown.GetComponent<RectTransform>(), false);
			}
		}
		else
		{
			FontSelectPanel_LeftRight.SetActive(true);
			FontSelectPanel_Dropdown.SetActive(false);
		}
	}


	void Start()
	{
		InitialiseFontList();
		UpdateSystemFontsInList();
		UpdateFontSelectionUI();
	}

	/// <summary>
	/// This is idempotent. The first run fills indices 0 to n-1 with the built-in prefabs in prefab
	/// order, ahead of any folder or system fonts.
	/// </summary>
	public void InitialiseFontList()
	{
		if (fontListInitialised)
		{
			return;
		}

		for(int i = 0; i < faceTextPrefabs.Length; i++)
		{
			fontList.Add(new FaceFontInfo());
			fontList[i].isBuiltInFont = true;
			fontList[i].fontName = faceTextPrefabs[i].name;
			builtinAndFolderFonts++;
		}

		fontListInitialised = true;
	}

	


	/// <summary>
	/// Built-in entries keep an empty fontPath, so a name that matches only a built-in entry hands
	/// an empty path to the Font constructor.
	/// </summary>
	private Font LoadFont(string fontName)
	{
		for(int i = 0; i < fontList.Count; i++)
		{
			if (fontName == fontList[i].fontName)
			{
				return new Font(fontList[i].fontPath);
			}
		}

		return null;
	}

	/// <summary>
	/// The comparison is exact and case-sensitive. No match returns 0, the first built-in font.
	/// </summary>
	public int GetFontIndex(string fontName)
	{
		for(int i = 0; i < fontList.Count; i++)
		{
			if (fontName == fontList[i].fontName)
			{
				return i;
			}
		}

		return 0;
	}


	/// <summary>
	/// Assets are cached by name. A missing name builds a new asset only while system fonts are
	/// enabled; otherwise null is returned and DieFace keeps the prefab font.
	/// </summary>
	public TMP_FontAsset GetAsset(string name)
	{
		for (int i = 0; i < tmpFonts.Count; i++)
		{
			if(name == tmpFonts[i].name)
			{
				return tmpFonts[i];
			}
		}

		if (loadSystemFonts)
		{
			tmpFonts.Add(BuildTMPFontAsset(name));
			return tmpFonts[tmpFonts.Count - 1];
		}

		return null;
	}

	TMP_FontAsset BuildTMPFontAsset(string name)
	{
		Font usefont = LoadFont(name);
		// A name that cannot be resolved falls back to the first prefab's source font. The asset
		// is still named after the requested name, so GetAsset finds this fallback on later calls.
		if (usefont == null){ Debug.LogError("Null font"); ErrorDisplay.ShowError("Couldn't use font: " + name); usefont = faceTextPrefabs[0].GetComponent<TextMeshPro>().font.sourceFontFile; }

		TMP_FontAsset tmpFontAsset = TMP_FontAsset.CreateFontAsset(usefont);

		// This uses the same cull-back shader choice as the font-asset loop in SetShaders.
		if (DieFonts.bevelledDiceFonts) {
			tmpFontAsset.material.shader = DieFonts.instance.TMPShader_Bevelled_CullBack;
		} else {
			if(GlobalStuff.IsMobile())
			{
				tmpFontAsset.material.shader = DieFonts.instance.TMPShader_Mobile_Flat_CullBack;
			}
			else
			{
				tmpFontAsset.material.shader = DieFonts.instance.TMPShader_Flat_CullBack;
			}
		}

		tmpFontAsset.material.SetFloat("_ShaderFlags", 1);

		tmpFontAsset.material.SetFloat("_Bevel", 0.5f); // Prefabs have a bevel setting, though don't really know what any of this does beyond weigh to a certain width and intensity.
		tmpFontAsset.material.SetFloat("_BevelOffset", 0.041f);
		tmpFontAsset.material.SetFloat("_BevelWidth", 0.174f);

		tmpFontAsset.name = name;

		return tmpFontAsset;
	}



	/// <summary>
	/// Assigning to sharedMaterial changes the shader for every instance of each prefab. The
	/// bevelled choice is the same on mobile and desktop, and only the flat shaders have a mobile
	/// variant.
	/// </summary>
	public static void SetShaders()
	{
		for (int i = 0; i < instance.faceTextPrefabs.Length; i++) {
			if (bevelledDiceFonts) {
				if (GlobalStuff.IsMobile()){
					instance.faceTextPrefabs[i].GetComponent<Renderer>().sharedMaterial.shader = instance.TMPShader_Bevelled_CullBack;
					instance.faceTextPrefabsNoCull[i].GetComponent<Renderer>().sharedMaterial.shader = instance.TMPShader_Bevelled;
				} else {
					instance.faceTextPrefabs[i].GetComponent<Renderer>().sharedMaterial.shader = instance.TMPShader_Bevelled_CullBack;
					instance.faceTextPrefabsNoCull[i].GetComponent<Renderer>().sharedMaterial.shader = instance.TMPShader_Bevelled;
				}
			} else {
				if (GlobalStuff.IsMobile()){
					instance.faceTextPrefabs[i].GetComponent<Renderer>().sharedMaterial.shader = instance.TMPShader_Mobile_Flat_CullBack;
					instance.faceTextPrefabsNoCull[i].GetComponent<Renderer>().sharedMaterial.shader = instance.TMPShader_Mobile_Flat;
				} else {
					instance.faceTextPrefabs[i].GetComponent<Renderer>().sharedMaterial.shader = instance.TMPShader_Flat_CullBack;
					instance.faceTextPrefabsNoCull[i].GetComponent<Renderer>().sharedMaterial.shader = instance.TMPShader_Flat;
				}
			}
		}

		for (int i = 0; i < instance.tmpFonts.Count; i++) {
			if (bevelledDiceFonts) {
				instance.tmpFonts[i].material.shader = instance.TMPShader_Bevelled_CullBack;
			} else {
				if (GlobalStuff.IsMobile()){
					instance.tmpFonts[i].material.shader = instance.TMPShader_Mobile_Flat_CullBack;
				} else {
					instance.tmpFonts[i].material.shader = instance.TMPShader_Flat_CullBack;
				}
			}
		}
	}

	/// <summary>
	/// -1 picks a random prefab; the integer Random.Range excludes Length, so the result is always
	/// a valid index. Any other out-of-range index falls back to 0. For example, index 7 with 5
	/// prefabs gives 0.
	/// </summary>
	public static GameObject GetPrefab(int fontIndex = -1, bool cullBackfacing = true) {
		if (fontIndex == -1) {
			fontIndex = Random.Range(0, instance.faceTextPrefabs.Length);
		}
		if (fontIndex < 0 || fontIndex >= instance.faceTextPrefabs.Length) {
			fontIndex = 0;
		}
		if (cullBackfacing) {
			return instance.faceTextPrefabs[fontIndex];
		} else {
			return instance.faceTextPrefabsNoCull[fontIndex];
		}
	}
}
