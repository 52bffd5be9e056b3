/*
 * Shows one or two colour swatches with labels and a toggle, and opens ColorSelectionUI to edit
 * them. OpenSelector records which swatch is being edited and UpdateColorFromSelector later copies
 * ColorSelectionUI.selectedColor into that swatch, so they pair in that order. Colour changes
 * redraw the panel and raise colorChanged, except through SetColorWithoutNotify.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewColorPanel : MonoBehaviour
{

    public bool twoColorToggleable = true;
    public Color colorA = Color.green;
    public Color colorB = Color.blue;

    public UnityEngine.Events.UnityEvent colorChanged;
    public UnityEngine.Events.UnityEvent colorSelectClosed;

    public bool disableable;

    public Toggle toggle;

    public Text toggleText;
    public Text colorAText;
    public Image colorAimg;
    public Text colorBText;
    public Image colorBimg;

    public string colorName = "die Color";
    public string colorAName = "die Color A";
    public string colorBName = "die Color B";
    public string toggleName = "Two-Color";

    void Start()
    {
        UpdatePanelDisplay();
    }

    /// <summary>
    /// Defaults to colour A, so an update with no prior OpenSelector writes colorA.
    /// </summary>
    bool currentlyEditingColorA = true;

    public void OpenSelector(bool forColorA)
    {
        currentlyEditingColorA = forColorA;

        if(forColorA)
        {
            ColorSelectionUI.OpenUI(colorA, this);
        }
        else
        {
            ColorSelectionUI.OpenUI(colorB, this);
        }

    }

    public void ToggleTwoColor()
    {
        UpdatePanelDisplay();
        colorChanged.Invoke();
    }

    public void UpdateColorFromSelector()
    {
        if (currentlyEditingColorA)
            colorA = ColorSelectionUI.selectedColor;
        else
            colorB = ColorSelectionUI.selectedColor;

        UpdatePanelDisplay();
        colorChanged.Invoke();
    }


    public void SetColor(Color col, bool setColorA = true)
    {
        SetColorWithoutNotify(col, setColorA);
        colorChanged.Invoke();
    }
    public void SetColorWithoutNotify(Color col, bool setColorA = true)
    {
        if (setColorA) colorA = col;
        else colorB = col;
        UpdatePanelDisplay();
    }

    public void SetAlphaUsage(bool useAlpha)
    {
    }



    /// <summary>
    /// Three layouts: two-colour mode shows the toggle and shows swatch B only while it is on;
    /// disableable mode hides B and shows swatch A only while the toggle is on; otherwise the
    /// toggle and B are hidden. Labels reset to colorName on each call and switch to the A/B names
    /// only when two-colour is on.
    /// </summary>
    public void UpdatePanelDisplay()
    {
        colorAText.text = colorName;
        toggleText.text = toggleName;

        if (twoColorToggleable)
        {
            toggle.gameObject.SetActive(true);

            if (toggle.isOn)
            {
                colorAText.text = colorAName;
                colorBText.text = colorBName;

                colorBimg.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                colorBimg.transform.parent.gameObject.SetActive(false);
            }
        }
        else if(disableable)
        {
            toggle.gameObject.SetActive(true);
            colorBimg.transform.parent.gameObject.SetActive(false);
            if (toggle.isOn)
            {
                colorAimg.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                colorAimg.transform.parent.gameObject.SetActive(false);
            }
        }
        else
        {
            toggle.gameObject.SetActive(false);
            colorBimg.transform.parent.gameObject.SetActive(false);

        }

        colorAimg.color = colorA;
        colorAText.color = GetContrastingBW(colorA);
        colorBimg.color = colorB;
        colorBText.color = GetContrastingBW(colorB);
    }

    /// <summary>
    /// An average channel above 0.5 gives black text, e.g. yellow (1,1,0) averages 0.67 so black,
    /// blue (0,0,1) averages 0.33 so white.
    /// </summary>
    Color GetContrastingBW(Color col)
    {
        if ((col.r + col.g + col.b) / 3f > 0.5f) return Color.black;
        else return Color.white;
    }
}
