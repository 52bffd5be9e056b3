/*
 * Turns the condition suffix of a dice expression into a list of RollCondition objects, and
 * renders each one back as text through its subclass. ParseConditions walks the text one character
 * at a time as a small state machine. While idle, a selector character appends a new condition of
 * the matching subclass; in each typed state the following characters fill that condition's fields
 * until one doesn't fit, and then the index steps back so the same character is read again as a
 * possible selector. Brace blocks are cut out with GetStringBlock, broken into entries with
 * BlockAwareStringSplit, and numbers are read with GetNumericalStringBlock. Redefine conditions
 * find or build a die through DExpressionComponent, DiceBrowser and DieCollection, and
 * GetDisplayString depends on conditionType matching the subclass the parser created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base type for every parsed condition: the parser creates the subclass named after each condition
/// type, and the base holds only the type tag.
/// </summary>
public class RollCondition
{
    /// <summary>
    /// Must agree with the object's runtime subclass, since GetDisplayString casts on it and a
    /// mismatch throws InvalidCastException. ParseConditions sets it right after constructing each
    /// condition.
    /// </summary>
    public RollConditionType conditionType;
    /// <summary>
    /// Picks the subclass by conditionType and calls that subclass's own GetDisplayString through
    /// an explicit cast. Unknown, or any type without a branch here, gives "?". A new condition
    /// type needs a branch here as well as a selector and a parameter block in ParseConditions.
    /// </summary>
    public string GetDisplayString()
    {
        if(conditionType == RollConditionType.Explosion)
        {
            return ((RollCondition_Explosion)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.DropHighest)
        {
            return ((RollCondition_DropHighest)this).GetDisplayString();
        }
        if (conditionType == RollConditionType.DropLowest)
        {
            return ((RollCondition_DropLowest)this).GetDisplayString();
        }
        if (conditionType == RollConditionType.Drop)
        {
            return ((RollCondition_Drop)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.Cap)
        {
            return ((RollCondition_Cap)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.NoRepeat)
        {
            return ((RollCondition_NoRepeat)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.Count)
        {
            return ((RollCondition_Count)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.ValueReplace)
        {
            return ((RollCondition_ValueReplace)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.Reroll)
        {
            return ((RollCondition_Reroll)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.Keep)
        {
            return ((RollCondition_Keep)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.Paint)
        {
            return ((RollCondition_Paint)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.Scale)
        {
            return ((RollCondition_Scale)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.Text)
        {
            return ((RollCondition_Text)this).GetDisplayString();
        }
        if(conditionType == RollConditionType.Redefine)
        {
            return ((RollCondition_Redefine)this).GetDisplayString();
        }
        return "?";
    }

    /// <summary>
    /// Reads c left to right and returns the conditions in the order their selector characters
    /// appear; an empty string gives an empty list. Letters are compared upper-cased, so "h2"
    /// equals "H2". When isDicePool is false, the selectors '!', 'U', 'R', 'P' and 'S' are not
    /// recognised, and those characters are skipped like any other unmatched character, so "R{1}"
    /// then yields no condition at all.
    /// </summary>
    public static List<RollCondition> ParseConditions(string c, bool isDicePool)
    {
        List<RollCondition> returnValue = new List<RollCondition>();

        // parsingType is the state: Unknown while looking for a selector, otherwise the type whose
        // parameters are being read into the last element of returnValue.
        RollConditionType parsingType = RollConditionType.Unknown;
        for (int i = 0; i < c.Length; i++)
        {
            char cUpper = Char.ToUpper(c[i]);
            // cur is taken before any Add in this pass, so in the selector branch the new
            // condition lands at cur + 1, while in the parameter branch cur is the condition being
            // filled.
            int cur = returnValue.Count - 1;

            // Each selector appends its condition at once, even if no usable parameters follow, so
            // "D3" still yields a Drop condition with nothing set. No character matches two
            // selectors, so at most one block below runs; digits, braces and other characters
            // match none and are passed over.
            if (parsingType == RollConditionType.Unknown) //Figure out what type of effect we're dealing with
            {
                // Only creates the explosion with its default fields. Any further '!' directly
                // after it is read in explosion mode, where it changes the mode instead of
                // creating a second condition.
                if (cUpper == '!' && isDicePool == true)
                {
                    parsingType = RollConditionType.Explosion;
                    returnValue.Add(new RollCondition_Explosion());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'H')
                {
                    parsingType = RollConditionType.DropHighest;
                    returnValue.Add(new RollCondition_DropHighest());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'L')
                {
                    parsingType = RollConditionType.DropLowest;
                    returnValue.Add(new RollCondition_DropLowest());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'D')
                {
                    parsingType = RollConditionType.Drop;
                    returnValue.Add(new RollCondition_Drop());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'C')
                {
                    parsingType = RollConditionType.Cap;
                    returnValue.Add(new RollCondition_Cap());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'U' && isDicePool == true)
                {
                    parsingType = RollConditionType.NoRepeat;
                    returnValue.Add(new RollCondition_NoRepeat());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == '#')
                {
                    parsingType = RollConditionType.Count;
                    returnValue.Add(new RollCondition_Count());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'V')
                {
                    parsingType = RollConditionType.ValueReplace;
                    returnValue.Add(new RollCondition_ValueReplace());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'R' && isDicePool == true)
                {
                    parsingType = RollConditionType.Reroll;
                    returnValue.Add(new RollCondition_Reroll());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'K')
                {
                    parsingType = RollConditionType.Keep;
                    returnValue.Add(new RollCondition_Keep());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'P' && isDicePool == true)
                {
                    parsingType = RollConditionType.Paint;
                    returnValue.Add(new RollCondition_Paint());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'S' && isDicePool == true)
                {
                    parsingType = RollConditionType.Scale;
                    returnValue.Add(new RollCondition_Scale());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == 'T')
                {
                    parsingType = RollConditionType.Text;
                    returnValue.Add(new RollCondition_Text());
                    returnValue[cur + 1].conditionType = parsingType;
                }
                if (cUpper == '_')
                {
                    parsingType = RollConditionType.Redefine;
                    returnValue.Add(new RollCondition_Redefine());
                    returnValue[cur + 1].conditionType = parsingType;
                }
            }
            else //We're now looking for specific pieces of information
            {
                // These type blocks are separate ifs, not else-ifs, which works because a block
                // only ever switches parsingType back to Unknown and no later block tests Unknown.
                // A block that can't use the current character decrements i and returns to
                // Unknown, so the loop's i++ presents that same character again as a possible
                // selector. With isDicePool true, in "!H1" the H ends the explosion and starts a
                // DropHighest with a count of 1.
                if(parsingType == RollConditionType.Explosion)
                {
                    bool foundCondition = false;
                    // Further '!' marks cycle the mode: "!!" sets explodeOnlyOnce, "!!!" replaces
                    // it with reductiveExplosion, and any more '!' keep reductiveExplosion set
                    // with explodeOnlyOnce cleared.
                    if(cUpper == '!') //Explode dice now explode on max value
                    {
                        if(((RollCondition_Explosion)returnValue[cur]).explodeOnlyOnce || ((RollCondition_Explosion)returnValue[cur]).reductiveExplosion)
                        {
                            ((RollCondition_Explosion)returnValue[cur]).reductiveExplosion = true;
                            ((RollCondition_Explosion)returnValue[cur]).explodeOnlyOnce = false;
                        }
                        else
                        {
                            ((RollCondition_Explosion)returnValue[cur]).explodeOnlyOnce = true;
                        }
                        foundCondition = true;
                    }
                    // The explosion run continues until a character isn't recognised, so '.', '!'
                    // marks, a block and a dice count may come in any order, as in "!.!{6}2".
                    if(cUpper == '.') //keepExplodedDice becomes true, exploded dice persist
                    {
                        ((RollCondition_Explosion)returnValue[cur]).keepExplodedDice = true;
                        foundCondition = true;
                    }
                    if (cUpper == '{') //Gets the contents of the brackets, and work out what value or range of values is needed to trigger an explosion.
                    {
                        // GetStringBlock returns the text between this '{' and its matching '}',
                        // nested braces included, without either brace; with no closing '}' it
                        // returns the rest of the string.
                        string insideBrackets = GetStringBlock(c, i + 1);
                        // Parentheses count as blocks here as well as square brackets, so commas
                        // inside a pattern or a sub-expression don't split the list:
                        // "(1,6)=[d4],6" gives the two entries "(1,6)=[d4]" and "6".
                        char[] blockOpen = new char[] { '[', '(' };
                        char[] blockClose = new char[] { ']', ')' };
                        string[] explodingValueStrings = BlockAwareStringSplit(insideBrackets, ',', blockOpen, blockClose);

                        ((RollCondition_Explosion)returnValue[cur]).explodingValuesSet = true;
                        ((RollCondition_Explosion)returnValue[cur]).explodingValues = new List<RollCondition_Explosion.ExplosionValuePairing>();
                        // The value list was just recreated, so a second block in the same
                        // explosion run replaces the entries of an earlier one rather than adding
                        // to them.
                        for (int bracketIndex = 0; bracketIndex < explodingValueStrings.Length; bracketIndex++) //Move on until we hit a close condition
                        {
                            int parseInt = 0;
                            RollCondition_Explosion.ExplosionValuePairing addedPairing = new RollCondition_Explosion.ExplosionValuePairing();
                            bool isValidExplosionString = false;
                            // The split on '=' treats only square brackets as blocks. The first
                            // piece is the trigger and the second, if present, a sub-expression;
                            // any pieces after a further top-level '=' are ignored.
                            string[] valueSubExpPair = BlockAwareStringSplit(explodingValueStrings[bracketIndex], '=');
                            // Empty entries are skipped, as in the other blocks.
                            if (valueSubExpPair.Length < 1 || valueSubExpPair[0].Trim().Length < 1)
                            {
                                continue;
                            }
                            valueSubExpPair[0] = valueSubExpPair[0].Trim();
                            // Triggers are tried in order: plain integer, '<' or '>' followed by
                            // an integer, a parenthesised pattern, and otherwise the trimmed text
                            // as it stands. So "<3" becomes a less-than-3 trigger, while "<x" is
                            // kept as the literal text "<x".
                            if (Int32.TryParse(valueSubExpPair[0], out parseInt)) //to detect pure integer numbers into the set
                            {
                                addedPairing.explodingValueIsNumber = true;
                                addedPairing.explodingValue = parseInt;
                                isValidExplosionString = true;
                            }
                            else if(valueSubExpPair[0][0] == '<' && Int32.TryParse(valueSubExpPair[0].Substring(1), out parseInt)) //to detect values under the stated number, first character must be a "<"
                            {
                                addedPairing.explodingValueIsNumber = true;
                                addedPairing.explodingValue = parseInt;
                                addedPairing.explodeOnLessThan = true;
                                isValidExplosionString = true;
                            }
                            else if (valueSubExpPair[0][0] == '>' && Int32.TryParse(valueSubExpPair[0].Substring(1), out parseInt)) //to detect values over the stated number, first character must be a ">"
                            {
                                addedPairing.explodingValueIsNumber = true;
                                addedPairing.explodingValue = parseInt;
                                addedPairing.explodeOnGreaterThan = true;
                                isValidExplosionString = true;
                            }
                            else if(valueSubExpPair[0][0] == '(' && valueSubExpPair[0].Substring(valueSubExpPair[0].Trim().Length-1) == ")") //Pattern pair condition set, used to trigger on rolling A value and then B, or A value then B value...
                            {
                                addedPairing.explodingValueIsNumber = false;
                                // Substring(1, Length - 2) removes exactly the outer parentheses;
                                // the inner terms are split on commas with square brackets as the
                                // only blocks.
                                string[] addedPatternTerms = BlockAwareStringSplit(valueSubExpPair[0].Substring(1, valueSubExpPair[0].Length - 2), ',');
                                for (int i2 = 0; i2 < addedPatternTerms.Length; i2++)
                                {
                                    addedPatternTerms[i2] = addedPatternTerms[i2].Trim();
                                    if (addedPatternTerms[i2].Length < 1)
                                    {
                                        continue;
                                    }
                                    addedPairing.explodingPattern.Add(new RollCondition_Explosion.ExplosionValuePairing());
                                    if (Int32.TryParse(addedPatternTerms[i2], out parseInt)) //to detect pure integer numbers into the set
                                    {
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count-1].explodingValueIsNumber = true;
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count-1].explodingValue = parseInt;
                                    }
                                    else if (addedPatternTerms[i2][0] == '<' && Int32.TryParse(addedPatternTerms[i2].Substring(1), out parseInt)) //to detect values under the stated number, first character must be a "<"
                                    {
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count-1].explodingValueIsNumber = true;
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count-1].explodingValue = parseInt;
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count-1].explodeOnLessThan = true;
                                    }
                                    else if (addedPatternTerms[i2][0] == '>' && Int32.TryParse(addedPatternTerms[i2].Substring(1), out parseInt)) //to detect values over the stated number, first character must be a ">"
                                    {
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count - 1].explodingValueIsNumber = true;
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count-1].explodingValue = parseInt;
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count-1].explodeOnGreaterThan = true;
                                    }
                                    else
                                    {
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count-1].explodingValueIsNumber = false;
                                        addedPairing.explodingPattern[addedPairing.explodingPattern.Count-1].explodingStringValue = addedPatternTerms[i2];
                                    }
                                }
                                isValidExplosionString = true;
                            }
                            else //It's a string, add the string to the array of values
                            {
                                addedPairing.explodingValueIsNumber = false;
                                addedPairing.explodingStringValue = valueSubExpPair[0];
                                isValidExplosionString = true;
                            }
                            // Only a sub-expression wrapped in square brackets is kept, with the
                            // brackets removed: "6=[1d4]" stores "1d4", while "6=1d4" keeps the
                            // trigger 6 and sets no sub-expression.
                            if(valueSubExpPair.Length > 1) //Handle sub expression addition
                            {
                                valueSubExpPair[1] = valueSubExpPair[1].Trim();
                                if (valueSubExpPair[1].Length > 0 && valueSubExpPair[1][0] == '[' && valueSubExpPair[1][valueSubExpPair[1].Length - 1] == ']')
                                {
                                    addedPairing.subExpressionSet = true;
                                    addedPairing.explodingSubExpression = valueSubExpPair[1].Substring(1, valueSubExpPair[1].Length - 2);
                                }
                            }
                            if(isValidExplosionString == true)
                            {
                                ((RollCondition_Explosion)returnValue[cur]).explodingValues.Add(addedPairing);
                            }
                        }
                        if (((RollCondition_Explosion)returnValue[cur]).explodingValues.Count == 0) //if we didn't find anything to trigger an explosion on in our explicit condition, just revert to the default
                        {
                            ((RollCondition_Explosion)returnValue[cur]).explodingValuesSet = false;
                        }
                        // i is at the '{', so adding the block length plus one leaves it on the
                        // closing '}', which the loop's i++ then steps past. For "!{6}" with '{'
                        // at index 1, the block is "6" and i becomes 2. With no closing brace, i
                        // reaches c.Length and parsing ends. The other block handlers below
                        // advance i the same way.
                        i += insideBrackets.Length + 1;
                        foundCondition = true;
                    }
                    if (foundCondition == false) //if we haven't found a condition, check if we're looking for a new dice count
                    {
                        // A run of digits sets how many new dice each explosion adds, so "!3"
                        // gives 3, and i moves to the run's last digit. A zero, or a run too long
                        // for Int32 (TryParse then yields 0), leaves newDicePerExplosion
                        // unchanged.
                        if (cUpper == '1' || cUpper == '2' || cUpper == '3' || cUpper == '4' || cUpper == '5' || cUpper == '6' || cUpper == '7'
                        || cUpper == '8' || cUpper == '9' || cUpper == '0')
                        {
                            string firstNumString = GetNumericalStringBlock(c, i, false);
                            int newDiceVal = 1;
                            Int32.TryParse(firstNumString, out newDiceVal);
                            if (newDiceVal > 0)
                            {
                                ((RollCondition_Explosion)returnValue[cur]).newDicePerExplosion = newDiceVal;
                            }
                            i += (firstNumString.Length - 1);
                            foundCondition = true;
                        }
                    }
                    if(foundCondition == false) //Default fallback
                    {
                        i--;
                        parsingType = RollConditionType.Unknown; //If we didn't find it, move onto the next term
                    }
                }
                // A count is read straight after the letter; with no digits TryParse fails with 0,
                // so "H" alone drops one die. i is stepped back in every case, and the digits are
                // then revisited in Unknown mode, where they match no selector and are passed
                // over.
                if(parsingType == RollConditionType.DropHighest || parsingType == RollConditionType.DropLowest)
                {
                    string firstNumString = GetNumericalStringBlock(c, i, false);
                    int dropCount = 1;
                    Int32.TryParse(firstNumString, out dropCount);
                    // Covers both a missing number and an explicit 0.
                    if(dropCount < 1)
                    {
                        dropCount = 1;
                    }
                    if(parsingType == RollConditionType.DropHighest)
                    {
                        ((RollCondition_DropHighest)returnValue[cur]).dropCount = dropCount;
                    }
                    else
                    {
                        ((RollCondition_DropLowest)returnValue[cur]).dropCount = dropCount;
                    }
                    i--;
                    parsingType = RollConditionType.Unknown;
                }
                if (parsingType == RollConditionType.NoRepeat)
                {
                    bool foundCondition = false;
                    // Each block entry that parses as an integer goes to blockRerollValues, and
                    // anything else goes to blockRerollStringValues. Entries are not trimmed here,
                    // but Int32.TryParse still accepts surrounding white space, so " 3" is stored
                    // as 3 while a text entry keeps its spaces. A 'U' not followed by '{' adds no
                    // entries from the text.
                    if (cUpper == '{')
                    {
                        string insideBrackets = GetStringBlock(c, i + 1);
                        string[] noRepeatValueStrings = BlockAwareStringSplit(insideBrackets, ',');
                        int parseInt = 0;
                        for (int j = 0; j < noRepeatValueStrings.Length; j++)
                        {
                            if(Int32.TryParse(noRepeatValueStrings[j], out parseInt))
                            {
                                ((RollCondition_NoRepeat)returnValue[cur]).blockRerollValues.Add(parseInt);
                            }
                            else
                            {
                                ((RollCondition_NoRepeat)returnValue[cur]).blockRerollStringValues.Add(noRepeatValueStrings[j]);
                            }
                        }
                        i += insideBrackets.Length + 1;
                        foundCondition = true;
                    }
                    if (foundCondition == false)
                    {
                        i--;
                        parsingType = RollConditionType.Unknown;
                    }
                }
                // Drop entries are trimmed and blanks skipped. '<N' and '>N' each set a single
                // threshold, so a later "<3" overwrites an earlier "<2"; plain integers accumulate
                // in dropEqualToValues. Anything else, including '<' or '>' without an integer
                // after it, goes to droppedStringValues with dropString raised. "D{1,<3,x}" gives
                // equal-to 1, less-than 3 and the text x.
                if(parsingType == RollConditionType.Drop)
                {
                    bool foundCondition = false;
                    if(cUpper == '{')
                    {
                        string insideBrackets = GetStringBlock(c, i + 1);
                        string[] dropStrings = BlockAwareStringSplit(insideBrackets, ',');
                        for (int j = 0; j < dropStrings.Length; j++)
                        {
                            dropStrings[j] = dropStrings[j].Trim();
                            if(dropStrings[j].Length >= 1)
                            {
                                int parseVariable = 0;
                                bool isStringEntry = false;
                                if(dropStrings[j][0] == '<')
                                {
                                    if(Int32.TryParse(dropStrings[j].Substring(1), out parseVariable))
                                    {
                                        ((RollCondition_Drop)returnValue[cur]).dropLessThan = true;
                                        ((RollCondition_Drop)returnValue[cur]).dropLessThanValue = parseVariable;
                                    }
                                    else
                                    {
                                        isStringEntry = true;
                                    }
                                }
                                else if (dropStrings[j][0] == '>')
                                {
                                    if (Int32.TryParse(dropStrings[j].Substring(1), out parseVariable))
                                    {
                                        ((RollCondition_Drop)returnValue[cur]).dropGreaterThan = true;
                                        ((RollCondition_Drop)returnValue[cur]).dropGreaterThanValue = parseVariable;
                                    }
                                    else
                                    {
                                        isStringEntry = true;
                                    }
                                }
                                else if(Int32.TryParse(dropStrings[j], out parseVariable))
                                {
                                    ((RollCondition_Drop)returnValue[cur]).dropEqualTo = true;
                                    ((RollCondition_Drop)returnValue[cur]).dropEqualToValues.Add(parseVariable);
                                }
                                else
                                {
                                    isStringEntry = true;
                                }
                                if(isStringEntry == true)
                                {
                                    ((RollCondition_Drop)returnValue[cur]).dropString = true;
                                    ((RollCondition_Drop)returnValue[cur]).droppedStringValues.Add(dropStrings[j]);
                                }
                            }
                        }
                        i += insideBrackets.Length + 1;
                        foundCondition = true;
                    }
                    if(foundCondition == false)
                    {
                        i--;
                        parsingType = RollConditionType.Unknown;
                    }
                }
                // One Cap run accepts any number of '<N' and '>N' parts, so "C<2>5" sets both
                // bounds, and later parts of the same kind overwrite earlier ones. Negative
                // numbers are allowed. When the number parses, i moves onto its last character;
                // when it doesn't, the '<' or '>' is still consumed, that bound stays untouched
                // and the run goes on.
                if(parsingType == RollConditionType.Cap)
                {
                    bool foundCondition = false;
                    if(cUpper == '<')
                    {
                        string firstNumString = GetNumericalStringBlock(c, i + 1, true);
                        int parseInt = 0;
                        if (Int32.TryParse(firstNumString, out parseInt))
                        {
                            ((RollCondition_Cap)returnValue[cur]).capLessThan = true;
                            ((RollCondition_Cap)returnValue[cur]).capLessThanValue = parseInt;
                            i += firstNumString.Length;
                        }
                        foundCondition = true;
                    }
                    if(cUpper == '>')
                    {
                        string firstNumString = GetNumericalStringBlock(c, i + 1, true);
                        int parseInt = 0;
                        if (Int32.TryParse(firstNumString, out parseInt))
                        {
                            ((RollCondition_Cap)returnValue[cur]).capGreaterThan = true;
                            ((RollCondition_Cap)returnValue[cur]).capGreaterThanValue = parseInt;
                            i += firstNumString.Length;
                        }
                        foundCondition = true;
                    }
                    if(foundCondition == false)
                    {
                        i--;
                        parsingType = RollConditionType.Unknown;
                    }
                }
                // Thresholds work as in Drop, except that '<' or '>' without a valid integer is
                // discarded rather than kept as text. Every value added to countEqualToValues or
                // countEqualToStringValues gets a 0 appended to countedEqualToValues or
                // countedEqualToStringValues, so each value list and its counter list stay the
                // same length and aligned by index.
                if(parsingType == RollConditionType.Count)
                {
                    bool foundCondition = false;
                    if(cUpper == '{')
                    {
                        string insideBrackets = GetStringBlock(c, i + 1);
                        string[] countedStrings = BlockAwareStringSplit(insideBrackets, ',');
                        for (int j = 0; j < countedStrings.Length; j++)
                        {
                            countedStrings[j] = countedStrings[j].Trim();
                            if (countedStrings[j].Length >= 1)
                            {
                                int parseVariable = 0;
                                if (countedStrings[j][0] == '<')
                                {
                                    if (Int32.TryParse(countedStrings[j].Substring(1), out parseVariable))
                                    {
                                        ((RollCondition_Count)returnValue[cur]).countLessThan = true;
                                        ((RollCondition_Count)returnValue[cur]).countLessThanValue = parseVariable;
                                    }
                                }
                                else if (countedStrings[j][0] == '>')
                                {
                                    if (Int32.TryParse(countedStrings[j].Substring(1), out parseVariable))
                                    {
                                        ((RollCondition_Count)returnValue[cur]).countGreaterThan = true;
                                        ((RollCondition_Count)returnValue[cur]).countGreaterThanValue = parseVariable;
                                    }
                                }
                                else if (insideBrackets != "" && Int32.TryParse(countedStrings[j], out parseVariable))
                                {
                                    ((RollCondition_Count)returnValue[cur]).countEqualTo = true;
                                    ((RollCondition_Count)returnValue[cur]).countEqualToValues.Add(parseVariable);
                                    ((RollCondition_Count)returnValue[cur]).countedEqualToValues.Add(0);
                                }
                                else //It's a string
                                {
                                    ((RollCondition_Count)returnValue[cur]).countEqualTo = true;
                                    ((RollCondition_Count)returnValue[cur]).countEqualToStringValues.Add(countedStrings[j]);
                                    ((RollCondition_Count)returnValue[cur]).countedEqualToStringValues.Add(0);
                                }
                            }
                        }
                        i += insideBrackets.Length + 1;
                        foundCondition = true;
                    }
                    if(foundCondition == false)
                    {
                        i--;
                        parsingType = RollConditionType.Unknown;
                    }
                }
                if(parsingType == RollConditionType.ValueReplace)
                {
                    bool foundCondition = false;
                    if(cUpper == '{')
                    {
                        string insideBrackets = GetStringBlock(c, i + 1);
                        string[] replacementPairStrings = BlockAwareStringSplit(insideBrackets, ',');

                        //Check to see if there are any "=" signs, and if there aren't, then add the item to the previous entry that had one.
                        int previousEntryToAppend = -1;
                        // Entries without '=' are joined back, with their comma, onto the nearest
                        // earlier entry that has one, so a replacement text can itself contain
                        // commas: "1=a,b,2=c" becomes "1=a,b", "" and "2=c". Entries before the
                        // first '=' stay as they are and, like the emptied slots, are skipped
                        // below because they split into fewer than two pieces.
                        for (int j = 0; j < replacementPairStrings.Length; j++)
                        {
                            if (replacementPairStrings[j].Contains("="))
                            {
                                previousEntryToAppend = j;
                            }
                            else if(previousEntryToAppend >= 0)
                            {
                                replacementPairStrings[previousEntryToAppend] += "," + replacementPairStrings[j];
                                replacementPairStrings[j] = "";
                            }
                        }

                        ((RollCondition_ValueReplace)returnValue[cur]).replacementPairings = new List<RollCondition_ValueReplace.ValueReplacementPairing>();

                        // The pairing list is recreated just before this loop, so only the last
                        // ValueReplace block in a run takes effect.
                        for (int j = 0; j < replacementPairStrings.Length; j++)
                        {
                            string[] keyValuePair = BlockAwareStringSplit(replacementPairStrings[j], '=');
                            // The key side is used as split, without trimming, and read as an
                            // integer, '<N', '>N' or else text. The value side is trimmed and read
                            // as an integer, an "A..B" range or else text.
                            if (keyValuePair.Length > 1)
                            {
                                keyValuePair[1] = keyValuePair[1].Trim();
                                int parseInt = 0;
                                int parseInt2 = 0;
                                ((RollCondition_ValueReplace)returnValue[cur]).replacementPairings.Add(new RollCondition_ValueReplace.ValueReplacementPairing());
                                RollCondition_ValueReplace.ValueReplacementPairing currentRVRP = ((RollCondition_ValueReplace)returnValue[cur]).replacementPairings[((RollCondition_ValueReplace)returnValue[cur]).replacementPairings.Count-1];

                                if (Int32.TryParse(keyValuePair[0], out parseInt))
                                {
                                    currentRVRP.originalValueIsNumber = true;
                                    currentRVRP.originalNumberValue = parseInt;
                                }
                                else if (keyValuePair[0][0] == '<' && Int32.TryParse(keyValuePair[0].Substring(1), out parseInt))
                                {
                                    currentRVRP.originalValueIsNumber = true;
                                    currentRVRP.originalValueIsLessThanComparison = true;
                                    currentRVRP.originalNumberValue = parseInt;
                                }
                                else if (keyValuePair[0][0] == '>' && Int32.TryParse(keyValuePair[0].Substring(1), out parseInt))
                                {
                                    currentRVRP.originalValueIsNumber = true;
                                    currentRVRP.originalValueIsGreaterThanComparison = true;
                                    currentRVRP.originalNumberValue = parseInt;
                                }
                                else
                                {
                                    currentRVRP.originalValueIsNumber = false;
                                    currentRVRP.originalStringValue = keyValuePair[0];
                                }

                                if (Int32.TryParse(keyValuePair[1], out parseInt2))
                                {
                                    currentRVRP.replacementValueIsNumber = true;
                                    currentRVRP.replacementValueIsNumberRange = false;
                                    currentRVRP.replacementNumberValue = parseInt2;
                                }
                                else
                                {
                                    bool isStringValue = true;
                                    // A range needs integers on both sides of the first "..", and
                                    // the bounds are stored smaller first: "6..2" gives
                                    // replacementNumberValue 2 and replacementNumberValueMax 6,
                                    // while "a..b" stays text.
                                    if (keyValuePair[1].Contains(".."))
                                    {
                                        int val1 = 0;
                                        int val2 = 0;
                                        if (Int32.TryParse(keyValuePair[1].Substring(0, keyValuePair[1].IndexOf("..")), out val1) &&
                                        Int32.TryParse(keyValuePair[1].Substring(keyValuePair[1].IndexOf("..") + 2), out val2))
                                        {
                                            isStringValue = false;
                                            currentRVRP.replacementValueIsNumberRange = true;
                                            if (val1 <= val2)
                                            {
                                                currentRVRP.replacementNumberValue = val1;
                                                currentRVRP.replacementNumberValueMax = val2;
                                            }
                                            else
                                            {
                                                currentRVRP.replacementNumberValue = val2;
                                                currentRVRP.replacementNumberValueMax = val1;
                                            }
                                        }
                                    }
                                    if (isStringValue == true)
                                    {
                                        currentRVRP.replacementValueIsNumber = false;
                                        currentRVRP.replacementValueIsNumberRange = false;
                                        currentRVRP.replacementStringValue = keyValuePair[1];
                                    }
                                }
                            }
                        }
                        i += insideBrackets.Length + 1;
                        foundCondition = true;
                    }
                    if (foundCondition == false)
                    {
                        i--;
                        parsingType = RollConditionType.Unknown;
                    }
                }
                if(parsingType == RollConditionType.Reroll)
                {
                    bool foundCondition = false;
                    if(cUpper == '{')
                    {
                        string insideBrackets = GetStringBlock(c, i + 1);
                        // Both reroll lists are recreated per block, so a later block in the same
                        // run discards the entries of an earlier one.
                        string[] rerollValueStrings = BlockAwareStringSplit(insideBrackets, ',');
                        ((RollCondition_Reroll)returnValue[cur]).rerollValues = new System.Collections.Generic.List<int>();
                        ((RollCondition_Reroll)returnValue[cur]).rerollStrings = new System.Collections.Generic.List<string>();
                        for (int j = 0; j < rerollValueStrings.Length; j++)
                        {
                            int parseInt = 0;
                            bool isStringEntry = true;
                            rerollValueStrings[j] = rerollValueStrings[j].Trim();
                            // Entries are trimmed, and integers collect in rerollValues. For '<N'
                            // only the largest N is kept, and for '>N' only the smallest, so
                            // "{<2,<4}" leaves rerollLessThanValue at 4. Any entry that sets
                            // nothing, whether text, a lone '<' or a threshold that doesn't pass
                            // the one already held, is stored as text in rerollStrings.
                            if (Int32.TryParse(rerollValueStrings[j], out parseInt))
                            {
                                ((RollCondition_Reroll)returnValue[cur]).rerollValues.Add(parseInt);
                                isStringEntry = false;
                            }
                            else if (rerollValueStrings[j].Length > 1)
                            {
                                if (rerollValueStrings[j][0] == '<')
                                {
                                    if (Int32.TryParse(rerollValueStrings[j].Substring(1), out parseInt) &&
                                    (((RollCondition_Reroll)returnValue[cur]).rerollLessThan == false || parseInt > ((RollCondition_Reroll)returnValue[cur]).rerollLessThanValue))
                                    {
                                        ((RollCondition_Reroll)returnValue[cur]).rerollLessThan = true;
                                        ((RollCondition_Reroll)returnValue[cur]).rerollLessThanValue = parseInt;
                                        isStringEntry = false;
                                    }
                                }
                                else if (rerollValueStrings[j][0] == '>')
                                {
                                    if (Int32.TryParse(rerollValueStrings[j].Substring(1), out parseInt) &&
                                    (((RollCondition_Reroll)returnValue[cur]).rerollGreaterThan == false || parseInt < ((RollCondition_Reroll)returnValue[cur]).rerollGreaterThanValue))
                                    {
                                        ((RollCondition_Reroll)returnValue[cur]).rerollGreaterThan = true;
                                        ((RollCondition_Reroll)returnValue[cur]).rerollGreaterThanValue = parseInt;
                                        isStringEntry = false;
                                    }
                                }
                            }
                            if (isStringEntry == true)
                            {
                                ((RollCondition_Reroll)returnValue[cur]).rerollStrings.Add(rerollValueStrings[j]);
                            }
                        }
                        i += insideBrackets.Length + 1;
                        foundCondition = true;
                    }
                    // Whenever a Reroll run meets a character other than '{', maxRerollsPerDie is
                    // overwritten from the digit run starting there. With no digits TryParse
                    // yields 0, so "R" followed by another selector sets 0, while "R3" sets 3. If
                    // the string ends right after the letter or a block, this method doesn't write
                    // the field.
                    if (foundCondition == false) //If this is an infinite re-roll rather than a specific re-roll, see if there's a number after, or to be tolerant just get a number after it.
                    {
                        string firstNumString = GetNumericalStringBlock(c, i, false);
                        int reRollMax = 1;
                        Int32.TryParse(firstNumString, out reRollMax);
                        if (reRollMax < 0)
                        {
                            reRollMax = 0;
                        }
                        ((RollCondition_Reroll)returnValue[cur]).maxRerollsPerDie = reRollMax;
                    }
                    if (foundCondition == false) //Default fallback
                    {
                        i--;
                        parsingType = RollConditionType.Unknown; //If we didn't find it, move onto the next term
                    }
                }
                // An L or M right after K sets keepLowest or keepMiddle, a second M (either case)
                // also sets keepUpperMiddle, and H is accepted without setting a flag. Each prefix
                // letter advances i past itself, so in "KH2" the H isn't read as a DropHighest
                // selector. The count defaults to 1, and the final i-- lets the first character
                // after the prefix be reread in Unknown mode, so the D of "KD{1}" still starts a
                // Drop.
                if(parsingType == RollConditionType.Keep)
                {
                    if(cUpper == 'L')
                    {
                        ((RollCondition_Keep)returnValue[cur]).keepLowest = true;
                        i++;
                    }
                    else if (cUpper == 'M')
                    {
                        ((RollCondition_Keep)returnValue[cur]).keepMiddle = true;
                        i++;
                        // The bounds check keeps an M at the very end of the string from indexing
                        // past it.
                        if(c.Length > i && Char.ToLower(c[i]) == 'm')
                        {
                            ((RollCondition_Keep)returnValue[cur]).keepUpperMiddle = true;
                            i++;
                        }
                    }
                    else if (cUpper == 'H')
                    {
                        i++;
                    }

                    string firstNumString = GetNumericalStringBlock(c, i, false);
                    int keepCount = 1;
                    Int32.TryParse(firstNumString, out keepCount);
                    if (keepCount < 1)
                    {
                        keepCount = 1;
                    }
                    ((RollCondition_Keep)returnValue[cur]).keepCount = keepCount;
                    i--;
                    parsingType = RollConditionType.Unknown;
                }
                if(parsingType == RollConditionType.Paint)
                {
                    bool foundCondition = false;
                    if(cUpper == '{')
                    {
                        string insideBrackets = GetStringBlock(c, i + 1);
                        string[] paintStrings = BlockAwareStringSplit(insideBrackets, ',');
                        // Colours are gathered in fresh lists per block and assigned as whole
                        // arrays after the loop, so with several Paint blocks in one run only the
                        // last counts.
                        List<Color> dieSetColors = new System.Collections.Generic.List<Color>();
                        List<string> dieSetColorStrings = new System.Collections.Generic.List<string>();
                        for (int j = 0; j < paintStrings.Length; j++)
                        {
                            Color parsedColor = Color.white;
                            paintStrings[j] = paintStrings[j].Trim();
                            // Each entry is tried first as an HTML colour string, then with '#'
                            // put in front, then against the names below; an entry matching none
                            // is dropped. dieCols and dieColStrs are filled in step, holding the
                            // entry's own text for parsed colours and a short code for names.
                            if (ColorUtility.TryParseHtmlString(paintStrings[j], out parsedColor))
                            {
                                dieSetColors.Add(parsedColor);
                                dieSetColorStrings.Add(paintStrings[j]);
                            }
                            else if (ColorUtility.TryParseHtmlString("#" + paintStrings[j], out parsedColor))
                            {
                                dieSetColors.Add(parsedColor);
                                dieSetColorStrings.Add(paintStrings[j]);
                            }
                            else
                            {
                                //This is part of the text shorthand"drgbcmykw"
                                if (paintStrings[j].ToLower() == "red" || paintStrings[j].ToLower() == "r")
                                {
                                    dieSetColors.Add(Color.red);
                                    dieSetColorStrings.Add("R");
                                }
                                else if (paintStrings[j].ToLower() == "green" || paintStrings[j].ToLower() == "g")
                                {
                                    dieSetColors.Add(Color.green);
                                    dieSetColorStrings.Add("G");
                                }
                                else if (paintStrings[j].ToLower() == "blue" || paintStrings[j].ToLower() == "b")
                                {
                                    dieSetColors.Add(Color.blue);
                                    dieSetColorStrings.Add("B");
                                }
                                else if (paintStrings[j].ToLower() == "cyan" || paintStrings[j].ToLower() == "c")
                                {
                                    dieSetColors.Add(Color.cyan);
                                    dieSetColorStrings.Add("C");
                                }
                                else if (paintStrings[j].ToLower() == "magenta" || paintStrings[j].ToLower() == "m")
                                {
                                    dieSetColors.Add(Color.magenta);
                                    dieSetColorStrings.Add("M");
                                }
                                else if (paintStrings[j].ToLower() == "yellow" || paintStrings[j].ToLower() == "y")
                                {
                                    dieSetColors.Add(Color.yellow);
                                    dieSetColorStrings.Add("Y");
                                }
                                else if (paintStrings[j].ToLower() == "black" || paintStrings[j].ToLower() == "k")
                                {
                                    dieSetColors.Add(Color.black);
                                    dieSetColorStrings.Add("K");
                                }
                                else if (paintStrings[j].ToLower() == "white" || paintStrings[j].ToLower() == "w")
                                {
                                    dieSetColors.Add(Color.white);
                                    dieSetColorStrings.Add("W");
                                }
                                else if (paintStrings[j].ToLower() == "grey" || paintStrings[j].ToLower() == "gray" || paintStrings[j].ToLower() == "g")
                                {
                                    dieSetColors.Add(Color.grey);
                                    dieSetColorStrings.Add("G");
                                }
                                else if (paintStrings[j].ToLower() == "orange" || paintStrings[j].ToLower() == "o")
                                {
                                    dieSetColors.Add(new Color(1, 0.5f, 0, 1));
                                    dieSetColorStrings.Add("O");
                                }
                                else if (paintStrings[j].ToLower() == "purple" || paintStrings[j].ToLower() == "p")
                                {
                                    dieSetColors.Add(new Color(0.5f, 0, 0.5f, 1));
                                    dieSetColorStrings.Add("P");
                                }
                                else if (paintStrings[j].ToLower() == "teal" || paintStrings[j].ToLower() == "t")
                                {
                                    dieSetColors.Add(new Color(0, 0.5f, 0.5f, 1));
                                    dieSetColorStrings.Add("T");
                                }
                                else if (paintStrings[j].ToLower() == "mustard" || paintStrings[j].ToLower() == "mu" || paintStrings[j].ToLower() == "mus")
                                {
                                    dieSetColors.Add(new Color(0.5f, 0.5f, 0, 1));
                                    dieSetColorStrings.Add("Mu");
                                }
                                else if (paintStrings[j].ToLower() == "brown" || paintStrings[j].ToLower() == "br")
                                {
                                    // Brown comes from HSV (0.08, 0.8, 0.4); the other names use
                                    // Unity's Color constants or explicit RGB values.
                                    dieSetColors.Add(Color.HSVToRGB(0.08f, 0.8f, 0.4f));
                                    dieSetColorStrings.Add("Br");
                                }
                            }
                        }
                        //Make all the painted colours solid
                        for(int j = 0; j < dieSetColors.Count; j++)
                        {
                            // Rebuilding each colour with alpha 1 also discards any transparency
                            // given in an HTML string such as #FF000080.
                            dieSetColors[j] = new Color(dieSetColors[j].r, dieSetColors[j].g, dieSetColors[j].b, 1);
                        }

                        ((RollCondition_Paint)returnValue[cur]).dieCols = dieSetColors.ToArray();
                        ((RollCondition_Paint)returnValue[cur]).dieColStrs = dieSetColorStrings.ToArray();
                        i += insideBrackets.Length + 1;
                        foundCondition = true;
                    }
                    if(foundCondition == false)
                    {
                        i--;
                        parsingType = RollConditionType.Unknown;
                    }
                }
                if(parsingType == RollConditionType.Scale)
                {
                    bool foundCondition = false;
                    if(cUpper == '{')
                    {
                        string insideBrackets = GetStringBlock(c, i + 1);
                        float parsedScale = 1;
                        // An unparsable block means scale 1. float.TryParse here follows the
                        // current culture's number format.
                        if(!float.TryParse(insideBrackets.Trim(), out parsedScale))
                        {
                            parsedScale = 1;
                        }
                        // "{50}" gives 10 and "{0}" gives 0.2.
                        parsedScale = Mathf.Clamp(parsedScale, 0.2f, 10f);
                        ((RollCondition_Scale)returnValue[cur]).dieScale = parsedScale;
                        i += insideBrackets.Length + 1;
                        foundCondition = true;
                    }
                    if (foundCondition == false)
                    {
                        i--;
                        parsingType = RollConditionType.Unknown;
                    }
                }
                // Flags may come in any order and may repeat: "TWI" sets toWords and clears
                // sumDice in one run. Any other character ends the run and is reread.
                if (parsingType == RollConditionType.Text)
                {
                    bool foundCondition = false;
                    if(cUpper == 'W')
                    {
                        ((RollCondition_Text)returnValue[cur]).toWords = true;
                        foundCondition = true;
                    }
                    if(cUpper == 'I')
                    {
                        ((RollCondition_Text)returnValue[cur]).sumDice = false;
                        foundCondition = true;
                    }
                    if (foundCondition == false)
                    {
                        i--;
                        parsingType = RollConditionType.Unknown;
                    }
                }
                if (parsingType == RollConditionType.Redefine)
                {
                    //Check to see if it ACTUALLY is defining a new thing or if it's just repeating a new thing over and over again
                    int dieStringEndPosition = -1;
                    // Scans back from the end of the string for the longest substring starting at
                    // i that DExpressionComponent.IsRollable accepts; once one is found, the
                    // remaining iterations test nothing. dieStringEndPosition stays -1 when no
                    // such substring exists.
                    for(int j = c.Length-1; j >= i; j--)
                    {
                        if(dieStringEndPosition == -1)
                        {
                            if (DExpressionComponent.IsRollable(c.Substring(i, j - i + 1), false))
                            {
                                dieStringEndPosition = j;
                            }
                        }

                    }
                    //If this is a die, look to see if it already exists in library
                    if (dieStringEndPosition >= 0)
                    {
                        // The die text runs from i, the first character after '_', to the end
                        // position found above, inclusive.
                        string dieString = c.Substring(i, dieStringEndPosition - i + 1);
                        int matchingDieIndex = -1;

                        //Check to see if it exists in the dice pool first
                        List<int> poolIndices = DiceBrowser.GetDiceSOsFromCurrentBag(dieString);
                        for (int j = 0; j < poolIndices.Count; j++)
                        {
                            if (DieCollection.diceSOs[poolIndices[j]].label == dieString)
                            {
                                if(matchingDieIndex == -1)
                                {
                                    matchingDieIndex = poolIndices[j];
                                }
                            }
                        }

                        for (int j = 0; j < DieCollection.diceSOs.Count; j++)
                        {
                            if (DieCollection.diceSOs[j].label == dieString)
                            {
                                if (matchingDieIndex == -1)
                                {
                                    matchingDieIndex = j;
                                }
                            }
                        }

                        if (matchingDieIndex >= 0)
                        {
                            ((RollCondition_Redefine)returnValue[cur]).sourceDie = DieCollection.diceSOs[matchingDieIndex];
                        }
                        else
                        {
                            // diceTextPopup receives whatever GenerateNewDieSO writes to it and
                            // isn't read afterwards here.
                            string diceTextPopup = "";
                            ((RollCondition_Redefine)returnValue[cur]).sourceDie = DExpressionComponent.GenerateNewDieSO(dieString, ref diceTextPopup);
                        }
                        // i lands on the die text's last character, so the loop resumes just after
                        // it in Unknown mode.
                        i = dieStringEndPosition;
                        parsingType = RollConditionType.Unknown;
                    }
                    else
                    {
                        //Look to see if this is a new die value like K4, if it is, look to see if it's a pure number and assign the newFaceCount
                        string firstNumString = GetNumericalStringBlock(c, i, false);
                        // The count defaults to 1 when missing or zero, and its digits are passed
                        // over in Unknown mode, as for DropHighest.
                        int faceCount = 1;
                        Int32.TryParse(firstNumString, out faceCount);
                        if (faceCount < 1)
                        {
                            faceCount = 1;
                        }
                        ((RollCondition_Redefine)returnValue[cur]).faceCount = faceCount;
                        i--;
                        parsingType = RollConditionType.Unknown;
                    }

                }
            }
        }
        // Conditions of one type aren't merged: "H1H2" returns two DropHighest conditions, the
        // first with 1 and the second with 2.
        return returnValue;
    }

    /// <summary>
    /// Returns the text from startIndex up to, but not including, the first '}' not matched by a
    /// '{' at or after startIndex, and nested pairs stay in the result. From index 0 of "a{b}c}d"
    /// it returns "a{b}c". With no such brace the rest of the string comes back, and it returns ""
    /// when startIndex is at or past the end.
    /// </summary>
    public static string GetStringBlock(string s, int startIndex)
    {
        if(startIndex >= s.Length)
        {
            return "";
        }
        // Depth counts only braces from startIndex on, so the '{' that opened the block, just
        // before startIndex, isn't counted, and its partner drives depth to -1.
        int blockDepth = 0;
        for(int j = startIndex; j < s.Length; j++)
        {
            if (s[j] == '{')
            {
                blockDepth++;
            }
            if (s[j] == '}')
            {
                blockDepth--;
                if(blockDepth < 0)
                {
                    return s.Substring(startIndex, j - startIndex);
                }
            }
        }
        return s.Substring(startIndex);
    }

    /// <summary>
    /// Uses square brackets as the only block delimiters.
    /// </summary>
    public static string[] BlockAwareStringSplit(string s, char splitChar)
    {
        char[] blockOpen = new char[] { '[' };
        char[] blockClose = new char[] { ']' };
        return BlockAwareStringSplit(s, splitChar, blockOpen, blockClose);
    }

    /// <summary>
    /// Splits s at each splitChar met outside any block, without trimming the pieces. Depth rises
    /// on any opening character and falls on any closing one, with no check that they pair, so with
    /// both sets "[a)" counts as closed. "1=[2,3],4" split on ',' gives "1=[2,3]" and "4".
    /// </summary>
    public static string[] BlockAwareStringSplit(string s, char splitChar, char[] blockOpen, char[] blockClose)
    {
        List<string> returnVal = new List<string>();
        int lastStringIndex = 0;
        int blockDepth = 0;
        for (int j = 0; j < s.Length; j++)
        {
            char currentChar = s[j];

            // Because the test is <= 0, separators still split after an unmatched closing
            // character.
            if (currentChar == splitChar && blockDepth <= 0)
            {
                returnVal.Add(s.Substring(lastStringIndex, j - lastStringIndex));
                lastStringIndex = j + 1;
            }
            else
            {
                for (int i = 0; i < blockOpen.Length; i++)
                {
                    if (currentChar == blockOpen[i])
                    {
                        blockDepth++;
                    }
                }
                for (int i = 0; i <  blockClose.Length; i++)
                {
                    if (currentChar == blockClose[i])
                    {
                        blockDepth--;
                    }
                }
            }
        }
        // A trailing separator therefore yields no empty last piece, but a leading or doubled one
        // does: "a,," gives "a" and "", ",a" gives "" and "a", and "" gives an empty array.
        if (lastStringIndex < s.Length)
        {
            returnVal.Add(s.Substring(lastStringIndex));
        }
        return returnVal.ToArray();
    }

    //Used to get the leading run of digits from the given position
    public static string GetNumericalStringBlock(string s, int startIndex, bool allowNegatives)
    {
        // Returns "" both when startIndex is past the end and when the first character isn't a
        // digit; callers then see TryParse fail and apply their own default. With allowNegatives,
        // '-' is accepted anywhere in the run, so "-3x" gives "-3" but "3-1" gives "3-1", which
        // Int32.TryParse rejects.
        if (startIndex >= s.Length)
        {
            return "";
        }
        for (int j = startIndex; j < s.Length; j++)
        {
            if (Char.IsDigit(s[j]) == false)
            {
                if(allowNegatives == false || s[j] != '-')
                {
                    return s.Substring(startIndex, j - startIndex);
                }
            }
        }
        // Reached when the run lasts to the end of the string, as for "12" read from index 0.
        return s.Substring(startIndex);
    }
}
