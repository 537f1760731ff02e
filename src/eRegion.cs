/// <summary>
/// Map regions in the order they are reached; beating a gate steps to the next value. The names
/// are music folders. Values start at 1 because the reward gold is multiplied by the region
/// value (BattleResultManager).
/// </summary>
public enum eRegion
{
	Forest = 1,
	RockyPlains,
	SnowField,
	Barren,
	Desert,
}
