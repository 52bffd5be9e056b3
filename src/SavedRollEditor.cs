/*
 * Edits a saved roll through UI widgets. InitEditRoll makes a new SavedRoll instance, fills it
 * from the given roll, and keeps the given roll in sourceRoll. Each widget callback writes its
 * value into that copy, and UpdateUI pushes the copy's values back out to every widget. Awake sets
 * the static instance, and the static flags let other classes read the editor's state; SinMachine
 * reads choosingIcon. Setting a hotkey takes two calls: SetHotkey starts listening through
 * RollHotkeys, and EndHotkeyListen stores the key it is given.
 */
using UnityEngine;
using UnityEngine.UI;

public class SavedRollEditor : MonoBehaviour
{
    public Image iconImage;

    public SavedRoll editRoll;
    public static SavedRollEditor instance;
    /// <summary>
    /// Set on every InitEditRoll call from its isNew argument.
    /// </summary>
    public static bool isEditingNewRoll;
    public SavedRoll sourceRoll;
    public GameObject saveAsCopyButton;
    public InputField labelInput;
    public InputField expressionInput;
    public Toggle displayExpressionToggle;
    public Text hotkeyText;
    public NewColorPanel labelColorSelectorNew;
    public NewColorPanel iconColorSelectorNew;
    /// <summary>
    /// BeginChooseRollIcon sets this and nothing here clears it. SinMachine reads it so that the
    /// image menu, when opened for an icon, does not force the edit camera distance.
    /// </summary>
    public static bool choosingIcon = false;
    public RectTransform saveButtonsPanelRect;
    public RectTransform savedRollEditPanel;

    void Awake()
    {
        instance = this; 
    }

    void Start()
    {
        UpdateEditPanels();
        // The panels are scaled again each time the display size event fires, so the layout
        // follows screen changes.
        UIStuff.instance.displaySizeChange.AddListener(() => { UpdateEditPanels(); });
    }

    public void InitEditRoll(SavedRoll roll, bool isNew = false)
    {
        isEditingNewRoll = isNew;
        sourceRoll = roll;
        // A new roll has no earlier version to keep separate, so the save-as-copy button is
        // hidden.
        saveAsCopyButton.SetActive(!isNew);

        // A fresh instance is edited, so the object passed in as sourceRoll is not the one the
        // widgets write to.
        editRoll = ScriptableObject.CreateInstance<SavedRoll>();
        editRoll.CopyFrom(roll);
        UpdateUI();
    }


    public void LabelChange()
    {
        // The sanitised text is written back into the field before it is stored, so the field and
        // the roll hold the same string.
        labelInput.text = DiceIO.Sanitise(labelInput.text);
        editRoll.label = labelInput.text;
        UpdateUI();
    }

    public void ExpressionChange()
    {
        expressionInput.text = DiceIO.Sanitise(expressionInput.text);
        editRoll.expression = expressionInput.text;
        UpdateUI();
    }

    public void ToggleExpressionDisplay()
    {
        editRoll.displayExpression = displayExpressionToggle.isOn;
    }

    public void SetHotkey()
    {
        RollHotkeys.listenMode = 1;
        RollHotkeys.instance.BeginListen();
    }

    public void EndHotkeyListen(KeyCode keyCode)
    {
        editRoll.rollHotkey = keyCode;
        hotkeyText.text = editRoll.rollHotkey.ToString();
        // KeyCode.None would show as "None", so a friendlier label replaces it.
        if (editRoll.rollHotkey == KeyCode.None)
        {
            hotkeyText.text = "No Hotkey";
        }
    }

    public void ClearHotkey()
    {
        editRoll.rollHotkey = KeyCode.None;
        hotkeyText.text = "No Hotkey";

    }

    public void LabelColorChange()
    {
        // Only the panel's colorA is used.
        editRoll.labelColour = labelColorSelectorNew.colorA;
    }
    public void IconColorChange()
    {
        editRoll.iconColour = iconColorSelectorNew.colorA;
        // The icon preview is tinted at once; the label colour has no preview here.
        iconImage.color = editRoll.iconColour;
    }

    public void BeginChooseRollIcon()
    {
        choosingIcon = true;
        UIStuff.ShowMenu("imageSelect");
    }


    public void SelectImage(int imageMatIndex)
    {
        // The index is turned into a name and stored that way, and UpdateUI looks the sprite up
        // again by that name.
        editRoll.iconName = DieImages.GetNameByIndex(imageMatIndex);
        UpdateUI();
    }


    /// <summary>
    /// Called after InitEditRoll and after label, expression and icon changes, so every widget
    /// reflects editRoll.
    /// </summary>
    public void UpdateUI()
    {
        labelInput.text = editRoll.label;
        expressionInput.text = editRoll.expression;
        iconImage.sprite = DieImages.GetSpriteByName(editRoll.iconName);
        displayExpressionToggle.isOn = editRoll.displayExpression;
        iconColorSelectorNew.SetColor(editRoll.iconColour, true);
        labelColorSelectorNew.SetColor(editRoll.labelColour, true);
        iconImage.color = editRoll.iconColour;
        hotkeyText.text = editRoll.rollHotkey.ToString();
        if (editRoll.rollHotkey == KeyCode.None)
        {
            hotkeyText.text = "No Hotkey";
        }
    }

    void UpdateEditPanels()
    {
        HelperFuncs.ScaleUI(savedRollEditPanel, saveButtonsPanelRect);
    }

}
