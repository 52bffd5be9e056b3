/*
 * Keeps the catalog of die face images. Textures loaded from saved user data, the built-in preset
 * textures and images imported at runtime share one index space, in that order. Parallel lists
 * hold each index's name, material and sprite. Materials and sprites are made on first request,
 * and names resolve to an index, falling back to the index just past the user-loaded textures.
 * Imports come from a native gallery picker on mobile or an async file browser elsewhere; each is
 * copied into the dice data folder, loaded, appended, and given a button at the front of the
 * chooser. BuildImageUI clears the chooser, then ProgressiveImageUIBuilding refills it twenty
 * buttons per call.
 */
using System.Collections.Generic;
using UnityEngine;
using Crosstales.FB;

using UnityEngine.UI;

public class DieImages : MonoBehaviour
{
    /// <summary>
    /// Occupy indices loadedTextures.Count up to loadedTextures.Count + presetTextures.Length - 1
    /// in the shared index space.
    /// </summary>
    public Texture2D[] presetTextures;
    public Material faceImageMaterial;
    public GameObject dieFaceImagePrefab;
    private static DieImages _instance;
    public Sprite[] renderedShapeIcons;
    public Transform imageButtonListHolder;
    public GameObject imageButtonPrefab;
    public GameObject chooseImageUI;

    /// <summary>
    /// Largest size passed to NativeGallery.LoadImageAtPath for mobile imports.
    /// </summary>
    public static int imageImport_maxSize = 512;
    /// <summary>
    /// Static, so it holds textures fed in through AppendLoadedTexture; these take indices 0 to
    /// Count - 1 and must be in place before RebuildMaterialList runs for their slots to exist.
    /// </summary>
    public static List<Texture2D> loadedTextures = new List<Texture2D>();
    /// <summary>
    /// Last range of the index space, after the presets, so a runtime import can be appended
    /// without shifting earlier indices.
    /// </summary>
    public static List<Texture2D> importedTextures = new List<Texture2D>();

    /// <summary>
    /// These three lists stay the same length and share indices; a null material or sprite means it
    /// has not been built yet.
    /// </summary>
    private List<Material> imageMaterials = new List<Material>();
    private List<string> imageMatNames = new List<string>();
    private List<Sprite> imageSprites = new List<Sprite>();

    public static bool imageUIHasBeenBuilt = false;
    public static bool buildingImageUI = false;
    public static bool showingImageUI = false;
    /// <summary>
    /// Shared by progressive building and imports: an import sets it to the new slot just before
    /// AddImageButton reads it.
    /// </summary>
    private int imageBuildingIndex = 0;

    /// <summary>
    /// Set by ShowImagePopup and read later by DeleteImageFromPopup; -1 until a popup has been
    /// shown.
    /// </summary>
    private int deletePopupIndex = -1;
    private GameObject deleteImageSelectButton;

    public int imageMatCount()
    {
        return imageMaterials.Count;
    }

    private void Start()
    {
        if (!GlobalStuff.IsMobile())
        {
            // Desktop imports finish through this event; mobile uses the gallery callback instead,
            // so nothing is subscribed there.
            FileBrowser.Instance.OnOpenFilesComplete += Instance_OnOpenFilesComplete;
        }
    }

    /// <summary>
    /// Deletes the image's file from the dice data folder and destroys its material and sprite,
    /// plus its texture if it is user-loaded or imported. The slot itself stays in the lists, so
    /// later indices keep their positions.
    /// </summary>
    public void DeleteImage(int imgIndex)
    {
        System.IO.File.Delete(DiceIO.diceDataPath + imageMatNames[imgIndex]);

        Destroy(imageMaterials[imgIndex]);
        Destroy(imageSprites[imgIndex]);
        if(imgIndex < loadedTextures.Count)
        { // is a user loaded image
            Destroy(loadedTextures[imgIndex]);
        }
        // imported images are already where they belong in this order:
        // 1. user loaded textures, 2. preset textures, 3. imported textures.
        // as long as imported textures gets spliced from the list
        if (imgIndex >= loadedTextures.Count + presetTextures.Length)
        {
            // Example: with 3 loaded and 5 preset textures, index 9 maps to importedTextures[1].
            Destroy(importedTextures[imgIndex - (loadedTextures.Count + presetTextures.Length)]);
        }
        // The emptied slot now points at the material and sprite of index loadedTextures.Count,
        // and its name is cleared.
        imageMaterials[imgIndex] = GetMatByIndex(loadedTextures.Count);
        imageMatNames[imgIndex] = "";
        imageSprites[imgIndex] = GetSpriteByIndex(loadedTextures.Count);
    }

