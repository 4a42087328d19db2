/// <summary>
/// Plain data for one castle: age, culture, army limits with their used counts, healing points,
/// storage, wealth, workers, tutorial progress and lock time.
/// </summary>
public class Castle
{
	public int age_id;
	public GameResources attack_price;
	public int culture_total;
	public int culture_used;
	public int daily_quests_locked;
	public int defense_army_limit;
	public int defense_army_limit_used;
	public int healing_points;
	public int healing_points_max;
	public int id;
	public int lockedUntil;
	public int offense_army_limit;
	public int offense_army_limit_used;
	public int storage_wealth;
	public int storage_workers;
	/// <summary>
	/// Both tutorial steps are bytes, so each runs from 0 to 255.
	/// </summary>
	public byte tutorial_campaign_step;
	public byte tutorial_step;
	public int wealth;
	public bool wondersUnlocked;
	public int workers;
}
