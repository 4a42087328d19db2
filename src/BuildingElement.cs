/*
 * Fills one build-menu entry from StaticData.BuildingsInfo[BuildingId] when Start runs: title,
 * build time, an icon, one reward line picked by building type, and a "new" ribbon. It then runs
 * PopulateCost. PopulateCost writes each cost into the next resourceItems slot, in the order
 * wealth, workers, culture, gems, then defense stats. Any cost the castle or player can't cover
 * greys the cost pad, turns that item's text red, records the item and blocks building.
 * OnBuildClick then either starts placement once or answers a blocked click by opening the gems
 * store or playing the shortfall animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;
public class BuildingElement : MonoBehaviour
{
	/// <summary>
	/// Subtracted from the rewards container's lower anchor to make room for the storage row. For
	/// example, an anchorMin.y of 0.30 becomes 0.28.
	/// </summary>
	const float RewardsContainerMinAnchorSubtractValue = 0.02f;
	public Text txtTitle;
	public Text txtTime;
	public Image iconBuilding;
	public GameObject frameNormal;
	public GameObject frameGold;
	public GameObject newRibon;
	public GameObject costPad;
	public GameObject Separator1;
	public GameObject Separator2;
	public Text txtProduces;
	public RectTransform rewardsContainer;
	public ResourceItem rewardItem;
	public ResourceItem storageItem;
	public Text RoadText;

	public ResourceItem[] resourceItems = new ResourceItem[3];

	public int BuildingId;

	/// <summary>
	/// Turned false by any unaffordable cost in PopulateCost; while false, OnBuildClick gives
	/// feedback instead of placing.
	/// </summary>
	private bool CanClick = true;
	/// <summary>
	/// Cost items the player can't afford, in the order PopulateCost added them; their Animators
	/// get the "Indicate" trigger on a blocked click.
	/// </summary>
	private List<GameObject> insufficientResources = new List<GameObject>(3);
	/// <summary>
	/// Set by the first accepted click, so later clicks can't call NewBuildingPlace a second time.
	/// </summary>
	private bool ClickedOnce = false;
	/// <summary>
	/// Set only for a gems shortfall; a blocked click then opens the gems store even if other
	/// resources are also short.
	/// </summary>
	private bool notEnoughGems = false;

	void Start()
	{
		// An id of 0 or an unknown id leaves the prefab as it is, and PopulateCost never runs.
		if (BuildingId != 0 && StaticData.BuildingsInfo.ContainsKey(BuildingId))
		{
			Building info = StaticData.BuildingsInfo[BuildingId];
			txtTitle.text = Translations.Translate(info.name);
			txtTime.text = StaticData.SecToTime(info.build_time);

			Sprite iconSprite = Resources.Load<Sprite>("BuildingsIcons/" + info.name);
			if(iconSprite)
			{
				iconBuilding.sprite = iconSprite;
			}else{
				Debug.LogError("Sprite not found: BuildingsIcons/" + info.name);
			}

			// The first matching case wins: defensive buildings show unit hp; roads hide the
			// reward and show RoadText; a reward in package 1 is shown; positive culture shows
			// "+culture"; otherwise info.data is shown, or the reward is hidden.
			if (info.type == "DefensiveBuilding")
			{
                // Any exception from the unit lookup or Populate is only logged, and the reward
                // item stays as it was.
                try
                {
                    rewardItem.Populate(Resources.Load<Sprite>("TacticsUnitsIcons/health"), StaticData.Units[info.data.Unit_Id].defense.hp.ToString());
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message);
                }
			}
			else if (info.type == "Road")
			{
				rewardItem.gameObject.SetActive(false);
				RoadText.gameObject.SetActive(true);
			}
			else if(info.package != null && info.package.ContainsKey(1) && info.package[1].reward != null)
			{
				if (info.type == "GoodsBuilding")
				{
					GameResources reward = info.package[1].reward;
					// The break stops after the first good key, so only one good is shown. An
					// empty Goods leaves rewardItem unpopulated.
					foreach (int key in reward.Goods.Keys)
					{
						string goodName = Translations.Translate("good_" + key);
						rewardItem.PopulateGoods(key, goodName);
						break;
					}
				}
				else
				{
					rewardItem.Populate(info.package[1].reward);
					// A period of 0 adds no suffix; otherwise the period, formatted by SecToTime,
					// is appended after a "/".
					if (info.package[1].period != 0)
						rewardItem.ResourceText.text += "/" + StaticData.SecToTime(info.package[1].period, true);

					if(info.type == "House" || info.type == "WealthBuilding")
					{
						rewardsContainer.anchorMin = new Vector2(rewardsContainer.anchorMin.x, rewardsContainer.anchorMin.y - RewardsContainerMinAnchorSubtractValue);
						storageItem.gameObject.SetActive(true);
						storageItem.ResourceText.text = "+" + info.storage;
					}
				}
			}
			else if (info.culture > 0)
			{
				rewardItem.PopulateCulture("+" + info.culture);
			}
			else if (info.data != null)
			{
				rewardItem.Populate(info.data);
			}
			else 
			{
				rewardItem.Hide();
			}

			// The flag is cleared on the shared StaticData entry, so the ribbon shows only for the
			// first entry built for this id.
			if (info.newlyUnlocked)
			{
				info.newlyUnlocked = false;
				newRibon.SetActive(true);
			}
			else
			{
				// When the building isn't new, the ribbon is destroyed rather than hidden, and
				// both frames lose their material.
				Destroy(newRibon);
				frameGold.GetComponent<RawImage>().material = null;
				frameNormal.GetComponent<RawImage>().material = null;
			}
			// Set before PopulateCost, which replaces it with the hit-points label for defensive
			// buildings.
			txtProduces.text = Translations.Translate("build_menu_building_item_produces");

			PopulateCost();
		}
	}

	/// <summary>
	/// counter is the next free slot in resourceItems; only costs that are shown advance it.
	/// </summary>
	void PopulateCost()
	{
		int counter = 0;
		Building info = StaticData.BuildingsInfo[BuildingId];
		if (info.price.Wealth > 0)
		{
			resourceItems[counter].PopulateWealth(info.price.Wealth.ToString());
			// The same shortfall handling repeats for each cost: grey the pad, dark-red text
			// (151/255, about 0.59 red), record the item, enable its Animator and block clicks.
			if (StaticData.MyCastle.wealth < info.price.Wealth)
			{
				GuiManager.gui.SetToGrayscale(costPad, false);
				resourceItems[counter].ResourceText.color = new Color(151f/255f, 0, 0);
				insufficientResources.Add(resourceItems[counter].gameObject);
				resourceItems[counter].GetComponent<Animator>().enabled = true;
				CanClick = false;
			}

			counter++;
		}
		if (info.price.Workers > 0)
		{
			resourceItems[counter].PopulateWorkers(info.price.Workers.ToString());
			if (StaticData.MyCastle.workers < info.price.Workers)
			{
				GuiManager.gui.SetToGrayscale(costPad, false);
				resourceItems[counter].ResourceText.color = new Color(151f/255f, 0, 0);
				insufficientResources.Add(resourceItems[counter].gameObject);
				resourceItems[counter].GetComponent<Animator>().enabled = true;
				CanClick = false;
			}

			counter++;
		}
		// Negative culture is a cost. For example, -5 shows 5, and it is short when culture_total
		// minus culture_used is below 5.
		if (info.culture < 0)
		{
			int neededCulture = Mathf.Abs (info.culture);
			resourceItems[counter].PopulateCulture(neededCulture.ToString());
			if (StaticData.MyCastle.culture_total - StaticData.MyCastle.culture_used < neededCulture)
			{
				GuiManager.gui.SetToGrayscale(costPad, false);
				resourceItems[counter].ResourceText.color = new Color(151f/255f, 0, 0);
				insufficientResources.Add(resourceItems[counter].gameObject);
				resourceItems[counter].GetComponent<Animator>().enabled = true;
				CanClick = false;
			}

			counter++;
		}
		// The gems price picks the frame: a gems cost keeps frameGold and destroys frameNormal; no
		// gems keeps frameNormal and destroys frameGold.
		if (info.price.Gems > 0)
		{
			resourceItems[counter].PopulateGems(info.price.Gems.ToString());
			if (StaticData.Player.credits < info.price.Gems)
			{
				GuiManager.gui.SetToGrayscale(costPad, false);
				resourceItems[counter].ResourceText.color = new Color(151f/255f, 0, 0);
				insufficientResources.Add(resourceItems[counter].gameObject);
				resourceItems[counter].GetComponent<Animator>().enabled = true;
				CanClick = false;
				notEnoughGems = true;
			}
			counter++;
			Destroy(frameNormal);
		}
		else
		{
			Destroy(frameGold);
		}

		if (StaticData.BuildingsInfo[BuildingId].type == "DefensiveBuilding")
		{
			txtProduces.text = Translations.Translate("build_menu_building_item_hit_points");
            try
            {
				resourceItems[counter].Populate(Resources.Load<Sprite>("TacticsUnitsIcons/defense_limit"), StaticData.Units[info.data.Unit_Id].defense.ap.ToString());
				// The slot is counted only if the lookup and Populate succeed.
				counter++;
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
		}

		// Hides trailing slots. A count of 1 hides slots 1 and 2 and both separators; a count of 2
		// hides slot 2 and Separator2; any other count changes nothing here.
		if (counter == 1) 
		{
			Separator1.SetActive (false);
			Separator2.SetActive (false);
			resourceItems[1].gameObject.SetActive(false);
			resourceItems[2].gameObject.SetActive(false);
		}
		else if (counter == 2) 
		{
			Separator2.SetActive (false);
			resourceItems[2].gameObject.SetActive(false);
		}

		StartCoroutine(SeparatorLayout());
	}

	/// <summary>
	/// After end of frame, if exactly one separator is still active, ignoreLayout is set on it so
	/// the layout group no longer positions it.
	/// </summary>
	IEnumerator SeparatorLayout()
	{
		yield return new WaitForEndOfFrame();
		if (Separator1.activeSelf && !Separator2.activeSelf)
		{
			Separator1.GetComponent<LayoutElement>().ignoreLayout = true;
		}
		else if (!Separator1.activeSelf && Separator2.activeSelf)
		{
			Separator2.GetComponent<LayoutElement>().ignoreLayout = true;
		}
	}

	public void OnBuildClick()
	{
		// A click refused only because of ClickedOnce, with no recorded shortfall, does nothing.
		if (ClickedOnce || !CanClick)
		{
			if (insufficientResources.Count > 0)
			{
				if (notEnoughGems)
				{
					GemsStore.isComingFromSomewhere = true;
					GuiManager.gui.ShowGemsStore();
				}
				else
				{
					AnimateInsufficientResource();
				}
			}
			return;
		}
		ClickedOnce = true;
		// Closes the build window before handing the id to Village for placement.
		GuiManager.gui.CloseActiveWindow(false);
		Village.instance.NewBuildingPlace(BuildingId);
	}

	void AnimateInsufficientResource()
	{
		for (int i = 0; i < insufficientResources.Count; i++) 
		{
			Animator anim = insufficientResources[i].GetComponent<Animator>();
			anim.SetTrigger("Indicate");
		}
	}
}
