/*
 * Drives a guild events window with six selectable event tabs: selecting a tab shows that event's
 * details, its wealth and worker costs against the guild's stock, and whether the Activate button
 * is usable. State is read from StaticData.MyGuild, where ActiveEvent is 1-based (0 means no
 * event) while tab indices are 0-based. Activation, collecting points and status refreshes go
 * through ApiService, and each callback redraws the selected tab. FixedUpdate counts down the
 * active event, or, for event 5, advances the next-point progress bar. When ActiveEvent drops to
 * 0, FixedUpdate reloads the guild once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class EventsWindowScript : MonoBehaviour {

	/// <summary>
	/// Parallel per-tab arrays indexed 0..5; OnEventItemClicked walks exactly six entries, so each
	/// array needs at least six elements.
	/// </summary>
	public Transform[] eventItemsParents;
	public GameObject[] eventInfoParents;

	public RollingNumberEffect guildWorkersText;
	public RollingNumberEffect guildWealthText;
	public RollingNumberEffect guildGemsText;

	public Text costWealth, costWorkers;
	public Button activateButton;
	public Text activateButtonText;

	public Text eventName;
	public Text eventDurationValue;
	public Text unableToActivateText;
	public Text royalVisitBonusValue;
	public Text witcherBonusValue;

	public GameObject scientificProgressActiveState;
	public Text scientificProgressTimeToNextPoint;
	public Image scientificProgressImageSlider;
	public Text discoveryPointsAvailableText;
	public Button collectDPButton;

	public RawImage currentEventImage;
	public RawImage[] eventImages;

	/// <summary>
	/// Localised titles in tab order, built once on the first OnEnable and reused after that.
	/// </summary>
	private string[] eventTitles;
	private int availableDiscoveryPoints;
	private int remainingTimeUntilNextCollect;
	/// <summary>
	/// Share of the progress bar earned by points already accumulated, at 0.2 per point.
	/// </summary>
	private float baseFillAmount;
	/// <summary>
	/// Server time in seconds when the next discovery point is due; 0 means no countdown is
	/// running.
	/// </summary>
	private int endTimeSPevent;
	/// <summary>
	/// 0-based index of the selected tab; the matching ActiveEvent value is currentEvent + 1.
	/// </summary>
	private int currentEvent;
	/// <summary>
	/// Seconds left on the active event, or -1 when none is active; FixedUpdate uses -1 to detect
	/// that the event just ended.
	/// </summary>
	private float activeEventTimer;


	void OnEnable()
	{
		if (eventTitles == null)
		{
			string holyArtifact = Translations.Translate("guild_event_title_holyartifact");
			string royalVisit = Translations.Translate("guild_event_title_royalvisit");
			string witcher = Translations.Translate("guild_event_title_witcher");
			string royalBall = Translations.Translate("guild_event_title_royalball");
			string scientificProgress = Translations.Translate("guild_event_title_scietificprogress");
			string knightsTournament = Translations.Translate("guild_event_title_knightstournament");
			
			eventTitles = new string[6] { holyArtifact, royalVisit, witcher, royalBall, scientificProgress, knightsTournament };
		}
		// The bonus texts are formatted with fixed values, 100 and 20, not with values taken from
		// guild data.
		royalVisitBonusValue.text = string.Format(Translations.Translate("guild_event_bonus_royalvisit"), 100);
		witcherBonusValue.text = string.Format(Translations.Translate("guild_event_bonus_witcher"), 20);
		// Opening the window always resets the selection to the first tab.
		OnEventItemClicked(0);
		if (StaticData.MyGuild != null)
		{
			guildWealthText.UpdateNumber(StaticData.MyGuild.wealth, 1f, string.Empty, string.Empty);
			guildWorkersText.UpdateNumber(StaticData.MyGuild.workers, 1f, string.Empty, string.Empty);
			guildGemsText.UpdateNumber(StaticData.MyGuild.gems, 1f, string.Empty, string.Empty);
		}
		if (StaticData.MyGuild.ActiveEvent != 0)
		{
			// Remaining seconds come from server time, so a wrong local clock does not shift the
			// countdown.
			activeEventTimer = StaticData.MyGuild.currentEventEndTime - ServerTime.GetTime();
		}
		else
		{
			activeEventTimer = -1;
		}
	}

	public void OnEventItemClicked(int eventIndex)
	{
		for (int i = 0; i < 6; i++)
		{
			if (i == eventIndex)
			{
				currentEvent = eventIndex;
				SelectSkillItem(eventItemsParents[i]);
				eventInfoParents[i].SetActive(true);
				PopulateEventInformation(eventIndex);
			}
			else
			{
				DeselectItem(eventItemsParents[i]);
				eventInfoParents[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Selecting and deselecting each set the same four children in fixed index order, so the item
	/// prefab must keep that child order.
	/// </summary>
	private void SelectSkillItem(Transform item)
	{
		item.GetChild(0).gameObject.SetActive(true);
		item.GetChild(1).gameObject.SetActive(false);
		item.GetChild(2).gameObject.SetActive(true);
		item.GetChild(3).gameObject.SetActive(true);
	}

	private void DeselectItem(Transform item)
	{
		item.GetChild(0).gameObject.SetActive(false);
		item.GetChild(1).gameObject.SetActive(true);
		item.GetChild(2).gameObject.SetActive(true);
		item.GetChild(3).gameObject.SetActive(false);
	}

	private void SetVisibleBuyInfoSection(bool visible)
	{
		activateButton.gameObject.SetActive(visible);
		costWealth.gameObject.SetActive(visible);
		costWorkers.gameObject.SetActive(visible);
	}

	/// <summary>
	/// The selected tab falls into one of three states: it is the active event, another event is
	/// active, or no event is active. Only the last state lets canActivate enable the button.
	/// </summary>
	private void PopulateEventInformation(int eventIndex)
	{
		eventName.text = eventTitles[eventIndex];
		RawImage currentEvenImageTexture = eventImages[eventIndex];
		currentEventImage.uvRect = currentEvenImageTexture.uvRect;
		scientificProgressActiveState.SetActive(false);
		// The cost block is shown by default; only the active event 5 hides it again below.
		costWorkers.transform.parent.parent.gameObject.SetActive(true);
		bool noEventActive = false;
		if (StaticData.MyGuild.ActiveEvent != 0)
		{
			if (StaticData.MyGuild.ActiveEvent == eventIndex+1)
			{
				if (StaticData.MyGuild.ActiveEvent == 5)
				{
					// Local defaults of 100 seconds and one hour from now are set before the
					// request, and ScientificProgressCallback overwrites them from the reply.
					remainingTimeUntilNextCollect = 100;
					endTimeSPevent = ServerTime.GetTime()+3600;
					scientificProgressActiveState.SetActive(true);
					SetVisibleBuyInfoSection(false);
					costWorkers.transform.parent.parent.gameObject.SetActive(false);
					ApiService.instance.Call("guilds/event.json", null, ScientificProgressCallback, false);
				}
				else
				{
					activateButtonText.text = Translations.Translate("guild_event_activated");
					// Shows the time left on the running event instead of the 24 used for the
					// inactive case.
					eventDurationValue.text = StaticData.SecToTime(StaticData.MyGuild.currentEventEndTime - ServerTime.GetTime());
					unableToActivateText.gameObject.SetActive(false);
					SetVisibleBuyInfoSection(true);
				}
			}
			else
			{
				activateButtonText.text = Translations.Translate("guild_event_activate");
				eventDurationValue.text = string.Format(Translations.Translate("guild_event_duration_value"),24);
				unableToActivateText.gameObject.SetActive(true);
				unableToActivateText.text = Translations.Translate("guild_event_one_active");
				SetVisibleBuyInfoSection(true);
			}
		}
		else
		{
			activateButtonText.text = Translations.Translate("guild_event_activate");
			eventDurationValue.text = string.Format(Translations.Translate("guild_event_duration_value"), 24);
			unableToActivateText.gameObject.SetActive(false);
			noEventActive = true;
			SetVisibleBuyInfoSection(true);
		}
		
		bool canActivate = true;
		int wealthCost = 0;
		int workersCost = 0;
		// eventPrices is indexed by the 0-based tab index, not by the 1-based event id.
		wealthCost = StaticData.MyGuild.eventPrices[eventIndex].Wealth;
		workersCost = StaticData.MyGuild.eventPrices[eventIndex].Workers;

		// Builds "cost/owned" and colours it red when the guild has too little. For example, a
		// cost of 500 with 300 wealth gives a red "500/300" and clears canActivate.
		string textToModify = StaticData.NumberFormat(wealthCost, true) + "/" + StaticData.NumberFormat(StaticData.MyGuild.wealth, true);
		if (wealthCost > StaticData.MyGuild.wealth)
		{
			textToModify = "<color=red>" + textToModify + "</color>";
			canActivate = false;
		}
		costWealth.text = textToModify;

		textToModify = StaticData.NumberFormat(workersCost, true) + "/" + StaticData.NumberFormat(StaticData.MyGuild.workers, true);
		if (workersCost > StaticData.MyGuild.workers)
		{
			textToModify = "<color=red>" + textToModify + "</color>";
			canActivate = false;
		}
		costWorkers.text = textToModify;

		// Activation needs both costs covered, no event running and a guildRank of 2 or lower. A
		// higher rank number gets the restriction text instead.
		if (canActivate && noEventActive)
		{
			if (StaticData.Player.guildRank > 2)
			{
				activateButton.interactable = false;
				GuiManager.gui.SetToGrayscale(activateButton.gameObject, false);
				unableToActivateText.gameObject.SetActive(true);
				unableToActivateText.text = Translations.Translate("guild_event_activate_restriction");
			}
			else
			{
				activateButton.interactable = true;
				GuiManager.gui.RemoveGrayscale(activateButton.gameObject, false);
			}
		}
		else
		{
			activateButton.interactable = false;
			GuiManager.gui.SetToGrayscale(activateButton.gameObject, false);
		}
	}

	public void ScientificProgressCallback(string response)
	{
		// Handles the reply from guilds/event.json. A reply with an "error" key shows a dialog and
		// changes nothing else.
		var result = Json.Deserialize(response) as Dictionary<string, object>;

		if (result.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(result["error"].ToString(), null, "error_ok");
			return;
		}

		if (result.ContainsKey("info"))
		{
			var info = result["info"] as Dictionary<string, object>;
			if (info.ContainsKey("accumulated_points"))
			{
				availableDiscoveryPoints = int.Parse(info["accumulated_points"].ToString());
				// Five points fill the bar completely. For example, 2 points give a base of 0.4.
				baseFillAmount = availableDiscoveryPoints / 5f;
			}
			if (info.ContainsKey("next_point_available"))
			{
				endTimeSPevent = int.Parse(info["next_point_available"].ToString());
			}

			// With no pending point time, the bar is drawn full and the countdown text is cleared.
			if (endTimeSPevent == 0)
			{
				scientificProgressTimeToNextPoint.text = string.Empty;
				scientificProgressImageSlider.fillAmount = 1f;
			}
			else
			{
				remainingTimeUntilNextCollect = endTimeSPevent - ServerTime.GetTime();

				// The hour before the next point fills one more fifth of the bar. For example,
				// 1800 seconds left gives (1 - 0.5) * 0.2 = 0.1, so 2 points show 0.5.
				float extraFillAmount = (1f - remainingTimeUntilNextCollect / 3600f) * 0.2f;
				scientificProgressTimeToNextPoint.text = string.Format(Translations.Translate("guild_event_nextpoint"), StaticData.SecToTime(remainingTimeUntilNextCollect));
				scientificProgressImageSlider.fillAmount = baseFillAmount + extraFillAmount;
			}

			discoveryPointsAvailableText.text = availableDiscoveryPoints.ToString();

			if (availableDiscoveryPoints > 0)
			{
				collectDPButton.interactable = true;
				GuiManager.gui.RemoveGrayscale(collectDPButton.gameObject, true);
			}
			else
			{
				collectDPButton.interactable = false;
				GuiManager.gui.SetToGrayscale(collectDPButton.gameObject, true);
			}
		}
	}

	public void OnActivateEvent()
	{
		var dict = new Dictionary<string, string>();
		dict.Add("id", StaticData.MyGuild.id.ToString());
		// The server receives the 1-based event id of the selected tab.
		dict.Add("event_type", (currentEvent + 1).ToString());
		ApiService.instance.Call("guilds/activate_event.json", dict, OnActivateCallback, true);
	}

	public void OnCollectDiscoveryPoints()
	{
		ApiService.instance.Call("guilds/event_action.json?type=collect", null, OnCollectDiscoveryPointsCallback, true);
	}

	/// <summary>
	/// The collect reply is not read; event state is fetched again and redrawn by
	/// ScientificProgressCallback.
	/// </summary>
	private void OnCollectDiscoveryPointsCallback(string response)
	{
		ApiService.instance.Call("guilds/event.json", null, ScientificProgressCallback, false);
	}

	private void OnActivateCallback(string response)
	{
		var result = Json.Deserialize(response) as Dictionary<string, object>;

		if (result.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(result["error"].ToString(), null, "error_ok");
			return;
		}

		// Besides handling activation replies, this also handles the guild reload started by
		// FixedUpdate. Both replace the cached guild and redraw the header, tab and resource
		// counters.
		StaticData.MyGuild = StaticData.parseGuildData(result);
		HeaderManager.instance.Populate(true);
		if (WindowsSounds.instance)
		{
			WindowsSounds.instance.PlayKingdomEvent(currentEvent);
		}
		OnEventItemClicked(currentEvent);
		guildWealthText.UpdateNumber(StaticData.MyGuild.wealth, 1f, string.Empty, string.Empty);
		guildWorkersText.UpdateNumber(StaticData.MyGuild.workers, 1f, string.Empty, string.Empty);
		guildGemsText.UpdateNumber(StaticData.MyGuild.gems, 1f, string.Empty, string.Empty);
		// Restarts or clears the countdown from the new guild data, which keeps FixedUpdate's -1
		// check from firing again.
		activeEventTimer = StaticData.MyGuild.ActiveEvent != 0 ? StaticData.MyGuild.currentEventEndTime - ServerTime.GetTime() : -1;
	}

	private void FixedUpdate()
	{
		if (StaticData.MyGuild.ActiveEvent == 0)
		{
			// A timer still above -1 while ActiveEvent is 0 means the event just ended. The guild
			// is reloaded once, and the timer is set to -1 so the request is not repeated every
			// step.
			if (activeEventTimer != -1f)
			{
				ApiService.instance.Call(string.Format("guilds/{0}.json", StaticData.Player.guildId), null, OnActivateCallback, false);
				activeEventTimer = -1f;
			}
			return;
		}
		// Countdowns only update while the active event's own tab is selected.
		if( (currentEvent + 1) != StaticData.MyGuild.ActiveEvent)
		{
			return;
		}
		if(StaticData.MyGuild.ActiveEvent == 5)
		{
			if(endTimeSPevent == 0)
			{
				return;
			}
			remainingTimeUntilNextCollect = endTimeSPevent - ServerTime.GetTime();
			// Once the due time passes, guilds/event.json is requested again on every fixed step
			// until a reply changes endTimeSPevent.
			if (remainingTimeUntilNextCollect <= 0)
			{
				ApiService.instance.Call("guilds/event.json", null, ScientificProgressCallback, false);
			}
			else
			{
				float extraFillAmount = (1f - remainingTimeUntilNextCollect / 3600f) * 0.2f;
				scientificProgressTimeToNextPoint.text = string.Format(Translations.Translate("guild_event_nextpoint"), StaticData.SecToTime(remainingTimeUntilNextCollect));
				scientificProgressImageSlider.fillAmount = baseFillAmount + extraFillAmount;
			}
		}
		else
		{
			// Counts down by the fixed step in local time, rounded to whole seconds for display.
			activeEventTimer -= Time.fixedDeltaTime;			
			eventDurationValue.text = StaticData.SecToTime(Mathf.RoundToInt(activeEventTimer));
		}
	}
}
