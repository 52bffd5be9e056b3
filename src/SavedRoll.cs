/*
 * Stores a saved roll's expression, label, icon, colours and hotkey as a Unity asset, with helpers
 * to randomise it, copy it and sort it by label.
 */
using UnityEngine;

[CreateAssetMenu]
public class SavedRoll : ScriptableObject
{
	public string localPath = "";
	public string expression = "2d6";
	public string label = "";

	public string iconName = "";

	public Color labelColour = Color.white;

	public Color iconColour = new Color(.35f, .35f, .35f, 1);

	public bool displayExpression = true;

	public void Init() {
		// Random.Range with ints excludes the maximum, so dice counts run 2 to 9 and sides 4 to
		// 12, giving e.g. "3d8 * 5d12".
		expression = Random.Range(2, 10).ToString() + "d" + Random.Range(4, 13);
		if (Random.value < .5f) {
			expression += " + ";
		} else {
			expression += " * ";
		}
		expression += Random.Range(2, 10).ToString() + "d" + Random.Range(4, 13);

		label = expression;

		iconName = "star";

		labelColour = Color.white;
		// The hue is random, and alpha is forced to 1 afterwards so the icon is opaque.
		iconColour = Random.ColorHSV(0, 1);
		iconColour.a = 1;

		displayExpression = true;

		rollHotkey = KeyCode.None;

		localPath = "";
	}

	public void CopyFrom(SavedRoll sourceRoll) {
		localPath = sourceRoll.localPath;
		expression = sourceRoll.expression;
		label = sourceRoll.label;

		iconName = sourceRoll.iconName;

		labelColour = sourceRoll.labelColour;
		iconColour = sourceRoll.iconColour;

		displayExpression = sourceRoll.displayExpression;

		rollHotkey = sourceRoll.rollHotkey;
	}

	public static int HotbarSort(SavedRoll x, SavedRoll y) {
		// Used with List.Sort. A null entry compares equal to anything; other entries are ordered
		// by label through AlphanumericSort.
		if(x==null || y==null){ return 0; }
		return HelperFuncs.AlphanumericSort(x.label, y.label);
	}

	public KeyCode rollHotkey;
}
