/*
 * Reports automatic screen rotation as enabled; IsAutoRotateEnabled always returns true.
 */
using UnityEngine;

public class AndroidDetectAutoRotation {

    public static bool IsAutoRotateEnabled()
    {
        return true;
    }
}
