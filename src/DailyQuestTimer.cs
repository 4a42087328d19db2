/*
 * Counts down to the end of the day of the last daily quest reset, then asks the server for the
 * quest list once. The reply handler parses the data and calls Start again, which re-arms the
 * countdown from the new reset value. It then refreshes either the daily quest panel or the
 * header.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

public class DailyQuestTimer : MonoBehaviour {

	private float 	timeLeft;
	private bool 	isRunning;

	public QuestsWindow questWindow;
	
	void Start () {
		// Date drops the time of day, so adding 23:59:59 gives the last second of the reset day.
		DateTime timeDaily = StaticData.UnixToDateTime (StaticData.DailyQuestLastReset).Date.AddHours (23).AddMinutes(59).AddSeconds(59);
		int unixTimestampDaily = (int)StaticData.ToUnixTime(timeDaily);

		timeLeft = unixTimestampDaily - ServerTime.GetTime ();
		// With no quest window or a reset value of zero, the timer never runs.
		isRunning = (questWindow != null && StaticData.DailyQuestLastReset != 0);
	}
	
	void FixedUpdate () {
		if (!isRunning)
			return;
		
		if (timeLeft > 0) {
			// Ticks down in fixed steps; the label only updates while the daily panel is visible.
			timeLeft = timeLeft - Time.fixedDeltaTime;
			if(questWindow.dailyQuests.activeInHierarchy) {
				questWindow.timeLeftDailyQuest.text = StaticData.SecToTime ((int)timeLeft, false);
			}
		} else {
			//Get daily quests for today, once; the reply sets the timer again
			isRunning = false;
			ApiService.instance.Call ("players/quests/list/normal.json", null, OnQuestsRequestDone, false);
		}
	}

	public void OnQuestsRequestDone(string response)
	{
		var N = Json.Deserialize(response) as Dictionary<string, object>;

		// On an error reply the timer stays stopped, since only the re-run of Start restarts it.
		if (N.ContainsKey ("error")) {
			GuiManager.gui.ShowErrorDialogWindow (N ["error"].ToString (), null, "error_ok");
			return;
		}

		StaticData.ParseJsonData(N, true);
		Start();
		
		//If daily quests are not shown in the Quest window, update header instead
		if(questWindow.dailyQuests.activeInHierarchy) {
			questWindow.PopulateDailyQuests ();

		} else {
			HeaderManager.instance.Populate(true);
		}
	}
}
