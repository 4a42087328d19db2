/*
 * Trade offer from a castle: goods offered and needed with their amounts and icons, trader name,
 * and guild-only restriction.
 */
using UnityEngine;

public class Trade
{
	public int id;
	public int castle_id;
	public bool guild_only;
	public int guildId;
	public Goods offer_good;
	public int offer_amount;
	public Sprite offer_good_icon;
	public Goods need_good;
	public int need_amount;
	public Sprite need_good_icon;
	public string trader_name = string.Empty;
}
