/*
 * Shows the details of the outpost on the campaign sub-region the player last clicked, and lets
 * the player send an SOS, attack, or pay to take back an occupied outpost. PopulateWindow reads
 * the sub-region from Campaign and picks one of three panels: occupied, SOS or no-SOS. It then
 * scales the reward and cost items in one after another. For an occupied outpost, a server price
 * check runs afterwards and can replace the negotiate button with a gem-priced buy button. The SOS
 * and no-SOS panels count down in FixedUpdate from a time computed when the panel opens. Server
 * replies update the shared outpost record and the static player data, then the window rebuilds
 * the sub-region or opens another window.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows info about outpost on specific region, user can send SOS on this window
/// </summary>
public class OutpostWindow : WindowScript {


    /// <summary>
    /// Header of OUTPOST SPECIAL OPERATION
    /// </summary>
    public Text timerSOSParentText;

    /// <summary>
    /// Header of OUTPOST timer in NO SOS Parent
    /// </summary>
    public Text timerNoSOSParentText;

    /// <summary>
    /// Outpost description
    /// </summary>
    public TextAnimation txtDescription;

    /// <summary>
    /// Parent of cost item
    /// </summary>
    public ContentSizeFitter costParentOneFitter;


    /// <summary>
    /// Parent of cost item
    /// </summary>
    public ContentSizeFitter costParentTwoFitter;


    /// <summary>
    /// Reward items
    /// </summary>
    public ResourceItem[] rewardsItems;

    /// <summary>
    /// Cost items
    /// </summary>
    public ResourceItem[] costResourceItems;


    /// <summary>
    /// Outpost NO SOS parent
    /// </summary>
    public GameObject noSOSParent;

    /// <summary>
    /// Outpost sos parent
    /// </summary>
    public GameObject SOSParent;

    /// <summary>
    /// Occupied parent UI
    /// </summary>
    public GameObject occupiedParent;

    /// <summary>
    /// Neogtiate button
    /// </summary>
    public GameObject negotiateButton;

    /// <summary>
    /// Buy button parent
    /// </summary>
    public GameObject buyButton;

    /// <summary>
    /// SOS button
    /// </summary>
    public Button sosButton;


    /// <summary>
    /// Sub region information
    /// </summary>
    private CampaignSubRegion clickedSubRegion;

    /// <summary>
    /// Time left to finish outpost SOS
    /// </summary>
    private double timeLeftToInvade;


    /// <summary>
    /// Premium price for sub region
    /// </summary>
    private int premiumPrice;


    /// <summary>
    /// Missing resources calculate locally
    /// </summary>
    private GameResources missingResources;


    /// <summary>
    /// Scale in scripts for items
    /// </summary>
    private List<ScaleInScript> scaleInScripts;


    /// <summary>
    /// Populates the window.
    /// </summary>
    public override void PopulateWindow() {

       
        // The sub-region must already be set on Campaign before the window is populated; every
        // later method reads its outpost through this field.
        clickedSubRegion = Campaign.instance.clickedSubRegion;

        // A new list on each populate keeps items from an earlier opening from being animated
        // again; ShowOccupiedScreen later appends the visible cost items to it.
        scaleInScripts = new List<ScaleInScript>();


        for (int i = 0; i < rewardsItems.Length; i++) {
           // Scale is set to zero so each reward stays hidden until ScaleInItems reaches it.
           rewardsItems[i].transform.localScale = Vector3.zero;
            scaleInScripts.Add(rewardsItems[i].GetComponent<ScaleInScript>());
        }



        // An invaded outpost shows the occupied panel and also asks the server for a premium
        // price. OnPriceCheckCallback may change the buttons that ShowOccupiedScreen set.
        if (clickedSubRegion.outPost.isInvaded) {
            txtDescription.Populate(Translations.Translate("outpost_description_invaded"));
            ShowOccupiedScreen();
            //Check price for instant unlock
            ApiService.instance.Call("campaign/check_outpost_price/" + clickedSubRegion.outPost.outPostId + ".json", null,
                OnPriceCheckCallback, false);
        }
        else {
            txtDescription.Populate(Translations.Translate("outpost_description"));
            // The SOS panel is shown only when the outpost allows SOS and the player belongs to a
            // guild. Otherwise the plain countdown panel is shown.
            if (clickedSubRegion.outPost.canSOS && StaticData.MyGuild != null) {
                ShowSOSScreen();
            }
            else {
                ShowNoSOSScreen();
            }
        }

        //Cool animation XD
        StartCoroutine(ScaleInItems());
    }



    /// <summary>
    /// Scales the in items.
    /// </summary>
    /// <returns>The in items.</returns>
    IEnumerator ScaleInItems() {
        // The coroutine starts after the panel is chosen, so the list holds the rewards first,
        // then any cost items. After the first 0.06 s, each item waits a further 0.08 s: three
        // items start at 0.14, 0.22 and 0.30 s.
        yield return new WaitForSeconds(0.06f);

        for (int i = 0; i < scaleInScripts.Count; i++) {
            yield return new WaitForSeconds(0.08f);
            scaleInScripts[i].StartScaleIn();
        }
    }


    /// <summary>
    /// Called when price chceck callback
    /// </summary>
    /// <param name="response">Response.</param>
    void OnPriceCheckCallback(string response) {
        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;

        // An error reply shows a dialog and leaves the buttons as ShowOccupiedScreen set them.
        if (data.ContainsKey("error")) {
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            Debug.Log("Error on receiving capaign data" + data["error"].ToString());
            return;
        }


        //Premium price
        if (data.ContainsKey("premium_price")) {
            // A price of zero or less leaves the buttons as they are. A positive price hides
            // negotiate and shows buy, labelled with the price through the translated format
            // string.
            premiumPrice = int.Parse(data["premium_price"].ToString());
            if (premiumPrice > 0) {
                negotiateButton.gameObject.SetActive(false);
                buyButton.SetActive(true);
                buyButton.GetComponentInChildren<Text>().text = string.Format(Translations.Translate("subregion_buy_btn"), premiumPrice);
            }
        }
    }

    /// <summary>
    /// Shows the occupied screen.
    /// </summary>
    private void ShowOccupiedScreen() {
        occupiedParent.SetActive(true);
        noSOSParent.SetActive(false);
        SOSParent.SetActive(false);


        // The loop limit is stored in i and j counts up, so every cost slot is hidden before only
        // the needed ones are shown again.
        for (int i = costResourceItems.Length, j = 0; j < i; j++) {
            costResourceItems[j].gameObject.SetActive(false);
        }


        //Post price
        bool canNegotiate = true;
        // costIterator is the next free cost slot. Wealth, workers and each good take one slot
        // each, in that order.
        int costIterator = 0;
        missingResources = new GameResources();

        if (clickedSubRegion.outPost.returnPrice.Wealth > 0) {
            ResourceItem res = costResourceItems[costIterator];
            res.gameObject.SetActive(true);

            string stringValue = StaticData.NumberFormat(clickedSubRegion.outPost.returnPrice.Wealth, true) + "/" +
                                 StaticData.NumberFormat(StaticData.MyCastle.wealth, true);

            // A price above the castle's wealth turns the entry red and turns off negotiation,
            // which leads to the buy button being shown.
            if (clickedSubRegion.outPost.returnPrice.Wealth > StaticData.MyCastle.wealth) {
                stringValue = "<color=red>" + stringValue + "</color>";
                canNegotiate = false;
            }

            stringValue = stringValue + " " + Translations.Translate("resources_wealth");

            res.PopulateWealth(stringValue);
            costIterator++;

            // The gap between price and holdings is kept for the missing-resources window. For
            // example, a price of 500 with 300 in the castle stores 200.
            int needed = clickedSubRegion.outPost.returnPrice.Wealth - StaticData.MyCastle.wealth;
            missingResources.Wealth = needed;

            res.transform.localScale = Vector3.zero;
            scaleInScripts.Add(res.GetComponent<ScaleInScript>());
        }

        if (clickedSubRegion.outPost.returnPrice.Workers > 0) {
            ResourceItem res = costResourceItems[costIterator];
            res.gameObject.SetActive(true);

            string stringValue = StaticData.NumberFormat(clickedSubRegion.outPost.returnPrice.Workers, true) + "/" +
                                 StaticData.NumberFormat(StaticData.MyCastle.workers, true);

            if (clickedSubRegion.outPost.returnPrice.Workers > StaticData.MyCastle.workers) {
                stringValue = "<color=red>" + stringValue + "</color>";
                canNegotiate = false;
            }

            stringValue = stringValue + " " + Translations.Translate("resources_workers");

            res.PopulateWorkers(stringValue);
            costIterator++;

            int needed = clickedSubRegion.outPost.returnPrice.Workers - StaticData.MyCastle.workers;
            missingResources.Workers = needed;

            res.transform.localScale = Vector3.zero;
            scaleInScripts.Add(res.GetComponent<ScaleInScript>());
        }

        // Each good in the price dictionary uses the next cost slot and records its own gap in
        // missingResources.Goods, keyed by the good's id.
        if (clickedSubRegion.outPost.returnPrice.Goods != null) {
            missingResources.Goods = new Dictionary<int, int>();

            using (var enumerator = clickedSubRegion.outPost.returnPrice.Goods.Keys.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    ResourceItem res = costResourceItems[costIterator];
                    res.gameObject.SetActive(true);

                    int goodNeeded = clickedSubRegion.outPost.returnPrice.Goods[enumerator.Current];

                    // A good the player has none of counts as 0, so a price of 40 stores a gap of
                    // 40.
                    int myGood = 0;
                    if (StaticData.MyGoods.ContainsKey(enumerator.Current)) {
                        myGood = StaticData.MyGoods[enumerator.Current];
                    }

                    string stringValue = StaticData.NumberFormat(goodNeeded, true) + "/" +
                                         StaticData.NumberFormat(myGood, true);

                    if (myGood < goodNeeded) {
                        stringValue = "<color=red>" + stringValue + "</color>";
                        canNegotiate = false;
                    }

                    stringValue = stringValue + " " + StaticData.AllGoods[enumerator.Current].name;

                    res.PopulateGoods(enumerator.Current, stringValue);
                    costIterator++;

                    int needed = goodNeeded - myGood;
                    missingResources.Goods.Add(enumerator.Current, needed);

                    res.transform.localScale = Vector3.zero;
                    scaleInScripts.Add(res.GetComponent<ScaleInScript>());
                }
            }
        }


        // Both fitters stay on only while fewer than five cost entries are shown. Wealth, workers
        // and three goods make five and turn them off.
        costParentOneFitter.enabled = (costIterator < 5);
        costParentTwoFitter.enabled = (costIterator < 5);


        // Any red entry shows the buy button instead of negotiate. With every resource covered,
        // negotiate is shown.
        if (!canNegotiate) {
            negotiateButton.SetActive(false);
            buyButton.SetActive(true);
        }
        else {
            negotiateButton.SetActive(true);
            buyButton.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the SOS screen.
    /// </summary>
    private void ShowSOSScreen() {
        occupiedParent.SetActive(false);
        noSOSParent.SetActive(false);
        SOSParent.SetActive(true);


        // After an SOS has been sent, the button is disabled and its parent is greyed out.
        // Otherwise the grey is removed, since the same objects are reused on each opening.
        if (clickedSubRegion.outPost.hadSendSOS) {
            sosButton.interactable = false;
            GuiManager.gui.SetToGrayscale(sosButton.transform.parent.gameObject);
        }
        else {
            sosButton.interactable = true;
            GuiManager.gui.RemoveGrayscale(sosButton.transform.parent.gameObject);
        }


        // The absolute gap between the invasion time and the server time becomes the start of the
        // countdown. FixedUpdate then lowers it by seconds.
        timeLeftToInvade = Mathf.Abs(clickedSubRegion.outPost.timeInvasion - ServerTime.GetTime());
        timerSOSParentText.text = StaticData.SecToTime((int) timeLeftToInvade);
    }

    /// <summary>
    /// Shows the no SOS screen.
    /// </summary>
    private void ShowNoSOSScreen() {

        occupiedParent.SetActive(false);
        noSOSParent.SetActive(true);
        SOSParent.SetActive(false);

        // Same countdown start as the SOS panel, but written to the no-SOS header.
        timeLeftToInvade = Mathf.Abs(clickedSubRegion.outPost.timeInvasion - ServerTime.GetTime());
        timerNoSOSParentText.text = StaticData.SecToTime((int) timeLeftToInvade);
    }


    /// <summary>
    /// Fixeds the update.
    /// </summary>
    void FixedUpdate() {
        // Only the active panel's timer counts down. The occupied panel has no timer, so nothing
        // changes there.
        if (SOSParent.activeSelf) {
            timeLeftToInvade -= Time.fixedDeltaTime;
            timerSOSParentText.text = StaticData.SecToTime((int) timeLeftToInvade);
        }
        else if (noSOSParent.activeSelf) {
            timeLeftToInvade -= Time.fixedDeltaTime;
            timerNoSOSParentText.text = StaticData.SecToTime((int) timeLeftToInvade);
        }
    }


    /// <summary>
    /// Raises the SO s clicked event.
    /// </summary>
    public void OnSOSClicked() {
        // The reply goes to OnSOSSendCallback, which updates the outpost and locks the button.
        ApiService.instance.Call("campaign/outpost/sos/" + clickedSubRegion.outPost.outPostId + ".json", null, OnSOSSendCallback);
    }

    /// <summary>
    /// Raises the SO s send callback event.
    /// </summary>
    /// <param name="response">Response.</param>
    void OnSOSSendCallback(string response) {
        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;

        // On error, the button stays as it was, so the player can try again.
        if (data.ContainsKey("error")) {
            Debug.Log("Error on receiving outpost data after SOS" + data["error"].ToString());
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            return;
        }

        // The confirmation text fades out at half the screen height.
        float yvalue = Screen.height / 2f;

        GuiManager.gui.ShowFadeOutText(Translations.Translate("outpost_sendsos"), 4.0f, 3.0f, yvalue);

        // The reply lists the player's outposts. Only the entry whose id matches this outpost
        // updates the shared record, and the loop stops at the first match.
        if (data.ContainsKey("player_campaign_outposts")) {
            List<object> outposts = data["player_campaign_outposts"] as List<object>;
            foreach (object out_ in outposts) {
                Dictionary<string, object> o = out_ as Dictionary<string, object>;

                int outpostId = int.Parse(o["id"].ToString());


                if (outpostId == clickedSubRegion.outPost.outPostId) {
                    clickedSubRegion.outPost.hadSendSOS = bool.Parse(o["ask_for_help"].ToString().ToLower());
                    clickedSubRegion.outPost.returnPrice = StaticData.parseAsGameResource(o["price"]);
                    clickedSubRegion.outPost.timeInvasion = int.Parse(o["invade_end"].ToString());
                    clickedSubRegion.outPost.timeCreated = int.Parse(o["invade_start"].ToString());
                    clickedSubRegion.outPost.isInvaded = bool.Parse(o["invader"].ToString().ToLower());
                    break;
                }
            }
        }

        // The button is disabled and greyed out after any reply without an error, whether or not a
        // matching outpost was found.
        sosButton.interactable = false;
        GuiManager.gui.SetToGrayscale(sosButton.transform.parent.gameObject);
    }


    /// <summary>
    /// Raises the attack clicked event.
    /// </summary>
    public void OnAttackClicked() {
        // The attack target is stored in static data before the scene switch, so the Village scene
        // can read it after this window is closed.
        StaticData.isSOSCampaignAttack = false;
        StaticData.AttackCampaignSubRegion = new TransferCampaignSubRegion() {
            buyId = Campaign.instance.clickedSubRegion.buyId,
            RegionId = Campaign.instance.clickedSubRegion.RegionId
        };
        GuiManager.gui.CloseActiveWindow(true);
        GuiManager.gui.SwitchScene("Village");
    }


    /// <summary>
    /// Raises the negotiate clicked event.
    /// </summary>
    public void OnNegotiateClicked() {
        // premiumPrice is set only by the occupied panel's price check. When it is positive, the
        // missing-resources window asks for confirmation before buying.
        if (premiumPrice > 0) {
            GuiManager.gui.ShowMissingResourcesWindow(OnNegotiateConfirm);
            GuiManager.gui.missingResourceWindow.Populate(missingResources);
        }
        else {
            OnNegotiateConfirm();
        }
    }

    /// <summary>
    /// Raises the negotiate confirm event.
    /// </summary>
    void OnNegotiateConfirm() {


        // Without a premium price, the buy call sends no arguments. With one, the gem amount goes
        // with it.
        Dictionary<string, string> args = null;

        if (premiumPrice > 0) {
            args = new Dictionary<string, string>();
            args.Add("gems", premiumPrice.ToString());
        }


        // The reply goes to OnNegotiateCallback.
        Campaign.instance.WEB.Call("campaign/outpost/buy/" + clickedSubRegion.outPost.outPostId + ".json", args, OnNegotiateCallback);
    }


    /// <summary>
    /// Raises the negotiate callback event.
    /// </summary>
    /// <param name="response">Response.</param>
    void OnNegotiateCallback(string response) {

        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
        if (data.ContainsKey("error")) {
            Debug.Log("Error on receiving outpost data after SOS" + data["error"].ToString());
            GuiManager.gui.ShowErrorDialogWindow("Unable to notify server with error : " + data["error"].ToString());
            return;
        }
        // Global player data and the header are refreshed before the campaign lists are parsed.
        StaticData.ParseJsonData(data);
        HeaderManager.instance.Populate();

        //update campign sub regions
        if (data.ContainsKey("player_campaign_regions")) {
            Campaign.instance.ParsePlayerRegionsList(data["player_campaign_regions"] as List<object>, false);
        }

        if (data.ContainsKey("player_campaign_sub_regions")) {
            Campaign.instance.ParsePlayerSubRegionsList(data["player_campaign_sub_regions"] as List<object>);
        }

        // The outpost is cleared on the shared sub-region before it is cleaned up and populated
        // again, so the rebuilt sub-region has no outpost.
        clickedSubRegion.outPost = null;
        clickedSubRegion.CleanUp();
        clickedSubRegion.Populate();


        // A city sub-region opens window 5. Any other sub-region opens the rituals window.
        if (clickedSubRegion.city) {
            GuiManager.gui.OpenWindow(5);
        }
        else {
            GuiManager.gui.OpenRitualsWindow();
        }
    }
}
