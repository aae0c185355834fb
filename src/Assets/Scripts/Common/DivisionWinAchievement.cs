/// <summary>
/// Counts a victory when the local player controls a division with the configured id; each matching
/// division forwards once more.
/// </summary>
public class DivisionWinAchievement : Achievement
{
    public CardID division;

    protected override void Awake()
    {
        notification = Notification.VICTORY;
        base.Awake();
    }

    public override void Notify(Notification n, object data)
    {
        foreach (Division div in Game.instance.divisions)
        {
            if (div.id == division && div.controller.IsMe)
            {
                base.Notify(n, data);
            }
        }
    }
}
