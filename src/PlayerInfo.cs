/// <summary>
/// A player's profile as StaticData.ParsePlayerInfo fills it from a reply's player part. Keys the
/// part lacks keep their previous values, so one instance builds up over partial replies. guildRank
/// follows GuildManager.Titles, and StaticData.Player holds the own player's copy.
/// </summary>
public class PlayerInfo
{
	public int ageId;
	/// <summary>
	/// Starts empty rather than null, as PlayerProfileWindow compares it with string.Empty.
	/// </summary>
	public string avatarLink = string.Empty;
	public int credits;
	public int discovery_points;
	public long discovery_points_time;
	public int donateRank;
	public int economy_ranking_position;
	public bool friend;
	public int friends_ranking_position;
	public int guildId;
	public int guildMemberId;
	public int guildRank;
	public bool hasFreeRitual;
	public bool hasFriends;
	public int id;
	public bool ignored;
	public bool ignored_by;
	public bool isGuest;
	public int military_ranking_position;
	public int my_guild_ranking_position;
	public string name;
	public int nextAction;
	public int overall_ranking_position;
	public int wealth;
	public int workers;
}
