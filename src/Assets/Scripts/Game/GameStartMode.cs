/// <summary>
/// Three ways a game can start: normal, from a load, tutorial.
/// </summary>
public enum GameStartMode
{
	NORMAL,
	LOAD,
	TUTORIAL
}