    public int imageSpriteCount()
    {
        return imageSprites.Count;
    }

    public static DieImages instance
    {
        get
        {
            if (_instance == null)
            {
                // On first access the component is found in the scene and cached for later calls.
                _instance = GameObject.FindObjectOfType<DieImages>().GetComponent<DieImages>();
            }
            return _instance;
        }
    }

    public void AppendLoadedTexture(Texture2D tex)
    {
        loadedTextures.Add(tex);
    }

    /// <summary>
    /// Adds a slot at the end of all three lists, with material and sprite left to be built lazily,
    /// and returns its index. Example: 3 loaded, 5 preset and no imported textures gives 8.
    /// </summary>
    public int AppendLoadedTextureRuntime(Texture2D tex)
    {
        importedTextures.Add(tex);
        imageMaterials.Add(null);
        imageMatNames.Add(tex.name);
        imageSprites.Add(null);
        return imageMatNames.Count - 1;
    }

    private void Awake()
    {

        // Built in Awake so the lists exist before Start or other scripts ask for materials.
        RebuildMaterialList();
    }

    /// <summary>
    /// Replaces the lists with fresh ones in loaded, preset, imported order; previously built
    /// materials and sprites are dropped, not destroyed. Only loaded names pass through
    /// DiceIO.Sanitise.
    /// </summary>
    public void RebuildMaterialList()
    {
        imageMaterials = new List<Material>();
        imageMatNames = new List<string>();
        imageSprites = new List<Sprite>();
        for (int i = 0; i < loadedTextures.Count; i++)
        {
            imageMaterials.Add(null);
            imageMatNames.Add(DiceIO.Sanitise(loadedTextures[i].name));
            imageSprites.Add(null);
        }
        for (int i = 0; i < presetTextures.Length; i++)
        {
            imageMaterials.Add(null);
            imageMatNames.Add(presetTextures[i].name);
            imageSprites.Add(null);
        }
        for (int i = 0; i < importedTextures.Count; i++)
        {
            imageMaterials.Add(null);
            imageMatNames.Add(importedTextures[i].name);
            imageSprites.Add(null);
        }
    }

    public static Material GetMatByName(string n)
    {
        return instance.GetMatByIndex(GetIndexByName(n));
    }

    /// <summary>
    /// Builds the material on first request from faceImageMaterial and the texture in the matching
    /// range. A null name redirects i to loadedTextures.Count, so the material comes from and is
    /// cached in that slot.
    /// </summary>
    public Material GetMatByIndex(int i)
    {
        if (imageMaterials[i] == null)
        {
            if (imageMatNames[i] == null)
            {
                i = loadedTextures.Count;
            }
            if (i < loadedTextures.Count)
            {
                Material m = new Material(faceImageMaterial);
                m.name = DiceIO.Sanitise(loadedTextures[i].name);
                m.mainTexture = loadedTextures[i];
                imageMaterials[i] = m;
            }
            else if (i < loadedTextures.Count + presetTextures.Length)
            {
                // Example: with 3 loaded textures, i = 5 gives presetTextures[2].
                int j = i - loadedTextures.Count;
                Material m = new Material(faceImageMaterial);
                m.name = presetTextures[j].name;
                m.mainTexture = presetTextures[j];
                imageMaterials[i] = m;
            }
            // textures that the user has added in
            else
            {
                // Example: 3 loaded and 5 presets, i = 10 gives importedTextures[2].
                int j = i - loadedTextures.Count - presetTextures.Length;
                Material m = new Material(faceImageMaterial);
                m.name = DiceIO.Sanitise(importedTextures[j].name);
                m.mainTexture = importedTextures[j];
                imageMaterials[i] = m;
            }
        }

        return imageMaterials[i];
    }

    /// <summary>
    /// Uses the same range mapping as GetMatByIndex but returns the texture itself with no caching;
    /// an unknown name gives the texture at the fallback index.
    /// </summary>
    public Texture GetTexByName(string n)
    {
        int i = GetIndexByName(n);
        // user data textures
        if (i < loadedTextures.Count)
        {
            return loadedTextures[i];
        }
        // preset textures
        if (i < loadedTextures.Count + presetTextures.Length)
        {
            int j = i - loadedTextures.Count;
            return presetTextures[j];
        }
        // textures added by user
        int k = i - loadedTextures.Count - presetTextures.Length;
        return importedTextures[k];
    }

