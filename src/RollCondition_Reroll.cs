/*
 * Rerolls dice whose final value hits a configured trigger, and renders the condition as "R{...}"
 * with an optional per-die cap appended. ConditionUpdate asks RequiresReroll about each die and
 * pops rerolls until the trigger no longer matches, the cap stops it, or the PRNG allowance runs
 * out. With no values, strings or comparisons set, a rolled 1 is the default trigger.
 */
using System.Collections.Generic;
using UnityEngine;

public class RollCondition_Reroll : RollCondition {
	public RollConditionType conditionType = RollConditionType.Reroll;
	public List<int> rerollValues = new List<int>();
	public List<string> rerollStrings = new List<string>();
	public int rerollLessThanValue = int.MinValue;
	public int rerollGreaterThanValue = int.MaxValue;
	public int maxRerollsPerDie = 0;
	public bool rerollLessThan = false;
	public bool rerollGreaterThan = false;
	
	public string GetDisplayString() {
		string conditionString = "R";

		if (rerollValues.Count > 0 || rerollStrings.Count > 0 || rerollLessThan || rerollGreaterThan) {
			conditionString += "{";

			if (rerollLessThan) {
				// The noparse tags keep the rich-text renderer from reading "<" and ">" as tag
				// brackets. Example: less than 3, values [6], greater than 10 and cap 2 display as
				// R{<3,6,>10}2 once the tags are hidden.
				conditionString += "<noparse><</noparse>" + rerollLessThanValue.ToString();
				if (rerollValues.Count > 0 || rerollGreaterThan || rerollStrings.Count > 0) {
					conditionString += ",";
				}
			}

			for (int i = 0; i < rerollValues.Count; i++) {
				conditionString += rerollValues[i].ToString();

				if (i < rerollValues.Count - 1 || rerollGreaterThan || rerollStrings.Count > 0) {
					conditionString += ",";
				}
			}

			for (int i = 0; i < rerollStrings.Count; i++) {
				conditionString += rerollStrings[i];

				if (i < rerollStrings.Count - 1 || rerollGreaterThan) {
					conditionString += ",";
				}
			}

			if (rerollGreaterThan) {
				conditionString += "<noparse>></noparse>" + rerollGreaterThanValue.ToString();
			}
			
			conditionString += "}";
		}

		if (maxRerollsPerDie > 0) {
			conditionString += maxRerollsPerDie.ToString();
		}

		return conditionString;
	}
	
	public void ConditionUpdate(List<DieResult> dieResults) {
		for (int i = 0; i < dieResults.Count; i++) {
			if (RequiresReroll(dieResults[i])) {
				// Dice made with a die object get a single PopReroll per pass. Others loop while
				// still triggered and allowance remains, and get the REROLLS excess tag once it is
				// used up.
				do {
					dieResults[i].PopReroll(false);
					dieResults[i].rerollcount++;
				} while (!dieResults[i].madeWithDieObject && RequiresReroll(dieResults[i]) && dieResults[i].prngRerollsAllowed > 0);

				if (!dieResults[i].madeWithDieObject && dieResults[i].prngRerollsAllowed <= 0) {
					dieResults[i].SetExcess("REROLLS");
				}
			}
		}
	}

	bool RequiresReroll(DieResult result) {
		if (!result.finalValue) {
			return false;
		}
		// rerollcount rises on each pop, so once the cap is reached this die stops being rerolled.
		// Zero means no cap.
		if (maxRerollsPerDie > 0 && result.rerollcount >= maxRerollsPerDie) {
			return false;
		}
		
		bool dieHasKeyValue = false;
		
		if (result.faceValueType != FaceValueType.String) {
			for (int i = 0; i < rerollValues.Count; i++) {
				if (rerollValues[i] == result.currentValue) {
					dieHasKeyValue = true;
				}
			}

			if (result.currentValue == 1 && rerollValues.Count == 0) {
				//if no values and no strings and no LTorGT
				//then just swap out 1's by default
				if (rerollStrings.Count == 0
				|| (rerollStrings.Count == 1
				&& rerollStrings[0] == "")) {
					if (!rerollLessThan && !rerollGreaterThan) {
						dieHasKeyValue = true;
					}
				}
			}

			//Does this have a LT comparison set, and does this die currently count as LT the right value?
			if (!dieHasKeyValue && rerollLessThan && result.currentValue < rerollLessThanValue) {
				dieHasKeyValue = true;
			}
			// Comparisons are strict: with rerollGreaterThanValue 5, a 5 stays and a 6 rerolls.
			if (rerollGreaterThan && result.currentValue > rerollGreaterThanValue) {
				dieHasKeyValue = true;
			}
		} else {
			// A string result is split on commas and triggers if any part equals any reroll
			// string.
			string[] resultSplit = result.currentStringValue.Split(',');
			for (int j = 0; j < resultSplit.Length; j++) {
				for (int i = 0; i < rerollStrings.Count; i++) {
					if (rerollStrings[i] == resultSplit[j]) {
						dieHasKeyValue = true;
					}
				}
			}
		}

		return dieHasKeyValue;
	}
}
