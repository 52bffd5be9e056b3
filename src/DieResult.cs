/*
 * Holds one die's roll state, either backed by a DieObject or, when madeWithDieObject is false,
 * rolled with Unity's Random. A simulated roll in PRNGRoll resets through PrepareForNewRoll, picks
 * a face, applies value replacements, chooses among "|"-separated strings and clamps to the caps.
 * SettleLogic then decides whether the roll is final and prepares any bracketed sub-expression,
 * which EvaluateSubExpression runs. Reroll faces loop back through PopReroll while
 * prngRerollsAllowed lasts and otherwise end in SetExcess.
 */
using System.Collections.Generic;
using UnityEngine;

public class DieResult {

    /// <summary>
    /// SpawnPRNGDie sets this false, which sends PopReroll to PRNGRoll, makes DieIsGone return
    /// false and lets SettleLogic reroll only within prngRerollsAllowed.
    /// </summary>
    public bool madeWithDieObject = true;

    public DieObject dieObj;
    public Die dieSO;

    public bool finalValue;
    public int currentValue;
    public int currentValuesFaceIndex;
    public string currentStringValue;
    public FaceValueType faceValueType;

    public bool hasExploded = false;
    public bool hasPatternExploded = false;
    public bool isExplodedChild = false;
    public bool isSubExpressionChild = false;

    public bool disregard = false;
    public bool pinned = false;
    public bool markedToDisregard = false;

    public bool spundown = false;

    public bool conditionallyDisregardable = true;
    public bool capMax = false;
    public int capMaxValue = 0;
    public bool capMin = false;
    public int capMinValue = 0;

    /// <summary>
    /// Checked in list order on each PRNG roll; ExplodeNewChild and MakeCopy assign this same list
    /// object, so an edit to it reaches every result that shares it.
    /// </summary>
    public List<RollCondition_ValueReplace.ValueReplacementPairing> valueReplacementPairings = new List<RollCondition_ValueReplace.ValueReplacementPairing>();
    public int rerollcount = 0;
    public int explodedCount = 0;
    public double currentSubExpressionValue = 0;
    public bool evaluatingSubExpression = false;
    public bool subExpressionIsExplosion = false;
    public DiceExpression diceExpression;

    public bool isBiased = false;

    /// <summary>
    /// Budget of simulated rolls: each PRNGRoll spends one before rolling, and a face that is still
    /// not final once the budget reaches zero ends in SetExcess.
    /// </summary>
    public int prngRerollsAllowed = 0;

