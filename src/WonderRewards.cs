/*
 * Holds one row per kind of wonder bonus. ClearAll hides all nine rows, then each ShowBonus call
 * turns on the row for one server bonus name. It writes the value either as "+value" or through a
 * translated template. Some names share a row, so a later bonus overwrites an earlier one's text.
 */
using UnityEngine;
using UnityEngine.UI;
public class WonderRewards : MonoBehaviour 
{
	public GameObject culture;
	public GameObject offenseArmy;
	public GameObject defenseArmy;
	public GameObject buildTime;
	public GameObject healingTime;
	public GameObject wealth;
	public GameObject workers;
	public GameObject randomGood;
	public GameObject discoveryPoints;
	public Text txtCulture;
	public Text txtOffenseArmy;
	public Text txtDefenseArmy;
	public Text txtBuildTime;
	public Text txtHealingTime;
	public Text txtWealth;
	public Text txtWorkers;
	public Text txtRandomGood;
	public Text txtDiscoveryPoints;

	/// <summary>
	/// Called before a new set of ShowBonus calls so that rows from a previous wonder don't remain
	/// visible.
	/// </summary>
	public void ClearAll()
	{
		culture.SetActive(false);
		offenseArmy.SetActive(false);
		defenseArmy.SetActive(false);
		buildTime.SetActive(false);
		healingTime.SetActive(false);
		wealth.SetActive(false);
		workers.SetActive(false);
		randomGood.SetActive(false);
		discoveryPoints.SetActive(false);
	}

	/// <summary>
	/// A name not matched by any case shows nothing. For example, "bonus_culture" with "5" gives
	/// "+5".
	/// </summary>
	public void ShowBonus(string bonus_name, string value)
	{
		switch (bonus_name)
		{
			case "bonus_culture":
			{
				culture.SetActive(true);
				txtCulture.text = "+" + value;
				break;
			}
			case "bonus_offense_army_damage":
			{
				offenseArmy.SetActive(true);
				txtOffenseArmy.text = string.Format(Translations.Translate("build_menu_wonders_bonus_offense"), value);
				break;
			}
			case "bonus_defense_army_damage":
			{
				defenseArmy.SetActive(true);
				txtDefenseArmy.text = string.Format(Translations.Translate("build_menu_wonders_bonus_defense"), value);
				break;
			}
			case "bonus_buildings_build_time":
			{
				buildTime.SetActive(true);
				txtBuildTime.text = string.Format(Translations.Translate("build_menu_wonders_bonus_build_time"), value);
				break;
			}
			case "bonus_healing_time_capacity":
			{
				healingTime.SetActive(true);
				txtHealingTime.text = string.Format(Translations.Translate("build_menu_wonders_bonus_healing_time"), value);
				break;
			}
			case "bonus_wealth_percent":
			{
				wealth.SetActive(true);
				txtWealth.text = string.Format(Translations.Translate("build_menu_wonders_bonus_wealth_production"), value);
				break;
			}
			// Both worker names share one row and one template.
			case "bonus_workers_percent":
			case "bonus_workers":
			{
				workers.SetActive(true);
				txtWorkers.text = string.Format(Translations.Translate("build_menu_wonders_bonus_worker_percent"), value);
				break;
			}
			case "bonus_random_good":
			{
				randomGood.SetActive(true);
				txtRandomGood.text = string.Format(Translations.Translate("build_menu_wonders_bonus_random_good"), value);
				break;
			}
			case "bonus_discovery_points":
			{
				discoveryPoints.SetActive(true);
				txtDiscoveryPoints.text = string.Format(Translations.Translate("build_menu_wonders_bonus_discovery_points"), value);
				break;
			}
			// Reuses the healing-time row with its own template; if both bonuses arrive, the later
			// call sets the text.
			case "bonus_defense_structures_hp":
			{
				healingTime.SetActive(true);
				txtHealingTime.text = string.Format(Translations.Translate("build_menu_wonders_bonus_defense_structure"), value);
				break;
			}
			// Reuses the discovery-points row; the later of the two bonuses sets the text.
			case "bonus_wonder_price":
			{
				discoveryPoints.SetActive(true);
				txtDiscoveryPoints.text = string.Format(Translations.Translate("build_menu_wonders_bonus_wonder_price"), value);
				break;
			}
			// Reuses the culture row, but formats through a template instead of "+value".
			case "bonus_culture_percent":
			{
				culture.SetActive(true);
				txtCulture.text = string.Format(Translations.Translate("build_menu_wonders_bonus_culture_percent"), value);
				break;
			}
		}
	}
}
