/// <summary>
/// A die's surface shader. DieEdit wraps through 0 to 4; the names are shown and saved.
/// </summary>
public enum DieShaderType
{
    Standard,
    Glitter,
    Clear,
    Magic,
    Glow
}
