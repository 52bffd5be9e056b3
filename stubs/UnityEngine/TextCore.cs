// Stand-in for the Unity engine (not rebuilt here): the font engine only remembers the font file it
// was given; a face's family name is the file name without extension, its style "Regular".
using System.IO;

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public string familyName { get; set; }
        public string styleName { get; set; }
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum FontEngineError { Success = 0, Invalid_File_Path = 1 }

    public sealed class FontEngine
    {
        static string loadedPath;

        public static FontEngineError LoadFontFace(string filePath)
        {
            loadedPath = File.Exists(filePath) ? filePath : null;
            return loadedPath != null ? FontEngineError.Success : FontEngineError.Invalid_File_Path;
        }

        public static FaceInfo GetFaceInfo()
        {
            FaceInfo f = new FaceInfo();
            if (loadedPath != null)
            {
                f.familyName = Path.GetFileNameWithoutExtension(loadedPath);
                f.styleName = "Regular";
            }
            return f;
        }

        public static FontEngineError DestroyFontEngine()
        {
            loadedPath = null;
            return FontEngineError.Success;
        }
    }
}
