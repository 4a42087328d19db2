/*
 * Shows the countdown for a travelling campaign region and lets the player pay gems to arrive at
 * once. PopulateWindow and Update derive the gem price from the remaining time, Update keeps the
 * labels and button state current every frame and closes the window once the time drops below
 * zero, and the ambient sound started at populate ends in OnCloseCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using System.Collections.Generic;

public class TravellingWindow : WindowScript {

    private CampaignRegion travellingRegion;

    public Button travelNowButton;
    public Text timelbl;
    public Text travelNowlbl;

    public override void PopulateWindow(){
        travellingRegion = Campaign.instance.travelingRegion;
        if(timelbl == null || travellingRegion == null || travelNowlbl == null) {
            return;
        }

        GuiManager.gui.RemoveGrayscale(travelNowButton.gameObject);

		// The price is remaining minutes times the exchange rate, rounded up: 90 seconds at a rate
		// of 3 gives 1.5 × 3 = 4.5, so 5 gems.
		travellingRegion.cutTravelPrice = (int) Mathf.Ceil ((float)travellingRegion.travelRemainingTime.TotalMinutes * StaticData.ExchangeRate.minutes);
		timelbl.text = StaticData.SecToTime((int)travellingRegion.travelRemainingTime.TotalSeconds,false).ToString();
		travelNowlbl.text = string.Format (Translations.Translate ("travel_now_confirm"), travellingRegion.cutTravelPrice);
        CampaignSounds.instance.StartTravelInProgressPopupAmbient();
        CampaignSounds.instance.PlayWithDelay(CampaignSounds.instance.TravelInProgressPopupAmbientOpens, 0.5f);
    }

    public override void OnCloseCallback()
    {
        CampaignSounds.instance.EndTravelInProgressPopupAmbient();
    }

    public void OnCutTravelClicked(){
        // Compared against the price last computed by PopulateWindow or Update.
        if(StaticData.Player.credits < travellingRegion.cutTravelPrice){
            // If the player does not have money to cut down travel time he will be redirected to the gemstore
            GuiManager.gui.ShowGemsStore();
            return;
        }
        CampaignSounds.instance.Play(CampaignSounds.instance.TravelInProgressPopupAmbientTapArriveNow);

		// Cut down the time needed to travel by paying with gems
		Dictionary<string, string> postData = new Dictionary<string, string>();
		postData.Add("gems", travellingRegion.cutTravelPrice.ToString());
        Campaign.instance.WEB.Call(string.Format("campaign/arrive/{0}.json", travellingRegion.TravelId), postData, OnArriveNowCallback, true);

		// Remaining time is zeroed locally right after the request, so Update shows a price of 0
		// until the response arrives.
		if(travellingRegion != null){
			travellingRegion.travelRemainingTime = new TimeSpan (0);
		}

        // deactivate button
        GuiManager.gui.SetToGrayscale(travelNowButton.gameObject);
    }

    private void OnArriveNowCallback(string response){
        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
        
        if(data.ContainsKey("error")){
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            Debug.Log("Error on receiving capaign data" + data["error"].ToString());
            return;
        }

        StaticData.ParseJsonData(data);
        HeaderManager.instance.Populate(true);
    }

    /// <summary>
    /// Only reads the remaining time: a negative value closes the window, while exactly zero still
    /// counts as travelling.
    /// </summary>
    private void Update(){
        if(travellingRegion != null){
            if(travellingRegion.travelRemainingTime.TotalSeconds >= 0){
                travellingRegion.cutTravelPrice = (int) Mathf.Ceil ((float)travellingRegion.travelRemainingTime.TotalMinutes * StaticData.ExchangeRate.minutes);
                timelbl.text = StaticData.SecToTime ((int) travellingRegion.travelRemainingTime.TotalSeconds, false).ToString ();
                travelNowlbl.text = string.Format (Translations.Translate ("travel_now_confirm"), travellingRegion.cutTravelPrice);
                // change button state
                if(travellingRegion.cutTravelPrice > StaticData.Player.credits){
                    // The state changes only when it differs, so grayscale is applied or removed
                    // once per transition rather than every frame.
                    if(travelNowButton.interactable){
                        travelNowButton.interactable = false;

                        GuiManager.gui.SetToGrayscale(travelNowButton.gameObject);
                    }
                }else{
                    if(!travelNowButton.interactable){
                        // do not forget to also set interactable to yes
                        travelNowButton.interactable = true;
                        
                        GuiManager.gui.RemoveGrayscale(travelNowButton.gameObject);
                    }
                }

            }else{
                GuiManager.gui.CloseActiveWindow(false);
            }
        }
    }
}
