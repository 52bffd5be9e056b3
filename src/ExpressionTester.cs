/*
 * OpenUI remembers the menu that was showing and opens the stats screen, and CloseUI returns to
 * it. RunTest evaluates the field's expression runCount times, each with a new DiceExpression,
 * folds number results into a running sum, lowest and highest, tallies text results, then writes
 * one report into statsText.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "ExpressionStats" screen: rolls an expression many times in the simulated (PRNG-only) mode,
/// with no dice on the table, and shows the average, lowest and highest total and how often each
/// text result came up.
/// </summary>
public class ExpressionTester : MonoBehaviour
{
    static ExpressionTester _instance;
    public static ExpressionTester instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<ExpressionTester>().GetComponent<ExpressionTester>();
            return _instance;
        }
    }

    public InputField expressionField;
    public int runCount = 1000;
    public Text statsText;

    /// <summary>
    /// Stays "main" if CloseUI runs before OpenUI.
    /// </summary>
    string returnMenu = "main";

    public void OpenUI()
    {
        returnMenu = UIStuff.currentMenu;
        UIStuff.ShowMenu("ExpressionStats");
    }

    public void RunTest()
    {
        string expression = expressionField.text;

        int numberCount = 0;
        double sum = 0;
        // Lowest and highest are seeded by the first number result, for example 4, 2, 7 give
        // lowest 2 and highest 7.
        double lowest = 0;
        double highest = 0;
        List<string> textValues = new List<string>();
        List<int> textCounts = new List<int>();

        for (int i = 0; i < runCount; i++)
        {
            // The evaluation budget and the testing list are shared statics that nothing else
            // resets, so each run starts them afresh.
            DiceExpression.allowedEvaluations = 500;
            DiceExpression.activeTestingExpressions = new List<DiceExpression>();

            DiceExpression testExpression = new DiceExpression();
            testExpression.Prepare_Instanced(expression, true, false, null, false, true);
            testExpression.Evaluate_Instanced();

            // Runs without a number are left out, so the average is over numberCount, not
            // runCount: 600 numbers out of 1000 runs average over 600.
            if (testExpression.expressionNumberSet)
            {
                double v = testExpression.expressionResult_Number;
                if (numberCount == 0 || v < lowest) lowest = v;
                if (numberCount == 0 || v > highest) highest = v;
                sum += v;
                numberCount++;
            }

            // textValues and textCounts are parallel and keep first-seen order; one run can add
            // more than one to a count.
            for (int j = 0; j < testExpression.allStringValues.Count; j++)
            {
                int index = textValues.IndexOf(testExpression.allStringValues[j]);
                if (index < 0)
                {
                    textValues.Add(testExpression.allStringValues[j]);
                    textCounts.Add(0);
                    index = textValues.Count - 1;
                }
                textCounts[index] += testExpression.allStringValueCounts[j];
            }
        }
        // Empties the shared list so the last run's expressions are not left in it.
        DiceExpression.activeTestingExpressions = new List<DiceExpression>();

        string stats = expression + " rolled " + runCount.ToString() + " times\n";
        if (numberCount > 0)
        {
            // "0.###" shows up to three decimals, for example 10/3 gives "3.333" and 3.5 gives
            // "3.5".
            stats += "Average: " + (sum / numberCount).ToString("0.###") + "\n";
            stats += "Lowest: " + lowest.ToString() + "\n";
            stats += "Highest: " + highest.ToString() + "\n";
        }
        else
        {
            stats += "No number results\n";
        }
        for (int i = 0; i < textValues.Count; i++)
        {
            stats += textValues[i] + ": " + textCounts[i].ToString() + "\n";
        }
        statsText.text = stats;
    }

    public void CloseUI()
    {
        DiceExpression.activeTestingExpressions = new List<DiceExpression>();
        UIStuff.ShowMenu(returnMenu);
    }
}
