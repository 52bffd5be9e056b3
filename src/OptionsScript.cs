using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The options ("setup") screen. Each handler below is called by one toggle, slider, dropdown,
/// field or button of the screen and sets one setting that the rest of the code reads. It must sit
/// on an object that is active at start, so that Awake sets the seasonal flags from the date.
/// </summary>
public class OptionsScript : MonoBehaviour
{
    static OptionsScript _instance;
    public static OptionsScript instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<OptionsScript>();
            return _instance;
        }
    }

    public static bool isFoolsDay = false;
    public static bool allowFoolsMode = true;

    public Text resolutionText;

    void Awake()
    {
        _instance = this;

        DateTime today = DateTime.Now;
        isFoolsDay = today.Month == 4 && today.Day == 1;
        HalloweenMode.isSpoopday = today.Month == 10 && today.Day == 31;
    }

    /// <summary>
    /// Called every physics step on mobile: a shorter step while any die needs the detailed
    /// simulation, the usual one otherwise.
    /// </summary>
    public static void UpdatePhysicsSim(bool forceDetailedSim)
    {
        Time.fixedDeltaTime = forceDetailedSim ? 0.01f : 0.02f;
    }

    public void ShowCurrentResolution()
    {
        resolutionText.text = Screen.width.ToString() + " x " + Screen.height.ToString();
    }

    // Sound
    public void SetSpeakResults(bool on) { DieSpeaker.speakResults = on; }
    public void SetSpeechVolume(float v) { DieSpeaker.speechVolume = v; }
    public void SetSpeechPitch(float v) { DieSpeaker.speechPitch = v; }
    public void SetImpactVolume(float v) { DieAudio.SetImpactVolume(v); }
    public void SetFaceSoundVolume(float v) { DieAudio.faceSoundEffectVolume = v; }

    // Results display
    public void SetShowExpressionColours(bool on) { DiceExpression.showExpressionColours = on; }
    public void SetShowPoolValues(bool on) { DiceExpression.showPoolValues = on; }
    public void SetShowDetailedCounts(bool on) { DiceExpression.showDetailedCounts = on; }
    public void SetUniquePoolDice(bool on) { DiceExpression.uniquePoolDice = on; }
    public void SetStackStringValues(bool on) { DiceExpression.stackStringValues = on; }
    public void SetUnderlineAmbiguousNumbers(bool on) { HelperFuncs.underlineAmbiguousNumbers = on; }

    // Input and camera
    public void SetTouchEffects(bool on) { TouchEffects.enableTouchEffects = on; }
    public void SetShakeRerolls(bool on) { DieDragger.deviceShakeRerolls = on; }
    public void SetTopDownCam(bool on) { SinMachine.useTopDownCam = on; }
    public void SetLowMotionCamera(bool on) { SinMachine.lowMotionCamera = on; }

    // Dice and table
    public void SetHalloweenDice(bool on) { HalloweenMode.enableSpoops = on; }
    public void SetFoolsMode(bool on) { allowFoolsMode = on; }
    public void SetCustomTraySize(bool on) { TraySizer.customSize = on; TraySizer.ToggledCustomSized(); }
    public void SetTrayWidth(float v) { TraySizer.customWidth = v; TraySizer.ToggledCustomSized(); }
    public void SetTrayDepth(float v) { TraySizer.customDepth = v; TraySizer.ToggledCustomSized(); }
    public void SetDiceOnStartup(bool on) { InitialDieSpawner.spawnDiceOnStartup = on; }
    public void SetRotateToRead(bool on) { DieObject.rotateDiceToRead = on; }
    public void SetSlideTogether(bool on) { DieObject.slideTogetherAfterRoll = on; }

    /// <summary>
    /// Dropdown index in the order of UIStuff.DicePopupShortCutType: Delete, Disregard, Pin,
    /// Reroll, None.
    /// </summary>
    public void SetDicePopupShortcut(int i) { UIStuff.dicePopupShortcut = (UIStuff.DicePopupShortCutType)i; }

    // Fonts
    public void SetBevelledFonts(bool on) { DieFonts.bevelledDiceFonts = on; DieFonts.SetShaders(); }
    public void SetSystemFonts(bool on)
    {
        DieFonts.loadSystemFonts = on;
        DieFonts.instance.UpdateSystemFontsInList();
        DieFonts.instance.UpdateFontSelectionUI();
    }

    // Dice folder (desktop): both are read at the next start. "*" selects the default folder.
    public void SetDiceFolder(string path) { Prefs.SetString("CustomDiceDirectory", path); }
    public void RegenerateDefaultDice() { Prefs.SetInt("GenerateDefaultDiceOnOpen", 1); }
}
