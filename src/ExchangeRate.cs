/// <summary>
/// Gems paid per unit of each resource, and per minute of waiting.
/// </summary>
public class ExchangeRate
{
	public float blueprint;
	public float discovery_points;
	public float goods;
	public float minutes;
	public float wealth;
	public float workers;
}
