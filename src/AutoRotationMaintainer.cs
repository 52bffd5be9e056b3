/*
 * Turns a combination of orientation flags into Unity's per-orientation autorotation switches,
 * then sets the screen orientation.
 */
using System;
using UnityEngine;

public static class AutoRotationMaintainer
{
    [Flags]
    public enum AllowedOrientation
    {
        /// <summary>
        /// Each value is its own bit, so they combine: kPortrait | kLandscapeLeft is 5 and enables
        /// just those two.
        /// </summary>
        kPortrait = 1,
        kPortraitUpsideDown = 2,
        kLandscapeLeft = 4,
        kLandscapeRight = 8
    }

    /// <summary>
    /// Sets which orientations the screen may turn to, then turns it to orientation.
    /// </summary>
    public static void SetAllowedOrientation(AllowedOrientation allowed, ScreenOrientation orientation)
    {
        Screen.autorotateToPortrait = (allowed & AllowedOrientation.kPortrait) != 0;
        Screen.autorotateToPortraitUpsideDown = (allowed & AllowedOrientation.kPortraitUpsideDown) != 0;
        Screen.autorotateToLandscapeLeft = (allowed & AllowedOrientation.kLandscapeLeft) != 0;
        Screen.autorotateToLandscapeRight = (allowed & AllowedOrientation.kLandscapeRight) != 0;
        // Passing ScreenOrientation.AutoRotation here lets the screen turn among the orientations
        // enabled above.
        Screen.orientation = orientation;
    }
}
