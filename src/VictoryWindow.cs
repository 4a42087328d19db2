/*
 * Victory popup for a campaign subregion that lists its rewards and lets the player pick one bonus
 * good from the five tied to the subregion's island. PopulateWindow fills the reward rows and
 * disables claiming. It then calls the set_good_bonus endpoint with 0 as the good id.
 * OnGetDefaultID records which goods the reply lists as available and which is in use, then starts
 * AssignGoodsIcons to set icons, toggles and grayscale. Toggle handlers compute the chosen id, and
 * OnClaimClicked sends it and closes the window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MiniJSON;

public class VictoryWindow : WindowScript
{
    public Text descriptionText;
    public Text rewardsText;
    public ResourceItem[] rewardResourceItems;
    public Image[] goodsIcons;
    public Toggle[] goodsToggles;
    public Button claimButton;
    public GameObject alreadyUsedGood;
    public GameObject loadingText;
    
    CampaignSubRegion clickedSubRegion;
    int choosenGoodId;
    int islandId;
    /// <summary>
    /// Cleared in every PopulateWindow, so ids from a previously shown subregion do not carry over.
    /// </summary>
    List<int> availableGoodsIds = new List<int>();

    public override void PopulateWindow()
    {
        // Returns early when a required reference is unassigned.
        if (claimButton == null || rewardResourceItems == null || goodsIcons == null || goodsToggles == null) {
            return;
        }

        clickedSubRegion = Campaign.instance.clickedSubRegion;

        availableGoodsIds.Clear();

        islandId = Campaign.GetIslandFromRegionId(clickedSubRegion.RegionId);
        // i is the next free reward row, advanced once per shown reward; wealth, workers and two
        // goods use four rows, so rewardResourceItems needs at least one entry per reward.
        int i = 0;

        if (clickedSubRegion.reward.Wealth > 0) {
            ResourceItem item = rewardResourceItems[i];
            item.gameObject.SetActive(true);

            item.PopulateWealth(StaticData.NumberFormat(clickedSubRegion.reward.Wealth, true));
            i++;
        }

        if (clickedSubRegion.reward.Workers > 0) {
            ResourceItem item = rewardResourceItems[i];
            item.gameObject.SetActive(true);

            item.PopulateWorkers(StaticData.NumberFormat(clickedSubRegion.reward.Workers, true));
            i++;
        }

        if (clickedSubRegion.reward.Goods != null) {
            foreach (var kvp in clickedSubRegion.reward.Goods) {
                ResourceItem item = rewardResourceItems[i];
                item.gameObject.SetActive(true);
                
                string amount = StaticData.NumberFormat(clickedSubRegion.reward.Goods[kvp.Key], true);
                item.PopulateGoods(kvp.Key, amount);
                i++;
            }
        }

        // -1 means nothing chosen yet; the claim button stays disabled and grey until
        // OnBonusChoosed accepts a choice.
        choosenGoodId = -1;
        claimButton.interactable = false;
        GuiManager.gui.SetToGrayscale(claimButton.gameObject, true);
        alreadyUsedGood.SetActive(false);

        ApiService.instance.Call(string.Format("campaign/set_good_bonus/{0}/0.json",clickedSubRegion.buyId), null, OnGetDefaultID, false);
        // The loading text stays visible until OnGetDefaultID completes successfully.
        loadingText.SetActive(true);
    }

    public void OnClaimClicked()
    {
        // The bonus is stored locally before the request, and the window closes without waiting;
        // only an error reply shows a dialog.
        this.clickedSubRegion.bonusGoodId = this.choosenGoodId;
        ApiService.instance.Call(string.Format("campaign/set_good_bonus/{0}/{1}.json", clickedSubRegion.buyId, choosenGoodId), null, OnClaimBonusGoodConfirm, false);
        OnCloseClicked();
    }

    public void OnBonusChoosed(int id)
    {
        // id is the 1-based toggle index; an unchecked toggle is ignored, so only the newly
        // checked one counts.
        if (!goodsToggles[id - 1].isOn) {
            return;
        }

        // Goods are numbered five per island, so island 2 with toggle 3 gives (2-1)*5+3 = 8.
        choosenGoodId = (islandId - 1) * 5 + id;
        // A good that is neither in the server's available list nor the current bonus hides the
        // claim button and shows the already-used note; a valid choice shows the button again.
        if (!availableGoodsIds.Contains(choosenGoodId) && choosenGoodId != clickedSubRegion.bonusGoodId) {
            alreadyUsedGood.SetActive(true);
            claimButton.gameObject.SetActive(false);
            return;
        }

        alreadyUsedGood.SetActive(false);
        claimButton.gameObject.SetActive(true);
        claimButton.interactable = true;
        GuiManager.gui.RemoveGrayscale(claimButton.gameObject, true);
    }
    IEnumerator AssignGoodsIcons()
    {
        // Starts from the bonus the server reported so that good's toggle comes up checked.
        choosenGoodId = clickedSubRegion.bonusGoodId;
        for (int i = 0; i < 5; i++) { 
            // Toggles 0 to 4 map to ids (islandId-1)*5+1 to +5, the same numbering OnBonusChoosed
            // uses.
            int goodId = (islandId - 1) * 5 + i + 1;

            goodsIcons[i].sprite = StaticData.getIcon(StaticData.AllGoods[goodId].name);
            goodsToggles[i].isOn = choosenGoodId == goodId;
    
            yield return new WaitForEndOfFrame();

            if (availableGoodsIds.Contains(goodId) || goodId == choosenGoodId) {
                GuiManager.gui.RemoveGrayscale(goodsIcons[i].gameObject, false);
            } else {
                GuiManager.gui.SetToGrayscale(goodsIcons[i].gameObject, false);
            }
        }
    }
    void OnClaimBonusGoodConfirm(string response)
    {
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;
        if (dict.ContainsKey("error")) {
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString(), null, "error_ok");
            Debug.Log("Error on OnClaimConfirm " + dict["error"].ToString());
        }
    }

    public void OnCloseClicked()
    {
        // In the Village scene the window sits under a BattleWindow, so it hides itself, clears
        // the pending attack subregion and lets that parent close; elsewhere the GUI manager
        // closes the active window.
        if (SceneManager.GetActiveScene().name == "Village") {
            this.gameObject.SetActive(false);
            StaticData.AttackCampaignSubRegion = null;
            base.transform.parent.GetComponent<BattleWindow>().OnXClick();
        } else {
            GuiManager.gui.CloseActiveWindow(false);
        }
    }

    void OnGetDefaultID(string response)
    {
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;

        if (dict.ContainsKey("error")) {
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString(), null, "error_ok");
            Debug.Log("Error on receiving getting default bonus good :" + dict["error"].ToString());
            return;
        }

        if (dict.ContainsKey("available_goods")) {
            var availableGoods = dict["available_goods"] as List<object>;

            foreach (var item in availableGoods) {
                var availableGoodDictionary = item as Dictionary<string, object>;

                if (availableGoodDictionary.ContainsKey("id")) {
                    availableGoodsIds.Add(int.Parse(availableGoodDictionary["id"].ToString()));
                }
            }
        }

        // Only a non-empty good_in_use list is read, and only its first entry; without it the
        // bonus resets to 0.
        if (dict.ContainsKey("good_in_use") && ((List<object>)dict["good_in_use"]).Count > 0) {
            var goodInUseList = dict["good_in_use"] as List<object>;

            var defaultGoodDictionary = goodInUseList[0] as Dictionary<string, object>;
            // On a malformed entry the method returns with the loading text still shown and no
            // icons assigned.
            if (defaultGoodDictionary == null) {
                Debug.Log("defaultGoodDictionary == null");
                return;
            }

            if (!defaultGoodDictionary.ContainsKey("good_id")) {
                Debug.Log("No good_id key in the JSON");
                return;
            }

            // TryParse writes directly into the subregion's bonusGoodId.
            if (!int.TryParse(defaultGoodDictionary["good_id"].ToString(), out clickedSubRegion.bonusGoodId)) {
                Debug.Log("Unable to parse good id : " + defaultGoodDictionary["good_id"].ToString());
                return;
            }
        } else {
            clickedSubRegion.bonusGoodId = 0;
        }

        loadingText.SetActive(false);
        StartCoroutine(AssignGoodsIcons());
    }
}
