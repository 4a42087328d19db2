/*
 * Lets the player pick the bonus good for the clicked campaign sub-region from the five goods of
 * its island. Opening sends good id 0 to set_good_bonus. OnGetDefaultID then fills
 * availableGoodsIds and the sub-region's bonusGoodId, and AssignDefaultGood draws the icons and
 * toggles. Toggle changes go through OnBonusChoosed, which turns the slot into a global good id
 * and picks the free OK button or the paid buy button. OnChangeGoodClicked sends that id, and
 * OnClaimBonusGoodConfirm stores the server's result and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class ChangeBonusWindow : WindowScript
{
    public Image[] goodsIcons;
    
    public Text[] goodsNames;
    
    public Toggle[] goodsToggles;
    
    public Text[] goodsBonusAmountText;
    
    public GameObject buyButton;
    public GameObject okButton;
    public GameObject alreadyUsedGood;
    public GameObject loadingText;

    /// <summary>
    /// Gem cost of a paid change, shown on the buy button and checked in OnChangeGoodClicked; it is
    /// never assigned in this class.
    /// </summary>
    public static int price;

    private CampaignSubRegion clickedSubRegion;
    /// <summary>
    /// Global good id of the current selection; 0 means nothing chosen.
    /// </summary>
    private int choosenGoodId;
    private int islandId;

    /// <summary>
    /// The bonus amount text that is currently visible, kept so a new choice can hide it. It starts
    /// as the first slot's text.
    /// </summary>
    private GameObject lastShownBonusAmountText;
    
    /// <summary>
    /// Ids of the goods the reply lists as available. Cleared on every opening, because the list
    /// lives as long as the window object.
    /// </summary>
    List<int> availableGoodsIds = new List<int>();

    public override void PopulateWindow()
    {
        // Returns early when the UI references are not assigned.
        if (buyButton == null || goodsIcons == null || goodsToggles == null) 
        {
            return;
        }
        
        availableGoodsIds.Clear();
        
        for (int i = 0; i < goodsBonusAmountText.Length; i++)
        {
            goodsBonusAmountText[i].gameObject.SetActive(false);
        }

        lastShownBonusAmountText = goodsBonusAmountText[0].gameObject;
        
        buyButton.SetActive(false);
        okButton.SetActive(false);

        clickedSubRegion = Campaign.instance.clickedSubRegion;
        
        if (clickedSubRegion == null) 
        {
            return;
        }
        
        islandId = Campaign.GetIslandFromRegionId(clickedSubRegion.RegionId);

        // Sent with good id 0; the reply, with the available goods and the good in use, is handled
        // by OnGetDefaultID.
        Campaign.instance.WEB.Call(string.Format("campaign/set_good_bonus/{0}/0.json", clickedSubRegion.buyId), null, OnGetDefaultID);

        buyButton.GetComponentInChildren<Text>().text = price.ToString();
        
        alreadyUsedGood.SetActive(false);
        loadingText.SetActive(true);
    }

    public void OnChangeGoodClicked(bool isPaid)
    {
        // Only a paid change checks gems; too few opens the gems store.
        if (isPaid && StaticData.Player.credits < price)
        {
            GemsStore.isComingFromSomewhere = true;
            GuiManager.gui.ShowGemsStore();
            
            return;
        }

        // Sends a request only for a chosen good that differs from the current one; choosing
        // nothing or the current good just closes.
        if (choosenGoodId != 0 && choosenGoodId != clickedSubRegion.bonusGoodId) 
        {
            var path = string.Format("campaign/set_good_bonus/{0}/{1}.json", clickedSubRegion.buyId, choosenGoodId);

            Campaign.instance.WEB.Call(path, null, OnClaimBonusGoodConfirm);
        } 
        else 
        {
            GuiManager.gui.CloseActiveWindow();
        }
    }

    public void OnBonusChoosed(int id)
    {
        // Toggle value events also fire when a toggle turns off; only the one being turned on is
        // handled.
        if (!goodsToggles [id - 1].isOn)
        {
            return;
        }
        
        lastShownBonusAmountText.SetActive(false);
        
        // id is the 1-based slot, so island 3, slot 2 gives (3-1)*5+2 = 12.
        choosenGoodId = (islandId - 1) * 5 + id;
        
        // A good that is neither available nor the current one shows the already-used notice and
        // hides both buttons.
        if (!availableGoodsIds.Contains(choosenGoodId) && choosenGoodId != clickedSubRegion.bonusGoodId)
        {
            alreadyUsedGood.SetActive(true);
            okButton.SetActive(false);
            buyButton.SetActive(false);
            return;
        }
        
        // Choosing the current good shows OK. Choosing another good while a bonus is set shows the
        // paid buy button. With no bonus yet (0), it shows the free OK.
        if (choosenGoodId == clickedSubRegion.bonusGoodId) 
        {
            okButton.SetActive(true);
            buyButton.SetActive(false);
        } 
        else if (clickedSubRegion.bonusGoodId != 0) 
        {
            buyButton.SetActive(true);
            okButton.SetActive(false);
        } 
        else 
        {
            okButton.SetActive(true);
            buyButton.SetActive(false);
        }

        if (alreadyUsedGood.activeSelf)
        {
            alreadyUsedGood.SetActive(false);
        }
            
        lastShownBonusAmountText = goodsBonusAmountText[id - 1].gameObject;
        lastShownBonusAmountText.SetActive(true);
    }

    private void AssignDefaultGood()
    {
        choosenGoodId = clickedSubRegion.bonusGoodId;
        
        buyButton.SetActive(false);
        okButton.SetActive(true);

        // Five goods per island, so on island 2 slot index 0 is good id 6.
        for (int i = 0; i < 5; i++) 
        {
            int goodId = (islandId - 1) * 5 + i + 1;
            
            goodsIcons[i].sprite = StaticData.getIcon(StaticData.AllGoods[goodId].name);
            goodsNames [i].text = Translations.Translate("good_" + goodId);
            goodsToggles [i].isOn = (choosenGoodId == goodId);

            // Selectable goods are shown in colour, and the current one also shows its bonus
            // amount; all others are grayscale.
            if (availableGoodsIds.Contains(goodId) || goodId == choosenGoodId)
            {
                GuiManager.gui.RemoveGrayscale (goodsIcons [i].gameObject, false);

                if (goodId == choosenGoodId)
                {
                    goodsBonusAmountText[i].gameObject.SetActive(true);
                    lastShownBonusAmountText = goodsBonusAmountText[i].gameObject;
                }
            }
            else
            {
                GuiManager.gui.SetToGrayscale (goodsIcons [i].gameObject, false);
            }
        }
    }

    private void OnGetDefaultID(string response)
    {
        var jsonResponse = Json.Deserialize(response) as Dictionary<string, object>;

        if (jsonResponse.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(jsonResponse["error"].ToString());
            Debug.Log("Error on receiving getting default bonus good :" + jsonResponse["error"].ToString());
            return;
        }

        if (jsonResponse.ContainsKey("available_goods"))
        {
            var availableGoodsList = jsonResponse["available_goods"] as List<object>;

            foreach (var good in availableGoodsList)
            {
                var goodDictionary = good as Dictionary<string, object>;

                if (goodDictionary.ContainsKey("id"))
                {
                    availableGoodsIds.Add(int.Parse(goodDictionary["id"].ToString()));
                }
            }
        }

        // A missing good_in_use key stops here, leaving the loading text shown.
        if (!jsonResponse.ContainsKey("good_in_use"))
        {
            Debug.Log("No goods_in_use key in the JSON");
            return;
        }

        // An empty list leaves bonusGoodId as it was and still draws the goods.
        if ((jsonResponse["good_in_use"] as List<object>).Count > 0) 
        {
            var defaultGoodDictionary = (jsonResponse["good_in_use"] as List<object>)[0] as Dictionary<string, object>;

            if (defaultGoodDictionary == null)
            {
                Debug.Log("defaultGoodDictionary == null");
                return;
            }

            if (!defaultGoodDictionary.ContainsKey("good_id"))
            {
                Debug.Log("No good_id key in the JSON");
                return;
            }

            // Parses straight into the sub-region's bonusGoodId; on failure TryParse writes 0
            // there before the return.
            if (!Int32.TryParse(defaultGoodDictionary["good_id"].ToString(), out clickedSubRegion.bonusGoodId))
            {
                Debug.Log("Unable to parse good id : " + defaultGoodDictionary["good_id"].ToString());
                return;
            }
        }

        loadingText.SetActive(false);
        AssignDefaultGood();
    }

    private void OnClaimBonusGoodConfirm(string response)
    {
        var jsonResponse = Json.Deserialize(response) as Dictionary<string, object>;

        // An error is shown, but the reply is still parsed and the window still closes.
        if (jsonResponse.ContainsKey("error")) 
        {
            GuiManager.gui.ShowErrorDialogWindow(jsonResponse["error"].ToString());
        }

        StaticData.ParseJsonData (jsonResponse, true);
        HeaderManager.instance.Populate (true);
        Campaign.instance.GetUpdatedCastleBuildings ();

        // Stores the good the reply reports in use as the sub-region's bonus.
        if (jsonResponse.ContainsKey ("good_in_use")) 
        {
            var defaultGoodList = jsonResponse ["good_in_use"] as List<object>;
            
            if (defaultGoodList != null && defaultGoodList.Count > 0) 
            {
                var defaultGoodDictionary = defaultGoodList [0] as Dictionary<string, object>;
                var goodId = int.Parse (defaultGoodDictionary ["good_id"].ToString ());
                clickedSubRegion.bonusGoodId = goodId;
            }
        }

        GuiManager.gui.CloseActiveWindow();
    }
}
