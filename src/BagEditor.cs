using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "editBag" screen: names a new bag (folder) or renames one. UIStuff shows the screen before
/// BeginEdit fills it.
/// </summary>
public class BagEditor : MonoBehaviour
{
    static BagEditor _instance;
    public static BagEditor instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<BagEditor>().GetComponent<BagEditor>();
            return _instance;
        }
    }

    public InputField bagNameField;

    // A new bag gets the folder being browsed (ending in "/"); a rename gets the bag's own folder
    // path. MakeBag takes the containing folder from either form.
    string editPath = "";
    bool editIsNew;

    public static void BeginEdit(string path, bool isNew)
    {
        instance.editPath = path;
        instance.editIsNew = isNew;

        if (isNew)
            instance.bagNameField.text = "New Bag";
        else
            instance.bagNameField.text = path.Substring(path.LastIndexOf('/') + 1);
    }

    public void ConfirmEditBag()
    {
        DiceIO.MakeBag(editPath, DiceIO.SanitiseFilename(bagNameField.text), editIsNew);
        UIStuff.ShowMenu("main");
        DiceBrowser.instance.UpdateUI();
    }

    public void CancelEditBag()
    {
        UIStuff.ShowMenu("main");
    }
}
