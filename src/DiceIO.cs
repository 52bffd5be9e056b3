using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System;

using System.Globalization;
using System.Linq;
using UnityEngine.Audio;

//This script deals with: 
//The file system functions for saving, loading, moving Dice SOs, for desktop and mobile
public static class DiceIO {

    public static string Sanitise(string s) {
        //to protect the other functions from breaking from careless xml formatting
        for (int i = 0; i < unallowedStrings.Length; i++) {
            // Matching is case-insensitive, and only the first occurrence of each tag per pass is
            // removed. Removal can join text into a new tag after its pass.
            if (s.ToLower().Contains(unallowedStrings[i])) {
                int failPoint = s.ToLower().IndexOf(unallowedStrings[i]);
                s = s.Substring(0, failPoint) + s.Substring(failPoint + unallowedStrings[i].Length);
            }
        }
        s = s.Replace("\n", "");
        return s;
    }

    public static string SanitiseFilename(string s) {
        //to protect against file type errors to do with filenames
        s = s.Replace("<", "");
        s = s.Replace(">", "");
        s = s.Replace("\"", "");
        s = s.Replace("'", "");
        s = s.Replace("/", "");
        s = s.Replace("\\", "");
        // Removing "." keeps a typed extension from standing as one ("a.xml" gives "axml"); callers append ".xml".
        s = s.Replace(".", "");
        s = s.Replace("\n", "");
        s = s.Replace("*", "");
        s = s.Replace(":", "");
        return s;
    }

    private static string _diceDataPath = "";
    public static string dataFolderName = "CustomDice"; //folder to save the custom dice in
    public static bool madeCustomDiceDirThisRun = false;

