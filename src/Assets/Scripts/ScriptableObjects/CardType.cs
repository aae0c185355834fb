/// <summary>
/// NONE comes first, so a default value means no type.
/// </summary>
public enum CardType
{
	NONE,
	TROOP,
	HIVE,
	ITEM,
	DIVISION,
	RESOURCE
}
