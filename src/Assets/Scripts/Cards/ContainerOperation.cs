/// <summary>
/// Three operations a container reports on a card: added, removed, trashed.
/// </summary>
public enum ContainerOperation
{
	ADDED,
	REMOVED,
	TRASHED
}