    /// <summary>
    /// For an object-backed result this relies on Unity's overloaded null check, which is also true
    /// after the DieObject has been destroyed; results without an object never count as gone.
    /// </summary>
    public bool DieIsGone() {
        if (madeWithDieObject) {
            if (dieObj == null) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Clears per-roll flags before a fresh value is read; an object-backed pinned die returns at
    /// once and keeps its value and flags. Face values themselves are not cleared here.
    /// </summary>
    public void PrepareForNewRoll(bool resetRerollCount = true) {
        if (madeWithDieObject) {
            if (pinned) {
                return;
            }
        }

        evaluatingSubExpression = false;

        if (madeWithDieObject) {
            dieObj.PrepareObjForNewRoll();
        }
        finalValue = false;

        hasExploded = false;
        hasPatternExploded = false;
        if (resetRerollCount) {
            rerollcount = 0;
            explodedCount = 0;
        }
        disregard = false;
        markedToDisregard = false;
        spundown = false;
    }

    public void SettleLogic() {

        // A string such as "[1d6+2]" qualifies and its inner text "1d6+2" is prepared; the length
        // test needs at least two characters between the brackets, and evaluatingSubExpression
        // stops a second preparation on the same roll.
        if (currentStringValue.Length > 3 && !evaluatingSubExpression && currentStringValue.Substring(0, 1) == "[" && currentStringValue.Substring(currentStringValue.Length - 1) == "]") {
            //Do Sub Expression
            evaluatingSubExpression = true;
            diceExpression = new DiceExpression();
            diceExpression.Prepare_Instanced(currentStringValue.Substring(1, currentStringValue.Length - 2), true, true, this, false, !madeWithDieObject);
        }

        // A reroll face never becomes final here; the count goes up after PopReroll returns, so
        // rerollcount reflects completed rerolls. A die without an object rerolls only while its
        // allowance lasts.
        if (faceValueType == FaceValueType.Reroll) {
            if (madeWithDieObject || prngRerollsAllowed > 0) {
                PopReroll(false);
            }
            rerollcount++;
        } else {
            finalValue = true;
        }
    }

    /// <summary>
    /// Worked case with prngRerollsAllowed at 2 and two reroll faces in a row: this call spends
    /// one, and SettleLogic calls PopReroll. The nested call spends the last one, its SettleLogic
    /// cannot reroll, and it ends in SetExcess, so the outer call then sees finalValue true.
    /// </summary>
    public void PRNGRoll(bool resetRerollCount = true) {
        prngRerollsAllowed--;
        PrepareForNewRoll(resetRerollCount);

        currentValuesFaceIndex = Random.Range(0, dieSO.faces.Length);

        faceValueType = dieSO.faces[currentValuesFaceIndex].valueType;
        currentValue = 0;
        currentStringValue = "";

        if (faceValueType == FaceValueType.Number) {
            currentValue = dieSO.faces[currentValuesFaceIndex].faceValue;
        } else if (faceValueType == FaceValueType.String) {
            currentStringValue = dieSO.faces[currentValuesFaceIndex].stringValue;
        } else if (faceValueType == FaceValueType.Reroll) {

        } else if (faceValueType == FaceValueType.RandomRange) {
            // The +1 makes maxValue reachable: minValue 1 and maxValue 3 give 1, 2 or 3.
            currentValue = UnityEngine.Random.Range(dieSO.faces[currentValuesFaceIndex].minValue, dieSO.faces[currentValuesFaceIndex].maxValue + 1);
        }

        // Every pairing is tested against the output of the ones before it, so matches can chain
        // and the last matching pairing decides the value.
        for (int p = 0; p < valueReplacementPairings.Count; p++) {
            if (valueReplacementPairings[p].ShouldReplace(currentValue, currentStringValue, faceValueType)) {

                if (valueReplacementPairings[p].replacementValueIsNumber) {
                    faceValueType = FaceValueType.Number;
                    currentValue = valueReplacementPairings[p].replacementNumberValue;
                } else if (valueReplacementPairings[p].replacementValueIsNumberRange) {
                    faceValueType = FaceValueType.RandomRange;
                    currentValue = Random.Range(valueReplacementPairings[p].replacementNumberValue, valueReplacementPairings[p].replacementNumberValueMax + 1);
                } else {
                    faceValueType = FaceValueType.String;
                    currentStringValue = valueReplacementPairings[p].replacementStringValue;
                    if (currentStringValue == null) {
                        currentStringValue = "";
                    }
                }
            }
        }

        if (faceValueType == FaceValueType.String) {
            if (currentStringValue.Contains("|")) {
                string[] decision = currentStringValue.Split('|');
                currentStringValue = decision[Random.Range(0, decision.Length)];
            }
        }
        // The clamps act on currentValue whatever the face type, so with capMin at 2 a string or
        // reroll face's value of 0 becomes 2.
        if (capMax) {
            if (currentValue > capMaxValue) {
                currentValue = capMaxValue;
            }
        }
        if (capMin) {
            if (currentValue < capMinValue) {
                currentValue = capMinValue;
            }
        }

        SettleLogic();

        EvaluateSubExpression();

        //Execute a second time to stay in the loop due to conditionals or sub-expressions
        if (!finalValue) {
            // Reached when the face is still not final after SettleLogic; with allowance left
            // another roll starts, otherwise SetExcess ends the roll with a marker string.
            if (prngRerollsAllowed > 0) {
                PRNGRoll();
            } else {
                SetExcess("REROLLS");
            }
        }
    }

    /// <summary>
    /// Forces the roll to end: zeroes the allowance so no further simulated reroll starts, and
    /// leaves currentValue as it was; "REROLLS" gives "EXCESS:REROLLS".
    /// </summary>
    public void SetExcess(string excessType) {
        prngRerollsAllowed = 0;
        faceValueType = FaceValueType.String;
        currentStringValue = "EXCESS:" + excessType;
        finalValue = true;
    }

    public void EvaluateSubExpression() {
        currentSubExpressionValue = 0;
        if (evaluatingSubExpression) {
            diceExpression.Evaluate_Instanced();
            currentSubExpressionValue = diceExpression.expressionResult_Number;
            // For an explosion the die's own face adds in: a numeric face of 6 with a
            // sub-expression result of 4 gives 10, while a string face passes its text to the
            // expression instead.
            if (subExpressionIsExplosion) {
                if (faceValueType != FaceValueType.String && faceValueType != FaceValueType.Reroll) {
                    currentSubExpressionValue += currentValue;
                }
                if (faceValueType == FaceValueType.String) {
                    diceExpression.AddStringValue(currentStringValue);
                }
            }
        }
    }

    public void PopReroll(bool resetRerollCount = true) {
        if (madeWithDieObject) {
            if (pinned) {
                return;
            }

            if (dieObj.isEditDie) {
                //Cant reroll in edit mode
                return;
            }

            PrepareForNewRoll(resetRerollCount);

            dieObj.PopReroll(true);
        } else {
            PRNGRoll(resetRerollCount);
        }
    }

    /// <summary>
    /// Returns null for an edit-mode object die, so callers must handle that. The child starts as
    /// an object-free result carrying the parent's caps and the parent's replacement list object,
    /// and is marked as an exploded child.
    /// </summary>
    public DieResult ExplodeNewChild(float offsetMultiplier, bool allowConditionalDisregard) {
        if (madeWithDieObject) {
            if (dieObj.isEditDie) {
                return null;
            }
        }

        DieResult newChild = DieSpawner.SpawnPRNGDie(dieSO);
        newChild.capMax = capMax;
        newChild.capMaxValue = capMaxValue;
        newChild.capMin = capMin;
        newChild.capMinValue = capMinValue;
        newChild.valueReplacementPairings = valueReplacementPairings;
        newChild.conditionallyDisregardable = allowConditionalDisregard;
        newChild.isExplodedChild = true;

        if (madeWithDieObject) {
            //child die
            newChild = dieObj.ExplodeNewChild(offsetMultiplier, newChild).result;
        }

        return newChild;

    }

    /// <summary>
    /// A shallow copy: dieSO, the replacement list and diceExpression are shared with the original.
    /// dieObj and prngRerollsAllowed are not set, so a copy of an object-backed result reports
    /// DieIsGone true and has no simulated reroll allowance.
    /// </summary>
    public DieResult MakeCopy() {
        DieResult newCopy = new DieResult() {
            madeWithDieObject = madeWithDieObject,

            dieSO = dieSO,

            finalValue = finalValue,
            currentValue = currentValue,
            currentValuesFaceIndex = currentValuesFaceIndex,
            currentStringValue = currentStringValue,
            faceValueType = faceValueType,

            hasExploded = hasExploded,
            hasPatternExploded = hasPatternExploded,
            isExplodedChild = isExplodedChild,
            isSubExpressionChild = isSubExpressionChild,
            disregard = disregard,
            pinned = pinned,
            markedToDisregard = markedToDisregard,
            spundown = spundown,
            conditionallyDisregardable = conditionallyDisregardable,
            valueReplacementPairings = valueReplacementPairings,
            capMax = capMax,
            capMaxValue = capMaxValue,
            capMin = capMin,
            capMinValue = capMinValue,
            rerollcount = rerollcount,
            explodedCount = explodedCount,
            currentSubExpressionValue = currentSubExpressionValue,
            evaluatingSubExpression = evaluatingSubExpression,
            subExpressionIsExplosion = subExpressionIsExplosion,
            diceExpression = diceExpression,
            isBiased = isBiased
        };
        return newCopy;
    }

}
