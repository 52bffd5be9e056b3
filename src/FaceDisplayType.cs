/// <summary>
/// How a face is drawn. Saved to XML by name; CopyValue (show the value) is first, the default.
/// </summary>
public enum FaceDisplayType
{
    CopyValue,
    String,
    Image
}
