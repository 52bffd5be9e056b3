/*
 * Renders the scale condition as "S{" + dieScale + "}", e.g. "S{1.5}".
 */
using UnityEngine;

public class RollCondition_Scale : RollCondition {
	public RollConditionType conditionType = RollConditionType.Scale;
	public float dieScale = 1;

	public string GetDisplayString() {
		return "S{" + dieScale.ToString() + "}";
	}
}
