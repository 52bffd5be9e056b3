/*
 * Writes the preset dice and saved rolls bundled in the Resources folder "DefaultDiceAndRolls"
 * into the dice data folder when setup calls for it. FirstSetupCheck makes that choice from a
 * version number kept in PlayerPrefs on mobile, and elsewhere from whether the data folder was
 * made this run or the "GenerateDefaultDiceOnOpen" flag is set. SaveAllDiceAndRollsToFolder does
 * the writing through DiceIO.
 */
using UnityEngine;
using System;
using System.IO;

public static class DefaultDiceAndRolls
{
    public static void FirstSetupCheck()
    {
		// The value is discarded; the property is read before any other DiceIO member below.
		_ = DiceIO.diceDataPath;
        if (GlobalStuff.IsMobileRuntime())
        {
			// Stored after either branch, so a stored value other than 0 or 1 leaves the files
			// untouched.
			int versionNumber = 14;
			if (PlayerPrefs.GetInt("GeneratedSavedVersionOfPresetDice", 0) == 0)
			{
				// A stored 0 clears every PlayerPrefs key before writing the presets.
				PlayerPrefs.DeleteAll();
				SaveAllDiceAndRollsToFolder("");
			}
			else if (PlayerPrefs.GetInt("GeneratedSavedVersionOfPresetDice", 0) == 1)
			{
                SaveAllDiceAndRollsToFolder("");
                string oldDir = Application.persistentDataPath + "/SophiesDice/CustomDice";
                if (Directory.Exists(oldDir))
                {
                    Directory.Move(oldDir, DiceIO.diceDataPath + "/Old Dice");
                }
            }
            PlayerPrefs.SetInt("GeneratedSavedVersionOfPresetDice", versionNumber);
        }
        if (!GlobalStuff.IsMobileRuntime())
        {
            
            if (DiceIO.madeCustomDiceDirThisRun)
            {
                SaveAllDiceAndRollsToFolder("");
            }
            else if (Prefs.GetInt("GenerateDefaultDiceOnOpen", 0) == 1)
			{
				string oldDirLocation = DiceIO.diceDataPath + "/Old Dice";

				string tempPath = DiceIO.diceDataPath.Replace("\\", "/");
				if (tempPath.Substring(tempPath.Length - 1) == "/") tempPath = tempPath.Substring(0, tempPath.Length - 1);
				tempPath += "temp";
				// The data folder is moved out to a sibling first, because a folder cannot be
				// moved into its own subfolder; "C:\Dice\" becomes "C:/Dicetemp", then
				// "C:\Dice\Old Dice".
				Directory.Move(DiceIO.diceDataPath, tempPath);
				if (!Directory.Exists(DiceIO.diceDataPath)) Directory.CreateDirectory(DiceIO.diceDataPath);
				Directory.Move(tempPath, oldDirLocation);
				SaveAllDiceAndRollsToFolder("");
			}
			// Cleared whether or not regeneration ran.
			Prefs.SetInt("GenerateDefaultDiceOnOpen", 0);
        }
    }

	public static void SaveAllDiceAndRollsToFolder(string path, bool removeRootExampleFolder = false)
	{
		Die[] diceArray = Resources.LoadAll<Die>("DefaultDiceAndRolls");
		SavedRoll[] rollArray = Resources.LoadAll<SavedRoll>("DefaultDiceAndRolls");
		string localPath = "";
		for (int i = 0; i < diceArray.Length; i++)
		{
			localPath = diceArray[i].localPath;
			//Remove "Example Dice/" at the start of the localPath
			if (removeRootExampleFolder && localPath.Length > 12 && localPath.Substring(0, 13) == "Example Dice/")
				localPath = localPath.Substring(13);

			// path is joined as plain text, so "Sub" plus "d6" gives "Subd6"; a folder prefix
			// needs its own trailing slash.
			DiceIO.SaveDice(diceArray[i], true, false, path + localPath);
		}
		for (int i = 0; i < rollArray.Length; i++)
		{
			localPath = rollArray[i].localPath;
			//Remove "Example Dice/" at the start of the localPath
			if (removeRootExampleFolder && localPath.Length > 12 && localPath.Substring(0, 13) == "Example Dice/")
				localPath = localPath.Substring(13);

			DiceIO.SaveRoll(rollArray[i], true, false, path + localPath);
		}
	}
}
