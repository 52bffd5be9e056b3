/*
 * Represents one term of a parsed dice expression: a dice term, a reserved word or constant, a
 * user variable, a user expression or a quoted string. For a dice term,
 * SplitDiceNameFromConditions separates the die name from its conditions, and the poolDieSO
 * property lazily finds or builds the Die asset. SpawnDice then fills measuredDice with physical
 * or PRNG dice. ConditionUpdate, or ResultConditionUpdate for user expressions, applies the roll
 * conditions on each update and sets the count-pool and number-to-text state.
 * GetComponentStringForMathExpression reads that state afterwards, and
 * GetComponentStringForDisplay builds the rich-text label. The static prngDieSOCache and
 * DiceExpression.diceSOsUsedInExpression hold state shared with other components.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds parse data, spawned dice results and per-update evaluation state for a single expression
/// term.
/// </summary>
public class DExpressionComponent
{
    /// <summary>
    /// Raw token text. For dice it holds the name followed by the condition text, and for other
    /// terms it is compared against constant names and user variable names.
    /// </summary>
    public string originalString = "";

    /// <summary>
    /// Only the DICE and RESERVED values get special handling here; any other type falls through to
    /// returning originalString.
    /// </summary>
    public DiceExpression.ECT componentType;
    /// <summary>
    /// When non-empty, the count comes from this user variable: the display shows the coloured
    /// variable name instead of the number, and the count-shrink check is skipped.
    /// </summary>
    public string userVariableForCount = "";
    public float numberValue;
    /// <summary>
    /// PRNG-only dice have no spawned physics object; they are re-rolled in code on every
    /// ConditionUpdate, and AllDiceNull reports false for them.
    /// </summary>
    public bool isPRNGOnly;
    public bool isNumericalReservedTerm;
    public bool isUserVariable;
    public bool isUserExpression;
    public bool isStringValue;
    
    /// <summary>
    /// Number of dice spawned by SpawnDice; GetComponentStringForDisplay may lower it when dice
    /// disappear.
    /// </summary>
    public int count;
    public string diceNameString = "";
    public string rollConditionsString = "";
    /// <summary>
    /// Results of the dice spawned for this term; entries whose die is gone are removed during
    /// display and condition updates.
    /// </summary>
    public List<DieResult> measuredDice;
    public List<RollCondition> rollConditions;

    /// <summary>
    /// String values are passed into the math string only when this is above zero.
    /// </summary>
    public int bracketDepth;

    /// <summary>
    /// Once set, HTMLCol returns the cached tag; the initial htmlCol text is replaced before it is
    /// first returned.
    /// </summary>
    private bool htmlColSet;
    private string htmlCol = "<color=#FFFFFF";

    /// <summary>
    /// Finds the longest prefix of originalString that IsRollable accepts and splits there. For
    /// "d6r1", prefixes "d", "d6", "d6r" and "d6r1" are tried, and only "d6" qualifies unless a
    /// user variable named "6r" or "6r1" holds an integer, so the name becomes "d6" and the
    /// conditions "r1". Keeping the last match means "d20" wins over "d2".
    /// </summary>
    public void SplitDiceNameFromConditions(DieCollection dice)
    {
        int splitIndex = -1;
        // The bound includes the full string, so a token with no conditions can match completely.
        for (int i = 1; i <= originalString.Length; i++)
        {
            if (IsRollable(originalString.Substring(0, i))){
                splitIndex = i;
            }
        }

        // No prefix is rollable: the whole token is kept as the name, with no conditions, so later
        // lookups still have a name to use.
        if (splitIndex == -1)
        {
            Debug.LogError("Can't find name of a rollable dice in string: '" + originalString + "'");
            diceNameString = originalString;
            rollConditionsString = "";
            return;
        }

        // When the whole string matched, Substring(Length) gives an empty condition string.
        diceNameString = originalString.Substring(0, splitIndex);
        rollConditionsString = originalString.Substring(splitIndex);
        if (splitIndex >= originalString.Length)
        {
            rollConditionsString = "";
        }
    }

    /// <summary>
    /// Accepts, in this order: the label of any die in DieCollection.diceSOs (skipped when
    /// withoutSO is true), "coin" or "op" in any case, "d%", or "d" followed by text that
    /// Int32.TryParse accepts, by F or ?, or by the name of a user variable whose value parses to a
    /// non-negative integer. FindOrCreateDieSO passes withoutSO so that only generic notations
    /// count.
    /// </summary>
    public static bool IsRollable(string s, bool withoutSO = false)
    {
        if (!withoutSO)
        {
            for(int i = 0; i < DieCollection.diceSOs.Count; i++)
            {
                if (DieCollection.diceSOs[i].label == s)
                {
                    return true;
                }
            }
        }
        // Coin and op are checked before the length test, because neither starts with 'd'.
        if (s.ToLower() == "coin")
        {
            return true;
        }
        if (s.ToLower() == "op")
        {
            return true;
        }

        // A lone character such as "d" cannot carry a face count.
        if (s.Length <= 1)
        {
            return false;
        }
        
        if (Char.ToLower(s[0]) != 'd')
        {
            return false;
        }

        //"d%" check
        if (s.Substring(1) == "%")
        {
            return true;
        }

        //Custom character counts or explicit values
        int customCount = -1;
        // The text after the 'd' is parsed as a face count; when parsing fails, the F, ? and
        // user-variable forms are tried in turn.
        if (!Int32.TryParse(s.Substring(1), out customCount))
        {
            if (s.Substring(1).ToUpper() == "F" || s.Substring(1).ToUpper() == "?")
            {
                //Preserved, these are used.
            }
            else if (Int32.TryParse(UserVars.GetVar(s.Substring(1)), out customCount))
            {
                if (customCount < 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns an opening colour tag such as "&lt;color=#FFFFFF&gt;" taken from the first measured
    /// die's asset colour, or white. It is computed once and cached, so later colour changes to the
    /// dice do not show.
    /// </summary>
    public string HTMLCol()
    {
        if (htmlColSet)
        {
            return htmlCol;
        }

        Color dCol = Color.white;
        if (measuredDice != null && measuredDice.Count > 0)
        {
            if (measuredDice[0].dieSO != null)
            {
                dCol = measuredDice[0].dieSO.dieColor;
            }
        }
        htmlCol = "<color=#" + ColorUtility.ToHtmlStringRGB(dCol) + ">";
        htmlColSet = true;
        return htmlCol;
    }

    /// <summary>
    /// Persists across display calls once set, and is cleared only when no remaining die has a
    /// final value.
    /// </summary>
    bool tamperedWith = false;
    /// <summary>
    /// Builds the rich-text label. Dice terms nest italic for biased dice, then underline for a
    /// shrunk count, then the colour tag, and close them in reverse; a spin-down sprite is
    /// prepended outside them all. For example, count 3 and "d6" with colours on gives
    /// "&lt;color=#FFFFFF&gt;3d6&lt;/color&gt;" for white dice.
    /// </summary>
    public string GetComponentStringForDisplay()
    {
        if (componentType == DiceExpression.ECT.DICE)
        {
            bool biased = false;
            bool spundown = false;
            // Gone dice are pruned in place; the index steps back so the element shifted into slot
            // i is not skipped.
            for (int i = 0; i < measuredDice.Count; i++)
            {
                if (measuredDice[i].DieIsGone())
                {
                    measuredDice.RemoveAt(i);
                    i--;
                }
                else
                {
                    if(measuredDice[i].isBiased)
                    {
                        biased = true;
                    }
                    if(measuredDice[i].spundown)
                    {
                        spundown = true;
                    }
                }
            }

            // Only a literal count is reconciled. For example, with count 4 and one die gone,
            // count becomes 3 permanently and the label is underlined.
            if (userVariableForCount == "" && count > measuredDice.Count)
            {
                tamperedWith = true;
                count = measuredDice.Count;
            }
            // The underline is kept only while at least one remaining die has reached a final
            // value.
            if (tamperedWith)
            {
                bool noDieHasFinalValue = true;
                for (int i = 0; i < measuredDice.Count; i++)
                {
                    if (measuredDice[i].finalValue)
                    {
                        noDieHasFinalValue = false;
                    }
                }
                if (noDieHasFinalValue)
                {
                    tamperedWith = false;
                }
            }

            string res = "";
            // Assignment rather than append is harmless here because res is still empty.
            if (biased)
            {
                res = "<i>";
            }
            if(tamperedWith)
            {
                res += "<u>";
            }
            if (DiceExpression.showExpressionColours)
            {
                res += HTMLCol();
            }
            if (userVariableForCount == "")
            {
                // A count of 1 is omitted, so one six-sided die shows as "d6" rather than "1d6".
                if (count > 1)
                {
                    res += count.ToString();
                }
            }
            else
            {
                res += "<color=#" + ColorUtility.ToHtmlStringRGB(UserVars.GetColor(userVariableForCount)) + ">" + userVariableForCount + "</color>";
            }

            // When the face count came from a user variable, only the first character of the name
            // is kept and the coloured variable name follows it.
            if (userValueForDieFaceCount == "")
            {
                res += diceNameString;
            }
            else
            {
                res += diceNameString[0];
                res += "<color=#" + ColorUtility.ToHtmlStringRGB(UserVars.GetColor(userValueForDieFaceCount)) + ">" + userValueForDieFaceCount + "</color>";
            }
            for (int i = 0; i < rollConditions.Count; i++)
            {
                res += rollConditions[i].GetDisplayString();
            }
            if (DiceExpression.showExpressionColours)
            {
                res += "</color>";
            }
            if(tamperedWith)
            {
                res += "</u>";
            }
            if(biased)
            {
                res += "</i>";
            }
            if (spundown)
            {
                    res = "<sprite name=spindown>" + res;
            }
            return res;
        }
        else if (componentType == DiceExpression.ECT.RESERVED)
        {
            // User variables are shown in their assigned colour.
            if (isUserVariable)
            {
                return "<color=#" + ColorUtility.ToHtmlStringRGB(UserVars.GetColor(originalString)) + ">" + originalString + "</color>";
            }
            else if (isUserExpression)
            {
                // User expressions show their source text followed by each condition's display
                // text.
                string res = originalString;
                if (rollConditions != null)
                {
                    for (int i = 0; i < rollConditions.Count; i++)
                    {
                        res += rollConditions[i].GetDisplayString();
                    }
                }
                return res;
            }
            else if(isStringValue)
            {
                return "\"" + originalString + "\"";
            }
        }
        // Constants, numbers, operators and any unmatched reserved terms are shown as written.
        return originalString;
    }

    /// <summary>
    /// Set at the end of the first full update. ValueReplace pairings, Text flags and Cap settings
    /// are copied only while it is false.
    /// </summary>
    public bool doneOneTimeOnlyThings = false;
    /// <summary>
    /// Reset on each update and summed from every Count condition. When countPool is set, the math
    /// string uses poolCount instead of the dice total.
    /// </summary>
    private bool countPool = false;
    private int poolCount = 0;
    /// <summary>
    /// Non-dice terms only do work when they are user expressions with conditions. For dice, the
    /// steps are: prune gone dice, clear disregard, do the one-time setup, re-roll PRNG dice, then
    /// apply the conditions. Each condition has one type, so conditions take effect in the order of
    /// the rollConditions list.
    /// </summary>
    public void ConditionUpdate()
    {
        if (componentType != DiceExpression.ECT.DICE)
        {
            if (isUserExpression)
            {
                if (rollConditions != null)
                {
                    if (rollConditions.Count > 0)
                    {
                        ResultConditionUpdate();
                    }
                }
            }
            return;
        }

        // Returning here leaves doneOneTimeOnlyThings false, so the one-time setup waits until
        // dice exist.
        if (measuredDice.Count == 0)
        {
            return;
        }

        for (int i = 0; i < measuredDice.Count; i++)
        {
            if (measuredDice[i].DieIsGone())
            {
                measuredDice.RemoveAt(i);
                i--;
            }
            else
            {
                // Disregard is cleared on every update so that the keep and drop conditions can
                // recompute it from scratch; markedToDisregard is not touched here.
                measuredDice[i].disregard = false;
            }
        }

        countPool = false;
        poolCount = 0;


        if (!doneOneTimeOnlyThings)
        {
            for (int j = 0; j < rollConditions.Count; j++)
            {
                if (rollConditions[j].conditionType == RollConditionType.ValueReplace)
                {
                    for (int i = 0; i < measuredDice.Count; i++)
                    {
                        // Every die receives the condition's pairings; if several ValueReplace
                        // conditions exist, the last one's pairings remain.
                        measuredDice[i].valueReplacementPairings = ((RollCondition_ValueReplace)rollConditions[j]).replacementPairings;
                    }
                }

                if (rollConditions[j].conditionType == RollConditionType.Text)
                {
                    numbersToText = true;
                    numbersToText_asWords = ((RollCondition_Text)rollConditions[j]).toWords;
                    numbersToText_asSum = ((RollCondition_Text)rollConditions[j]).sumDice;
                }
            }
        }

        // For PRNG-only dice, each update sets the reroll allowance to 1000 and calls
        // PRNGRoll(true) before any condition runs, so the conditions see freshly rolled values.
        for (int i = 0; i < measuredDice.Count; i++)
        {
            if (isPRNGOnly)
            {
                measuredDice[i].prngRerollsAllowed = 1000;
                measuredDice[i].PRNGRoll(true);
            }
        }

        for (int j = 0; j < rollConditions.Count; j++)
        {
            if (rollConditions[j].conditionType == RollConditionType.DropLowest)
            {
                ((RollCondition_DropLowest)rollConditions[j]).ConditionUpdate(measuredDice);
            }
            // Keep is routed by its two flags: neither set keeps the highest, keepLowest alone
            // keeps the lowest, keepMiddle alone keeps the middle; if both are set, none of these
            // three runs.
            if (rollConditions[j].conditionType == RollConditionType.Keep && !((RollCondition_Keep)rollConditions[j]).keepLowest && !((RollCondition_Keep)rollConditions[j]).keepMiddle)
            {
                ((RollCondition_Keep)rollConditions[j]).KeepHighest(measuredDice);
            }
            if (rollConditions[j].conditionType == RollConditionType.DropHighest)
            {
                ((RollCondition_DropHighest)rollConditions[j]).ConditionUpdate(measuredDice);
            }
            if (rollConditions[j].conditionType == RollConditionType.Keep && ((RollCondition_Keep)rollConditions[j]).keepLowest && !((RollCondition_Keep)rollConditions[j]).keepMiddle)
            {
                ((RollCondition_Keep)rollConditions[j]).KeepLowest(measuredDice);
            }
            if (rollConditions[j].conditionType == RollConditionType.Keep && !((RollCondition_Keep)rollConditions[j]).keepLowest && ((RollCondition_Keep)rollConditions[j]).keepMiddle)
            {
                ((RollCondition_Keep)rollConditions[j]).KeepMiddle(measuredDice);
            }
            if (rollConditions[j].conditionType == RollConditionType.Drop)
            {
                ((RollCondition_Drop)rollConditions[j]).ConditionUpdate(measuredDice);
            }
            if (rollConditions[j].conditionType == RollConditionType.NoRepeat)
            {
                ((RollCondition_NoRepeat)rollConditions[j]).ConditionUpdate(measuredDice);
            }
            if (rollConditions[j].conditionType == RollConditionType.Reroll)
            {
                ((RollCondition_Reroll)rollConditions[j]).ConditionUpdate(measuredDice);
            }
            
            if (!doneOneTimeOnlyThings)
            {
                // Cap bounds are copied onto each die once; ResultConditionUpdate clamps values
                // directly instead.
                if (rollConditions[j].conditionType == RollConditionType.Cap)
                {
                    for (int i = 0; i < measuredDice.Count; i++)
                    {
                        measuredDice[i].capMax = ((RollCondition_Cap)rollConditions[j]).capGreaterThan;
                        measuredDice[i].capMaxValue = ((RollCondition_Cap)rollConditions[j]).capGreaterThanValue;
                        measuredDice[i].capMin = ((RollCondition_Cap)rollConditions[j]).capLessThan;
                        measuredDice[i].capMinValue = ((RollCondition_Cap)rollConditions[j]).capLessThanValue;
                    }
                }
            }

            // Several Count conditions add their results into one pool.
            if (rollConditions[j].conditionType == RollConditionType.Count)
            {
                poolCount += ((RollCondition_Count)rollConditions[j]).ConditionUpdate(measuredDice);
                countPool = true;
            }

            // The face-count variable name is passed by reference, so the explosion logic can
            // change the value the display later shows.
            if (rollConditions[j].conditionType == RollConditionType.Explosion)
            {
                ((RollCondition_Explosion)rollConditions[j]).ConditionUpdate(measuredDice, isPRNGOnly, ref userValueForDieFaceCount);
            }
        }

        doneOneTimeOnlyThings = true;
    }

    /// <summary>
    /// Re-evaluates originalString on each call and works on copies of the resulting dice, so the
    /// conditions never alter the dice of that evaluation. The sum of non-disregarded copies goes
    /// into resultRollConditionEvaluation. For example, copies showing 2, 5 and 6, where a
    /// condition disregards the 2, sum to 11.
    /// </summary>
    private void ResultConditionUpdate()
    {
        //Should only be applied to (user-set) expressions, which are evaluated through here separately to dice.

        countPool = false;
        poolCount = 0;

        // A null result ends the update early, with the pool already reset but the previous
        // evaluation sum and flags left unchanged.
        DiceExpression evalRes = DiceExpression.GetResult(originalString, isPRNGOnly);

        if (evalRes == null)
        {
            return;
        }

        // Only dice from DICE components of the evaluated expression are copied; other components
        // add nothing here.
        List <DieResult> tempResultDice = new List<DieResult>();
        for (int i = 0; i < evalRes.ec.Count; i++)
        {
            if (evalRes.ec[i].componentType == DiceExpression.ECT.DICE)
            {
                for (int k = 0; k < evalRes.ec[i].measuredDice.Count; k++)
                {
                    tempResultDice.Add(evalRes.ec[i].measuredDice[k].MakeCopy());
                }
            }
        }

        if (!doneOneTimeOnlyThings)
        {
            for (int i = 0; i < rollConditions.Count; i++)
            {
                if (rollConditions[i].conditionType == RollConditionType.Text)
                {
                    numbersToText = true;
                    numbersToText_asWords = ((RollCondition_Text)rollConditions[i]).toWords;
                    numbersToText_asSum = ((RollCondition_Text)rollConditions[i]).sumDice;
                }
            }
        }
        // Unlike ConditionUpdate, this sets the flag even when no dice were produced.
        doneOneTimeOnlyThings = true;

        for (int i = 0; i < rollConditions.Count; i++)
        {
            if (rollConditions[i].conditionType == RollConditionType.DropLowest)
            {
                ((RollCondition_DropLowest)rollConditions[i]).ConditionUpdate(tempResultDice);
            }
            if (rollConditions[i].conditionType == RollConditionType.Keep && !((RollCondition_Keep)rollConditions[i]).keepLowest && !((RollCondition_Keep)rollConditions[i]).keepMiddle)
            {
                ((RollCondition_Keep)rollConditions[i]).KeepHighest(tempResultDice);
            }
            if (rollConditions[i].conditionType == RollConditionType.DropHighest)
            {
                ((RollCondition_DropHighest)rollConditions[i]).ConditionUpdate(tempResultDice);
            }
            if (rollConditions[i].conditionType == RollConditionType.Keep && ((RollCondition_Keep)rollConditions[i]).keepLowest && !((RollCondition_Keep)rollConditions[i]).keepMiddle)
            {
                ((RollCondition_Keep)rollConditions[i]).KeepLowest(tempResultDice);
            }
            if (rollConditions[i].conditionType == RollConditionType.Keep && !((RollCondition_Keep)rollConditions[i]).keepLowest && ((RollCondition_Keep)rollConditions[i]).keepMiddle)
            {
                ((RollCondition_Keep)rollConditions[i]).KeepMiddle(tempResultDice);
            }
            if (rollConditions[i].conditionType == RollConditionType.Drop)
            {
                ((RollCondition_Drop)rollConditions[i]).ConditionUpdate(tempResultDice);
            }

            // ValueReplace here gets componentSeed, which is 1234 unless it is changed from
            // outside.
            if (rollConditions[i].conditionType == RollConditionType.ValueReplace)
            {
                ((RollCondition_ValueReplace)rollConditions[i]).ConditionUpdate(tempResultDice, componentSeed);
            }
            
            // Clamps each copy directly: with an upper cap of 5 and a lower cap of 2, a 7 becomes
            // 5 and a 1 becomes 2.
            if (rollConditions[i].conditionType == RollConditionType.Cap)
            {
                for(int j = 0; j < tempResultDice.Count; j++)
                {
                    if(((RollCondition_Cap)rollConditions[i]).capGreaterThan)
                    {
                        tempResultDice[j].currentValue = Mathf.Min(tempResultDice[j].currentValue, ((RollCondition_Cap)rollConditions[i]).capGreaterThanValue);
                    }
                    if (((RollCondition_Cap)rollConditions[i]).capLessThan)
                    {
                        tempResultDice[j].currentValue = Mathf.Max(tempResultDice[j].currentValue, ((RollCondition_Cap)rollConditions[i]).capLessThanValue);
                    }
                }
            }
            if (rollConditions[i].conditionType == RollConditionType.Count)
            {
                poolCount += ((RollCondition_Count)rollConditions[i]).ConditionUpdate(tempResultDice);
                countPool = true;
            }
        }

        // Recreating the list drops numbers left over from the previous update.
        if (numbersToText)
        {
            numbersToMakeText = new List<double>();
        }

        resultRollConditionEvaluatedWithNumbers = false;
        resultRollConditionEvaluation = 0;
        // Any copy with Number or RandomRange faces marks the sum as numeric, whether or not it
        // was disregarded.
        for (int i = 0; i < tempResultDice.Count; i++)
        {
            if(tempResultDice[i].faceValueType == FaceValueType.Number || tempResultDice[i].faceValueType == FaceValueType.RandomRange)
            {
                resultRollConditionEvaluatedWithNumbers = true;
            }
        }
        for (int i = 0; i < tempResultDice.Count; i++)
        {
            if ((!tempResultDice[i].disregard && !tempResultDice[i].markedToDisregard))
            {
                resultRollConditionEvaluation += tempResultDice[i].currentValue;
                // Individual values are collected for text only when the sum is not wanted and no
                // count pool replaces them.
                if(numbersToText && !numbersToText_asSum && !countPool){
                    numbersToMakeText.Add(tempResultDice[i].currentValue);
                }
            }
        }
    }

    /// <summary>
    /// PRNG terms report false; otherwise the result is true when the list is empty or every die is
    /// gone.
    /// </summary>
    public bool AllDiceNull()
    {
        if (isPRNGOnly)
        {
            return false;
        }
        if (measuredDice.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < measuredDice.Count; i++)
        {
            if (!measuredDice[i].DieIsGone())
            {
                return false;
            }
        }

        return true;
        
    }

    /// <summary>
    /// Static and shared by all components. It holds PRNG die assets keyed by label, either the
    /// plain name or name_redefine, and it only grows here.
    /// </summary>
    public static List<Die> prngDieSOCache = new List<Die>();
    /// <summary>
    /// Returns this term's text for the math string and reports through numbersPresent whether a
    /// number was produced. When text output is on, numbers go into numbersToMakeText and a single
    /// space is returned instead. It reads the disregard flags, countPool and evaluation fields, so
    /// ConditionUpdate should run first.
    /// </summary>
    public string GetComponentStringForMathExpression(out bool numbersPresent, DiceExpression currentExpression)
    {
        numbersPresent = false;
        if (componentType == DiceExpression.ECT.DICE)
        {
            if (numbersToText)
            {
                numbersToMakeText = new List<double>();
            }
            
            // A count pool replaces the dice total entirely.
            if (countPool)
            {
                if (numbersToText)
                {
                    numbersToMakeText.Add(poolCount);
                    return " ";
                }
                numbersPresent = true;
                return poolCount.ToString();
            }
            double total = 0;
            bool diceWeRealLol = false;
            List<String> tempStringValues = new List<string>();
            // Dice fall into three kinds: sub-expression dice add their evaluated value, numeric
            // dice add currentValue unless disregarded, and string-faced dice collect their string
            // unless disregarded.
            for (int i = 0; i < measuredDice.Count; i++)
            {
                // Sub-expression dice count even when disregarded; non-PRNG ones are re-evaluated
                // before their value is read.
                if (measuredDice[i].evaluatingSubExpression)
                {
                    if (!isPRNGOnly)
                    {
                        measuredDice[i].diceExpression.Evaluate_Instanced();
                    }
                    total += measuredDice[i].currentSubExpressionValue;
                    if (numbersToText && !numbersToText_asSum)
                    {
                        numbersToMakeText.Add(measuredDice[i].currentSubExpressionValue);
                    }
                    // A zero sub-expression value does not mark the term as numeric.
                    if (measuredDice[i].currentSubExpressionValue != 0)
                    {
                        diceWeRealLol = true;
                    }
                    for (int j = 0; j < measuredDice[i].diceExpression.allStringValues.Count; j++)
                    {
                        tempStringValues.Add(measuredDice[i].diceExpression.allStringValues[j]);
                    }
                }
                else if (measuredDice[i].faceValueType != FaceValueType.String)
                {
                    if (!measuredDice[i].disregard && !measuredDice[i].markedToDisregard)
                    {
                        total += measuredDice[i].currentValue;
                        if (numbersToText && !numbersToText_asSum)
                        {
                            numbersToMakeText.Add(measuredDice[i].currentValue);
                        }
                        diceWeRealLol = true;
                    }
                }
                else
                {
                    if (!measuredDice[i].disregard && !measuredDice[i].markedToDisregard)
                    {
                        tempStringValues.Add(measuredDice[i].currentStringValue);
                    }
                }

            }
            // With no numeric contribution, the first single-character operator among the strings
            // is returned, which lets a face such as "×" from an op die act as an operator. Other
            // strings give a space, and a term with no strings at all falls through to return the
            // total of 0.
            if (!diceWeRealLol)
            {
                if (tempStringValues.Count > 0)
                {
                    for (int i = 0; i < tempStringValues.Count; i++)
                    {
                        if (tempStringValues[i].Length == 1)
                        {
                            if (tempStringValues[i] == "*" || tempStringValues[i] == "×" || tempStringValues[i] == "-" || tempStringValues[i] == "+" || tempStringValues[i] == "/" || tempStringValues[i] == "÷" || tempStringValues[i] == "^")
                            {
                                return tempStringValues[i];
                            }
                        }
                    }
                    return " ";
                }
            }
            // Without text output the total is returned as the number; with summed text it is
            // queued and a space is returned.
            if (!numbersToText)
            {
                numbersPresent = true;
                return total.ToString();
            }
            else if(numbersToText_asSum)
            {
                numbersToMakeText.Add(total);
            }
            return " ";
        }
        else if (componentType == DiceExpression.ECT.RESERVED)
        {
            if (isUserExpression)
            {
                // Takes the plain path when there are no conditions, or exactly one condition
                // while the text flags ask for a sum; otherwise it uses the results
                // ResultConditionUpdate computed.
                if (rollConditions == null || rollConditions.Count == 0 || (rollConditions.Count == 1 && numbersToText && numbersToText_asSum))
                {
                    if (!numbersToText)
                    {
                        numbersPresent = true;
                        // Here the expression is evaluated again, independently of the copies
                        // ResultConditionUpdate used.
                        return DiceExpression.GetEvaluatedNumberResult(originalString, isPRNGOnly);
                    }
                    else
                    {
                        numbersToMakeText = new List<double>();
                        numbersToMakeText.Add(DiceExpression.GetEvaluatedNumberResultDouble(originalString, isPRNGOnly));
                        return " ";
                    }
                }
                else
                {
                    if (countPool)
                    {
                        if (numbersToText)
                        {
                            // A count pool again replaces the sum; in text mode the pool count is
                            // queued instead of returned.
                            numbersPresent = false;
                            numbersToMakeText.Add(poolCount);
                            return " ";
                        }
                        numbersPresent = true;
                        return poolCount.ToString();
                    }

                    if (numbersToText)
                    {
                        if (numbersToText_asSum)
                        {
                            // The conditioned sum is used only when number-valued dice took part;
                            // otherwise the expression is evaluated directly as a double.
                            if (resultRollConditionEvaluatedWithNumbers)
                            {
                                numbersToMakeText.Add(resultRollConditionEvaluation);
                            }
                            else
                            {
                                numbersToMakeText.Add(DiceExpression.GetEvaluatedNumberResultDouble(originalString, isPRNGOnly));
                            }
                        }
                        return " ";
                    }
                    else
                    {
                        // A sum built only from string-faced dice is still returned, but
                        // numbersPresent reports false.
                        numbersPresent = resultRollConditionEvaluatedWithNumbers;
                        return resultRollConditionEvaluation.ToString();
                    }
                }
            }
            else if(isStringValue)
            {
                // Strings take part in maths only inside brackets; at top level they become a
                // space.
                if (bracketDepth > 0)
                {
                    return originalString;
                }
                else
                {
                    return " ";
                }
            }
        }

        // Predefined constants
        if (originalString == "Phi")
        {
            // Golden ratio, rounded.
            return "1.61803398875";
        }

        if (originalString == "DegToRad")
        {
            // Degrees-to-radians factor, rounded.
            return "0.0174533";
        }
        if (originalString == "RadToDeg")
        {
            // Radians-to-degrees factor, rounded.
            return "57.2958";
        }

        // These counters query the whole expression passed in, not this component's dice.
        if (originalString == "diceCount")
        {
            return currentExpression.GetDiceCount().ToString();
        }

        if(originalString == "pinCount")
        {
            return currentExpression.GetPinnedDiceCount().ToString();
        }

        if (originalString == "pinSum")
        {
            return currentExpression.GetPinnedDiceSum().ToString();
        }
        
        if (originalString == "disregardCount")
        {
            return currentExpression.GetDisregardDiceCount().ToString();
        }
        // Same value as disregardCount under another name.
        if (originalString == "discardCount")
        {
            return currentExpression.GetDisregardDiceCount().ToString();
        }

        if (originalString == "disregardSum")
        {
            return currentExpression.GetDisregardDiceSum().ToString();
        }
        // Same value as disregardSum under another name.
        if (originalString == "discardSum")
        {
            return currentExpression.GetDisregardDiceSum().ToString();
        }
        
        if (originalString == "rerollCount")
        {
            return currentExpression.GetRerollCount().ToString();
        }
        
        if (originalString == "explosionCount")
        {
            return currentExpression.GetNumberOfExplosions().ToString();
        }
        if (originalString == "explodedCount")
        {
            return currentExpression.GetCountOfDiceSpawnedByExplosion().ToString();
        }

        // Reached for reserved user variables, which skip the RESERVED branches above, and returns
        // the variable's stored value.
        if (isUserVariable)
        {
            return UserVars.GetVar(originalString);
        }
        
        // Numbers, operators and other tokens pass through unchanged.
        return originalString;
    }

    /// <summary>
    /// Backing field for poolDieSO; stays null until the first access.
    /// </summary>
    private Die _dieSO;
    /// <summary>
    /// Resolves the die asset on first access, so diceNameString and rollConditions must already be
    /// set; SpawnDice triggers this.
    /// </summary>
    public Die poolDieSO
    {
        get
        {
            if(_dieSO == null)
            {
                FindOrCreateDieSO();
            }
            
            return _dieSO;
        }
    }

    /// <summary>
    /// Resolves the asset for this term in stages: read any Redefine condition, check the PRNG
    /// cache, search the current bag and then the whole collection for a matching label, otherwise
    /// generate one, fall back to a barrel die, apply the redefinition, clone for Paint or Scale,
    /// and cache PRNG results.
    /// </summary>
    private void FindOrCreateDieSO()
    {
        //Find "redefine" condition and check data
        int redefineDieFaceCount = -1;
        Die redefineDie = null;
        bool redefineRoll = false;
        string redefineDieFaceCountString = "";
        // If several Redefine conditions exist, the last one's settings win.
        for (int i = 0; i < rollConditions.Count; i++)
        {
            if (rollConditions[i].conditionType == RollConditionType.Redefine)
            {
                redefineDieFaceCount = ((RollCondition_Redefine)rollConditions[i]).faceCount;
                redefineDie = ((RollCondition_Redefine)rollConditions[i]).sourceDie;
                if (redefineDie != null)
                {
                    redefineDieFaceCountString = redefineDie.label;
                }
                else
                {
                    redefineDieFaceCountString = redefineDieFaceCount.ToString();
                }
                redefineRoll = true;
            }
        }

        if (isPRNGOnly)
        {
            // PRNG terms reuse a cached asset. The key is the plain name, or for example "d6_8"
            // when d6 is redefined to 8 faces.
            for (int i = 0; i < prngDieSOCache.Count; i++)
            {
                if (!redefineRoll && prngDieSOCache[i].label == diceNameString)
                {
                    _dieSO = prngDieSOCache[i];
                    return;
                }
                if (redefineRoll)
                {
                    if (prngDieSOCache[i].label == diceNameString + "_" + redefineDieFaceCountString)
                    {
                        _dieSO = prngDieSOCache[i];
                        return;
                    }
                }
            }
        }

        // Generic notations such as "d6" or "coin" fall under the unique-pool rule; custom labels
        // do not.
        bool uniquePoolRuleApplies = IsRollable(this.diceNameString, true);

        //Find a dice SO that matches the output if possible
        int existingSOIndex = -1;
        // Dice in the current bag are preferred over the rest of the collection.
        List<int> currentBagSOIndexes = DiceBrowser.GetDiceSOsFromCurrentBag(this.diceNameString);
        for (int i = 0; i < currentBagSOIndexes.Count; i++)
        {
            if (DieCollection.diceSOs[currentBagSOIndexes[i]].label == this.diceNameString && existingSOIndex == -1)
            {
                // An asset is accepted if the rule does not apply, the asset has not been used in
                // this expression yet, or unique pool dice are off. Otherwise later terms with the
                // same generic name fall back to other assets or a generated die.
                if (uniquePoolRuleApplies == false || (DiceExpression.diceSOsUsedInExpression[currentBagSOIndexes[i]] == false || DiceExpression.uniquePoolDice == false))
                {
                    existingSOIndex = currentBagSOIndexes[i];
                }
            }
        }
        // The collection-wide search runs only if the bag gave no match, because existingSOIndex
        // must still be -1.
        for (int i = 0; i < DieCollection.diceSOs.Count; i++)
        {
            if (DieCollection.diceSOs[i].label == this.diceNameString && existingSOIndex == -1)
            {
                if (uniquePoolRuleApplies == false || (DiceExpression.diceSOsUsedInExpression[i] == false || DiceExpression.uniquePoolDice == false))
                {
                    existingSOIndex = i;
                }
            }
        }

        if (existingSOIndex == -1)
        {
            _dieSO = DExpressionComponent.GenerateNewDieSO(this.diceNameString, ref userValueForDieFaceCount);
        }
        else
        {
            // Only unredefined use marks the asset as used, since a redefined roll replaces it
            // with a new asset below.
            if (redefineDieFaceCount == -1)
            {
                DiceExpression.diceSOsUsedInExpression[existingSOIndex] = true;
            }
            _dieSO = DieCollection.diceSOs[existingSOIndex];
        }

        // GenerateNewDieSO returns null for names it cannot parse; a "4-sided Barrel" shaped die
        // showing the name as text is built instead.
        if (_dieSO == null)
        {
            _dieSO = ScriptableObject.CreateInstance<Die>();

            int shapeIndex = -1;
            for (int i = 0; i < ShapeList.shapes.Length; i++)
            {
                if (ShapeList.shapes[i].shape == "4-sided Barrel")
                {
                    shapeIndex = i;
                }
            }

            _dieSO.Init(ShapeList.shapes[shapeIndex].gameObject, ShapeList.shapes[shapeIndex].modelFaceCount, true);
            _dieSO.SetString(diceNameString);
        }

        // The redefined asset replaces the found one and gets a composite label that matches the
        // PRNG cache key.
        if (redefineRoll)
        {
            if (redefineDie != null)
            {
                _dieSO = DExpressionComponent.GenerateRedefinedDieSO(_dieSO, redefineDie);
            }
            else
            {
                _dieSO = DExpressionComponent.GenerateRedefinedDieSO(_dieSO, redefineDieFaceCount);
            }
            _dieSO.label = diceNameString + "_" + redefineDieFaceCountString;
        }

        // Scale and Paint are applied to a fresh copy made with CopyFrom rather than to the
        // resolved asset.
        bool clonedBeforeSet = false;
        if (rollConditions.Count > 0)
        {
            bool paintedSet = false;
            for (int i = 0; i < rollConditions.Count; i++)
            {

                if (clonedBeforeSet == false && rollConditions[i].conditionType == RollConditionType.Paint || rollConditions[i].conditionType == RollConditionType.Scale)
                {
                    Die cln = Die.CreateInstance<Die>();
                    cln.CopyFrom(_dieSO, false);
                    _dieSO = cln;
                    clonedBeforeSet = true;
                }

                if (rollConditions[i].conditionType == RollConditionType.Scale)
                {
                    // Multiple Scale conditions multiply together, so scales of 2 and 1.5 give 3
                    // times the current scale.
                    _dieSO.dieScale *= ((RollCondition_Scale)rollConditions[i]).dieScale;
                }
                
                // Only the first Paint condition is applied.
                if (paintedSet == false && rollConditions[i].conditionType == RollConditionType.Paint)
                {
                    paintedSet = true;
                    _dieSO.cachedMaterial = null;
                    RollCondition_Paint rcp = (RollCondition_Paint)rollConditions[i];
                    // A Paint condition without colours randomises the colour.
                    if(rcp.dieCols == null)
                    {
                        _dieSO.RandomiseColor();
                    }
                    else
                    {
                        // A single colour sets both the primary and the secondary colour.
                        _dieSO.dieColor = rcp.dieCols[0];
                        _dieSO.dieColorB = rcp.dieCols[0];
                        if(rcp.dieCols.Length > 1)
                        {
                            _dieSO.dieColorB = rcp.dieCols[1];
                        }
                        // With fewer than three colours, face text colours are derived by
                        // averaging the two colours in HSV and taking the opposite hue for the
                        // highlight. Hues 0.2 and 0.4 average to 0.3, giving a highlight hue of
                        // 0.8.
                        if(rcp.dieCols.Length < 3)
                        {
                            // Auto generate a complementary colour scheme for this die
                            float h1, s1, v1 = 0;
                            Color.RGBToHSV(_dieSO.dieColor, out h1, out s1, out v1);
                            float h2, s2, v2 = 0;
                            Color.RGBToHSV(_dieSO.dieColorB, out h2, out s2, out v2);
                            h1 = (h1 + h2) * 0.5f;
                            s1 = (s1 + s2) * 0.5f;
                            v1 = (v1 + v2) * 0.5f;
                            while(h1 > 1f)
                            {
                                h1 -= 1f;
                            }
                            // Keeps the highlight hue h1 + 0.5 within range: an average of 0.85
                            // becomes -0.15, so the highlight hue is 0.35.
                            if(h1 + 0.5f > 1f)
                            {
                                h1 -= 1f;
                            }
                            // Near-grey dice get face text that contrasts in brightness, 1 - v.
                            // Mid greys between 0.4 and 0.6 are treated as v = 0 so the text is
                            // white rather than another mid grey.
                            if(s1 < 0.01f)
                            {
                                if(v1 > 0.4f && v1 < 0.6f)
                                {
                                    v1 = 0f;
                                }
                                _dieSO.faceValueColor = Color.HSVToRGB(1f, 0f, 1f - v1);
                                _dieSO.highlightedFaceValueColor = Color.HSVToRGB(h1 + 0.5f, 1f, 1f - (v1 * 0.5f));
                            }
                            else
                            {
                                _dieSO.faceValueColor = Color.HSVToRGB(1f, 0f, 1f);
                                _dieSO.highlightedFaceValueColor = Color.HSVToRGB(h1 + 0.5f, 1f, 1f);
                            }
                        }
                        // A third colour sets both face text colours; a fourth sets the highlight
                        // separately.
                        if (rcp.dieCols.Length == 3)
                        {
                            _dieSO.faceValueColor = rcp.dieCols[2];
                            _dieSO.highlightedFaceValueColor = rcp.dieCols[2];
                        }
                        if (rcp.dieCols.Length == 4)
                        {
                            _dieSO.faceValueColor = rcp.dieCols[2];
                            _dieSO.highlightedFaceValueColor = rcp.dieCols[3];
                        }
                    }
                }
            }
        }

        // A painted or scaled clone is not cached, so it is not reused for the plain die name.
        if (isPRNGOnly && !clonedBeforeSet)
        {
            prngDieSOCache.Add(_dieSO);
        }
    }

    /// <summary>
    /// Replaces measuredDice with count new dice, so a count of 0 leaves it empty. Physical dice
    /// are placed with SpawnArranger, and PRNG dice come from SpawnPRNGDie. Accessing poolDieSO
    /// here builds the asset on the first call.
    /// </summary>
    public void SpawnDice(DieCollection dice, DiceExpression de_instance)
    {
        this.measuredDice = new List<DieResult>();

        if (!isPRNGOnly)
        {

            for (int i = 0; i < this.count; i++)
            {
                // The second argument is true only when this expression is not an instanced
                // sub-expression.
                this.measuredDice.Add(DieSpawner.SpawnDie(poolDieSO, !de_instance.isInstancedSubExpression).result);
                this.measuredDice[i].dieObj.transform.position = SpawnArranger.SpawnPos();
            }
        }
        else
        {
            for (int i = 0; i < this.count; i++)
            {
                this.measuredDice.Add(DieSpawner.SpawnPRNGDie(poolDieSO));
            }
        }

        for (int i = 0; i < this.measuredDice.Count; i++)
        {
            // Dice inherit the sub-expression flag, except in a main instance or follow-up, where
            // they are never marked as children.
            this.measuredDice[i].isSubExpressionChild = de_instance.isInstancedSubExpression;
            if (de_instance.isMainInstanceOrFollowup)
            {
                this.measuredDice[i].isSubExpressionChild = false;
            }
        }
    }

    /// <summary>
    /// Builds a die with faceCount faces that keeps the source's look. It prefers a shape with a
    /// secondary mesh when the source has one, then any shape with that model face count, and
    /// otherwise keeps the source prefab with a random range of 1 to faceCount. For example,
    /// redefining a d6 to 37 with no 37-face shape gives a six-face model that rolls from 1 to 37.
    /// </summary>
    public static Die GenerateRedefinedDieSO(Die source, int faceCount)
    {
        Die tempSO = ScriptableObject.CreateInstance<Die>();

        int shapeToUse = -1;
        bool otherShapeInited = false;

        bool secondaryMeshRequired = false;
        if (source.diePrefab.GetComponent<DieShape>().secondaryDieMeshFilter != null)
        {
            secondaryMeshRequired = true;
        }

        if (secondaryMeshRequired)
        {
            for (int i = 0; i < ShapeList.shapes.Length; i++)
            {
                if (shapeToUse == -1 && ShapeList.shapes[i].secondaryDieMeshFilter != null && ShapeList.shapes[i].modelFaceCount == faceCount)
                {
                    otherShapeInited = true;
                    shapeToUse = i;
                }
            }
        }

        if (!otherShapeInited)
        {
            for (int i = 0; i < ShapeList.shapes.Length; i++)
            {
                if (shapeToUse == -1 && ShapeList.shapes[i].modelFaceCount == faceCount)
                {
                    otherShapeInited = true;
                    shapeToUse = i;
                }
            }
        }

        if (otherShapeInited)
        {
            tempSO.Init(ShapeList.shapes[shapeToUse].gameObject, faceCount, true);
        }
        else
        {
            tempSO.Init(source.diePrefab, source.faceCount, true);
            tempSO.SetRandomRange(1, faceCount);
        }


        tempSO.CopyStyleFrom(source);

        // Cleared after copying the style, as FindOrCreateDieSO also does before painting.
        tempSO.cachedMaterial = null;

        return tempSO;
    }

    /// <summary>
    /// Takes the faces and values from redefineDie, then overlays the source die's style.
    /// </summary>
    public static Die GenerateRedefinedDieSO(Die source, Die redefineDie)
    {
        Die tempSO = ScriptableObject.CreateInstance<Die>();

        tempSO.CopyFrom(redefineDie, false);

        tempSO.CopyStyleFrom(source);

        tempSO.cachedMaterial = null;

        return tempSO;

    }

    /// <summary>
    /// Set from a Text condition; numeric results are then queued in numbersToMakeText and a space
    /// is returned instead.
    /// </summary>
    public bool numbersToText = false;
    public List<double> numbersToMakeText = new List<double>();
    public bool numbersToText_asWords = false;
    /// <summary>
    /// Defaults to summing; a Text condition can switch to listing each die's value.
    /// </summary>
    public bool numbersToText_asSum = true;

    /// <summary>
    /// Parses a generic die name into an asset, or returns null when the name is not recognised.
    /// "d%" means 100 faces, "dF" and "d?" use the "d6_rounded" shape, "op" uses "d5b" and "coin"
    /// uses "d2c". Numeric counts use the first shape with that model face count, or else a shape
    /// set chosen by range. For "d37" with no matching shape, a random prefab from the covering set
    /// rolls from 1 to 37.
    /// </summary>
    public static Die GenerateNewDieSO(string dName, ref string userValueForDieFaceCount)
    {
        int dieFaceCount = 2;

        string lcDName = dName.ToLower();
        // Only d-prefixed names, coin and op can be generated.
        if (Char.ToLower(dName[0]) != 'd' && lcDName != "coin" && lcDName != "op")
        {
            return null;
        }

        if (dName.Length <= 1)
        {
            return null;
        }

        if (lcDName == "d%")
        {
            dieFaceCount = 100;
        }
        else if (!Int32.TryParse(dName.Substring(1), out dieFaceCount))
        {
            // F matches in either case, while ? must be exact; both are flagged as special with
            // -1.
            if(dName.Substring(1).ToUpper() == "F" || dName.Substring(1) == "?")
            {
                //Preserved, these are used. Result is managed later.
                dieFaceCount = -1;
            }
            else if (!Int32.TryParse(UserVars.GetVar(dName.Substring(1)), out dieFaceCount))
            {
                if (lcDName != "coin" && lcDName != "op")
                {
                    return null;
                }
            }
            else
            {
                if (dieFaceCount < 0)
                {
                    if (lcDName != "coin" && lcDName != "op")
                    {
                        return null;
                    }
                }
                else
                {
                    // Records the variable name so the display shows the variable instead of the
                    // number.
                    userValueForDieFaceCount = dName.Substring(1);
                }
            }
        }

        // Coin and op are forced onto the special-shape path whatever the parsing produced.
        if (lcDName == "coin")
        {
            dieFaceCount = -1;
        }
        if (lcDName == "op")
        {
            dieFaceCount = -1;
        }

        bool otherShapeInited = false;
        int shapeToUse = -1;
        // The first matching shape wins, because shapeToUse is only set while it is still -1.
        for (int i = 0; i < ShapeList.shapes.Length; i++)
        {
            if (dieFaceCount != -1) //normal dice with counts
            {
                if (shapeToUse == -1 && ShapeList.shapes[i].modelFaceCount == dieFaceCount)
                {
                    otherShapeInited = true;
                    shapeToUse = i;
                }
            }
            else //special cases
            {
                if (lcDName != "coin" && lcDName != "op")
                {
                    if (shapeToUse == -1 && ShapeList.shapes[i].name == "d6_rounded")
                    {
                        otherShapeInited = true;
                        shapeToUse = i;
                    }
                }
                else if(lcDName == "op")
                {
                    if (shapeToUse == -1 && ShapeList.shapes[i].name == "d5b")
                    {
                        otherShapeInited = true;
                        shapeToUse = i;
                    }
                }
                else
                {
                    if (shapeToUse == -1 && ShapeList.shapes[i].name == "d2c")
                    {
                        otherShapeInited = true;
                        shapeToUse = i;
                    }
                }
            }
        }

        Die tempSO = null;
        if (otherShapeInited)
        {
            tempSO = ScriptableObject.CreateInstance<Die>();
            if (dieFaceCount != -1)
            {
                tempSO.Init(ShapeList.shapes[shapeToUse].gameObject, dieFaceCount, true);
            }
            else if (lcDName != "coin" && lcDName != "d?" && lcDName != "op")
            {
                tempSO.Init(ShapeList.shapes[shapeToUse].gameObject, 6, true);
                tempSO.faces[0].faceValue = 1;
                tempSO.faces[1].faceValue = 0;
                tempSO.faces[2].faceValue = 1;
                tempSO.faces[3].faceValue = -1;
                tempSO.faces[4].faceValue = 0;
                tempSO.faces[5].faceValue = -1;

                tempSO.faces[0].displayType = FaceDisplayType.Image;
                tempSO.faces[2].displayType = FaceDisplayType.Image;
                tempSO.faces[0].textureName = "F_plus";
                tempSO.faces[2].textureName = "F_plus";

                tempSO.faces[1].displayType = FaceDisplayType.String;
                tempSO.faces[4].displayType = FaceDisplayType.String;
                tempSO.faces[1].stringDisplay = "";
                tempSO.faces[4].stringDisplay = "";

                tempSO.faces[3].displayType = FaceDisplayType.Image;
                tempSO.faces[5].displayType = FaceDisplayType.Image;
                tempSO.faces[3].textureName = "F_minus";
                tempSO.faces[5].textureName = "F_minus";
            }
            else if (lcDName == "d?")
            {
                // Each face of a "d?" die is randomised independently: about 35% symbol images,
                // 30% numbers shown as values, 20% pip numbers and 15% text words.
                tempSO.Init(ShapeList.shapes[shapeToUse].gameObject, 6, true);
                for (int i = 0; i < tempSO.faces.Length; i++)
                {
                    float roll = UnityEngine.Random.value;
                    if (roll <= 0.35f)
                    {
                        // Symbol type face
                        tempSO.faces[i].valueType = FaceValueType.String;
                        tempSO.faces[i].displayType = FaceDisplayType.Image;

                        int r = UnityEngine.Random.Range(0, DieImages.instance.presetTextures.Length);
                        tempSO.faces[i].stringValue = DieImages.instance.presetTextures[r].name;
                        tempSO.faces[i].textureName = DieImages.instance.presetTextures[r].name;
                    }
                    else if (roll < 0.65f)
                    {
                        // Number copy type face

                        tempSO.faces[i].valueType = FaceValueType.Number;
                        tempSO.faces[i].displayType = FaceDisplayType.CopyValue;

                        // The integer Random.Range excludes its maximum, so values run from 1 to
                        // 99.
                        tempSO.faces[i].faceValue = UnityEngine.Random.Range(1, 100);
                    }
                    else if (roll < 0.85f)
                    {
                        // Number pip type face

                        tempSO.faces[i].valueType = FaceValueType.Number;
                        tempSO.faces[i].displayType = FaceDisplayType.Image;

                        // Pip values run from 1 to 19, and those below 10 are drawn at 0.8 scale.
                        tempSO.faces[i].faceValue = UnityEngine.Random.Range(1, 20);
                        if (tempSO.faces[i].faceValue < 10)
                        {
                            tempSO.faces[i].faceScale = 0.8f;
                        }
                        tempSO.faces[i].pipTexture = true;
                        tempSO.faces[i].textureName = "Circle";
                    }
                    else
                    {
                        // Text copy type face
                        tempSO.faces[i].valueType = FaceValueType.String;
                        tempSO.faces[i].displayType = FaceDisplayType.CopyValue;
                        tempSO.faces[i].faceScale = 0.7f;
                        // The range 0 to 6 covers all seven cases.
                        switch (UnityEngine.Random.Range(0, 7))
                        {
                            case 0:
                                tempSO.faces[i].stringValue = "Hit!";
                                break;
                            case 1:
                                tempSO.faces[i].stringValue = "Miss!";
                                break;
                            case 2:
                                tempSO.faces[i].stringValue = "Win";
                                break;
                            case 3:
                                tempSO.faces[i].stringValue = "Lose";
                                break;
                            case 4:
                                tempSO.faces[i].stringValue = "Crit";
                                break;
                            case 5:
                                tempSO.faces[i].stringValue = "High";
                                break;
                            case 6:
                                tempSO.faces[i].stringValue = "Low";
                                break;
                        }
                    }
                }
            }
            else if(lcDName == "op")
            {
                // These single-character operator faces match the operator list in
                // GetComponentStringForMathExpression, so a rolled face becomes an operator in the
                // maths.
                tempSO.Init(ShapeList.shapes[shapeToUse].gameObject, 5, true);
                tempSO.faces[0].valueType = FaceValueType.String;
                tempSO.faces[1].valueType = FaceValueType.String;
                tempSO.faces[2].valueType = FaceValueType.String;
                tempSO.faces[3].valueType = FaceValueType.String;
                tempSO.faces[4].valueType = FaceValueType.String;
                tempSO.faces[0].stringValue = "+";
                tempSO.faces[1].stringValue = "-";
                tempSO.faces[2].stringValue = "×";
                tempSO.faces[3].stringValue = "÷";
                tempSO.faces[4].stringValue = "^";
            }
            else
            {
                // Coin faces are strings, so a coin term gives no number to the math string.
                tempSO.Init(ShapeList.shapes[shapeToUse].gameObject, 2, true);
                tempSO.faces[0].valueType = FaceValueType.String;
                tempSO.faces[1].valueType = FaceValueType.String;
                tempSO.faces[0].stringValue = "Heads";
                tempSO.faces[1].stringValue = "Tails";

                tempSO.faces[0].displayType = FaceDisplayType.Image;
                tempSO.faces[1].displayType = FaceDisplayType.Image;
                tempSO.faces[0].textureName = "coin_heads";
                tempSO.faces[1].textureName = "coin_tails";
            }
        }
        else
        {
            tempSO = ScriptableObject.CreateInstance<Die>();

            // Set 0 is the default; a later set whose range covers the count overrides an earlier
            // one. For example, if set 1 covers 7 to 12 and set 2 covers 10 to 30, then d11 uses
            // set 2.
            int shapeSet = 0;
            for(int i = 1; i < DieEdit.instance.dieShapeSets.Length; i++)
            {
                if(dieFaceCount >= DieEdit.instance.dieShapeSets[i].minFaceCount && dieFaceCount <= DieEdit.instance.dieShapeSets[i].maxFaceCount)
                {
                    shapeSet = i;
                }
            }
            shapeToUse = UnityEngine.Random.Range(0, DieEdit.instance.dieShapeSets[shapeSet].diePrefabs.Length);
            tempSO.Init(DieEdit.instance.dieShapeSets[shapeSet].diePrefabs[shapeToUse].gameObject, DieEdit.instance.dieShapeSets[shapeSet].diePrefabs[shapeToUse].modelFaceCount, true);

            tempSO.SetRandomRange(1, dieFaceCount);

            // Large counts stretch the face text to the digit count, so d1000 fits 4 characters.
            if (dieFaceCount >= 1000)
            {
                tempSO.SetStretchToFitCharacterCount(dieFaceCount.ToString().Length);
            }
            // A d0 only ever rolls 0.
            if (dieFaceCount == 0)
            {
                tempSO.SetRandomRange(0, 0);
            }
        }

        return tempSO;
    }

    /// <summary>
    /// Name of the user variable that supplied the face count; set by GenerateNewDieSO and the
    /// Explosion condition and read by the display.
    /// </summary>
    public string userValueForDieFaceCount = "";

    /// <summary>
    /// Seed handed to ValueReplace during ResultConditionUpdate.
    /// </summary>
    public int componentSeed = 1234;
    /// <summary>
    /// Written by ResultConditionUpdate and read by the user-expression branch of
    /// GetComponentStringForMathExpression.
    /// </summary>
    double resultRollConditionEvaluation = 0;
    bool resultRollConditionEvaluatedWithNumbers = false;
}
