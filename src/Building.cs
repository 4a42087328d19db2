/*
 * Plain data for one building kind: its size, grid offsets, prices, build time, storage, culture,
 * age, flags and packages keyed by int.
 */
using System.Collections.Generic;

public class Building
{
	public int age_id;
	public bool available;
	public int build_time;
	public bool can_charge;
	public bool can_clean;
	public int credits_price;
	public int culture;
	public GameResources data;
	public byte height;
	public bool is_defense;
	public string name;
	public bool newlyUnlocked;
	/// <summary>
	/// These are signed bytes, so each offset runs from -128 to 127.
	/// </summary>
	public sbyte offset_x;
	public sbyte offset_y;
	public Dictionary<int, Packages> package;
	public GameResources price;
	public GameResources sell_price;
	public int storage;
	public string type;
	public byte width;
}
