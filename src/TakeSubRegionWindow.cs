/*
 * Shows the window for a clicked campaign sub-region: it lists the sub-region's rewards and costs
 * as resource items that scale in one after another, compares each cost with what the player owns,
 * and animates a bar of remaining provinces in its region. PopulateWindow fills everything and
 * fires a price check whose callback may switch to the gem buy button. Buying runs through the
 * overflow check, the optional missing-resources window and the buy request, whose callback marks
 * captures and either closes the window after a bar animation or, for cities, captures the whole
 * region. Attacking stores the target and switches to the village scene, and tutorial steps
 * override which buttons show.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine.UI;

public class TakeSubRegionWindow : WindowScript {
    public GameObject closeButton;

    public TextAnimation txtDescription;

    public ResourceItem[] rewardResourceItems;
    public ContentSizeFitter costParentOneFitter;
    public ContentSizeFitter costParentTwoFitter;
    public ResourceItem[] costResourceItems;

    public Button negotiateButton;
    public Button buyButton;
    public Text buyButtonText;
    public Text cityTitleText;

    public Text progressProvinces;
    public Text progressPercent;
    public Image progressPurple;

    public Button attackButton;
    
    /// <summary>
    /// Read from the campaign in PopulateWindow and used by every later handler, so all of them
    /// expect the window to have been populated first.
    /// </summary>
    private CampaignSubRegion clickedSubRegion;
    /// <summary>
    /// Gem price from the price-check response; a value above zero sends a gem buy through the
    /// missing-resources window and adds the price to the buy request.
    /// </summary>
    private int premiumPrice;
    /// <summary>
    /// Per cost, the price minus what the player owns; a value is negative when the player holds
    /// more than needed.
    /// </summary>
    private GameResources missingResources;
    /// <summary>
    /// True only when OnBuySubRegionClicked received 1.
    /// </summary>
    private bool buyWithGems;

    // utils
    private List<ScaleInScript> scaleInScripts;
    /// <summary>
    /// Index of the last reward entry in scaleInScripts, not a count: rewards are listed before
    /// costs, so ScaleInItems rolls numbers for entries 0 up to this index; with no rewards it is
    /// -1 and no entry rolls.
    /// </summary>
    private int rewardsCount;

    public override void PopulateWindow(){
        // get current province
        clickedSubRegion = Campaign.instance.clickedSubRegion;

        // Without these the reward and cost loops below would fail, so the window is left
        // untouched.
        if(clickedSubRegion == null || costParentOneFitter == null || costResourceItems == null || rewardResourceItems == null){
            Debug.Log("No subregion info or something is not assigned");
            return;
        }

        // Cities and holy cities get their own translated name keyed by the sub-region name;
        // provinces share one generic title.
        if(clickedSubRegion.city || clickedSubRegion.holyCity){
            cityTitleText.text = Translations.Translate("campaign_" + clickedSubRegion.Name);
        }else{
            cityTitleText.text = Translations.Translate("subregion_city_name_province");
        }

        txtDescription.Populate(Translations.Translate("subregion_city_desctiption"));

        // Rebuilt on every populate so the scale-in animation covers only this sub-region's items.
        scaleInScripts = new List<ScaleInScript>();
        rewardsCount = 0;

        // readd buttons
        negotiateButton.interactable = true;
        buyButton.interactable = true;
        attackButton.interactable = true;
        // A previous purchase leaves these buttons grayed and non-interactable, so they are
        // restored before anything else.
        GuiManager.gui.RemoveGrayscale(negotiateButton.gameObject);
        GuiManager.gui.RemoveGrayscale(buyButtonText.transform.parent.gameObject);
        GuiManager.gui.RemoveGrayscale(attackButton.gameObject);

        // disable children
        int rewardLenght = rewardResourceItems.Length;
        for(int i = 0; i < rewardLenght; ++i){
            rewardResourceItems[i].gameObject.SetActive(false);
        }

        int costLenght = costResourceItems.Length;
        for(int i = 0; i < costLenght; ++i){
            costResourceItems[i].gameObject.SetActive(false);
        }

        // Stays true unless some cost exceeds what the player owns; it decides between the
        // negotiate and the buy button.
        bool canBuyIt = true;

        // populate rewards
        int counter = 0;
        // All reward kinds share one running index into rewardResourceItems in the order wealth,
        // workers, goods, gems, items, so the array needs at least as many slots as reward
        // entries. Each shown item starts at zero scale so ScaleInItems can grow it.
        if(clickedSubRegion.reward.Wealth > 0){
            ResourceItem wealthItem = rewardResourceItems[counter];
            wealthItem.gameObject.SetActive(true);
            wealthItem.PopulateWealth(StaticData.NumberFormat(clickedSubRegion.reward.Wealth, true));
            counter++;

            // scale in
            wealthItem.transform.localScale = Vector3.zero;
            scaleInScripts.Add(wealthItem.GetComponent<ScaleInScript>());
        }
        if(clickedSubRegion.reward.Workers > 0){
            ResourceItem workerItem = rewardResourceItems[counter];
            workerItem.gameObject.SetActive(true);
            workerItem.PopulateWorkers(StaticData.NumberFormat(clickedSubRegion.reward.Workers, true));
            counter++;

            // scale in
            workerItem.transform.localScale = Vector3.zero;
            scaleInScripts.Add(workerItem.GetComponent<ScaleInScript>());
        }
        // Goods rewards take one slot per good id, and PopulateGoods receives that id with the
        // formatted amount.
        if(clickedSubRegion.reward.Goods != null){
            foreach(int i in clickedSubRegion.reward.Goods.Keys){
                ResourceItem goodItem = rewardResourceItems[counter];
                goodItem.gameObject.SetActive(true);
                string goodValue = StaticData.NumberFormat(clickedSubRegion.reward.Goods[i], true);
                goodItem.PopulateGoods(i, goodValue);
                counter++;

                // scale in
                goodItem.transform.localScale = Vector3.zero;
                scaleInScripts.Add(goodItem.GetComponent<ScaleInScript>());
            }
        }

        if(clickedSubRegion.reward.Gems > 0){
            ResourceItem gemItem = rewardResourceItems[counter];
            gemItem.gameObject.SetActive(true);
            gemItem.PopulateGems(StaticData.NumberFormat(clickedSubRegion.reward.Gems, true));
            counter++;

            // scale in
            gemItem.transform.localScale = Vector3.zero;
            scaleInScripts.Add(gemItem.GetComponent<ScaleInScript>());
        }

        if(clickedSubRegion.reward.Items != null){
            foreach(InventoryItemTypes i in clickedSubRegion.reward.Items.Keys){
                ResourceItem itemItem = rewardResourceItems[counter];
                itemItem.gameObject.SetActive(true);
                // The value shown is the bonusValue of the inventory item looked up by the
                // reward's id, not a quantity.
                int bonusValueNumed = StaticData.PlayerInventoryItems[clickedSubRegion.reward.Items[i]].bonusValue;
                
                // Integer division by 60 for healing time, so a bonus of 150 shows as 2.
                if(i == InventoryItemTypes.HealingTime){
                    bonusValueNumed = bonusValueNumed / 60;
                }
                string itemValue = StaticData.NumberFormat(bonusValueNumed, true);
                itemItem.PopulateItem(i, itemValue);
                counter++;

                // scale in
                itemItem.transform.localScale = Vector3.zero;
                scaleInScripts.Add(itemItem.GetComponent<ScaleInScript>());
            }
        }

        rewardsCount = counter - 1;
        /////////////////////////////////////////

        missingResources = new GameResources();

        // populate costs
        int costCounter = 0;
        // Each cost shows needed/owned, for example 500/320, wrapped in a red rich-text color when
        // the need is larger, which also clears canBuyIt. Costs use their own counter and slots,
        // independent of the reward index.
        if(clickedSubRegion.price.Wealth > 0){
            ResourceItem wealthItem = costResourceItems[costCounter];
            wealthItem.gameObject.SetActive(true);
            string wealthValue = StaticData.NumberFormat(clickedSubRegion.price.Wealth, true) + "/" + StaticData.NumberFormat(StaticData.MyCastle.wealth, true);

            if(clickedSubRegion.price.Wealth > StaticData.MyCastle.wealth){
                wealthValue = "<color=red>" + wealthValue + "</color>";
                canBuyIt = false;
            }
            wealthValue = wealthValue + " " + Translations.Translate("resources_wealth");
            wealthItem.PopulateWealth(wealthValue);
            costCounter++;

            missingResources.Wealth = clickedSubRegion.price.Wealth - StaticData.MyCastle.wealth;

            // scale in
            wealthItem.transform.localScale = Vector3.zero;
            scaleInScripts.Add(wealthItem.GetComponent<ScaleInScript>());
        }
        if(clickedSubRegion.price.Workers > 0){
            ResourceItem workerItem = costResourceItems[costCounter];
            workerItem.gameObject.SetActive(true);
            string workerValue = StaticData.NumberFormat(clickedSubRegion.price.Workers, true) + "/" + StaticData.NumberFormat(StaticData.MyCastle.workers, true);

            if(clickedSubRegion.price.Workers > StaticData.MyCastle.workers){
                workerValue = "<color=red>" + workerValue + "</color>";
                canBuyIt = false;
            }
            workerValue = workerValue + " " + Translations.Translate("resources_workers");
            workerItem.PopulateWorkers(workerValue);
            costCounter++;

            missingResources.Workers = clickedSubRegion.price.Workers - StaticData.MyCastle.workers;

            // scale in
            workerItem.transform.localScale = Vector3.zero;
            scaleInScripts.Add(workerItem.GetComponent<ScaleInScript>());
        }
        // missingResources.Goods is only created here, so it stays null when the price has no
        // goods.
        if(clickedSubRegion.price.Goods != null){
            missingResources.Goods = new Dictionary<int, int>();

            foreach(int i in clickedSubRegion.price.Goods.Keys){
                ResourceItem goodItem = costResourceItems[costCounter];
                goodItem.gameObject.SetActive(true);
                int goodCount = clickedSubRegion.price.Goods[i];
                int myGoodCount = 0;
                // Goods the player has never held count as zero.
                if(StaticData.MyGoods.ContainsKey(i)){
                    myGoodCount = StaticData.MyGoods[i];
                }
                string goodValue = StaticData.NumberFormat(goodCount, true) + "/" + StaticData.NumberFormat(myGoodCount, true);

                if(goodCount > myGoodCount){
                    goodValue = "<color=red>" + goodValue + "</color>";
            		canBuyIt = false;
                }
                goodValue = goodValue + " " + StaticData.AllGoods[i].name;
                goodItem.PopulateGoods(i, goodValue);
                costCounter++;

                missingResources.Goods.Add(i, (goodCount - myGoodCount));

                // scale in
                goodItem.transform.localScale = Vector3.zero;
                scaleInScripts.Add(goodItem.GetComponent<ScaleInScript>());
            }
        }

        // start the animation
        StartCoroutine(ScaleInItems());

        // With six or more cost rows both size fitters are turned off, so their parents stop
        // resizing to the content.
        costParentOneFitter.enabled = costCounter < 6;
        costParentTwoFitter.enabled = costCounter < 6;

        // When the player cannot pay, only the buy button shows; otherwise only negotiate. The
        // price-check callback may later replace negotiate with buy when a gem price exists.
        if(!canBuyIt){
            negotiateButton.transform.parent.gameObject.SetActive(false);
            buyButton.transform.parent.gameObject.SetActive(true);
        }else{
            negotiateButton.transform.parent.gameObject.SetActive(true);
            buyButton.transform.parent.gameObject.SetActive(false);
        }

        // calculate progress bar data
        float allProvinces = 0;
        float capturedProvinces = 0;

        // Only sub-regions flagged as province count toward either total.
        foreach(var subRegion in Campaign.instance.Regions[clickedSubRegion.RegionId].SubRegions){
            if(subRegion.province){
                allProvinces++;

                if(subRegion.captured){
                    capturedProvinces++;
                }
            }
        }


        // Shows remaining/all provinces, for example 3/5 when 2 of 5 are captured.
        progressProvinces.text = string.Format(Translations.Translate("subregion_progressbar_provinces"), ((allProvinces - capturedProvinces).ToString() + "/" + allProvinces.ToString()));

        // wait to animate progress
        StartCoroutine(AnimateProgressBar( (allProvinces - capturedProvinces) / allProvinces));

        // call for price check
        ApiService.instance.Call("campaign/check_sub_region_price/" + clickedSubRegion.buyId + ".json", null, OnPriceCheckCallback);

        // During the campaign tutorial the window cannot be closed, and sub-regions 1 and 2 change
        // which actions exist.
        if(StaticData.MyCastle.tutorial_campaign_step > 0){
            // activate attack for this case
            closeButton.SetActive(false);

            if(clickedSubRegion.SubRegionId == 1){
                // disable attack button
                attackButton.transform.parent.gameObject.SetActive(false);

            }else if(clickedSubRegion.SubRegionId == 2){
                // change behaviour, activate only attack
                attackButton.transform.parent.gameObject.SetActive(true);

                // deactivate other buttons
                negotiateButton.transform.parent.gameObject.SetActive(false);
                buyButton.transform.parent.gameObject.SetActive(false);

                // deactivate costs
                for(int i = 0; i < costResourceItems.Length; ++i){
                    costResourceItems[i].gameObject.SetActive(false);
                }

                // deactivate title and separator
                transform.FindChild("ConditionsTitlelbl").gameObject.SetActive(false);
                // These child names must match the window's children exactly, or FindChild returns
                // null and SetActive throws.
                transform.FindChild("Separator_2").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows the listed items one by one, 0.06 s after start and then 0.08 s apart, so ten items
    /// take about 0.86 s. Reward entries also roll their number up again from a reset state to the
    /// value they display.
    /// </summary>
    private IEnumerator ScaleInItems(){
        yield return new WaitForSeconds(0.06f);

        for(int i = 0; i < scaleInScripts.Count; ++i){
            yield return new WaitForSeconds(0.08f);

            if( i <= rewardsCount){
                // get old value
                ResourceItem item = scaleInScripts[i].GetComponent<ResourceItem>();
                // The number is read back from the already formatted label, so FormatToNumber must
                // accept what NumberFormat produced.
                float value = StaticData.FormatToNumber(item.ResourceText.text);

                // reset rolling number component
                item.ResourceText.GetComponent<RollingNumberEffect>().Reset();
                item.ResourceText.GetComponent<RollingNumberEffect>().UpdateNumber(value, 1f);
            }

            // StartScaleIn shows its object, so an item hidden after it was listed (the tutorial's
            // attack-only window hides the costs) is skipped.
            if(scaleInScripts[i].gameObject.activeSelf){
                scaleInScripts[i].StartScaleIn();
            }
        }

    }

    /// <summary>
    /// The bar covers only half the display: the text starts at 50% and adds the fill, whose target
    /// is half the remaining share. With 3 of 5 provinces remaining the target is 0.3 and the text
    /// settles at 80%. SmoothDamp with a one-second smooth time eases toward the target, and the
    /// loop ends once the fill reaches it.
    /// </summary>
    private IEnumerator AnimateProgressBar (float purplePercent){
        float currentVelocity = 0.0f;
        float fillPercent = purplePercent * 0.5f;

        progressPurple.fillAmount = 0;
        progressPercent.text = "50%";

        while(progressPurple.fillAmount < fillPercent){
            progressPurple.fillAmount = Mathf.SmoothDamp(progressPurple.fillAmount, fillPercent, ref currentVelocity, 1.0f);
            progressPercent.text = Mathf.Round( (0.5f + progressPurple.fillAmount) * 100).ToString() + "%";
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Children are collected first and destroyed in a second pass, so the loop over the
    /// transform's children never runs while objects are being removed.
    /// </summary>
    private void ClearAllChild(Transform parent){
        List<GameObject> toDestroy = new List<GameObject>();

        foreach(Transform child in parent){
            toDestroy.Add(child.gameObject);
        }

        foreach(GameObject child in toDestroy){
            Destroy(child);
        }
        toDestroy = null;
    }

    /// <summary>
    /// checks the current resources a player has, and the rewards this will give. Will actiave a pop up in case there is storage overflow
    /// </summary>
    /// <param name="ConfirmAction">Action.</param>
    private void CheckForRewardOverflow(Action ConfirmAction){
        // 0 means that action does not create overflow
        int overflowWealth = StaticData.MyCastle.wealth + clickedSubRegion.reward.Wealth - StaticData.MyCastle.storage_wealth;
        int overflowWorkers = StaticData.MyCastle.workers + clickedSubRegion.reward.Workers - StaticData.MyCastle.storage_workers;

        // Only a reward kind that is actually granted can trigger the pop-up; the confirm action
        // then runs from the dialog instead of directly.
        if( (clickedSubRegion.reward.Wealth > 0 && overflowWealth > 0) ||
            (clickedSubRegion.reward.Workers > 0 && overflowWorkers > 0) ){
            // action created overflow, activate special pop up
            if(StaticData.MyCastle.wealth > StaticData.MyCastle.storage_wealth){
                overflowWealth -= (StaticData.MyCastle.wealth - StaticData.MyCastle.storage_wealth);
            }
            if(StaticData.MyCastle.workers > StaticData.MyCastle.storage_workers){
                overflowWorkers -= (StaticData.MyCastle.workers - StaticData.MyCastle.storage_workers);
            }

            GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("claim_reward_storage_overflow"), ConfirmAction);
            GuiManager.gui.ConfirmDialogWindow.PopulateStorageOverflow(overflowWealth, overflowWorkers);
        }else{
            // literaly no information to show to the player about overflow
            ConfirmAction();
        }
    }

    /// <summary>
    /// buyType 1 marks a gem purchase and any other value buys with resources. The tutorial skips
    /// the overflow pop-up and confirms at once.
    /// </summary>
    public void OnBuySubRegionClicked(int buyType){
        // check if clickedSubRegion is alright
        if(clickedSubRegion == null){
            Debug.Log("no sub region info");
            return;
        }

        if(buyType == 1){
            buyWithGems = true;
        }else{
            buyWithGems = false;
        }

        // activate danger pop up or not
        if(StaticData.MyCastle.tutorial_campaign_step > 0){
            OnBuySubRegionConfirm();
        }else{
            CheckForRewardOverflow(OnBuySubRegionConfirm);
        }

    }

    /// <summary>
    /// A gem buy with a known gem price goes through the missing-resources window, which calls
    /// BuySubRegionConfirmed itself; the tutorial is notified only on the direct path.
    /// </summary>
    private void OnBuySubRegionConfirm(){
        if(premiumPrice > 0 && buyWithGems){
            // open a missing popup window
            GuiManager.gui.ShowMissingResourcesWindow(BuySubRegionConfirmed);
            GuiManager.gui.missingResourceWindow.Populate(missingResources);
            return;
        }

        if(StaticData.MyCastle.tutorial_campaign_step > 0){
            TutorialCampaign.instance.OnSubRegionBuy();
        }

        BuySubRegionConfirmed();
    }

    /// <summary>
    /// Sends the buy request, with the gem amount only for a gem buy, and grays all three action
    /// buttons so no second request can be sent while waiting; PopulateWindow re-enables them the
    /// next time it runs.
    /// </summary>
    private void BuySubRegionConfirmed(){
        // buy the sub region
        Dictionary<string, string> postData = null;
        if(premiumPrice > 0 && buyWithGems){
            postData = new Dictionary<string, string>();
            postData.Add("gems", premiumPrice.ToString());
        }

        Campaign.instance.WEB.Call("campaign/buy_sub_region/" + clickedSubRegion.buyId + ".json", postData, BuySubRegionCallback, true);

        if(CampaignSounds.instance != null) {
            CampaignSounds.instance.Play(CampaignSounds.instance.BuyProvince);
        }

        // gray out buttons
        negotiateButton.interactable = false;
        buyButton.interactable = false;
        attackButton.interactable = false;
        GuiManager.gui.SetToGrayscale(negotiateButton.gameObject);
        GuiManager.gui.SetToGrayscale(buyButton.gameObject);
        GuiManager.gui.SetToGrayscale(attackButton.gameObject);
    }
        
    /// <summary>
    /// On success the sub-region is marked captured before the region's sub-regions are rebuilt, so
    /// the rebuilt view already includes it; the server data is parsed afterwards.
    /// </summary>
    private void BuySubRegionCallback(string response){
        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
        if(data.ContainsKey("error")){
            Debug.Log("Error on receiving capaign data" + data["error"].ToString());
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            return;
        }

        // updated captured of provinces
        clickedSubRegion.captured = true;
        Campaign.instance.Regions[clickedSubRegion.RegionId].CleanSubs();
        Campaign.instance.Regions[clickedSubRegion.RegionId].PopulateSubs();

        StaticData.ParseJsonData(data);

        // parse player regions
        if(data.ContainsKey("player_campaign_regions")){
            Campaign.instance.ParsePlayerRegionsList(data["player_campaign_regions"] as List<object>, false);
        }

        // Buying a city or holy city captures every province of its region; a city opens the
        // conquered window and a holy city opens the rituals window with pulsing info. This branch
        // leaves the window to those calls, while a province purchase runs ExitAnimation, which
        // closes it.
        if(clickedSubRegion.city || clickedSubRegion.holyCity){
            // if city was unlocked, capture all provinces
            CampaignRegion currentRegion = Campaign.instance.Regions[clickedSubRegion.RegionId];

            if(currentRegion == null){
                Debug.Log("Unable to get Region info");
                return;
            }
                
            CaptureAllProvinces(currentRegion);

            if(clickedSubRegion.city){
                GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowConquered);
            }else{
                RitualsWindow.ritualType = 1;
                RitualsWindow.pulseInfo = true;
                GuiManager.gui.OpenRitualsWindow();
            }

            // activate next region travel button
            if(clickedSubRegion.RegionId < Campaign.instance.Regions.Length && Campaign.instance.Regions.Length > clickedSubRegion.RegionId + 1){
                CampaignRegion nextRegion = Campaign.instance.Regions[clickedSubRegion.RegionId + 1];
    
                if(nextRegion != null ){
                    nextRegion.canTravel = true;
                    nextRegion.travelRemainingTime = new TimeSpan(0);
                    nextRegion.UnlockRegion();
                }
            }

        }else{
            StartCoroutine(ExitAnimation());
        }

        // Refreshes the header with the resources parsed from the response after any successful
        // purchase.
        HeaderManager.instance.Populate(true);

    }

    /// <summary>
    /// Recounts provinces after the purchase, animates the bar down to the new remaining share and
    /// then closes the window.
    /// </summary>
    private IEnumerator ExitAnimation(){
        // check province amount
        float allProvinces = 0;
        float capturedProvinces = 0;

        foreach(var subRegion in Campaign.instance.Regions[clickedSubRegion.RegionId].SubRegions){
            if(subRegion.province){
                allProvinces++;

                if(subRegion.captured){
                    capturedProvinces++;
                }
            }
        }

        // wait a bit before decrease the provinces
        yield return new WaitForEndOfFrame();

        progressProvinces.text = string.Format(Translations.Translate("subregion_progressbar_provinces"), ((allProvinces - capturedProvinces).ToString() + "/" + allProvinces.ToString()));

        // wait to animate progress
        float currentVelocity = 0.0f;
        float fillPercent = ((allProvinces - capturedProvinces) / allProvinces) * 0.5f;
        float totalTime = 0;
        // Eases downward like AnimateProgressBar, but after 3.5 s of summed frame time it snaps to
        // the target and stops, so the loop always ends and the window closes.
        while(progressPurple.fillAmount > fillPercent){
            progressPurple.fillAmount = Mathf.SmoothDamp(progressPurple.fillAmount, fillPercent, ref currentVelocity, 1.0f);
            progressPercent.text = Mathf.Round( (0.5f + progressPurple.fillAmount) * 100).ToString() + "%";
            totalTime += Time.deltaTime;

            if(totalTime >= 3.5f){
                progressPurple.fillAmount = fillPercent;
                break;
            }
            yield return new WaitForEndOfFrame();
        }
            
        GuiManager.gui.CloseActiveWindow(false);
    }

    /// <summary>
    /// Marks every sub-region of the region captured except the bought one, matched by buyId, which
    /// the buy callback has already marked, then rebuilds the region's sub-region view.
    /// </summary>
    private void CaptureAllProvinces(CampaignRegion currentRegion){
        // update location on city only, if city is bought, automatically all provices of this region are captured
        // for now, do it here
        int subRegionLenght = currentRegion.SubRegions.Length;
        for(int i = 0; i < subRegionLenght; ++i ){
            CampaignSubRegion tmpRegion = currentRegion.SubRegions[i];
            
            if(tmpRegion.buyId != clickedSubRegion.buyId){
                tmpRegion.captured = true;
            }
        }

        currentRegion.CleanSubs();
        currentRegion.PopulateSubs();
    }


    public void OnAttackClicked(){
        OnAttackConfirm();
    }

    /// <summary>
    /// Stores the target sub-region in a static field of StaticData, where it stays across the
    /// switch to the Village scene; in the tutorial it is flagged and the tutorial finished before
    /// leaving.
    /// </summary>
    private void OnAttackConfirm(){
        if(CampaignSounds.instance != null) {
            CampaignSounds.instance.Play(CampaignSounds.instance.AttackProvince);
        }

        // attack conquest
        StaticData.AttackCampaignSubRegion = new TransferCampaignSubRegion();
        StaticData.AttackCampaignSubRegion.buyId = Campaign.instance.clickedSubRegion.buyId;
        StaticData.AttackCampaignSubRegion.RegionId = Campaign.instance.clickedSubRegion.RegionId;

        if( StaticData.MyCastle.tutorial_campaign_step > 0){
            StaticData.AttackCampaignSubRegion.isTutorial = true;
            TutorialCampaign.instance.FinishTheTutorial();
        }

        GuiManager.gui.CloseActiveWindow(true);
        GuiManager.gui.SwitchScene("Village");
    }

    /// <summary>
    /// Stores the gem price, and a positive one swaps negotiate for the buy button labelled with
    /// that price. The response can arrive after PopulateWindow chose the buttons and overrides
    /// that choice; sub-region 2 ends with negotiate grayed and buy hidden whatever the price.
    /// </summary>
    private void OnPriceCheckCallback(string response){
        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;

        if(data.ContainsKey("error")){
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            return;
        }

        if(data.ContainsKey("premium_price")){
            // int.Parse reads the value's string form, so a non-integer value throws.
            premiumPrice = int.Parse( data["premium_price"].ToString() );

            if(premiumPrice > 0){
                // activate premium
                negotiateButton.transform.parent.gameObject.SetActive(false);
                buyButton.transform.parent.gameObject.SetActive(true);

                // set buy button text
                buyButtonText.text = string.Format(Translations.Translate("subregion_buy_btn"), StaticData.NumberFormat(premiumPrice));
            }
        }

        if(clickedSubRegion.SubRegionId == 2){
            // disable buy
            negotiateButton.interactable = false;
            GuiManager.gui.SetToGrayscale(negotiateButton.gameObject);
            buyButton.transform.parent.gameObject.SetActive(false);
        }
    }
}
