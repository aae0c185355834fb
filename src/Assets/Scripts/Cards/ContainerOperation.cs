public enum ContainerOperation
{
	ADDED,
	REMOVED,
	TRASHED,
	ADD = ADDED,
	Add = ADDED
}
