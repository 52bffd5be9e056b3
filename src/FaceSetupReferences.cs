/*
 * Binds one die face's editing widgets to a DieFaceData. UpdateFaceUI copies the face into input
 * fields, sliders, dropdowns and the colour panel, and shows only the sub-panels that match its
 * value and display types. Each widget callback then forwards its edit to DieEdit.instance with
 * the stored faceIndex, so UpdateFaceUI must run before any callback. The ignoreChanges flag keeps
 * callbacks fired while the widgets are being filled from writing back. skipUIUpdate makes the
 * next UpdateFaceUI call return without refreshing anything.
 */
using UnityEngine;
using UnityEngine.UI;
using SFB;
using TMPro;

public class FaceSetupReferences : MonoBehaviour
{
    public Text panelTitleText;
    public Text pipScaleLabel;
    public Text faceScaleLabel;
    public Text faceSpinLabel;

    public GameObject panel_valueNumber, panel_valueString, panel_valueRange, panel_valueReroll;
    public GameObject panel_displaySame, panel_displayString, panel_displayImage;
    public GameObject panel_displayImage_Pipscale;
    public GameObject panel_faceSize, panel_faceSpin;
    public GameObject panel_soundEffect, panel_visualEffect;

    public InputField inputField_valueNumber;
    public InputField inputField_valueString;
    public InputField inputField_valueRangeMin;
    public InputField inputField_valueRangeMax;
    public InputField inputField_displayString;
    public NewColorPanel colorSelect_CustomColNew;

    public Text showMoreText;
    /// <summary>
    /// Mirrors DieEdit.facesShowMore[faceIndex] and is written only by SetShowingMoreness.
    /// </summary>
    bool showingMore;

    public Button playSoundEffectButton;
    public Dropdown soundEffectDropdown;
    public Dropdown visualEffectDropdown;
    /// <summary>
    /// Set once the options are filled, so later UpdateFaceUI calls keep the existing list and
    /// dropdown indices keep matching the name lists.
    /// </summary>
    bool builtSoundEffectList;
    bool builtVisualEffectList;

    public Slider faceScaleSlider;
    public Slider faceSpinSlider;

    public Image inputField_displayImage;
    public Toggle inputField_pipToggle;
    public Slider inputField_pipSizeSlider;

    /// <summary>
    /// True only while UpdateFaceUI writes into the widgets; every callback returns at once while
    /// it is set, so loading a face does not send its values back to DieEdit.
    /// </summary>
    bool ignoreChanges;

    /// <summary>
    /// The face last passed to UpdateFaceUI; FaceValueOrDisplayChangeSkipUIUpdate reads its scale
    /// and spin for the labels, so it is null until UpdateFaceUI has run.
    /// </summary>
    DieFaceData faceData;

    bool sizesSet;

    string currentFaceSFX = "";
    string currentFaceVFX = "";
    /// <summary>
    /// Zero-based face index, -1 until UpdateFaceUI sets it; ToggleShowMore indexes
    /// DieEdit.facesShowMore with it, so it must be set first.
    /// </summary>
    int faceIndex = -1;

    public void ToggleShowMore()
    {
        // The flag lives in DieEdit's shared array, so the next UpdateFaceUI for this index
        // restores the same expanded or collapsed state.
        DieEdit.facesShowMore[faceIndex] = !DieEdit.facesShowMore[faceIndex];
        SetShowingMoreness();
    }

