// Scene 1, the level, built in code as the scene file would hold it.
public static class LevelScene
{
	public static void Build()
	{
	}
}
