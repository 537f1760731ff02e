/// <summary>
/// Something on the battle field that can be picked up (a hero walking over a corpse).
/// </summary>
public interface ICollectible
{
	void Collect();
}
