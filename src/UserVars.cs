/*
 * Holds the user's named values, grouped into sheets that each have a name, colour and enabled
 * flag, and exposes them to other code through static lookups on a lazily found scene instance.
 * Start replaces the list with the sheets loaded by DiceIO; after that, each editing action
 * changes varGroups in memory and most also call SaveUserVars. ShowGroupList rebuilds the sheet
 * list UI, and ShowGroup rebuilds the editor for one sheet. ShowGroup also sets
 * currentEditingGroup and valRefs, which the Edit, Delete and AddNewVal handlers depend on, so it
 * must run before them. Value, sheet and colour lookups skip disabled sheets and take the first
 * match in list order, while VarExists does not skip them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UserVars : MonoBehaviour
{
    /// <summary>
    /// Found by searching the scene on first use, then reused by later calls.
    /// </summary>
    static UserVars _instance;
    public static UserVars instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<UserVars>().GetComponent<UserVars>();
            }
            return _instance;
        }
    }

    public Transform button_AddNewGroup;
    public Transform panel_groupListContainer;
    public GameObject panel_ValueGroupPrefab;

    /// <summary>
    /// Index into varGroups of the sheet open in the editor; it stays -1 until ShowGroup runs.
    /// </summary>
    int currentEditingGroup = -1;

    /// <summary>
    /// Sheet order matters: lookups return the first enabled sheet that holds a name.
    /// </summary>
    public List<UserVarGroup> varGroups = new List<UserVarGroup>();

    public static bool VarExists(string varName)
    {
        return instance.VarExistsI(varName);
    }

    public static string GetVar(string varName)
    {
        return instance.GetVarI(varName);
    }

    public static UserVarGroup GetVarGroup(string varName)
    {
        return instance.GetVarGroupI(varName);
    }

    public static int GetVarGroupIndex(string varName)
    {
        return instance.GetVarGroupIndexI(varName);
    }

    public GameObject panel_ValueSetupPrefab;
    public Transform button_AddNewValue;
    public Transform panel_valueListContainer;
    /// <summary>
    /// One entry per value panel in the open editor, each paired with its UserVar; the value
    /// handlers find the panel for a UserVar by scanning this list.
    /// </summary>
    List<UserVarSetupPanelRefs> valRefs;

    /// <summary>
    /// Names come only from enabled sheets and are not deduplicated. Each name goes in just before
    /// the first name shorter than it, or at the end if there is none. For example, adding "ab"
    /// to [abc, a] gives [abc, ab, a].
    /// </summary>
    public static string[] GetActiveUserVars()
    {
        List<string> allowedVarNames = new List<string>();

        int l = 0;
        bool ins = false;
        for (int i = 0; i < instance.varGroups.Count; i++)
        {
            if (instance.varGroups[i].enabled)
            {
                for (int j = 0; j < instance.varGroups[i].vars.Count; j++)
                {
                    l = instance.varGroups[i].vars[j].name.Length;
                    ins = false;
                    for (int a = 0; a < allowedVarNames.Count; a++)
                    {
                        if(!ins)
                            if (allowedVarNames[a].Length < l)
                            {
                                ins = true;
                                allowedVarNames.Insert(a, instance.varGroups[i].vars[j].name);
                            }
                    }
                    if (!ins)
                        allowedVarNames.Add(instance.varGroups[i].vars[j].name);
                }
            }
        }

        return allowedVarNames.ToArray();
    }
  
    /// <summary>
    /// Searches every sheet, disabled ones included, so it can return true for a name that GetVar
    /// resolves to an empty string.
    /// </summary>
    public bool VarExistsI(string n)
    {
        if (varGroups.Count <= 0)
            return false;

        for (int i = 0; i < varGroups.Count; i++)
        {
            if (varGroups[i].VarExists(n))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the value from the first enabled sheet holding the name; a missing name and a value
    /// set to empty both give an empty string.
    /// </summary>
    public string GetVarI(string n)
    {
        if (varGroups.Count <= 0)
            return "";

        for (int i = 0; i < varGroups.Count; i++)
        {
            if (instance.varGroups[i].enabled)
            {
                if (varGroups[i].VarExists(n))
                    return varGroups[i].GetVar(n);
            }
        }

        return "";
    }

    /// <summary>
    /// Same search as GetVarI, but returns the sheet itself, or null when no enabled sheet has the
    /// name.
    /// </summary>
    public UserVarGroup GetVarGroupI(string n)
    {
        if (varGroups.Count <= 0)
            return null;

        for (int i = 0; i < varGroups.Count; i++)
        {
            if (instance.varGroups[i].enabled)
            {
                if (varGroups[i].VarExists(n))
                    return varGroups[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Same search as GetVarI, but returns the sheet's position in varGroups, or -1 when no enabled
    /// sheet has the name.
    /// </summary>
    public int GetVarGroupIndexI(string n)
    {
        if (varGroups.Count <= 0)
            return -1;

        for (int i = 0; i < varGroups.Count; i++)
        {
            if (instance.varGroups[i].enabled)
            {
                if (varGroups[i].VarExists(n))
                    return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Takes the colour of the first enabled sheet holding the name, or white when none does.
    /// </summary>
    public static Color GetColor(string vName)
    {
        for (int i = 0; i < instance.varGroups.Count; i++)
        {
            if (instance.varGroups[i].enabled)
            {
                for (int j = 0; j < instance.varGroups[i].vars.Count; j++)
                {
                    if (vName == instance.varGroups[i].vars[j].name)
                        return instance.varGroups[i].groupColor;
                }
            }
        }
        return Color.white;
    }

    public void SaveUserVars()
    {
        DiceIO.SaveUserValueSets();
    }

    void Start()
    {
        // Replaces whatever list was set before, whether from the Inspector or the initializer,
        // with the loaded sheets.
        varGroups = DiceIO.LoadUserValueSets();

        if (GlobalStuff.IsMobile())
        {
            UIStuff.SetElementHeight(button_AddNewGroup.GetComponent<RectTransform>(), 60f);
            UIStuff.SetElementHeight(button_AddNewValue.GetComponent<RectTransform>(), 60f);
        }
    }

    public void ShowGroupList()
    {
        // Destroy is deferred to the end of the frame, so destroying children while iterating them
        // does not disturb the loop. The add button is kept and moved back to the end below.
        foreach (Transform child in panel_groupListContainer) //remove previously existing objects
        {
            if (child != button_AddNewGroup)
                GameObject.Destroy(child.gameObject);
        }
        
        for (int i = 0; i < varGroups.Count; i++)
        {
            Transform panelObj = Instantiate(panel_ValueGroupPrefab).transform;
            panelObj.SetParent(panel_groupListContainer, false);

            // A per-iteration copy for the listeners; lambdas that captured i would all see its
            // final value, varGroups.Count.
            int groupIndex = i;

            UserVarGroupPanelRefs panelRefs = panelObj.GetComponent<UserVarGroupPanelRefs>();
            panelRefs.groupNameText.text = varGroups[i].varGroupName;
            panelRefs.groupNameText.color = varGroups[i].groupColor;

            // Set without notify, so showing the stored state does not fire ToggleGroup and flip
            // it.
            panelRefs.groupEnablednessToggle.SetIsOnWithoutNotify(varGroups[i].enabled);
            panelRefs.groupEnablednessToggle.onValueChanged.AddListener((bool a) => { ToggleGroup(groupIndex); });
            panelRefs.editGroupButton.onClick.AddListener(() => { EditGroup(groupIndex); });
            // These listeners hold fixed indices, so any change to the list order must be followed
            // by ShowGroupList, as AddNewGroup and DeleteGroup do.
            panelRefs.deleteGroupButton.onClick.AddListener(() => { DeleteGroup(groupIndex); });

            panelRefs.SetElementHeights();
        }

        button_AddNewGroup.SetAsLastSibling();

    }

    public void AddNewGroup()
    {
        UserVarGroup newGroup = new UserVarGroup();
        newGroup.varGroupName = "New Value Sheet";
        newGroup.groupColor = Color.white;

        newGroup.enabled = true;

        varGroups.Add(newGroup);
        SaveUserVars();
        ShowGroupList();
    }

    public void DeleteGroup(int groupIndex)
    {

        // Sheets above groupIndex shift down by one; the rebuild below gives the panels their new
        // indices.
        varGroups.RemoveAt(groupIndex);
        SaveUserVars();
        ShowGroupList();
    }

    public void EditGroup(int groupIndex)
    {
        ShowGroup(groupIndex);
        UIStuff.instance.GoToMenu("UserValuesEdit");
    }

    public void ToggleGroup(int groupIndex)
    {
        // Flips the stored flag and ignores the toggle's bool; ShowGroupList first sets the toggle
        // from the flag, so the two start in step.
        varGroups[groupIndex].enabled = !varGroups[groupIndex].enabled;
        SaveUserVars();
    }

    public void ShowGroup(int groupIndex)
    {
        foreach (Transform child in panel_valueListContainer) //remove previously existing objects
        {
            // Keeps the add button and both spacers; every other child is a value panel from an
            // earlier call.
            if (child != button_AddNewValue && child != valueList_SpacerA.transform && child != valueList_SpacerB.transform)
                GameObject.Destroy(child.gameObject);
        }

        valRefs = new List<UserVarSetupPanelRefs>();

        currentEditingGroup = groupIndex;

        // Filled without notify, so loading a sheet does not fire listeners on these controls.
        groupNameInput.SetTextWithoutNotify(varGroups[currentEditingGroup].varGroupName);
        groupEnabledToggle.SetIsOnWithoutNotify(varGroups[currentEditingGroup].enabled);
        groupColorInputNew.SetColor(varGroups[currentEditingGroup].groupColor, true);

        for (int i = 0; i < varGroups[groupIndex].vars.Count; i++)
        {
            Transform panelObj = Instantiate(panel_ValueSetupPrefab).transform;
            panelObj.SetParent(panel_valueListContainer, false);
            // Declared inside the loop, so each panel's listeners capture their own UserVar rather
            // than an index, and they keep working after other values are deleted.
            UserVar uVar = varGroups[currentEditingGroup].vars[i];

            UserVarSetupPanelRefs panelRefs = panelObj.GetComponent<UserVarSetupPanelRefs>();
            panelRefs.valNameText.SetTextWithoutNotify(uVar.name);
            panelRefs.valValueText.SetTextWithoutNotify(uVar.val);

            panelRefs.valNameText.onEndEdit.AddListener((string a) => { EditValueName(uVar); });
            panelRefs.valValueText.onEndEdit.AddListener((string a) => { EditValueValue(uVar); });
            panelRefs.deleteValueButton.onClick.AddListener(() => { DeleteValue(uVar); });

            panelRefs.userVar = uVar;
            panelRefs.SetElementHeights();
            valRefs.Add(panelRefs);

        }
        
        // Final order: value panels, then the add button, with spacer B last.
        button_AddNewValue.SetAsLastSibling();
        valueList_SpacerB.transform.SetAsLastSibling();
        
    }

    public GameObject valueList_SpacerA;
    public GameObject valueList_SpacerB;
    public Toggle groupEnabledToggle;
    public InputField groupNameInput;
    public NewColorPanel groupColorInputNew;

    public void EditSetEnabledness()
    {
        varGroups[currentEditingGroup].enabled = groupEnabledToggle.isOn;
        SaveUserVars();
    }

    public void EditSetName()
    {
        varGroups[currentEditingGroup].varGroupName = groupNameInput.text;
        SaveUserVars();
    }

    public void EditSetColor()
    {
        // Updates memory only; FinishSetColor does this and also saves.
        varGroups[currentEditingGroup].groupColor = groupColorInputNew.colorA;
    }

    public void FinishSetColor()
    {
        EditSetColor();
        SaveUserVars();
    }

    public void EditValueName(UserVar var)
    {
        for (int i = 0; i < valRefs.Count; i++)
        {
            if (valRefs[i].userVar == var)
            {
                // Removes every space, then trims other surrounding whitespace: " my var " becomes
                // "myvar". The cleaned name is written back into the field. Duplicate names are
                // not rejected, and lookups use the first match.
                var.name = valRefs[i].valNameText.text.Replace(" ", "").Trim();
                valRefs[i].valNameText.SetTextWithoutNotify(var.name);
            }
        }
        SaveUserVars();
    }

    public void EditValueValue(UserVar var)
    {
        for (int i = 0; i < valRefs.Count; i++)
        {
            if (valRefs[i].userVar == var)
            {
                var.val = valRefs[i].valValueText.text;
            }
        }
        SaveUserVars();
    }

    public void DeleteValue(UserVar var)
    {
        for (int i = 0; i < valRefs.Count; i++)
        {
            if (valRefs[i].userVar == var)
            {
                // Destroys the panel, drops the value from the open sheet and removes the panel
                // reference, so valRefs and the sheet's vars stay in step.
                GameObject.Destroy (valRefs[i].gameObject);
                varGroups[currentEditingGroup].vars.Remove(var);
                valRefs.RemoveAt(i);
            }
        }
        SaveUserVars();
    }

    public void AddNewVal()
    {
        // Appends the new value first, then reads it back as the last element to fill it in.
        varGroups[currentEditingGroup].vars.Add(new UserVar());

        Transform panelObj = Instantiate(panel_ValueSetupPrefab).transform;
        panelObj.SetParent(panel_valueListContainer, false);

        UserVar uVar = varGroups[currentEditingGroup].vars[varGroups[currentEditingGroup].vars.Count - 1];
        uVar.name = "newValue";
        // Integer Random.Range excludes the upper bound, so the value is 1 to 9, made negative
        // half the time, for example "-4". Every new value is named "newValue", so repeated adds
        // give duplicate names until they are renamed.
        uVar.val = Random.Range(1, 10).ToString();
        if (Random.value < 0.5f)
            uVar.val = "-" + uVar.val;

        UserVarSetupPanelRefs panelRefs = panelObj.GetComponent<UserVarSetupPanelRefs>();
        panelRefs.valNameText.SetTextWithoutNotify(uVar.name);
        panelRefs.valValueText.SetTextWithoutNotify(uVar.val);

        panelRefs.valNameText.onEndEdit.AddListener((string a) => { EditValueName(uVar); });
        panelRefs.valValueText.onEndEdit.AddListener((string a) => { EditValueValue(uVar); });
        panelRefs.deleteValueButton.onClick.AddListener(() => { DeleteValue(uVar); });

        panelRefs.userVar = uVar;
        panelRefs.SetElementHeights();
        valRefs.Add(panelRefs);
        button_AddNewValue.SetAsLastSibling();

        valueList_SpacerB.transform.SetAsLastSibling();

        SaveUserVars();
    }

    public class UserVarGroup
    {
        public string varGroupName = "";
        public bool enabled = true;
        public Color groupColor = Color.white;
        public List<UserVar> vars = new List<UserVar>();

        /// <summary>
        /// Exact, case-sensitive comparison in a linear scan that stops at the first match.
        /// </summary>
        public bool VarExists(string n)
        {
            for (int i = 0; i < vars.Count; i++)
            {
                if (vars[i].name == n)
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Returns the value of the first entry with the name, or an empty string when there is
        /// none.
        /// </summary>
        public string GetVar(string n)
        {
            for (int i = 0; i < vars.Count; i++)
            {
                if (vars[i].name == n)
                    return vars[i].val;

            }
            return "";
        }
    }
    /// <summary>
    /// Both the name and the value are kept as text; nothing here parses them.
    /// </summary>
    public class UserVar
    {
        public string name = "";
        public string val = "";
    }
   
}
