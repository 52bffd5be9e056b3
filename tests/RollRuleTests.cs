/*
 * Checks the rules of typed rolls by typing expressions into the player and comparing the totals
 * it shows. Shows runs all its expressions in one process, separated by marks, and expects each
 * part to contain the given total text, spaces and added lines included. Dice of one face give
 * fixed results, so most expectations are exact. The six-sided tests instead derive each expected
 * total from the values the dice popups showed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules typed rolls rest on: the expression scanner (names, chains, values, text, functions,
    /// errors), each roll condition, nested rolls on "[...]" faces and "a|b" faces. Dice of one face
    /// ("d1", or values replaced with V{}) fix the results; six-sided dice are checked against the
    /// values their popups show.
    /// </summary>
    public class RollRuleTests
    {
        // Types each expression in one run; each must show the total after it (the whole text, lines and all).
        static void Shows(params string[] pairs)
        {
            // Each expression is followed by a mark, so part i holds only expression i's output.
            // The pairs array must have an even length; a trailing odd item is ignored.
            Run r = Run.Player(Enumerable.Range(0, pairs.Length / 2).SelectMany(i => new[] { pairs[2 * i], Table.Mark }).ToArray());
            string[] p = Table.Parts(r);
            for (int i = 0; i < pairs.Length / 2; i++)
                Assert.True(p[i].Contains("totalText: " + pairs[2 * i + 1] + "\n"), pairs[2 * i] + " showed:\n" + p[i]);
            Table.Clean(r);
        }

        [Fact]
        public void Scanner_NamesChainsValuesTextAndFunctions()
        {
            // Several cases below are worth tracing. "1d1" is shown as "d1", and two assignments
            // without a comma still split into two lines. luck is 4 on the sample sheet, and
            // diceCount is 3 here. 2 × 3 ÷ 2 adds 3 to give 5, and 2 ^ 3 - -1 gives 9.
            Shows("atk = 2d1", "atk = 2d1 = 2",
                "atk = 3d1, dmg = atk*2", "atk = 3d1 = 3\ndmg = atk * 2 = 6",
                "a = 1d1 b = 2d1", "a = d1 = 1\nb = 2d1 = 2",
                "2d1, 3d1+1", "2d1 = 2\n3d1 + 1 = 4",
                "luck + 1", "luck + 1 = 5",
                "luckd1", "luckd1 = 4",
                "3d1 + diceCount", "3d1 + diceCount = 6",
                "d1 + \"hello\"", "d1 + \"hello\" = 1, hello",
                "max(2d1, 5)", "max ( 2d1 , 5 ) = 5",
                "2d1 + 2 × 3 ÷ 2", "2d1 + 2 × 3 ÷ 2 = 5",
                "2^3 - -d1", "2 ^ 3 - - d1 = 9");
        }

        [Fact]
        public void Scanner_ErrorsShowInTheTotal()
        {
            Run r = Run.Player("(d1", "2d1 = ", "foo");
            Assert.Contains("totalText: ( d1 = [Parse Error: missing ')']\n", r.Out);
            Assert.Contains("totalText: Bad dice expression\n", r.Out);
            // An unknown name shows no total text to check, so the message is looked for on
            // standard error.
            Assert.Contains("Can't find name of a rollable dice in string: 'foo'", r.Err);
        }

        [Fact]
        public void Conditions_WithFacesThatFixTheResult()
        {
            // The shown text is normalised: the empty entries in "{2, ,(2, )}" are dropped, "TW"
            // and "TI" show a lower-case second letter, and "S{50}" shows as "S{10}". Text results
            // have two spaces after "=".
            Shows("2d1!!", "2d1!! = 4",
                "2d1!!2", "2d1!!2 = 6",
                "3d1!!{2}", "3d1!!{2} = 3",
                "2d1!!{2, ,(2, )}", "2d1!!{2,(2)} = 2",
                "4d1D{1}", "4d1D{1} = 0",
                "4d1D{>0} + 7", "4d1D{>0} + 7 = 7",
                "3d1C>0", "3d1C>0 = 0",
                "6d6U", "6d6U = 21",
                "4d1#{2}", "4d1#{2} = 0",
                "3d1V{1=10}", "3d1V{1=10} = 30",
                "d1V{1=5..5}", "d1V{1=5..5} = 5",
                "3d1T", "3d1T =  3",
                "3d1TW", "3d1Tw =  Three",
                "3d1TI", "3d1Ti =  1×3",
                "2d6_1", "2d6_1 = 2",
                "3d6_d1", "3d6_d1 = 3",
                "3d1S{50}", "3d1S{10} = 3");
        }

        [Fact]
        public void Conditions_OnSixSidedDiceKeepTheirInvariants()
        {
            string[] kinds = { "H2", "K2", "KL2", "KM", "D{<3}", "C<3", "R{<4}", "#{>3}" };
            Run r = Run.Player(kinds.SelectMany(k => Table.Lines("5d6" + k, Table.Peek(5), Table.Mark)).ToArray());
            string[] p = Table.Parts(r);
            for (int i = 0; i < kinds.Length; i++)
            {
                List<int> v = Table.Values(p[i]), s = v.OrderBy(x => x).ToList();
                Assert.Equal(5, v.Count);
                int total = Table.Total(p[i]);
                // Example values 1, 4, 2, 6, 3 sort to 1, 2, 3, 4, 6. H2 gives 6, K2 gives 10, KL2
                // gives 3, KM gives 3, D{<3} gives 13 and #{>3} gives 2. C<3 and R{<4} keep the
                // full sum but must leave every die in range.
                int expected = kinds[i] == "H2" ? s.Take(3).Sum() : kinds[i] == "K2" ? s.Skip(3).Sum()
                    : kinds[i] == "KL2" ? s.Take(2).Sum() : kinds[i] == "KM" ? s[2] : kinds[i] == "D{<3}" ? v.Where(x => x >= 3).Sum()
                    : kinds[i] == "#{>3}" ? v.Count(x => x > 3) : v.Sum();
                Assert.True(expected == total, kinds[i] + ": " + string.Join(",", v) + " gave " + total);
                if (kinds[i] == "C<3") Assert.All(v, x => Assert.InRange(x, 3, 6));
                if (kinds[i] == "R{<4}") Assert.All(v, x => Assert.InRange(x, 4, 6));
            }
            Table.Clean(r);
        }

        [Fact]
        public void NestedRollsOnBracketFacesAddTheirTotals()
        {
            // A "[...]" face adds its nested roll's total. For example, each of two dice becomes
            // 3d1 = 3, so the total is 6.
            Shows("d1V{1=[2d1+3]}", "d1V{1=[2d1+3]} = 5",
                "2d1V{1=[d1V{1=[3d1]}]}", "2d1V{1=[d1V{1=[3d1]}]} = 6",
                "2d1!!{1=[d1+5]}", "2d1!!{1=[d1+5]} = 14");
        }

        [Fact]
        public void PipeFacesShowOneOfTheirOptions()
        {
            Run r = Run.Player("8d1V{1=x|y}");
            string shown = Regex.Match(r.Out, @"totalText: 8d1V\{1=x\|y\} =  (.*)\n").Groups[1].Value;
            int count = 0;
            foreach (string tally in shown.Split(", "))
            {
                // Each tally is x or y, optionally with "×n". Eight dice cap n at 8, so one digit
                // is enough, and all the counts together must make 8.
                Match m = Regex.Match(tally, @"^(x|y)(×(\d))?$");
                Assert.True(m.Success, shown);
                count += m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 1;
            }
            Assert.Equal(8, count);
            Table.Clean(r);
        }
    }
}