    public static string diceDataPath {
        //the path where users can put custom dice
        get {
            // Computed once per run and cached; "" means not yet resolved.
            if (_diceDataPath == "") {
                if (GlobalStuff.IsMobileRuntime() == false && Prefs.GetString("CustomDiceDirectory", "") != "") {
                    _diceDataPath = Prefs.GetString("CustomDiceDirectory", "");
                    // "*" in prefs selects the default folder under Application.dataPath.
                    if (_diceDataPath == "*") { //default folder
                        _diceDataPath = Application.dataPath + "/" + dataFolderName + "/";
                    } else if (_diceDataPath.Substring(_diceDataPath.Length - 1) != "/" &&
                    _diceDataPath.Substring(_diceDataPath.Length - 1) != "\\") {
                        _diceDataPath = _diceDataPath + "/";
                    }
                    // This branch returns early, so a preference set on desktop is not written
                    // back to prefs.
                    madeCustomDiceDirThisRun = MkDir(_diceDataPath);
                    return _diceDataPath;
                } else {
                    _diceDataPath = Application.dataPath + "/" + dataFolderName + "/";
                }
                // In the editor the path stays under Application.dataPath; builds use Documents on
                // desktop or persistentDataPath on mobile.
                if (Application.platform != RuntimePlatform.WindowsEditor &&
                    Application.platform != RuntimePlatform.OSXEditor &&
                    Application.platform != RuntimePlatform.LinuxEditor) {
                    string docFolderSubpath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);


                    if (GlobalStuff.IsMobileRuntime()) {
                        docFolderSubpath = Application.persistentDataPath;
                    }
                    if (Application.platform == RuntimePlatform.OSXPlayer) {
                        docFolderSubpath = docFolderSubpath + "/Documents";
                    }
                    _diceDataPath = docFolderSubpath + "/";
                    if (GlobalStuff.IsMobileRuntime() == false) {
                        _diceDataPath = docFolderSubpath + "/SophiesDice" + "/";
                        MkDir(_diceDataPath);
                    }
                    _diceDataPath = _diceDataPath + dataFolderName + "/";
                    madeCustomDiceDirThisRun = MkDir(_diceDataPath); //present at least one custom dice folder
                }
                // Caches the resolved folder so later runs on desktop take the preference branch
                // above.
                Prefs.SetString("CustomDiceDirectory", _diceDataPath);
            }
            return _diceDataPath;
        }
    }

    private static bool MkDir(string path) {
        //returns false if already exists
        //does not throw errors if folder already exists
        try {
            if (!Directory.Exists(path)) {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(path); //dicepath
                return true;
            }
        } catch (Exception e) {
            Debug.Log("Error making/checking folder: " + e.Message);
            ErrorDisplay.ShowError("Error making/checking folder: " + e.Message);
        }
        return false;
    }

    public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs) {

        // Get the subdirectories for the specified directory.
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);

        if (!dir.Exists) {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        // Subfolders are listed before the destination is created, so a destination inside the
        // source isn't copied into itself at this level.
        DirectoryInfo[] dirs = dir.GetDirectories();

        // If the destination directory doesn't exist, create it.
        if (!Directory.Exists(destDirName)) {
            Directory.CreateDirectory(destDirName);
        }

        // Get the files in the directory and copy them to the new location.
        FileInfo[] files = dir.GetFiles();
        foreach (FileInfo file in files) {
            string temppath = Path.Combine(destDirName, file.Name);
            // Overwrite is false, so copying into a folder that already holds a same-named file
            // throws.
            file.CopyTo(temppath, false);
        }

        // If copying subdirectories, copy them and their contents to new location.
        if (copySubDirs) {
            foreach (DirectoryInfo subdir in dirs) {
                string temppath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, temppath, copySubDirs);
            }
        }
    }

    public static void DeleteRollFile(SavedRoll roll) {
        DeleteFile(roll.localPath);
    }

    public static string SaveRoll(SavedRoll roll, bool savetoDefaultFolder = false, bool tryOverwriteFile = true, string localPathOverwrite = "") {
        string oldLocalPath = localPathOverwrite;
        if (oldLocalPath == "") {
            oldLocalPath = roll.localPath;
        }
        if (tryOverwriteFile) { //if true, overwrite the roll at the prev local path (keeping filenames alphanumerical)
            DeleteFile(oldLocalPath);
        }
        // "New Roll" is the fallback name when the sanitised label is empty.
        string localPath = GetLocalSavePath("New Roll", roll.label, oldLocalPath);
        localPath = localPath.Replace('\\', '/'); //just in case
        if (savetoDefaultFolder) { //if we're saving to the default dice folder, we need that to exist
            MkDir(GetContainingDirectoryOfFile(diceDataPath + localPath));
        }
        DieXML.RollToXML(roll, diceDataPath + localPath);
        return localPath;
    }

    private static string UserValsSavePath(bool oldPath = false) {
        string path = GetContainingFolderPath(diceDataPath).Replace('\\', '/'); //get the folder containing the custom dice folder
        if (path.Contains(diceDataPath)) {
            // GetContainingFolderPath already trims a trailing "/", so this runs only for a parent
            // path that still contains diceDataPath.
            path = GetContainingFolderPath(diceDataPath.Substring(0, diceDataPath.Length - 1)); //remove the final bit of diceDataPath, because it returns the containing folder plus some when diceDataPath is itself a folder
        }
        if (GlobalStuff.IsMobileRuntime() == false && oldPath) {
            path = Application.dataPath + "\\";
        }
        if (oldPath) {
            path = path + "userValueSets.xml";
        } else {
            path = path + "userValueSheets.xml";
        }
        return path;
    }

    public static void SaveUserValueSets() {
        DieXML.UserValsToXML(UserValsSavePath(false));
    }

    private static bool checkedPre142PathUserValsPath = false; //older versions saved the user values at another path; this lets the old file be found once and moved to its new position
    public static List<UserVars.UserVarGroup> LoadUserValueSets() {
        if (checkedPre142PathUserValsPath == false) {
            checkedPre142PathUserValsPath = true;
            // The move happens only when the old file exists and the new one doesn't, so an
            // existing new-path file is never overwritten. It is checked once per run.
            if (File.Exists(UserValsSavePath(true)) && File.Exists(UserValsSavePath(false)) == false) {
                File.Move(UserValsSavePath(true), UserValsSavePath(false));
            }
        }
        string path = UserValsSavePath(false);

        if (!File.Exists(path)) {
            List<UserVars.UserVarGroup> vals = new List<UserVars.UserVarGroup>();

            // With no saved file, one example group is returned; it is not written to disk here.
            vals.Add(new UserVars.UserVarGroup());
            vals[0].varGroupName = "Pelrano the Dice Witch";
            vals[0].groupColor = Color.white;

            vals[0].vars.Add(new UserVars.UserVar());
            vals[0].vars[0].name = "energy";
            vals[0].vars[0].val = "-5";

            vals[0].vars.Add(new UserVars.UserVar());
            vals[0].vars[1].name = "luck";
            vals[0].vars[1].val = "4";

            vals[0].vars.Add(new UserVars.UserVar());
            vals[0].vars[2].name = "hugPower";
            vals[0].vars[2].val = "2";

            vals[0].vars.Add(new UserVars.UserVar());
            vals[0].vars[3].name = "diceWisdom";
            vals[0].vars[3].val = "9001";

            return vals;
        } else return DieXML.XMLtoUserVals(path);
    }

    public static void DeleteDieFile(Die die) {
        DeleteFile(die.localPath);
    }

    private static void DeleteFile(string localPath) {
        // An empty path means the item was never saved, so there is nothing to delete.
        if (localPath == "") {
            return;
        }
        try {
            if (File.Exists(diceDataPath + localPath)) {
                File.Delete(diceDataPath + localPath);
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
            ErrorDisplay.ShowError(e.Message);
        }
    }

    private static string GetLocalSavePath(string newFileName, string label, string existingLocalPath) {
        //returns the localpath of the next file saved in this directory
        //assumes label is sanitised already, or constant
        label = SanitiseFilename(label);
        string localPath = label + ".xml";
        if (label == "") {
            localPath = newFileName + ".xml";
        }
        string includeInPath = "";
        if (existingLocalPath != "") { //inherit subdirectory location if existing file overwrite flag is raised
            // Index after the last "/" or "\"; LastIndexOf returns -1 when neither is present, so
            // subStart is 0 and no subfolder is inherited.
            int subStart = Mathf.Max(existingLocalPath.LastIndexOf("/"), existingLocalPath.LastIndexOf("\\")) + 1; //next character after last folder name, if folder name exists
            includeInPath = existingLocalPath.Substring(0, subStart);
        }
        try {
            int n = 2;
            // Appends " 2", " 3"... until the name is free, e.g. "Goblin.xml" then "Goblin 2.xml".
            // If the name is already free, the result is the bare label.
            while (File.Exists(diceDataPath + includeInPath + localPath)) {
                localPath = label + " " + n.ToString() + ".xml";
                if (label == "") {
                    localPath = newFileName + " " + n.ToString() + ".xml";
                }
                n++;
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
            ErrorDisplay.ShowError(e.Message);
        }
        return includeInPath + localPath;
    }

    public static string SaveDice(Die die, bool savetoDefaultFolder = false, bool tryOverwriteFile = true, string localPathOverwrite = "") {
        string oldLocalPath = localPathOverwrite;
        if (oldLocalPath == "") {
            oldLocalPath = die.localPath;
        }
        // Deleting first frees the old filename, so GetLocalSavePath can reuse it instead of
        // adding a number suffix.
        if (tryOverwriteFile) { //if true, overwrite the die at the prev local path (keeping filenames alphanumerical)
            DeleteFile(oldLocalPath);
        }
        // The label is sanitised inside GetLocalSavePath, so dots and slashes in a die label never
        // create extra folders or extensions.
        string localPath = GetLocalSavePath("New Die", die.label, oldLocalPath); //we maintain previous subpath
        localPath = localPath.Replace('\\', '/');
        if (savetoDefaultFolder) { //if we're saving to the default dice folder, we need that to exist
            MkDir(GetContainingDirectoryOfFile(diceDataPath + localPath));
        }
        DieXML.DieToXML(die, diceDataPath + localPath);
        return localPath;
    }

    private static string GetContainingDirectoryOfFile(string filePath) {
        // Requires at least one "/" in filePath; LastIndexOf would return -1 and Substring would
        // throw.
        return filePath.Substring(0, filePath.LastIndexOf("/"));
    }


    //Synchronously loads all files in the user-specified custom dice directory
    //Searches folders in this directory too
    public static void LoadAllFiles(string path, bool debug = false) {

        bool rebuildMaterialList = false;
        if (debug) {
            Debug.Log("Beggining load: " + path);
            Debug.Log("Starting dice count: " + DieCollection.diceSOs.Count);
        }
        try {
            string[] fileArray = Directory.GetFiles(path);
            List<string> faceSFXpaths = new List<string>();
            foreach (string filename in fileArray) {
                if (filename != "") {
                    if (Path.GetExtension(filename).ToLower() == ".xml") {
                        // Relative path stored on the die or roll; relies on the full filename
                        // containing diceDataPath with the same slash style.
                        string droppedpath = filename.Substring(filename.IndexOf(diceDataPath) + diceDataPath.Length);
                        if (debug) {
                            Debug.Log("found xml file: " + filename);
                        }
                        // Every xml file is offered to both parsers, so one file may yield a die,
                        // a roll, or neither.
                        DieCollection.AppendLoadedDice(DieXML.XMLtoDie(filename, droppedpath), debug);
                        DieCollection.AppendLoadedRolls(DieXML.XMLtoRoll(filename, droppedpath));
                    }
                    if (Path.GetExtension(filename).ToLower() == ".png" ||
                        Path.GetExtension(filename).ToLower() == ".jpg" ||
                        Path.GetExtension(filename).ToLower() == ".jpeg") {
                        var bytes = File.ReadAllBytes(filename);
                        var tex = new Texture2D(2, 2);
                        tex.LoadImage(bytes); //note that filename = dicepath+  droppedpath so we can use this for both
                        tex.anisoLevel = 2;

                        // Texture name holds the path relative to diceDataPath, so
                        // UnloadFolderContents can match textures by folder.
                        tex.name = filename.Substring(diceDataPath.Length);


                        DieImages.instance.AppendLoadedTexture(tex);
                        rebuildMaterialList = true;
                    }

                    if (Path.GetExtension(filename).ToLower() == ".ttf" ||
                        Path.GetExtension(filename).ToLower() == ".ttc") {
                        DieFonts.instance.LoadFontInfo(filename);
                    }

                    for (int i = 0; i < DieAudio.allowedFiletypes.Length; i++) {
                        if (Path.GetExtension(filename).ToLower() == DieAudio.allowedFiletypes[i]) {
                            faceSFXpaths.Add(filename);

                        }
                    }
                }

            }
            // Audio files are collected and loaded in one batch per folder rather than per file.
            if (faceSFXpaths.Count > 0) {
                DieAudio.LoadFaceSFX(faceSFXpaths.ToArray());
            }

            //recursion with the loading folders
            foreach (string subdir in Directory.GetDirectories(path)) {
                LoadAllFiles(subdir, debug);
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
            ErrorDisplay.ShowError(e.Message);
        }
        if (debug) {
            Debug.Log("Ended load: " + path);
            Debug.Log("Ending dice count: " + DieCollection.diceSOs.Count);
        }
        // Runs after the try so textures appended before an exception still get materials rebuilt.
        // Only this folder's own images set the flag; subfolders rebuild in their own recursive
        // call.
        if (rebuildMaterialList) DieImages.instance.RebuildMaterialList();

    }
    public static System.Globalization.NumberFormatInfo numberFormat = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;

    public static void CloneBag(string bagPath) {

        // Expects forward slashes; with no "/" the containing path is "" and the bag name is the
        // whole path.
        string containingPath = bagPath.Substring(0, bagPath.LastIndexOf('/') + 1);

        string newBagName = bagPath.Substring(containingPath.Length) + " Copy";

        if (Directory.Exists(containingPath + newBagName)) {
            int n = 1;
            string originalBagName = newBagName;
            // The first clash gives "X Copy 2", then "X Copy 3" and so on; "X Copy 1" is never
            // produced.
            while (Directory.Exists(containingPath + newBagName)) {
                n++;
                newBagName = originalBagName + " " + n.ToString();
            }

        }

        MkDir(containingPath + newBagName);
        DirectoryCopy(bagPath, containingPath + newBagName, true);

        LoadAllFiles(containingPath + newBagName);
    }

    public static string MakeBag(string originalPath, string newBagNameInput, bool isNew) {
        if (isNew == false) {
            // Renames unload the old contents first; the folder is reloaded from its new location
            // at the end.
            UnloadFolderContents(originalPath);
        }

        string containingPath = originalPath.Substring(0, originalPath.LastIndexOf('/') + 1);
        string newBagName = newBagNameInput;

        if (Directory.Exists(containingPath + newBagName)) {
            // A rename onto an existing folder is abandoned without moving anything, and the old
            // contents are loaded again from where they are.
            if (isNew == false) {
                LoadAllFiles(originalPath);
                return originalPath.Substring(containingPath.Length); //set to the original position
            }
            int n = 1;
            string originalBagName = newBagName;
            string[] nameWords = newBagName.Split(' ');
            // A trailing number is treated as a counter, e.g. "Bag 3" clashing gives base "Bag"
            // and tries "Bag 4" onward. Inner spaces are kept as they are.
            if (nameWords.Length > 1 && int.TryParse(nameWords[nameWords.Length - 1], out n)) {

                originalBagName = "";
                for (int i = 0; i < nameWords.Length - 1; i++) {
                    originalBagName = originalBagName + nameWords[i];
                    if (i < nameWords.Length - 2) {
                        originalBagName = originalBagName + " ";
                    }
                }
            }
            // TryParse sets n to 0 on failure and may parse "0"; starting at 1 makes the first
            // suffix " 2".
            if (n == 0) { n = 1; }
            while (Directory.Exists(containingPath + newBagName)) {
                n++;
                newBagName = originalBagName + " " + n.ToString();
            }

        }
        if (isNew == true) {
            MkDir(containingPath + newBagName);
        } else {
            Directory.Move(originalPath, containingPath + newBagName);
        }
        LoadAllFiles(containingPath + newBagName);
        return newBagName;
    }

    public static string SaveImage(byte[] imgBytes, string imgName, string extension) {

        string newLocalPath = imgName;
        try {
            int n = 2;
            // Numbering starts at " 2", e.g. "img.png" then "img 2.png". The returned path omits
            // the extension.
            while (File.Exists(diceDataPath + newLocalPath + extension)) {
                newLocalPath = imgName + " " + n.ToString();
                n++;
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
            ErrorDisplay.ShowError(e.Message);
        }
        // Runs even if the existence check threw, so the write may target the unsuffixed name.
        File.WriteAllBytes(diceDataPath + newLocalPath + extension, imgBytes);

        return newLocalPath;
    }

    public static void DeleteBag(string bagPath) {
        //Destroys the SO also
        //We don't delete textures yet because not viable whilst uploading URL images
        UnloadFolderContents(bagPath);

        // Files that aren't .xml or .meta, from every nested folder, are moved flat into the bag's
        // parent before the recursive delete, so images, fonts and sounds survive. Same-named
        // files clash on Move; then the bag is kept and loaded again.
        if (Evacuate(bagPath, Directory.GetParent(bagPath).FullName)) {
            Directory.Delete(bagPath, true);
        } else {
            LoadAllFiles(bagPath);
        }
    }

    /// <summary>
    /// Exceptions are caught for the whole folder, so one failed move stops the remaining files of
    /// that folder and its subfolders, and false is returned.
    /// </summary>
    private static bool Evacuate(string fromPath, string toPath) {
        //moves unsupported filetype assets from a folder to its parent
        try {
            foreach (string path in Directory.GetFiles(fromPath)) {
                if (path != "" && Path.GetExtension(path).ToLower() != ".xml" &&
                    Path.GetExtension(path).ToLower() != ".meta"
                ) {
                    string filename = path.Substring(1 + Mathf.Max(path.LastIndexOf('/'), path.LastIndexOf('\\')));
                    File.Move(path, toPath + "/" + filename);
                }
            }
            foreach (string subpath in Directory.GetDirectories(fromPath)) {
                if (!Evacuate(subpath, toPath)) {
                    return false;
                }
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
            ErrorDisplay.ShowError(e.Message);
            return false;
        }
        return true;
    }

    public static void MoveBag(string originalPath, string targetPath) { //should be called with full paths
        //unloads then moves a directory (and its contents)
        //updates the localpath also
        //Unloads and reloads

        UnloadFolderContents(originalPath);

        string bagName = originalPath.Substring(originalPath.LastIndexOf('/') + 1);

        // Adds a "/" before the bag name unless targetPath ends with one; an empty targetPath stays empty.
        if (targetPath.LastIndexOf('/') != targetPath.Length - 1) {
            targetPath = targetPath + "/";
        }

        if (Directory.Exists(targetPath + bagName)) {
            int n = 1;
            string originalBagName = bagName;
            while (Directory.Exists(targetPath + bagName)) {
                n++;
                bagName = originalBagName + " " + n.ToString();
            }
        }

        Directory.Move(originalPath, targetPath + bagName);
        LoadAllFiles(targetPath + bagName);
    }

    public static void MoveDie(string originalPath, string targetPath, Die dieSO) {
        //updates the localpath also
        string subpath = targetPath.Substring(diceDataPath.Length);

        DeleteDieFile(dieSO);

        if (subpath.Length > 0) {
            subpath = subpath + "/";
        }
        // The subfolder-only path is stored so SaveDice's GetLocalSavePath inherits it as the
        // folder. With tryOverwriteFile still true, the delete of this folder path is a no-op
        // unless a file with that exact name exists.
        dieSO.localPath = subpath; //Saved die adds in the .xml case
        dieSO.localPath = SaveDice(dieSO, false);
    }

    public static void MoveRoll(string originalPath, string targetPath, int rollIndex) {
        //updates the localpath also
        string subpath = targetPath.Substring(diceDataPath.Length);

        // Deleted through the old localPath before it is replaced with the target subfolder.
        DeleteRollFile(DieCollection.savedRolls[rollIndex]);

        if (subpath.Length > 0) {
            subpath = subpath + "/";
        }
        DieCollection.savedRolls[rollIndex].localPath = subpath; //Saved roll adds in the .xml case
        DieCollection.savedRolls[rollIndex].localPath = SaveRoll(DieCollection.savedRolls[rollIndex], false);
    }

    private static string[] unallowedStrings = new string[] {
        "<die", "</die",
        "<shape", "</shape",
        "<material", "</material",
        "<diescale", "</diescale",
        "<face", "</face",
        "<val", "</val",
        "<display", "</display",
        "<surface", "</surface",
        "<shader", "</shader"};

    public static void UnloadFolderContents(string path) {
        //removes all references to bag's contents from DieCollection
        path = path.Replace('\\', '/'); //sanitise the slashes here
        // The bag's path relative to diceDataPath plus "/", which is the form
        // GetContainingFolderPath returns for items directly inside the bag. The path must start
        // with diceDataPath.
        string containingPath = path.Substring(diceDataPath.Length) + "/";

        for (int i = 0; i < DieCollection.diceSOs.Count; i++) {
            // Matching is on the direct containing folder only; dice in nested folders are removed
            // when the recursion below reaches their subfolder.
            if (GetContainingFolderPath(DieCollection.diceSOs[i].localPath) == containingPath) {
                // Decrementing i after RemoveAt keeps the loop from skipping the element that
                // shifted into this index.
                DieCollection.diceSOs.RemoveAt(i);
                i--;
            }
        }

        for (int i = 0; i < DieCollection.savedRolls.Count; i++) {
            if (GetContainingFolderPath(DieCollection.savedRolls[i].localPath) == containingPath) {
                DieCollection.savedRolls.RemoveAt(i);
                i--;
            }
        }
        bool rebuildMaterialList = false;
        for (int i = 0; i < DieImages.loadedTextures.Count; i++) { //NB name set to filepath
            if (GetContainingFolderPath(DieImages.loadedTextures[i].name) == containingPath) {
                DieImages.loadedTextures.RemoveAt(i);
                i--;
                rebuildMaterialList = true; //VERY IMPORTANT, the material list must be rebuilt after removing textures
            }
        }
        if (rebuildMaterialList) DieImages.instance.RebuildMaterialList();
        bool rebuildSFXList = false;
        for (int i = 0; i < DieAudio.faceSFXPaths.Count; i++) { //NB name set to filepath
            if (GetContainingFolderPath(DieAudio.faceSFXPaths[i]) == containingPath) {
                // The three SFX lists are removed at the same index, so they must stay parallel
                // and of equal length.
                DieAudio.instance.faceSFX.RemoveAt(i);
                DieAudio.faceSFXNames.RemoveAt(i);
                DieAudio.faceSFXPaths.RemoveAt(i);
                i--;
                rebuildSFXList = true;
            }
        }
        if (rebuildSFXList) DieAudio.instance.UpdateSFXNames();

        foreach (string subpath in Directory.GetDirectories(path)) {
            UnloadFolderContents(subpath);
        }
    }
    public static string GetContainingFolderPath(string pathIn) {
        string pathOut = pathIn.Replace('\\', '/');
        if (pathOut.Length > 1 && pathOut[pathOut.Length - 1] == '/')
            pathOut = pathOut.Substring(0, pathOut.Length - 1);

        // Trailing slash is trimmed first so a folder path reports its parent, e.g. "Bag/Sub/"
        // gives "Bag/". Paths with no slash, or whose only slash is at index 0, give "" (the
        // root).
        if (pathOut.LastIndexOf('/') + 1 > 1) { //detect files with no folder or folders with no folder or empty
            return pathOut.Substring(0, pathOut.LastIndexOf('/') + 1);
        } else return ""; //we'll then assume they're in the folder root     
    }
}
