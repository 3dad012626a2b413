/// <summary>
/// Kinds of level, as stored in GameFlowManager.LastLevelCompletedType (0 for a map level).
/// </summary>
public class LevelData
{
	public static class DataType
	{
		public const int ObjectiveMiniLevel = 1;
	}
}
