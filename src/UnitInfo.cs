/// <summary>
/// A unit's offense or defense stats.
/// </summary>
public class UnitInfo
{
	public int ap;
	public int dps;
	public int hp;
	public float max_range;
	public float min_range;
	public int priority_type_id;
}
