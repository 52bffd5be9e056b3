/*
 * Counts successes in a pool of die results and renders the counting rule and its tallies as text.
 * ConditionUpdate first calls ResetCount and then walks the results. Numeric faces are tested
 * against the less-than, greater-than and equal-to criteria, or against the die's maximum when
 * none is set. String faces are split on commas and matched against the string values. The
 * per-criterion tallies live in the counted fields, which GetCountAsString reads afterwards, so it
 * reflects only the latest update. Numeric dice that score nothing are marked disregard, while
 * string faces are left alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RollCondition_Count : RollCondition
    {
    public bool countLessThan = false;
    public int countLessThanValue = 0;
    /// <summary>
    /// Number of dice below countLessThanValue in the latest ConditionUpdate; ResetCount sets it
    /// back to zero.
    /// </summary>
    public int countedLessThanValue = 0;
    public bool countGreaterThan = false;
    public int countGreaterThanValue = 0;
    public int countedGreaterThanValue = 0;
    public bool countEqualTo = false;
    public List<int> countEqualToValues = new List<int>();
    /// <summary>
    /// Indexed in parallel with countEqualToValues. ConditionUpdate loops over the value list and
    /// indexes this one, while GetCountAsString does the reverse, so both lists must have the same
    /// length.
    /// </summary>
    public List<int> countedEqualToValues = new List<int>();
    public List<string> countEqualToStringValues = new List<string>();
    /// <summary>
    /// Indexed in parallel with countEqualToStringValues under the same equal-length rule as the
    /// numeric tallies.
    /// </summary>
    public List<int> countedEqualToStringValues = new List<int>();

    public RollConditionType conditionType = RollConditionType.Count;

    public string GetDisplayString()
    {
        // With no criteria set, the notation is just "#", which matches the count-the-maximum
        // default in ConditionUpdate.
        string outputString = "#";
        if (countLessThan || countEqualTo || countGreaterThan)
        {
            outputString += "{";
            if (countLessThan)
            {
                outputString += "<noparse><</noparse>" + countLessThanValue.ToString();
                // The comma after the less-than part is written only when an equal-to or
                // greater-than part follows it.
                if (countEqualTo || countGreaterThan)
                {
                    outputString += ",";
                }
            }
            if (countEqualTo)
            {
                // Number values come first, then string values. A comma follows the last number
                // only when string values or a >n come after it, for example #{<2,5,6,>9}.
                for (int cnvt = 0; cnvt < countEqualToValues.Count; cnvt++)
                {
                    outputString += countEqualToValues[cnvt].ToString();
                    if (cnvt < countEqualToValues.Count - 1 || countEqualToStringValues.Count > 0 || countGreaterThan)
                    {
                        outputString += ",";
                    }
                }
                for (int cnvt = 0; cnvt < countEqualToStringValues.Count; cnvt++)
                {
                    outputString += countEqualToStringValues[cnvt].ToString();
                    if (cnvt < countEqualToStringValues.Count - 1 || countGreaterThan)
                    {
                        outputString += ",";
                    }
                }
            }
            if (countGreaterThan)
            {
                outputString += "<noparse>></noparse>" + countGreaterThanValue.ToString();
            }
            outputString += "}";
        }
        return outputString;
    }

    /// <summary>
    /// Zeroes every tally in place without changing the length of the counted lists, so their
    /// pairing with the value lists is kept.
    /// </summary>
    public void ResetCount()
    {
        countedLessThanValue = 0;
        countedGreaterThanValue = 0;
        for (int ecnvt = 0; ecnvt < countedEqualToValues.Count; ecnvt++)
        {
            countedEqualToValues[ecnvt] = 0;
        }
        for (int ecnvt = 0; ecnvt < countedEqualToStringValues.Count; ecnvt++)
        {
            countedEqualToStringValues[ecnvt] = 0;
        }
    }

    public string GetCountAsString()
    {
        // Example output with <3 counting 2 dice and =5 counting 1 is [Counts:(#<3=2)(#5 = 1)].
        // Equal-to entries put spaces around the = sign and the range entries do not.
        string countAsString = "[Counts:";
        if (countLessThan)
        {
            countAsString += "(#" + "<noparse><</noparse>" + countLessThanValue.ToString() + "=" + countedLessThanValue.ToString() + ")";
        }
        if (countGreaterThan)
        {
            countAsString += "(#" + "<noparse>></noparse>" + countGreaterThanValue.ToString() + "=" + countedGreaterThanValue.ToString() + ")";
        }
        if (countEqualTo)
        {
            countAsString += "(";
            for (int ecnvt = 0; ecnvt < countedEqualToValues.Count; ecnvt++)
            {
                countAsString += "#" + countEqualToValues[ecnvt].ToString() + " = " + countedEqualToValues[ecnvt].ToString();
                // A comma separates the entries, including between the last number entry and the
                // first string entry.
                if (ecnvt < countedEqualToValues.Count - 1 || countedEqualToStringValues.Count > 0)
                {
                    countAsString += ",";
                }
            }
            for (int ecnvt = 0; ecnvt < countedEqualToStringValues.Count; ecnvt++)
            {
                countAsString += "#" + countEqualToStringValues[ecnvt].ToString() + " = " + countedEqualToStringValues[ecnvt].ToString();
                if (ecnvt < countedEqualToStringValues.Count - 1)
                {
                    countAsString += ",";
                }
            }
            countAsString += ")";
        }
        countAsString += "]";

        return countAsString;
    }

    public int ConditionUpdate(List<DieResult> dieResults)
    {
        int successes = 0;

        // Tallies are cleared first so that they describe only this call's dice.
        ResetCount();

        for (int u = 0; u < dieResults.Count; u++)
        {
            // Results that are already disregarded or marked to disregard score nothing and are
            // set to disregard in the else branch.
            if (!dieResults[u].disregard && !dieResults[u].markedToDisregard)
            {
                // countedSuccess caps a numeric die at one success even when it meets several
                // criteria, but each criterion it meets still raises its own tally. With <3 and =2
                // set, a 2 adds one success and raises both tallies.
                bool countedSuccess = false;
                int successesFromStrings = 0;

                if (dieResults[u].faceValueType != FaceValueType.String)
                {
                    if (countLessThan)
                    {
                        if (dieResults[u].currentValue < countLessThanValue)
                        {
                            countedSuccess = true;
                            countedLessThanValue++;
                        }
                    }
                    if (countGreaterThan)
                    {
                        if (dieResults[u].currentValue > countGreaterThanValue)
                        {
                            countedSuccess = true;
                            countedGreaterThanValue++;
                        }
                    }
                    if (countEqualTo)
                    {
                        for (int ec = 0; ec < countEqualToValues.Count; ec++)
                        {
                            if (dieResults[u].currentValue == countEqualToValues[ec])
                            {
                                countedSuccess = true;
                                countedEqualToValues[ec]++;
                            }
                        }
                    }
                    // With no criteria at all, a numeric die succeeds only on its die's maximum,
                    // for example a 6 on a d6.
                    if (countLessThan == false && countGreaterThan == false && countEqualTo == false)
                    {
                        if (dieResults[u].currentValue == dieResults[u].dieSO.maxValue)
                        {
                            countedSuccess = true;
                        }
                    }
                }
                else//faceValueType is a string
                {
                    // A string face may hold several comma-separated symbols. Each symbol equal to
                    // a wanted string adds one success, so a face "X,X" checked against "X" adds
                    // two.
                    string[] dieBreakdown = RollCondition.BlockAwareStringSplit(dieResults[u].currentStringValue, ',');
                    // String faces ignore the less-than and greater-than criteria and the
                    // maximum-value default.
                    if (countEqualTo)
                    {
                        for (int ec = 0; ec < countEqualToStringValues.Count; ec++)
                        {
                            for (int dbd = 0; dbd < dieBreakdown.Length; dbd++)
                            {
                                if (dieBreakdown[dbd] == countEqualToStringValues[ec])
                                {
                                    successesFromStrings++;
                                    countedEqualToStringValues[ec]++;
                                }
                            }
                        }
                    }
                }

                if (countedSuccess)
                {
                    successes++;
                }
                successes += successesFromStrings;

                // A numeric die that met no criterion is disregarded so later conditions skip it.
                if (countedSuccess == false && successesFromStrings == 0 && dieResults[u].faceValueType != FaceValueType.String)//make sure string results are never disregarded automatically later. They can still get disregarded if dropped by drop explicitly
                {
                    dieResults[u].disregard = true;
                }
            }
            else
            {
                dieResults[u].disregard = true;
            }
        }

        // Worked example: with <3 and =5 set on dice 1, 5 and 4, the 1 and the 5 score one success
        // each, the 4 is disregarded, and 2 is returned.
        return successes;
    }
}
