/*
 * Tests that dice, saved rolls and value sheets survive being written to disk, loaded by a fresh
 * run and saved again, and that older files are upgraded or moved on load. Each test first starts
 * a player run to get a home folder and writes files straight into it. It then starts the program
 * again on that home with a scripted list of presses, clicks and typed lines, and checks both the
 * printed output and the files left behind. The Colour and Face helpers and the Gem text build XML
 * in the exact layout the program writes, so whole files can be compared. The checked totals add
 * d1, so each total is the stored value plus one.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.BrowseEditJobTests;
using static Tests.Table;

namespace Tests
{
    /// <summary>The rules of saving and loading dice, rolls and value sheets, of the history and of file names.</summary>
    public class SaveLoadRuleTests
    {
        /// <summary>
        /// Splits the space-separated components into r, g, b and a attributes on a self-closing
        /// element. For example, ("diecolour", "0.25 0.5 0.75 1") gives an indented diecolour
        /// element with r="0.25" g="0.5" b="0.75" a="1" and a trailing newline. Fewer than four
        /// parts throws, and parts past the fourth are dropped.
        /// </summary>
        static string Colour(string tag, string rgba, string indent = "  ")
        {
            string[] c = rgba.Split(' ');
            return indent + "<" + tag + " r=\"" + c[0] + "\" g=\"" + c[1] + "\" b=\"" + c[2] + "\" a=\"" + c[3] + "\" />\n";
        }

        /// <summary>
        /// The value and display arguments carry everything after the opening quote of each type
        /// attribute. Each must therefore supply its own closing quote and then either a
        /// self-closing end or its child elements and closing tag.
        /// </summary>
        static string Face(int i, string value, string display)
        {
            return "  <face index=\"" + i + "\">\n    <value type=\"" + value + "\n    <display type=\"" + display + "\n  </face>\n";
        }

        // A die with every kind of face value and display and a non-default look, as the program writes it.
        static readonly string Gem = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<die label=\"Gem\">\n  <shape>Cube</shape>\n  <facecount>6</facecount>\n"
            + "  <dieformat SOURCE version=\"1.42\" />\n  <hotkey>G</hotkey>\n  <shader>Magic</shader>\n  <surface_metal>True</surface_metal>\n"
            + "  <surface_gloss>0.25</surface_gloss>\n  <surface_normaltexture>Stone</surface_normaltexture>\n  <frame_material>Gold</frame_material>\n  <sharpedges>False</sharpedges>\n"
            + "  <diescale>1.5</diescale>\n  <facesscale>0.75</facesscale>\n  <facesspin>45</facesspin>\n"
            + "  <facefont>Serif</facefont>\n  <hasCharacterBias>True</hasCharacterBias>\n" + Colour("diecolour", "0.25 0.5 0.75 1")
            + Colour("diecolourb", "1 0 0.5 1") + "  <diemarblingcontrast>2.5</diemarblingcontrast>\n  <diemarblingpattern>Marble 3</diemarblingpattern>\n"
            + Colour("facecolour", "0 0 0 1") + Colour("highlightcolour", "0 1 0 1")
            + Face(0, "Number\">\n      <val>7</val>\n    </value>", "CopyValue\" />")
            + Face(1, "String\">\n      <val>Crit</val>\n    </value>", "String\">\n      <displaystring>X</displaystring>\n    </display>")
            + Face(2, "RandomRange\">\n      <minval>3</minval>\n      <maxval>5</maxval>\n    </value>",
                "Image\">\n      <imagepath>coin_heads</imagepath>\n      <pipimage>True</pipimage>\n      <pipscale>0.5</pipscale>\n      <pipcount>3</pipcount>\n    </display>")
            + Face(3, "Reroll\" />", "CopyValue\" />")
            // A face's size, spin, sound and colour are written inside its display element.
            + Face(4, "Number\">\n      <val>-2</val>\n    </value>", "CopyValue\">\n      <facescale>0.5</facescale>\n      <facespin>90</facespin>\n"
                + "      <soundEffect>spell_ominous</soundEffect>\n" + Colour("faceColorOverwrite", "1 1 0 1", "      ") + "    </display>")
            + Face(5, "Number\">\n      <val>6</val>\n    </value>", "Image\">\n      <imagepath>Circle</imagepath>\n    </display>")
            + "</die>";

        // The program's own name for the files it writes, as an installed die carries it.
        static string Source(Run r) { return Regex.Match(Read(r.Dice("d6.xml")), "source=\"[^\"]*\"").Value; }

        [Fact]
        public void DieFileComesBackTheSameAfterARestartAndASave()
        {
            Run a = Run.Player();
            // The SOURCE placeholder takes the attribute read from an installed die, so the
            // dieformat line can come back from a save unchanged.
            string gem = Gem.Replace("SOURCE", Source(a));
            File.WriteAllText(a.Dice("Gem.xml"), gem);
            // Opening the editor and finishing without changes makes the program write the loaded
            // die again. The check that follows compares that output with the original text as a
            // whole.
            Run r = Run.Again(a.Home, "/press Gem secondary", "/press Edit", "/click DieCollection.FinishSOEdit");
            Assert.Contains("labelInputField: Gem\n", r.Out);
            Assert.Equal(gem, Read(r.Dice("Gem.xml")));
            Clean(r);
        }

        [Fact]
        public void OldDieFilesAreUpgradedOnLoad()
        {
            Run a = Run.Player();
            // Before format 1.32 "Cube" meant the rounded cube; old "DotsNN" images became pips.
            File.WriteAllText(a.Dice("Old.xml"), "<die label=\"Old\">\n  <shape>Cube</shape>\n  <facecount>6</facecount>\n  <dieformat " + Source(a) + " version=\"1.2\" />\n"
                + string.Concat(Enumerable.Range(0, 6).Select(i => Face(i, "Number\">\n      <val>1</val>\n    </value>", "Image\">\n      <imagepath>Dots0" + (i + 1) + "</imagepath>\n    </display>")))
                + "</die>");
            // Without a shape, the first shape with enough faces is taken.
            File.WriteAllText(a.Dice("Tri.xml"), "<die label=\"Tri\">\n  <facecount>3</facecount>\n"
                + string.Concat(Enumerable.Range(0, 3).Select(i => Face(i, "Number\">\n      <val>" + i + "</val>\n    </value>", "CopyValue\" />"))) + "</die>");
            // Both dice are opened and finished without edits, so the saved files show only what
            // loading did to them.
            Run r = Run.Again(a.Home, "/press Old secondary", "/press Edit", "/click DieCollection.FinishSOEdit", "/press Tri secondary", "/press Edit", "/click DieCollection.FinishSOEdit");
            string old = Read(r.Dice("Old.xml"));
            Assert.Contains("<shape>Smoothed Cube</shape>", old);
            // Every face was written with value 1, so this expects the upgrade to give at least
            // one face value 4, shown as a Circle image with pips.
            Assert.Contains("<val>4</val>\n    </value>\n    <display type=\"Image\">\n      <imagepath>Circle</imagepath>\n      <pipimage>True</pipimage>", old);
            // Three faces fit a tetrahedron, which is the shape expected here.
            Assert.Contains("<shape>Tetrahedron</shape>", Read(r.Dice("Tri.xml")));
            Clean(r);
        }

        [Fact]
        public void SavedRollFileComesBackTheSame()
        {
            // A roll with non-default icon, hotkey and both colours, in the exact layout a save
            // produces.
            string hit = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<roll label=\"Hit\">\n  <iconname>coin_tails</iconname>\n  <expression>d1+2</expression>\n"
                + "  <displayExpression>False</displayExpression>\n  <hotkey>F3</hotkey>\n" + Colour("labelcolour", "1 0.5 0 1") + Colour("iconcolour", "0 0 1 0.5") + "</roll>";
            Run a = Run.Player();
            File.WriteAllText(a.Dice("Hit.xml"), hit);
            // The main view is shown first; the roll is then opened and finished unchanged so it
            // is saved again.
            Run r = Run.Again(a.Home, "/click UIStuff.ShowMain", "/press Hit secondary", "/press Edit", "/click DieCollection.FinishSavedRollEdit");
            Assert.Equal(hit, Read(r.Dice("Hit.xml")));
            Clean(r);
        }

        [Fact]
        public void ValueSheetsLoadOnlyEnabledValuesCountAndChangesAreSaved()
        {
            Run a = Run.Player();
            // The sheets file sits one folder above the dice folder.
            string sheets = a.Dice("../userValueSheets.xml");
            File.WriteAllText(sheets, "<uservaluesets>\n  <uservalueset name=\"Off\">\n    <setcolour r=\"1\" g=\"0\" b=\"0\" a=\"1\" />\n    <enabled>False</enabled>\n"
                + "    <userval valname=\"five\" valvalue=\"5\" />\n  </uservalueset>\n  <uservalueset name=\"Hero\">\n    <setcolour r=\"1\" g=\"1\" b=\"1\" a=\"1\" />\n"
                + "    <enabled>True</enabled>\n    <userval valname=\"str\" valvalue=\"3\" />\n  </uservalueset>\n</uservaluesets>");
            // Before the menu, the three lines try a value in an enabled sheet (str), a value only
            // in a disabled sheet (five) and a name in no sheet (luck). In the menu the toggle and
            // Delete run, and the file checks below expect Off enabled and Hero gone. The same
            // lines are then tried again.
            Run r = Run.Again(a.Home, "str + d1", "five + d1", "luck + d1", "/click UIStuff.GoToMenu UserValues",
                "/type UserVarGroupPanelRefs.groupEnablednessToggle on", "/press Delete", "/click UIStuff.ShowMain", "five + d1", "str + d1");
            Assert.Contains("totalText: str + d1 = 4\n", r.Out);
            // Only output before the first group name is searched, because five + d1 = 6 is
            // expected later, once Off is enabled.
            Assert.DoesNotContain("totalText: five + d1 = 6\n", r.Out.Substring(0, r.Out.IndexOf("groupNameText")));
            Assert.DoesNotContain("totalText: luck + d1 = 5\n", r.Out);
            Assert.Contains("groupNameText: Off\n", r.Out);
            Assert.Contains("totalText: five + d1 = 6\n", r.Out);
            // str is 3, so d1 gives 4, and this must happen just once: after Hero is deleted, the
            // second str line must not reach that total.
            Assert.Single(Regex.Matches(r.Out, @"totalText: str \+ d1 = 4\n"));
            string x = Read(sheets);
            Assert.Contains("<enabled>True</enabled>\n    <userval valname=\"five\"", x);
            Assert.DoesNotContain("Hero", x);
        }

        [Fact]
        public void OldValueSetsFileIsMovedToTheNewPlace()
        {
            Run a = Run.Player();
            // Desktop builds kept it beside the program's data folder, joined with a backslash.
            string old = Directory.CreateDirectory(Path.Combine(a.Home, ".local", "share", "DiceRoller")).FullName + "/Data\\userValueSets.xml";
            File.WriteAllText(old, "<uservaluesets>\n  <uservalueset name=\"Old\">\n    <enabled>True</enabled>\n    <userval valname=\"legacy\" valvalue=\"7\" />\n  </uservalueset>\n</uservaluesets>");
            Run r = Run.Again(a.Home, "legacy + d1");
            // 7 plus the d1 roll gives 8, which shows the old sheet was read.
            Assert.Contains("totalText: legacy + d1 = 8\n", r.Out);
            // The old file must be gone and its sheet must be found in the new file.
            Assert.False(File.Exists(old));
            Assert.Contains("legacy", Read(r.Dice("../userValueSheets.xml")));
            Clean(r);
        }

        [Fact]
        public void TakenNamesGetANumberSuffix()
        {
            Run a = WithLoot();
            string home = a.Home;
            // Each clone is made from the original, so the second clone of a name must skip the
            // name the first clone took.
            Run r = Run.Again(home, "/press d6 secondary", "/press Clone", "/press d6 secondary", "/press Clone", "/press 2d6 secondary", "/press Clone",
                "/press 2d6 secondary", "/press Clone", "/press Loot secondary", "/press Clone", "/press Loot secondary", "/press Clone",
                "/press d10 secondary", "/press Edit", "/type DieEdit.labelInputField d8", "/click DieCollection.FinishSOEdit",
                "/press d6 secondary", "/press Edit", "/click FaceSetupReferences.BeginSelectImageFromList", "/press Import", Png(home, "cat.png"),
                "/press Import", Png(home, "cat.png"));
            // Cloning Loot gives a folder whose contents keep their own names. Renaming d10 to d8
            // is expected to end in d8 2.xml, and importing the same image a second time is
            // expected to give cat 2.png.
            foreach (string f in new[] { "d6 Copy.xml", "d6 Copy 2.xml", "2d6 Copy 2.xml", "Loot Copy 2/d4.xml", "d8 2.xml", "cat.png", "cat 2.png" })
                Assert.True(File.Exists(r.Dice(f)), f);
            // The number is added only to the file name: the second d6 clone still carries the
            // label d6 Copy, and the renamed die keeps the label d8.
            Assert.Contains("<die label=\"d6 Copy\">", Read(r.Dice("d6 Copy 2.xml")));
            Assert.Contains("<die label=\"d8\">", Read(r.Dice("d8 2.xml")));
            Clean(r);
        }
    }
}
