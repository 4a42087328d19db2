/*
 * Shows the camp popup: the buttons start at zero scale and grow in one by one after the
 * description is set. Attacking stores the clicked campaign sub-region as a non-SOS attack target,
 * closes the window and loads the Village scene.
 */
using UnityEngine;
using System.Collections;

public class CampWindow : WindowScript {

	public TextAnimation txtDescription;

	public ScaleInScript[] scaleInScripts;

	public override void PopulateWindow() {
		for (int i = 0; i < scaleInScripts.Length; i++) {
			scaleInScripts[i].transform.localScale = Vector3.zero;
		}

		txtDescription.Populate (Translations.Translate ("campaign_camp_description"));

		StartCoroutine(ScaleInItems());
	}
	
	IEnumerator ScaleInItems() {
		// The first button starts after 0.14 seconds, and each next one 0.08 seconds later.
		yield return new WaitForSeconds (0.06f);

		for (int i = 0; i < scaleInScripts.Length; i++) {
			yield return new WaitForSeconds (0.08f);
			scaleInScripts [i].StartScaleIn ();
		}
	}

	public void OnAttackClicked() {
		StaticData.isSOSCampaignAttack = false;
		StaticData.AttackCampaignSubRegion = new TransferCampaignSubRegion { 
			buyId = Campaign.instance.clickedSubRegion.buyId, 
			RegionId =  Campaign.instance.clickedSubRegion.RegionId
		};
		GuiManager.gui.CloseActiveWindow (force: true);
		GuiManager.gui.SwitchScene ("Village");
	}
}
