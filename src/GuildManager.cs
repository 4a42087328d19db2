public class GuildManager
{
	/// <summary>
	/// Guild ranks as the server numbers them in guildRank: 1 is the leader, 4 a plain member.
	/// </summary>
	public enum Titles
	{
		Warchief = 1,
		WarlordAndAide,
		WarmasterAndCommander,
		Soldier
	}
}
