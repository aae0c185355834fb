/// <summary>
/// Kinds of card container, from deck and hand to limbo and drawer.
/// </summary>
public enum ContainerType
{
	DECK,
	HAND,
	LANE,
	MARKET,
	WAVE,
	HEROIC,
	DIVISION,
	LIMBO,
	DRAWER
}
