using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Faults mended in the program, each through the program where a user meets it.</summary>
    public class RegressionTests
    {
        // Teal paint is labelled "T", and a count's display keeps the comma before a following ">n".
        [Fact]
        public void TealPaintAndCountShowTheirOwnNotation()
        {
            Run r = Run.Player("2d1P{p,t}", "3d1#{<2,5,6,>9}");
            Assert.Contains("totalText: 2d1P{P,T} = 2\n", r.Out);
            Assert.Contains("totalText: 3d1#{<2,5,6,>9} = 3\n", r.Out);
            Table.Clean(r);
        }

        // A die's rerolls are counted, so the cap of R{1}3 is reached and rerollCount counts them
        // (on the table and, for U, in the simulated statistics run).
        [Fact]
        public void RerollsAreCountedPerDie()
        {
            Run r = Run.Player(Table.Lines("d1R{1}3 + rerollCount*10", Table.Tester("2d1U + rerollCount")));
            Assert.Contains("totalText: d1R{1}3 + rerollCount * 10 = 31\n", r.Out);
            Assert.Contains("statsText: 2d1U + rerollCount rolled 1000 times\nAverage: 1000\n", r.Out);
            Table.Clean(r);
        }

        // A pattern explosion's nested roll works in a simulated run as on the table.
        [Fact]
        public void SimulatedPatternExplosionEvaluatesItsNestedRoll()
        {
            Run r = Run.Player(Table.Lines("2d1!!{(1,1)=[d1+5]}", Table.Tester("2d1!!{(1,1)=[d1+5]}")));
            Assert.Contains("totalText: 2d1!!{(1,1)=[d1+5]} = 8\n", r.Out);
            Assert.Contains("statsText: 2d1!!{(1,1)=[d1+5]} rolled 1000 times\nAverage: 8\nLowest: 8\nHighest: 8\n", r.Out);
            Table.Clean(r);
        }

        // A die the user disregarded does not use up the drop of L.
        [Fact]
        public void DropLowestSkipsADisregardedDie()
        {
            Run r = Run.Player(Table.Lines("3d20L", Table.Spin("1", "10", "15"), Table.Mark, "/click UIStuff.ShowDicePopup 1", "/press Disregard"));
            string[] p = Table.Parts(r);
            Assert.Equal("3d20L = 25", Table.Totals(p[0]).Last());
            Assert.Equal("3d20L = 15", Table.Totals(p[1]).Last());
            Table.Clean(r);
        }

        // Spoken words queue behind each other: a follow-up's "result N is", the number after
        // "result one is", and "and" cut nothing off; "eighteen" is said as the clip "18".
        [Fact]
        public void SpokenWordsQueueAndEighteenIsSaid()
        {
            string[] rolls = { "a = 1d1, b = 2d1", "d1+22 + \"hit\" + \"miss\"", "d1 + \"eighteen\"" };
            string[][] said = { new[] { "result", "1", "is", "1", "result", "2", "is", "2" },
                new[] { "20", "3", "and", "stringvalue", "and", "stringvalue" }, new[] { "1", "and", "18" } };
            for (int i = 0; i < rolls.Length; i++)
            {
                Run r = Run.Player("/click OptionsScript.SetSpeakResults true", rolls[i]);
                var played = Table.Played(r);
                Assert.Equal(said[i], played.TakeLast(said[i].Length));
                Table.Clean(r);
            }
        }

        // The skull die drops onto the table only on Halloween (with the option on, as it is by default).
        [Fact]
        public void NoSkullDieOutsideHalloween()
        {
            Run r = Run.Player("/frames 1200");
            bool halloween = DateTime.Now.Month == 10 && DateTime.Now.Day == 31;
            Assert.Equal(halloween, r.Err.Contains("played: spell_ominous"));
            Assert.Equal(halloween, r.Out.Contains("Death"));
            Table.Clean(r);
        }

        // A count or value name written with a space before the die still counts (luck is 4 on the sample sheet).
        [Fact]
        public void ASpacedCountCounts()
        {
            Run r = Run.Player("3 d1", "luck d1");
            Assert.Contains("totalText: 3d1 = 3\n", r.Out);
            Assert.Contains("totalText: luckd1 = 4\n", r.Out);
            Table.Clean(r);
        }

        // A bag renamed onto a taken name (its own) keeps its contents loaded.
        [Fact]
        public void AnAbandonedBagRenameKeepsTheBagsContents()
        {
            Run a = BrowseEditJobTests.WithLoot();
            Run r = Run.Again(a.Home, "/press Loot secondary", "/press Edit", "/click BagEditor.ConfirmEditBag", Table.Mark, "/press Loot");
            Assert.Contains("Label: d4\n", Table.Parts(r)[1]);
            Table.Clean(r);
        }

        // An option outlives a restart: dice on the table at start, switched off, throws none at the next start.
        [Fact]
        public void OptionsAreKeptAcrossARestart()
        {
            Run a = Run.Player("/click OptionsScript.SetDiceOnStartup false");
            Run r = Run.Again(a.Home);
            Assert.Contains("totalText:", a.Out);
            Assert.DoesNotContain("totalText:", r.Out);
            Table.Clean(r);
        }

        // For H, KL and K (and L alike), a die the user disregarded, tied in value with one that the
        // condition would drop, does not take that one's place.
        [Fact]
        public void DropAndKeepPassOverADisregardedDieOfTheSameValue()
        {
            string[][] cases = { new[] { "3d20H", "15", "15", "5", "5" }, new[] { "3d20KL", "15", "15", "5", "5" },
                new[] { "3d20K", "5", "5", "15", "15" }, new[] { "3d20L", "5", "5", "15", "15" } };
            foreach (string[] c in cases)
            {
                Run r = Run.Player(Table.Lines(c[0], Table.Spin(c[1], c[2], c[3]), "/click UIStuff.ShowDicePopup 1", "/press Disregard"));
                Assert.Equal(c[0] + " = " + c[4], Table.Totals(r.Out).Last());
                Table.Clean(r);
            }
        }

        // A redefined die in a simulated run is not the plain die cached before it, and
        // a simulated die whose faces all say reroll stops at its allowance instead of overflowing the stack.
        [Fact]
        public void SimulatedRunsRedefineAndStopRerolling()
        {
            Run a = Run.Player();
            File.WriteAllText(a.Dice("rr.xml"), Table.Read(a.Dice("d6.xml")).Replace("label=\"d6\"", "label=\"rr\"").Replace("type=\"Number\"", "type=\"Reroll\""));
            Run r = Run.Again(a.Home, Table.Tester("d1 + d1_2", "rr"));
            Assert.Contains("Lowest: 2\nHighest: 3\n", r.Out);
            Assert.Contains("statsText: rr rolled 1000 times\nNo number results\nEXCESS:REROLLS: 1000\n", r.Out);
            Table.Clean(r);
        }

        // A bag whose image cannot be moved out (its name is taken beside the bag) is kept, and loaded again.
        [Fact]
        public void ABagIsKeptWhenItsFilesCannotBeMovedOut()
        {
            Run a = BrowseEditJobTests.WithLoot();
            File.WriteAllText(a.Dice("cat.png"), "top");
            File.WriteAllText(a.Dice("Loot/cat.png"), "loot");
            Run r = Run.Again(a.Home, "/press Loot secondary", "/press Delete", "/press Delete", Table.Mark, "/press Loot");
            Assert.Equal("loot", File.ReadAllText(r.Dice("Loot/cat.png")));
            Assert.Contains("Label: d4\n", Table.Parts(r)[1]);
            Table.Clean(r);
        }
    }
}
