/// <summary>
/// Counts a victory only when the number of non-null player entries and the number of divisions
/// fall within the configured bounds.
/// </summary>
public class MultiWinAchievement : Achievement
{
    public int minPlayers = 1;
    public int maxPlayers = 99;
    public int minDivisions = 1;

    protected override void Awake()
    {
        notification = Notification.VICTORY;
        base.Awake();
    }

    public override void Notify(Notification n, object data)
    {
        var players = 0;
        // Null entries are skipped, so a list holding two players and two nulls counts 2.
        foreach (Player p in Game.instance.players)
        {
            if (p != null)
            {
                players++;
            }
        }

        if (players >= minPlayers
            && players <= maxPlayers
            && Game.instance.divisions.Count >= minDivisions)
        {
            base.Notify(n, data);
        }
    }
}
