/*
 * Replaces die results that match configured pairings with a fixed number, a random number from a
 * range, or a string, and renders the pairings as "V{...}". Each ValueReplacementPairing decides
 * through ShouldReplace whether a die's current value matches its original side. ConditionUpdate
 * tests every pairing in list order against every die, so a later pairing sees values written by
 * an earlier one.
 */
using System.Collections.Generic;
using UnityEngine;

public class RollCondition_ValueReplace : RollCondition {
	public RollConditionType conditionType = RollConditionType.ValueReplace;
	public List<ValueReplacementPairing> replacementPairings = new List<ValueReplacementPairing>();

	public class ValueReplacementPairing {
		public bool originalValueIsNumber;
		public int originalNumberValue;
		public string originalStringValue = "";

		public bool originalValueIsLessThanComparison = false;
		public bool originalValueIsGreaterThanComparison = false;

		public bool replacementValueIsNumber;
		public bool replacementValueIsNumberRange;
		public int replacementNumberValue;
		public int replacementNumberValueMax;
		public string replacementStringValue = "";

		/// <summary>
		/// Numeric originals match only Number-type faces, by equality or a strict less/greater
		/// comparison. String originals match only String-type faces, exactly. RandomRange faces
		/// match neither.
		/// </summary>
		public bool ShouldReplace(int numValue, string strValue, FaceValueType valueType) {
			if (originalValueIsNumber) {
				if (valueType == FaceValueType.Number) {
					if (originalValueIsLessThanComparison) {
						if (numValue < originalNumberValue) {
							return true;
						}
					} else if (originalValueIsGreaterThanComparison) {
						if (numValue > originalNumberValue) {
							return true;
						}
					} else {
						if (numValue == originalNumberValue) {
							return true;
						}
					}
				}
			} else {
				if (valueType == FaceValueType.String && strValue == originalStringValue) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Example: a less-than pairing 3 to 1, a string pairing "a" to range 2..5, and 6 to "x"
	/// display as V{&lt;3=1,a=2..5,6=x}.
	/// </summary>
	public string GetDisplayString() {
		string conditionString = "V{";

		for (int i = 0; i < replacementPairings.Count; i++) {
			if (replacementPairings[i].originalValueIsLessThanComparison) {
				conditionString += "<";
			}
			if (replacementPairings[i].originalValueIsGreaterThanComparison) {
				conditionString += ">";
			}
			if (replacementPairings[i].originalValueIsNumber) {
				conditionString += replacementPairings[i].originalNumberValue.ToString() + "=";
			} else {
				conditionString += replacementPairings[i].originalStringValue + "=";
			}

			if (replacementPairings[i].replacementValueIsNumber) {
				conditionString += replacementPairings[i].replacementNumberValue.ToString();
			} else if (replacementPairings[i].replacementValueIsNumberRange) {
				conditionString += replacementPairings[i].replacementNumberValue.ToString() + ".." + replacementPairings[i].replacementNumberValueMax.ToString();
			} else {
				conditionString += replacementPairings[i].replacementStringValue;
			}

			if (i < replacementPairings.Count - 1) {
				conditionString += ",";
			}
		}

		conditionString += "}";

		return conditionString;
	}

	public void ConditionUpdate(List<DieResult> dieResults, int componentSeed) {
		for (int i = 0; i < dieResults.Count; i++) {
			for (int j = 0; j < replacementPairings.Count; j++) {
				// Chaining example: pairings 1=2 and 2=3 turn a rolled 1 into 3, because the first
				// writes a Number face with value 2.
				if (replacementPairings[j].ShouldReplace(dieResults[i].currentValue, dieResults[i].currentStringValue, dieResults[i].faceValueType)) {
					if (replacementPairings[j].replacementValueIsNumber) {
						dieResults[i].faceValueType = FaceValueType.Number;
						dieResults[i].currentValue = replacementPairings[j].replacementNumberValue;
					} else if (replacementPairings[j].replacementValueIsNumberRange) {
						// A range result is typed RandomRange, so numeric pairings later in the
						// list no longer match it.
						dieResults[i].faceValueType = FaceValueType.RandomRange;
						// The seed depends only on componentSeed and the pairing index. The same
						// inputs therefore give the same number, and every die this pairing
						// replaces in one call gets the same value.
						int componentSeedVariant = componentSeed + j;

						System.Random rand = new System.Random(componentSeedVariant);
						double randDouble = rand.NextDouble();
						// Scaling NextDouble's [0,1) by max+1-min and adding min gives an integer
						// in min..max after flooring. For 2..5: 0.6 × 4 + 2 = 4.4, which floors to
						// 4.
						randDouble *= replacementPairings[j].replacementNumberValueMax + 1 - replacementPairings[j].replacementNumberValue;
						randDouble += replacementPairings[j].replacementNumberValue;
						dieResults[i].currentValue = Mathf.FloorToInt((float)randDouble);
					} else {
						dieResults[i].faceValueType = FaceValueType.String;
						dieResults[i].currentStringValue = replacementPairings[j].replacementStringValue != null ? replacementPairings[j].replacementStringValue : "";
					}
				}
			}
		}
	}
}
