/*
 * Keeps the program-wide lists of dice and saved rolls and handles creating, cloning, deleting and
 * editing them. Start runs first-time setup, loads saved files through DiceIO, then refreshes the
 * browser. Each frame, a pressed hotkey spawns every die bound to it and prepares the first saved
 * roll bound to it. An edit starts with EditSO or EditSavedRoll, which record the stored target
 * and its original label. A later Finish, FinishAsCopy or Cancel call relies on that state: it
 * copies the editor's working object back onto the target, or onto a fresh clone, and saves it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DieCollection : MonoBehaviour
{
    /// <summary>
    /// Static and shared across the program; appending does not check for duplicates, so loading
    /// the same files twice lists them twice.
    /// </summary>
    public static List<Die> diceSOs = new List<Die>();
    public static List<SavedRoll> savedRolls = new List<SavedRoll>();

    static DieCollection _instance;
    public static DieCollection instance
    {
        get
        {
			if (_instance == null)
			{
				// Found once in the scene and cached; later calls reuse it while the object
				// exists.
				_instance = FindObjectOfType<DieCollection>().GetComponent<DieCollection>();
			}

            return _instance;
        }
    }

    /// <summary>
    /// Labels captured when an edit starts; the FinishAsCopy methods compare against them to decide
    /// whether to append " Copy".
    /// </summary>
    string originalDieLabel = "";
    string originalSavedRollLabel = "";

    /// <summary>
    /// -1 until EditSavedRoll sets it; FinishSavedRollEditAsCopy moves it to the clone's index.
    /// </summary>
    int editingIndexofSavedRoll = -1;

    public GameObject disregardIconPrefab;
    public GameObject pinIconPrefab;

    void Start()
    {
        DefaultDiceAndRolls.FirstSetupCheck();
        DiceIO.LoadAllFiles(DiceIO.diceDataPath);
        DiceBrowser.instance.UpdateUI();
    }

    public static void AppendLoadedDice(List<Die> loadedDice, bool debug = false)
    {
        for(int i = 0; i < loadedDice.Count; i++)
        {
            // Normalises separators, then strips one leading slash: "\Folder\d6" becomes
            // "/Folder/d6", then "Folder/d6". A path of just "/" is kept as is.
            loadedDice[i].localPath = loadedDice[i].localPath.Replace('\\', '/');

            if(debug) Debug.Log("lodadedDice localpath: " + loadedDice[i].localPath);

            if (loadedDice[i].localPath.Substring(0, 1) == "/" && loadedDice[i].localPath.Length > 1)
            {
                loadedDice[i].localPath = loadedDice[i].localPath.Substring(1);
            }

            diceSOs.Add(loadedDice[i]);
        }
    }

    public static void AppendLoadedRolls(List<SavedRoll> loadedRolls)
    {
        for (int i = 0; i < loadedRolls.Count; i++)
        {
            // Only the leading slash is stripped here; backslashes are left unchanged.
            if (loadedRolls[i].localPath.Substring(0, 1) == "/" && loadedRolls[i].localPath.Length > 1)
            {
                loadedRolls[i].localPath = loadedRolls[i].localPath.Substring(1);
            }
            savedRolls.Add(loadedRolls[i]);
        }
    }

    void Update()
    {
        if(Input.anyKeyDown && UIStuff.CanUseKeyboardShortcut())
        {
            // Raised 0.2 units per die spawned this frame, so three dice sharing a key spawn at
            // offsets 0, 0.2 and 0.4 instead of overlapping.
            Vector3 spawnOffset = Vector3.zero;
            for(int i = 0; i < diceSOs.Count; i++)
            {
                if (diceSOs[i].rollHotkey != KeyCode.None && Input.GetKeyDown(diceSOs[i].rollHotkey))
                {
                    DieSpawner.SpawnDie(diceSOs[i], true);
                    // Moves the newest entry of DieCounter.activeDice, taken as the die just
                    // spawned.
                    DieCounter.activeDice[DieCounter.activeDice.Count - 1].transform.position += spawnOffset;
                    spawnOffset += Vector3.up * 0.2f;
                }
            }


            for (int i = 0; i < savedRolls.Count; i++)
            {
                if(savedRolls[i].rollHotkey != KeyCode.None && Input.GetKeyDown(savedRolls[i].rollHotkey))
                {
                    DiceExpression.PrepareSavedRoll(i);
                    // Stops at the first match, so one key press prepares at most one saved roll.
                    break;
                }
            }
        }
    }


    /// <summary>
    /// The stored die being edited; the copy-finish path points it at the clone, so the finished
    /// edit lands there.
    /// </summary>
    Die editingDieReference;
    public Die AddNewDiceSO(string targetLocalPath = "", bool saveNow = true)
    {
        List<int> shapesList = new List<int>();

        // Collects indices of shapes with at most 48 faces that also pass a category or name rule;
        // one is then picked at random.
        for (int i = 0; i < ShapeList.shapes.Length; i++)
        {
            if(ShapeList.shapes[i].modelFaceCount <= 48) //48 is arbitrarily chosen
            {
                if ((ShapeList.shapes[i].shapeCategory == "Platonic")
                    || (ShapeList.shapes[i].shapeCategory == "Catalan" && ShapeList.shapes[i].modelFaceCount < 60)
                    || (ShapeList.shapes[i].shapeCategory == "Bipyramids & Trapezohedra" && ShapeList.shapes[i].modelFaceCount <= 14 && !ShapeList.shapes[i].impossibleCollider)
                    || (ShapeList.shapes[i].shapeCategory == "Crystal Dice" && ShapeList.shapes[i].modelFaceCount <= 8)
                    || (ShapeList.shapes[i].shape == "2-Sided Cube" || ShapeList.shapes[i].shape == "3-Sided Cube" || ShapeList.shapes[i].shape == "Cube" || ShapeList.shapes[i].shape == "Rounded Cube" || ShapeList.shapes[i].shape == "Framed Tetrahedron" || ShapeList.shapes[i].shape == "Framed Cube" || ShapeList.shapes[i].shape == "Framed Octahedron" || ShapeList.shapes[i].shape == "Framed Pentagonal Trapezohedron" || ShapeList.shapes[i].shape == "Framed Dodecahedron" || ShapeList.shapes[i].shape == "Framed Icosahedron")
                    )
                {
                    shapesList.Add(i);
                }
            }
        }

        // The integer overload excludes the upper bound, so the pick lies in 0 to Count-1.
        int chosenIndex = shapesList[Random.Range(0, shapesList.Count)];
        int intendedFaceCount = ShapeList.shapes[chosenIndex].modelFaceCount;
        Die d = ScriptableObject.CreateInstance<Die>();
        d.Init(ShapeList.shapes[chosenIndex].gameObject, intendedFaceCount);
        // A 20-face shape gives the label "New d20".
        d.label = "New d" + intendedFaceCount;
        d.RandomAppearance();
        d.faceFont = Random.Range(0, DieFonts.instance.faceTextPrefabs.Length);
        d.localPath = targetLocalPath;
        // Without saveNow the path stays targetLocalPath and the browser is not refreshed; the
        // caller handles both.
        if (saveNow)
        {
            d.localPath = DiceIO.SaveDice(d);
        }

        diceSOs.Add(d);

        if (saveNow)
        {
            DiceBrowser.instance.UpdateUI();
        }
        return d;
    }

    public Die CloneSO(Die dieSO)
    {
        Die d = ScriptableObject.CreateInstance<Die>();
        d.CopyFrom(dieSO);
        d.label = dieSO.label + " Copy";
        // Placed right after the source; if the source is not in the list, IndexOf gives -1 and
        // the clone goes to index 0.
        diceSOs.Insert(diceSOs.IndexOf(dieSO) + 1, d);
        // Keeps the source's folder but drops its filename, so SaveDice assigns a new file instead
        // of overwriting the source's.
        d.localPath = HelperFuncs.GetPathWithoutFilename(dieSO.localPath); //clear filename if any
        d.localPath = DiceIO.SaveDice(d);

        return d;
    }

    public void EditSO(Die dieSO, bool isNewDie=false)
    {
        // A null label is stored as "" so the later comparison still works.
        originalDieLabel = dieSO.label ?? "";
        UIStuff.ShowMenu("edit");

        editingDieReference = dieSO;
        DieEdit.instance.InitEditDie(dieSO, isNewDie);
        UIStuff.ShowMenu("edit");
        DieEdit.instance.UpdateUI();
    }

    public void DeleteSO(Die dieSO, bool deleteFile = true)
    {
        // Passing false removes the die from the list only and leaves any file on disk.
        if(deleteFile) DiceIO.DeleteDieFile(dieSO);
        diceSOs.Remove(dieSO);
    }

    public void FinishSOEditAsCopy()
    {
        // The clone is made from the stored, pre-edit die; FinishSOEdit then applies the edits to
        // the clone and leaves the original untouched.
        Die clonedDie = CloneSO(editingDieReference);
        clonedDie.iconSprite = null; //will autocreate new one
        editingDieReference = clonedDie;

        // If the user kept the label, it gets " Copy" too, e.g. "Fire d6" becomes "Fire d6 Copy",
        // matching the clone.
        if(originalDieLabel == DieEdit.editDie.label)
        {
            DieEdit.editDie.label += " Copy";
        }

        // Points the save at the clone's file rather than the original's.
        DieEdit.editDie.localPath = clonedDie.localPath;
        clonedDie.CacheMaterial();
        FinishSOEdit();
    }

    public void CancelSOEdit()
    {
        UIStuff.ShowMenu("main");
        // Removes the editor's preview object; a new die's list entry is then dropped without
        // touching disk.
        Destroy(DieEdit.editObj.gameObject);

        if (DieEdit.isEditingNewDie)
        {
            DeleteSO(DieEdit.sourceDie, false);
            DiceBrowser.instance.UpdateUI();
        }
    }

    public void FinishSOEdit()
    {
        UIStuff.ShowMenu("main");

        // maxValue is the highest Number face value or RandomRange bound; other face types are
        // ignored. Faces 1, 2, 3 plus a range 2–8 give 8. With no such faces it stays
        // int.MinValue.
        int newHighestValue = int.MinValue;

        for(int i = 0; i < DieEdit.editDie.faceCount; i++)
        {
            if(DieEdit.editDie.faces[i].valueType == FaceValueType.RandomRange)
            {
                if(DieEdit.editDie.faces[i].minValue > newHighestValue) newHighestValue = DieEdit.editDie.faces[i].minValue;
                if (DieEdit.editDie.faces[i].maxValue > newHighestValue) newHighestValue = DieEdit.editDie.faces[i].maxValue;
            }
            if(DieEdit.editDie.faces[i].valueType == FaceValueType.Number && DieEdit.editDie.faces[i].faceValue > newHighestValue)
            {
                newHighestValue = DieEdit.editDie.faces[i].faceValue;
            }
        }

        // Copied before maxValue is set, so the computed value replaces whatever CopyFrom brought
        // over.
        editingDieReference.CopyFrom(DieEdit.editDie);
        editingDieReference.maxValue = newHighestValue;
        // The working copy is what gets saved; its returned path is kept on the stored die.
        editingDieReference.localPath = DiceIO.SaveDice(DieEdit.editDie);
        editingDieReference.CacheMaterial();
        editingDieReference.iconSprite = null; //will autocreate new one
        Destroy(DieEdit.editObj.gameObject);

        DiceBrowser.instance.UpdateUI();
    }

    public int AddNewSavedRollSO(string targetLocalPath = "", bool saveNow = true)
    {
        SavedRoll savedRoll = ScriptableObject.CreateInstance<SavedRoll>();
        savedRoll.Init();

        // The input field's text is used only while the main expression is evaluating. Otherwise
        // the dice on the table supply the expression. With neither, Init's default stays.
        if(ExpressionInput.instance.rollExpressionInputField.text != "" && DiceExpression.mainInstance.evaluating)
        {
            savedRoll.expression = ExpressionInput.instance.rollExpressionInputField.text;
        }

        if (!DiceExpression.mainInstance.evaluating && DieCounter.activeDice.Count > 0)
        {
            savedRoll.expression = DieCounter.instance.GetRollAsExpression();
        }

        savedRoll.label = savedRoll.expression;
        savedRoll.localPath = targetLocalPath;
        if (saveNow)
        {
            savedRoll.localPath = DiceIO.SaveRoll(savedRoll);
        }

        savedRolls.Add(savedRoll);

        if (saveNow)
        {
            DiceBrowser.instance.UpdateUI();
        }

        // Returns the new roll's index in the list.
        return savedRolls.IndexOf(savedRoll);
    }

    public int CloneSavedRoll(int rollIndex)
    {
        SavedRoll cloned = ScriptableObject.CreateInstance<SavedRoll>();
        cloned.CopyFrom(savedRolls[rollIndex]);
        cloned.label = savedRolls[rollIndex].label + " Copy";
        // Cleared so the clone does not share the source's hotkey.
        cloned.rollHotkey = KeyCode.None;
        cloned.localPath = HelperFuncs.GetPathWithoutFilename(savedRolls[rollIndex].localPath);
        cloned.localPath = DiceIO.SaveRoll(cloned);
        // Placed after the source; the returned index is where the clone now sits.
        savedRolls.Insert(rollIndex + 1, cloned);

        return rollIndex + 1;
    }

    public void DeleteSavedRoll(int rollIndex, bool deleteFile = true)
    {
        if (deleteFile) DiceIO.DeleteRollFile(savedRolls[rollIndex]);
        savedRolls.RemoveAt(rollIndex);
    }

    public void EditSavedRoll(int i, bool isNewRoll = false)
    {
        originalSavedRollLabel = savedRolls[i].label ?? "";
        UIStuff.ShowMenu("editSavedRoll");

        editingIndexofSavedRoll = i;
        SavedRollEditor.instance.InitEditRoll(savedRolls[i], isNewRoll);
    }

    public void FinishSavedRollEditAsCopy()
    {
        // Later edits go to the clone at its new index; the source roll keeps its old values.
        editingIndexofSavedRoll = CloneSavedRoll(editingIndexofSavedRoll);

        if (originalSavedRollLabel == SavedRollEditor.instance.editRoll.label)
        {
            SavedRollEditor.instance.editRoll.label += " Copy";
        }

        SavedRollEditor.instance.editRoll.localPath = savedRolls[editingIndexofSavedRoll].localPath;
        FinishSavedRollEdit();
    }

    public void CancelSavedRollEdit()
    {
        UIStuff.ShowMenu("main");
        if (SavedRollEditor.isEditingNewRoll)
        {
            // Finds the placeholder by reference and removes it from the list only, without
            // deleting a file.
            DeleteSavedRoll(savedRolls.IndexOf(SavedRollEditor.instance.sourceRoll), false);
            DiceBrowser.instance.UpdateUI();
        }
    }

    public void FinishSavedRollEdit()
    {
        UIStuff.ShowMenu("main");
        // Copies the working roll onto the stored one, then saves the working roll and keeps the
        // returned path.
        savedRolls[editingIndexofSavedRoll].CopyFrom(SavedRollEditor.instance.editRoll);
        savedRolls[editingIndexofSavedRoll].localPath = DiceIO.SaveRoll(SavedRollEditor.instance.editRoll);
        DiceBrowser.instance.UpdateUI();
    }

}
