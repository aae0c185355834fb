/// <summary>
/// Traits an item card can carry; NONE is the default value.
/// </summary>
public enum ItemTrait
{
    NONE,
    ARMOR,
    WEAPON,
    GRAFT,
    PSYCHOGENIC,
    MEDICAL,
    TECHNOLOGY,
    EQUIPMENT,
    INSTANT
}
