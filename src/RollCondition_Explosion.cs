/*
 * Decides which rolled results spawn extra dice, and renders the rule as notation. ConditionUpdate
 * runs in one of two modes. Standard explosions test each eligible final result against the
 * pairings in explodingValues, then look for pattern matches across several dice, and either add
 * children through ExplodeNewChild or give a die a subexpression to evaluate. Reductive explosions
 * add, for each result above 1, new dice whose face count is that result. With prngExplosion set,
 * new dice are rolled at once and a budget reset to 500 per call can end the pass early; otherwise
 * physical dice are spawned and placed in the scene. The DieResult flags hasExploded,
 * hasPatternExploded and isExplodedChild keep a die from exploding twice and enforce
 * explodeOnlyOnce.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RollCondition_Explosion : RollCondition
{
    public int newDicePerExplosion = 1;//this is how many new dice per each exploded die should be made.
    /// <summary>
    /// When set, results flagged isExplodedChild never explode again, so each original die explodes
    /// at most one generation deep. It also adds a second "!" to the notation.
    /// </summary>
    public bool explodeOnlyOnce = false;
    /// <summary>
    /// Selects the reductive branch of ConditionUpdate, where the explodingValues pairings and
    /// patterns are not consulted.
    /// </summary>
    public bool reductiveExplosion = false;
    public bool explodingValuesSet = false;//just so you don't tag the max value if someone put in a weird value for explodes on.
    public bool explodingMaxValue = false;//if not set, the default is the max value
    /// <summary>
    /// Triggers tested in order by ConditionUpdate. If explodingValuesSet and explodingMaxValue are
    /// both false, the first standard update appends a pairing for the die maximum.
    /// </summary>
    public List<ExplosionValuePairing> explodingValues = new List<ExplosionValuePairing>();
    /// <summary>
    /// Passed inverted as the second argument of ExplodeNewChild, and shown as "." in the notation.
    /// </summary>
    public bool keepExplodedDice = false;

    /// <summary>
    /// Budget for PRNG explosions. It is reset to 500 at the start of each PRNG update and
    /// decremented once per exploding die or completed pattern, not once per child. When it reaches
    /// 0, the pass stops and the last result is flagged with SetExcess. Physical rolls neither
    /// reset nor spend it.
    /// </summary>
    private int allowedExplosions = 500;

    public RollConditionType conditionType = RollConditionType.Explosion;

    /// <summary>
    /// One trigger. It holds a number, optionally read as less-than or greater-than, or a string
    /// symbol when explodingValueIsNumber is false. It may also hold a subexpression to prepare in
    /// place of spawning dice, and a pattern of further pairings that must all be found on distinct
    /// dice at the same time.
    /// </summary>
    public class ExplosionValuePairing
    {
        public bool explodingValueIsNumber = true;
        public string explodingStringValue = "";
        public bool explodeOnLessThan = false;
        public bool explodeOnGreaterThan = false;
        public int explodingValue = 0;
        public bool subExpressionSet = false;
        public string explodingSubExpression = "";
        public List<ExplosionValuePairing> explodingPattern = new List<ExplosionValuePairing>();
    }

    public string GetDisplayString()
    {
        // With explodeOnlyOnce set and newDicePerExplosion at 2, the prefix is "!!2".
        string outputString = "!";
        // The flags stack, so a reductive rule that keeps the exploded dice shows as "!!!." in the notation.
        if (explodeOnlyOnce)
        {
            outputString += "!";
        }
        if (reductiveExplosion)
        {
            outputString += "!!";
        }
        if (keepExplodedDice)
        {
            outputString += ".";
        }
        if(newDicePerExplosion != 1)
        {
            outputString += newDicePerExplosion.ToString();
        }
        // Reductive rules show no trigger list. Otherwise, the list is hidden only when its
        // pairing came from the maximum-value default, because that default sets explodingMaxValue
        // without explodingValuesSet. For example, pairings >8 and 1 render as !{>8,1}.
        if (reductiveExplosion == false)
        {
            if (explodingValuesSet || (explodingMaxValue == false))
            {
                if (explodingValues.Count > 0)
                {
                    outputString += "{";
                    for (int ev = 0; ev < explodingValues.Count; ev++)
                    {
                        // The less-than and greater-than signs are written independently, so a
                        // pairing with both flags set shows both signs.
                        if (explodingValues[ev].explodingValueIsNumber)
                        {
                            if (explodingValues[ev].explodeOnLessThan)
                            {
                                outputString += "<noparse><</noparse>";
                            }
                            if (explodingValues[ev].explodeOnGreaterThan)
                            {
                                outputString += "<noparse>></noparse>";
                            }
                            outputString += explodingValues[ev].explodingValue.ToString();

                        }
                        // A string pairing with text shows that text. Otherwise, including for
                        // number pairings, a non-empty pattern is appended in parentheses, so a
                        // pairing on 10 with pattern 1,2 renders as 10(1,2).
                        if (explodingValues[ev].explodingValueIsNumber == false && explodingValues[ev].explodingStringValue != "")
                        {
                            outputString += explodingValues[ev].explodingStringValue;
                        }
                        else
                        {
                            if (explodingValues[ev].explodingPattern.Count > 0)
                            {
                                outputString += "(";
                                for (int p = 0; p < explodingValues[ev].explodingPattern.Count; p++)
                                {
                                    if (explodingValues[ev].explodingPattern[p].explodingValueIsNumber)
                                    {
                                        if (explodingValues[ev].explodingPattern[p].explodeOnLessThan)
                                        {
                                            outputString += "<noparse><</noparse>";
                                        }
                                        if (explodingValues[ev].explodingPattern[p].explodeOnGreaterThan)
                                        {
                                            outputString += "<noparse>></noparse>";
                                        }
                                        outputString += explodingValues[ev].explodingPattern[p].explodingValue.ToString();
                                    }
                                    if (explodingValues[ev].explodingValueIsNumber == false)
                                    {
                                        outputString += explodingValues[ev].explodingPattern[p].explodingStringValue;
                                    }
                                    if (p < explodingValues[ev].explodingPattern.Count - 1)
                                    {
                                        outputString += ",";
                                    }
                                }
                                outputString += ")";
                            }
                        }
                        // A pairing with a subexpression appends it as =[text] after its value or
                        // pattern.
                        if (explodingValues[ev].subExpressionSet)
                        {
                            outputString += "=[" + explodingValues[ev].explodingSubExpression + "]";
                        }

                        if (ev < explodingValues.Count - 1)
                        {
                            outputString += ",";
                        }
                    }
                    outputString += "}";
                }
            }
        }
        return outputString;
    }

    public void ConditionUpdate(List<DieResult> dieResults, bool prngExplosion, ref string userValueForDieFaceCount)
    {
        // Only PRNG updates refill the budget, so each such call can perform up to 500 explosions
        // before stopping.
        if (prngExplosion)
        {
            allowedExplosions = 500;
        }
        if (reductiveExplosion == false)
        {
            if (explodingValuesSet == false && explodingMaxValue == false)//then that means there are no explode on values set, since explodingMaxValue would have been set off of the detection of the condition, and it's no longer detected (it's probably a second pass)
            {
                // The default pairing takes the maximum of the first result's die, for example 6
                // when dieResults[0] comes from a d6, so at least one result must be present.
                // Setting explodingMaxValue then keeps this block from running again.
                RollCondition_Explosion.ExplosionValuePairing newEV = new RollCondition_Explosion.ExplosionValuePairing();
                newEV.explodingValueIsNumber = true;
                newEV.explodingValue = dieResults[0].dieSO.maxValue;
                explodingValues.Add(newEV);
                explodingMaxValue = true;
            }
            // Count is read on every iteration, so children appended during this loop are reached
            // later in the same pass and can explode in turn when they pass the checks below.
            for (int u = 0; u < dieResults.Count; u++)
            {
                // Only final results that have not exploded, singly or in a pattern, and are not
                // dropped can explode.
                if (dieResults[u].finalValue && !dieResults[u].hasExploded && !dieResults[u].hasPatternExploded && !dieResults[u].disregard && !dieResults[u].markedToDisregard)
                {
                    // Children pass this check only when explodeOnlyOnce is false.
                    if (dieResults[u].isExplodedChild == false || (explodeOnlyOnce == false))
                    {
                        // Every pairing is tested against the die. Any match makes the die ready,
                        // and the subexpression of the last matching pairing that has one is the
                        // one used.
                        bool isReadyToExplode = false;
                        string subExpressionText = "";
                        // The face is split on commas up front so string pairings can match any
                        // single symbol on a string face.
                        string[] dieBreakdown = RollCondition.BlockAwareStringSplit(dieResults[u].currentStringValue, ',');
                        for (int ev = 0; ev < explodingValues.Count; ev++)
                        {
                            if (explodingValues[ev].explodingValueIsNumber)//string explosions must be handled in a differnet way, basically, in conjunction with patterns for the global global 7th sea explosion patterns. But NOT for something like a Classic World of Darkness Wolfmaster explosion of 1,7,8.
                            {
                                // Number pairings apply only to non-string faces.
                                if (dieResults[u].faceValueType != FaceValueType.String)
                                {
                                    // With neither flag set, a number pairing is an exact match,
                                    // so a pairing of 10 fires only on a 10.
                                    if (explodingValues[ev].explodeOnLessThan == false && explodingValues[ev].explodeOnGreaterThan == false)
                                    {
                                        if (explodingValues[ev].explodingValue == dieResults[u].currentValue)
                                        {
                                            isReadyToExplode = true;
                                            if (explodingValues[ev].subExpressionSet)
                                            {
                                                subExpressionText = explodingValues[ev].explodingSubExpression;
                                            }
                                        }
                                    }
                                    else// it's one of the two -, ugh, one of the three if-else structures into this if...can't be helped through this method.
                                    {
                                        // If both flags are set, less-than wins through the
                                        // else-if. With <2, only a 1 fires.
                                        if (explodingValues[ev].explodeOnLessThan)
                                        {
                                            if (dieResults[u].currentValue < explodingValues[ev].explodingValue)
                                            {
                                                isReadyToExplode = true;
                                                if (explodingValues[ev].subExpressionSet)
                                                {
                                                    subExpressionText = explodingValues[ev].explodingSubExpression;
                                                }
                                            }
                                        }
                                        else if (explodingValues[ev].explodeOnGreaterThan)
                                        {
                                            if (dieResults[u].currentValue > explodingValues[ev].explodingValue)
                                            {
                                                isReadyToExplode = true;
                                                if (explodingValues[ev].subExpressionSet)
                                                {
                                                    subExpressionText = explodingValues[ev].explodingSubExpression;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A string pairing fires when any symbol of a string face equals
                                // its text, so a face "A,B" fires for a pairing on "B".
                                if (explodingValues[ev].explodingStringValue != "" && dieResults[u].faceValueType == FaceValueType.String)
                                {
                                    for (int dbd = 0; dbd < dieBreakdown.Length; dbd++)
                                    {
                                        if (dieBreakdown[dbd] == explodingValues[ev].explodingStringValue)
                                        {
                                            isReadyToExplode = true;
                                            if (explodingValues[ev].subExpressionSet)
                                            {
                                                subExpressionText = explodingValues[ev].explodingSubExpression;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // When a matching pairing carries a subexpression, the else branch is
                        // taken instead, so in this loop a die either spawns children or prepares
                        // a subexpression, never both.
                        if (isReadyToExplode && subExpressionText == "")
                        {
                            // newDicePerExplosion children are appended and numbered from 1. With
                            // a value of 2, a die showing 10 adds two children.
                            for (int e = 0; e < newDicePerExplosion; e++)
                            {
                                dieResults.Add(dieResults[u].ExplodeNewChild(e + 1f, !keepExplodedDice));
                                if (prngExplosion)
                                {
                                    // PRNG children are rolled at once here; physical children are
                                    // not rolled in this method.
                                    dieResults[dieResults.Count - 1].PRNGRoll(true);
                                }
                            }
                            // hasExploded stops this die from matching again in later passes, and
                            // explodedCount records how many times it exploded.
                            dieResults[u].hasExploded = true;
                            dieResults[u].explodedCount++;
                            if (prngExplosion)
                            {
                                // One unit of budget is spent per exploding die, however many
                                // children it added.
                                allowedExplosions--;
                                if (allowedExplosions <= 0)
                                {
                                    // SetExcess goes on the last appended result, which is not
                                    // necessarily the die that triggered. The method then returns
                                    // without processing the remaining dice or any patterns.
                                    dieResults[dieResults.Count - 1].SetExcess("EXPLOSIONS");
                                    return;
                                }
                            }
                        }
                        else if (subExpressionText != "")
                        {
                            // The die gets its own DiceExpression built from the pairing's text,
                            // and no children are appended in this branch.
                            dieResults[u].evaluatingSubExpression = true;
                            dieResults[u].diceExpression = new DiceExpression();
                            dieResults[u].diceExpression.Prepare_Instanced(subExpressionText, true, true, dieResults[u], false, !dieResults[u].madeWithDieObject);
                            dieResults[u].subExpressionIsExplosion = true;
                            dieResults[u].hasExploded = true;//set BOTH flags, important for PRNG explosions(otherwise they won't be called when it's time to evaluate the exploded result, and it'll be 0. Breaks the formula!
                            //So just set them both. No clean way around it, no reason you would not want to set both.
                            dieResults[u].explodedCount++;

                            if (prngExplosion)
                            {
                                // Under PRNG the prepared subexpression is evaluated at once;
                                // otherwise this method only prepares it.
                                dieResults[u].EvaluateSubExpression();


                                allowedExplosions--;
                                if (allowedExplosions <= 0)
                                {
                                    dieResults[dieResults.Count - 1].SetExcess("EXPLOSIONS");
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Pattern matching for each pairing that has a pattern. Each piece is assigned a
            // distinct eligible die in four passes: string pieces first, then exact numbers, then
            // greater-than pieces, then less-than pieces. Only one instance of each pattern is
            // looked for per call.
            for (int evp = 0; evp < explodingValues.Count; evp++)
            {
                if (explodingValues[evp].explodingPattern.Count > 0)
                {
                    RollCondition_Explosion.ExplosionValuePairing evH = explodingValues[evp];
                    // patternPieces[i] holds the index into dieResults of the die assigned to
                    // pattern piece i, or -1 while the piece is unassigned.
                    int[] patternPieces = new int[evH.explodingPattern.Count];
                    for (int pA = 0; pA < patternPieces.Length; pA++)
                    {
                        patternPieces[pA] = -1;
                    }

                    for (int padi = 0; padi < patternPieces.Length; padi++)
                    {
                        if (evH.explodingPattern[padi].explodingValueIsNumber == false)
                        {
                            for (int b = 0; b < dieResults.Count; b++)
                            {
                                if (dieResults[b].finalValue && dieResults[b].faceValueType == FaceValueType.String && !dieResults[b].hasExploded && !dieResults[b].hasPatternExploded && !dieResults[b].disregard && !dieResults[b].markedToDisregard)
                                {
                                    if (dieResults[b].isExplodedChild == false || (explodeOnlyOnce == false))
                                    {
                                        // String pieces compare the whole currentStringValue, not
                                        // its comma-separated parts. Every unused match overwrites
                                        // the previous choice, so the last matching die in the
                                        // list is the one kept.
                                        if (dieResults[b].currentStringValue == evH.explodingPattern[padi].explodingStringValue)
                                        {
                                            bool alreadyUsed = false;
                                            for (int u = 0; u < padi; u++)//only for those already allocated, before it gets allocated
                                            {
                                                if (patternPieces[u] == b)
                                                {
                                                    alreadyUsed = true;
                                                }
                                            }
                                            if (alreadyUsed == false)
                                            {
                                                patternPieces[padi] = b;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    for (int padi = 0; padi < patternPieces.Length; padi++)
                    {
                        // Exact numeric pieces are filled the same way, with the last unused match
                        // kept. Pieces with a less-than or greater-than flag are left for the
                        // later passes.
                        if (patternPieces[padi] == -1 && evH.explodingPattern[padi].explodingValueIsNumber && evH.explodingPattern[padi].explodeOnLessThan == false && evH.explodingPattern[padi].explodeOnGreaterThan == false)
                        {
                            for (int b = 0; b < dieResults.Count; b++)
                            {
                                if (dieResults[b].finalValue && dieResults[b].faceValueType != FaceValueType.String && !dieResults[b].hasExploded && !dieResults[b].hasPatternExploded && !dieResults[b].disregard && !dieResults[b].markedToDisregard)
                                {
                                    if (dieResults[b].isExplodedChild == false || (explodeOnlyOnce == false))
                                    {
                                        if (dieResults[b].currentValue == evH.explodingPattern[padi].explodingValue)
                                        {
                                            bool alreadyUsed = false;
                                            for (int u = 0; u < padi; u++)//only for those already allocated, before it gets allocated
                                            {
                                                if (patternPieces[u] == b)
                                                {
                                                    alreadyUsed = true;
                                                }
                                            }
                                            if (alreadyUsed == false)
                                            {
                                                patternPieces[padi] = b;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    for (int padi = 0; padi < patternPieces.Length; padi++)
                    {
                        // A greater-than piece takes the closest fit: the smallest value above the
                        // threshold, with the first such die winning ties. With >5 over dice 9, 6
                        // and 7, the 6 is taken and the larger dice stay free.
                        if (patternPieces[padi] == -1 && evH.explodingPattern[padi].explodingValueIsNumber && evH.explodingPattern[padi].explodeOnLessThan == false && evH.explodingPattern[padi].explodeOnGreaterThan == true)
                        {
                            int bestGreaterThanMatch = -1;
                            int bestGreaterThanMatchValue = Int32.MaxValue;
                            for (int b = 0; b < dieResults.Count; b++)
                            {
                                if (dieResults[b].finalValue && dieResults[b].faceValueType != FaceValueType.String && !dieResults[b].hasExploded && !dieResults[b].hasPatternExploded && !dieResults[b].disregard && !dieResults[b].markedToDisregard)
                                {
                                    if (dieResults[b].isExplodedChild == false || (explodeOnlyOnce == false))
                                    {
                                        if (dieResults[b].currentValue > evH.explodingPattern[padi].explodingValue && dieResults[b].currentValue < bestGreaterThanMatchValue)
                                        {
                                            bool alreadyUsed = false;
                                            for (int u = 0; u < padi; u++)//only for those already allocated, before it gets allocated
                                            {
                                                if (patternPieces[u] == b)
                                                {
                                                    alreadyUsed = true;
                                                }
                                            }
                                            if (alreadyUsed == false)
                                            {
                                                bestGreaterThanMatch = b;
                                                bestGreaterThanMatchValue = dieResults[b].currentValue;
                                            }
                                        }
                                    }
                                }
                            }
                            if (bestGreaterThanMatch != -1)
                            {
                                patternPieces[padi] = bestGreaterThanMatch;
                            }
                        }
                    }

                    for (int padi = 0; padi < patternPieces.Length; padi++)
                    {
                        // A less-than piece takes the largest value below the threshold, with the
                        // first such die winning ties. With <4 over dice 1, 3 and 2, the 3 is
                        // taken.
                        if (patternPieces[padi] == -1 && evH.explodingPattern[padi].explodingValueIsNumber && evH.explodingPattern[padi].explodeOnLessThan == true && evH.explodingPattern[padi].explodeOnGreaterThan == false)
                        {
                            int bestLessThanMatch = -1;
                            int bestLessThanMatchValue = Int32.MinValue;
                            for (int b = 0; b < dieResults.Count; b++)
                            {
                                if (dieResults[b].finalValue && dieResults[b].faceValueType != FaceValueType.String && !dieResults[b].hasExploded && !dieResults[b].hasPatternExploded && !dieResults[b].disregard && !dieResults[b].markedToDisregard)
                                {
                                    if (dieResults[b].isExplodedChild == false || (explodeOnlyOnce == false))
                                    {
                                        if (dieResults[b].currentValue < evH.explodingPattern[padi].explodingValue && dieResults[b].currentValue > bestLessThanMatchValue)
                                        {
                                            bool alreadyUsed = false;
                                            for (int u = 0; u < padi; u++)//only for those already allocated, before it gets allocated
                                            {
                                                if (patternPieces[u] == b)
                                                {
                                                    alreadyUsed = true;
                                                }
                                            }
                                            if (alreadyUsed == false)
                                            {
                                                bestLessThanMatch = b;
                                                bestLessThanMatchValue = dieResults[b].currentValue;
                                            }
                                        }
                                    }
                                }
                            }
                            if (bestLessThanMatch != -1)
                            {
                                patternPieces[padi] = bestLessThanMatch;
                            }
                        }
                    }

                    // The pattern explodes only if every piece found a die; a partial match
                    // changes nothing.
                    bool patternCompleted = true;
                    for (int padi = 0; padi < patternPieces.Length; padi++)
                    {
                        if (patternPieces[padi] == -1)
                        {
                            patternCompleted = false;
                        }
                    }

                    if (patternCompleted)
                    {
                        if (evH.subExpressionSet == false)
                        {
                            // Children are cycled over the matched pieces starting at piece 1,
                            // because pieceIndex is advanced before use. With 3 pieces and 4 new
                            // dice the parents are pieces 1, 2, 0 and 1; with one piece, every
                            // child comes from piece 0. A newDicePerExplosion of 0 or less adds no
                            // children.
                            int i = 0;
                            int pieceIndex = 0;
                            while (i < newDicePerExplosion && newDicePerExplosion > 0)
                            {
                                pieceIndex++;
                                if (pieceIndex >= patternPieces.Length)
                                {
                                    pieceIndex = 0;
                                }
                                dieResults.Add(dieResults[patternPieces[pieceIndex]].ExplodeNewChild(i + 1, !keepExplodedDice));
                                if (prngExplosion)
                                {
                                    dieResults[dieResults.Count - 1].PRNGRoll(true);
                                }
                                i++;
                            }
                            if (prngExplosion)
                            {
                                // One unit of budget is spent per completed pattern, however many
                                // children it added.
                                allowedExplosions--;
                                if (allowedExplosions <= 0)
                                {
                                    dieResults[dieResults.Count - 1].SetExcess("EXPLOSIONS");
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // With a subexpression, only the first piece's die hosts it; the other
                            // matched dice are only flagged below.
                            dieResults[patternPieces[0]].evaluatingSubExpression = true;
                            dieResults[patternPieces[0]].diceExpression = new DiceExpression();
                            dieResults[patternPieces[0]].diceExpression.Prepare_Instanced(evH.explodingSubExpression, true, true, dieResults[patternPieces[0]], false, !dieResults[patternPieces[0]].madeWithDieObject);
                            dieResults[patternPieces[0]].subExpressionIsExplosion = true;
                            if (prngExplosion)
                            {
                                dieResults[patternPieces[0]].EvaluateSubExpression();
                                allowedExplosions--;
                                if (allowedExplosions <= 0)
                                {
                                    dieResults[dieResults.Count - 1].SetExcess("EXPLOSIONS");
                                    return;
                                }
                            }
                        }
                        // Every matched die is flagged hasPatternExploded, which keeps it out of
                        // later single explosions and patterns, and its explodedCount rises by
                        // one.
                        for (int pp = 0; pp < patternPieces.Length; pp++)
                        {
                            dieResults[patternPieces[pp]].hasPatternExploded = true;
                            dieResults[patternPieces[pp]].explodedCount++;
                        }
                    }
                }
            }
        }
        else
        {
            // Reductive branch. Each eligible result above 1 adds newDicePerExplosion dice
            // labelled "d" followed by that result, so a 6 adds d6 dice. They are appended to the
            // list, so this loop reaches them too.
            for (int u = 0; u < dieResults.Count; u++)
            {
                //finalvalue means this is the result of a die roll, not an intermediary level of the formula
                if (dieResults[u].finalValue && !dieResults[u].hasExploded && !dieResults[u].disregard && !dieResults[u].markedToDisregard)
                {//don't explode strings, and don't explode something that came up as a single high! (yet, though there can be something to that :D )
                    // Values of 1 and string faces never reduce, so a chain of reductions ends at
                    // a 1.
                    if (dieResults[u].faceValueType != FaceValueType.String && dieResults[u].currentValue > 1)
                    {
                        if (prngExplosion == false)
                        {
                            // For physical dice, the spawn point is reset just above the parent
                            // die before any child is placed.
                            SpawnArranger.ResetSpawnPos(dieResults[u].dieObj.transform.position + Vector3.up * 0.3f);
                        }
                        Die newDieSO;
                        if (prngExplosion)
                        {
                            // PRNG dice reuse a cached Die with the same label from
                            // DExpressionComponent.prngDieSOCache, using the last match if several
                            // exist. A new one is generated and cached only when none is found.
                            int seekIndex = -1;
                            string seekLabel = "d" + dieResults[u].currentValue.ToString();
                            for (int pc = 0; pc < DExpressionComponent.prngDieSOCache.Count; pc++)
                            {
                                if (DExpressionComponent.prngDieSOCache[pc].label == seekLabel)
                                {
                                    seekIndex = pc;
                                }
                            }
                            if (seekIndex >= 0)
                            {
                                newDieSO = DExpressionComponent.prngDieSOCache[seekIndex];
                            }
                            else
                            {
                                newDieSO = DExpressionComponent.GenerateNewDieSO("d" + dieResults[u].currentValue.ToString(), ref userValueForDieFaceCount);
                                DExpressionComponent.prngDieSOCache.Add(newDieSO);
                            }
                        }
                        else
                        {
                            // Physical dice get a freshly generated Die each time, without using
                            // the cache.
                            newDieSO = DExpressionComponent.GenerateNewDieSO("d" + dieResults[u].currentValue.ToString(), ref userValueForDieFaceCount);
                        }
                        for (int e = 0; e < newDicePerExplosion; e++)
                        {
                            if (prngExplosion)
                            {
                                dieResults.Add(DieSpawner.SpawnPRNGDie(newDieSO));
                            }
                            else
                            {
                                dieResults.Add(DieSpawner.SpawnDie(newDieSO, false).result);
                            }
                            // isExplodedChild lets explodeOnlyOnce keep these children from
                            // exploding.
                            dieResults[dieResults.Count - 1].isExplodedChild = true;
                            if (prngExplosion)
                            {
                                dieResults[dieResults.Count - 1].PRNGRoll(true);
                            }
                            else
                            {
                                // Each physical child is placed through SpawnArranger and its
                                // faces are shuffled, then it is moved 0.3 units above the parent
                                // per child index: 0.3 for the first child and 0.6 for the second.
                                dieResults[dieResults.Count - 1].dieObj.transform.position = SpawnArranger.SpawnPos();
                                dieResults[dieResults.Count - 1].dieObj.ShuffleFaces();
                                dieResults[dieResults.Count - 1].dieObj.transform.position = dieResults[u].dieObj.transform.position + (Vector3.up * 0.3f * (e + 1f));
                            }
                        }

                        if (prngExplosion)
                        {
                            allowedExplosions--;
                            if (allowedExplosions <= 0)
                            {
                                dieResults[dieResults.Count - 1].SetExcess("EXPLOSIONS");
                                return;
                            }
                        }

                        // Marks the parent so this loop does not reduce it again.
                        dieResults[u].hasExploded = true;
                    }
                }
            }
        }
    }
}
