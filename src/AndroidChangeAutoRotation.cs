/*
 * Lets a UI event allow all four screen orientations and request the one picked in the inspector,
 * through AutoRotationMaintainer.
 */
using UnityEngine;

public class AndroidChangeAutoRotation : MonoBehaviour
{
    [SerializeField]
    public ScreenOrientation screenOrientationToChangeTo;

    public void ChangeOrientation()
    {
        // The four flags are combined with bitwise OR into a single allowed-orientation mask.
        var allowed = AutoRotationMaintainer.AllowedOrientation.kPortrait |
            AutoRotationMaintainer.AllowedOrientation.kPortraitUpsideDown |
            AutoRotationMaintainer.AllowedOrientation.kLandscapeLeft |
            AutoRotationMaintainer.AllowedOrientation.kLandscapeRight;

        AutoRotationMaintainer.SetAllowedOrientation(allowed, this.screenOrientationToChangeTo);
    }

}
