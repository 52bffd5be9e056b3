/*
 * Builds and maintains the value shown on one die face. AddToDieObject registers the face with its
 * DieObject and records its die-relative transform. BuildFace then reads the face's entry from the
 * die's face list and spawns text, image or pip children under each valueDisplay anchor, or under
 * the face itself. Each frame, Update recolours those children, applies the die's value
 * replacements and decides whether random values are resampled. Values then flow through
 * SetCurrentFaceValue or SetCurrentFaceStringValue, which redraw only when the value changes.
 * AddToDieObject must run before Start, because BuildFace and Update dereference dieObject.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DieFace : MonoBehaviour
{
	/// <summary>
	/// Offset along the anchor's local forward axis given to every spawned text or image child.
	/// </summary>
	private const float faceProudness = 0.0002f;

	/// <summary>
	/// BuildFace reads faces[faceIndex - 1], so a faceIndex of 0 would index -1 and throw.
	/// </summary>
	public int faceIndex; // Internal indexing starts at 1, because 0 is reserved so that I can check if the 0 in an int is intentionally as such, or whether it is unchanged since it was initialised by the programme.

	/// <summary>
	/// Anchors for display children. When the array is empty, BuildFace builds a single display
	/// directly under this face.
	/// </summary>
	public Transform[] valueDisplay;

	private DieObject dieObject;

	/// <summary>
	/// Only key faces on non-anisohedral shapes are added to the die's keyFaces and
	/// keyFaceRotations.
	/// </summary>
	public bool isKeyFace = true;

	/// <summary>
	/// This is the value after capping. It starts at 0, so a first value of 0 passed to
	/// SetCurrentFaceValue triggers no redraw.
	/// </summary>
	private int currentFaceValue = 0;
	public int GetValue()
	{
		return currentFaceValue;
	}

	private string currentFaceStringValue = "";
	/// <summary>
	/// This returns "" while the face shows a number, because NumberValueUpdate clears the string
	/// on every call.
	/// </summary>
	public string GetStringValue()
	{
		// Change any <br> tags into spaces.
		return currentFaceStringValue.Replace("<br>", " ");
	}

	/// <summary>
	/// These lists track the spawned children, so BuildFace can destroy them on a rebuild and the
	/// colour and text updates can reach all of them.
	/// </summary>
	private List<TextMeshPro> tmp_valueDisplay = new List<TextMeshPro>();
	private List<MeshRenderer> img_valueDisplay = new List<MeshRenderer>();

	[System.NonSerialized]
	public DieFaceData faceData;

	/// <summary>
	/// This starts as faceData.valueType, but ValueReplacement can overwrite it, so it may differ
	/// from faceData.
	/// </summary>
	private FaceValueType valueType;
	public FaceValueType getValueType
	{
		get
		{
			return valueType;
		}
	}

	private int faceValue = 1;
	private string stringValue = "";

	private FaceDisplayType displayType;

	/// <summary>
	/// These are captured in die-local space by AddToDieObject and restored by ResetFaceTransform.
	/// </summary>
	private Quaternion initialFaceRot;
	private Vector3 initialFaceScale;
	private Vector3 initialFacePos;
	public Quaternion getInitialFaceRot
	{
		get
		{
			return initialFaceRot;
		}
	}
	public Vector3 getInitialFaceScale
	{
		get
		{
			return initialFaceScale;
		}
	}
	public Vector3 getInitialFacePos
	{
		get
		{
			return initialFacePos;
		}
	}

	private bool portraitImage = false;

	/// <summary>
	/// These are set from an image texture as height/width and width/height. For example, a
	/// 200-wide, 100-tall texture gives 0.5 and 2. Pip faces leave them at whatever the last build
	/// stored, initially 1.
	/// </summary>
	private float faceAspect = 1;
	private float invFaceAspect = 1;

	private string displayString = "";

	/// <summary>
	/// isTopFace is set from outside through SetAsTopFace. Update compares it with wasTopFace so
	/// that colour and resampling react only to a change. editRandomRangeReroll counts down in
	/// seconds for the edit die.
	/// </summary>
	private bool isTopFace = false;
	private float editRandomRangeReroll = 0;
	private bool wasTopFace = false;

	/// <summary>
	/// Written by ValueReplacement. While isValueReplaced is set, the update methods use these
	/// values instead of the face data.
	/// </summary>
	private bool isValueReplaced = false;
	private string replacementStringValue = "";
	private int replacementNumberValue = 0;
	private int valueReplaceMin = 0;
	private int valueReplaceMax = 0;

	/// <summary>
	/// Caches whether the string value holds '|'-separated options. BuildFace and ValueReplacement
	/// clear it so the check runs again.
	/// </summary>
	private bool checkedIfContainsRandStrings = false;
	private bool isRandString = false;

	/// <summary>
	/// On the edit die, string options are shown in order using this index rather than at random.
	/// </summary>
	private int editDieRandStringIndex = 0;

	public void ResetFaceTransform()
	{
		// The face is reparented with worldPositionStays false before the locals are set, so the
		// stored die-space values apply relative to the die and not to a previous parent.
		transform.SetParent(dieObject.transform, false);

		transform.localRotation = initialFaceRot;
		transform.localPosition = initialFacePos;
		transform.localScale = initialFaceScale;
	}

	// Used by Die Build.
	public void AddToDieObject(DieObject t)
	{
		dieObject = t;
		dieObject.faces.Add(this); // Slide itself into this.
		

		initialFaceRot = Quaternion.Inverse(dieObject.transform.rotation) * transform.rotation; // Snapshot of its current rotation relative to its parent at the start.
		// InverseTransformPoint includes the die's scale, which matches what localPosition means
		// once the face is a child of the die.
		initialFacePos = dieObject.transform.InverseTransformPoint(transform.position);
		initialFaceScale = transform.localScale;

		// If it's a key face (not a face that only tweaks the main faces) then, also slide itself into the parent's key faces.
		if (isKeyFace)
		{
			// Transforms and rotations are appended together, so the same index refers to the same
			// face in both lists.
			if (dieObject.dieShape.anisohedral == false)
			{
				dieObject.keyFaces.Add(transform);
				dieObject.keyFaceRotations.Add(initialFaceRot);
			}
		}

	}

	void Start()
	{
		// BuildFace can also be called again later to rebuild the face.
		BuildFace();
	}

	// This is used by the Die Build function by assembling the number or image based on whether its number value or picture.
	public void BuildFace()
	{
		// Resets per-build state so that random-string detection and the edit-die reroll timer
		// start fresh.
		checkedIfContainsRandStrings = false;

		isTopFace = false;
		editRandomRangeReroll = 0;

		// Which number is it from the Dice Object's face list.
		faceData = dieObject.dieSO.faces[faceIndex - 1];

		// Consolodate all those to smaller local values for scripting convenience.
		valueType = faceData.valueType;
		faceValue = faceData.faceValue;
		stringValue = faceData.stringValue;
		displayType = faceData.displayType;

		// Destroy any pre-existing ones.
		for (int i = 0; i < tmp_valueDisplay.Count; i++)
		{
			// Destroy takes effect at the end of the frame. The lists are replaced right after, so
			// later updates never touch the removed children.
			Destroy(tmp_valueDisplay[i].gameObject);
		}
		for (int i = 0; i < img_valueDisplay.Count; i++)
		{
			Destroy(img_valueDisplay[i].gameObject);
		}
		tmp_valueDisplay = new List<TextMeshPro>();
		img_valueDisplay = new List<MeshRenderer>();


		if (valueDisplay.Length == 0)
		{
			MakeFaceDisplay(transform);
		}
		else
		{
			for (int i = 0; i < valueDisplay.Length; i++)
			{
				MakeFaceDisplay(valueDisplay[i]);
			}
		}
	}

	/// <summary>
	/// Spawns one display under t. Text is used when displayString ends up non-empty; otherwise an
	/// image or pips are used, but only for the Image display type. A CopyValue Reroll face leaves
	/// displayString empty and is not Image, so nothing is spawned for it.
	/// </summary>
	private void MakeFaceDisplay(Transform t)
	{
		displayString = "";
		if (displayType == FaceDisplayType.String)
		{
			displayString = faceData.stringDisplay;
		}
		else if (displayType == FaceDisplayType.CopyValue) // Number.
		{
			if (valueType == FaceValueType.Number)
			{
				displayString = HelperFuncs.NumberUnderline(faceValue);
				if (OptionsScript.isFoolsDay && OptionsScript.allowFoolsMode && !dieObject.isEditDie)
				{
					displayString = "1";
				}
			}
			else if (valueType == FaceValueType.String)
			{
				displayString = stringValue;
			}
			else if (valueType == FaceValueType.RandomRange)
			{
				displayString = Random.Range(faceData.minValue, faceData.maxValue).ToString();
			}
			else if (valueType != FaceValueType.Reroll)
			{
				// Any other value type shows "?".
				displayString = "?";
			}
		}

		if (displayString != "")
		{
			// Clear-surface dice and the edit die take their prefab from faceTextPrefabsNoCull
			// instead of the back-culling set.
			bool cullBack = true;
			if (dieObject.dieSO.surface_shader == DieShaderType.Clear || dieObject.isEditDie)
			{
				cullBack = false;
			}

			GameObject go = Instantiate(DieFonts.GetPrefab(dieObject.dieSO.faceFont, cullBack));
			go.transform.SetParent(t, false);
			go.transform.localEulerAngles = new Vector3(0, 180, dieObject.dieSO.facesSpin + faceData.faceSpin);
			go.transform.localPosition = Vector3.forward * faceProudness;
			// For example, faceScale 2 and facesScale 1.5 give a uniform scale of 0.05 × 2 × 1.5 =
			// 0.15.
			go.transform.localScale = Vector3.one * 0.05f * faceData.faceScale * dieObject.dieSO.facesScale;

			// On stretchable shapes, one axis is rebuilt from the other divided by stretch. For
			// example, x = 0.15 with stretch 2 gives y = 0.075. Rotated faces recompute x from y
			// instead.
			if (dieObject.dieShape.stretchable)
			{
				if (dieObject.dieShape.stretchableFacesRotated)
				{
					go.transform.localScale = new Vector3(go.transform.localScale.y * 1 / dieObject.dieSO.stretch, go.transform.localScale.y, go.transform.localScale.z);
				}
				else
				{
					go.transform.localScale = new Vector3(go.transform.localScale.x, go.transform.localScale.x * 1 / dieObject.dieSO.stretch, go.transform.localScale.z);
				}
			}

			tmp_valueDisplay.Add(go.GetComponent<TextMeshPro>());
			go.SetActive(true);
			// Whatever it's happening with the Z scaling, we just want to replace it at this point.
			go.transform.localPosition = new Vector3(0, 0, go.transform.localPosition.z);
			
			// Underlined text is raised 0.0045 along its own up axis, converted into the parent's
			// space. ShowStringValue zeroes X and Y before repeating this, so the offset does not
			// accumulate over redraws.
			if (displayString.Contains("<u>"))
			{
				go.transform.localPosition += go.transform.parent.InverseTransformDirection(go.transform.up) * 0.0045f;
			}

			// If the named external font has no asset, the prefab's own font stays.
			if (dieObject.dieSO.externalFont != "")
			{
				TMP_FontAsset asset = DieFonts.instance.GetAsset(dieObject.dieSO.externalFont);
				if (asset != null)
				{
					tmp_valueDisplay[tmp_valueDisplay.Count - 1].font = asset;
				}
			}
			
			tmp_valueDisplay[tmp_valueDisplay.Count - 1].text = displayString;
			tmp_valueDisplay[tmp_valueDisplay.Count - 1].color = dieObject.dieSO.faceValueColor;
			if (faceData.overwriteColour)
			{
				tmp_valueDisplay[tmp_valueDisplay.Count - 1].color = faceData.customColor;
			}
			// String displays go through StringValueUpdate(true) and all others through
			// NumberValueUpdate(true), so the first value and random sample are set during the
			// build.
			if (displayType == FaceDisplayType.String || (valueType == FaceValueType.String && displayType == FaceDisplayType.CopyValue))
			{
				StringValueUpdate(true);
			}
			else
			{
				NumberValueUpdate(true);
			}
		}
		else if (displayType == FaceDisplayType.Image)
		{
			GameObject go;

			// Without pipTexture, a single image prefab is used. With it, an empty parent holds
			// the renderers returned by AutoPip.PipTransform for faceValue, or for 1 in fools mode
			// outside the edit die.
			if (!faceData.pipTexture)
			{
				go = Instantiate(DieImages.instance.dieFaceImagePrefab);
			}
			else
			{
				go = new GameObject();
				Color pipColour = dieObject.dieSO.faceValueColor;
				if (faceData.overwriteColour)
				{
					pipColour = faceData.customColor;
				}
				List<MeshRenderer> moreMesh;
				if (OptionsScript.isFoolsDay && OptionsScript.allowFoolsMode && !dieObject.isEditDie)
				{
					moreMesh = AutoPip.PipTransform(1, go.transform, faceData.pipScale, pipColour, faceData.textureName);
				}
				else
				{
					moreMesh = AutoPip.PipTransform(faceData.faceValue, go.transform, faceData.pipScale, pipColour, faceData.textureName);
				}
				for (int i = 0; i < moreMesh.Count; i++)
				{
					img_valueDisplay.Add(moreMesh[i]);
				}
			}

			go.transform.SetParent(t, false);
			go.transform.localEulerAngles = new Vector3(0, 180, dieObject.dieSO.facesSpin + faceData.faceSpin);
			go.transform.localPosition = Vector3.forward * faceProudness;
			go.transform.localScale = Vector3.one * 0.05f * faceData.faceScale * dieObject.dieSO.facesScale;
			if (!faceData.pipTexture)
			{
				Texture tex = DieImages.instance.GetTexByName(faceData.textureName);

				faceAspect = (float)tex.height / tex.width; // Overlarge scale if in portrait mode. Height over width is inverted.
				invFaceAspect = (float)tex.width / tex.height; // Overlarge scale if in landscape mode.
				// portraitImage follows the current texture on every rebuild of this face.
				portraitImage = tex.height > tex.width;

				// Landscape textures shrink Y by height/width, and portrait textures stretch X by
				// width/height. For example, a 200×100 texture turns Y 0.15 into 0.075.
				if (!portraitImage)
				{
					go.transform.localScale = new Vector3(go.transform.localScale.x, go.transform.localScale.y * faceAspect, go.transform.localScale.z);
				}
				else
				{
					go.transform.localScale = new Vector3(go.transform.localScale.x * invFaceAspect, go.transform.localScale.y, go.transform.localScale.z);
				}
			}

			if (dieObject.dieShape.stretchable)
			{
				if (dieObject.dieShape.stretchableFacesRotated)
				{
					go.transform.localScale = new Vector3(go.transform.localScale.y * invFaceAspect * 1 / dieObject.dieSO.stretch, go.transform.localScale.y, go.transform.localScale.z);
				}
				else
				{
					go.transform.localScale = new Vector3(go.transform.localScale.x, go.transform.localScale.x * faceAspect * 1 / dieObject.dieSO.stretch, go.transform.localScale.z);
				}
			}

			// Reading MeshRenderer.material gives this renderer its own material instance, so the
			// colour set here does not leak to other faces.
			if (!faceData.pipTexture)
			{
				img_valueDisplay.Add(go.GetComponent<MeshRenderer>());
				img_valueDisplay[img_valueDisplay.Count - 1].material = DieImages.GetMatByName(faceData.textureName);
				img_valueDisplay[img_valueDisplay.Count - 1].material.color = dieObject.dieSO.faceValueColor;
				if (faceData.overwriteColour)
				{
					img_valueDisplay[img_valueDisplay.Count - 1].material.color = faceData.customColor;
				}
			}
		}
	}

	void SetDisplayColours(Color col)
	{
		for (int i = 0; i < tmp_valueDisplay.Count; i++)
		{
			tmp_valueDisplay[i].color = col;
		}
		for (int i = 0; i < img_valueDisplay.Count; i++)
		{
			img_valueDisplay[i].material.color = col;
		}
	}

	public void SetAsTopFace(bool top)
	{
		isTopFace = top;
	}

	void Update()
	{
		bool resampleRandom = false;
		// Runs when the top face changes, and on every frame for the edit die. The custom colour
		// wins over the highlight colour, which wins over the normal colour.
		if (isTopFace != wasTopFace || dieObject.isEditDie)
		{
			if (faceData.overwriteColour)
			{
				SetDisplayColours(faceData.customColor);
			}
			else if (isTopFace)
			{
				SetDisplayColours(dieObject.dieSO.highlightedFaceValueColor);
			}
			else
			{
				SetDisplayColours(dieObject.dieSO.faceValueColor);
			}

			if (dieObject.isEditDie)
			{
				editRandomRangeReroll -= Time.deltaTime;
			}
			// While the rigidbody is awake and there is no final result, random faces get a new
			// value when the top face changes; the edit die instead rerolls every 0.5 seconds on
			// its own timer.
			if ((dieObject.rb && !dieObject.rb.IsSleeping() && !dieObject.result.finalValue) || (dieObject.isEditDie && editRandomRangeReroll <= 0))
			{
				// Adding 0.5 instead of assigning it carries any overshoot forward. For example, a
				// timer at -0.02 becomes 0.48.
				editRandomRangeReroll += 0.5f;
				resampleRandom = true;
			}
		}
		wasTopFace = isTopFace;


		// Replacement is checked every frame. A new number range or a '|' string forces a resample
		// in the same frame.
		if (ValueReplacement())
		{
			resampleRandom = true;
		}

		if (valueType == FaceValueType.RandomRange || valueType == FaceValueType.Number)
		{
			NumberValueUpdate(resampleRandom);
		}
		if (valueType == FaceValueType.String)
		{
			StringValueUpdate(resampleRandom);
		}
	}

	/// <summary>
	/// RandomRange faces change only when resampleRandom is true. Fixed numbers are reasserted on
	/// every call, but SetCurrentFaceValue skips the redraw when nothing changed. The +1 makes the
	/// upper bound reachable: a range of 1 to 6 calls Random.Range(1, 7).
	/// </summary>
	void NumberValueUpdate(bool resampleRandom)
	{
		currentFaceStringValue = "";

		if (resampleRandom && valueType == FaceValueType.RandomRange)
		{
			if (!isValueReplaced)
			{
				SetCurrentFaceValue(Random.Range(faceData.minValue, faceData.maxValue + 1));
			}
			else
			{
				SetCurrentFaceValue(Random.Range(valueReplaceMin, valueReplaceMax + 1));
			}
		}
		if (valueType != FaceValueType.RandomRange)
		{
			if (!isValueReplaced)
			{
				SetCurrentFaceValue(faceValue);
			}
			else
			{
				SetCurrentFaceValue(replacementNumberValue);
			}
		}
	}

	void StringValueUpdate(bool resampleRandom)
	{
		if (resampleRandom && valueType == FaceValueType.String)
		{
			if (!checkedIfContainsRandStrings)
			{
				// Only strings longer than 2 characters that contain '|' count as option lists.
				// "a|b" splits into "a" and "b", while "a|" stays a literal string.
				if (stringValue.Contains("|") && stringValue.Length > 2)
				{
					isRandString = true;
				}
				if (isValueReplaced)
				{
					if (replacementStringValue.Contains("|") && replacementStringValue.Length > 2)
					{
						isRandString = true;
					}
				}
				checkedIfContainsRandStrings = true;
			}

			if (isRandString)
			{
				string[] options;
				if (!isValueReplaced)
				{
					options = stringValue.Split('|');
				}
				else
				{
					options = replacementStringValue.Split('|');
				}

				SetCurrentFaceStringValue(options[Random.Range(0, options.Length)]);

				// The edit die overrides the random pick and steps through the options in order,
				// wrapping to the first after the last.
				if (dieObject.isEditDie)
				{
					if (editDieRandStringIndex >= options.Length)
					{
						editDieRandStringIndex = 0;
					}
					SetCurrentFaceStringValue(options[editDieRandStringIndex]);
					editDieRandStringIndex++;
				}
			}
		}

		if (!isRandString)
		{
			if (!isValueReplaced)
			{
				SetCurrentFaceStringValue(stringValue);
			}
			else
			{
				SetCurrentFaceStringValue(replacementStringValue);
			}
		}
	}

	void SetCurrentFaceValue(int v)
	{
		// The maximum is applied before the minimum, so the minimum wins if both caps conflict.
		// With capMax 5 and capMin 3, an input of 7 becomes 5 and an input of 1 becomes 3.
		if (dieObject.result.capMax && v > dieObject.result.capMaxValue)
		{
			v = dieObject.result.capMaxValue;
		}
		if (dieObject.result.capMin && v < dieObject.result.capMinValue)
		{
			v = dieObject.result.capMinValue;
		}
		if (v != currentFaceValue)
		{
			currentFaceValue = v;
			ShowNumberValue(currentFaceValue);
		}
	}

	void SetCurrentFaceStringValue(string s)
	{
		if (s != currentFaceStringValue)
		{
			currentFaceStringValue = s;
			ShowStringValue(currentFaceStringValue);
		}
	}

	bool ValueReplacement()
	{
		bool useNewRandomRange = false;
		// There is no break, so every matching pairing is applied in order and the last match
		// decides the final type and value.
		for (int i = 0; i < dieObject.result.valueReplacementPairings.Count; i++)
		{
			if (dieObject.result.valueReplacementPairings[i].ShouldReplace(currentFaceValue, currentFaceStringValue, valueType))
			{
				isValueReplaced = true;

				if (dieObject.result.valueReplacementPairings[i].replacementValueIsNumber)
				{
					valueType = FaceValueType.Number;
					replacementNumberValue = dieObject.result.valueReplacementPairings[i].replacementNumberValue;
				}
				else if (dieObject.result.valueReplacementPairings[i].replacementValueIsNumberRange)
				{
					valueType = FaceValueType.RandomRange;
					valueReplaceMin = dieObject.result.valueReplacementPairings[i].replacementNumberValue;
					valueReplaceMax = dieObject.result.valueReplacementPairings[i].replacementNumberValueMax;
					useNewRandomRange = true;
				}
				else
				{
					valueType = FaceValueType.String;
					replacementStringValue = dieObject.result.valueReplacementPairings[i].replacementStringValue;
					if (replacementStringValue == null) replacementStringValue = "";
					if (replacementStringValue.Contains("|"))
					{
						useNewRandomRange = true;
					}

					// It's possible that the string random value was "1: a|2: b", and that you were hitting a "2", and this needs to set this to false so that it can run the check again.
					isRandString = false; 
					checkedIfContainsRandStrings = false;
				}
			}
		}

		return useNewRandomRange;
	}

	void ShowNumberValue(int v)
	{
		// This formats currentFaceValue, which equals v at its only call site in
		// SetCurrentFaceValue.
		displayString = HelperFuncs.NumberUnderline(currentFaceValue);
		if (OptionsScript.isFoolsDay && OptionsScript.allowFoolsMode && !dieObject.isEditDie)
		{
			displayString = "1";
		}
		ShowStringValue(displayString);
	}

	void ShowStringValue(string s)
	{
		displayString = s;
		// A String display type keeps showing its fixed stringDisplay text unless a replacement is
		// active.
		if (displayType == FaceDisplayType.String && !isValueReplaced)
		{
			displayString = faceData.stringDisplay;
		}

		for (int i = 0; i < tmp_valueDisplay.Count;i++)
		{
			tmp_valueDisplay[i].text = displayString;

			tmp_valueDisplay[i].transform.localPosition = new Vector3(0, 0, tmp_valueDisplay[i].transform.localPosition.z); // Zero out X and Y position as it does funky things while replacing text with the u tags.

			if (displayString.Contains("<u>"))
			{
				tmp_valueDisplay[i].transform.localPosition += tmp_valueDisplay[i].transform.parent.InverseTransformDirection(tmp_valueDisplay[i].transform.up) * 0.0045f;
			}
		}
	}
}
