/// <summary>
/// Holds one battle-report participant: identity, guild, banner choices, resources and a damage
/// value. Banner indices default to 1.
/// </summary>
public class BattleReportPlayer
{
	public string avatarUrl = string.Empty;
	public int playerId;
	public GameResources resources = new GameResources();
	public int type;
	public string username = string.Empty;
	public int guildId;
	public string guildName = string.Empty;
	public int bannerFormIndex = 1;
	public int bannerSymbolIndex = 1;
	public int bannerColorIndex = 1;
	public float damage;
}
