/// <summary>
/// Guild data: identity, banner choices, membership limits, skill levels, resources, ranking and
/// current event timing.
/// </summary>
public class Guild
{
	public int bannerColorIndex = 1;
	public int bannerFormIndex = 1;
	public int bannerSymbolIndex = 1;
	public int country_id;
	public string description;
	public int gems;
	public int id;
	public bool acceptNewMembers;
	public int newMemberAgeRequirement;
	public int warFrequency;
	public int currentEvent;
	public int currentEventStartTime;
	public int currentEventEndTime;
	
	/// <summary>
	/// Six slots, each null until assigned.
	/// </summary>
	public GameResources[] eventPrices = new GameResources[6];

	public int guildRanking;
	public int maxMembers;
	public int membersCount;
	public int membersSkillLevel;
	public string name;
	public int rankPosition;
	public int socialSkillLevel;
	public int sortIndex;
	public int supportSkillLevel;
	public int wealth;
	public int workers;
	/// <summary>
	/// Returns currentEvent only while it is nonzero and its end time is later than
	/// ServerTime.GetTime(). For example, end 1000 at server time 1200 gives 0. The start time is
	/// not checked.
	/// </summary>
	public int ActiveEvent
	{
		get
		{
			if (this.currentEvent != 0 && this.currentEventEndTime > ServerTime.GetTime())
				return this.currentEvent;
			return 0;
		}
	}
}
