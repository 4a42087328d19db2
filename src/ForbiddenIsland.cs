/*
 * Plays the travel-not-possible sound 0.1 seconds after opening; closing does nothing extra.
 */
using UnityEngine;

public class ForbiddenIsland : WindowScript {

	public override void PopulateWindow() {
		CampaignSounds.instance.PlayWithDelay (CampaignSounds.instance.TravelNotPossiblePopupOpens, 0.1f);
	}

	public override void OnCloseCallback() {
	}
}
