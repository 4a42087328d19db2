/*
 * Lets a player donate one resource at a time to their guild and lists members ranked by
 * donations. OnEnable selects wealth, shows guild and player totals and requests the member list.
 * OnSelectedResource sets the slider range from the player's holdings, OnSliderValueChange stores
 * the chosen amount for the selected type, and OnDonateClicked posts all three amounts. The donate
 * callback rebuilds the contributor list from the response, then moves the donated amounts from
 * player to guild locally and resets the slider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class TreasuryScript : MonoBehaviour
{
	public RollingNumberEffect guildWorkersText;
	public RollingNumberEffect guildWealthText;
	public RollingNumberEffect guildGemsText;

	public GameObject[] playerSelection;
	public RollingNumberEffect playerWorkers;
	public RollingNumberEffect playerWealth;
	public RollingNumberEffect playerGems;

	public Slider donationAmountSlider;
	public Text donationAmountText;

	public Transform scrollerContent;
	public GameObject contributorItemPrefab;

	public Button donateButton;

	/// <summary>
	/// After a slider change only the selected type's amount is nonzero, because selecting a type
	/// zeroes the other two.
	/// </summary>
	private int donatedWorkers, donatedWealth, donatedGems;
	/// <summary>
	/// 0 is wealth, 1 workers and 2 gems (credits), matching the playerSelection indexes.
	/// </summary>
	private int donatedType;

	void OnEnable (){
		OnSelectedResource (0);

		if (StaticData.MyGuild != null) {
			guildWealthText.UpdateNumber (StaticData.MyGuild.wealth, 1f, string.Empty, string.Empty);
			guildWorkersText.UpdateNumber (StaticData.MyGuild.workers, 1f, string.Empty, string.Empty);
			guildGemsText.UpdateNumber (StaticData.MyGuild.gems, 1f, string.Empty, string.Empty);
		}

		playerWorkers.UpdateNumber (StaticData.MyCastle.workers, 1f, string.Empty, string.Empty);
		playerWealth.UpdateNumber (StaticData.MyCastle.wealth, 1f, string.Empty, string.Empty);
		playerGems.UpdateNumber (StaticData.Player.credits, 1f, string.Empty, string.Empty);
		GetContributers ();
	}

	public void OnSelectedResource (int type){
		donatedType = type;
		switch (type) {
			case 0:
				playerSelection [0].SetActive (true);
				playerSelection [1].SetActive (false);
				playerSelection [2].SetActive (false);
				donationAmountSlider.maxValue = StaticData.MyCastle.wealth;
				// The slider starts at a third of the holdings using integer division, so 100
				// wealth starts at 33; with 0 held the range is 0 to 0.
				donationAmountSlider.value = StaticData.MyCastle.wealth / 3;
				donatedWorkers = 0;
				donatedGems = 0;
				break;
			case 1:
				playerSelection [0].SetActive (false);
				playerSelection [1].SetActive (true);
				playerSelection [2].SetActive (false);
				donationAmountSlider.maxValue = StaticData.MyCastle.workers;
				donationAmountSlider.value = (float)(StaticData.MyCastle.workers/3);
				donatedWealth = 0;
				donatedGems = 0;
				break;
			case 2:
				playerSelection [0].SetActive (false);
				playerSelection [1].SetActive (false);
				playerSelection [2].SetActive (true);
				donationAmountSlider.maxValue = StaticData.Player.credits;
				donationAmountSlider.value = (float)(StaticData.Player.credits/3);
				donatedWealth = 0;
				donatedWorkers = 0;
				break;
		default:
			break;
		}
	}

	public void OnSliderValueChange (float newValue){

		// Zero disables and grays the button. Re-enabling happens only on the first nonzero value
		// after that, so the grayscale is not removed repeatedly.
		if (newValue == 0f) {
			donateButton.interactable = false;
			GuiManager.gui.SetToGrayscale (donateButton.gameObject, true);
		} else {
			if (!donateButton.interactable) {
				donateButton.interactable = true;
				GuiManager.gui.RemoveGrayscale (donateButton.gameObject, true);
			}
		}

		switch (donatedType) {
			case 0:
				// The float value is truncated to whole units.
				donatedWealth = (int)newValue;
				donationAmountText.text = StaticData.NumberFormat (donatedWealth, true);
				break;
			case 1:
				donatedWorkers = (int)newValue;
				donationAmountText.text = StaticData.NumberFormat (donatedWorkers, true);
				break;
			case 2:
				donatedGems = (int)newValue;
				donationAmountText.text = StaticData.NumberFormat (donatedGems, true);
				break;
		default:
			break;
		}
	}

	public void OnDonateClicked (){

		if(donatedWorkers == 0 && donatedWealth == 0 && donatedGems == 0){return;}

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("id", StaticData.MyGuild.id.ToString());
		parameters.Add("workers", donatedWorkers.ToString());
		parameters.Add("wealth", donatedWealth.ToString());
		parameters.Add("credits", donatedGems.ToString());

		ApiService.instance.Call ("guilds/donate.json", parameters, OnDonateCallback, true);
	}

	/// <summary>
	/// The response is parsed as the member list, and balances are then adjusted on the client by
	/// the amounts sent rather than read back from the server.
	/// </summary>
	private void OnDonateCallback(string response) {

		OnContributersRequestCallback (response);

		StaticData.MyCastle.wealth -= donatedWealth;
		StaticData.MyCastle.workers -= donatedWorkers;
		StaticData.Player.credits -= donatedGems;

		HeaderManager.instance.Populate(true);

		StaticData.MyGuild.wealth += donatedWealth;
		StaticData.MyGuild.workers += donatedWorkers;
		StaticData.MyGuild.gems += donatedGems;

		guildWealthText.UpdateNumber (StaticData.MyGuild.wealth, 1f, string.Empty, string.Empty);
		guildWorkersText.UpdateNumber (StaticData.MyGuild.workers, 1f, string.Empty, string.Empty);
		guildGemsText.UpdateNumber (StaticData.MyGuild.gems, 1f, string.Empty, string.Empty);

		playerWorkers.UpdateNumber (StaticData.MyCastle.workers, 1f, string.Empty, string.Empty);
		playerWealth.UpdateNumber (StaticData.MyCastle.wealth, 1f, string.Empty, string.Empty);
		playerGems.UpdateNumber (StaticData.Player.credits, 1f, string.Empty, string.Empty);

		// Reselecting the same type resets the slider to a third of the reduced holdings and
		// zeroes the other types.
		OnSelectedResource(donatedType);
	}

	private void GetContributers(){
		ApiService.instance.Call (string.Format("guilds/guild_members/{0}.json", StaticData.MyGuild.id), null, OnContributersRequestCallback, false);
	}

	public void OnContributersRequestCallback(string response) {

		// Destroy takes effect at frame end, so the children stay counted during the loop and
		// every one is reached.
		for (int i = 0; i < scrollerContent.childCount; i++) {
			Object.Destroy (scrollerContent.GetChild (i).gameObject);
		}

		// The response must be a JSON array of member objects; only members with donateRank above
		// zero are listed.
		var data = Json.Deserialize (response) as List<object>;
		var guildMembersInfo = new List<PlayerInfo> ();
		foreach (var user in data) {
			PlayerInfo memberInfo = new PlayerInfo ();
			StaticData.ParsePlayerInfo (user as Dictionary<string, object>, memberInfo);
			if (memberInfo.donateRank > 0) {
				guildMembersInfo.Add (memberInfo);
			}
		}
		// An ascending sort followed by Reverse puts the highest donateRank first, and i + 1 is
		// passed as the shown place: ranks 5, 2, 9 show 9 first, 5 second and 2 third.
		guildMembersInfo.Sort (delegate(PlayerInfo p1, PlayerInfo p2) {
			return p1.donateRank.CompareTo (p2.donateRank);
		});
		guildMembersInfo.Reverse ();
		for (int i = 0; i < guildMembersInfo.Count; i++) {
			if (guildMembersInfo [i] == null)
				continue;
			GameObject item = Instantiate (contributorItemPrefab);
			// Scale is reset to one after parenting so the item keeps its prefab size under a
			// scaled content transform.
			item.transform.SetParent (scrollerContent);
			item.transform.localScale = Vector3.one;
			item.GetComponent<ContributorItemScript> ().Populate (guildMembersInfo [i], i + 1);
		}
	}
}
