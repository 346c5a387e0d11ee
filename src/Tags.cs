/// <summary>
/// The object tags the code compares against; they must match the project's tag settings.
/// </summary>
public static class Tags
{
	public const string Ground = "Ground";
	public const string Walls = "Walls";
	public const string AIWalls = "AIWalls";
	public const string Player = "Player";
	public const string Smashable = "Smashable";
}
