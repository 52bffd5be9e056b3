/*
 * Holds one user variable row's fields and delete button; SetElementHeights sets the row's height
 * to 40, on mobile only.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserVarSetupPanelRefs : MonoBehaviour
{
    public UserVars.UserVar userVar;

    public InputField valNameText;
    public InputField valValueText;
    public Button deleteValueButton;

    public void SetElementHeights()
    {
        if (GlobalStuff.IsMobile())
        {
            UIStuff.SetElementHeight(GetComponent<RectTransform>(), 40);
        }
    }
}
