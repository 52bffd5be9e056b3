/*
 * Holds a user variable group row's widgets; SetElementHeights sets the buttons panel to 60 and
 * the toggle to 40, on mobile only.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserVarGroupPanelRefs : MonoBehaviour
{
    public Text groupNameText;
    public Toggle groupEnablednessToggle;
    public Button editGroupButton;
    public Button deleteGroupButton;

    public RectTransform buttonsPanel;

    public void SetElementHeights()
    {
        if(GlobalStuff.IsMobile())
        {
            UIStuff.SetElementHeight(buttonsPanel, 60);
            UIStuff.SetElementHeight(groupEnablednessToggle.GetComponent<RectTransform>(), 40);
        }
    }
}
