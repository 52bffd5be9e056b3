/*
 * Shows one shared modal dialog that is reused for several confirmations: deleting a dice bag,
 * rolling a large dice expression, deleting an image, and refusing to delete an image. Each show
 * method sets popupType, switches between the text-only and image layouts, stores the data the
 * action will need, fills in the labels and activates the background. PopupConfirm later uses
 * popupType and the stored fields to run the action, so a show method must run before the confirm
 * button is pressed. PopupCancel only hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupDialogue : MonoBehaviour
{
    /// <summary>
    /// Finds the first PopupDialogue in the scene on first access and caches it in _instance for
    /// later calls.
    /// </summary>
    public static PopupDialogue instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<PopupDialogue>().GetComponent<PopupDialogue>();
            }
            return _instance;
        }
    }

    private static PopupDialogue _instance;

    public GameObject popupDialogueBG;
    public Text popupDialogueText;
    public Text popupImageDialogueText;
    public Text popupTitleText;
    public Text popupConfirmText;
    public Text popupCancelText;
    public Image popupImage;

    /// <summary>
    /// These fields carry data from a show call to PopupConfirm, and they hold the values from the
    /// most recent show call.
    /// </summary>
    private bool bufferedDisplayExpressionSetting = false;
    private string deleteBagReference;
    private int deleteImageIndex;
    private GameObject deleteImageSelectButton;

    private enum PopupDialogueType {
        DeleteBag,
        RollExpressionWarning,
        DeleteImage,
        CantDeleteImage,
        Null
    }

    /// <summary>
    /// While popupType is Null, PopupConfirm matches no action and only hides the dialog.
    /// </summary>
    private PopupDialogueType popupType = PopupDialogueType.Null;
    private string bufferedExpression = "";

    /// <summary>
    /// Only one branch can match, because popupType holds a single value. CantDeleteImage has no
    /// branch, so confirming it just closes the dialog.
    /// </summary>
    public void PopupConfirm() {
        if (popupType == PopupDialogueType.DeleteBag) {
            DiceIO.DeleteBag(deleteBagReference);
            DiceBrowser.instance.UpdateUI();
        }
        if (popupType == PopupDialogueType.RollExpressionWarning) {
            DiceExpression.Prepare(bufferedExpression, bufferedDisplayExpressionSetting);
        }
        if (popupType == PopupDialogueType.DeleteImage) {
            DieImages.instance.DeleteImage(deleteImageIndex);
            // Removes the selection button of the deleted image before the browser UI is
            // refreshed.
            Destroy(deleteImageSelectButton);
            DiceBrowser.instance.UpdateUI();
        }
        popupDialogueBG.SetActive(false);
    }

    public void PopupCancel() {
        popupDialogueBG.SetActive(false);
    }

    public void RollWarningPopup(string expression, bool displayExpression) {
        popupType = PopupDialogueType.RollExpressionWarning;
        popupDialogueText.enabled = true;
        popupImageDialogueText.enabled = false;
        popupImage.enabled = false;
        // The confirm button is the parent object of its label. It is turned back on here because
        // CantDeleteImagePopup hides it.
        popupConfirmText.transform.parent.gameObject.SetActive(true);
        bufferedExpression = expression;
        bufferedDisplayExpressionSetting = displayExpression;
        popupTitleText.text = "Warning:";
        popupDialogueText.text = $"The expression you're rolling looks like it uses a lot of dice.\n\nRolling more dice than your device can comfortably simulate and render may slow or crash the application.";
        popupConfirmText.text = "Roll Anyway";
        popupCancelText.text = "Cancel Roll";
        popupDialogueBG.SetActive(true);
    }

    public void DeleteBagPopup(string bagName) {
        popupType = PopupDialogueType.DeleteBag;
        popupDialogueText.enabled = true;
        popupImageDialogueText.enabled = false;
        popupImage.enabled = false;
        popupConfirmText.transform.parent.gameObject.SetActive(true);
        // The unmodified path is kept for DiceIO. Only the displayed name uses the forward-slash
        // version.
        deleteBagReference = bagName;
        bagName = bagName.Replace('\\', '/');
        popupTitleText.text = "Delete Dice Bag?";
        // Shows only the last path segment. For example, "bags\Fire" becomes "bags/Fire",
        // LastIndexOf gives 4, and the text shows "Fire". A name with no slash gives -1 + 1 = 0,
        // so the whole name is shown.
        popupDialogueText.text = $"Deleting the dice bag \"{bagName.Substring(bagName.LastIndexOf('/') + 1)}\" cannot be undone, and will delete all files that it contains.";
        popupConfirmText.text = "Delete";
        popupCancelText.text = "Cancel";
        popupDialogueBG.SetActive(true);
    }

    public void DeleteImagePopup(int imageIndex, GameObject imageSelectButton) {
        popupType = PopupDialogueType.DeleteImage;
        popupDialogueText.enabled = false;
        popupImageDialogueText.enabled = true;
        popupImage.enabled = true;
        popupConfirmText.transform.parent.gameObject.SetActive(true);
        deleteImageIndex = imageIndex;
        deleteImageSelectButton = imageSelectButton;
        popupImage.sprite = DieImages.instance.GetSpriteByIndex(deleteImageIndex);
        popupTitleText.text = "Delete Image?";
        popupImageDialogueText.text = $"Deleting this image will prevent any dice from displaying it, and cannot be undone.";
        popupConfirmText.text = "Delete";
        popupCancelText.text = "Cancel";
        popupDialogueBG.SetActive(true);
    }

    public void CantDeleteImagePopup(int imageIndex) {
        popupType = PopupDialogueType.CantDeleteImage;
        popupDialogueText.enabled = false;
        popupImageDialogueText.enabled = true;
        popupImage.enabled = true;
        // Only the cancel button remains, relabelled "Confirm", so closing this dialog runs no
        // action.
        popupConfirmText.transform.parent.gameObject.SetActive(false);
        popupImage.sprite = DieImages.instance.GetSpriteByIndex(imageIndex);
        popupTitleText.text = "Cannot Delete Image";
        popupImageDialogueText.text = $"This image is included as part of Pelrano's Dice and cannot be deleted.";
        popupCancelText.text = "Confirm";
        popupDialogueBG.SetActive(true);
    }
}