    public static Sprite GetSpriteByName(string n)
    {
        return instance.GetSpriteByIndex(GetIndexByName(n));
    }

    /// <summary>
    /// Same lazy scheme as GetMatByIndex; each sprite covers the whole texture with a centred pivot
    /// and 100 pixels per unit.
    /// </summary>
    public Sprite GetSpriteByIndex(int i)
    {
        if (imageSprites[i] == null)
        {
            if (imageMatNames[i] == null)
            {
                i = loadedTextures.Count;
            }
            if (i < loadedTextures.Count)
            {
                imageSprites[i] = Sprite.Create(loadedTextures[i], new Rect(0, 0, loadedTextures[i].width, loadedTextures[i].height), new Vector2(0.5f, 0.5f), 100);
            }
            else if (i < loadedTextures.Count + presetTextures.Length)
            {
                int j = i - loadedTextures.Count;
                imageSprites[i] = Sprite.Create(presetTextures[j], new Rect(0, 0, presetTextures[j].width, presetTextures[j].height), new Vector2(0.5f, 0.5f), 100);
            }
            // textures that the user has added in
            else
            {
                int j = i - loadedTextures.Count - presetTextures.Length;
                imageSprites[i] = Sprite.Create(importedTextures[j], new Rect(0, 0, importedTextures[j].width, importedTextures[j].height), new Vector2(0.5f, 0.5f), 100);
            }
        }
        return imageSprites[i];
    }

    /// <summary>
    /// An out-of-range index or a null name returns the name at loadedTextures.Count instead.
    /// </summary>
    public static string GetNameByIndex(int i)
    {
        int fallbackIndex = loadedTextures.Count;
        if (i < instance.imageMatNames.Count && instance.imageMatNames[i] != null)
        {
            return instance.imageMatNames[i];
        }
        return instance.imageMatNames[fallbackIndex];
    }

    /// <summary>
    /// Tries an exact name match first, then compares only the text after the last '/' or '\\'.
    /// Example: "folder/cat.png" matches a stored "cat.png". With no match, returns
    /// loadedTextures.Count.
    /// </summary>
    public static int GetIndexByName(string n)
    {
        char[] brk = { '/', '\\' };

        for (int i = 0; i < instance.imageMatNames.Count; i++)
        {
            if (instance.imageMatNames[i] == n)
            {
                return i;
            }
        }
        // get directory names and match last one
        string[] splitname = n.Split(brk);
        
        for (int i = 0; i < instance.imageMatNames.Count; i++)
        {
            if (instance.imageMatNames[i] != null)
            {
                string[] targetsplitname = instance.imageMatNames[i].Split(brk);
                if (targetsplitname[targetsplitname.Length - 1] == splitname[splitname.Length - 1])
                {
                    return i;
                }
            }
        }

        int fallbackIndex = loadedTextures.Count;
        return (fallbackIndex);
    }

    /// <summary>
    /// The icon cache is reallocated, losing any rendered icons, whenever its length differs from
    /// the shape count. The loop does not stop at the first match, so every shape with that name is
    /// handled.
    /// </summary>
    public static void SetShapeIcon(string shapeName, Image targetImage)
    {
        // Init array if its null or dodgy
        if (instance.renderedShapeIcons == null || instance.renderedShapeIcons.Length != ShapeList.shapes.Length)
        {
            instance.renderedShapeIcons = new Sprite[ShapeList.shapes.Length];
        }
        // Find index of shape we want to build an icon for
        for (int i = 0; i < ShapeList.shapes.Length; i++)
        {
            if (ShapeList.shapes[i].gameObject.name == shapeName)
            {
                // If that shapes icon is null, render one
                if (instance.renderedShapeIcons[i] == null)
                {
                    // With no cached icon, HotbarIconGen renders one and is given the target
                    // image.
                    HotbarIconGen.instance.RenderShapeIcon(i, targetImage);
                }
                else
                {
                    targetImage.sprite = instance.renderedShapeIcons[i];
                }
            }
        }
    }

    /// <summary>
    /// On mobile a second request is ignored while the picker is busy; on desktop the dialog is
    /// async and its result arrives in Instance_OnOpenFilesComplete.
    /// </summary>
    public void BeginImageImport()
    {
        if (GlobalStuff.IsMobile())
        {
            if(NativeGallery.IsMediaPickerBusy())
            {
                return;
            }
            PickImageMobile();
        }
        else
        {
            var extensions = new[] {
                new ExtensionFilter("Image Files", new string[] { "png","jpg","jpeg" })
            };
            FileBrowser.Instance.OpenSingleFileAsync("Select Image", "", "", extensions);
        }
    }

