/*
 * Runs a ritual roll window: opening asks the server for the ritual state, then shows either an
 * unclaimed reward with its claim button or a roll button with its price. Rolling plays an
 * animation and posts play_ritual. The reply fills resourcesWon, rewardSprite and rewardAmount and
 * sets hasReceivedReward. ApplyWinningIcon and EnableButtonEvent read those fields to swap the
 * image and the buttons. Claiming checks castle storage, may ask for confirmation, posts
 * claim_ritual_reward, shows a fade-out message and resets the window for the next roll. The
 * static ritualType, set before the window is populated, chooses the sub-region, the endpoints and
 * how the window closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using UnityEngine.SceneManagement;

public class RitualsWindow : WindowScript
{
	/// <summary>
	/// Read once in PopulateWindow to turn on the info button pulse, then reset to false, so the
	/// pulse shows only on the next opening after it is set.
	/// </summary>
	public static bool pulseInfo;

	public Text titleText;
	public Button rollButton;
	public Animator ritualAnimator;
	public Image rollImage;
	public Sprite questionMark;
	public GameObject rollPriceItem;
	public Text rollPriceText;
	public RectTransform rollButtonText;
	public Text rewardAmountText;
	public GameObject claimButton;
	public PulseEffect infoButtonPulse;

	public Image doubleChanceReward;
	public Text lowerMessageText;
	public Text doubleChanceName;

	public ParticleSystem firstParticles;
	public ParticleSystem secondParticles;

	/// <summary>
	/// 1 uses the clicked campaign sub-region, 2 the attack sub-region, 3 the daily roll. It is
	/// read again when rolling, claiming and closing, so it must not change while the window is
	/// open.
	/// </summary>
	public static int ritualType = 0;

	/// <summary>
	/// Gives the buyId used in the open, play and claim URLs and the RegionId used for the island
	/// check; it is not set for ritualType 3.
	/// </summary>
	private TransferCampaignSubRegion clickedSubRegion;

	private Sprite rewardSprite;
	/// <summary>
	/// Filled from the open reply only for ritualType 3 and used in the daily play_ritual URL; the
	/// daily claim sends 0 instead.
	/// </summary>
	private int dailyRewardRitualSubregionId;

	/// <summary>
	/// 0 means the roll is free and the price item is hidden. It is refreshed from the open reply,
	/// the reward data and the claim reply.
	/// </summary>
	private int rollPrice;

	/// <summary>
	/// Amount of the last parsed reward entry; when the server sends several entries, the last one
	/// enumerated wins.
	/// </summary>
	private int rewardAmount;
	/// <summary>
	/// Set once a reward is parsed, either a pending claim found on open or a roll reply.
	/// ApplyWinningIcon and EnableButtonEvent branch on it.
	/// </summary>
	private bool hasReceivedReward;
	/// <summary>
	/// Null after a claim until the next reward is parsed; ClaimReward and ShowClaimedMessage read
	/// it.
	/// </summary>
	private GameResources resourcesWon;
	/// <summary>
	/// Inventory item id of the last item reward, used by ShowClaimedMessage to read that item's
	/// bonusValue again.
	/// </summary>
	private int resourceItemIdWon;
	/// <summary>
	/// Set by ApplyWinningIcon when it shows the reward sprite and cleared on each roll.
	/// EnableButtonEvent uses it to choose between showing the icon and showing the amount label.
	/// </summary>
	private bool hasAppliedRewardIcon;

	public override void PopulateWindow ()
	{
		// Type 1 copies the buyId and RegionId of the clicked campaign sub-region. Type 2 reuses the
		// attack sub-region. Type 3 is the daily free roll and uses no sub-region.
		if (ritualType ==  1)
		{
			// Only buyId and RegionId are copied into a new object, so the window keeps these
			// values even if the campaign's clicked sub-region is later reassigned.
			clickedSubRegion = new TransferCampaignSubRegion();
			clickedSubRegion.buyId = Campaign.instance.clickedSubRegion.buyId;
			clickedSubRegion.RegionId = Campaign.instance.clickedSubRegion.RegionId;
		}
		else if (ritualType ==  2)
		{
			clickedSubRegion = StaticData.AttackCampaignSubRegion;
		}

		// Both buttons stay hidden until the server reply decides whether a pending reward or the
		// roll button is shown.
		claimButton.SetActive(false);
		rollButton.gameObject.SetActive(false);

		rollPrice = 0;

        hasReceivedReward = false;
        rollImage.sprite = questionMark;
        // Question-mark layout anchors; the same values are restored in OnRollClicked and
        // ApplyWinningIcon.
        rollImage.rectTransform.anchorMin = new Vector2(0.243092f, 0.1132672f);
        rollImage.rectTransform.anchorMax = new Vector2(0.7569061f, 0.8867412f);
        rollPriceText.color = Color.white;

		string requestUrl = string.Empty;

		// The daily roll hides the price item at once and calls an endpoint without an id. Other
		// types put the buyId in the path, e.g. buyId 42 gives "campaign/open_ritual/42.json".
		if (RitualsWindow.ritualType == 3)
		{
			rollPriceItem.SetActive(false);
			requestUrl = "campaign/open_ritual_as_reward.json";
		}
		else
		{
			requestUrl = string.Format("campaign/open_ritual/{0}.json", clickedSubRegion.buyId);
		}
			
		ApiService.instance.Call(requestUrl, null, OnRitualInfoCallback);

		// The amount label stays hidden until EnableButtonEvent shows it.
		rewardAmountText.transform.parent.gameObject.SetActive(false);

		//pulse info
		infoButtonPulse.enabled = pulseInfo;
		pulseInfo = false;
	}

	/// <summary>
	/// Camera size and particles are started after the open animation; CloseRitual reverses both.
	/// </summary>
	public override void OnOpenFinishedCallback()
	{
        CameraScript.instance.SetCameraSize();

        firstParticles.Play();
		secondParticles.Play();
    }

	/// <summary>
	/// On an error the reply is only logged, so both buttons stay hidden.
	/// </summary>
	private void OnRitualInfoCallback (string response)
	{
		Dictionary<string, object> responseDict = Json.Deserialize(response) as Dictionary<string, object>;

		if (responseDict.ContainsKey("error"))
		{
			Debug.Log("Error on receiving capaign data" + responseDict["error"].ToString());
			return;
		}

		// Without a price the 0 set in PopulateWindow stays, and the roll is shown as free.
		if (responseDict.ContainsKey("price"))
		{
			rollPrice = int.Parse(responseDict["price"].ToString());
		}

		if (RitualsWindow.ritualType == 3)
		{
			if (responseDict.ContainsKey("player_campaign_sub_region_id"))
			{
				dailyRewardRitualSubregionId = int.Parse(responseDict["player_campaign_sub_region_id"].ToString());
			}
		}

		// A non-empty claim_reward means a reward was rolled earlier but not claimed.
		// ApplyWinningIcon sets hasAppliedRewardIcon, so EnableButtonEvent shows the amount label
		// and the claim button, and the roll button stays hidden because the check below is
		// skipped.
		if (responseDict.ContainsKey("claim_reward"))
		{
			Dictionary<string, object> claimRewardData = responseDict["claim_reward"] as Dictionary<string, object>;
			if (claimRewardData != null && claimRewardData.Count > 0)
			{
				hasReceivedReward = true;
				ParseRewardData(claimRewardData);

				ApplyWinningIcon();
				EnableButtonEvent();
			}
		}

		// Player data is parsed before the header is repopulated so the header shows the values
		// from this reply.
		StaticData.ParseJsonData(responseDict, true);

		HeaderManager.instance.Populate(true);

		if (!hasReceivedReward)
		{
			claimButton.SetActive(false);
			rollButton.gameObject.SetActive(true);
			rollButton.interactable = true;
			GuiManager.gui.RemoveGrayscale(rollButton.gameObject, true);

			PopulateRollButton();
		}

        // The first key found, in the order workers, wealth, discovery_points, credits,
        // blueprints, goods, picks the double-chance icon and name. Credits use the crystal icon
        // and goods the spices icon. Without "special" the text stays empty and the sprite is
        // unchanged.
        string doubleChanceText = string.Empty;
        if (responseDict.ContainsKey("special"))
        {
            Dictionary<string, object> specialData = responseDict["special"] as Dictionary<string, object>;
            if (specialData.ContainsKey("workers"))
            {
                doubleChanceReward.sprite = StaticData.getIcon("workers");
                doubleChanceText = Translations.Translate("resources_workers");
            }
            else if (specialData.ContainsKey("wealth"))
            {
                doubleChanceReward.sprite = StaticData.getIcon("wealth");
                doubleChanceText = Translations.Translate("resources_wealth");
            }
            else if (specialData.ContainsKey("discovery_points"))
            {
                doubleChanceReward.sprite = StaticData.getIcon("discovery_points");
                doubleChanceText = Translations.Translate("resources_discovery_points");
            }
            else if (specialData.ContainsKey("credits"))
            {
                doubleChanceReward.sprite = StaticData.getIcon("crystal");
                doubleChanceText = Translations.Translate("resources_gems");
            }
            else if (specialData.ContainsKey("blueprints"))
            {
                doubleChanceReward.sprite = StaticData.getIcon("blueprint");
                doubleChanceText = Translations.Translate("resources_blueprint");
            }
            else if (specialData.ContainsKey("goods"))
            {
                doubleChanceReward.sprite = StaticData.getIcon("spices");
                doubleChanceText = Translations.Translate("resources_goods");
            }
        }

        // Only in the Campaign scene and for non-daily rituals: islands below 3 hide the
        // double-chance reward and show message 1, island 3 and up show it with message 2.
        // Otherwise these objects keep their previous state.
        if (SceneManager.GetActiveScene().name == "Campaign" && ritualType != 3)
        {
            int island = Campaign.GetIslandFromRegionId(clickedSubRegion.RegionId);
            if (island < 3)
            {
                doubleChanceReward.gameObject.SetActive(false);
                doubleChanceName.gameObject.SetActive(false);

                lowerMessageText.text = Translations.Translate("ritual_message_1");
            }
            else
            {
                doubleChanceReward.gameObject.SetActive(true);
                doubleChanceName.gameObject.SetActive(true);
                doubleChanceName.text = doubleChanceText;

                lowerMessageText.text = Translations.Translate("ritual_message_2");
            }
        }
    }

	/// <summary>
	/// A paid roll shows the price and narrows the button text to make room for it, then colors the
	/// price. A free roll widens the text to 0.8979 and leaves the color unchanged.
	/// </summary>
	private void PopulateRollButton ()
	{
		if (rollPrice > 0)
		{
			rollPriceItem.SetActive(true);
			rollPriceText.text = rollPrice.ToString();
			rollButtonText.anchorMin = new Vector2(0.1000433f, 0.1948522f);
			rollButtonText.anchorMax = new Vector2(0.5354098f, 0.8019013f);
			UpdatePriceLabel();
		}
		else
		{
			rollPriceItem.SetActive(false);
			rollButtonText.anchorMin = new Vector2(0.1000433f, 0.1948522f);
			rollButtonText.anchorMax = new Vector2(0.8979229f, 0.8066326f);
		}
	}

	/// <summary>
	/// Without an animator nothing happens. If the price exceeds the player's credits, the gem
	/// store opens with UpdatePriceLabel as its payment callback so the label recolors after a
	/// purchase, and no roll is sent.
	/// </summary>
	public void OnRollClicked ()
	{
		if (ritualAnimator == null)
		{
			return;
		}

		if (rollPrice > StaticData.Player.credits)
		{
            GemsStore.isComingFromSomewhere = true;
            GemsStore.paymentCallback = UpdatePriceLabel;

            GuiManager.gui.ShowGemsStore();

			return;
		}

		if (CampaignSounds.instance != null)
		{
			CampaignSounds.instance.Play(CampaignSounds.instance.RitualAnimation);
		}
		
		// Reward state and the image are reset before the animation starts, so the callbacks
		// driven by the animation begin from the question mark.
		hasReceivedReward = false;
		hasAppliedRewardIcon = false;

        rollImage.sprite = questionMark;
        rollImage.rectTransform.anchorMin = new Vector2(0.243092f, 0.1132672f);;
        rollImage.rectTransform.anchorMax = new Vector2(0.7569061f, 0.8867412f);
		rewardAmountText.transform.parent.gameObject.SetActive(false);

		ritualAnimator.Play("RitualAnimation");

		// The roll button stays disabled and grey until OnClaimRewardDone enables it again.
		rollButton.interactable = false;
		GuiManager.gui.SetToGrayscale(rollButton.gameObject, true);

		//call the back end
		if (RitualsWindow.ritualType ==  3)
		{
			Dictionary<string, string> postDataDictionary = new Dictionary<string, string>();
			postDataDictionary.Add("daily_roll", "1");

			ApiService.instance.Call(string.Format("campaign/play_ritual/{0}.json", dailyRewardRitualSubregionId), null, OnRollCallback);

			//called when daily ritual is claimed
			Dictionary<string, string> postDic = new Dictionary<string, string>();
			postDic.Add("quest_id", "1");
			ApiService.instance.Call("players/quests/rewards/claim.json", postDic, OnQuestClaimRequestDone, true);
		}
		else
		{
			ApiService.instance.Call(string.Format("campaign/play_ritual/{0}.json", clickedSubRegion.buyId), null, OnRollCallback);
		}
	}

	/// <summary>
	/// Marks the quest as claimed; OnClaimRewardDone reads Quests[1].is_reward_claimed to decide
	/// whether to close the daily window.
	/// </summary>
	private void OnQuestClaimRequestDone (string response)
	{
		Dictionary<string, object> responseDictionary = Json.Deserialize(response) as Dictionary<string, object>;

		if (responseDictionary.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(responseDictionary["error"].ToString(), null, "error_ok");
			return;
		}

        StaticData.ParseJsonData(responseDictionary, true);

        HeaderManager.instance.Populate(true);
		
		if (responseDictionary.ContainsKey("quest_id"))
		{
			int questId = int.Parse(responseDictionary["quest_id"].ToString());
			StaticData.Quests[questId].is_reward_claimed = true;
		}
	}

	/// <summary>
	/// Only parses the reward and sets hasReceivedReward. The image and button changes are made by
	/// ApplyWinningIcon and EnableButtonEvent, which read the flag set here.
	/// </summary>
	private void OnRollCallback (string response)
	{
		Dictionary<string, object> responseDictionary = Json.Deserialize(response) as Dictionary<string, object>;

		if (responseDictionary.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(responseDictionary["error"].ToString(), null, "error_ok");
			return;
		}

		if (responseDictionary.ContainsKey("ritual"))
		{
			Dictionary<string, object> rewardDictionary = responseDictionary["ritual"] as Dictionary<string, object>;
			ParseRewardData(rewardDictionary);
		}

        StaticData.ParseJsonData(responseDictionary, true);

        HeaderManager.instance.Populate(true);
        hasReceivedReward = true;
    }

	/// <summary>
	/// Only the first key found, in the order goods, workers, wealth, credits, discovery_points,
	/// items, blueprints, is read, and the rest are ignored. A new GameResources is made on each
	/// call, and the price is refreshed if present.
	/// </summary>
	private void ParseRewardData (Dictionary<string, object> rewardData)
	{
		if (rewardData.ContainsKey("price"))
		{
			rollPrice = int.Parse(rewardData["price"].ToString());
		}

		resourcesWon = new GameResources();

		if (rewardData.ContainsKey("goods"))
		{
			Dictionary<string, object> goodsData = rewardData["goods"] as Dictionary<string, object>;
			resourcesWon.Goods = new Dictionary<int, int>();
			// Every goods entry is added, but rewardAmount and rewardSprite end up holding the
			// last key enumerated.
			foreach (string goodString in goodsData.Keys)
			{
				int goodId = int.Parse(goodString);
				rewardAmount = int.Parse(goodsData[goodString].ToString());
				rewardSprite = StaticData.getIcon(StaticData.AllGoods[goodId].name);

				resourcesWon.Goods.Add(goodId, rewardAmount);
			}
        }
		else if (rewardData.ContainsKey("workers"))
		{
			rewardAmount = int.Parse(rewardData["workers"].ToString());
			rewardSprite = StaticData.getIcon("workers");

			resourcesWon.Workers = rewardAmount;
		}
		else if (rewardData.ContainsKey("wealth"))
		{
			rewardAmount = int.Parse(rewardData["wealth"].ToString());
			rewardSprite = StaticData.getIcon("wealth");

			resourcesWon.Wealth = rewardAmount;
		}
		else if (rewardData.ContainsKey("credits"))
		{
			rewardAmount = int.Parse(rewardData["credits"].ToString());
			rewardSprite = StaticData.getIcon("crystal");

			resourcesWon.Gems = rewardAmount;
		}
		else if (rewardData.ContainsKey("discovery_points"))
		{
            rewardAmount = int.Parse(rewardData["discovery_points"].ToString());
			rewardSprite = StaticData.getIcon("discovery_points");

			resourcesWon.DiscoveryPoints = rewardAmount;
		}
        else if (rewardData.ContainsKey("items"))
        {
			Dictionary<string, object> itemsData = rewardData["items"] as Dictionary<string, object>;
			resourcesWon.Items = new Dictionary<InventoryItemTypes, int>();
			foreach (string itemString in itemsData.Keys)
			{
                InventoryItem item = StaticData.PlayerInventoryItems[int.Parse(itemString)];
                if (item.type == InventoryItemTypes.DiscoveryPoints)
                {
					// For discovery point items, bonusValue is the amount, and the count sent by the
					// server is ignored.
					rewardAmount = item.bonusValue;
                }
                else if (item.type == InventoryItemTypes.HealingTime)
                {
					// Integer division, e.g. bonusValue 3600 gives 60 and 90 gives 1; the server's
					// count is ignored.
					rewardAmount = item.bonusValue / 60;
                }
                else
                {
					rewardAmount = int.Parse(itemsData[itemString].ToString());
                }
                rewardSprite = StaticData.getItemIcon(item.type);

				resourcesWon.Items.Add(item.type, rewardAmount);

                // With several items, only the last id enumerated is kept.
                resourceItemIdWon = int.Parse(itemString);
			}
		}
        else if (rewardData.ContainsKey("blueprints"))
        {
			Dictionary<string, object> blueprintsData = rewardData["blueprints"] as Dictionary<string, object>;
            resourcesWon.Blueprints = new Dictionary<int, int>();
			// Every blueprint entry is added and all share the blueprint icon.
			foreach (string blueprintString in blueprintsData.Keys)
			{
				rewardAmount = int.Parse(blueprintsData[blueprintString].ToString());
				rewardSprite = StaticData.getIcon("blueprint");

				resourcesWon.Blueprints.Add(int.Parse(blueprintString), rewardAmount);
			}
		}
		else 
		{
			// For an unknown reward the sprite becomes the question mark, resourcesWon stays
			// empty, and rewardAmount keeps its previous value.
			Debug.Log ("unknown reward for ritual roll");
			rewardSprite = questionMark;
		}
	}

	/// <summary>
	/// Overflow = current + won - storage. Wealth 900, won 200 and storage 1000 give 100, so a
	/// confirmation is asked. If the castle is already over storage, e.g. 1100, the extra 300 is
	/// reduced by 100 to 200, so the dialog shows only the part won. Without overflow the claim is
	/// sent directly.
	/// </summary>
	public void ClaimReward ()
	{
        int extraWealth = StaticData.MyCastle.wealth + resourcesWon.Wealth - StaticData.MyCastle.storage_wealth;
        int extraWorkers = StaticData.MyCastle.workers + resourcesWon.Workers - StaticData.MyCastle.storage_workers;

        if ((resourcesWon.Wealth > 0 && extraWealth > 0) || (resourcesWon.Workers > 0 && extraWorkers > 0))
        {
            if (StaticData.MyCastle.wealth > StaticData.MyCastle.storage_wealth)
            {
                extraWealth -= StaticData.MyCastle.wealth - StaticData.MyCastle.storage_wealth;
            }

            if (StaticData.MyCastle.workers > StaticData.MyCastle.storage_workers)
            {
                extraWorkers -= StaticData.MyCastle.workers - StaticData.MyCastle.storage_workers;
            }
            
            // The dialog is shown before its overflow numbers are filled in. Cancel passes null,
            // so nothing is sent.
            GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("claim_reward_storage_overflow"), ClaimRewardConfirm, null, "confirm_ok", "confirm_cancel");
            GuiManager.gui.ConfirmDialogWindow.PopulateStorageOverflow(extraWealth, extraWorkers);
            return;
        }

        ClaimRewardConfirm();
	}

    /// <summary>
    /// The daily roll sends sub-region 0 with daily_roll=1. Other types send the buyId with an
    /// empty post dictionary.
    /// </summary>
    private void ClaimRewardConfirm()
    {
        int subRegionId = 0;

        // If it's a daily reward ritual, we need to pass 0 for that subregion, otherwise we need to pass in the buy_id of the clicked island
        if (RitualsWindow.ritualType ==  3)
        {
            subRegionId = 0;
        }
        else
        {
            subRegionId = clickedSubRegion.buyId;
        }

		Dictionary<string, string> postDataDictionary = new Dictionary<string, string>();
        if (RitualsWindow.ritualType ==  3)
        {
			postDataDictionary.Add("daily_roll", "1");
        }

		ApiService.instance.Call(string.Format("campaign/claim_ritual_reward/{0}.json", subRegionId), postDataDictionary, OnClaimRewardDone);
    }

	private void OnClaimRewardDone (string response)
	{
		Dictionary<string, object> responseDictionary = Json.Deserialize(response) as Dictionary<string, object>;

		if (responseDictionary.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(responseDictionary["error"].ToString(), null, "error_ok");
			return;
		}

        StaticData.ParseJsonData(responseDictionary, true);

		HeaderManager.instance.Populate(true);


		// The message is shown before resourcesWon is set to null below, because
		// ShowClaimedMessage reads it.
		ShowClaimedMessage();

        // The new price is stored before PopulateRollButton so the button shows the next roll's
        // cost.
        if (responseDictionary.ContainsKey("price") && responseDictionary["price"] != null)
        {
			rollPrice = int.Parse(responseDictionary["price"].ToString());
        }

        claimButton.SetActive(false);
		rollButton.gameObject.SetActive(true);
		rollButton.interactable = true;
		GuiManager.gui.RemoveGrayscale(rollButton.gameObject, true);

		PopulateRollButton();

		//apply new values for next roll
		hasReceivedReward = false;
		ApplyWinningIcon();
		rewardAmountText.transform.parent.gameObject.SetActive(false);
        resourcesWon = null;
        
        //close the window once the daily reward quest is claimed
        if (RitualsWindow.ritualType ==  3)
        {
            if (StaticData.Quests[1].is_reward_claimed == true)
            {
                CloseRitual();
            }
        }
	}

	/// <summary>
	/// Checks in the order workers, wealth, goods, items, gems, blueprints. For dictionaries the
	/// amount is that of the last entry enumerated, and the sprite is the one from the last parse.
	/// If nothing matches, "0" is shown with an empty message.
	/// </summary>
	private void ShowClaimedMessage ()
	{
		int amount = 0;
		Sprite sprite = rewardSprite;
		string message = string.Empty;

		if (resourcesWon.Workers > 0)
		{
			amount = resourcesWon.Workers;
			message = Translations.Translate("resources_added_workers");
		}
		else if (resourcesWon.Wealth > 0)
		{
			amount = resourcesWon.Wealth;
			message = Translations.Translate("resources_added_wealth");
		}
		else if (resourcesWon.Goods != null && resourcesWon.Goods.Count > 0)
		{
			foreach (int goodId in resourcesWon.Goods.Keys)
			{
				amount = resourcesWon.Goods[goodId];
			}
			message = Translations.Translate("resources_added_goods");
		}
		else if (resourcesWon.Items != null && resourcesWon.Items.Count > 0)
		{
            // Only the DiscoveryPoints and HealingTime item types get a message. Other types show the amount
            // with an empty message.
            InventoryItemTypes typeAddedItem = InventoryItemTypes.DiscoveryPoints;
            foreach (InventoryItemTypes itemType in resourcesWon.Items.Keys)
            {
                typeAddedItem = itemType;
                amount = resourcesWon.Items[itemType];
            }
            if (typeAddedItem == InventoryItemTypes.DiscoveryPoints)
            {
                // The amount is recomputed from the won item's bonusValue, the same way the reward
                // was parsed.
                amount = StaticData.PlayerInventoryItems[resourceItemIdWon].bonusValue;
                message = Translations.Translate("resources_added_sciencepoints");
            }
            else if (typeAddedItem == InventoryItemTypes.HealingTime)
            {
                amount = StaticData.PlayerInventoryItems[resourceItemIdWon].bonusValue / 60;
                message = Translations.Translate("resources_added_healing");
            }
		}
		else if (resourcesWon.Gems > 0)
		{
			amount = resourcesWon.Gems;
			message = Translations.Translate("resources_added_gems");
		}
		else if (resourcesWon.Blueprints != null && resourcesWon.Blueprints.Count > 0)
		{
			foreach (int blueprintId in resourcesWon.Blueprints.Keys)
			{
				amount = resourcesWon.Blueprints[blueprintId];
			}

			message = Translations.Translate("resources_added_blueprints");
		}

		GuiManager.gui.ShowFadeOutImageText(amount.ToString(), sprite, message, 2.5f, 3f);
	}

	/// <summary>
	/// The reward layout uses anchors 0.15 to 0.85, the middle 70% on each axis.
	/// </summary>
	public void ApplyWinningIcon ()
	{
        if (!hasReceivedReward)
        {
            rollImage.sprite = questionMark;
            rollImage.rectTransform.anchorMin = new Vector2(0.243092f, 0.1132672f);
            rollImage.rectTransform.anchorMax = new Vector2(0.7569061f, 0.8867412f);
        }
        else
        {
            hasAppliedRewardIcon = true;
            rollImage.sprite = rewardSprite;
            rollImage.rectTransform.anchorMin = new Vector2(0.15f, 0.15f);
            rollImage.rectTransform.anchorMax = new Vector2(0.85f, 0.85f);
        }
	}

	/// <summary>
	/// Without a reward it replays the roll animation. With a reward, the first call shows the
	/// sprite if ApplyWinningIcon has not done so yet; once the icon is applied, it shows the
	/// amount label. Both reward paths reveal the claim button and hide the roll button.
	/// </summary>
	public void EnableButtonEvent ()
	{
		if (!hasReceivedReward)
		{
			ritualAnimator.Play("RitualAnimation");
		}
		else
		{
			if (!hasAppliedRewardIcon)
			{
                rollImage.sprite = rewardSprite;
				rollImage.rectTransform.anchorMin = new Vector2(0.15f, 0.15f);
				rollImage.rectTransform.anchorMax = new Vector2(0.85f, 0.85f);
            }
            else
            {
				rewardAmountText.text = rewardAmount.ToString();
				rewardAmountText.transform.parent.gameObject.SetActive(true);
            }

			claimButton.SetActive(true);
			rollButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Stops and clears the particles and restores the camera that OnOpenFinishedCallback set.
	/// </summary>
	public void CloseRitual ()
	{
        CameraScript.instance.ReturnCameraSizeToOriginal();
		firstParticles.Clear();
		firstParticles.Stop();
		secondParticles.Clear();
		secondParticles.Stop();

        if (ritualType == 2)
        {
            // The attack ritual deactivates itself, clears the attack sub-region and closes the
            // window at index 8 through its OnXClick. Other types close the active window.
            gameObject.SetActive(false);
            StaticData.AttackCampaignSubRegion = null;
            ((BattleWindow)GuiManager.gui.allWindows[8]).OnXClick ();
        }
        else
        {
			GuiManager.gui.CloseActiveWindow();
        }
    }

	/// <summary>
	/// Red only when the price exceeds the player's credits, e.g. price 50 with 50 credits stays
	/// white and with 49 turns red.
	/// </summary>
	private void UpdatePriceLabel ()
	{
		if (rollPrice > StaticData.Player.credits)
		{
			rollPriceText.color = Color.red;
		}
		else
		{
			rollPriceText.color = Color.white;
		}
	}
	
    /// <summary>
    /// The window object is destroyed after closing finishes; only the static fields outlive it.
    /// </summary>
    public override void OnCloseFinishedCallback ()
    {
        Destroy(gameObject);
    }
}
