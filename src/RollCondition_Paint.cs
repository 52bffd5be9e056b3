/*
 * Holds die colours for a paint condition and renders them as "P{...}", each entry a rich-text
 * color tag around the matching dieColStrs label.
 */
using UnityEngine;

public class RollCondition_Paint : RollCondition {
	public RollConditionType conditionType = RollConditionType.Paint;
	public Color[] dieCols;
	public string[] dieColStrs;

	public string GetDisplayString() {
		string conditionString = "P";

		if (dieCols != null && dieCols.Length > 0) {
			conditionString += "{";

			// At most four entries are shown, and dieColStrs needs an entry for each one shown. No
			// comma follows the fourth.
			for (int i = 0; i < dieCols.Length && i < 4; i++) {
				conditionString += "<color=#"+ColorUtility.ToHtmlStringRGB(dieCols[i])+">"+dieColStrs[i]+"</color>";

				if (i < dieCols.Length - 1 && i != 3) {
					conditionString += ",";
				}
			}

			conditionString += "}";
		}

		return conditionString;
	}
}