    /// <summary>
    /// Shows or hides the five advanced sections (size, spin, sound, visual effect, colour panel)
    /// together and sets the button label to match.
    /// </summary>
    void SetShowingMoreness()
    {
        showingMore = DieEdit.facesShowMore[faceIndex];
        if (showingMore)
        {
            showMoreText.text = "/\\ Show Less /\\";
            panel_faceSize.SetActive(true);
            panel_faceSpin.SetActive(true);
            panel_soundEffect.SetActive(true);
            panel_visualEffect.SetActive(true);
            colorSelect_CustomColNew.gameObject.SetActive(true);
        }
        else
        {
            showMoreText.text = "\\/ Show More \\/";
            panel_faceSize.SetActive(false);
            panel_faceSpin.SetActive(false);
            panel_soundEffect.SetActive(false);
            panel_visualEffect.SetActive(false);
            colorSelect_CustomColNew.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// One-shot flag: set by FaceValueOrDisplayChangeSkipUIUpdate and consumed by the next
    /// UpdateFaceUI, which clears it and returns without touching any widget.
    /// </summary>
    bool skipUIUpdate;

    public void UpdateFaceUI(DieFaceData face, int index)
    {
        if (skipUIUpdate)
        {
            skipUIUpdate = false;
            return;
        }

        faceData = face;

        // Assigning values such as slider.value or dropdown.value below can fire widget callbacks;
        // they return early until ignoreChanges is cleared at the end.
        ignoreChanges = true;

        faceIndex = index;
        // The title is one-based, so index 0 shows "1".
        panelTitleText.text = (index + 1).ToString();
        faceScaleLabel.text = "Size:\n" + face.faceScale.ToString("F2");
        faceSpinLabel.text = "Spin:\n" + face.faceSpin.ToString("F2");

        // All four value panels are hidden first and only the one matching valueType is
        // re-enabled; a type matching none leaves them all hidden.
        panel_valueNumber.SetActive(false);
        panel_valueString.SetActive(false);
        panel_valueRange.SetActive(false);
        panel_valueReroll.SetActive(false);

        if (face.valueType == FaceValueType.Number) panel_valueNumber.SetActive(true);
        if (face.valueType == FaceValueType.String) panel_valueString.SetActive(true);
        if (face.valueType == FaceValueType.RandomRange) panel_valueRange.SetActive(true);
        if (face.valueType == FaceValueType.Reroll) panel_valueReroll.SetActive(true);

        panel_displaySame.SetActive(false);
        panel_displayString.SetActive(false);
        panel_displayImage.SetActive(false);
        panel_displayImage_Pipscale.SetActive(false);


        if (face.displayType == FaceDisplayType.CopyValue) panel_displaySame.SetActive(true);
        if (face.displayType == FaceDisplayType.String) panel_displayString.SetActive(true);
        if (face.displayType == FaceDisplayType.Image)
        {
            panel_displayImage.SetActive(true);
            // The pip-size row appears only for image display with pipTexture set.
            if (face.pipTexture) panel_displayImage_Pipscale.SetActive(true);
        }

        inputField_valueNumber.text = face.faceValue.ToString();
        inputField_valueString.text = face.stringValue.ToString();
        inputField_valueRangeMin.text = face.minValue.ToString();
        inputField_valueRangeMax.text = face.maxValue.ToString();
        inputField_displayString.text = face.stringDisplay;

        faceScaleSlider.value = face.faceScale;
        faceSpinSlider.value = face.faceSpin;

        inputField_displayImage.sprite = DieImages.GetSpriteByName(face.textureName);
        // The WithoutNotify setters keep ChangePipping from running for these loaded values.
        inputField_pipToggle.SetIsOnWithoutNotify(face.pipTexture);
        inputField_pipSizeSlider.SetValueWithoutNotify(face.pipScale);
        pipScaleLabel.text = "Pip Size:\n" + face.pipScale.ToString("F2");

        currentFaceSFX = face.soundEffectName;
        currentFaceVFX = face.vfxName;

        if(!builtSoundEffectList)
        {
            soundEffectDropdown.ClearOptions();
            soundEffectDropdown.AddOptions(DieAudio.faceSFXNames);
            builtSoundEffectList = true;
        }
        if (!builtVisualEffectList)
        {
            visualEffectDropdown.ClearOptions();
            visualEffectDropdown.AddOptions(DiceVFX.faceVFXNames);
            builtVisualEffectList = true;
        }

        // The dropdown moves only for a non-empty name found in the list, and the last matching
        // entry wins; otherwise it keeps the selection from the previously loaded face.
        if(face.soundEffectName != "")
        {
            for (int i = 0; i < DieAudio.faceSFXNames.Count; i++)
            {
                if (face.soundEffectName == DieAudio.faceSFXNames[i])
                {
                    soundEffectDropdown.value = i;
                }
            }
        }
        if (face.vfxName != "")
        {
            for (int i = 0; i < DiceVFX.faceVFXNames.Count; i++)
            {
                if (face.vfxName == DiceVFX.faceVFXNames[i])
                {
                    visualEffectDropdown.value = i;
                }
            }
        }

        // SetColor also raises the panel's colorChanged event; any ColorChange it reaches returns
        // at once because ignoreChanges is still true.
        colorSelect_CustomColNew.SetColor(face.customColor, true);
        colorSelect_CustomColNew.toggle.SetIsOnWithoutNotify(face.overwriteColour);


        SetShowingMoreness();

        // Mobile heights are applied only once for this component, on the first load, and sizesSet
        // keeps later loads from repeating them.
        if(GlobalStuff.IsMobile() && !sizesSet)
        {
            //value changers

            UIStuff.SetElementHeight(panel_valueNumber.GetComponent<RectTransform>(), 60);
            UIStuff.SetElementHeight(panel_valueString.GetComponent<RectTransform>(), 60);
            UIStuff.SetElementHeight(panel_valueRange.GetComponent<RectTransform>(), 60);
            UIStuff.SetElementHeight(panel_valueReroll.GetComponent<RectTransform>(), 60);

            //display changers

            UIStuff.SetElementHeight(panel_displaySame.GetComponent<RectTransform>(), 60);
            UIStuff.SetElementHeight(panel_displayString.GetComponent<RectTransform>(), 60);
            UIStuff.SetElementHeight(panel_displayImage.GetComponent<RectTransform>(), 60); 
            
            // hides more panel
            UIStuff.SetElementHeight(showMoreText.transform.parent.parent.GetComponent<RectTransform>(), 40);

            // face size and spin
            UIStuff.SetElementHeight(panel_faceSize.GetComponent<RectTransform>(), 60);
            UIStuff.SetElementHeight(panel_faceSpin.GetComponent<RectTransform>(), 60);

            //sound and visual effect
            UIStuff.SetElementHeight(panel_soundEffect.GetComponent<RectTransform>(), 60);
            UIStuff.SetElementHeight(panel_visualEffect.GetComponent<RectTransform>(), 60);
            UIStuff.SetDropdownToMobileHeight(soundEffectDropdown.GetComponent<RectTransform>(), false);
            UIStuff.SetDropdownToMobileHeight(visualEffectDropdown.GetComponent<RectTransform>(), false);

            //two sliders

            UIStuff.SetElementHeight(faceScaleSlider.GetComponent<RectTransform>(), 40);
            UIStuff.SetElementHeight(faceSpinSlider.GetComponent<RectTransform>(), 40);

            sizesSet = true;
        }

        ignoreChanges = false;
    }

    public void ToggleValueType()
    {
        // Value and display type switches are handled wholly by DieEdit for this face index.
        if (ignoreChanges) return;
        DieEdit.instance.ToggleFaceValueType(faceIndex);
    }

    public void ToggleDisplayType()
    {
        if (ignoreChanges) return;
        DieEdit.instance.ToggleFaceDisplayType(faceIndex);
    }

    public void FaceValueOrDisplayChange()
    {
        if (ignoreChanges) return;

        // since the string value isn't sanitised automatically by the input field, we need to manually sanitise....
        inputField_valueString.text = DiceIO.Sanitise( inputField_valueString.text );
        inputField_displayString.text = DiceIO.Sanitise(inputField_displayString.text);

        // Each slider value goes through HelperFuncs.SnapValues with its marker values and
        // tolerance, and is written back with SetValueWithoutNotify so this handler does not fire
        // again.
        faceScaleSlider.SetValueWithoutNotify(HelperFuncs.SnapValues(faceScaleSlider.value, new float[] { 0.5f, 1f, 1.5f }, 0.06f));
        faceSpinSlider.SetValueWithoutNotify(HelperFuncs.SnapValues(faceSpinSlider.value, new float[] { 45, 90f, 135f, 180f, 225f, 270f, 315f }, 8f));

        // DieEdit gets the widgets themselves and reads their current text and values.
        DieEdit.instance.FaceDataUpdate(faceIndex, inputField_valueNumber, inputField_valueString, inputField_valueRangeMin, inputField_valueRangeMax, inputField_displayString, faceScaleSlider, faceSpinSlider);
    }

    public void FaceValueOrDisplayChangeSkipUIUpdate()
    {
        if (ignoreChanges) return;

        // Setting the flag before the update makes the next UpdateFaceUI return early, so the size
        // and spin labels are refreshed here instead, from faceData.
        skipUIUpdate = true;
        FaceValueOrDisplayChange();

        faceScaleLabel.text = "Size:\n" + faceData.faceScale.ToString("F2");
        faceSpinLabel.text = "Spin:\n" + faceData.faceSpin.ToString("F2");
    }



    public  void BeginSelectImageFromList()
    {
        if (ignoreChanges) return;

        DieEdit.instance.BeginChooseImage(faceIndex);
    }

    public void ChangePipping()
    {
        if (ignoreChanges) return;

        // The pip size is snapped like the face sliders before the toggle state and size are sent
        // to DieEdit.
        inputField_pipSizeSlider.SetValueWithoutNotify(HelperFuncs.SnapValues(inputField_pipSizeSlider.value, new float[] { 0.5f, 1f, 1.5f, 2f, 2.5f }, 0.09f));

        DieEdit.instance.UpdatePips(faceIndex, inputField_pipToggle.isOn, inputField_pipSizeSlider.value);
    }

    public void ChangeSoundEffect()
    {
        if (ignoreChanges) return;

        // The chosen name is saved even when no clip is found; a null clip only skips the preview.
        currentFaceSFX = soundEffectDropdown.options[soundEffectDropdown.value].text;

        AudioClip newClip = DieAudio.GetSFXByName(soundEffectDropdown.options[soundEffectDropdown.value].text);

        if(newClip != null)
        {
            // Volume is set before PlayOneShot so the preview uses the face sound-effect level.
            DieEdit.editObj.dieObjAudio.volume = DieAudio.faceSoundEffectVolume;
            DieEdit.editObj.dieObjAudio.PlayOneShot(newClip);
        }

        DieEdit.instance.FaceSoundEffectUpdate(faceIndex, soundEffectDropdown.options[soundEffectDropdown.value].text);

    }

    public void ChangeVisualEffect()
    {
        if (ignoreChanges) return;

        currentFaceVFX = visualEffectDropdown.options[visualEffectDropdown.value].text;

        // Finds the face object whose faceIndex equals this zero-based index plus one, e.g.
        // faceIndex 2 matches faces[i].faceIndex 3; with several matches the last one wins, and
        // with none the die's own transform is used.
        int arrIndex = -1;
        for (int i = 0; i < DieEdit.editObj.faces.Count; i++)
        {
            if(DieEdit.editObj.faces[i].faceIndex == faceIndex+1)
            {
                arrIndex = i;
            }
        }
        Transform segTrans = DieEdit.editObj.transform; //fallback
        if (arrIndex!= -1)
        {
            segTrans = DieEdit.editObj.faces[arrIndex].transform;
        }

        // The effect is previewed on the die and the matched face before the choice is stored.
        DiceVFX.instance.CueVFX(currentFaceVFX, DieEdit.editObj.transform, segTrans);
        DieEdit.instance.FaceVisualEffectUpdate(faceIndex, visualEffectDropdown.options[visualEffectDropdown.value].text);
    }

    public void ToggleColorOverwrite()
    {
        if (ignoreChanges) return;

        // The toggle state and colour A are both sent, then the panel redraws so its layout
        // follows the new toggle state.
        DieEdit.instance.FaceColorUpdate(faceIndex, colorSelect_CustomColNew.toggle.isOn, colorSelect_CustomColNew.colorA);
        colorSelect_CustomColNew.UpdatePanelDisplay();
    }

    public void ColorChange()
    {
        if (ignoreChanges) return;
        // Unlike ToggleColorOverwrite, this sends the update without redrawing the panel.
        DieEdit.instance.FaceColorUpdate(faceIndex, colorSelect_CustomColNew.toggle.isOn, colorSelect_CustomColNew.colorA);
    }
}
