using UnityEngine;

public static class DownResify
{
    /// <summary>
    /// The ray from the main (perspective) camera through the mouse position.
    /// </summary>
    public static Ray MousePosRay()
    {
        Transform cam = Camera.main.transform;
        float tanHalfFov = Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float x = (Input.mousePosition.x / Screen.width * 2f - 1f) * tanHalfFov * Screen.width / Screen.height;
        float y = (Input.mousePosition.y / Screen.height * 2f - 1f) * tanHalfFov;
        return new Ray(cam.position, (cam.forward + cam.right * x + cam.up * y).normalized);
    }
}
