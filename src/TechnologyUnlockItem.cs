/*
 * Fills a tile that shows what a research unlocks: a building, expansions or guilds. Each Populate
 * method sets the translated title, loads an icon from Resources and shows or hides txtProduces
 * and txtRewardDescription. It fills the ResourceItem slots in order. It then starts ResizeContent
 * on Village.instance, which sets the tile's preferred width once the frame's layout is done. That
 * coroutine runs on Village.instance rather than on this component, so it depends on that object
 * staying active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TechnologyUnlockItem : MonoBehaviour
{
	public Image icon;
	public Text title;
	public ResourceItem[] ResItems;
	public RectTransform rectResGroup;
	public RectTransform rectTile;
	public Text txtRewardDescription;
	public Text txtProduces;

	/// <summary>
	/// Picks the icon folder and also controls whether the description text and goods details are
	/// shown.
	/// </summary>
	public bool useBuildingIcons = false;

	public void PopulateBuilding(int buildingId)
	{
		if (txtProduces != null) 
		{
			txtProduces.gameObject.SetActive (false);
		}
	
		title.text = Translations.Translate(StaticData.BuildingsInfo [buildingId].name);
		string path = string.Empty;
		if(!useBuildingIcons)
		{
			path = "TechnologyBuildingIcons/";
		}
		else
		{
			txtRewardDescription.gameObject.SetActive(false);
			path = "BuildingsIcons/";
		}
		Sprite iconFromRes = Resources.Load<Sprite>(path + StaticData.BuildingsInfo [buildingId].name);
		if (iconFromRes != null) 
		{
			icon.sprite = iconFromRes;
		} else {
			icon.gameObject.SetActive (false);
			Debug.LogWarning ("Missing resource: " + path + StaticData.BuildingsInfo [buildingId].name);
		}

		Building buildingInfo = StaticData.BuildingsInfo[buildingId];

		// Town halls show two fixed slots, +10 offense limit and +10 defense limit, instead of
		// produced resources.
		if(buildingInfo.type == "TownHall")
		{
			ResItems[0].Show();
			ResItems[0].Populate(Resources.Load<Sprite>("TacticsUnitsIcons/offense_limit"), "+10");
			ResItems[1].Show();
			ResItems[1].Populate(Resources.Load<Sprite>("TacticsUnitsIcons/defense_limit"), "+10");
		}
		else
		{
			if (txtProduces != null) 
			{
				txtProduces.gameObject.SetActive(true);
			}

			GameResources data = new GameResources();
			// Reward source in priority order: the reward of package 1, then a plain culture
			// value, then the building's data. If none is present, an empty GameResources leaves
			// every slot hidden.
			if(buildingInfo.package != null 
				&& buildingInfo.package.ContainsKey(1) 
				&&buildingInfo.package[1].reward != null)
			{
				data = buildingInfo.package[1].reward;
			}
			else if(buildingInfo.culture > 0)
			{
				data.Culture = buildingInfo.culture;
			}
			else if(buildingInfo.data != null)
			{
				data = buildingInfo.data;
			}

			ResItems [0].Hide ();
			ResItems [1].Hide ();
		
			// count is the next free slot; a building giving wealth and culture fills slots 0 and
			// 1.
			int count = 0;

			if (data.Wealth > 0) 
			{
				ResItems [count].Show ();
				ResItems [count].PopulateWealth ("+" + StaticData.NumberFormat (data.Wealth));
				count++;
			}

			if (data.Workers > 0) 
			{
				ResItems [count].Show ();
				ResItems [count].PopulateWorkers ("+" + StaticData.NumberFormat (data.Workers));
				count++;
			}

			if (data.Culture > 0) 
			{
				ResItems [count].Show ();

				ResItems [count].PopulateCulture ("+" + StaticData.NumberFormat (data.Culture));
				count++;
			}

			if(data.Goods != null && data.Goods.Count > 0)
			{
				if(useBuildingIcons)
				{
					// The break shows only the first goods key, as one translated entry.
					foreach(int key in data.Goods.Keys)
					{
						string name = Translations.Translate(("good_" + key));
						
						ResItems[count].Show();
						ResItems[count].PopulateGoods(key, name);
						count++;
						break;
					}
				}
				else
				{
					ResItems[count].Show();
					ResItems[count].PopulateGoods(data,null);
					count ++;
				}
			}

			if(data.Unit_Id > 0)
			{
				// Wall units are shown under a shared defense label, and the produces text is
				// hidden for them.
				if (StaticData.Units [data.Unit_Id].name == "d1_wall" || StaticData.Units [data.Unit_Id].name == "d2_hedgewall") 
				{
					if (txtProduces != null) 
					{
						txtProduces.gameObject.SetActive (false);
					}

					ResItems [count].Show ();
					ResItems [count].PopulateUnit (data.Unit_Id, Translations.Translate ("technology_menu_defense"));
				}
				else 
				{
					ResItems [count].Show ();
					ResItems [count].PopulateUnit (data.Unit_Id, Translations.Translate (StaticData.Units [data.Unit_Id].name));
				}
				count++;
			}
		}

		// Layout sizes are only final at the end of the frame, so the width is set afterwards.
		Village.instance.StartCoroutine (ResizeContent ());
	}

	public void PopulateExpansions()
	{
		if(txtProduces != null)
		{
			txtProduces.gameObject.SetActive(false);
		}

		title.text = Translations.Translate("research_9_expansions");
		Sprite iconFromRes = Resources.Load<Sprite>("TechnologyBuildingIcons/" + "expansions");
		if(iconFromRes != null)
		{
			icon.sprite = iconFromRes;
		}
		else
		{
			icon.gameObject.SetActive(false);
			Debug.LogWarning("Missing resource: " + "TechnologyBuildingIcons/expansions");
		}

		if(useBuildingIcons)
		{
			txtRewardDescription.gameObject.SetActive(false);
		}

		ResItems[0].Show();
		// Slot 0 reuses the tile's own icon with "+1". If the icon failed to load, the slot gets
		// whatever sprite the icon already had.
		ResItems[0].Populate(icon.sprite, "+1");
		ResItems[1].Hide();

		Village.instance.StartCoroutine(ResizeContent());
	}

	public void PopulateGuilds()
	{
		if(txtProduces != null)
		{
			txtProduces.gameObject.SetActive(false);
		}

		title.text = Translations.Translate("research_9_guilds");
		ResItems[0].Hide();
		ResItems[1].Hide();

		if(useBuildingIcons)
		{
			txtRewardDescription.gameObject.SetActive(true);
			txtRewardDescription.text = Translations.Translate("research_9_guilds_description");
		}

		Sprite iconFromRes = Resources.Load<Sprite>("TechnologyBuildingIcons/" + "guilds");
		if(iconFromRes != null)
		{
			icon.sprite = iconFromRes;
		}
		else
		{
			icon.gameObject.SetActive(false);
			Debug.LogWarning("Missing resource: " + "TechnologyBuildingIcons/guilds");
		}

		Village.instance.StartCoroutine(ResizeContent());
	}

	private IEnumerator ResizeContent()
	{
		yield return new WaitForEndOfFrame();
		LayoutElement layoutComponent = GetComponent<LayoutElement>();
		if(layoutComponent != null)
		{
			// Only the first two slots count toward the width. With rectResGroup at x 120 and
			// slots 80 wide, the width is 200 for one active slot and 280 for two.
			if(!ResItems[1].gameObject.activeSelf)
			{
				layoutComponent.preferredWidth = rectResGroup.anchoredPosition.x + ResItems[0].GetComponent<RectTransform>().rect.width;
			}
			else
			{
				layoutComponent.preferredWidth = rectResGroup.anchoredPosition.x + ResItems[0].GetComponent<RectTransform>().rect.width + ResItems[1].GetComponent<RectTransform>().rect.width;
			}
		}
	}
}
