/// <summary>
/// A neighbour's castle building, held in StaticData.NeighborBuildings along with its on-screen
/// script.
/// </summary>
public class NeighborBuilding
{
	public int building_id;
	public bool canIDonate;
	public int status;
	public bool support_active;
	public int x;
	public int y;
	public NeighborBuildingOnScreen NeighborBuildingOnScreenScript;
}
