/// <summary>
/// Difficulty levels whose int values fall as difficulty rises: 20, 15, 10.
/// </summary>
public enum GameDifficulty
{
	EASY = 20,
	NORMAL = 15,
	HARD = 10
}
