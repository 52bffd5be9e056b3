/*
 * Static helpers for the UI and dice lists: a natural-order string comparison, marking of numbers
 * that read ambiguously when flipped, layout of side and button panels for portrait or landscape
 * screens, trimming the filename from a path, and snapping a value to nearby targets. The helpers
 * share no state besides the underlineAmbiguousNumbers switch that NumberUnderline reads.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelperFuncs
{
    public static bool underlineAmbiguousNumbers = true;

    /// <summary>
    /// Splits both strings into alternating runs of digits and non-digits and compares them run by
    /// run. Digit runs compare as integers, so a run 8 orders before a run 10, where plain text
    /// order would put 10 first. A null on either side gives 0, and if every compared run matches,
    /// the shorter string orders first.
    /// </summary>
    public static int AlphanumericSort(string x, string y) //to sort dice names alphanumerically
    {
        if (x == null || y == null)
        {
            return 0;
        }

        int lenX = x.Length;
        int lenY = y.Length;
        int indexX = 0;
        int indexY = 0;

        while (indexX < lenX && indexY < lenY)
        {
            char ch1 = x[indexX];
            char ch2 = y[indexY];

            char[] space1 = new char[lenX];
            int loc1 = 0;
            char[] space2 = new char[lenY];
            int loc2 = 0;

            // Gathers the run that starts at ch1: characters keep joining while their digit-ness
            // matches the run's first character, and the loop also stops at the end of the string.
            do
            {
                space1[loc1++] = ch1;
                indexX++;

                if (indexX >= lenX)
                {
                    break;                    
                }
                ch1 = x[indexX];
            }
            while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

            do
            {
                space2[loc2++] = ch2;
                indexY++;

                if (indexY >= lenY)
                {
                    break;
                }
                ch2 = y[indexY];
            }
            while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

            string str1 = new string(space1);
            string str2 = new string(space2);

            int result;

            // Numeric comparison is used only when both runs are digits; a digit run against a
            // letter run falls back to text comparison.
            if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
            {
                int thisNumericChunk = int.Parse(str1);
                int thatNumericChunk = int.Parse(str2);
                result = thisNumericChunk.CompareTo(thatNumericChunk);
            }
            else
            {
                result = str1.CompareTo(str2);
            }

            if (result != 0)
            {
                return result;
            }
        }
        // Reached when one string runs out; a positive result means x is the longer string.
        return lenX - lenY;
    }

    /// <summary>
    /// Ambiguous values become underlined rich text, so 9 gives &lt;u&gt;9&lt;/u&gt;, or they get a
    /// trailing dot (9.) when underlining is switched off.
    /// </summary>
    public static string NumberUnderline(int v)
    {
        if (NumberUnderlineCheck(v))
        {
            return underlineAmbiguousNumbers ? "<u>" + v.ToString() + "</u>" : v.ToString() + ".";
        }
        return v.ToString();
    }

    /// <summary>
    /// True for 6, 9, 66, 99, 68, 86, 89 and 98, which can be misread upside down.
    /// </summary>
    public static bool NumberUnderlineCheck(int v)
    {
        switch (v)
        {
            case 6:
            case 9:
            case 66:
            case 99:
            case 86:
            case 89:
            case 98:
            case 68:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Portrait (taller than wide, or forced) stretches the main panel across the screen, and
    /// landscape pins it to the left edge at 320 wide. In both cases the main panel leaves 50 units
    /// at the bottom for the bottom bar. A top bar, when given, takes 50 units off the main panel's
    /// top.
    /// </summary>
    public static void ScaleUI(RectTransform mainPanel, RectTransform bottomButtonsPanel = null, RectTransform topButtonsPanel = null, bool forcePortrait = false)
    {
        if ((Screen.width < Screen.height) || (forcePortrait))
        {
            //portrait mode

            //set main panel to full size
            mainPanel.anchorMin = Vector3.zero;
            mainPanel.anchorMax = Vector3.one;
            mainPanel.anchoredPosition = new Vector2(0f, 0.5f);
            mainPanel.offsetMax = new Vector2(0, 0);
            mainPanel.offsetMin = new Vector2(0, 50);

            if (bottomButtonsPanel)
            {
                bottomButtonsPanel.anchorMin = Vector3.zero;
                bottomButtonsPanel.anchorMax = Vector3.right;
                bottomButtonsPanel.anchoredPosition = new Vector2(0f, 0.5f);
                bottomButtonsPanel.offsetMax = new Vector2(0, -50);
                bottomButtonsPanel.offsetMin = new Vector2(0, 0);
                bottomButtonsPanel.sizeDelta = new Vector2(0f, 50f); //width is ignored
            }
            


            if (topButtonsPanel)
            {
                // Set here rather than above, so the top margin exists only when a top bar is
                // passed.
                mainPanel.offsetMax = new Vector2(0, -50);
                topButtonsPanel.anchorMin = Vector3.up;
                topButtonsPanel.anchorMax = Vector3.one;
                topButtonsPanel.anchoredPosition = new Vector2(0f, 1f); //this being 1 lets anchoredPosition in the editor set what it needs to, whilst keeping everything else the same. Think Dice Center
                topButtonsPanel.offsetMax = new Vector2(0, 0);
                topButtonsPanel.offsetMin = new Vector2(0, 0);
                topButtonsPanel.sizeDelta = new Vector2(0f, 50f); //width is ignored
            }

            


        }
        else
        {
            mainPanel.anchorMin = Vector3.zero;
            mainPanel.anchorMax = Vector3.up;
            mainPanel.anchoredPosition = new Vector2(0f, 0.5f);
            mainPanel.offsetMax = new Vector2(0, 0);
            mainPanel.offsetMin = new Vector2(0, 50);
            mainPanel.sizeDelta = new Vector2(320f, mainPanel.sizeDelta.y);

            
            if (bottomButtonsPanel)
            {
                bottomButtonsPanel.anchorMin = Vector3.zero;
                bottomButtonsPanel.anchorMax = Vector3.zero;
                bottomButtonsPanel.anchoredPosition = new Vector2(0f, 0.5f);
                bottomButtonsPanel.offsetMax = new Vector2(0, -50);
                bottomButtonsPanel.offsetMin = new Vector2(0, 0);
                bottomButtonsPanel.sizeDelta = new Vector2(320f, 50f);
            }


            if (topButtonsPanel)
            {
                mainPanel.offsetMax = new Vector2(0, -50);
                mainPanel.offsetMin = new Vector2(0, 50);
                mainPanel.sizeDelta = new Vector2(320f, mainPanel.sizeDelta.y);


                topButtonsPanel.anchorMin = Vector3.up;
                topButtonsPanel.anchorMax = Vector3.up;
                topButtonsPanel.anchoredPosition = new Vector2(0f, 1f); //this being 1 lets anchoredPosition in the editor set what it needs to, whilst keeping everything else the same. Think Dice Center
                topButtonsPanel.offsetMax = new Vector2(0, 0);
                topButtonsPanel.offsetMin = new Vector2(0, 0);
                topButtonsPanel.sizeDelta = new Vector2(320f, 50f);
            }
        }

        
        
    }

    /// <summary>
    /// Backslashes are normalised first, so a\b\c.txt gives a/b/ with the trailing slash kept;
    /// input with no separator gives an empty string.
    /// </summary>
    public static string GetPathWithoutFilename(string s)
    {
        string path = s;
        path = path.Replace('\\', '/');

        // Get the path without the filename
        if (path.Contains("/"))
        {
            path = path.Substring(0, path.LastIndexOf('/') + 1);
        }
        else
        {
            path = "";
        }

        return path;
    }

    /// <summary>
    /// Replaces v with any target it lies strictly within range of. Later matches win, and each
    /// check uses the already-snapped value. With targets 0, 45 and 90 and the default range, 44.2
    /// becomes 45 while 43.4 stays as it is.
    /// </summary>
    public static float SnapValues(float v, float[] vals, float range = 1.49f)
    {
        for (int i = 0; i < vals.Length; i++)
        {
            if (v < vals[i] + range && v > vals[i] - range)
            {
                v = vals[i];
            }
        }
        return v;
    }
}
