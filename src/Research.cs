/*
 * Research entry: progress flags, discovery points needed and spent, age and level starting at 1,
 * price and unlock names.
 */
using System.Collections.Generic;

public class Research
{
	public bool active;
	public bool paid;
	public bool researched;
	public int discovery_points_needed;
	public int discovery_points_spend;
	public int id;

	public int age_id = 1;

	public int level_id = 1;

	public string name = string.Empty;

	public GameResources price;

	public List<string> unlock;
}
