/*
 * End-to-end tests that drive the dice player through scripted steps and check its printed output,
 * its stderr and the files it leaves in a home folder. Each test starts with Run.Player, or with
 * Run.Again on an existing home to act as a restart, and passes steps such as typed expressions
 * and /press, /click, /type and /key commands, then ends with Clean. Where a script holds Mark
 * steps, the asserts index Parts(r) as the output before the first Mark, between Marks, and after
 * the last one. Saved state is checked by reading dice XML through Read, the prefs file through
 * Prefs, and what a later run on the same home lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.Table;

namespace Tests
{
    /// <summary>The jobs of browsing, editing, files, menus and options, one test each, through the player.</summary>
    public class BrowseEditJobTests
    {
        /// <summary>
        /// Reads the first file named prefs found anywhere under the run's .config folder; with no
        /// such file the [0] index throws and the test fails.
        /// </summary>
        internal static string Prefs(Run r) { return File.ReadAllText(Directory.GetFiles(Path.Combine(r.Home, ".config"), "prefs", SearchOption.AllDirectories)[0]); }
        // A first run that installs the default dice, then a bag "Loot" holding the d4.
        internal static Run WithLoot()
        {
            Run r = Run.Player();
            // The d4 file is moved, not copied, so the root no longer lists d4 and only the bag
            // holds it.
            Directory.CreateDirectory(r.Dice("Loot"));
            File.Move(r.Dice("d4.xml"), r.Dice("Loot/d4.xml"));
            return r;
        }
        /// <summary>
        /// Writes a fixed set of bytes under the given name in the home folder and returns the full
        /// path, which the import tests type as a step in answer to the file chooser.
        /// </summary>
        internal static string Png(string home, string name)
        {
            string path = Path.Combine(home, name);
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
            return path;
        }

        [Fact]
        public void BagButtonShowsItsFolderAndTheFolderIsKept()
        {
            Run a = WithLoot();
            // p[0] is the start-up view, p[1] follows entering Loot, p[2] follows going back with
            // .., and the last press re-enters Loot, so the prefs and a fresh run should both
            // reflect the bag.
            Run r = Run.Again(a.Home, Mark, "/press Loot", Mark, "/press ..", Mark, "/press Loot");
            string[] p = Parts(r);
            Assert.Contains("Label: Loot\n", p[0]);
            Assert.DoesNotContain("Label: d4\n", p[0]);
            Assert.Contains("Label: d4\n", p[1]);
            Assert.Contains("Label: ..\n", p[1]);
            Assert.DoesNotContain("Label: d6\n", p[1]);
            Assert.Contains("Label: d6\n", p[2]);
            // The current folder is remembered in the prefs as a path ending in a slash.
            Assert.Contains("Loot/", Prefs(r));
            // A restart with no steps still opens inside Loot: d4 is listed and the root's d6 is
            // not.
            Run again = Run.Again(a.Home);
            Assert.Contains("Label: d4\n", again.Out);
            Assert.DoesNotContain("Label: d6\n", again.Out);
            Clean(r);
        }

        [Fact]
        public void NewDieOpensInDesignerIsSavedOnSaveAndGoneOnCancel()
        {
            // Two new dice are started: the first is saved with FinishSOEdit before the Mark, the
            // second is thrown away with CancelSOEdit.
            Run r = Run.Player("/press +", "/press Die", "/click DieCollection.FinishSOEdit", Mark, "/press +", "/press Die", "/click DieCollection.CancelSOEdit");
            Assert.Matches(@"labelInputField: New d\d+\n", r.Out);
            // Exactly one New d*.xml must exist, so the cancelled die wrote no file.
            string[] saved = Directory.GetFiles(r.Dice(), "New d*.xml");
            Assert.Single(saved);
            Assert.Matches("<die label=\"New d\\d+\">", File.ReadAllText(saved[0]));
            Assert.Matches(@"Label: New d\d+\n", Parts(r)[0]);
            // A restart lists the saved die once, so the cancelled one left no entry either.
            Assert.Single(Regex.Matches(Run.Again(r.Home).Out, @"Label: New d\d+\n"));
            Clean(r);
        }

        [Fact]
        public void DesignerChangesAreSavedAsCopyOrCancelled()
        {
            // One die, d6, is edited three times: the first save renames it Hero with all the
            // listed changes, the second saves a copy with the shader stepped once more, and the
            // third renames it Zed and cancels.
            Run r = Run.Player("/press d6 secondary", "/press Edit", "/type DieEdit.labelInputField Hero",
                "/type FaceSetupReferences.inputField_valueNumber 9", "/click FaceSetupReferences.ToggleShowMore",
                "/type FaceSetupReferences.soundEffectDropdown spell_ominous", "/type FaceSetupReferences.faceScaleSlider 0.5",
                "/click DieEdit.ShaderChange 1", "/click DieEdit.FontChange 1", "/type DieEdit.sizeSlider 0.5", "/click DieEdit.ToggleMetallicity",
                "/click NewColorPanel.OpenSelector true", "/type ColorSelectionUI.saturationSlider 1", "/key Escape",
                "/click DieEdit.SetHotkey", "/key J", "/click UIStuff.ShowMenu shapeSelect", "/press Dodecahedron",
                "/click DieCollection.FinishSOEdit", Mark,
                "/press Hero secondary", "/press Edit", "/click DieEdit.ShaderChange 1", "/click DieCollection.FinishSOEditAsCopy",
                "/press Hero secondary", "/press Edit", "/type DieEdit.labelInputField Zed", "/click DieCollection.CancelSOEdit");
            // Choosing a sound in the dropdown plays it, and the play is reported on stderr.
            Assert.Contains("played: spell_ominous", r.Err);
            Assert.Contains("Label: Hero\n", Parts(r)[0]);
            // Saving under a new label renames the file, so d6.xml is gone; the cancelled Zed
            // rename writes nothing.
            Assert.False(File.Exists(r.Dice("d6.xml")));
            Assert.False(File.Exists(r.Dice("Zed.xml")));
            // Hero.xml is read after the copy was saved, yet it keeps Glitter while the copy below
            // has Clear, so FinishSOEditAsCopy leaves the source file as it was; choosing
            // Dodecahedron sets both the shape and a face count of 12.
            string x = Read(r.Dice("Hero.xml"));
            foreach (string s in new[] { "<die label=\"Hero\">", "<shape>Dodecahedron</shape>", "<facecount>12</facecount>", "<hotkey>J</hotkey>",
                "<shader>Glitter</shader>", "<surface_metal>True</surface_metal>", "<diescale>0.5</diescale>", "<facefont>Serif</facefont>",
                "<diecolour r=\"0.5\" g=\"0\" b=\"0\"", "<val>9</val>", "<facescale>0.5</facescale>", "<soundEffect>spell_ominous</soundEffect>" })
                Assert.Contains(s, x);
            string copy = Read(r.Dice("Hero Copy.xml"));
            Assert.Contains("<die label=\"Hero Copy\">", copy);
            Assert.Contains("<shader>Clear</shader>", copy);
            Clean(r);
        }

        [Fact]
        public void NewRollTakesTheExpressionBarsRollAndIsSaved()
        {
            // The roll editor opened from + starts with the expression bar's text, 3d1+1 (p[0]);
            // the saved Fireball rolls 8d1, and with each d1 giving 1 the total in p[2] is 8.
            Run r = Run.Player("3d1+1", "/press +", "/press Roll", Mark, "/type SavedRollEditor.labelInput Fireball",
                "/type SavedRollEditor.expressionInput 8d1", "/click DieCollection.FinishSavedRollEdit", Mark, "/press Fireball");
            string[] p = Parts(r);
            Assert.Contains("expressionInput: 3d1+1\n", p[0]);
            Assert.Contains("Label: Fireball\n", p[1]);
            Assert.Contains("totalText: 8d1 = 8\n", p[2]);
            Assert.Contains("<roll label=\"Fireball\">", Read(r.Dice("Fireball.xml")));
            Assert.Contains("<expression>8d1</expression>", Read(r.Dice("Fireball.xml")));
            Clean(r);
        }

        [Fact]
        public void RollEditorSavesLabelExpressionFlagHotkeyColourAndIcon()
        {
            Run r = Run.Player("/press 2d6 secondary", "/press Edit", "/type SavedRollEditor.labelInput Two",
                "/type SavedRollEditor.expressionInput 2d1", "/type SavedRollEditor.displayExpressionToggle off",
                "/click SavedRollEditor.SetHotkey", "/key K", "/press Label Color", "/type ColorSelectionUI.saturationSlider 1", "/key Escape",
                "/press Icon Color", "/type ColorSelectionUI.saturationSlider 1", "/key Escape", "/click SavedRollEditor.BeginChooseRollIcon",
                "/click DieImages.SelectImage 2", "/click DieCollection.FinishSavedRollEdit", Mark, "/press Two", Mark,
                "/press Two secondary", "/press Edit", "/type SavedRollEditor.expressionInput 3d1", "/click DieCollection.FinishSavedRollEditAsCopy",
                "/press Two secondary", "/press Edit", "/type SavedRollEditor.expressionInput 4d1", "/click DieCollection.CancelSavedRollEdit");
            // With displayExpression off the total line is just the number: 2d1 gives 1 + 1 = 2,
            // with no expression in front.
            Assert.Contains("totalText: 2\n", Parts(r)[1]);
            // The label change renamed 2d6.xml to Two.xml.
            Assert.False(File.Exists(r.Dice("2d6.xml")));
            // Read at the end, Two.xml still holds 2d1: the copy took 3d1 and the cancelled edit's
            // 4d1 was dropped.
            string x = Read(r.Dice("Two.xml"));
            foreach (string s in new[] { "<roll label=\"Two\">", "<expression>2d1</expression>", "<displayExpression>False</displayExpression>",
                "<hotkey>K</hotkey>", "<labelcolour r=\"1\" g=\"0\" b=\"0\"", "<iconcolour r=\"0.35\" g=\"0\" b=\"0\"",
                "<iconname>coin_heads</iconname>" })
                Assert.Contains(s, x);
            Assert.Contains("<expression>3d1</expression>", Read(r.Dice("Two Copy.xml")));
            Clean(r);
        }

        [Fact]
        public void CloneSavesACopyBesideADieARollAndABag()
        {
            Run a = WithLoot();
            // Each Clone appends " Copy" to the label and the file name; the bag's copy is a
            // folder that carries its d4 with it.
            Run r = Run.Again(a.Home, "/press d6 secondary", "/press Clone", "/press 2d6 secondary", "/press Clone", "/press Loot secondary", "/press Clone");
            Assert.Contains("<die label=\"d6 Copy\">", Read(r.Dice("d6 Copy.xml")));
            Assert.Contains("<roll label=\"2d6 Copy\">", Read(r.Dice("2d6 Copy.xml")));
            Assert.True(File.Exists(r.Dice("Loot Copy/d4.xml")));
            foreach (string s in new[] { "d6 Copy", "2d6 Copy", "Loot Copy" }) Assert.Contains("Label: " + s + "\n", r.Out);
            Clean(r);
        }

        [Fact]
        public void DeleteRemovesDieAndRollAtOnceAndABagAfterAsking()
        {
            Run a = WithLoot();
            // The die and the roll go at the first Delete; the bag's Delete opens a confirm popup,
            // which Cancel dismisses, so Loot/d4.xml survives.
            Run r = Run.Again(a.Home, "/press d6 secondary", "/press Delete", "/press 2d6 secondary", "/press Delete",
                "/press Loot secondary", "/press Delete", "/press Cancel");
            Assert.Contains("popupTitleText: Delete Dice Bag?\n", r.Out);
            Assert.False(File.Exists(r.Dice("d6.xml")));
            Assert.False(File.Exists(r.Dice("2d6.xml")));
            Assert.True(File.Exists(r.Dice("Loot/d4.xml")));
            // A second run on the same home deletes the bag: the second Delete presses the popup's
            // confirm button, and the folder goes with its contents.
            Run.Again(a.Home, "/press Loot secondary", "/press Delete", "/press Delete");
            Assert.False(Directory.Exists(r.Dice("Loot")));
            Clean(r);
        }

        [Fact]
        public void MoveToBagMovesADieARollAndABag()
        {
            Run a = WithLoot();
            Directory.CreateDirectory(a.Dice("Gear"));
            // Bags are offered as destinations by path, such as /Loot; the Mark after Move on Gear
            // makes p[0] end with that destination list.
            Run r = Run.Again(a.Home, "/press d6 secondary", "/press Move", "/press /Loot", "/press 2d6 secondary", "/press Move", "/press /Loot",
                "/press Gear secondary", "/press Move", Mark, "/press /Loot", "/press Loot");
            // Only the text after the last listing of the Move button is checked, so Gear is not
            // offered as a destination for itself.
            Assert.DoesNotContain("Label: /Gear\n", Parts(r)[0].Substring(Parts(r)[0].LastIndexOf("Label: Move")));
            foreach (string f in new[] { "Loot/d6.xml", "Loot/2d6.xml" }) Assert.True(File.Exists(r.Dice(f)));
            Assert.True(Directory.Exists(r.Dice("Loot/Gear")));
            Assert.False(File.Exists(r.Dice("d6.xml")));
            // p[1] is Loot's listing after the moves: the moved d6, 2d6 and Gear beside the d4
            // from WithLoot.
            foreach (string s in new[] { "d4", "d6", "2d6", "Gear" }) Assert.Contains("Label: " + s + "\n", Parts(r)[1]);
            Clean(r);
        }

        [Fact]
        public void BagEditorMakesAndRenamesABag()
        {
            // + then Bag opens the bag editor named New Bag (p[0]); Edit on an existing bag fills
            // the field with its name (p[2]), and renaming moves the folder, so Loot no longer
            // exists.
            Run r = Run.Player("/press +", "/press Bag", Mark, "/type BagEditor.bagNameField Loot", "/click BagEditor.ConfirmEditBag", Mark,
                "/press Loot secondary", "/press Edit", Mark, "/type BagEditor.bagNameField Gear", "/click BagEditor.ConfirmEditBag");
            string[] p = Parts(r);
            Assert.Contains("bagNameField: New Bag\n", p[0]);
            Assert.Contains("Label: Loot\n", p[1]);
            Assert.Contains("bagNameField: Loot\n", p[2]);
            Assert.Contains("Label: Gear\n", p[3]);
            Assert.True(Directory.Exists(r.Dice("Gear")));
            Assert.False(Directory.Exists(r.Dice("Loot")));
            Clean(r);
        }

        [Fact]
        public void ImportedImageIsCopiedAndPutOnAFace()
        {
            string home = Run.NewHome();
            // The image list runs loaded, preset (5 in the scene), imported images: the import is number 5.
            Run r = Run.Again(home, "/press d6 secondary", "/press Edit", "/click FaceSetupReferences.ToggleDisplayType",
                "/click FaceSetupReferences.ToggleDisplayType", "/click FaceSetupReferences.BeginSelectImageFromList", "/press Import",
                Png(home, "cat.png"), "/click DieImages.SelectImage 5", "/click DieCollection.FinishSOEdit");
            // The chooser title lists the accepted extensions; the picked file is copied into the
            // dice folder and the face stores its file name, not the full path.
            Assert.Contains("Select Image (png, jpg, jpeg)", r.Out);
            Assert.True(File.Exists(r.Dice("cat.png")));
            Assert.Contains("<display type=\"Image\">\n      <imagepath>cat.png</imagepath>", Read(r.Dice("d6.xml")));
            Clean(r);
        }

        [Fact]
        public void ImportedImageCanBeDeletedPresetsCannot()
        {
            string home = Run.NewHome();
            // F_plus is a preset image and refuses deletion (p[1]), and Confirm closes that
            // notice; the imported cat.png asks first (p[2]) and the last Delete confirms it,
            // removing the copied file.
            Run r = Run.Again(home, "/press d6 secondary", "/press Edit", "/click FaceSetupReferences.BeginSelectImageFromList", "/press Import",
                Png(home, "cat.png"), Mark, "/press F_plus secondary", "/press Delete", Mark, "/press Confirm", "/press cat.png secondary", "/press Delete", Mark, "/press Delete");
            string[] p = Parts(r);
            Assert.Contains("popupTitleText: Cannot Delete Image\n", p[1]);
            Assert.Contains("popupTitleText: Delete Image?\n", p[2]);
            Assert.False(File.Exists(r.Dice("cat.png")));
            Clean(r);
        }

        [Fact]
        public void ValueSheetIsSavedAndItsValuesRoll()
        {
            // The value name is typed as my bonus, with a space; the asserts expect it stored and
            // shown as mybonus.
            Run r = Run.Player("/click UIStuff.GoToMenu UserValues", "/press Add Value Sheet", "/press Edit", "/type UserVars.groupNameInput Hero",
                "/press Add Value", "/type UserVarSetupPanelRefs.valNameText my bonus", "/type UserVarSetupPanelRefs.valValueText 3",
                "/click UIStuff.ShowMain", "mybonus + d1", "mybonusd1", "dmybonus");
            Assert.Contains("valNameText: mybonus\n", r.Out);
            // Worked through: mybonus + d1 is 3 + 1 = 4; mybonusd1 is 3d1, three one-faced dice,
            // so 3; dmybonus is a d3, so 1, 2 or 3.
            Assert.Contains("totalText: mybonus + d1 = 4\n", r.Out);
            Assert.Contains("totalText: mybonusd1 = 3\n", r.Out);
            Assert.Matches(@"totalText: dmybonus = [123]\n", r.Out);
            // Value sheets are saved one level above the dice folder, in userValueSheets.xml.
            string x = Read(r.Dice("../userValueSheets.xml"));
            Assert.Contains("<uservalueset name=\"Hero\">", x);
            Assert.Contains("<userval valname=\"mybonus\" valvalue=\"3\" />", x);
            Clean(r);
        }

        [Fact]
        public void MenusOpenAndEscClosesTheTopLayer()
        {
            // p[0] follows opening Credits, p[1] to p[3] follow the three Escapes, p[4] follows +
            // Escape Bag, p[5] follows the escaped die edit, and p[6] is the d6 menu opened
            // afterwards.
            Run r = Run.Player("/click UIStuff.GoToMenu Credits", Mark, "/key Escape", Mark, "/key Escape", Mark, "/key Escape", Mark,
                "/press +", "/key Escape", "/press Bag", Mark, "/click UIStuff.ShowMain", "/press d6 secondary", "/press Edit",
                "/type DieEdit.labelInputField Zed", "/key Escape", Mark, "/press d6 secondary");
            string[] p = Parts(r);
            Assert.Contains("uiMenuTitle: Credits\n", p[0]);
            Assert.Contains("uiMenuTitle: MenuTop\n", p[1]);
            // The second Escape closes MenuTop and prints nothing.
            Assert.Equal("", p[2]);
            Assert.Contains("resolutionText: 1920 x 1080\n", p[3]);
            // Escape closed the + menu, so no Bag button is there to press.
            Assert.Contains("! no button shows Bag\n", p[4]);
            // The d6 menu still opens under its old label and no Zed.xml exists, so Escape in the
            // die editor discarded the rename.
            Assert.Contains("Label: Edit\n", p[6]);
            Assert.False(File.Exists(r.Dice("Zed.xml")));
            Clean(r);
        }

        [Fact]
        public void CreditsShowTheVersion()
        {
            Run r = Run.Player("/click UIStuff.GoToMenu Credits");
            Assert.Contains("creditsText: v1.42\nDice models, sounds and pictures: placeholders.", r.Out);
            Clean(r);
        }

        [Fact]
        public void DocumentationOpensItsAddress()
        {
            Run r = Run.Player("/click UIStuff.GotoDocumentation");
            Assert.Contains("OpenURL: http://docs.example/dice/documentation/", r.Err);
            Clean(r);
        }

        [Fact]
        public void QuitEndsTheProgram()
        {
            // Steps after the quit are not run: 7d1 never reaches the output.
            Run r = Run.Player("/click UIStuff.GoQuit", "7d1");
            Assert.Contains("Quit", r.Err);
            Assert.DoesNotContain("7d1", r.Out);
            Clean(r);
        }

        [Fact]
        public void ExpressionBarChoiceIsKeptAcrossRestarts()
        {
            Run r = Run.Player("2d6", "/click UIStuff.ToggleExpressionBar");
            Assert.Contains("rollExpressionInputField: 2d6\n", r.Out);
            Run again = Run.Again(r.Home, "/click UIStuff.ToggleHotbar");
            Assert.Contains("rollExpressionInputField: 2d6\n", again.Out);
            Assert.DoesNotContain("rollExpressionInputField", Run.Again(r.Home).Out);
            Clean(r);
        }

        [Fact]
        public void ToggleUIKeyHidesAndShowsTheMainUI()
        {
            // While the UI is hidden a typed roll prints no total (p[1]); once shown again the
            // total appears, with 1d1+2 written back as d1 + 2 and d1 giving 1, so 3.
            Run r = Run.Player("/click UIStuff.ShowMain", "/key H", Mark, "1d1+2", Mark, "/key H");
            string[] p = Parts(r);
            Assert.DoesNotContain("totalText", p[1]);
            Assert.Contains("totalText: d1 + 2 = 3\n", p[2]);
            Clean(r);
        }

        [Fact]
        public void CameraModeAndPoseAreKept()
        {
            // Free mode, a quarter turn right with the mouse (0.1 degree a pixel), then forward: along world x, not z.
            Run r = Run.Player("/key C", "/mouse 900 0", "/key W");
            string first = Prefs(r);
            Assert.Contains("SessionCameraMode\tFree", first);
            // 900 pixels at 0.1 degree each give the 90.0 yaw; the step forward then changes x
            // only, leaving z at -1.85.
            Assert.Contains("SessionCameraRotY\t90.0", first);
            Assert.Matches(@"SessionCameraPosX\t0\.01", first);
            Assert.Contains("SessionCameraPosZ\t-1.85\n", first);
            string pose = string.Join("\n", first.Split('\n').Where(l => l.Contains("SessionCamera")));
            // A restart with no steps keeps every SessionCamera line as it was.
            Assert.Contains(pose, Prefs(Run.Again(r.Home)));
            // Pressing C again switches back to Fixed, and that is saved too.
            Run again = Run.Again(r.Home, "/key C");
            Assert.Contains("SessionCameraMode\tFixed", Prefs(again));
            Clean(r);
        }

        [Fact]
        public void RebindGivesAControlANewKey()
        {
            // Cancel leaves the rebind screen for the setup screen it is opened from.
            Run r = Run.Player("/click UIStuff.OpenRebindMenu", "Clear Dice", "F5", Mark, "/key Escape", "1d1+1", Mark, "/key Delete", Mark, "/key F5");
            // p[0] confirms the binding; p[2], after pressing the old key Delete, is empty, so
            // Delete no longer clears; in p[3] F5 clears and the total line is left empty.
            string[] p = Parts(r);
            Assert.Contains("Rebind: Clear Dice is F5", p[0]);
            Assert.Contains("uiMenuTitle: MenuTop\n", p[1]);
            Assert.Equal("", p[2]);
            Assert.Equal("totalText: \n", p[3]);
            Clean(r);
        }

        [Fact]
        public void PoolValuesOptionShowsTheDiceBehindTheTotal()
        {
            // Off at first: only the total; switched on, the values the expression was worked out from follow it.
            Run r = Run.Player("3d1+2", Table.Mark, "/click OptionsScript.SetShowPoolValues true", "3d1+2");
            string[] p = Table.Parts(r);
            Assert.Contains("totalText: 3d1 + 2 = 5\n", p[0]);
            Assert.DoesNotContain("3+2", p[0]);
            Assert.Contains("totalText: 3d1 + 2 = 5\n3+2\n", p[1]);
            Clean(r);
        }

        [Fact]
        public void ExpressionStatisticsOf2d6()
        {
            Run r = Run.Player(Table.Tester("2d6"));
            // Across 1000 rolls of 2d6 the lowest and highest must be the exact bounds 2 and 12,
            // and the average, 7 in theory, must lie between 6.5 and 7.5.
            Match m = Regex.Match(r.Out, @"statsText: 2d6 rolled 1000 times\nAverage: ([\d.]+)\nLowest: 2\nHighest: 12\n");
            Assert.True(m.Success, r.Out);
            // Parsed with the invariant culture, since the printed average uses a dot whatever the
            // machine's locale.
            double avg = double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(avg, 6.5, 7.5);
            Clean(r);
        }

        [Fact]
        public void OrientationButtonAllowsEveryOrientation()
        {
            Run r = Run.Player("/click AndroidChangeAutoRotation.ChangeOrientation");
            Assert.Matches(@"Screen orientation: AutoRotation \(may turn to: Portrait PortraitUpsideDown LandscapeLeft LandscapeRight\)", r.Err);
            Clean(r);
        }
    }
}
