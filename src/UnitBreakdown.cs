/// <summary>
/// One army's count for the round in play: per class the units standing (_s) and the units that
/// died (_d), and the heroes and summoned skeletons. ArmyManager keeps one per side; battle
/// objectives read them.
/// </summary>
[System.Serializable]
public class UnitBreakdown
{
	public int skellys = 0;
	public int hero_s = 0;
	public int hero_d = 0;
	public int archer_s = 0;
	public int archer_d = 0;
	public int heavy_s = 0;
	public int heavy_d = 0;
	public int infantry_s = 0;
	public int infantry_d = 0;
	public int lancer_s = 0;
	public int lancer_d = 0;
	public int swordman_s = 0;
	public int swordman_d = 0;
	public int thrower_s = 0;
	public int thrower_d = 0;

	/// <summary>
	/// Units of the six classes still standing.
	/// </summary>
	public int Survivers()
	{
		return archer_s + heavy_s + infantry_s + lancer_s + swordman_s + thrower_s;
	}

	/// <summary>
	/// Units of the six classes the army had this round, standing or dead.
	/// </summary>
	public int Total()
	{
		return Survivers() + archer_d + heavy_d + infantry_d + lancer_d + swordman_d + thrower_d;
	}

	public void Reset()
	{
		skellys = 0;
		hero_s = 0;
		hero_d = 0;
		archer_s = 0;
		archer_d = 0;
		heavy_s = 0;
		heavy_d = 0;
		infantry_s = 0;
		infantry_d = 0;
		lancer_s = 0;
		lancer_d = 0;
		swordman_s = 0;
		swordman_d = 0;
		thrower_s = 0;
		thrower_d = 0;
	}
}
