using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The colour picker that NewColorPanel opens. Hue, saturation, value and alpha sliders (0 to 1)
/// set selectedColor and hand it back to the panel live. It must sit on an always-active object,
/// since UIStuff asks about colorSelectWindow on every Cancel press, also while it is hidden.
/// </summary>
public class ColorSelectionUI : MonoBehaviour
{
    static ColorSelectionUI _instance;
    public static ColorSelectionUI instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<ColorSelectionUI>().GetComponent<ColorSelectionUI>();
            return _instance;
        }
    }

    public static Color selectedColor = Color.white;

    public RectTransform colorSelectWindow;
    public Slider hueSlider;
    public Slider saturationSlider;
    public Slider valueSlider;
    public Slider alphaSlider;

    NewColorPanel callerPanel;

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// The sliders are set from the start colour without firing, so opening changes nothing.
    /// </summary>
    public static void OpenUI(Color startColor, NewColorPanel caller)
    {
        selectedColor = startColor;
        instance.callerPanel = caller;

        float h, s, v;
        Color.RGBToHSV(startColor, out h, out s, out v);
        instance.hueSlider.SetValueWithoutNotify(h);
        instance.saturationSlider.SetValueWithoutNotify(s);
        instance.valueSlider.SetValueWithoutNotify(v);
        instance.alphaSlider.SetValueWithoutNotify(startColor.a);

        instance.colorSelectWindow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Called by any of the four sliders when it moves.
    /// </summary>
    public void SlidersChanged()
    {
        Color col = Color.HSVToRGB(hueSlider.value, saturationSlider.value, valueSlider.value);
        col.a = alphaSlider.value;
        selectedColor = col;
        callerPanel.UpdateColorFromSelector();
    }

    public void DismissColorSelect()
    {
        colorSelectWindow.gameObject.SetActive(false);
        callerPanel.colorSelectClosed.Invoke();
    }
}
