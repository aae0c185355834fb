/// <summary>
/// Two dashboard kinds: one shows the wave, the other items.
/// </summary>
public enum DashboardType
{
    WAVE,
    ITEM
}