    private void Instance_OnOpenFilesComplete(bool selected, string singleFile, string[] files)
    {
        if (selected)
        { // if user picked a file
            PickImagePC(singleFile);
        }
    }
    /// <summary>
    /// Ignores empty or missing paths. Strips the directory by either separator and splits the
    /// extension at the last dot. Example: "C:\pics\cat.png" gives "cat" and ".png"; if "cat.png"
    /// already exists in the data folder it tries "cat 2.png", "cat 3.png" and so on.
    /// </summary>
    private void PickImagePC(string path)
    {
        if (path == "")
        {
            return;
        }

        if(!System.IO.File.Exists(path))
        {
            return;
        }

        // first get the filename from path
        string newFileName = path;

        if (newFileName.Contains("\\"))
        {
            newFileName = newFileName.Substring(newFileName.LastIndexOf("\\") + 1);
        }
        if (newFileName.Contains("/"))
        {
            newFileName = newFileName.Substring(newFileName.LastIndexOf("/") + 1);
        }

        string extension = "";
        if (newFileName.Contains("."))
        {
            extension = newFileName.Substring(newFileName.LastIndexOf("."));
            newFileName = newFileName.Substring(0, newFileName.LastIndexOf("."));
        }

        string baseFileName = newFileName;
        try
        {
            int suffix = 2;
            while (System.IO.File.Exists(DiceIO.diceDataPath + newFileName + extension))
            {
                newFileName = baseFileName + " " + suffix.ToString();
                suffix++;
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
            ErrorDisplay.ShowError(e.Message);
        }
        // The file is copied into the data folder and its bytes are read back from that copy.
        // LoadImage replaces the 2x2 placeholder size.
        System.IO.File.Copy(path, DiceIO.diceDataPath + newFileName + extension);
        
        byte[] bytedata = System.IO.File.ReadAllBytes(DiceIO.diceDataPath + newFileName + extension);

        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(bytedata);

        texture.anisoLevel = 2;

        texture.name = newFileName + extension;
        // The new index goes into imageBuildingIndex so AddImageButton builds the button for this
        // slot, placed first in the list.
        imageBuildingIndex = instance.AppendLoadedTextureRuntime(texture);
        AddImageButton(true);
    }

    private void PickImageMobile()
    {
        NativeGallery.GetImageFromGallery((path) =>
        {
            if (path != null)
            {
                // Create Texture from selected image
                Texture2D texture = NativeGallery.LoadImageAtPath(path, imageImport_maxSize, true, true, false);
                if (texture == null)
                {
                    Debug.Log("Couldn't load texture from " + path);
                    return;
                }

                string newFileName = path;
                if (newFileName.Contains("/"))
                {
                    newFileName = newFileName.Substring(newFileName.LastIndexOf("/") + 1);
                }
                if (newFileName.Contains("\\"))
                {
                    newFileName = newFileName.Substring(newFileName.LastIndexOf("\\") + 1);
                }
                if (newFileName == "")
                    newFileName = "Image";

                // now get extension of original file
                string extension;
                byte[] bytedata;
                // The extension is matched case-insensitively and cut off the name. Example:
                // "photo.JPG" gives "photo" and ".jpg". Any other name is kept whole and saved as
                // ".png".
                if (newFileName.EndsWith(".jpeg", System.StringComparison.OrdinalIgnoreCase))
                {
                    extension = ".jpeg";
                    newFileName = newFileName.Substring(0, (newFileName.Length - 5));
                }
                else if (newFileName.EndsWith(".jpg", System.StringComparison.OrdinalIgnoreCase))
                {
                    extension = ".jpg";
                    newFileName = newFileName.Substring(0, (newFileName.Length - 4));
                }
                else if (newFileName.EndsWith(".png", System.StringComparison.OrdinalIgnoreCase))
                {
                    extension = ".png";
                    newFileName = newFileName.Substring(0, (newFileName.Length - 4));
                }
                else
                {
                    extension = ".png";
                }
                // The flag passed to GetTextureBytes depends on whether the chosen extension is
                // ".png".
                if (extension == ".png")
                    bytedata = NativeGallery.GetTextureBytes(texture, false);
                else
                    bytedata = NativeGallery.GetTextureBytes(texture, true);
                // destroy the texture we made earlier
                Destroy(texture);

                // SaveImage returns the name it used, and that name goes on the rebuilt texture;
                // the texture is recreated from the same bytes that were saved.
                newFileName = DiceIO.SaveImage(bytedata, newFileName, extension);

                // ok now import the final texture
                texture = new Texture2D(2, 2);
                texture.LoadImage(bytedata);

                texture.anisoLevel = 2;

                // hopefully this is unique
                texture.name = newFileName + extension;
                imageBuildingIndex = instance.AppendLoadedTextureRuntime(texture);

                AddImageButton(true);
            }
        }, "Select an image", "image/*");
    }
    /// <summary>
    /// Only clears the chooser and arms building; the buttons themselves are added by later calls
    /// to ProgressiveImageUIBuilding.
    /// </summary>
    public void BuildImageUI()
    {
        imageUIHasBeenBuilt = true;
        imageBuildingIndex = 0;

        foreach (Transform child in imageButtonListHolder)
        {
            GameObject.Destroy(child.gameObject);
        }

        buildingImageUI = true;
    }

    /// <summary>
    /// Progresses only while the chooser is showing or an icon is being chosen. Example: with 45
    /// sprites, calls cover 0–19, 20–39, then 40–44; the index reaches 60, which is at least 45, so
    /// building stops.
    /// </summary>
    public void ProgressiveImageUIBuilding()
    {
        if (buildingImageUI && (showingImageUI || SavedRollEditor.choosingIcon))
        {

            for (int i = 0; i < 20; i++)
            {
                if (imageBuildingIndex < instance.imageSpriteCount())
                    AddImageButton();

                imageBuildingIndex++;
            }

            if(imageBuildingIndex >= instance.imageSpriteCount())
            {
                buildingImageUI = false;
            }
        }
    }

    private void AddImageButton(bool addToFront=false)
    {
        GameObject newButton = Instantiate(imageButtonPrefab);
        newButton.transform.SetParent(imageButtonListHolder, false);
        newButton.GetComponent<Image>().sprite = instance.GetSpriteByIndex(imageBuildingIndex);
        // Copied because the delegates would otherwise read the field later, after it has moved on
        // to other indices.
        int capturedIndex = imageBuildingIndex;
        newButton.GetComponent<BetterButton>().onClick.AddListener(delegate
        {
            instance.SelectImage(capturedIndex);
        });
        newButton.GetComponent<BetterButton>().onSecondaryClick.AddListener(delegate
        {
            ShowImagePopup(capturedIndex, newButton);
        });
        // Imported images go to the front so the newest shows first.
        if (addToFront)
        {
            newButton.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Ignored while the list is still being built.
    /// </summary>
    public void ShowImagePopup(int imageMatIndex, GameObject buttonObj)
    {
        if (buildingImageUI)
            return;

        deletePopupIndex = imageMatIndex;
        deleteImageSelectButton = buttonObj;
        UIStuff.instance.ShowImagePopup();
    }

    public void DeleteImageFromPopup()
    {
        UIStuff.instance.DismissPopups();
        bool canDelete = true;
        // if between...
        if (deletePopupIndex >= loadedTextures.Count && deletePopupIndex < loadedTextures.Count + instance.presetTextures.Length)
            canDelete = false;

        if (canDelete)
        {
            PopupDialogue.instance.DeleteImagePopup(deletePopupIndex, deleteImageSelectButton);
        }
        else
        {
            PopupDialogue.instance.CantDeleteImagePopup(deletePopupIndex);
        }
    }

    /// <summary>
    /// Ignored while building. Routes the choice to the saved-roll editor when an icon is being
    /// chosen, otherwise to the die editor, then closes the chooser.
    /// </summary>
    public void SelectImage(int imageMatIndex)
    {
        if (buildingImageUI)
            return;
        
        if (!SavedRollEditor.choosingIcon)
        {
            DieEdit.instance.SelectImage(imageMatIndex);
        }
        else
        {
            SavedRollEditor.instance.SelectImage(imageMatIndex);
        }

        CancelChooseImage();
    }

    /// <summary>
    /// Returns to the menu the chooser was opened from, clearing the icon-choosing flag on the way.
    /// </summary>
    public void CancelChooseImage()
    {
        showingImageUI = false;
        if (SavedRollEditor.choosingIcon)
        {
            SavedRollEditor.choosingIcon = false;
            UIStuff.ShowMenu("editSavedRoll");
        }
        else
            UIStuff.ShowMenu("edit");
    }
}
