/*
 * Resource bundle of scalar amounts plus optional dictionaries of blueprints, goods, items and
 * buildings.
 */
using System.Collections.Generic;

public class GameResources
{
	public int Workers;
	public int Wealth;
	public int Culture;
	public int Unit_Id;
	public int Gems;
	public int FreeRitual;
	public int RandomGood;
	public int RandomBlueprint;
	public int DiscoveryPoints;
	public Dictionary<int, int> Blueprints;
	public Dictionary<int, int> Goods;
	public Dictionary<InventoryItemTypes, int> Items;
	public Dictionary<int, int> Buildings;

	/// <summary>
	/// Counts each scalar field above zero as one entry and adds the size of each non-null
	/// dictionary. Example: Wealth 50, Gems 0 and Goods with 2 keys give 3.
	/// </summary>
	public int Count()
	{
		var count = 0;
		if (Wealth > 0) count++;
		if (Workers > 0) count++;
		if (Culture > 0) count++;
		if (Unit_Id > 0) count++;
		if (Gems > 0) count++;
		if (FreeRitual > 0) count++;
		if (RandomGood > 0) count++;
		if (RandomBlueprint > 0) count++;
		if (DiscoveryPoints > 0) count++;
		if (Goods != null) count += Goods.Count;
		if (Blueprints != null) count += Blueprints.Count;
		if (Items != null) count += Items.Count;
		if (Buildings != null) count += Buildings.Count;
		return count;
	}
}
