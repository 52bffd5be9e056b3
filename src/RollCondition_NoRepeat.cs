/*
 * Enforces a no-repeat rule on a list of die results and renders it as "U", or as "U{...}" listing
 * the exempt values. ConditionUpdate walks the dice in order, remembers each settled final value,
 * and rerolls any later die that repeats one. Values in the block lists are never remembered, so
 * they may repeat freely. NeedsReroll checks one die against the values settled so far.
 */
using System.Collections.Generic;
using UnityEngine;

public class RollCondition_NoRepeat : RollCondition {
	public RollConditionType conditionType = RollConditionType.NoRepeat;
	public List<int> blockRerollValues = new List<int>();
	public List<string> blockRerollStringValues = new List<string>();
	
	public string GetDisplayString() {
		string conditionString = "U";

		// Example: blockRerollValues [1,2] and blockRerollStringValues ["a"] give "U{1,2,a}". With
		// both lists empty the result is just "U".
		if (blockRerollValues.Count > 0 || blockRerollStringValues.Count > 0) {
			conditionString += "{";
			
			for (int i = 0; i < blockRerollValues.Count; i++) {
				conditionString += blockRerollValues[i].ToString();

				// A comma follows the last number only when string entries come after it.
				if (i < blockRerollValues.Count - 1 || blockRerollStringValues.Count > 0) {
					conditionString += ",";
				}
			}

			for (int i = 0; i < blockRerollStringValues.Count; i++) {
				conditionString += blockRerollStringValues[i];

				if (i < blockRerollStringValues.Count - 1) {
					conditionString += ",";
				}
			}
			
			conditionString += "}";
		}

		return conditionString;
	}
	
	public void ConditionUpdate(List<DieResult> dieResults) {
		List<int> settledValues = new List<int>();
		List<string> settledStringValues = new List<string>();

		for (int i = 0; i < dieResults.Count; i++) {
			if (!dieResults[i].finalValue) {
				continue;
			}

			if (NeedsReroll(dieResults[i], ref settledValues, ref settledStringValues)) {
				// Dice made with a die object get one PopReroll per pass. Other dice keep
				// rerolling until the value is new or prngRerollsAllowed reaches zero.
				do {
					dieResults[i].PopReroll(false);
					dieResults[i].rerollcount++;
				} while (!dieResults[i].madeWithDieObject && !(dieResults[i].prngRerollsAllowed <= 0) && NeedsReroll(dieResults[i], ref settledValues, ref settledStringValues));

				// The die is marked whenever the allowance is used up at this point, whether or
				// not the last reroll cleared the repeat.
				if (!dieResults[i].madeWithDieObject && dieResults[i].prngRerollsAllowed <= 0) {
					dieResults[i].SetExcess("NOREPEATREROLLS");
				}
			}

			// Results that are not final are neither checked nor remembered, so they cannot make
			// later dice reroll.
			if (dieResults[i].finalValue) {
				if (dieResults[i].faceValueType != FaceValueType.String) {
					if (!blockRerollValues.Contains(dieResults[i].currentValue)) {
						settledValues.Add(dieResults[i].currentValue);
					}
				} else {
					if (!blockRerollStringValues.Contains(dieResults[i].currentStringValue)) {
						settledStringValues.Add(dieResults[i].currentStringValue);
					}
				}
			}
		}
	}

	/// <summary>
	/// Numeric and string faces are compared against separate settled lists.
	/// </summary>
	bool NeedsReroll(DieResult result, ref List<int> settledValues, ref List<string> settledStringValues) {
		if (!result.finalValue) {
			return false;
		}

		if (result.faceValueType != FaceValueType.String) {
			if (settledValues.Contains(result.currentValue)) {
				return true;
			}
		} else {
			if (settledStringValues.Contains(result.currentStringValue)) {
				return true;
			}
		}

		return false;
	}
}
