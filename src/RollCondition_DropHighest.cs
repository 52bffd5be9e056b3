/*
 * Drops the dropCount highest numeric results by setting disregard, and renders the rule as "H",
 * or "H" followed by the count, such as H2. Only results that are not disregarded, not marked to
 * disregard, conditionally disregardable and non-string take part.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RollCondition_DropHighest : RollCondition
{
    public int dropCount = 1;

    public RollConditionType conditionType = RollConditionType.DropHighest;

    public string GetDisplayString()
    {
        if (dropCount > 1)
        {
            return "H" + dropCount.ToString();
        }
        else
        {
            return "H";
        }
    }

    public void ConditionUpdate(List<DieResult> dieResults)
    {
        List<int> orderedList = new List<int>();
        for (int cu = 0; cu < dieResults.Count; cu++)
        {
            if (!dieResults[cu].disregard && !dieResults[cu].markedToDisregard && dieResults[cu].conditionallyDisregardable && dieResults[cu].faceValueType != FaceValueType.String)
            {
                orderedList.Add(dieResults[cu].currentValue);
            }
        }
        // The list is sorted ascending, so its last element is always the highest value still to
        // drop.
        orderedList.Sort();

        int droppedCount = 0;
        // The scan repeats because after a removal an earlier die may hold the new highest value.
        // For dice 5 and 6 with dropCount 2, the first scan drops the 6 and a second scan is
        // needed for the 5.
        while (droppedCount < dropCount && orderedList.Count > 0)
        {
            for (int cu = 0; cu < dieResults.Count; cu++)
            {
                if (droppedCount < dropCount && !dieResults[cu].disregard && !dieResults[cu].markedToDisregard && dieResults[cu].conditionallyDisregardable && dieResults[cu].faceValueType != FaceValueType.String)
                {
                    if (dieResults[cu].currentValue == orderedList[orderedList.Count - 1])
                    {
                        droppedCount++;
                        orderedList.RemoveAt(orderedList.Count - 1);
                        dieResults[cu].disregard = true;
                    }
                }
            }
        }
    }
}
