/*
 * Marks die results as disregarded when they meet any drop criterion, and renders the criteria as
 * notation. Numeric faces are checked against a less-than bound, a greater-than bound and a list
 * of exact values. String faces are compared whole against droppedStringValues when dropString is
 * set. Only results that are not yet disregarded and are flagged conditionallyDisregardable are
 * touched, and a result is never un-dropped here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RollCondition_Drop : RollCondition
{
    public bool dropLessThan = false;
    public int dropLessThanValue = 0;
    public bool dropGreaterThan = false;
    public int dropGreaterThanValue = 0;
    public bool dropEqualTo = false;
    public List<int> dropEqualToValues = new List<int>();
    public bool dropString = false;
    public List<string> droppedStringValues = new List<string>();

    public RollConditionType conditionType = RollConditionType.Drop;

    public string GetDisplayString()
    {
        // The parts appear in the order less-than, exact values, greater-than, then strings,
        // separated by commas inside braces, for example D{<2,5,>9,X}. With no criteria set, the
        // output is just "D".
        string outputString = "D";
        if (dropLessThan || dropEqualTo || dropGreaterThan || dropString)
        {
            outputString += "{";
            if (dropLessThan)
            {
                outputString += "<noparse><</noparse>" + dropLessThanValue.ToString();
                // Each part adds a trailing comma only when some later part is enabled, so the
                // braces never end in a comma.
                if (dropEqualTo || dropGreaterThan || dropString)
                {
                    outputString += ",";
                }
            }
            if (dropEqualTo)
            {
                for (int cnvt = 0; cnvt < dropEqualToValues.Count; cnvt++)
                {
                    outputString += dropEqualToValues[cnvt].ToString();
                    if (cnvt < dropEqualToValues.Count - 1 || dropGreaterThan || dropString)
                    {
                        outputString += ",";
                    }
                }
            }
            if (dropGreaterThan)
            {
                outputString += "<noparse>></noparse>" + dropGreaterThanValue.ToString();
                if (dropString)
                {
                    outputString += ",";
                }
            }
            if (dropString)
            {
                for (int cnvt = 0; cnvt < droppedStringValues.Count; cnvt++)
                {
                    outputString += droppedStringValues[cnvt];
                    if (cnvt < droppedStringValues.Count - 1)
                    {
                        outputString += ",";
                    }
                }
            }
            outputString += "}";
        }
        return outputString;
    }

    /// <summary>
    /// Each criterion only ever sets disregard and never clears it, so a die dropped by an earlier
    /// condition stays dropped.
    /// </summary>
    public void ConditionUpdate(List<DieResult> dieResults)
    {
        for (int u = 0; u < dieResults.Count; u++)
        {
            if (!dieResults[u].disregard && dieResults[u].conditionallyDisregardable)
            {
                if (dieResults[u].faceValueType != FaceValueType.String)
                {
                    // The else-if chain stops at the first range that matches. Exact values are
                    // tested only when neither range matched, and since every branch only sets
                    // disregard, the outcome is the same either way.
                    if (dropLessThan && dieResults[u].currentValue < dropLessThanValue)
                    {
                        dieResults[u].disregard = true;
                    }
                    else if (dropGreaterThan && dieResults[u].currentValue > dropGreaterThanValue)
                    {
                        dieResults[u].disregard = true;
                    }
                    else if (dropEqualTo)
                    {
                        for (int ec = 0; ec < dropEqualToValues.Count; ec++)
                        {
                            if (dieResults[u].currentValue == dropEqualToValues[ec])
                            {
                                dieResults[u].disregard = true;
                            }
                        }
                    }
                }
                else if (dropString)
                {
                    // The whole currentStringValue is compared, not its comma-separated parts, so
                    // a face "X,Y" is not dropped by "X" alone.
                    for (int ec = 0; ec < droppedStringValues.Count; ec++)
                    {
                        if (dieResults[u].currentStringValue == droppedStringValues[ec])
                        {
                            dieResults[u].disregard = true;
                        }
                    }
                    
                }
            }
        }
    }
}
