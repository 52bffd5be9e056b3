/*
 * Keeps a chosen number of numeric results by marking the rest as disregard, with separate methods
 * for keeping the highest, the lowest or the middle values, and renders the rule as notation. Each
 * method gathers the eligible values, which are those not disregarded, not marked to disregard,
 * conditionally disregardable and non-string. It sorts them ascending and marks dice whose values
 * fall outside the kept range, choosing one die per dropped value so that duplicates are handled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RollCondition_Keep : RollCondition
{
    public int keepCount = 1;
    public bool keepLowest = false;
    public bool keepMiddle = false;
    public bool keepUpperMiddle = false;

    public RollConditionType conditionType = RollConditionType.Keep;

    public string GetDisplayString()
    {
        // The letters stack in the order L, M, m, followed by the count when it is above 1, so
        // keep-lowest 3 renders as KL3 and a plain keep-one is just K.
        string outputString = "K";

        if (keepLowest)
        {
            outputString += "L";
        }
        if (keepMiddle)
        {
            outputString += "M";
        }
        if (keepUpperMiddle)
        {
            outputString += "m";
        }
        if (keepCount > 1)
        {
            outputString += keepCount.ToString();
        }

        return outputString;
    }

    public void KeepMiddle(List<DieResult> dieResults)
    {
        List<int> orderedList = new List<int>();
        for (int cu = 0; cu < dieResults.Count; cu++)
        {
            if (!dieResults[cu].disregard && !dieResults[cu].markedToDisregard && dieResults[cu].conditionallyDisregardable && dieResults[cu].faceValueType != FaceValueType.String)
            {
                orderedList.Add(dieResults[cu].currentValue);
            }
        }
        orderedList.Sort();

        // dropCount is how many dice are dropped, split around the middle. For 5 dice with keep 2, it is 3:
        // plain middle starts at index 1 and keeps indices 1 and 2, and upper middle starts at
        // index 2 and keeps indices 2 and 3.
        int dropCount = orderedList.Count - keepCount;
        // If keepCount is at least the number of eligible dice, nothing is dropped.
        if (dropCount > 0)
        {
            int startIndex;

            if (keepUpperMiddle)
            {
                // keepUpperMiddle rounds the start up, so when an odd number of dice is dropped,
                // the extra one comes from the low end rather than the high end.
                startIndex = Mathf.CeilToInt(dropCount * 0.5f);
            }
            else
            {
                startIndex = Mathf.FloorToInt(dropCount * 0.5f);
            }

            int endIndex = startIndex + keepCount - 1;

            // alreadyChecked limits each sorted position to one die, and a marked die is skipped
            // afterwards, so duplicate values mark different dice. For 3, 3, 3 with keep 1,
            // positions 0 and 2 each mark a separate 3.
            bool alreadyChecked = false;
            for (int i = 0; i < orderedList.Count; i++)
            {
                // Positions outside startIndex to endIndex are dropped. Sorted 1, 3, 3, 5 with
                // keep 2 gives start 1 and end 2, so the 1 and the 5 are dropped.
                if (i < startIndex || i > endIndex)
                {
                    alreadyChecked = false;
                    for (int cu = 0; cu < dieResults.Count; cu++)//this ensures unique dice values are pulled out
                    {
                        if (!alreadyChecked && !dieResults[cu].disregard && !dieResults[cu].markedToDisregard && dieResults[cu].conditionallyDisregardable && dieResults[cu].faceValueType != FaceValueType.String)
                        {
                            if (dieResults[cu].currentValue == orderedList[i])
                            {
                                dieResults[cu].disregard = true;
                                alreadyChecked = true;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeping the lowest is done by dropping the highest values from the end of the sorted list.
    /// </summary>
    public void KeepLowest(List<DieResult> dieResults)
    {
        List<int> orderedList = new List<int>();
        for (int cu = 0; cu < dieResults.Count; cu++)
        {
            if (!dieResults[cu].disregard && !dieResults[cu].markedToDisregard && dieResults[cu].conditionallyDisregardable && dieResults[cu].faceValueType != FaceValueType.String)
            {
                orderedList.Add(dieResults[cu].currentValue);
            }
        }
        orderedList.Sort();

        int droppedCount = 0;
        // The number to drop is the eligible count minus keepCount, so five dice with keep 2 drop
        // the three largest; zero or a negative value drops nothing.
        int dropCount = orderedList.Count - keepCount;
        // The scan repeats because after a removal an earlier die may hold the new highest value.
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

    /// <summary>
    /// Keeping the highest is done by dropping from the front of the sorted list until keepCount
    /// remain. Dice 2, 6 and 4 with keep 1 drop the 2 and then the 4 in one scan.
    /// </summary>
    public void KeepHighest(List<DieResult> dieResults)
    {
        List<int> orderedList = new List<int>();
        for (int cu = 0; cu < dieResults.Count; cu++)
        {
            if (!dieResults[cu].disregard && !dieResults[cu].markedToDisregard && dieResults[cu].conditionallyDisregardable && dieResults[cu].faceValueType != FaceValueType.String)
            {
                orderedList.Add(dieResults[cu].currentValue);
            }
        }
        orderedList.Sort();

        int droppedCount = 0;
        int dropCount = orderedList.Count - keepCount;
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
