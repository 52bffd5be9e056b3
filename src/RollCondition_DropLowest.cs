/*
 * Drops the dropCount lowest numeric results by setting disregard, and renders the rule as "L", or
 * "L" followed by the count, such as L2. Only results that are not disregarded, not marked to
 * disregard, conditionally disregardable and non-string take part.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RollCondition_DropLowest : RollCondition
{
    public int dropCount = 1;

    public RollConditionType conditionType = RollConditionType.DropLowest;

    public string GetDisplayString()
    {
        if (dropCount > 1)
        {
            return "L" + dropCount.ToString();
        }
        else
        {
            return "L";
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
        // The list is sorted ascending, so element 0 is always the lowest value still to drop.
        orderedList.Sort();

        int droppedCount = 0;
        // The scan repeats because after a removal an earlier die may hold the new lowest value.
        // For dice 2 and 1 with dropCount 2, the first scan drops the 1 and a second scan drops
        // the 2.
        while (droppedCount < dropCount && orderedList.Count > 0)
        {
            for (int cu = 0; cu < dieResults.Count; cu++)
            {
                if (droppedCount < dropCount && !dieResults[cu].disregard && !dieResults[cu].markedToDisregard && dieResults[cu].conditionallyDisregardable && dieResults[cu].faceValueType != FaceValueType.String)
                {
                    if (dieResults[cu].currentValue == orderedList[0])
                    {
                        droppedCount++;
                        orderedList.RemoveAt(0);
                        dieResults[cu].disregard = true;
                    }
                }
            }
        }
    }
}
