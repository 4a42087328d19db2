/*
 * Shows three guild skills one at a time, with the current and next-level effect, the wealth and
 * workers needed for the next level, and a level-up button. OnSkillItemClicked switches the
 * selected tab and calls PopulateSkillInformation. OnSkillUp sends the request for the remembered
 * currentSkill, and OnLevelUpCallback replaces StaticData.MyGuild from the response and redraws
 * the same tab and the header counters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class SkillsWindowScript : MonoBehaviour
{

	public Transform[] skillsItemsParents;
	public GameObject[] skillsInfoParents;

	[Header("Header")]
	public RollingNumberEffect guildWorkersText;
	public RollingNumberEffect guildWealthText;
	public RollingNumberEffect guildGemsText;

	public Text costWealth, costWorkers;
	public Button buyButton;
	public GameObject buyWithGemsButton;

	public Text[] levelTexts;

	public Text socialSkillBonusValueTwo, socialSkillNextLevelValueTwo;
	public Text membersSkillCurrentAmount, membersScrillNextLevelGain;
	public Text supportSkillCurrentValue, supportSkillNextLevelValue;

	public GameObject maxLevelReachedParent;
	public GameObject [] maxLevelNotReachedParents;
	public GameObject priceParent;
	public GameObject enableToLevelUp;

	public RawImage currentSkillImage;
	public RawImage[] skillImages;

	/// <summary>
	/// Index of the selected tab, 0 to 2, used by OnSkillUp to pick the endpoint and by the
	/// callback to redraw.
	/// </summary>
	private int currentSkill;

	private const float SocialSkillNextLevelBoost = 1.5f;
	private const int SupportSkillNextLevelBonus = 3;

	void OnEnable (){

		OnSkillItemClicked (0);

		if (StaticData.MyGuild != null) {
			guildWealthText.UpdateNumber (StaticData.MyGuild.wealth, 1f, string.Empty, string.Empty);
			guildWorkersText.UpdateNumber (StaticData.MyGuild.workers, 1f, string.Empty, string.Empty);
			guildGemsText.UpdateNumber (StaticData.MyGuild.gems, 1f, string.Empty, string.Empty);
		}
	}
		
	public void OnSkillItemClicked (int skillIndex){
		// The loop runs for exactly three indexes, so both parent arrays need at least three
		// entries.
		for (int i = 0; i < 3; i++) {
			if (i == skillIndex) {
				currentSkill = skillIndex;
				SelectSkillItem (skillsItemsParents[i]);
				skillsInfoParents [i].SetActive (true);
				PopulateSkillInformation (skillIndex);
			}
			else{
				DeselectItem (skillsItemsParents [i]);
				skillsInfoParents [i].SetActive (false);
			}
		}
	}

	/// <summary>
	/// Child order is fixed: children 0 and 3 show only when selected, 1 only when not selected,
	/// and 2 always.
	/// </summary>
	private void SelectSkillItem (Transform item){
		item.GetChild (0).gameObject.SetActive (true);
		item.GetChild (1).gameObject.SetActive (false);
		item.GetChild (2).gameObject.SetActive (true);
		item.GetChild (3).gameObject.SetActive (true);
	}

	private void DeselectItem (Transform item){
		item.GetChild (0).gameObject.SetActive (false);
		item.GetChild (1).gameObject.SetActive (true);
		item.GetChild (2).gameObject.SetActive (true);
		item.GetChild (3).gameObject.SetActive (false);
	}

	private void PopulateSkillInformation (int skillIndex){
		int wealthRequired = 0, workersRequired = 0;
		int guildSkillLevel = 0;
		bool hasWealth = true;

		currentSkillImage.uvRect = skillImages [skillIndex].uvRect;

		switch (skillIndex) {
		case 0:
			guildSkillLevel = StaticData.MyGuild.socialSkillLevel;
			// The social bonus starts at 20% and adds 1.5 per level: level 4 shows +26% now and
			// +27.5% next.
			float currentBonus = 20.0f + (guildSkillLevel * SocialSkillNextLevelBoost);
			socialSkillBonusValueTwo.text = string.Format ("+{0}%", currentBonus);
			socialSkillNextLevelValueTwo.text = string.Format ("+{0}%", currentBonus + SocialSkillNextLevelBoost);
			break;
		case 1:
			guildSkillLevel = StaticData.MyGuild.membersSkillLevel;
			int currentAmount = 5;
			// Each level i adds (5 + 3.2i)/5 truncated: at level 2 the loop adds 1 and then 2,
			// giving 8.
			for (int i = 1; i <= guildSkillLevel; i++) {
				currentAmount += (int)((5.0 + (i * 3.2))/5.0);
			}
			membersSkillCurrentAmount.text = currentAmount.ToString();
			// The next level's gain is rounded rather than truncated: at level 2, (5 + 3 * 3.2)/5
			// = 2.92 becomes 3, so 11 is shown.
			int currentGain = Mathf.RoundToInt ((5.0f + ((guildSkillLevel + 1) * 3.2f))/5.0f) + currentAmount;
			membersScrillNextLevelGain.text = currentGain.ToString ();
			break;
		case 2:
			guildSkillLevel = StaticData.MyGuild.supportSkillLevel;
			// Support is 15 plus 3 per level, so level 5 shows 30 now and 33 next.
			int currentSupport = 15 + ((int)guildSkillLevel * SupportSkillNextLevelBonus);
			supportSkillCurrentValue.text = currentSupport.ToString();
			supportSkillNextLevelValue.text = (currentSupport + SupportSkillNextLevelBonus).ToString();
			break;
		default:
			break;
		}

		// skillsPrices is indexed by target level. With no entry for level + 1 the skill is maxed:
		// the price area hides, the button is grayed and the level text is not updated.
		if ((guildSkillLevel + 1) < GuildWindowScript.skillsPrices.Length) {
			wealthRequired = GuildWindowScript.skillsPrices [guildSkillLevel + 1].Wealth;
			workersRequired = GuildWindowScript.skillsPrices [guildSkillLevel + 1].Workers;
			maxLevelNotReachedParents [skillIndex].SetActive (true);
			maxLevelReachedParent.SetActive (false);
			priceParent.SetActive (true);
		}
		else{
			maxLevelNotReachedParents [skillIndex].SetActive (false);
			maxLevelReachedParent.SetActive (true);
			priceParent.SetActive (false);
			GuiManager.gui.SetToGrayscale (buyButton.gameObject, true);
			return;
		}

		// Each cost shows as required/owned and turns red when short; either shortfall clears
		// hasWealth.
		string text = StaticData.NumberFormat (wealthRequired, true) + "/" + StaticData.NumberFormat (StaticData.MyGuild.wealth, true);
		if (wealthRequired > StaticData.MyGuild.wealth) {
			text = "<color=" + "red" + ">" + text + "</color>";
			hasWealth = false;
		}
		costWealth.text = text;

		text = StaticData.NumberFormat (workersRequired, true) + "/" + StaticData.NumberFormat (StaticData.MyGuild.workers, true);
		if (workersRequired > StaticData.MyGuild.workers) {
			text = "<color=" + "red" + ">" + text + "</color>";
			hasWealth = false;
		}
		costWorkers.text = text;

		// Clicking needs both resources and a guildRank below 3; with enough resources but rank 3
		// or more, the button is grayed and the enableToLevelUp notice shows.
		buyButton.interactable = hasWealth && StaticData.Player.guildRank < 3;
		if (hasWealth) {
			if (StaticData.Player.guildRank > 2) {
				GuiManager.gui.SetToGrayscale (buyButton.gameObject, true);
				enableToLevelUp.SetActive (true);
			}
			else{
				enableToLevelUp.SetActive (false);
				GuiManager.gui.RemoveGrayscale (buyButton.gameObject, true);
			}
		}
		else{
			GuiManager.gui.SetToGrayscale (buyButton.gameObject, true);
		}

		levelTexts[skillIndex].text = guildSkillLevel.ToString ();
	}

	public void OnSkillUp (){

		Dictionary <string, string> parameters = new Dictionary<string, string> ();
		parameters.Add ("id", StaticData.MyGuild.id.ToString ());

		string url = string.Empty;
		// The endpoint follows the tab index, and the guild id is the only parameter.
		switch (currentSkill) {
		case 0:
			url = "guilds/social_skill_up.json";
			break;
		case 1:
			url = "guilds/members_skill_up.json";
			break;
		case 2:
			url = "guilds/support_skill_up.json";
			break;
		default:
			break;
		}

		ApiService.instance.Call (url, parameters, OnLevelUpCallback, true);
	}

	private void OnLevelUpCallback (string response){

		var data = Json.Deserialize (response) as Dictionary<string, object>;
		if (data.ContainsKey ("error")) {
			GuiManager.gui.ShowErrorDialogWindow (data ["error"].ToString (), null, "error_ok");
			return;
		}

		// The whole guild record is replaced from the response before redrawing, so costs and
		// levels reflect the server's values.
		StaticData.MyGuild = StaticData.parseGuildData (data);
		OnSkillItemClicked (currentSkill);

		guildWealthText.UpdateNumber (StaticData.MyGuild.wealth, 1f, string.Empty, string.Empty);
		guildWorkersText.UpdateNumber (StaticData.MyGuild.workers, 1f, string.Empty, string.Empty);
		guildGemsText.UpdateNumber (StaticData.MyGuild.gems, 1f, string.Empty, string.Empty);
	}
}
