/// <summary>
/// A die's frame material. Match (0) uses the die's own material; the other names equal the names
/// of DiceShaders.secondaryMaterials, since a die's frame is saved and loaded by that name.
/// </summary>
public enum DieFrameMaterial
{
    Match,
    Gold,
    Silver,
    Copper,
    Bronze,
    Iron,
    Wood
}
