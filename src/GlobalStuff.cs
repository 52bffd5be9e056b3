/*
 * Holds app-wide version and platform flags: the version string is built from versionNumber, while
 * IsMobile reports a stored flag and IsMobileRuntime checks the platform the app is actually
 * running on.
 */
using UnityEngine;

public class GlobalStuff
{
    public static float versionNumber = 1.42f;

    public static bool isIOS = false;


    private static bool isMobile = false;
    public static bool hideImageImportButton = false;

	public static string versionNumberString { get { return "v" + GlobalStuff.versionNumber.ToString(DiceIO.numberFormat); } }

	public static bool IsMobile()
    {
        return isMobile;
    }

    public static bool IsMobileRuntime()
    {
        if (Application.platform == RuntimePlatform.Android)
            return true;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return true;

        return false;
    }
}
