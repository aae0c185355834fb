/// <summary>
/// Counts a victory only when the game's difficulty is at or below the configured one in enum
/// order.
/// </summary>
public class DifficultyWinAchievement : Achievement
{
    public GameDifficulty difficulty;

    protected override void Awake()
    {
        notification = Notification.VICTORY;
        base.Awake();
    }

    public override void Notify(Notification n, object data)
    {
        if (Game.instance.Difficulty <= difficulty)
        {
            base.Notify(n, data);
        }
    }
}
