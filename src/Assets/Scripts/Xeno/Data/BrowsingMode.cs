/// <summary>
/// Direction values for browsing, with NONE as the choice that has no direction.
/// </summary>
public enum BrowsingMode
{
    NONE,
    HORIZONTAL,
    VERTICAL
}
