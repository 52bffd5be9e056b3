/*
 * Renders the text condition as "T", adding "w" when toWords is set and "i" when sumDice is off,
 * e.g. "Twi".
 */
using UnityEngine;

public class RollCondition_Text : RollCondition {
	public RollConditionType conditionType = RollConditionType.Text;
	public bool sumDice = true;
	public bool toWords = false;

	public string GetDisplayString() {
		string conditionString = "T";

		if (toWords) {
			conditionString += "w";
		}
		if (!sumDice) {
			conditionString += "i";
		}

		return conditionString;
	}
}
