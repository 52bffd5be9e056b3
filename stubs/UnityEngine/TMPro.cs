// Stand-in for the Unity engine (not rebuilt here): TextMesh Pro text and font assets. Text keeps
// its rich-text tags as written; a font asset keeps the Font (name = its path) it was made from.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        [SerializeField] Font m_SourceFontFile;
        public Font sourceFontFile { get { return m_SourceFontFile; } }

        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            TMP_FontAsset asset = CreateInstance<TMP_FontAsset>();
            asset.name = font.name;
            asset.m_SourceFontFile = font;
            asset.material = new Material(Shader.Find("TextMeshPro/Distance Field"));
            asset.material.name = font.name + " Material";
            return asset;
        }
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public TMP_FontAsset font { get; set; }

        public virtual string text { get { return m_text; } set { m_text = value; } }
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
