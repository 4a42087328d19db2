/*
 * Radial panel for a wonder building: Populate only shows it, and the upgrade button opens the
 * wonders window for that building.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadialOverlayWonders : MonoBehaviour {

	RadialOverlay ParentInstance;
	Animator AnimationControler;

	void Awake() {
		ParentInstance = transform.parent.GetComponent<RadialOverlay>();
		AnimationControler = GetComponent<Animator>();
		AnimationControler.speed = 2.5f;
	}

	public void Populate() {
		Show();
	}

	public void Show() {
		if (!gameObject.activeSelf) {
			this.gameObject.SetActive(true);
		}
	}

	public void Hide() {
		if (gameObject.activeSelf) {
			if (gameObject.activeInHierarchy)
				AnimationControler.SetBool("Visible", false);
			else
				AnimationHideDone();
		} 
	}

	public void AnimationHideDone() {
		this.gameObject.SetActive(false);
		ParentInstance.SubAnimationDone();
	}

	public void OnUpgradeClick() {
		VillageSounds.instance.PlayTap();
		GuiManager.gui.OpenWindow(12);
		// as yields null for any other window type, so window 12 has to be the wonders window; the
		// parent overlay's building is shown for the player's own castle.
		var window = GuiManager.gui.currentWindow as WondersWindowScript;
		window.PopulateWonder(ParentInstance.buildingId, StaticData.MyCastle.id);
		Hide();
	}
}
