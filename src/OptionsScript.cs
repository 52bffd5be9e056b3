using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The options ("setup") screen. Each handler below is called by one toggle, slider, dropdown,
/// field or button of the screen, sets one setting that the rest of the code reads and stores it
/// in PlayerPrefs. It must sit on an object that is active at start, so that Awake sets the
/// seasonal flags from the date and applies the stored settings.
/// </summary>
public class OptionsScript : MonoBehaviour
{
    static OptionsScript _instance;
    public static OptionsScript instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<OptionsScript>().GetComponent<OptionsScript>();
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

        // The settings stored by the handlers below, applied before any Start reads them; one
        // never changed keeps its default.
        DieSpeaker.speakResults = Stored("SpeakResults", DieSpeaker.speakResults);
        DieSpeaker.speechVolume = PlayerPrefs.GetFloat("SpeechVolume", DieSpeaker.speechVolume);
        DieSpeaker.speechPitch = PlayerPrefs.GetFloat("SpeechPitch", DieSpeaker.speechPitch);
        DieAudio.SetImpactVolume(PlayerPrefs.GetFloat("ImpactVolume", DieAudio.instance.impactVolume));
        DieAudio.faceSoundEffectVolume = PlayerPrefs.GetFloat("FaceSoundVolume", DieAudio.faceSoundEffectVolume);
        DiceExpression.showExpressionColours = Stored("ShowExpressionColours", DiceExpression.showExpressionColours);
        DiceExpression.showPoolValues = Stored("ShowPoolValues", DiceExpression.showPoolValues);
        DiceExpression.showDetailedCounts = Stored("ShowDetailedCounts", DiceExpression.showDetailedCounts);
        DiceExpression.uniquePoolDice = Stored("UniquePoolDice", DiceExpression.uniquePoolDice);
        DiceExpression.stackStringValues = Stored("StackStringValues", DiceExpression.stackStringValues);
        HelperFuncs.underlineAmbiguousNumbers = Stored("UnderlineAmbiguousNumbers", HelperFuncs.underlineAmbiguousNumbers);
        TouchEffects.enableTouchEffects = Stored("TouchEffects", TouchEffects.enableTouchEffects);
        DieDragger.deviceShakeRerolls = Stored("ShakeRerolls", DieDragger.deviceShakeRerolls);
        SinMachine.useTopDownCam = Stored("TopDownCam", SinMachine.useTopDownCam);
        SinMachine.lowMotionCamera = Stored("LowMotionCamera", SinMachine.lowMotionCamera);
        HalloweenMode.enableSpoops = Stored("HalloweenDice", HalloweenMode.enableSpoops);
        allowFoolsMode = Stored("FoolsMode", allowFoolsMode);
        // The tray takes its size when the UI first fits itself to the screen.
        TraySizer.customSize = Stored("CustomTraySize", TraySizer.customSize);
        TraySizer.customWidth = PlayerPrefs.GetFloat("TrayWidth", TraySizer.customWidth);
        TraySizer.customDepth = PlayerPrefs.GetFloat("TrayDepth", TraySizer.customDepth);
        InitialDieSpawner.spawnDiceOnStartup = Stored("DiceOnStartup", InitialDieSpawner.spawnDiceOnStartup);
        DieObject.rotateDiceToRead = Stored("RotateToRead", DieObject.rotateDiceToRead);
        DieObject.slideTogetherAfterRoll = Stored("SlideTogether", DieObject.slideTogetherAfterRoll);
        UIStuff.dicePopupShortcut = (UIStuff.DicePopupShortCutType)PlayerPrefs.GetInt("DicePopupShortcut", (int)UIStuff.dicePopupShortcut);
        DieFonts.bevelledDiceFonts = Stored("BevelledFonts", DieFonts.bevelledDiceFonts);
        DieFonts.SetShaders();
        // DieFonts.Start lists the system fonts when this is on.
        DieFonts.loadSystemFonts = Stored("SystemFonts", DieFonts.loadSystemFonts);
    }

    static bool Stored(string key, bool current)
    {
        return PlayerPrefs.GetInt(key, current ? 1 : 0) == 1;
    }

    static void Store(string key, bool on)
    {
        PlayerPrefs.SetInt(key, on ? 1 : 0);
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
    public void SetSpeakResults(bool on)
    {
        DieSpeaker.speakResults = on;
        Store("SpeakResults", on);
    }

    public void SetSpeechVolume(float v)
    {
        DieSpeaker.speechVolume = v;
        PlayerPrefs.SetFloat("SpeechVolume", v);
    }

    public void SetSpeechPitch(float v)
    {
        DieSpeaker.speechPitch = v;
        PlayerPrefs.SetFloat("SpeechPitch", v);
    }

    public void SetImpactVolume(float v)
    {
        DieAudio.SetImpactVolume(v);
        PlayerPrefs.SetFloat("ImpactVolume", v);
    }

    public void SetFaceSoundVolume(float v)
    {
        DieAudio.faceSoundEffectVolume = v;
        PlayerPrefs.SetFloat("FaceSoundVolume", v);
    }

    // Results display
    public void SetShowExpressionColours(bool on)
    {
        DiceExpression.showExpressionColours = on;
        Store("ShowExpressionColours", on);
    }

    public void SetShowPoolValues(bool on)
    {
        DiceExpression.showPoolValues = on;
        Store("ShowPoolValues", on);
    }

    public void SetShowDetailedCounts(bool on)
    {
        DiceExpression.showDetailedCounts = on;
        Store("ShowDetailedCounts", on);
    }

    public void SetUniquePoolDice(bool on)
    {
        DiceExpression.uniquePoolDice = on;
        Store("UniquePoolDice", on);
    }

    public void SetStackStringValues(bool on)
    {
        DiceExpression.stackStringValues = on;
        Store("StackStringValues", on);
    }

    public void SetUnderlineAmbiguousNumbers(bool on)
    {
        HelperFuncs.underlineAmbiguousNumbers = on;
        Store("UnderlineAmbiguousNumbers", on);
    }

    // Input and camera
    public void SetTouchEffects(bool on)
    {
        TouchEffects.enableTouchEffects = on;
        Store("TouchEffects", on);
    }

    public void SetShakeRerolls(bool on)
    {
        DieDragger.deviceShakeRerolls = on;
        Store("ShakeRerolls", on);
    }

    public void SetTopDownCam(bool on)
    {
        SinMachine.useTopDownCam = on;
        Store("TopDownCam", on);
    }

    public void SetLowMotionCamera(bool on)
    {
        SinMachine.lowMotionCamera = on;
        Store("LowMotionCamera", on);
    }

    // Dice and table
    public void SetHalloweenDice(bool on)
    {
        HalloweenMode.enableSpoops = on;
        Store("HalloweenDice", on);
    }

    public void SetFoolsMode(bool on)
    {
        allowFoolsMode = on;
        Store("FoolsMode", on);
    }

    public void SetCustomTraySize(bool on)
    {
        TraySizer.customSize = on;
        TraySizer.ToggledCustomSized();
        Store("CustomTraySize", on);
    }

    public void SetTrayWidth(float v)
    {
        TraySizer.customWidth = v;
        TraySizer.ToggledCustomSized();
        PlayerPrefs.SetFloat("TrayWidth", v);
    }

    public void SetTrayDepth(float v)
    {
        TraySizer.customDepth = v;
        TraySizer.ToggledCustomSized();
        PlayerPrefs.SetFloat("TrayDepth", v);
    }

    public void SetDiceOnStartup(bool on)
    {
        InitialDieSpawner.spawnDiceOnStartup = on;
        Store("DiceOnStartup", on);
    }

    public void SetRotateToRead(bool on)
    {
        DieObject.rotateDiceToRead = on;
        Store("RotateToRead", on);
    }

    public void SetSlideTogether(bool on)
    {
        DieObject.slideTogetherAfterRoll = on;
        Store("SlideTogether", on);
    }

    /// <summary>
    /// Dropdown index in the order of UIStuff.DicePopupShortCutType: Delete, Disregard, Pin,
    /// Reroll, None.
    /// </summary>
    public void SetDicePopupShortcut(int i)
    {
        UIStuff.dicePopupShortcut = (UIStuff.DicePopupShortCutType)i;
        PlayerPrefs.SetInt("DicePopupShortcut", i);
    }

    // Fonts
    public void SetBevelledFonts(bool on)
    {
        DieFonts.bevelledDiceFonts = on;
        DieFonts.SetShaders();
        Store("BevelledFonts", on);
    }

    public void SetSystemFonts(bool on)
    {
        DieFonts.loadSystemFonts = on;
        Store("SystemFonts", on);
        DieFonts.instance.UpdateSystemFontsInList();
        DieFonts.instance.UpdateFontSelectionUI();
    }

    // Dice folder (desktop): both are read at the next start. "*" selects the default folder.
    public void SetDiceFolder(string path)
    {
        Prefs.SetString("CustomDiceDirectory", path);
    }

    public void RegenerateDefaultDice()
    {
        Prefs.SetInt("GenerateDefaultDiceOnOpen", 1);
    }
}
