/// <summary>
/// Plain data for one castle unit: ids, place, slot, x and y, damage and on-screen script.
/// </summary>
public class CastleUnit
{
	public int building_db_id;
	public float damage;
	public int db_id;
	public int healPointsReq;
	public string place;
	public int slot;
	public int unit_id;
	public int x;
	public int y;
	public UnitOnScreen UnitOnScreenScript;
}
