/// <summary>
/// What a face's value is. Saved to XML by name; Number is first so a new face is a number.
/// </summary>
public enum FaceValueType
{
    Number,
    String,
    RandomRange,
    Reroll
}
