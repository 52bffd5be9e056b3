/*
 * Renders the redefine condition as "_" plus the source die's label, or "_" plus faceCount (e.g.
 * "_6") when there is no source die.
 */
using UnityEngine;

public class RollCondition_Redefine : RollCondition {
	public RollConditionType conditionType = RollConditionType.Redefine;
	public Die sourceDie;
	public int faceCount = 1;

	public string GetDisplayString() {
		if (sourceDie == null) {
			return string.Format("_{0}", faceCount);
		}

		return "_" + sourceDie.label;
	}
}
