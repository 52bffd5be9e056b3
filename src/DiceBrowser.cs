/*
 * Shows the dice data folder as nested bags, with one button per subfolder, die and saved roll
 * found directly in the current folder. The current folder is kept both as a full forward-slash
 * path and as the part after DiceIO.diceDataPath, and that pair is written to PlayerPrefs on each
 * change so Init can restore it next time. GoToDirectory and GoToParentDirectory change that pair
 * and then rebuild the buttons through UpdateUI. Item lists come from DieCollection, which
 * UpdateUI sorts in place before building, so captured roll indices refer to the sorted order.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.IO;
using System.Collections.Generic;

public class DiceBrowser : MonoBehaviour {

    /// <summary>
    /// Tells UIStuff.ShowHotbarPopup which kind of entry a secondary click came from.
    /// </summary>
    public enum HotbarItemType
    {
        None,
        Bag,
        Die,
        Roll
    }

    static DiceBrowser _instance;
    /// <summary>
    /// Full path with '/' separators; GoToDirectory and GoToParentDirectory leave it ending in "/".
    /// </summary>
    public string currentDirectory = "";
    /// <summary>
    /// The part of currentDirectory after diceDataPath: "" at the root, otherwise like "Weapons/",
    /// the same form item folders are reduced to in UpdateUI.
    /// </summary>
    string currentLocalDirectory = "";
    bool initialised = false;

    public Transform directoryItemsHolder;
    public Transform parentBagButton;
    public Transform hotbarAddButton;
    public GameObject bagButtonPrefab;
    public GameObject itemButtonPrefab;

    /// <summary>
    /// Found by a scene search on first access, then cached.
    /// </summary>
    public static DiceBrowser instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DiceBrowser>().GetComponent<DiceBrowser>();
            }

            return _instance;
        }
    }

    // Use this for initialization
    void Start () {
        Init();
    }

    void Init()
    {
        // UpdateUI, GoToDirectory and GoToParentDirectory call Init, so the saved path is restored
        // whichever of them runs before Start.
        if (initialised)
            return;
        initialised = true;
        currentDirectory = DiceIO.diceDataPath.Replace('\\', '/');
        // Replace keeps the length, so this gives "" and the browser starts at the root.
        currentLocalDirectory = currentDirectory.Substring(DiceIO.diceDataPath.Length);

        //check if the path we have selected is valid
        if (PlayerPrefs.GetString("diceBrowserCurrentPath", currentDirectory).Replace('\\', '/').Contains(DiceIO.diceDataPath.Replace('\\', '/')))
        {
            // The saved pair is used only if the full path contains the data path and still exists
            // on disk; otherwise the root stays. The local path is taken as saved, not recomputed.
            string currentPathFromPrefs = PlayerPrefs.GetString("diceBrowserCurrentPath", currentDirectory);
            string currentLocalPathFromPrefs = PlayerPrefs.GetString("diceBrowserCurrentPathLocal", currentLocalDirectory);
            if (Directory.Exists(currentPathFromPrefs))
            {
                currentDirectory = currentPathFromPrefs;
                currentLocalDirectory = currentLocalPathFromPrefs;
            }
        }

        // Writes back so the stored pair matches the folder finally chosen, including the root
        // fallback.
        SaveCurrentBagPath();
    }

    /// <summary>
    /// Both keys are written together so Init always reads a matching full and local path.
    /// </summary>
    void SaveCurrentBagPath()
    {
        PlayerPrefs.SetString("diceBrowserCurrentPath", currentDirectory);
        PlayerPrefs.SetString("diceBrowserCurrentPathLocal", currentLocalDirectory);
    }

    public void UpdateUI()
    {
        Init();


        int itemCountInCurrentDirectory = 0;

        // Sorting here, before any button is built, fixes the indices captured for roll buttons
        // below.
        DieCollection.diceSOs.Sort(new Comparison<Die>(Die.HotbarSort));
        DieCollection.savedRolls.Sort(new Comparison<SavedRoll>(SavedRoll.HotbarSort));

        // The parent and add buttons are kept; every other child is destroyed.
        foreach (Transform child in directoryItemsHolder)
        {
            if (child != parentBagButton && child != hotbarAddButton)
                Destroy(child.gameObject);
        }

        // There is no parent to go back to at the root.
        if (currentLocalDirectory == "")
        {
            parentBagButton.gameObject.SetActive(false);
        }
        else
        {
            parentBagButton.gameObject.SetActive(true);
        }
        
        //splits directory into individual bag names and puts them in an array
        string[] bagNameSplits = currentDirectory.Split('/');

        List<string> subDirectories = new List<string>(Directory.GetDirectories(currentDirectory));
        // Each subfolder becomes a bag button, in AlphanumericSort order.
        subDirectories.Sort(new Comparison<string>(HelperFuncs.AlphanumericSort));

        for (int i = 0; i < subDirectories.Count; i++)
        {
			Transform newBagButton = Instantiate(bagButtonPrefab).transform;
			newBagButton.SetParent(directoryItemsHolder, false);

			subDirectories[i] = subDirectories[i].Replace('\\', '/');
			string[] subDirSplit = subDirectories[i].Split('/');

            // GetDirectories returns paths without a trailing separator, so the last segment is
            // the folder name: "C:/Dice/Weapons" gives "Weapons".
            string bagName = subDirSplit[subDirSplit.Length - 1];
            newBagButton.GetComponentInChildren<Text>().text = bagName;
            // currentLocalDirectory is read when clicked; the buttons are rebuilt on each
            // navigation, so it still names the folder shown.
            newBagButton.GetComponent<BetterButton>().onClick.AddListener(() => { GoToDirectory(currentLocalDirectory + bagName); });

            string bagPath = subDirectories[i];
            newBagButton.GetComponent<BetterButton>().onSecondaryClick.AddListener(() => { UIStuff.instance.ShowHotbarPopup(null, HotbarItemType.Bag, 0, bagPath); });
        }

        // Dice without an iconSprite are queued here for HotbarIconGen to render into their button
        // images.
        HotbarIconGen.instance.iconsToRender = new List<Image>();
        HotbarIconGen.instance.diceToRender = new List<Die>();
        for (int i = 0; i < DieCollection.diceSOs.Count; i++)
        {
            // Reduces a localPath to its folder with a trailing slash: "Weapons/d20" gives
            // "Weapons/", "d20" gives "", and "/d20" also gives "" because the slash is at index
            // 0.
            string path = DieCollection.diceSOs[i].localPath.Replace('\\', '/');
            if (path.LastIndexOf('/') + 1 > 1)
                path = path.Substring(0, path.LastIndexOf('/') + 1);
            else
                path = "";
            // Only items directly in the current folder are shown; nested bags list their own
            // items.
            if (path == currentLocalDirectory)
            {
                itemCountInCurrentDirectory++;
				Transform newDiceButton = Instantiate(itemButtonPrefab).transform;
				newDiceButton.SetParent(directoryItemsHolder, false);
				Text textComponent = newDiceButton.GetComponentInChildren<Text>();
				textComponent.text = DieCollection.diceSOs[i].label;
				textComponent.color = DieCollection.diceSOs[i].highlightedFaceValueColor;
				Image iconImage = newDiceButton.GetChild(0).GetComponent<Image>();
				if (DieCollection.diceSOs[i].iconSprite != null)
					iconImage.sprite = DieCollection.diceSOs[i].iconSprite;
				else
				{
					HotbarIconGen.instance.iconsToRender.Add(iconImage);
					HotbarIconGen.instance.diceToRender.Add(DieCollection.diceSOs[i]);
				}
				// Copied to a local so each button's listeners keep their own die.
				Die dieSO = DieCollection.diceSOs[i];
				// Click spawns the die, secondary click opens its popup, dragging up spawns it and
				// holds it.
				newDiceButton.GetComponent<BetterButton>().onClick.AddListener(() => { DieSpawner.SpawnDie(dieSO, true); });
				newDiceButton.GetComponent<BetterButton>().onSecondaryClick.AddListener(() => { UIStuff.instance.ShowHotbarPopup(dieSO, HotbarItemType.Die, 0, ""); });
				newDiceButton.GetComponent<BetterButton>().onDraggedUp.AddListener(() => { DieDragger.instance.SpawnAndHold(dieSO); });
			}
		}
        for (int i = 0; i < DieCollection.savedRolls.Count; i++)
        {
            string path = DieCollection.savedRolls[i].localPath.Replace('\\', '/');
            if (path.LastIndexOf('/') + 1 > 1)
                path = path.Substring(0, path.LastIndexOf('/') + 1);
            else
                path = "";
            if (path == currentLocalDirectory)
            {
                itemCountInCurrentDirectory++;
                Transform newRollButton = Instantiate(itemButtonPrefab).transform;
                newRollButton.SetParent(directoryItemsHolder, false);
                Text textComponent = newRollButton.GetComponentInChildren<Text>();
                textComponent.text = DieCollection.savedRolls[i].label;
                textComponent.color = DieCollection.savedRolls[i].labelColour;
                Image iconImage = newRollButton.GetChild(0).GetComponent<Image>();
                iconImage.sprite = DieImages.GetSpriteByName(DieCollection.savedRolls[i].iconName);
                iconImage.color = DieCollection.savedRolls[i].iconColour;
                // Copied because i keeps changing after the loop; the copy is a position in the
                // sorted savedRolls list.
                int rollIndex = i;
                newRollButton.GetComponent<BetterButton>().onClick.AddListener(() => { DiceExpression.PrepareSavedRoll(rollIndex); });
                newRollButton.GetComponent<BetterButton>().onSecondaryClick.AddListener(() => { UIStuff.instance.ShowHotbarPopup(null, HotbarItemType.Roll, rollIndex, ""); });
            }
        }
        // A large index places the add button after every item just built.
        hotbarAddButton.SetSiblingIndex(999999);
    }

    /// <summary>
    /// localPath is relative to the data path; with diceDataPath "D:/Dice/" and localPath "Weapons"
    /// the result is "D:/Dice/Weapons/" and local "Weapons/".
    /// </summary>
    public void GoToDirectory(string localPath)
    {
        Init();
        currentDirectory = (DiceIO.diceDataPath + localPath).Replace('\\', '/') + "/";
        currentLocalDirectory = currentDirectory.Substring(DiceIO.diceDataPath.Length);
        
        SaveCurrentBagPath();
        UpdateUI();
    }

    public void GoToParentDirectory()
    {
        Init();
        // Does nothing at the root, compared against the normalized data path.
        if (currentDirectory == DiceIO.diceDataPath.Replace('\\', '/'))
            return;
        currentDirectory = currentDirectory.Substring(0, currentDirectory.Length - 1);
        // Drops the trailing slash, then cuts after the previous one: "D:/Dice/Weapons/Swords/"
        // becomes "D:/Dice/Weapons/", local "Weapons/".
        currentDirectory = currentDirectory.Substring(0, currentDirectory.LastIndexOf('/') + 1);
        currentLocalDirectory = currentDirectory.Substring(DiceIO.diceDataPath.Length);

        SaveCurrentBagPath();
        UpdateUI();
    }

    /// <summary>
    /// Returns indices into DieCollection.diceSOs of dice labelled diceNameString in the current
    /// bag or any bag nested in it.
    /// </summary>
    public static List<int> GetDiceSOsFromCurrentBag(string diceNameString)
    {
        return GetDiceSOsFromBag(instance.currentDirectory, diceNameString);
    }

    /// <summary>
    /// Matches in path itself come first, then each subfolder in the order GetDirectories returns
    /// it, searched depth-first the same way. Indices are positions in diceSOs and change if that
    /// list is sorted again.
    /// </summary>
    static List<int> GetDiceSOsFromBag(string path, string diceNameString)
    {
        path = path.Replace('\\', '/');
        // Trims one trailing slash so paths with and without one give the same local form; the
        // root gives "".
        if (path.Substring(path.Length - 1) == "/")
            path = path.Substring(0, path.Length - 1);
        List <int> indices = new List<int>();
        string localPath = "";
        if (path.Length > DiceIO.diceDataPath.Length)
            localPath = path.Substring(DiceIO.diceDataPath.Length) + "/";
        for (int i = 0; i < DieCollection.diceSOs.Count; i++)
        {
            
                if (DiceIO.GetContainingFolderPath(DieCollection.diceSOs[i].localPath) == localPath && diceNameString == DieCollection.diceSOs[i].label)
                    indices.Add(i);
        }
        string[] subDirectoryPaths = Directory.GetDirectories(path);
        for (int i = 0; i < subDirectoryPaths.Length; i++)
        {
            List<int> indicesToAdd = GetDiceSOsFromBag(subDirectoryPaths[i], diceNameString);
            for (int j = 0; j < indicesToAdd.Count; j++)
            {
                indices.Add(indicesToAdd[j]);
            }
        }
        return indices;
    }

    /// <summary>
    /// Opens the bag editor for a new bag inside the current folder.
    /// </summary>
    public void AddBag()
    {
        UIStuff.ShowMenu("editBag");
        BagEditor.BeginEdit(currentDirectory, true);
        UIStuff.instance.HidePopups();
    }

    public void AddDie()
    {
        // The new die is placed in the current bag and opened straight away in the editor.
        Die newDice = DieCollection.instance.AddNewDiceSO(currentLocalDirectory, false);
        UIStuff.instance.HidePopups();
        DieCollection.instance.EditSO(newDice, true);
    }

    public void AddRoll()
    {
        // The new saved roll's index in savedRolls is what the roll editor is opened with.
        int index = DieCollection.instance.AddNewSavedRollSO(currentLocalDirectory, false);
        UIStuff.instance.HidePopups();
        DieCollection.instance.EditSavedRoll(index, true);

    }
}
