/*
 * Shows one SocialItem as a card with name, avatar, era, two countdowns and buttons that depend on
 * its category, and turns clicks into navigation. Populate copies what it needs from the item and
 * starts the countdowns, which FixedUpdate then ticks once a second. It also writes the avatar URL
 * back into StaticData.Neighbors and sets alreadyShown on the item, so the scale-in plays once per
 * item. A click opens the neighbor's village, SOS opens the camp for a sub-region, and delete
 * sends a friendship update and asks the window to remove the item.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class SocialItemScript : MonoBehaviour {
	public RawImage avatarImage;
	public Text playerNamelbl;
	public Image eraImage;

	public Text txtCooldownLabel;
	public Image actionCooldownProgress;

	public Text txtAttackCooldown;
	public Image attackCooldownProgress;

	public GameObject sosButton;
	public GameObject deleteButton;
	public ScaleInScript scaleInScript;
	
	public SocialWindowScript socialWindowScript;
	public int category;
	SocialItem item;
	
	int sosSubregionId;
	int nextActionTimeLeft;
	float actionSecondsCounter;
	int lockedTimeLeft;
	float attackSecondsCounter;
	
	public void Populate(SocialItem socialItem, SocialWindowScript socialWindow) {
		item = socialItem;
		socialWindowScript = socialWindow;
		playerNamelbl.text = item.playerName;
		category = item.itemCategory;
		sosSubregionId = item.sosSubRegionId;

		if (item.nextActionCooldown > ServerTime.GetTime()) {
			nextActionTimeLeft = item.nextActionCooldown - ServerTime.GetTime();
			actionCooldownProgress.transform.parent.gameObject.SetActive (true);
			// Fill is the remaining share of one day: 43200 seconds left gives 0.5; FixedUpdate
			// updates only the text afterwards.
			actionCooldownProgress.fillAmount = (float)nextActionTimeLeft / (60f * 60f * 24f);
			txtCooldownLabel.text = StaticData.SecToTime(nextActionTimeLeft);
		}
		else {
			actionCooldownProgress.transform.parent.gameObject.SetActive (false);
		}
		
		// A lock time of 0 means no lock; the attack fill stays at 0 and only the text counts
		// down.
		if (item.lockedUntil != 0 && item.lockedUntil > ServerTime.GetTime()) {
			lockedTimeLeft = item.lockedUntil - ServerTime.GetTime();
			attackCooldownProgress.transform.parent.gameObject.SetActive(true);
			attackCooldownProgress.fillAmount = 0;
			txtAttackCooldown.text = StaticData.SecToTime(lockedTimeLeft);
		}
		else {
			attackCooldownProgress.transform.parent.gameObject.SetActive(false);
		}
		
		// Any category other than 0, 1 or 2 leaves both buttons as they were.
		switch (item.itemCategory) {
		case 0: //from index
			sosButton.SetActive (false);
			deleteButton.SetActive (false);
		break;
		case 1: //in winter or droughts or SOS
			deleteButton.SetActive (false);
			// SOS is offered only when the entry carries a non-zero sub-region id.
			if (item.sosSubRegionId == 0) {
				sosButton.SetActive (false);
			}
			else {
				sosButton.SetActive(true);
			}
		break;
		case 2: //friend neighbors
			sosButton.SetActive (false);
			deleteButton.SetActive(true);
		break;
		}

		//load avatar
		ApiService.instance.DownloadTexture (item.playerAvatarURL, AvatarCallback);

		//update in inmediate list proovider
		if (StaticData.Neighbors.ContainsKey(item.playerId)) {
			// NextPlayer in SocialInteractionWindow reads this link when moving between category 0
			// neighbors.
			StaticData.Neighbors[item.playerId].avatarLink = item.playerAvatarURL;
		}

		//show era
		if (item.age>0) {
			eraImage.sprite = EraImages.GetSmallAge(item.age);
		}
		
		if (!item.alreadyShown) {
			scaleInScript.StartScaleIn();
			item.alreadyShown = true;
		}
	}
	
	void AvatarCallback(Texture2D avatarTx, string error) {
		// Errors are ignored; a texture is applied only when one arrived and the image is set.
		if (avatarTx != null && avatarImage != null) {
			avatarImage.texture = avatarTx;
		}
	}
	
	public void OnDeleteItem() {
		Dictionary<string, string> form = new Dictionary<string, string>();
		form.Add("player_id", item.playerId.ToString());		
	        // No callback is passed, so the item is removed without waiting for the reply.
	        ApiService.instance.Call("friendships/update.json", form, null);	
		socialWindowScript.RemoveFriend(item);
	}
	
	/// <summary>
	/// Leaves the SOS flag and sub-region id in StaticData for the camp view to use.
	/// </summary>
	public void OnSOSClicked() {
		StaticData.isSOSCampaignAttack = true;
		StaticData.AttackCampaignSubRegion = new TransferCampaignSubRegion();
		StaticData.AttackCampaignSubRegion.buyId = sosSubregionId;
		Village.instance.ShowCamp();
	}
	
	public void OnItemClicked() {
		StartCoroutine(ItemClick());
	}

	IEnumerator ItemClick() {
		CloudsManager.Clouds.Show();
		CameraScript.instance.ZoomOnPosition(CameraScript.instance.attachedCamera.transform.position, CameraScript.instance.minZoom, CameraScript.instance.attachedCamera.orthographicSize, 0.6f);
		yield return new WaitForSeconds(0.6f);
		
		// The name comes from the label that Populate filled.
		Village.instance.ShowNeighbor(item.playerId, playerNamelbl.text, category);
		SocialInteractionWindow socialInteractionWindow;
		socialInteractionWindow = GuiManager.gui.currentWindow as SocialInteractionWindow;
		// If the interaction window is already open, the social window is closed over it;
		// otherwise window 6 is opened.
		if (socialInteractionWindow!=null) {
			GuiManager.gui.blackOverlay.SetActive(false);
			socialWindowScript.CloseWindow();
			socialWindowScript.OnCloseCallback();
		}
		else {
			GuiManager.gui.OpenWindow (6);
		}
	}
	
	/// <summary>
	/// Same one-second tick as in SocialInteractionWindow, with the fraction past each second
	/// dropped.
	/// </summary>
	void FixedUpdate() {
		if (nextActionTimeLeft > 0) {
			actionSecondsCounter+=Time.deltaTime;
			if (actionSecondsCounter>=1f) {
				actionSecondsCounter=0;
				nextActionTimeLeft--;
				txtCooldownLabel.text = StaticData.SecToTime(nextActionTimeLeft);
			}
			if (nextActionTimeLeft == 0) {
				actionCooldownProgress.transform.parent.gameObject.SetActive(false);
			}
		}
		if (lockedTimeLeft > 0) {
			attackSecondsCounter+=Time.deltaTime;
			if (attackSecondsCounter>=1f) {
				attackSecondsCounter=0;
				lockedTimeLeft--;
				txtAttackCooldown.text = StaticData.SecToTime(lockedTimeLeft);
			}
			if (lockedTimeLeft == 0) {
				attackCooldownProgress.transform.parent.gameObject.SetActive(false);
			}
		}
	}
}
