/*
 * Tests that drive the player and read what it prints, and the helpers that turn its text into
 * numbers. RollJobTests starts the player as its own process through Run for each test, sends
 * command lines, and splits the output at refused "/mark" lines so each step's output can be
 * checked apart. Table builds those command lines and parses totals, popup values and spoken words
 * from the output. SceneJobTests instead boots the player once inside the test process, through
 * the BootedPlayer fixture, and looks at scene objects. Game statics outlive a test there, so
 * those tests run in a collection kept off parallel runs and reset the flags they set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.Table;

namespace Tests
{
    /// <summary>What the roll tests read off the screen: totals, the dice popup's values, the log.</summary>
    static class Table
    {
        // A line the player refuses; its answer splits the output into the parts between them.
        public const string Mark = "/mark";
        /// <summary>
        /// Every "/mark" line is answered with this refusal, so n marks give n+1 parts. Part i is
        /// the output between mark i and mark i+1; part 0 is everything before the first mark.
        /// </summary>
        public static string[] Parts(Run r) { return r.Out.Split("! unknown action: /mark\n"); }
        /// <summary>
        /// Joins parts 0..i. Total of this text finds the last total shown up to the end of part i,
        /// even when part i printed no total of its own.
        /// </summary>
        public static string Upto(string[] parts, int i) { return string.Concat(parts.Take(i + 1)); }
        /// <summary>
        /// Checks only standard error, for any "Error:" text. A failing run still fails the
        /// assertions before this check.
        /// </summary>
        public static void Clean(Run r) { Assert.DoesNotContain("Error:", r.Err); }
        /// <summary>
        /// Carriage returns are removed so file text compares equal to the tests' "\n"-joined
        /// strings whatever line endings the file uses.
        /// </summary>
        public static string Read(string path) { return File.ReadAllText(path).Replace("\r", ""); }

        /// <summary>Lines that open dice 1..n's popups one after another (each is hidden again, so each shows).</summary>
        public static string[] Peek(int n)
        {
            // Peek(2) gives four lines: show popup 1, hide, show popup 2, hide. Values then lists
            // die 1's value before die 2's.
            return Enumerable.Range(1, n).SelectMany(i => new[] { "/click UIStuff.ShowDicePopup " + i, "/click UIStuff.HidePopups" }).ToArray();
        }

        /// <summary>Lines that turn dice 1..n to the given faces through their spin-down lists.</summary>
        public static string[] Spin(params string[] faces)
        {
            // Dice are numbered from 1, hence i + 1. Spin("1", "10") opens die 1's popup, presses
            // Spindown and types face 1, then does the same for die 2 with face 10.
            return faces.SelectMany((f, i) => new[] { "/click UIStuff.ShowDicePopup " + (i + 1), "/press Spindown", "/type UIStuff.spindownDropdown " + f }).ToArray();
        }

        /// <summary>Lines that open the expression tester and run it on each expression in turn.</summary>
        public static string[] Tester(params string[] expressions)
        {
            // The tester is opened once, before any expression. Tester("a", "b") gives five lines:
            // open, type a, run, type b, run.
            return expressions.SelectMany(e => new[] { "/type ExpressionTester.expressionField " + e, "/click ExpressionTester.RunTest" }).Prepend("/click ExpressionTester.OpenUI").ToArray();
        }

        /// <summary>
        /// Flattens mixed arguments in order: a string stays one line and a string[] is spread out.
        /// Any other argument type fails the cast and throws.
        /// </summary>
        public static string[] Lines(params object[] parts)
        {
            return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
        }

        /// <summary>The values the dice popups showed ("d6:   4" gives 4).</summary>
        public static List<int> Values(string shown)
        {
            // The label is matched lazily up to the first ":" followed by three spaces, and the
            // value may be negative. Values keep the order the popups were shown in, so a popup
            // shown twice counts twice.
            return Regex.Matches(shown, @"dicePopupLabel: .+?:   (-?\d+)\n").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        }

        public static List<string> Totals(string shown)
        {
            // Each total's text after "totalText: ", in order shown. A total spread over several
            // lines contributes only its first line here, and an empty total gives "".
            return Regex.Matches(shown, @"totalText: (.*)\n").Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>The number after the last "=" of the last total shown.</summary>
        public static int Total(string shown)
        {
            // The last "=" is used because named rolls repeat it: "atk = 3d1 = 3" gives 3. A total
            // with nothing numeric after its last "=" throws.
            return int.Parse(Totals(shown).Last().Split('=').Last().Trim());
        }

        public static List<string> Played(Run r)
        {
            // The "spell_ominous" sound is dropped so that, when the skull plays it, it does not
            // land among the spoken words the tests compare by position.
            return Regex.Matches(r.Err, @"played: (\S+)").Select(m => m.Groups[1].Value).Where(w => w != "spell_ominous").ToList();
        }

        /// <summary>A die file made from the installed d6: its label, optional hotkey, and its six face values.</summary>
        public static void Die(Run r, string label, string hotkey, params int[] faces)
        {
            // Precondition: d6.xml must contain exactly `<die label="d6">`, or Replace changes
            // nothing and the new file keeps the d6 label. Any hotkey element is placed right
            // after the opening tag.
            string xml = File.ReadAllText(r.Dice("d6.xml")).Replace("<die label=\"d6\">", "<die label=\"" + label + "\">"
                + (hotkey == null ? "" : "<hotkey>" + hotkey + "</hotkey>"));
            int f = 0;
            // f runs across all matches, so each <val> is replaced in document order by the next
            // face. More <val> elements than faces throws IndexOutOfRangeException; surplus faces
            // are ignored.
            xml = Regex.Replace(xml, @"<val>\d+</val>", m => "<val>" + faces[f++] + "</val>");
            // The running player does not see this file; the tests that write one then start the
            // player again over the same HOME with Run.Again.
            File.WriteAllText(r.Dice(label + ".xml"), xml);
        }

        public static void SavedRoll(Run r, string label, string expression, bool display, string hotkey = null)
        {
            // The bool is concatenated through bool.ToString, so the file holds "True" or "False".
            File.WriteAllText(r.Dice(label + ".xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<roll label=\"" + label + "\">\n  <expression>"
                + expression + "</expression>\n  <displayExpression>" + display + "</displayExpression>\n"
                + (hotkey == null ? "" : "  <hotkey>" + hotkey + "</hotkey>\n") + "</roll>");
        }
    }

    /// <summary>The jobs of starting and rolling, one test each, through the player.</summary>
    public class RollJobTests
    {
        [Fact]
        public void StartShowsLoadingMessageThenTheMainScreen()
        {
            // Run.Player with no lines gives a fresh HOME, so the output shows a first start.
            Run r = Run.Player();
            string first = r.Out.Split('\n')[0];
            Assert.StartsWith("LoadingText: ", first);
            // The loading line may end with a random number. It is checked to be in 1..20 only
            // when it is there.
            Match d20 = Regex.Match(first, @"random number right now: (\d+)$");
            if (d20.Success) Assert.InRange(int.Parse(d20.Groups[1].Value), 1, 20);
            Assert.Contains("uiMenuTitle: MenuTop\n", r.Out);
            Assert.Contains("Label: +\n", r.Out);
            Clean(r);
        }

        [Fact]
        public void FirstRunInstallsTheDefaultDiceAndTheFolderIsLoaded()
        {
            Run r = Run.Player();
            // Every default die or roll must be both listed on the hotbar and written into the
            // data folder.
            foreach (string f in new[] { "d4", "d6", "d8", "d10", "d12", "d20", "2d6", "d20+5", "4d6L" })
            {
                Assert.Contains("Label: " + f + "\n", r.Out);
                Assert.True(File.Exists(r.Dice(f + ".xml")), f);
            }
            Assert.Contains("<die label=\"d20\">", File.ReadAllText(r.Dice("d20.xml")));
            // A die whose six faces are all 7, plus a saved roll "2sevens" over it. The restart
            // then loads both, so the roll totals 7 + 7 = 14.
            Table.Die(r, "sevens", null, 7, 7, 7, 7, 7, 7);
            Table.SavedRoll(r, "Twice", "2sevens", true);
            Run again = Run.Again(r.Home, "/press Twice");
            Assert.Contains("Label: sevens\n", again.Out);
            Assert.Contains("totalText: 2sevens = 14\n", again.Out);
            Clean(again);
        }

        [Fact]
        public void TypedRollShowsTheTotalOfItsDiceAndWarnsOnFiveHundred()
        {
            // Three parts follow. Part 0 holds 2d6+3, its two popup values, and the empty line's
            // error. Part 1 holds 500d1 cancelled at the warning, with 20 frames to show that no
            // roll follows. Part 2 holds 500d1 confirmed.
            Run r = Run.Player(Table.Lines("2d6+3", Table.Peek(2), "", Table.Mark, "500d1", "/click PopupDialogue.PopupCancel", "/frames 20",
                Table.Mark, "500d1", "/click PopupDialogue.PopupConfirm"));
            string[] p = Table.Parts(r);
            Assert.Matches(@"totalText: 2d6 \+ 3 = \d+\n", p[0]);
            // Shown values 4 and 5 must give 4 + 5 + 3 = 12.
            Assert.Equal(Table.Values(p[0]).Sum() + 3, Table.Total(p[0]));
            Assert.Contains("errorText: Enter a roll expression\n", p[0]);
            Assert.Contains("popupTitleText: Warning:\n", p[1]);
            Assert.DoesNotContain("500d1 =", p[1]);
            Assert.Contains("totalText: 500d1 = 500\n", p[2]);
            Clean(r);
        }

        [Fact]
        public void ConditionDropsTheLowestShownDie()
        {
            Run r = Run.Player(Table.Lines("4d6L", Table.Peek(4)));
            List<int> v = Table.Values(r.Out);
            Assert.Equal(4, v.Count);
            Assert.Matches(@"totalText: 4d6L = \d+\n", r.Out);
            // L drops one lowest die: values 2, 5, 3, 6 give 16 - 2 = 14.
            Assert.Equal(v.Sum() - v.Min(), Table.Total(r.Out));
            Clean(r);
        }

        [Fact]
        public void SavedRollFromTheHotbarRollsAndMayHideItsExpression()
        {
            Run r = Run.Player(Table.Lines("/press 2d6", Table.Peek(2)));
            Assert.Matches(@"totalText: 2d6 = \d+\n", r.Out);
            Assert.Equal(Table.Values(r.Out).Sum(), Table.Total(r.Out));
            Table.SavedRoll(r, "Secret", "2d1+40", false);
            // The saved roll has displayExpression False, so the total shows only 2 + 40 = 42, and
            // "2d1" must appear nowhere.
            Run hidden = Run.Again(r.Home, "/press Secret");
            Assert.Contains("totalText: 42\n", hidden.Out);
            Assert.DoesNotContain("2d1", hidden.Out);
            Clean(r); Clean(hidden);
        }

        [Fact]
        public void HotkeyAddsItsDiceAndRollsItsSavedRoll()
        {
            Run r = Run.Player();
            Table.Die(r, "one", "K", 1, 1, 1, 1, 1, 1);
            Table.SavedRoll(r, "Three", "3d1", true, "J");
            // J rolls 3d1 (total 3). Each K then adds one die whose faces are all 1, and the total
            // shows only the sum with no expression: 4, then 5.
            Run keys = Run.Again(r.Home, "/key J", Table.Mark, "/key K", Table.Mark, "/key K");
            string[] p = Table.Parts(keys);
            Assert.Contains("totalText: 3d1 = 3\n", p[0]);
            Assert.Contains("totalText: 4\n", p[1]);
            Assert.Contains("totalText: 5\n", p[2]);
            Clean(keys);
        }

        [Fact]
        public void HotbarDieAddsOneDieAndThePlainTotal()
        {
            Run r = Run.Player(Table.Lines("3d1", "/press d6", "/press d4 dragup", "/mouse 960 700", Table.Peek(5)));
            Assert.Matches(@"dicePopupLabel: d6:   \d\n(.*\n)*dicePopupLabel: d4:   \d\n", r.Out);
            List<int> v = Table.Values(r.Out);
            // The first three popups are the 3d1 dice, so each shows 1; the added d6 and d4
            // follow.
            Assert.Equal(new[] { 1, 1, 1 }, v.Take(3));
            // After hotbar dice are added, the total is the bare sum of every die on the table.
            Assert.Equal(v.Sum().ToString(), Table.Totals(r.Out).Last());
            Clean(r);
        }

        [Fact]
        public void RerollGivesUnpinnedDiceNewValuesAndANewHistoryEntry()
        {
            // Die 1 is pinned before the first mark. The dice are then rerolled by the R key in
            // part 1 and by a click on the table in part 2.
            Run r = Run.Player(Table.Lines("2d100", "/click UIStuff.ShowDicePopup 1", "/press Pin", Table.Peek(2), Table.Mark,
                "/key R", Table.Peek(2), Table.Mark, "/mouse 960 700", Table.Peek(2)));
            string[] p = Table.Parts(r);
            for (int i = 1; i < 3; i++)
            {
                // Each reroll must add exactly one history entry.
                Assert.Single(Regex.Matches(p[i], @"Total: 2d100 = \d+\n"));
                // Values(p[0]) is [die 1 in the pin popup, die 1, die 2], so index 0 is the pinned
                // die, which must keep its value.
                Assert.Equal(Table.Values(p[0])[0], Table.Values(p[i])[0]);
                Assert.Equal(Table.Values(p[i]).Sum(), Table.Total(Table.Upto(p, i)));
            }
            // Die 2 must change at least once. With 100 faces, it keeps its value twice by chance
            // with odds 1 in 10,000.
            Assert.False(Table.Values(p[0])[2] == Table.Values(p[1])[1] && Table.Values(p[1])[1] == Table.Values(p[2])[1]);
            Clean(r);
        }

        [Fact]
        public void DraggingThrowsTheDiceAndReadsThemAgain()
        {
            Run r = Run.Player(Table.Lines("10d6", Table.Mark, "/drag 300 800 900 500", Table.Peek(10)));
            string[] p = Table.Parts(r);
            // The throw adds one history entry, with a time line before it.
            Assert.Single(Regex.Matches(p[1], @"Time: .*\nTotal: 10d6 = \d+\n"));
            Assert.Equal(Table.Values(p[1]).Sum(), Table.Total(Table.Upto(p, 1)));
            Clean(r);
        }

        [Fact]
        public void ClearKeepsPinnedDiceWhenSomeAreUnpinned()
        {
            // With die 1 pinned, Clear removes the others, so there is no die 2. Delete then
            // empties the table, giving the first "no die 1". The d4 dragged up and released at
            // the top edge leaves no die, giving the second.
            Run r = Run.Player("3d6", "/click UIStuff.ShowDicePopup 1", "/press Pin", "/click UIStuff.ClearDiceButton",
                "/click UIStuff.ShowDicePopup 1", "/click UIStuff.ShowDicePopup 2", "/key Delete", "/click UIStuff.ShowDicePopup 1",
                "/press d4 dragup", "/mouse 960 0", "/click UIStuff.ShowDicePopup 1");
            Assert.Contains("! no die 2 on the table\n", r.Out);
            Assert.Equal(2, Regex.Matches(r.Out, "! no die 1 on the table\n").Count);
            Assert.Equal("", Table.Totals(r.Out).Last());
            Clean(r);
        }

        [Fact]
        public void DicePopupSpinsDisregardsRerollsAndRemovesOneDie()
        {
            // When face 7 is already up, picking it changes nothing (a dropdown fires only on a change) and the popup stays open.
            Run r = Run.Player(Table.Lines("2d20", "/click UIStuff.ShowDicePopup 1", "/press Spindown", "/type UIStuff.spindownDropdown 7", "/click UIStuff.HidePopups", Table.Peek(2), Table.Mark,
                "/click UIStuff.ShowDicePopup 2", "/press Disregard", Table.Mark, "/click UIStuff.ShowDicePopup 1", "/press Reroll", Table.Peek(1), Table.Mark,
                "/click UIStuff.ShowDicePopup 2", "/press Remove", "/click UIStuff.ShowDicePopup 2"));
            string[] p = Table.Parts(r);
            // Skip(1) drops the value die 1 showed before it was spun, so v[0] is die 1 after the
            // spin and v[1] is die 2.
            List<int> v = Table.Values(p[0]).Skip(1).ToList();
            Assert.Equal(7, v[0]);
            Assert.Equal(7 + v[1], Table.Total(p[0]));
            // Die 2 was disregarded, so only die 1's 7 counts.
            Assert.Equal("2d20 = 7", Table.Totals(p[1]).Last());
            // The last value in part 2 is rerolled die 1, and die 2 is still disregarded, so the
            // total is that value alone.
            Assert.Equal(Table.Values(p[2]).Last(), Table.Total(Table.Upto(p, 2)));
            // Removing die 2 leaves a single d20 whose total is its own value.
            Assert.Equal("d20 = " + Table.Values(p[2]).Last(), Table.Totals(p[3]).Last());
            Assert.Contains("! no die 2 on the table\n", p[3]);
            Clean(r);
        }

        [Fact]
        public void HistoryKeepsTheNewestTwentyAndExpandsOnClick()
        {
            // Twenty rolls "2d1+0".."2d1+19" and then luckd1 make 21 entries. The oldest, "2d1 + 0
            // = 2", must be gone, while pressing "2d1 + 1 = 3" shows its two d1 dice. Pressing the
            // luck entry shows the sheet and luck = 4.
            Run r = Run.Player(Table.Lines(Enumerable.Range(0, 20).Select(i => "2d1+" + i).ToArray(), "luckd1", Table.Mark,
                "/press 2d1 + 0 = 2", "/press 2d1 + 1 = 3", Table.Mark, "/press luckd1 = 4"));
            string[] p = Table.Parts(r);
            Assert.Matches(@"Time: \d\d:\d\d\.\d\d\nTotal: luckd1 = 4\n", p[0]);
            Assert.Contains("! no button shows 2d1 + 0 = 2\n", p[1]);
            Assert.Equal(2, Regex.Matches(p[1], "Label: d1\nValue: 1\n").Count);
            Assert.Matches("SheetName: .+\n", p[2]);
            Assert.Contains("Value: luck = 4\n", p[2]);
            Clean(r);
        }

        [Fact]
        public void SpokenResultsPlayTheWordsInOrderWhenTheOptionIsOn()
        {
            Run off = Run.Player("3d1+20");
            Assert.Empty(Table.Played(off));
            Run r = Run.Player("/click OptionsScript.SetSpeakResults true", "3d1+20");
            // TakeLast(2) keeps only the words for this roll, in the order asserted: "20" and then
            // "3".
            Assert.Equal(new[] { "20", "3" }, Table.Played(r).TakeLast(2));
            Clean(r);
        }

        [Fact]
        public void TheMarkedDiceLieOnTheTableAtStart()
        {
            Run r = Run.Player(Table.Peek(3));
            // At start a d6 and a d20 lie on the table and nothing more, so popup 3 fails and the
            // two values make the total.
            Assert.Matches(@"dicePopupLabel: d6:   \d\n(.*\n)*dicePopupLabel: d20:   \d+\n", r.Out);
            Assert.Contains("! no die 3 on the table\n", r.Out);
            Assert.Equal(Table.Values(r.Out).Sum(), Table.Total(r.Out));
            Clean(r);
        }
    }

    /// <summary>
    /// The in-process tests share the game's statics, so this collection keeps them from running in
    /// parallel.
    /// </summary>
    [CollectionDefinition("Player in this process", DisableParallelization = true)]
    public class PlayerInThisProcess { }

    /// <summary>One start of the program for the class (the game's statics live as long as the process).</summary>
    public class BootedPlayer
    {
        public List<string> log = new List<string>();
        public BootedPlayer()
        {
            // HOME is set before Boot, so the program's data folder is made inside a fresh
            // temporary folder.
            Environment.SetEnvironmentVariable("HOME", Run.NewHome());
            Player.Boot();
            // The log handler is attached after Boot, so log lines written while booting are not
            // collected.
            UnityEngine.EngineHost.Logged += log.Add;
        }
    }

    /// <summary>
    /// The jobs whose results are no text (seasonal faces, touch ripples): the player runs in this process
    /// (Player.Boot, Player.Do) and the test looks at the scene. The dates are set as OptionsScript sets them
    /// on 1 April and 31 October.
    /// </summary>
    [Collection("Player in this process")]
    public class SceneJobTests : IClassFixture<BootedPlayer>
    {
        List<string> log;
        public SceneJobTests(BootedPlayer p) { log = p.log; }

        static List<string> FaceTexts()
        {
            // Passing true includes inactive children, so every face text of each active die is
            // read.
            return DieCounter.activeDice.SelectMany(d => d.GetComponentsInChildren<TMPro.TMP_Text>(true)).Select(t => t.text).ToList();
        }

        [Fact]
        public void AprilFoolsFacesAndTheHalloweenSkull()
        {
            try
            {
                OptionsScript.isFoolsDay = false;
                Player.Do("2d20");
                // With the flag off, some face of a 2d20 reads "20"; with it on, every face text
                // must read "1".
                Assert.Contains("20", FaceTexts());
                OptionsScript.isFoolsDay = true;
                Player.Do("2d20");
                Assert.All(FaceTexts(), t => Assert.Equal("1", t));
                HalloweenMode.isSpoopday = true;
                // 1200 frames give the skull die time to drop and its sound to play.
                string shown = Player.Do("/frames 1200");
                Assert.Contains("played: spell_ominous", log);
                Assert.Contains("Death", shown);
                Assert.Contains(DieCounter.activeDice, d => d.dieShape.shape == "Skull");
                Assert.DoesNotContain(log, l => l.StartsWith("Error"));
            }
            finally { OptionsScript.isFoolsDay = HalloweenMode.isSpoopday = false; }
        }

        [Fact]
        public void ATouchLeavesARippleThere()
        {
            // On an empty table the click settles at once, while the released ripple still fades (15 frames).
            Player.Do("/key Delete");
            // Delete empties the table first, so this click only leaves a ripple.
            Player.Do("/mouse 500 400");
            // Exactly one ripple must exist; Single throws if there are none or several.
            UnityEngine.UI.Image ripple = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>().Single(i => i.name.StartsWith("TouchEffect"));
            Assert.Equal(new UnityEngine.Vector3(500, 400, 0), ripple.transform.position);
            Assert.Same(UIStuff.instance.canvasScaler.transform, ripple.transform.parent);
            // 60 frames is well past the 15-frame fade, so the ripple must have been removed.
            Player.Do("/frames 60");
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>(), i => i.name.StartsWith("TouchEffect"));
            Assert.DoesNotContain(log, l => l.StartsWith("Error"));
        }
    }
}
