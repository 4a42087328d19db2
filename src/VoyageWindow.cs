/*
 * Travel popup for a campaign region. It lists the region's price in wealth, workers and goods
 * next to what the player holds and marks each shortfall in red. The travel button is enabled only
 * when every cost is covered. Travel sends an observe_region request; the reply updates that
 * region's remaining time and the player's subregions, starts the dirigible journey and opens the
 * traveling window. Opening starts an ambient sound that OnCloseCallback ends.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using MiniJSON;

public class VoyageWindow : WindowScript {
    public Button travelButton;
    public ResourceItem[] resourceItems;
    public GameObject horizontalItemSmall;
    public GameObject horizontalItemBig;
    public Text txtMessage;
    
    CampaignRegion clickedRegion;

    public override void PopulateWindow()
    {
        clickedRegion = Campaign.instance.clickedRegion;

        if (clickedRegion == null || travelButton == null || resourceItems == null || horizontalItemSmall == null || horizontalItemBig == null) {
            return;
        }

        CampaignSounds.instance.StartTravelPopupAmbient();
        CampaignSounds.instance.PlayWithDelay(CampaignSounds.instance.TravelPopupOpens, 0.2f);

        // The button is un-greyed and every cost row hidden first, so nothing left over from a
        // previously shown region remains.
        GuiManager.gui.RemoveGrayscale(travelButton.gameObject,false);

        int nrOfResourceItems = resourceItems.Length;
        for (int i = 0; i < nrOfResourceItems; i++) {
            resourceItems[i].gameObject.SetActive(false);
        }

        // Regions from 12 on are not available yet
        if (clickedRegion.RegionId >= 12) {
            txtMessage.text = Translations.Translate("global_coming_soon");
            GuiManager.gui.SetToGrayscale(travelButton.gameObject, false);
            travelButton.interactable = false;
            return;
        }

        // canSail starts true and any single shortfall clears it; nrResourcePicked is the next
        // free row.
        bool canSail = true;
        int nrResourcePicked = 0;

        if (clickedRegion.price.Wealth > 0) {
            ResourceItem item = resourceItems[nrResourcePicked];
            item.gameObject.SetActive(true);
            // Shows needed over owned; a price of 500 against 300 held is wrapped in a red
            // rich-text tag and blocks sailing.
            string text = StaticData.NumberFormat(clickedRegion.price.Wealth, true) + "/" + StaticData.NumberFormat(StaticData.MyCastle.wealth, true);
            if (clickedRegion.price.Wealth > StaticData.MyCastle.wealth) {
                text = "<color=red>" + text + "</color>";
                canSail = false;
            }
            
            item.PopulateWealth(text);
            nrResourcePicked++;
        }

        if (clickedRegion.price.Workers > 0) {
            ResourceItem item = resourceItems[nrResourcePicked];
            item.gameObject.SetActive(true);
            string text = (StaticData.NumberFormat(clickedRegion.price.Workers, true) + "/" + StaticData.NumberFormat(StaticData.MyCastle.workers, true));
            if (clickedRegion.price.Workers > StaticData.MyCastle.workers) {
                text = "<color=red>" + text + "</color>";
                canSail = false;
            }

            item.PopulateWorkers(text);
            nrResourcePicked++;
        }

        if (clickedRegion.price.Goods != null) {
            foreach (KeyValuePair<int, int> kvp in clickedRegion.price.Goods) {
                ResourceItem item = resourceItems[nrResourcePicked];
                item.gameObject.SetActive(true);
                int clickedRegionGoodNeeded = clickedRegion.price.Goods[kvp.Key];
                // A good the player has none of counts as 0 owned.
                int playerGoodOwn = 0;
                if (StaticData.MyGoods.ContainsKey(kvp.Key)) {
                    playerGoodOwn = StaticData.MyGoods[kvp.Key];
                }

                string text = StaticData.NumberFormat(clickedRegionGoodNeeded, true) + "/" + StaticData.NumberFormat(playerGoodOwn, true);
                if (clickedRegionGoodNeeded > playerGoodOwn) {
                    text = "<color=red>" + text + "</color>";
                    canSail = false;
                }

                item.PopulateGoods(kvp.Key, text);
                nrResourcePicked++;
            }
        }

        horizontalItemSmall.SetActive(true);
        // The second row is shown only for more than two cost rows; wealth plus two goods makes
        // three and turns it on.
        if (nrResourcePicked > 2) {
            horizontalItemBig.SetActive(true);
        } else {
            horizontalItemBig.SetActive(false);
        }
        
        if (!canSail) {
            travelButton.interactable = false;
            GuiManager.gui.SetToGrayscale(travelButton.gameObject, true);
        } else {
            travelButton.interactable = true;
            GuiManager.gui.RemoveGrayscale(travelButton.gameObject, true);
        }
    }

    public override void OnCloseCallback()
    {
        CampaignSounds.instance.EndTravelPopupAmbient();
    }

    public void OnTravelClicked()
    {
        if (clickedRegion == null) {
            Debug.Log("no region info");
            return;
        }

        CampaignSounds.instance.Play(CampaignSounds.instance.TravelPopupTapTravel);
        travelButton.interactable = false;
        // The request goes through Campaign's WEB object, and TravelRegionCallback handles the
        // reply.
        Campaign.instance.WEB.Call("campaign/observe_region/" + clickedRegion.TravelId + ".json", null, TravelRegionCallback, false);
        // The button is grayed and not interactable while the request is pending.
        GuiManager.gui.SetToGrayscale(travelButton.gameObject,false);
    }

    void TravelRegionCallback(string response)
    {
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;
        // On an error the button becomes clickable again and the error dialog is shown.
        if (dict.ContainsKey("error")) {
            travelButton.interactable = true;
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString(), null, "error_ok");
            Debug.Log("Error on receiving capaign data" + dict["error"].ToString());
            return;
        }

        if (dict.ContainsKey("player_campaign_regions")) {
            var regions = dict["player_campaign_regions"] as List<object>;
            // A missing or empty region list ends the callback before the journey starts.
            if (regions == null || regions.Count < 1) {
                Debug.Log("Unable to cast region list");
                return;
            }

            int nrOfRegions = regions.Count;
            for (int i = 0; i < nrOfRegions; i++) {
                var region = regions[i] as Dictionary<string, object>;
                // Entries with no id or an unparsable value are skipped; only the entry whose id
                // equals TravelId sets the remaining time from seconds, so 90 becomes a 1:30
                // TimeSpan.
                if (!region.ContainsKey("id")) {
                    Debug.Log("no id value in player campaign regions");
                    continue;
                }

                int buyId = 0;
                if (!int.TryParse(region["id"].ToString(), out buyId)) {
                    Debug.Log("unable to parse id for player campaign region travel");
                    continue;
                }

                if (buyId == clickedRegion.TravelId) {
                    double timeRemainingSeconds = 0;
                    if (!double.TryParse(region["remaining_time"].ToString(), out timeRemainingSeconds)) {
                        Debug.Log("unable to parse remaining time to long for region with buy id : " + buyId);
                        continue;
                    }

                    clickedRegion.travelRemainingTime = System.TimeSpan.FromSeconds(timeRemainingSeconds);
                    continue;
                }
            }
        }

        // Subregions are parsed before the journey starts, so the traveling window opens with them
        // updated.
        if (dict.ContainsKey("player_campaign_sub_regions")) {
            Campaign.instance.ParsePlayerSubRegionsList(dict["player_campaign_sub_regions"] as List<object>);
        }

        // The journey starts even when the reply contained neither list.
        Campaign.instance.StartDirigibleJourney(clickedRegion);
        GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowTravelingRegion);
    }
}
