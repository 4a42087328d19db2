/*
 * Displays one inventory item and handles its use button. Populate fills the texts for each item
 * type, shows the price instead of the use pad when none are owned, and grays healing items while
 * healing is full; buildings fill extra fields through PopulateBuilding. OnUseClicked opens
 * expansions, starts placing a building, or checks gems and healing overflow before calling the
 * inventory use endpoint. ConfirmHealingPackUsage re-enters it after the player accepts, and
 * OnUseItemCallback applies the server response to StaticData and reports the points gained.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

using System;
using System.Collections.Generic;

public class InventoryItemScript : MonoBehaviour
{
	private InventoryItem item;
	public Text title;
	public Text bonusValue;
	public Text amount;
	public GameObject usePad;

    public Text priceText;
    //Building
    public Image buildingImage;
    public Text txtTime;
    public ResourceItem rewardItem;
    public Text RoadText;
	/// <summary>
	/// Set by the confirm dialog so the next pass through OnUseClicked skips the overflow warning;
	/// reset on every Populate and after a successful use.
	/// </summary>
	private bool useItemConfirmed;

	public void Populate (InventoryItem item)
	{
		this.item = item;

		switch (item.type) {
		case InventoryItemTypes.DiscoveryPoints:
			// The singular label is used only when bonusValue is 1 or less, the plural above that.
			string textPoints = item.bonusValue > 1 ? Translations.Translate("inventory_item_points") : Translations.Translate("inventory_item_point");
			title.text = string.Format("+{0} {1}", item.bonusValue, textPoints);
			bonusValue.text = string.Format(Translations.Translate("inventory_item_dp_description"), item.bonusValue, textPoints);
			break;
		case InventoryItemTypes.HealingTime:
			// bonusValue is divided by 60 and truncated, so 150 shows as 2; the same conversion
			// predicts the healing gain in OnUseClicked.
			title.text = string.Format(Translations.Translate("inventory_item_heal_title"), (int)(item.bonusValue/60f));
			bonusValue.text = string.Format(Translations.Translate("inventory_item_heal_description"), (int)(item.bonusValue/60f));
			break;
        case InventoryItemTypes.Expansion:
            bonusValue.text = Translations.Translate("inventory_item_territory");
            break;
        case InventoryItemTypes.Buildings:
            PopulateBuilding();
            break;
        default:
			break;
		}	
		amount.text = item.amount.ToString ();

		// With none owned the item can only be bought, so the use pad is hidden and the price
		// label's parent is shown; priceText is optional and skipped when unassigned.
		if(item.amount == 0){
			usePad.SetActive (false);

            if (priceText != null) {
                priceText.transform.parent.gameObject.SetActive(true);
                priceText.text = item.price.ToString();
            }
        }
		else{
			usePad.SetActive (true);
            if (priceText != null) {
                priceText.transform.parent.gameObject.SetActive(false);
            }
        }
        useItemConfirmed = false;
		// Only healing items are grayed, and only when the castle is already at its healing
		// maximum.
		if (item.type == InventoryItemTypes.HealingTime) {
			if (StaticData.MyCastle.healing_points == StaticData.MyCastle.healing_points_max) {
				GuiManager.gui.SetToGrayscale (gameObject, true);
			}
			else{
				GuiManager.gui.RemoveGrayscale (gameObject, true);
			}
		}
	}

    /// <summary>
    /// Fills a building item's name, build time, icon and a single reward line. The reward branches
    /// are tried in order and the first match wins: defensive unit hp, road text, the package under
    /// key 1 with its period, culture above zero, then the building data; otherwise the reward
    /// widget is hidden.
    /// </summary>
    private void PopulateBuilding()
    {
        title.text = Translations.Translate(StaticData.BuildingsInfo[item.id].name);
        txtTime.text = StaticData.SecToTime(StaticData.BuildingsInfo[item.id].build_time, false);
        Sprite thisSprite = Resources.Load<Sprite>("BuildingsIcons/" + StaticData.BuildingsInfo[item.id].name);
        if (thisSprite)
        {
            buildingImage.sprite = thisSprite;
        }
        else
        {
            Debug.LogError("Sprite not found: BuildingsIcons/" + StaticData.BuildingsInfo[item.id].name);
        }
        if (StaticData.BuildingsInfo[item.id].type == "DefensiveBuilding")
        {
            // Any lookup failure in the unit table is only logged, leaving the reward widget as it
            // was.
            try
            {
                rewardItem.Populate(Resources.Load<Sprite>("TacticsUnitsIcons/health"), StaticData.Units[StaticData.BuildingsInfo[item.id].data.Unit_Id].defense.hp.ToString());
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
        else if (StaticData.BuildingsInfo[item.id].type == "Road")
        {
            rewardItem.gameObject.SetActive(false);
            RoadText.gameObject.SetActive(true);
        }
        else if ((StaticData.BuildingsInfo[item.id].package != null) && (StaticData.BuildingsInfo[item.id].package.ContainsKey(1) && StaticData.BuildingsInfo[item.id].package[1].reward != null))
        {
          
                rewardItem.Populate(StaticData.BuildingsInfo[item.id].package[1].reward);

                // A nonzero period turns the reward into a rate by appending a slash and the
                // period formatted as time.
                if (StaticData.BuildingsInfo[item.id].package[1].period != 0)
                {
                    rewardItem.ResourceText.text = rewardItem.ResourceText.text + "/" + StaticData.SecToTime(StaticData.BuildingsInfo[item.id].package[1].period, true);
                }
            
        }
        else if(StaticData.BuildingsInfo[item.id].culture > 0)
        {
            rewardItem.PopulateCulture("+" + StaticData.BuildingsInfo[item.id].culture.ToString());
        }
        else if (StaticData.BuildingsInfo[item.id].data != null)
        {
            rewardItem.Populate(StaticData.BuildingsInfo[item.id].data);
        }
        else
        {
            rewardItem.Hide();
        }
    }

    /// <summary>
    /// Expansion and building items never call the use endpoint here. Other types may stop early
    /// for a full or overflowing healing pool, or for too few credits when buying; otherwise they
    /// send the call, with a buy flag only when none are owned.
    /// </summary>
    public void OnUseClicked ()
	{
		if (item.type == InventoryItemTypes.Expansion) {
			if(item.amount == 0){
				// Buying an expansion with too few credits opens the gem store instead and leaves
				// the window open.
				if (StaticData.Player.credits < item.price) {
					GemsStore.isComingFromSomewhere = true;
					GuiManager.gui.ShowGemsStore ();
					return;
				}

				Village.instance.ShowExpansions ();
			}
			else{
				Village.instance.ShowExpansions ();
			}
			GuiManager.gui.CloseActiveWindow (false);
		} else if(item.type == InventoryItemTypes.Buildings)
        {
            GuiManager.gui.CloseActiveWindow(false);
            Village.instance.NewItemBuildingPlace(item.id);
        }
        else{
			Dictionary<string, string> parameters = null;
			if (item.amount == 0) {
				
				if (item.type == InventoryItemTypes.HealingTime) {
					if (StaticData.MyCastle.healing_points == StaticData.MyCastle.healing_points_max) {
						GuiManager.gui.ShowFadeOutText (Translations.Translate ("inventory_healing_full"), 2f, 3f, 0f);
						return;
					}
					else{
						// Example: at 40 of 50 points, bonusValue 900 gives 40 + 15 = 55, so 5
						// points in excess are shown in the confirm dialog unless already
						// confirmed.
						int newHealingPoints = StaticData.MyCastle.healing_points + (int)(item.bonusValue / 60f);
						if (newHealingPoints > StaticData.MyCastle.healing_points_max && !useItemConfirmed) {
							int pointsInExcess = newHealingPoints - StaticData.MyCastle.healing_points_max;
							string message = string.Format (Translations.Translate ("inventory_healing_use_confirm"), pointsInExcess);
							GuiManager.gui.ShowConfirmDialogWindow (message, ConfirmHealingPackUsage, null, "confirm_ok", "confirm_cancel");
							return;
						}
					}
				}

				if (StaticData.Player.credits < item.price) {
					GemsStore.isComingFromSomewhere = true;
					GuiManager.gui.ShowGemsStore ();
					return;
				}

				// Only a purchase carries the buy parameter; an owned item sends null parameters.
				parameters = new Dictionary<string, string> ();
				parameters.Add ("buy", "true");
			}
			else{
				if (item.type == InventoryItemTypes.HealingTime) {
					if (StaticData.MyCastle.healing_points == StaticData.MyCastle.healing_points_max) {
						GuiManager.gui.ShowFadeOutText (Translations.Translate ("inventory_healing_full"), 2f, 3f, 0f);
						return;
					}
					else{
						int newHealingPoints = StaticData.MyCastle.healing_points + (int)(item.bonusValue / 60f);
						if (newHealingPoints > StaticData.MyCastle.healing_points_max && !useItemConfirmed) {
							int pointsInExcess = newHealingPoints - StaticData.MyCastle.healing_points_max;
							string message = string.Format (Translations.Translate ("inventory_healing_use_confirm"), pointsInExcess);
							GuiManager.gui.ShowConfirmDialogWindow (message, ConfirmHealingPackUsage, null, "confirm_ok", "confirm_cancel");
							return;
						}
					}
				}
			}

			ApiService.instance.Call (string.Format ("inventory/use/{0}.json", item.id), parameters, OnUseItemCallback, true);
		}
	}

	/// <summary>
	/// Runs as the confirm dialog's accept action and repeats the whole click check with the
	/// overflow warning suppressed.
	/// </summary>
	private void ConfirmHealingPackUsage (){
		useItemConfirmed = true;
		OnUseClicked ();
	}

	private void OnUseItemCallback (string response)
	{
		var data = Json.Deserialize(response) as Dictionary<string, object>;
		if (data.ContainsKey ("error")) {
			GuiManager.gui.ShowErrorDialogWindow (data ["error"].ToString (), null, "error_ok");
			return;
		}

		// The values before parsing are kept so the gain can be shown as the difference after
		// StaticData.ParseJsonData updates them.
		int oldDiscPoints = StaticData.Player.discovery_points;
		int oldHealingPoints = StaticData.MyCastle.healing_points;

		StaticData.ParseJsonData (data, true);

		HeaderManager.instance.Populate (true);

		useItemConfirmed = false;

		// Only the count label is refreshed here; the price and use pad visibility are not
		// recomputed until Populate runs again.
		amount.text = item.amount.ToString ();

		int currentDiscPoints = StaticData.Player.discovery_points;
		int currentHealingPoints = StaticData.MyCastle.healing_points;
		if(item.type == InventoryItemTypes.DiscoveryPoints){
			int points = currentDiscPoints - oldDiscPoints;
			string text = Translations.Translate ("inventory_discovery_success");
			GuiManager.gui.ShowFadeOutImageText (points.ToString(), StaticData.getIcon ("discovery_points"), text, 2f, 3f, 0f);
		}
		else if(item.type == InventoryItemTypes.HealingTime){
			// The gain shown is the measured difference, not bonusValue.
			int points = currentHealingPoints - oldHealingPoints;
			string text = Translations.Translate ("inventory_healing_success");
			GuiManager.gui.ShowFadeOutImageText (points.ToString(), StaticData.getIcon ("healing"), text, 2f, 3f, 0f);
		}
	}
}
