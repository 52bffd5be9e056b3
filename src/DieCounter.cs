using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Keeps the list of dice on the table and shows the total: the running expression's result while
/// one is evaluating, otherwise the plain total of the table.
/// </summary>
public class DieCounter : MonoBehaviour
{
    public static List<DieObject> activeDice = new List<DieObject>();

    static DieCounter _instance;
    public static DieCounter instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DieCounter>().GetComponent<DieCounter>();
            }
            return _instance;
        }
    }

    public TextMeshProUGUI totalText;

    void Update()
    {
        ClearNullDice();

        // Nested rolls on dice ("[...]" faces and explosion sub-expressions) are kept current here;
        // the list can grow while they run.
        for (int i = 0; i < activeDice.Count; i++)
        {
            if (activeDice[i].result.evaluatingSubExpression)
            {
                activeDice[i].result.EvaluateSubExpression();
            }
        }

        // Evaluating each frame is what applies the roll conditions (rerolls, explosions, caps).
        if (DiceExpression.mainInstance.evaluating)
        {
            totalText.text = DiceExpression.Evaluate();
            return;
        }

        double total;
        bool numberFound;
        DiceExpression tally = TallyTable(out total, out numberFound);

        string text = "";
        if (numberFound)
        {
            text = total.ToString();
        }

        // Text values as DiceExpression.Evaluate_Instanced writes them.
        if (tally.allStringValues.Count > 0)
        {
            if (numberFound)
            {
                text += ",";
            }
            text += tally.StringValuesText();
        }

        totalText.text = text;
    }

    /// <summary>
    /// Sums the numbers on the table and tallies its text values in a scratch DiceExpression.
    /// Dice of a nested roll count through the die that holds it; disregarded dice do not count.
    /// </summary>
    static DiceExpression TallyTable(out double total, out bool numberFound)
    {
        DiceExpression tally = new DiceExpression();
        total = 0;
        numberFound = false;

        for (int i = 0; i < activeDice.Count; i++)
        {
            DieResult r = activeDice[i].result;

            if (r.isSubExpressionChild)
            {
                continue;
            }

            if (r.evaluatingSubExpression)
            {
                total += r.currentSubExpressionValue;
                if (r.diceExpression.expressionNumberSet)
                {
                    numberFound = true;
                }
                for (int j = 0; j < r.diceExpression.allStringValues.Count; j++)
                {
                    for (int k = 0; k < r.diceExpression.allStringValueCounts[j]; k++)
                    {
                        tally.AddStringValue(r.diceExpression.allStringValues[j], false);
                    }
                }
                continue;
            }

            if (r.disregard || r.markedToDisregard)
            {
                continue;
            }

            if (r.faceValueType == FaceValueType.String)
            {
                if (r.currentStringValue != "")
                {
                    tally.AddStringValue(r.currentStringValue);
                }
            }
            else if (r.faceValueType != FaceValueType.Reroll)
            {
                total += r.currentValue;
                numberFound = true;
            }
        }

        return tally;
    }

    /// <summary>
    /// The table as an expression, one term per die label in order of appearance, e.g.
    /// "2d6 + d20". Exploded and nested-roll dice are left out, since rolling it makes them again.
    /// </summary>
    public string GetRollAsExpression()
    {
        List<string> labels = new List<string>();
        List<int> counts = new List<int>();

        for (int i = 0; i < activeDice.Count; i++)
        {
            if (activeDice[i].result.isExplodedChild || activeDice[i].result.isSubExpressionChild)
            {
                continue;
            }

            int index = labels.IndexOf(activeDice[i].dieSO.label);
            if (index == -1)
            {
                labels.Add(activeDice[i].dieSO.label);
                counts.Add(1);
            }
            else
            {
                counts[index]++;
            }
        }

        string expression = "";
        for (int i = 0; i < labels.Count; i++)
        {
            if (i > 0)
            {
                expression += " + ";
            }
            if (counts[i] > 1)
            {
                expression += counts[i];
            }
            expression += labels[i];
        }
        return expression;
    }

    /// <summary>
    /// Speaks the plain total the way DiceExpression.SpeakResultNow speaks a roll.
    /// </summary>
    public static void SpeakResultNow()
    {
        if (!DieSpeaker.speakResults)
        {
            return;
        }

        double total;
        bool numberFound;
        DiceExpression tally = TallyTable(out total, out numberFound);

        if (!numberFound && tally.allStringValues.Count == 0)
        {
            return;
        }

        if (numberFound)
        {
            DieSpeaker.instance.Say(DieSpeaker.NumberToSpeech(total));
        }

        if (tally.allStringValues.Count > 0)
        {
            if (numberFound)
            {
                DieSpeaker.instance.Say("and", false);
            }
            tally.SpeakStringValues();
        }
    }

    public static void ClearNullDice()
    {
        activeDice.RemoveAll(d => d == null);
    }
}
