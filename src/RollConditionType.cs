/// <summary>
/// Which RollCondition subclass a parsed modifier is. Unknown is the default and displays as "?".
/// </summary>
public enum RollConditionType
{
    Unknown,
    Explosion,
    DropHighest,
    DropLowest,
    Drop,
    Cap,
    NoRepeat,
    Count,
    ValueReplace,
    Reroll,
    Keep,
    Paint,
    Scale,
    Text,
    Redefine
}
