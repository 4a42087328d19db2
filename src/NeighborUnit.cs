/// <summary>
/// Unit in a neighbour's castle: ids, slot, place (default "none"), grid position, damage and its
/// on-screen script.
/// </summary>
public class NeighborUnit
{
	public int building_db_id;
	public float damage;
	public int db_id;
	public string place = "none";
	public int slot;
	public int unit_id;

	public int x;

	public int y;

	public NeighborUnitOnScreen NeighborUnitOnScreenScript;
}
