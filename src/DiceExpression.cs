/*
 * Parses a dice-roll text into an ordered list of typed components, spawns the dice those
 * components name, and later turns the rolled values into a numeric result plus any text results
 * for display and speech. Prepare_Instanced must run before Evaluate_Instanced: it tokenizes the
 * text, registers the expression in a static list of active results, spawns dice and sets
 * evaluating. A top-level '=' names the result, and a second '=' or a top-level comma starts a
 * chained followingExpression that is prepared, evaluated, spoken, reseeded and cleared after this
 * one. Dice whose values are themselves expressions hold nested DiceExpression instances, and the
 * counting, seeding and user-value methods recurse through both those and the chain. Static state
 * (the main instance, the active and testing result lists, display flags and an evaluation budget
 * for PRNG-only runs) is shared by every instance, so one expression can look up another's result
 * by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using B83.ExpressionParser;

/// <summary>
/// One roll expression, plus links to the expressions chained after it and to those nested inside
/// its dice; the main instance is the head of the chain the static Prepare and Evaluate work on.
/// </summary>
public class DiceExpression
{
    static DiceExpression _mainInstance;

    /// <summary>
    /// Created on first read, so the static Prepare, Evaluate and FullClear calls always have an
    /// instance to work on.
    /// </summary>
    public static DiceExpression mainInstance
    {
        get
        {
            if(_mainInstance == null)
            {
                mainInstance = new DiceExpression();
            }

            return _mainInstance;
        }
        set
        {
            _mainInstance = value;
        }
    }

    /// <summary>
    /// Holds the text as given to Prepare_Instanced, then padded with one space on each side so the
    /// last token is flushed by a trailing space and lookahead reads stay in range.
    /// </summary>
    private string expression;
    /// <summary>
    /// Order matters: Evaluate_Instanced concatenates the components in this order to build both
    /// the math string for the parser and the display string.
    /// </summary>
    private List<DExpressionComponent> expressionComponents = new List<DExpressionComponent>();

    /// <summary>
    /// When false, Evaluate_Instanced shows only "name = result" (if the name was typed) or the
    /// bare result, not the expression text.
    /// </summary>
    bool displayExpressionWithResults = true;

    /// <summary>
    /// Set from the text before the first top-level '=', otherwise defaulted to "result" plus the
    /// size of the active list; other expressions refer to this result by this name.
    /// </summary>
    public string resultName = "";

    /// <summary>
    /// Becomes true at the end of a complete Prepare_Instanced; Evaluate_Instanced returns an error
    /// string while it is false.
    /// </summary>
    public bool evaluating = false;
    public bool isInstancedSubExpression = false;

    public bool showResultName = false;

    /// <summary>
    /// Display text of the last evaluation: the number as text, parse-error markup, or "" when
    /// nothing numeric was found; the main instance resets every active result to "?" before
    /// evaluating.
    /// </summary>
    public string resultValue = "?";

    /// <summary>
    /// Next expression split off by a second '=' or a top-level comma; null when there is none.
    /// Evaluation output joins them with newlines.
    /// </summary>
    public DiceExpression followingExpression;

    /// <summary>
    /// Display toggles read by Evaluate_Instanced: colour tags, a line with each component's value
    /// string, and a line of count-condition results.
    /// </summary>
    public static bool showExpressionColours = true;
    public static bool showPoolValues = false;
    public static bool showDetailedCounts = false;
    public static bool uniquePoolDice = true;

    /// <summary>
    /// Passed on unchanged to each chained expression when it is prepared.
    /// </summary>
    public bool isMainInstanceOrFollowup = false;

    public int explosionCount = 0;
    public int explodedCount = 0;

    /// <summary>
    /// Given to the ExpressionParser, so random functions in the math string give the same value on
    /// every re-evaluation until a reset draws a new seed.
    /// </summary>
    public int randomFunctionSeed = 0;

    /// <summary>
    /// Rebuilt empty whenever the main instance prepares; nested and chained expressions append
    /// themselves. PRNG-only expressions go to the testing list instead, and lookups choose a list
    /// by their testing flag.
    /// </summary>
    public static List<DiceExpression> activeExpressions = new List<DiceExpression>();
    public static List<DiceExpression> activeTestingExpressions = new List<DiceExpression>();

    public bool isPRNGOnly = false;

    /// <summary>
    /// Recognized only when the next non-space character is '('; otherwise the letters fall through
    /// and become part of a dice term.
    /// </summary>
    static string[] reservedFunctionTerms = {"rounddown","roundup","round","floor","ceiling","ceil","trunc","truncate","roundtozero","sign","roundtoeven","roundtoodd","roundeven","roundodd","roundfromzero","rdown","rup","reven","rodd","sqrt","pow","abs","mod","ln","sin","cos","tanh","tan","exp","asin","acos","atan","atan2","min","max","clamp","lerp","rnd",
    "dnda2m", "dndl2p", "lanll2g", //narrative functions
    "check","compare"};

    /// <summary>
    /// Matched at token starts and stored as RESERVED components flagged isNumericalReservedTerm,
    /// which counts as numeric content when deciding whether to run the parser.
    /// </summary>
    static string[] reservedNumericalTerms = {"PI","Phi","DegToRad","RadToDeg","Infinity","NegativeInfinity",
        "explosionCount",
        "explodedCount",
        "rerollCount",
        "diceCount",
        "disregardCount",
        "disregardSum",
        "discardCount",
        "discardSum",
        "pinCount",
        "pinSum"
    };

    /// <summary>
    /// Only the main chain's component lists are dropped; spawned dice are not touched here.
    /// </summary>
    static void FullClear()
    {
        mainInstance.ClearExpression();
    }

    /// <summary>
    /// Replaces the component list and recurses down the chain; resultName, the followingExpression
    /// link and list registrations stay as they were.
    /// </summary>
    public void ClearExpression()
    {
        expressionComponents = new List<DExpressionComponent>();
        if(followingExpression != null)
        {
            followingExpression.ClearExpression();
        }
    }

    /// <summary>
    /// Hands out the live list itself, so callers' changes act on this expression.
    /// </summary>
    public List<DExpressionComponent> ec { get { return expressionComponents; } }

    /// <summary>
    /// Appends without checking for duplicates, in this order: this expression's variable names and
    /// dice count or face-count variables, then those of nested dice expressions, then the chain's.
    /// A name used twice is added twice.
    /// </summary>
    public void GetActiveUserValues(ref List<string> foundUserValues)
    {
        for(int i =0; i < expressionComponents.Count; i++)
        {
            // A user variable used as a dice count is folded into the dice component during
            // Prepare, so it is found here through userVariableForCount rather than as its own
            // component.
            if(expressionComponents[i].isUserVariable)
            {
                foundUserValues.Add(expressionComponents[i].originalString);
            }
            if(expressionComponents[i].componentType == ECT.DICE)
            {
                if(expressionComponents[i].userVariableForCount != "")
                {
                    foundUserValues.Add(expressionComponents[i].userVariableForCount);
                }
                if(expressionComponents[i].userValueForDieFaceCount != "")
                {
                    foundUserValues.Add(expressionComponents[i].userValueForDieFaceCount);
                }
            }
        }

        for(int i = 0; i < expressionComponents.Count; i++)
        {
            if(expressionComponents[i].componentType == ECT.DICE)
            {
                for(int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if(expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        expressionComponents[i].measuredDice[j].diceExpression.GetActiveUserValues(ref foundUserValues);
                    }
                }
            }
        }

        if(followingExpression != null)
        {
            followingExpression.GetActiveUserValues(ref foundUserValues);
        }
    }

    /// <summary>
    /// Collects the names of the other expressions in the chosen list, never this one's, so an
    /// expression cannot match its own name as a term while parsing.
    /// </summary>
    string[] GetResultNames(bool testing = false)
    {
        List<string> newResultNames = new List<string>();

        if(!testing)
        {
            for (int i = 0; i < activeExpressions.Count; i++)
            {
                if (activeExpressions[i] != this)
                {
                    bool addedToLocation = false;

                    for(int k = 0; k < newResultNames.Count; k++)
                    {
                        // Each name goes in before the first stored name that is shorter, and at
                        // the front when none is shorter. Example: adding "ab" then "abcd" gives
                        // ["abcd","ab"].
                        if(!addedToLocation && newResultNames[k].Length < activeExpressions[i].resultName.Length)
                        {
                            addedToLocation = true;
                            newResultNames.Insert(k, activeExpressions[i].resultName);
                        }
                    }

                    if(!addedToLocation)
                    {
                        newResultNames.Insert(0, activeExpressions[i].resultName);
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < activeTestingExpressions.Count; i++)
            {
                if (activeTestingExpressions[i] != this)
                {
                    bool addedToLocation = false;

                    for (int k = 0; k < newResultNames.Count; k++)
                    {
                        if (!addedToLocation && newResultNames[k].Length < activeTestingExpressions[i].resultName.Length)
                        {
                            addedToLocation = true;
                            newResultNames.Insert(k, activeTestingExpressions[i].resultName);
                        }
                    }

                    if (!addedToLocation)
                    {
                        newResultNames.Insert(0, activeTestingExpressions[i].resultName);
                    }
                }
            }
        }

        return newResultNames.ToArray();
    }

    /// <summary>
    /// First expression in the chosen list whose name matches wins; "?" when none does. The value
    /// is the display text, which may be "?" until that expression has been evaluated again.
    /// </summary>
    public static string GetEvaluatedNumberResult(string resultName, bool testing = false)
    {
        if(!testing)
        {
            for(int i = 0; i < activeExpressions.Count; i++)
            {
                if(activeExpressions[i].resultName == resultName)
                {
                    return activeExpressions[i].resultValue;
                }
            }
        }
        else
        {
            for (int i = 0; i < activeTestingExpressions.Count; i++)
            {
                if (activeTestingExpressions[i].resultName == resultName)
                {
                    return activeTestingExpressions[i].resultValue;
                }
            }
        }

        return "?";
    }

    /// <summary>
    /// Returns the stored double; 0 both when the name is unknown and when that expression's parse
    /// failed, so 0 alone does not mean found.
    /// </summary>
    public static double GetEvaluatedNumberResultDouble(string resultName, bool testing = false)
    {
        if(!testing)
        {
            for (int i = 0; i < activeExpressions.Count; i++)
            {
                if (activeExpressions[i].resultName == resultName)
                {
                    return activeExpressions[i].expressionResult_Number;
                }
            }
        }else
        {
            for (int i = 0; i < activeTestingExpressions.Count; i++)
            {
                if (activeTestingExpressions[i].resultName == resultName)
                {
                    return activeTestingExpressions[i].expressionResult_Number;
                }
            }
        }

        return 0f;
    }

    /// <summary>
    /// Returns the expression itself, or null when no entry in the chosen list has that name.
    /// </summary>
    public static DiceExpression GetResult(string resultName, bool testing = false)
    {
        if(!testing)
        {
            for(int i = 0; i < activeExpressions.Count; i++)
            {
                if(activeExpressions[i].resultName == resultName)
                {
                    return activeExpressions[i];
                }
            }
        }
        else
        {
            for (int i = 0; i < activeTestingExpressions.Count; i++)
            {
                if (activeTestingExpressions[i].resultName == resultName)
                {
                    return activeTestingExpressions[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Draws new seeds through the whole main tree, so random functions and user-expression
    /// components give fresh values on the next evaluation.
    /// </summary>
    public static void ResetRandomFunctionSeed()
    {
        if (mainInstance != null)
        {
            mainInstance.ResetLocalRandomFunctionSeed();
        }
    }

    public void ResetLocalRandomFunctionSeed()
    {
        // Unity's integer Random.Range excludes its maximum, so int.MaxValue itself is never
        // drawn.
        randomFunctionSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        expressionComponents[i].measuredDice[j].diceExpression.ResetLocalRandomFunctionSeed();
                    }
                }
            }
            // Each user-expression component keeps its own seed, separate from this expression's
            // parser seed.
            if(expressionComponents[i].componentType == ECT.RESERVED && expressionComponents[i].isUserExpression)
            {
                expressionComponents[i].componentSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            }
        }

        if (followingExpression != null)
        {
            followingExpression.ResetLocalRandomFunctionSeed();
        }
    }

    /// <summary>
    /// Zeros the explosion counters through nested dice expressions and the chain;
    /// Prepare_Instanced calls it as its last step before marking the expression ready.
    /// </summary>
    public void ResetExpressionCountVariables()
    {
        explosionCount = 0;
        explodedCount = 0;

        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        expressionComponents[i].measuredDice[j].diceExpression.ResetExpressionCountVariables();
                    }
                }
            }
        }

        if(followingExpression != null)
        {
            followingExpression.ResetExpressionCountVariables();
        }
    }

    /// <summary>
    /// Counts every measured die of each dice component, then adds the dice inside nested
    /// expressions. Example: two dice, one of which holds a nested expression of three dice, gives
    /// 2 + 3 = 5; the chain is not included.
    /// </summary>
    public int GetDiceCount()
    {
        int returnVal = 0;

        for(int i = 0; i < expressionComponents.Count; i++)
        {
            if(expressionComponents[i].componentType == ECT.DICE)
            {
                returnVal += expressionComponents[i].measuredDice.Count;
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        returnVal += expressionComponents[i].measuredDice[j].diceExpression.GetDiceCount();
                    }
                }
            }
        }

        return returnVal;
    }

    /// <summary>
    /// Counts dice marked pinned here and in nested expressions, but not in the chain.
    /// </summary>
    public int GetPinnedDiceCount()
    {
        int returnVal = 0;

        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if (expressionComponents[i].measuredDice[j].pinned)
                    {
                        returnVal++;
                    }
                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        returnVal += expressionComponents[i].measuredDice[j].diceExpression.GetPinnedDiceCount();
                    }
                }
            }
        }

        return returnVal;
    }

    /// <summary>
    /// Sums current values of pinned dice, skipping String and Reroll faces, which add nothing
    /// while still being recursed into for nested expressions.
    /// </summary>
    public int GetPinnedDiceSum()
    {
        int returnVal = 0;

        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if (expressionComponents[i].measuredDice[j].pinned)
                    {
                        if(expressionComponents[i].measuredDice[j].faceValueType != FaceValueType.String && expressionComponents[i].measuredDice[j].faceValueType != FaceValueType.Reroll)
                        {
                            returnVal += expressionComponents[i].measuredDice[j].currentValue;
                        }
                    }
                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        returnVal += expressionComponents[i].measuredDice[j].diceExpression.GetPinnedDiceSum();
                    }
                }
            }
        }

        return returnVal;
    }

    /// <summary>
    /// A die counts once when it is either disregarded or marked to be, even if both flags are set.
    /// </summary>
    public int GetDisregardDiceCount()
    {
        int returnVal = 0;

        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if (expressionComponents[i].measuredDice[j].disregard || expressionComponents[i].measuredDice[j].markedToDisregard)
                    {
                        returnVal++;
                    }
                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        returnVal += expressionComponents[i].measuredDice[j].diceExpression.GetDisregardDiceCount();
                    }
                }
            }
        }

        return returnVal;
    }

    /// <summary>
    /// Same selection as GetDisregardDiceCount, summing current values and skipping String and
    /// Reroll faces.
    /// </summary>
    public int GetDisregardDiceSum()
    {
        int returnVal = 0;

        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if (expressionComponents[i].measuredDice[j].disregard || expressionComponents[i].measuredDice[j].markedToDisregard)
                    {
                        if(expressionComponents[i].measuredDice[j].faceValueType != FaceValueType.String && expressionComponents[i].measuredDice[j].faceValueType != FaceValueType.Reroll)
                        {
                            returnVal += expressionComponents[i].measuredDice[j].currentValue;
                        }
                    }
                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        returnVal += expressionComponents[i].measuredDice[j].diceExpression.GetDisregardDiceSum();
                    }
                }
            }
        }

        return returnVal;
    }

    /// <summary>
    /// Sums each die's own reroll count plus the totals of nested expressions.
    /// </summary>
    public int GetRerollCount()
    {
        int returnVal = 0;

        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    returnVal += expressionComponents[i].measuredDice[j].rerollcount;

                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        returnVal += expressionComponents[i].measuredDice[j].diceExpression.GetRerollCount();
                    }
                }
            }
        }

        return returnVal;
    }

    /// <summary>
    /// Sums each die's explodedCount, then recurses into nested expressions.
    /// </summary>
    public int GetNumberOfExplosions()
    {
        int returnVal = 0;

        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    returnVal += expressionComponents[i].measuredDice[j].explodedCount;

                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        returnVal += expressionComponents[i].measuredDice[j].diceExpression.GetNumberOfExplosions();
                    }
                }
            }
        }

        return returnVal;
    }

    /// <summary>
    /// Counts dice flagged as exploded children. When a nested expression was created by an
    /// explosion, every die inside it counts, via GetDiceCount; otherwise the search continues
    /// inside it for deeper explosions.
    /// </summary>
    public int GetCountOfDiceSpawnedByExplosion()
    {
        int returnVal = 0;

        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if (expressionComponents[i].measuredDice[j].isExplodedChild)
                    {
                        returnVal++;
                    }

                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        if(expressionComponents[i].measuredDice[j].subExpressionIsExplosion)
                        {
                            returnVal += expressionComponents[i].measuredDice[j].diceExpression.GetDiceCount();
                        }
                        else
                        {
                            returnVal += expressionComponents[i].measuredDice[j].diceExpression.GetCountOfDiceSpawnedByExplosion();
                        }
                    }
                }
            }
        }

        return returnVal;
    }


    /// <summary>
    /// One flag per die definition in DieCollection.diceSOs, indexed alike; the main instance
    /// replaces it with a fresh all-false array on each Prepare.
    /// </summary>
    static bool[] _diceSOsUsedInExpression;
    public static bool[] diceSOsUsedInExpression
    {
        get
        {
            if(_diceSOsUsedInExpression == null)
            {
                // Sized on first read from the collection's current count, so it must be read
                // after DieCollection has been filled.
                _diceSOsUsedInExpression = new bool[DieCollection.diceSOs.Count];

                for(int i = 0; i < _diceSOsUsedInExpression.Length; i++)
                {
                    _diceSOsUsedInExpression[i] = false;
                }
            }

            return _diceSOsUsedInExpression;
        }
        set
        {
            _diceSOsUsedInExpression = value;
        }
    }

    /// <summary>
    /// Finds the longest known term that begins at startIndex and returns it, or "" with a type of
    /// -1. The userExpressions passed in by Prepare_Instanced are the names of other active
    /// results.
    /// </summary>
    string GetLongestTerm(string s, int startIndex, ref string[] userValues, ref string[] userExpressions, out int longestFoundTermType)
    {
        int longestTermFoundLength = 0;
        int longestTermFoundIndex = -1;
        longestFoundTermType = -1;

        // 0 is user expression
        // 1 is user variable
        // 2 is reserved variable
        // 3 is maths function

        for (int j = 0; j < userExpressions.Length; j++)
        {
            // A strict greater-than means a tie keeps the earlier category: result names, then
            // user variables, then reserved numbers, then functions. Example: a user variable
            // named "max" followed by "(" is taken as the variable, not the function.
            if (userExpressions[j].Length > longestTermFoundLength)
            {
                if (SubstringBeginsHere(s, startIndex, userExpressions[j]))
                {
                    longestTermFoundLength = userExpressions[j].Length;
                    longestTermFoundIndex = j;
                    longestFoundTermType = 0;
                }
            }
        }

        for (int j = 0; j < userValues.Length; j++)
        {
            if (userValues[j].Length > longestTermFoundLength)
            {
                if (SubstringBeginsHere(s, startIndex, userValues[j]))
                {
                    longestTermFoundLength = userValues[j].Length;
                    longestTermFoundIndex = j;
                    longestFoundTermType = 1;
                }
            }
        }

        for (int j = 0; j < reservedNumericalTerms.Length; j++)
        {
            if (reservedNumericalTerms[j].Length > longestTermFoundLength)
            {
                if (SubstringBeginsHere(s, startIndex, reservedNumericalTerms[j]))
                {
                    longestTermFoundLength = reservedNumericalTerms[j].Length;
                    longestTermFoundIndex = j;
                    longestFoundTermType = 2;
                }
            }
        }

        s.Replace(" ", "");
        for (int j = 0; j < reservedFunctionTerms.Length; j++)
        {
            if (reservedFunctionTerms[j].Length > longestTermFoundLength)
            {
                if (SubstringBeginsHere(s, startIndex, reservedFunctionTerms[j]))
                {
                    longestTermFoundLength = reservedFunctionTerms[j].Length;
                    longestTermFoundIndex = j;
                    longestFoundTermType = 3;
                }
            }
        }

        // The index refers to the array of the last category that improved the match, which is the
        // one recorded in longestFoundTermType.
        if (longestTermFoundIndex != -1)
        {
            switch (longestFoundTermType)
            {
                case 0:
                    return userExpressions[longestTermFoundIndex];
                case 1:
                    return userValues[longestTermFoundIndex];
                case 2:
                    return reservedNumericalTerms[longestTermFoundIndex];
                default:
                    return reservedFunctionTerms[longestTermFoundIndex];
            }
        }

        return "";
    }

    /// <summary>
    /// The search window is exactly term.Length characters from startIndex, so the only possible
    /// hit is at startIndex. Example: "2d6+max(" with term "max" at index 4 returns true; at index
    /// 3 it returns false.
    /// </summary>
    bool SubstringBeginsHere(string str, int startIndex, string term)
    {
        // Stops a term that would run past the end of the string from reaching IndexOf with a
        // window that is out of range.
        if (str.Length < startIndex + term.Length)
        {
            return false;
        }
        return startIndex == str.IndexOf(term, startIndex, term.Length);
    }

    /// <summary>
    /// Prepares the main instance as a top-level, non-nested roll that is flagged as the main
    /// chain.
    /// </summary>
    public static void Prepare(string e, bool displayExpression = true)
    {
        mainInstance.Prepare_Instanced(e, displayExpression, false, null, true);
    }

    /// <summary>
    /// The saved roll's own display setting overrides the usual default of true.
    /// </summary>
    public static void PrepareSavedRoll(int i)
    {
        mainInstance.Prepare_Instanced(DieCollection.savedRolls[i].expression, DieCollection.savedRolls[i].displayExpression, false, null, true);
    }

    /// <summary>
    /// Tokenizes e character by character into components, folds counts and conditions into dice
    /// components, spawns the dice, then prepares any chained remainder. The 500-dice guard can end
    /// it early after clearing everything, before evaluating is set.
    /// </summary>
    public void Prepare_Instanced(string e, bool displayExpression = true, bool isSubExpression = false, DieResult subExpressionContainer = null, bool onMain = false, bool prngOnly = false)
    {
        // Only the main instance starts a fresh list, so nested and chained expressions prepared
        // later share it with their parent.
        if(this == mainInstance)
        {
            activeExpressions = new List<DiceExpression>();
        }
        if(!prngOnly)
        {
            // Registration happens before parsing, so this expression counts toward its own
            // default name: a lone main roll becomes "result1".
            activeExpressions.Add(this);
        }else
        {
            activeTestingExpressions.Add(this);
        }
        expression = e;
        isInstancedSubExpression = isSubExpression;
        displayExpressionWithResults = displayExpression;
        isMainInstanceOrFollowup = onMain;
        isPRNGOnly = prngOnly;

        expressionComponents = new List<DExpressionComponent>();

        randomFunctionSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

        // Text of the token being built; it is flushed to a component when a space, operator or
        // '=' ends it.
        string term = ""; //for a dice value or a minus value or something
        // NONE means no token is in progress; VALUE means digits are being read; DICE means any
        // other run of characters is being read.
        ECT lastComponentType = ECT.NONE;

        // Set once the remaining text belongs to a chained expression; from then on the loop ends
        // after the current character.
        string nextPartOfExpression = "";
        expression = " " + expression + " ";

        resultName = "";
        showResultName = false;
        
        // Square and curly bracket depths; inside either, spaces and operators stay in the current
        // token, so dice conditions remain one DICE term.
        int bracketDepth = 0;
        int setBracketDepth = 0;

        // Parenthesis depth, used to keep commas inside function arguments from splitting the
        // expression and to tag string literals.
        int bracketDepthPerentheses = 0;

        string[] userValues = UserVars.GetActiveUserVars();
        string[] resultNames = GetResultNames(isPRNGOnly);

        int termTypeFound = 0;
        string longestTerm = "";

        for (int i = 0; i < expression.Length; i++)
        {
            char c = expression[i];

            // Known terms are looked for only at top level and only when no token is in progress,
            // so letters inside a dice term such as "d6" are never split.
            if (bracketDepth <= 0 && setBracketDepth <= 0 && lastComponentType == ECT.NONE)
            {
                longestTerm = GetLongestTerm(expression, i, ref userValues, ref resultNames, out termTypeFound);

                if (termTypeFound == 0)
                {
                    DExpressionComponent resultComponent = new DExpressionComponent();
                    resultComponent.componentType = ECT.RESERVED;
                    resultComponent.originalString = longestTerm;
                    resultComponent.isUserExpression = true;
                    resultComponent.componentSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                    expressionComponents.Add(resultComponent);
                    // Advances past the term and continues the same iteration with the character
                    // after it, which the rest of the loop handles normally.
                    i += longestTerm.Length;
                    c = expression[i];
                }
                else if (termTypeFound == 1)
                {
                    DExpressionComponent varComponent = new DExpressionComponent();
                    varComponent.componentType = ECT.RESERVED;
                    varComponent.originalString = longestTerm;
                    varComponent.isUserVariable = true;
                    expressionComponents.Add(varComponent);
                    i += longestTerm.Length;
                    c = expression[i];
                }
                else if (termTypeFound == 2)
                {
                    DExpressionComponent reserveComponent = new DExpressionComponent();
                    reserveComponent.componentType = ECT.RESERVED;
                    reserveComponent.originalString = longestTerm;
                    reserveComponent.isNumericalReservedTerm = true;
                    expressionComponents.Add(reserveComponent);
                    i += longestTerm.Length;
                    c = expression[i];
                }
                else if (termTypeFound == 3)
                {
                    // Looks past spaces for the first non-space character after the function name;
                    // it stays ' ' if only spaces remain.
                    char nextCharWOSpaces = ' ';
                    int checkIndex = i + longestTerm.Length;
                    bool foundNextCharWOSpaces = false;

                    while (!foundNextCharWOSpaces && checkIndex < expression.Length)
                    {
                        nextCharWOSpaces = expression[checkIndex];
                        checkIndex++;
                        if(nextCharWOSpaces != ' ')
                        {
                            foundNextCharWOSpaces = true;
                        }
                    }

                    // Without a following '(', the name is not taken as a function, and its
                    // letters are read as an ordinary dice term.
                    if(nextCharWOSpaces == '(')
                    {
                        DExpressionComponent fnComponent = new DExpressionComponent();
                        fnComponent.componentType = ECT.RESERVED;
                        fnComponent.originalString = longestTerm;
                        expressionComponents.Add(fnComponent);
                        i += longestTerm.Length;
                        c = expression[i];
                    }
                }
            }

            // A string literal runs to the next quote, or to the end of the text when there is
            // none, and becomes one RESERVED component tagged with the current parenthesis depth.
            if (c == '"' && lastComponentType == ECT.NONE)
            {
                int stringValueStart = i + 1;
                int stringValueLength = expression.Length - stringValueStart;

                if(expression.Substring(stringValueStart).Contains("\""))
                {
                    stringValueLength = expression.Substring(stringValueStart).IndexOf("\"");
                }

                term = expression.Substring(stringValueStart, stringValueLength);

                DExpressionComponent stringComponent = new DExpressionComponent();
                stringComponent.componentType = ECT.RESERVED;
                stringComponent.originalString = term;
                stringComponent.isStringValue = true;
                stringComponent.bracketDepth = bracketDepthPerentheses;
                expressionComponents.Add(stringComponent);


                // Jumps past the closing quote; when that lands beyond the end, a space stands in
                // so the current token is still flushed.
                i = stringValueStart + stringValueLength + 1;
                if(i < expression.Length)
                {
                    c = expression[i];
                }else
                {
                    c = ' ';
                }
                term = "";
            }

            // Bracket counts are updated before the '=' and comma checks, so neither character
            // splits anything while inside [ ] or { }.
            if (c == '[')
            {
                bracketDepth++;
            }
            if (c == ']')
            {
                bracketDepth--;
            }
            if (c == '{')
            {
                setBracketDepth++;
            }
            if (c == '}')
            {
                setBracketDepth--;
            }
            if (c == '(')
            {
                bracketDepthPerentheses++;
            }
            if (c == ')')
            {
                bracketDepthPerentheses--;
            }

            if (bracketDepth <= 0 && setBracketDepth <= 0)
            {
                // The first top-level '=' discards everything parsed so far and uses the trimmed
                // text before it as the result name, as in "atk = 1d20+5" giving "atk".
                if(c == '=')
                {
                    if(resultName == "")
                    {
                        expressionComponents = new List<DExpressionComponent>();

                        term = expression.Substring(0, i).Trim();

                        resultName = term;
                        showResultName = true;
                    }
                    else
                    {
                        // A later '=' starts a chained expression. The word just before it, which
                        // may have been stored as a component, is pulled back and placed in front
                        // of the rest: "a = 1d6 b = 2d6" chains "b= 2d6".
                        nextPartOfExpression = expression.Substring(i).Trim();

                        // Pops components until one has text; with one or fewer left, "?" stops
                        // the loop and becomes the chained name.
                        while(term == "")
                        {
                            term = expressionComponents[expressionComponents.Count - 1].originalString;
                            expressionComponents.RemoveAt(expressionComponents.Count - 1);
                            
                            if(expressionComponents.Count <= 1)
                            {
                                term = "?";
                            }
                        }

                        nextPartOfExpression = term + nextPartOfExpression;

                        // Moving i to the end stops the character loop after this iteration.
                        i = expression.Length;
                    }

                    lastComponentType = ECT.NONE;
                    // Turning the '=' into a space lets the space branch below flush whatever
                    // token remains.
                    c = ' ';
                    term = "";
                }

                // A top-level comma outside parentheses sends the rest to a chained expression:
                // "1d6, 2d8" prepares "2d8" as followingExpression.
                if(c == ',' && bracketDepthPerentheses == 0)
                {
                    nextPartOfExpression = expression.Substring(i + 1).Trim();
                    c = ' ';
                }
            }

            if(lastComponentType == ECT.NONE || lastComponentType == ECT.VALUE)
            {
                // A '.' continues a number only once digits have started, so ".5" is not read as a
                // number.
                if (c == '1' || c == '2' || c == '3' || c == '4' || c == '5' || c == '6' || c == '7' || c == '8' || c == '9' || c == '0'
                    || (c == '.' && lastComponentType == ECT.VALUE))
                {
                    lastComponentType = ECT.VALUE;
                    term += c.ToString();
                    continue;
                }else
                {
                    // A non-digit ends the number: "3d6" stores VALUE 3, and the 'd' then starts a
                    // DICE token in this same iteration.
                    if(lastComponentType == ECT.VALUE)
                    {
                        DExpressionComponent addedComponent = new DExpressionComponent();
                        addedComponent.componentType = ECT.VALUE;
                        addedComponent.originalString = term.Trim();
                        addedComponent.numberValue = float.Parse(term);
                        expressionComponents.Add(addedComponent);
                        lastComponentType = ECT.NONE;
                        term = "";
                    }
                }
            }
            

            // At top level every space pushes a component of the current type, even an empty NONE
            // one; those empty placeholders are removed after the loop.
            if(c == ' ')
            {
                if(bracketDepth <= 0 && setBracketDepth <= 0)
                {
                    DExpressionComponent addedComponent = new DExpressionComponent();
                    addedComponent.componentType = lastComponentType;
                    // Example: " 3d6+2 " yields NONE "", VALUE 3, DICE "d6", OPERATOR "+", VALUE
                    // 2, NONE "" at this stage.
                    addedComponent.originalString = term.Trim();
                    if (lastComponentType == ECT.VALUE)
                    {
                        addedComponent.numberValue = float.Parse(term);
                    }
                    expressionComponents.Add(addedComponent);

                    lastComponentType = ECT.NONE;
                    term = "";
                }else
                {
                    term += c.ToString();
                }
            }else if(c == '+' || c == '-' || c == '*' || c == '÷' || c == '×' || c == '/' || c == '^' || c == '(' || c == ')' || c == ',')
            {
                if(bracketDepth <= 0 && setBracketDepth <= 0)
                {
                    // A dice token is flushed before the operator so that both keep their order in
                    // the component list.
                    if(lastComponentType == ECT.DICE)
                    {
                        DExpressionComponent addedComponent = new DExpressionComponent();
                        addedComponent.componentType = ECT.DICE;
                        addedComponent.originalString = term.Trim();

                        expressionComponents.Add(addedComponent);
                        lastComponentType = ECT.NONE;
                        term = "";
                    }

                    DExpressionComponent addedOperator = new DExpressionComponent();
                    addedOperator.componentType = ECT.OPERATOR;
                    addedOperator.originalString = c.ToString();

                    expressionComponents.Add(addedOperator);
                    lastComponentType = ECT.NONE;
                    term = "";
                }
                else
                {
                    // Inside square or curly brackets an operator or comma becomes part of the
                    // dice condition text.
                    term += c.ToString();
                }
            }
            else
            {
                // Any other character, letters and bracket characters included, starts or extends
                // a DICE token.
                lastComponentType = ECT.DICE;
                term += c.ToString();
            }

            if(nextPartOfExpression != "")
            {
                i = expression.Length;
            }
        }

        // The default name uses the list size, which already includes this expression.
        if(resultName == "")
        {
            if(!isPRNGOnly)
            {
                resultName = "result" + activeExpressions.Count.ToString();
            }else
            {
                resultName = "result" + activeTestingExpressions.Count.ToString();
            }
        }

        // Only the main instance resets the per-die-definition usage flags.
        if(this == mainInstance)
        {
            diceSOsUsedInExpression = new bool[DieCollection.diceSOs.Count];
            for (int i = 0; i < diceSOsUsedInExpression.Length; i++)
            {
                diceSOsUsedInExpression[i] = false;
            }
        }

        // Components of a PRNG-only expression are flagged so they can be handled without spawned
        // dice.
        if(isPRNGOnly)
        {
            for (int i = 0; i < expressionComponents.Count; i++)
            {
                expressionComponents[i].isPRNGOnly = true;
            }
        }

        // Text directly after a result name, such as bracketed conditions, is read as a DICE
        // token; it is moved here into that component's roll conditions, parsed with false as the
        // second argument, and the token is removed.
        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if(expressionComponents[i].componentType == ECT.RESERVED && expressionComponents[i].isUserExpression
                && i < expressionComponents.Count - 1)
            {
                if(expressionComponents[i+1].componentType == ECT.DICE)
                {
                    expressionComponents[i].rollConditionsString = expressionComponents[i + 1].originalString;
                    expressionComponents[i].rollConditions = RollCondition.ParseConditions(expressionComponents[i].rollConditionsString, false);
                    expressionComponents.RemoveAt(i + 1);
                }
            }
        }

        // Removes the empty NONE placeholders left by spaces; i is stepped back so the element
        // moved into the freed slot is checked too.
        for(int i = 0; i < expressionComponents.Count; i++)
        {
            if(expressionComponents[i].componentType == ECT.NONE && expressionComponents[i].originalString == "")
            {
                expressionComponents.RemoveAt(i);
                i--;
            }
        }

        //if a value immediately precedes as dice roll, the dice is queued to roll as many times as the value
        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                // A number right before a dice term becomes its count and is removed: after
                // cleanup, "3d6+2" becomes DICE "d6" with count 3, then "+", then VALUE 2. A value
                // of 3.7 rounds to a count of 4.
                if (i > 0 && expressionComponents[i-1].componentType == ECT.VALUE)
                {
                    expressionComponents[i].count = Mathf.RoundToInt(expressionComponents[i-1].numberValue);
                    expressionComponents.RemoveAt(i - 1);
                    i--;
                }
                else if(i > 0 && expressionComponents[i-1].isUserVariable)
                {
                    // A value that is no whole number keeps the count of one.
                    int userCount;
                    expressionComponents[i].count = int.TryParse(UserVars.GetVar(expressionComponents[i - 1].originalString), out userCount) ? userCount : 1;
                    // The variable's name is kept so the count can be traced back to it, as
                    // GetActiveUserValues does.
                    expressionComponents[i].userVariableForCount = expressionComponents[i - 1].originalString;
                    expressionComponents.RemoveAt(i - 1);
                    i--;
                }
                else
                {
                    // A dice term with nothing numeric before it, such as the first term of
                    // "d20+5", rolls once.
                    expressionComponents[i].count = 1;
                }
            }
        }


        // The guard applies only to the main instance of a real roll, and is skipped while the
        // popup background is active, so a Prepare made while that dialogue is open spawns the
        // dice regardless.
        if (this == mainInstance && !PopupDialogue.instance.popupDialogueBG.activeSelf && !isPRNGOnly)
        {
            int totalDice = 0;
            for(int i = 0; i < expressionComponents.Count; i ++)
            {
                if(expressionComponents[i].componentType == ECT.DICE)
                {
                    totalDice += expressionComponents[i].count;
                }
            }

            // Sums counts before zero counts are removed and without nested dice. At 500 or more
            // the roll is cancelled: dice are cleared, a warning shows the original text, and the
            // main chain is emptied before any dice spawn.
            if (totalDice >= 500)
            {
                DieSpawner.ClearDice();
                PopupDialogue.instance.RollWarningPopup(e, displayExpression);
                FullClear();
                return;
            }
        }

        // Separates each die name from its condition text and parses the conditions, this time
        // passing true.
        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                expressionComponents[i].SplitDiceNameFromConditions(DieCollection.instance);
                expressionComponents[i].rollConditions = RollCondition.ParseConditions(expressionComponents[i].rollConditionsString, true);
            }
        }

        // Dice with a count below one, as in "0d6", are dropped entirely rather than spawned.
        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                if (expressionComponents[i].count < 1)
                {
                    expressionComponents.RemoveAt(i);
                    i--;
                }
            }
        }
        

        

        // Only a top-level real roll clears existing dice; nested and chained expressions add to
        // the table.
        if(!isSubExpression && !prngOnly)
        {
            DieSpawner.ClearDice();
        }

        // A top-level roll restarts spawn placement, a nested one spawns just above its container
        // die, and a chained one (nested without a container) continues from where the previous
        // expression stopped.
        if(!isPRNGOnly)
        {
            if (subExpressionContainer == null)
            {
                if (!isSubExpression)
                {
                    SpawnArranger.ResetSpawnPos();
                }
            }
            else
            {
                SpawnArranger.ResetSpawnPos(subExpressionContainer.dieObj.transform.position + Vector3.up);
            }
        }
        // Each dice component spawns its own dice and records them in its measuredDice list, which
        // the counting and evaluation methods read.
        for (int i = 0; i < expressionComponents.Count; i++)
        {
            if (expressionComponents[i].componentType == ECT.DICE)
            {
                expressionComponents[i].SpawnDice(DieCollection.instance, this);
            }
        }

        // Shuffling only swaps positions among the dice spawned here; PRNG-only runs skip it.
        if(!isPRNGOnly)
        {
            ShuffleAllDicePositions();
        }

        ResetExpressionCountVariables(); //verify that rerolls and explosions are only counted once from changing the seed for the display

        // Set only once parsing and spawning are complete; the early return of the 500-dice guard
        // leaves it unchanged.
        evaluating = true;

        // The chained expression is prepared as nested but without a container, inherits the
        // display, main-chain and PRNG flags, and joins the same active list.
        if (nextPartOfExpression != "")
        {
            followingExpression = new DiceExpression();
            followingExpression.Prepare_Instanced(nextPartOfExpression, displayExpressionWithResults, true, null, isMainInstanceOrFollowup, isPRNGOnly);
        }
        else
        {
            followingExpression = null;
        }
    }

    /// <summary>
    /// Gathers this expression's dice and swaps each one's rigidbody position with a randomly
    /// chosen die's, which may be the same die; rotations are left alone and nested dice are not
    /// included.
    /// </summary>
    void ShuffleAllDicePositions()
    {
        List<DieObject> allDice = new List<DieObject>();
        Vector3 switchToPos;

        for(int i = 0; i < expressionComponents.Count; i++)
        {
            if(expressionComponents[i].componentType == ECT.DICE)
            {
                for(int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    allDice.Add(expressionComponents[i].measuredDice[j].dieObj);
                }
            }
        }

        for(int i = 0; i< allDice.Count; i++)
        {
            int randomIndex = UnityEngine.Random.Range(0, allDice.Count);
            switchToPos = allDice[randomIndex].rb.position;
            allDice[randomIndex].rb.position = allDice[i].rb.position;
            allDice[i].rb.position = switchToPos;
        }
    }

    /// <summary>
    /// Text results and their counts form two parallel lists kept at the same length and index;
    /// both are rebuilt on each evaluation.
    /// </summary>
    public List<string> allStringValues = new List<string>();

    public List<int> allStringValueCounts = new List<int>();

    /// <summary>
    /// Shared budget for PRNG-only evaluations; each such call takes one, and at zero or below the
    /// evaluation is refused.
    /// </summary>
    public static int allowedEvaluations = 500;

    /// <summary>
    /// Splits str at commas outside blocks unless commaSplit is false, skips parts equal to any
    /// entry in disregardStrings, and stores the rest. With stacking on, "Hit,Hit,Miss" gives Hit
    /// with count 2 and Miss with count 1.
    /// </summary>
    public void AddStringValue(string str, bool commaSplit = true, List<string> disregardStrings = null)
    {
        string[] subStringsToAdd = RollCondition.BlockAwareStringSplit(str, ',');

        if(!commaSplit)
        {
            subStringsToAdd = new string[]{ str };
        }

        bool validStringValue = true;

        for(int i = 0; i < subStringsToAdd.Length; i++)
        {
            validStringValue = true;


            if(disregardStrings != null)
            {
                for(int j = 0; j < disregardStrings.Count; j++)
                {
                    if(subStringsToAdd[i] == disregardStrings[j])
                    {
                        validStringValue = false;
                    }
                }
            }

            if(validStringValue)
            {
                bool stringAlreadyPresent = false;
                // With stacking off, every occurrence gets its own entry with a count of one.
                if (stackStringValues)
                {
                    for (int j = 0; j < allStringValues.Count; j++)
                    {
                        if (allStringValues[j] == subStringsToAdd[i])
                        {
                            stringAlreadyPresent = true;
                            allStringValueCounts[j]++;
                        }
                    }
                }
                

                if (!stringAlreadyPresent)
                {
                    allStringValues.Add(subStringsToAdd[i]);
                    allStringValueCounts.Add(1);
                }
            }
        }
        
    }

    /// <summary>
    /// Numeric result of the last successful parse; 0 after a failure or when nothing numeric was
    /// found, with expressionNumberSet telling the cases apart.
    /// </summary>
    public double expressionResult_Number = 0;
    public bool expressionNumberSet = false;

    /// <summary>
    /// Set at the start of each Evaluate_Instanced, so it names whichever expression, main, nested
    /// or chained, began evaluating last.
    /// </summary>
    public static DiceExpression currentEvaluatingInstance;

    public static bool stackStringValues = true;

    public static string Evaluate()
    {
        return mainInstance.Evaluate_Instanced();
    }

    /// <summary>
    /// Rebuilds the math string from the components, parses it, gathers text results from literals
    /// and dice, and returns the display text. Chained expressions are evaluated in turn and their
    /// text is added after a newline.
    /// </summary>
    public string Evaluate_Instanced()
    {
        if(!evaluating)
        {
            return "Not Evaluating a roll...?";
        }

        currentEvaluatingInstance = this;

        if(isPRNGOnly)
        {
            // When the budget runs out, a marker text result is added and "" is returned without
            // parsing anything.
            allowedEvaluations--;

            if(allowedEvaluations <= 0)
            {
                allStringValues.Add("EXCESS:EVALUATIONS");
                allStringValueCounts.Add(1);
                expressionNumberSet = false;
                return "";
            }
        }

        // Blanks every active result first, so a name looked up before its own expression is
        // evaluated again reads "?".
        if(this == mainInstance)
        {
            for(int i = 0; i < activeExpressions.Count; i++)
            {
                activeExpressions[i].resultValue = "?";
            }
        }
        
        string expressionString_noValues = "";

        if(!isPRNGOnly)
        {
            // Dice components whose dice are all gone are removed; i is stepped back so no
            // component is skipped.
            for (int i = 0; i < expressionComponents.Count; i++)
            {
                if (expressionComponents[i].componentType == ECT.DICE)
                {
                    if (expressionComponents[i].AllDiceNull())
                    {
                        expressionComponents.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
        

        string expressionString_withValues = "";
        string expressionToolTipString = "";

        bool hasNumeralOrDice = false;
        bool currentComponentExpressed = false;


        if (showResultName)
        {
            expressionString_noValues = resultName + " = ";
        }
        
        for (int i = 0; i < expressionComponents.Count; i++)
        {
            // Conditions are updated first, so the component strings below reflect the current
            // dice values.
            expressionComponents[i].ConditionUpdate();

            // The math string feeds the parser, while GetComponentStringForDisplay supplies the
            // readable text; the out flag says whether this component contributed something
            // numeric.
            string componentDisplayString = expressionComponents[i].GetComponentStringForMathExpression(out currentComponentExpressed, this);

            expressionString_withValues += componentDisplayString;
            
            if(showPoolValues)
            {
                if(showExpressionColours)
                {
                    expressionToolTipString += expressionComponents[i].HTMLCol();
                }
                
                expressionToolTipString += componentDisplayString;
                
                if(showExpressionColours)
                {
                    expressionToolTipString += "</color>";
                }
            }

            expressionString_noValues += expressionComponents[i].GetComponentStringForDisplay();

            if (i < expressionComponents.Count - 1)
            {
                expressionString_noValues += " ";
            }

            // The parser runs only when at least one component is numeric: a value, a reserved
            // number, a user variable, or a component that reports it was expressed. A roll of
            // text-faced dice alone skips parsing.
            if(currentComponentExpressed)
            {
                hasNumeralOrDice = true;
            }
            if (expressionComponents[i].componentType == ECT.VALUE)
            {
                hasNumeralOrDice = true;
            }

            if(expressionComponents[i].componentType == ECT.RESERVED && expressionComponents[i].isNumericalReservedTerm)
            {
                hasNumeralOrDice = true;
            }

            if(expressionComponents[i].componentType == ECT.RESERVED && expressionComponents[i].isUserVariable)
            {
                hasNumeralOrDice = true;
            }

            if (expressionComponents[i].componentType == ECT.RESERVED && expressionComponents[i].isUserExpression)
            {
                if(currentComponentExpressed)
                {
                    hasNumeralOrDice = true;
                }
            }
        }

        if(expressionString_noValues.Contains("<br>"))
        {
            // Wraps the angle brackets in rich-text noparse tags, so a typed "<br>" shows as text
            // instead of breaking the line.
            expressionString_noValues = expressionString_noValues.Replace("<br>", "<noparse><</noparse>br<noparse>></noparse>");
        }

        if(!displayExpressionWithResults)
        {
            expressionString_noValues = "";
        }

        // Nothing at all produced a math string, so there is no result to show.
        if (expressionString_withValues == "")
        {
            return "Bad dice expression";
        }

        string result = "";
        expressionResult_Number = 0;
        // Speech and text state is reset before parsing so a failure leaves nothing from the
        // previous roll to speak.
        speakingNumberFound = false;
        expressionNumberSet = false;

        allStringValues = new List<string>();
        allStringValueCounts = new List<int>();

        if (hasNumeralOrDice)
        {
            try
            {
                // Seeding the parser with this expression's seed keeps random functions steady
                // between re-evaluations of the same roll.
                ExpressionParser parser = new ExpressionParser(randomFunctionSeed);

                Expression expressionResult = parser.EvaluateExpression(expressionString_withValues);

                expressionResult_Number = expressionResult.Value;
                result = expressionResult_Number.ToString();
                expressionNumberSet = true;
                speakingNumberFound = true;
                speakingNumberResult = expressionResult_Number;
            }
            catch (Exception e)
            {
                expressionResult_Number = 0;
                result = "<color=white>[Parse Error: <i>" + e.Message + "</i>]</color>";
            }

            
        }

        expressionString_noValues += " = ";

        // In result-only mode the expression text built above is thrown away, keeping the typed
        // name if there was one.
        if (!displayExpressionWithResults)
        {
            if(showResultName)
            {
                expressionString_noValues = resultName + " = ";
            }else
            {
                expressionString_noValues = "";
            }
        }

        expressionString_noValues += result;

        // Stored after the name and "=" have been handled, so lookups by name get only the result
        // text.
        resultValue = result;
        

        //handle string values
        for (int i = 0; i < expressionComponents.Count; i++)
        {
            // Components that turn numbers into text add each number, spelled out in words or as
            // digits, without comma splitting.
            if(expressionComponents[i].numbersToText)
            {
                for(int j = 0; j < expressionComponents[i].numbersToMakeText.Count; j++)
                {
                    if(expressionComponents[i].numbersToText_asWords)
                    {
                        AddStringValue(DieSpeaker.NumberToWords(expressionComponents[i].numbersToMakeText[j]), false);
                    }else
                    {
                        AddStringValue(expressionComponents[i].numbersToMakeText[j].ToString(), false);
                    }
                    
                }
            }
            
            // Only string literals outside parentheses become text results; those inside function
            // arguments do not.
            if(expressionComponents[i].isStringValue && expressionComponents[i].bracketDepth == 0)
            {
                AddStringValue(expressionComponents[i].originalString, false);
            }
            if(expressionComponents[i].measuredDice != null)
            {
                List<string> disregardStringValues = new List<string>();
                // Each Drop condition that drops strings replaces the list, so the last such
                // condition decides which text faces are ignored.
                for(int j = 0; j < expressionComponents[i].rollConditions.Count; j++)
                {
                    if (expressionComponents[i].rollConditions[j].conditionType == RollConditionType.Drop)
                    {
                        if(((RollCondition_Drop)expressionComponents[i].rollConditions[j]).dropString)
                        {
                            disregardStringValues = ((RollCondition_Drop)expressionComponents[i].rollConditions[j]).droppedStringValues;
                        }
                        
                    }
                }
                

                for (int j = 0; j < expressionComponents[i].measuredDice.Count; j++)
                {
                    if (expressionComponents[i].measuredDice[j].faceValueType == FaceValueType.String)
                    {
                        // Dice holding a nested expression skip their own face text; the nested
                        // expression's text results are merged below instead.
                        if (expressionComponents[i].measuredDice[j].currentStringValue != "" && !expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                        {
                            AddStringValue(expressionComponents[i].measuredDice[j].currentStringValue, true, disregardStringValues);
                        }
                    }

                    // Nested counts are added rather than incremented, so a nested "Hit ×2" plus a
                    // local "Hit" gives Hit ×3.
                    if (expressionComponents[i].measuredDice[j].evaluatingSubExpression)
                    {
                        for(int k = 0; k < expressionComponents[i].measuredDice[j].diceExpression.allStringValues.Count; k++)
                        {
                            bool stringAlreadyPresent = false;
                            if(stackStringValues)
                            {
                                for (int l = 0; l < allStringValues.Count; l++)
                                {
                                    if (allStringValues[l] == expressionComponents[i].measuredDice[j].diceExpression.allStringValues[k])
                                    {
                                        stringAlreadyPresent = true;
                                        allStringValueCounts[l] += expressionComponents[i].measuredDice[j].diceExpression.allStringValueCounts[k];
                                    }
                                }
                            }
                            

                            if(!stringAlreadyPresent)
                            {
                                allStringValues.Add(expressionComponents[i].measuredDice[j].diceExpression.allStringValues[k]);
                                allStringValueCounts.Add(expressionComponents[i].measuredDice[j].diceExpression.allStringValueCounts[k]);
                            }
                        }
                    }
                }
            }
        }

        if (allStringValues.Count > 0)
        {
            string stringValueExpressionString = StringValuesText();

            // A comma separates the text results from the number only when a number was looked
            // for.
            if(hasNumeralOrDice)
            {
                expressionString_noValues += ",";
            }
            
            expressionString_noValues += stringValueExpressionString;
        }

        if(showPoolValues)
        {
            expressionString_noValues += "\n" + expressionToolTipString;
        }

        // Each count condition of each dice component adds its text, coloured to match its
        // component when colours are on.
        if(showDetailedCounts)
        {
            expressionString_noValues += "\n";
            for(int i = 0; i < expressionComponents.Count; i++)
            {
                if(expressionComponents[i].componentType == ECT.DICE)
                {
                    for(int j = 0; j < expressionComponents[i].rollConditions.Count; j++)
                    {
                        if(expressionComponents[i].rollConditions[j].conditionType == RollConditionType.Count)
                        {
                            if(showExpressionColours)
                            {
                                expressionString_noValues += expressionComponents[i].HTMLCol();
                            }
                            expressionString_noValues += ((RollCondition_Count)expressionComponents[i].rollConditions[j]).GetCountAsString();
                            
                            if(showExpressionColours)
                            {
                                expressionString_noValues += "</color>";
                            }
                        }
                    }
                }
            }
        }


        if(followingExpression != null)
        {
            expressionString_noValues += "\n" + followingExpression.Evaluate_Instanced();
        }

        return expressionString_noValues;
    }

    /// <summary>
    /// The text values as a result shows them after its number, e.g. " A×2, Hit ×3".
    /// </summary>
    public string StringValuesText()
    {
        string stringValueExpressionString = "";

        for(int i = 0; i < allStringValues.Count; i++)
        {
            stringValueExpressionString += " " + allStringValues[i];

            // Only counts above one are shown; single-character values get "×" attached directly
            // and longer ones get a space first, so a lone "Miss" with count 1 shows as " Miss".
            if (allStringValueCounts[i] > 1)
            {
                if (allStringValues[i].Length > 1)
                {
                    stringValueExpressionString += " ";
                }
                stringValueExpressionString += "×" + allStringValueCounts[i];
            }

            

            // Entries are joined by commas, with none after the last.
            if (i < allStringValues.Count - 1)
            {
                stringValueExpressionString += ",";
            }
        }

        return stringValueExpressionString;
    }

    /// <summary>
    /// Queues the text values after what is being said, joined by "and".
    /// </summary>
    public void SpeakStringValues()
    {
        // A count above one is spoken first, then the value with spaces turned into underscores;
        // "and" is queued after every entry except the last.
        for(int i = 0; i < allStringValues.Count; i ++)
        {
            if(allStringValueCounts[i] > 1)
            {
                DieSpeaker.instance.Say(DieSpeaker.NumberToSpeech(allStringValueCounts[i]) + allStringValues[i].Replace(' ', '_'), false, "stringvalue");
            }else
            {
                DieSpeaker.instance.Say(allStringValues[i].Replace(' ', '_'), false, "stringvalue");
            }
            
            if(i <= allStringValues.Count - 2)
            {
                DieSpeaker.instance.Say("and", false);
            }
        }
    }

    /// <summary>
    /// Set only by a successful parse in Evaluate_Instanced, so a failed or text-only roll speaks
    /// just its text results.
    /// </summary>
    bool speakingNumberFound = false;
    double speakingNumberResult = 0;
    /// <summary>
    /// Speaks this result and then the chain's, numbering each one. It stays silent when speaking
    /// is off or there is neither a number nor text.
    /// </summary>
    public void SpeakResultNow(int resultNumber = 1)
    {
        if(!DieSpeaker.speakResults)
        {
            return;
        }
        
        if(!speakingNumberFound && allStringValues.Count == 0)
        {
            return;
        }

        // The main instance announces its number only when a chain follows, passing true as the
        // second argument to Say; chained and nested ones always announce theirs.
        if(followingExpression != null && this == mainInstance)
        {
            DieSpeaker.instance.Say("result " + DieSpeaker.NumberToSpeech(resultNumber) +" is ", true);
        }

        if (this != mainInstance)
        {
            DieSpeaker.instance.Say("result " + DieSpeaker.NumberToSpeech(resultNumber) + " is ", false);
        }


        if (speakingNumberFound)
        {
            // True is passed here only for a main instance without a chain, which has not
            // announced itself.
            DieSpeaker.instance.Say(DieSpeaker.NumberToSpeech(speakingNumberResult), this == mainInstance && followingExpression == null);
        }

        if (allStringValues.Count > 0)
        {
            if(speakingNumberFound)
            {
                DieSpeaker.instance.Say("and", false);
            }

            SpeakStringValues();
            
        }

        // Numbers continue down the chain: result one, result two, and so on.
        if(followingExpression != null)
        {
            followingExpression.SpeakResultNow(resultNumber+1);
        }
    }

    /// <summary>
    /// Component kinds produced by the tokenizer; NONE marks both "no token in progress" and the
    /// empty placeholders removed after parsing.
    /// </summary>
    public enum ECT
    {
        NONE,
        DICE,
        VALUE,
        OPERATOR,
        RESERVED,
        USER_VARIABLE,
    }
}
