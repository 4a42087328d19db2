/// <summary>
/// Inventory entry with a type, amount, price, cooldown values and a bonusValue that defaults to 1.
/// </summary>
public class InventoryItem
{
	public int amount;
	public int bonusValue = 1;
	public int cooldown;
	public int cooldownLeft;
	public int id;
	public bool isPurchasable;
	public string name;
	public int price;
	public InventoryItemTypes type;
}
