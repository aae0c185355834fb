/// <summary>
/// Receives a notification together with an untyped data object that goes with it.
/// </summary>
public interface IEventListener
{
	void Notify(Notification n, object data);
}
