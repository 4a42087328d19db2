/// <summary>
/// Carries a region id, a buy id and a tutorial flag.
/// </summary>
public class TransferCampaignSubRegion
{
	public int RegionId;
	public int buyId;
	public bool isTutorial;
}
