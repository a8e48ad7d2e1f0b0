/// <summary>
/// The game's shared state, kept between scenes.
/// </summary>
public static class The
{
	public static GameLogic gameLogic;

	public static GameKind gameKind;

	public static LevelConfig nextLevel;

	public static LevelConfig level;

	public static Progress progress;
}
