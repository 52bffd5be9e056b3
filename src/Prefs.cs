using UnityEngine;

/// <summary>
/// Desktop preferences (the dice folder and the request to regenerate the default dice), kept in
/// PlayerPrefs.
/// </summary>
public static class Prefs
{
    public static int GetInt(string key, int def)
    {
        return PlayerPrefs.GetInt(key, def);
    }

    public static void SetInt(string key, int v)
    {
        PlayerPrefs.SetInt(key, v);
    }

    public static string GetString(string key, string def)
    {
        return PlayerPrefs.GetString(key, def);
    }

    public static void SetString(string key, string v)
    {
        PlayerPrefs.SetString(key, v);
    }
}
