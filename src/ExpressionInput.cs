/*
 * Submits an input field's text as a roll expression and saves it in PlayerPrefs so that Start
 * restores it. An empty field shows an error through ErrorDisplay instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpressionInput : MonoBehaviour
{
    static ExpressionInput _instance;
    public static ExpressionInput instance { get
        {
            if(_instance == null)
                _instance = FindObjectOfType<ExpressionInput>().GetComponent<ExpressionInput>();
            return _instance;
        } }
    
    public InputField rollExpressionInputField;

    public void RollPreset(bool isbuttonclick)
    {
        // Off mobile, a call that is not a button click goes on only in the frame Enter or Return
        // went down.
        if (!GlobalStuff.IsMobileRuntime() && !isbuttonclick && !(Input.GetKeyDown("enter") || Input.GetKeyDown("return")))
        {
            return;
        }
        // This is saved before the emptiness check, so an empty field is also stored and restored
        // empty.
        PlayerPrefs.SetString("lastEnteredRollExpression", rollExpressionInputField.text);
        if (rollExpressionInputField.text != "")
        {
            DiceExpression.Prepare(rollExpressionInputField.text, true);
        }
        else
        {
            ErrorDisplay.ShowError("Enter a roll expression");
        }
    }

    /// <summary>
    /// Restores the saved expression without raising the field's change events; with no saved
    /// value, the field's current text is kept.
    /// </summary>
    void Start()
    {
        //------------- load last used expression
        rollExpressionInputField.SetTextWithoutNotify(PlayerPrefs.GetString("lastEnteredRollExpression", rollExpressionInputField.text));
    }
}
