/*
 * Plain data for a building placed in a castle: grid position, action start and end values,
 * collect and produce flags, bonus resources keyed by package, and a link to its on-screen script.
 */
using System.Collections.Generic;

public class CastleBuilding
{
	public int action_end;

	public int action_start;

	public int building_id;

	public bool can_collect;

	public bool can_produce;

	public GameResources collect_amount = new GameResources();

	public bool connected;

	public int current_package;

	public bool is_item;

	/// <summary>
	/// Has no initializer, so it stays null until assigned.
	/// </summary>
	public Dictionary<int, GameResources> packageBonus;

	public int status;

	public bool support_active;

	public int x;

	public int y;

	public BuildingOnScreen BuildingOnScreenScript;
}
