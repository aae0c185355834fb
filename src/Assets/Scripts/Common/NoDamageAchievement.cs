/// <summary>
/// Tracks base damage in one of two modes. Per round, each ROUND_ENDED with no BASE_TOOK_DAMAGE
/// since the previous one calls Progress. With wholeGame, the first damage removes the listener, so
/// the VICTORY check runs only if no damage was taken.
/// </summary>
public class NoDamageAchievement : Achievement
{
    public bool wholeGame;

    protected bool tookDamage;

    protected override void Awake()
    {
        notification = Notification.BASE_TOOK_DAMAGE;
        base.Awake();

        // wholeGame is read here in Awake, so it must be set before Awake runs.
        if (wholeGame)
        {
            NotificationCenter.AddListener(this, Notification.VICTORY);
        }
        else NotificationCenter.AddListener(this, Notification.ROUND_ENDED);
    }

    public override void Notify(Notification n, object data)
    {
        if (n == Notification.BASE_TOOK_DAMAGE)
        {
            if (wholeGame)
            {
                NotificationCenter.RemoveListener(this);
            }
            else tookDamage = true;
        }

        if (n == Notification.ROUND_ENDED)
        {
            if (!tookDamage)
            {
                Progress();
            }
            else tookDamage = false;
        }

        if (n == Notification.VICTORY)
        {
            // For example, 2 divisions at a difficulty value of 3 need base HP of exactly 6.
            if (Game.baseHP == Game.instance.divisions.Count * (int)Game.instance.Difficulty)
            {
                Progress();
            }
        }
    }
}
