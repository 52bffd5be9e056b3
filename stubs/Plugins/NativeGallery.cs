// Stand-in for the outside library NativeGallery (a phone's photo gallery, a device, not rebuilt): only reached on
// phones (GlobalStuff.IsMobile()), so it only has to compile; a pick ends as cancelled.
using System;
using UnityEngine;

public static class NativeGallery
{
    public static bool IsMediaPickerBusy()
    {
        return false;
    }

    /// <summary>There is no gallery: the callback gets null, as for a cancelled pick.</summary>
    public static void GetImageFromGallery(Action<string> callback, string title, string mime)
    {
        callback(null);
    }

    public static Texture2D LoadImageAtPath(string imagePath, int maxSize, bool markTextureNonReadable, bool generateMipmaps, bool linearColorSpace)
    {
        return null;
    }

    public static byte[] GetTextureBytes(Texture2D texture, bool isJpeg)
    {
        return null;
    }
}
