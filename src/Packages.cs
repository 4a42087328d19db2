/// <summary>
/// One production package of a building: its price, its reward and its period in seconds.
/// </summary>
public class Packages
{
	public int period;
	public GameResources price;
	public GameResources reward;
}
