/*
 * Runs the window shown while visiting another player's village, which switches between a support
 * view and an offense view where units are placed and an attack is started. PopulateWindow resets
 * to support mode, and OnBadActClick and OnGoodActClick flip OffenseMode before repopulating the
 * header and footer, so PopulateFooter's branches depend on that flag being set first.
 * PopulateFooter starts two countdowns that FixedUpdate ticks: the support cooldown, which reloads
 * the same neighbor at zero, and the target's shield, which decides the attack button again at
 * zero. Going home, moving to another neighbor and starting a battle each run as coroutines behind
 * a cloud transition.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SocialInteractionWindow : WindowScript {
	public Text txtPlayerName;
	public Text txtPopulation;
	public GameObject offenseHeader;
	public GameObject btnNext;
	public GameObject btnPrevious;
	
	public GameObject btnHealAll;
	public GameObject btnRecallAll;
	
	public GameObject timeHolder;
	public Text txtTimeLeft;
	/// <summary>
	/// Whole seconds until the next support action; FixedUpdate takes one off each time
	/// secondsCounter gathers a full second.
	/// </summary>
	int timeLeft;
	float secondsCounter;
	
	public TextureDownloader playerAvatarDownloader;
	public Text txtAttackPrice;

	public Animator footerAnimator;
	public Animator headerAnimator;

	public Button btnBadAct;
	public GameObject shieldImage;
	int shieldTimeLeft;
	float shieldSecondsCounter;
	public Text txtShieldTimer;
	
	public Transform UnitsHolder;
	/// <summary>
	/// Keyed by UnitId, so iterating in PopulateFooter follows ascending ids; Add throws if two
	/// children share an id.
	/// </summary>
	public SortedDictionary<int, UnitItem> Units;

	/// <summary>
	/// False in the support view and true after OnBadActClick; it picks which side recall and heal
	/// act on and whether the footer keeps the timer's parent visible.
	/// </summary>
	private bool OffenseMode;

	/// <summary>
	/// NextPlayer cycles through these keys when neighborCategory is not 0, reading playerName and
	/// playerAvatarURL from the values.
	/// </summary>
	public Dictionary<int, SocialItem> socialNeighbours = new Dictionary<int, SocialItem>();
	
	void Awake () {
		Units = new SortedDictionary<int, UnitItem>();
		// GetComponentsInChildren without arguments skips inactive children, so only units active
		// at Awake are registered.
		UnitItem[] UnitComponents = UnitsHolder.GetComponentsInChildren<UnitItem>();
		foreach (UnitItem Unit in UnitComponents) {
			Unit.SocialInstance = this;
			Unit.isOffense = true;
			Units.Add(Unit.UnitId, Unit);
		}
	}
	
	public override void PopulateWindow() {
		GuiManager.gui.blackOverlay.SetActive(false);
		BottomButtonsManager.instance.HideAll ();
		// Cleared before population so PopulateFooter hides the timer's parent when no cooldown
		// runs; OnGoodActClick then populates header and footer a second time in the same mode.
		OffenseMode = false;
		PopulateHeader();
		PopulateFooter();
		OnGoodActClick();
	}
	public void PopulateHeader() {
		// A negative category hides cycling; NextPlayer cycles StaticData.Neighbors for category 0
		// and socialNeighbours otherwise.
		if (Village.instance.neighborCategory < 0) {
			btnNext.SetActive (false);
			btnPrevious.SetActive (false);
		} else {
			btnNext.SetActive (true);
			btnPrevious.SetActive (true);
		}

		// Shown as used over limit, for example "12/40".
		txtPopulation.text = StaticData.MyCastle.offense_army_limit_used + "/" + StaticData.MyCastle.offense_army_limit;
		// With an empty link the downloader is not called and keeps whatever it showed before.
		if (!string.IsNullOrEmpty(Village.instance.neighborInfo.avatarLink)) {
			playerAvatarDownloader.Populate(Village.instance.neighborInfo.avatarLink, false);
		}

		txtPlayerName.text = Village.instance.neighborName;
	}
	public void PopulateFooter() {
		// Without an attack price the label keeps its previous text.
		if (StaticData.MyCastle.attack_price != null) {
			txtAttackPrice.text = StaticData.NumberFormat(StaticData.MyCastle.attack_price.Workers);
		}
		
		if (Village.instance.nextSupportAction > ServerTime.GetTime()) {
			// Both values are server times in seconds: nextSupportAction 1000 and now 940 give
			// timeLeft 60, shown through SecToTime.
			timeLeft = Village.instance.nextSupportAction - ServerTime.GetTime();
			timeHolder.transform.parent.gameObject.SetActive(true);
			timeHolder.SetActive(true);
			txtTimeLeft.text = StaticData.SecToTime(timeLeft);
		}
		else {
			timeHolder.SetActive(false);
			// In offense mode the parent stays visible; OnBadActClick also turns it on after this
			// call.
			if (!OffenseMode) {
				timeHolder.transform.parent.gameObject.SetActive(false);
			}
		}
		
		if (OffenseMode) {
			foreach (UnitItem item in Units.Values) {
				item.isOffense=true;
				item.Populate();
			}
		}
		
		//attack button
		if (Village.instance.neighborCategory > 0) {
			// interactable only greys the button out; whether it is shown at all is decided below
			// by enabled and its Image.
			btnBadAct.interactable = false;
			GuiManager.gui.SetToGrayscale(btnBadAct.gameObject, true);
		} else {
			btnBadAct.interactable = true;
			GuiManager.gui.RemoveGrayscale(btnBadAct.gameObject, true);
		}
		
		// A shield hides the attack button entirely; FixedUpdate shows it again, if the target
		// may be attacked, when shieldTimeLeft ticks to zero.
		if (Village.instance.lockedUntil > ServerTime.GetTime()) {
			shieldTimeLeft = Village.instance.lockedUntil - ServerTime.GetTime();
			shieldImage.SetActive(true);
			txtShieldTimer.text = StaticData.SecToTime(shieldTimeLeft);
			btnBadAct.enabled = false;
			btnBadAct.GetComponent<Image>().enabled = false;
		}
		else {
			// Zero stops any shield countdown FixedUpdate was still running.
			shieldTimeLeft = 0;
			shieldImage.SetActive(false);
			
			// Same guild or canIAttack false hides the button; FixedUpdate negates this same
			// condition at shield expiry, so both need to stay in step.
			if ((StaticData.MyGuild != null && Village.instance.neighborInfo.guildId == StaticData.MyGuild.id) || !Village.instance.canIAttack) {
				btnBadAct.enabled = false;
				btnBadAct.GetComponent<Image>().enabled = false;
			}
			else {
				btnBadAct.enabled = true;
				btnBadAct.GetComponent<Image>().enabled = true;
				
			}
		}
	}

	/// <summary>
	/// Recall appears when any unit is on offense, heal only when an offense unit has damage above
	/// 0; the loop stops at the first damaged one because both flags are then true.
	/// </summary>
	public void PopulateUnitsButtons() {
		bool anyOnOffense = false;
		bool anyDamageOnOffense = false;
				
		foreach (var unit in StaticData.MyCastleUnits.Values) {
			if (unit.place == "offense") {
				anyOnOffense = true;
				if (unit.damage > 0f) {
					anyDamageOnOffense = true;
					break;
				}
			}
		}
		
		btnRecallAll.SetActive (anyOnOffense);		// Shows/Hides the recall all button
		btnHealAll.SetActive (anyDamageOnOffense);	// Shows/Hides the heal all button
	}

	/// <summary>
	/// Each counter is reset to 0 instead of reduced by one, so the part past a second is dropped
	/// and a countdown can run slightly slower than real time.
	/// </summary>
	void FixedUpdate() {
		if (timeLeft > 0) {
			secondsCounter+= Time.deltaTime;
			if (secondsCounter>=1) {
				secondsCounter=0;
				timeLeft--;
				txtTimeLeft.text = StaticData.SecToTime(timeLeft);
			}
			// Reached once, right after the decrement to zero; timeLeft then stays 0 until
			// PopulateFooter sets it again.
			if (timeLeft == 0) {
				Village.instance.ShowNeighbor(Village.instance.neighborId, Village.instance.neighborName, Village.instance.neighborCategory);
			}
		}
		
		if (shieldTimeLeft > 0) {
			shieldSecondsCounter+= Time.deltaTime;
			if (shieldSecondsCounter>=1) {
				shieldSecondsCounter=0;
				shieldTimeLeft--;
				txtShieldTimer.text = StaticData.SecToTime(shieldTimeLeft);
			}
			if (shieldTimeLeft == 0) {
				shieldImage.SetActive(false);
				// Negation of the hide condition in PopulateFooter, so expiry shows the button
				// only if an unshielded target would show it.
				bool attackAllowed = !((StaticData.MyGuild != null && Village.instance.neighborInfo.guildId == StaticData.MyGuild.id) || !Village.instance.canIAttack);
				btnBadAct.enabled = attackAllowed;
				btnBadAct.GetComponent<Image>().enabled = attackAllowed;
			}
		}
	}
	
	public void OnHomeClick() {
		StartCoroutine(GoHome());
	}
	
	/// <summary>
	/// The 0.6 second wait matches the zoom-in under the clouds; the view is switched to the own
	/// castle while hidden, then the clouds lift and the camera zooms out over the village.
	/// </summary>
	IEnumerator GoHome() {
		CloudsManager.Clouds.Show();
		CameraScript.instance.ZoomOnPosition(CameraScript.instance.attachedCamera.transform.position, CameraScript.instance.minZoom, CameraScript.instance.attachedCamera.orthographicSize, 0.6f);
		yield return new WaitForSeconds(0.6f);
		Village.instance.setMode(Mode.View);
		BottomButtonsManager.instance.HideUnits();
		BottomButtonsManager.instance.CheckForCollectButton();
		GridManager.instance.HideAllGrids();
		Village.instance.RepositionOffense();
		OnCloseClick();
		Village.instance.isOffenseMirrored = false;
		Village.instance.ShowMyCastle();
		CloudsManager.Clouds.Hide();
		CameraScript.instance.ZoomOnPosition(Village.instance.CameraOverVillagePosition(), CameraScript.instance.defaultZoom, CameraScript.instance.minZoom, 0.6f);
	}
	
	public void OnNextPrevPlayerClick(int offset) {
		// While a transition runs, further clicks are ignored; NextPlayer clears the handle at its
		// end.
		if (nextPlayerRoutine != null)
			return;
		nextPlayerRoutine = StartCoroutine(NextPlayer(offset));
	}
	private Coroutine nextPlayerRoutine = null;
	/// <summary>
	/// Builds the id list in dictionary key order and finds the current neighbor in it; if absent,
	/// myPosition stays 0.
	/// </summary>
	IEnumerator NextPlayer(int offset) {
		CloudsManager.Clouds.Show();
		CameraScript.instance.ZoomOnPosition(CameraScript.instance.attachedCamera.transform.position, CameraScript.instance.minZoom, CameraScript.instance.attachedCamera.orthographicSize, 0.6f);
		yield return new WaitForEndOfFrame();
		List<int> PlayerIds = new List<int>();
		int myPosition = 0;
		
		if (Village.instance.neighborCategory == 0) {
			foreach (int player_id in StaticData.Neighbors.Keys) {
				PlayerIds.Add(player_id);
				if (Village.instance.neighborId == player_id) {
					myPosition=PlayerIds.Count-1;
				}
			}
		}
		else {
			foreach (int player_id in socialNeighbours.Keys) {
				PlayerIds.Add(player_id);
				if (Village.instance.neighborId == player_id) {
					myPosition=PlayerIds.Count-1;
				}
			}
		}
		
		// Going past either end jumps to the other end instead of wrapping by the offset: with 5
		// players, position 4 plus 1 gives 0, position 0 minus 1 gives 4, and position 3 plus 2
		// also gives 0.
		if (myPosition+offset >= PlayerIds.Count) {
			myPosition = 0;
		}
		else if (myPosition+offset < 0) {
			myPosition = PlayerIds.Count-1;
		}
		else {
			myPosition+=offset;
		}
		yield return new WaitForSeconds(0.5f);
		
		if (Village.instance.neighborCategory == 0) {
			Village.instance.ShowNeighbor(PlayerIds[myPosition], StaticData.Neighbors[PlayerIds[myPosition]].user, 0);
			playerAvatarDownloader.Populate(StaticData.Neighbors[PlayerIds[myPosition]].avatarLink, false);
		}
		else {
			// Any non-zero category is shown again as category 1.
			Village.instance.ShowNeighbor(PlayerIds[myPosition], socialNeighbours[PlayerIds[myPosition]].playerName, 1);
			playerAvatarDownloader.Populate(socialNeighbours[PlayerIds[myPosition]].playerAvatarURL, false);
		}
		nextPlayerRoutine = null;
	}

	/// <summary>
	/// Enters offense: camera over the left side, MoveOffense mode, taps no longer support, and
	/// header and footer repopulated with OffenseMode true so the footer refreshes every unit.
	/// </summary>
	public void OnBadActClick() {
		OffenseMode = true;
		footerAnimator.SetBool("FullFooter", true);
		headerAnimator.SetBool("Visible", true);
		Village.instance.SetCameraOverOffense(OffenseSide.Left, false, 10f);
		GridManager.instance.HideAllGrids();

		Village.instance.setMode(Mode.MoveOffense);
		Village.instance.supportOnTap = false;
		HideBuildingIcons();

		PopulateUnitsButtons();
		PopulateHeader();
		PopulateFooter(); // check for support reloading
		
		if (UnitsSounds.instance!=null) {
			UnitsSounds.instance.Play(UnitsSounds.instance.BadAct);
		}
		timeHolder.transform.parent.gameObject.SetActive(true);
	}

	public void OnRecallAllClick() {
		GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("social_menu_recall_confirm"), OnRecallConfirmed, null, "confirm_ok", "confirm_cancel");
	}

	/// <summary>
	/// Units are recalled only in offense mode, but the recall button is hidden either way.
	/// </summary>
	public void OnRecallConfirmed() {
		foreach (int unitId in StaticData.MyCastleUnits.Keys) {
			if (StaticData.MyCastleUnits[unitId].place == "offense") {
				if (OffenseMode) {
					Village.instance.RecallUnit(unitId);
				}
			}
		}
		
		btnRecallAll.SetActive(false);
	}
	
	public void OnHealAll() {
		GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("social_menu_healall_confirm"), OnHealAllConfirmed, null, "confirm_ok", "confirm_cancel");
		// Fills the just-opened dialog with the side the heal applies to.
		Village.instance.UpdateHealAllConfirmWindow(OffenseMode ? "offense" : "defense");
	}

	/// <summary>
	/// Sums healPointsReq over units on the current side: offense units needing 30 and 50 against
	/// 60 healing points opens the inventory in healing mode, while 100 points heals them and hides
	/// the button.
	/// </summary>
	public void OnHealAllConfirmed() {
		int totalPointsNeeded = 0;

		foreach (int unitId in StaticData.MyCastleUnits.Keys) {
			if ((StaticData.MyCastleUnits[unitId].place == "offense" && OffenseMode)
			    || (StaticData.MyCastleUnits[unitId].place == "defense" && !OffenseMode)) {
				totalPointsNeeded += StaticData.MyCastleUnits[unitId].healPointsReq;
			}
		}

		if (StaticData.MyCastle.healing_points < totalPointsNeeded) {
			InventoryWindowScript.isHealingUnits = true;
			GuiManager.gui.ShowInventoryWindow();
		} else {
			Village.instance.HealAllUnits(OffenseMode ? "offense" : "defense");
			btnHealAll.SetActive(false);
		}
	}
	
	/// <summary>
	/// The flag is passed to the battle in StartBattle and reset in GoHome.
	/// </summary>
	public void OnMirrorOffense() {
		if (Village.instance.isOffenseMirrored) {
			Village.instance.isOffenseMirrored = false;
		}
		else {
			Village.instance.isOffenseMirrored = true;
		}
	}
	
	public void PlaceOffenseUnit(int UnitId) {
		// Placement always uses the left side, and the recall button is shown straight away.
		Village.instance.NewOffenseUnitPlace(UnitId, OffenseSide.Left);
		btnRecallAll.SetActive(true);
		if (UnitsSounds.instance!=null) {
			UnitsSounds.instance.Play(UnitsSounds.instance.MilitaryTap);
		}
	}
	
	public void OnAttackClick() {
		// Only while the player's own lock time is in the future is a confirmation asked; both
		// paths end in OnAttackConfirm.
		if (StaticData.MyCastle.lockedUntil != 0 && StaticData.MyCastle.lockedUntil > ServerTime.GetTime()) {
			GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("shield_attack_confirmation"), OnAttackConfirm, null, "confirm_ok", "confirm_cancel");
			return;
		}
		OnAttackConfirm();
	}

	/// <summary>
	/// Needs enough workers for the attack price, when one exists, and at least one unit on
	/// offense; otherwise an error dialog is shown.
	/// </summary>
	private void OnAttackConfirm() {
		if (StaticData.MyCastle.attack_price != null && StaticData.MyCastle.workers < StaticData.MyCastle.attack_price.Workers) {
			GuiManager.gui.ShowErrorDialogWindow (Translations.Translate("social_menu_no_workers"), null, "error_ok");
			return;
		}
		int unitCounter = 0;
		foreach (int unitId in StaticData.MyCastleUnits.Keys) {
			if (StaticData.MyCastleUnits[unitId].place == "offense") {
				unitCounter++;
			}
		}
		if (unitCounter > 0) {
			if (UnitsSounds.instance!=null) {
				UnitsSounds.instance.Play(UnitsSounds.instance.StartAttack);
			}
			GuiManager.gui.CloseActiveWindow(false);
			// Run on Village because this window has just been closed, so the coroutine does not
			// depend on this object.
			Village.instance.StartCoroutine(StartBattle());
		}
		else {
			GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("social_menu_no_army_to_attack_with"), null, "error_ok");
			return;
		}
	}
	
	IEnumerator StartBattle() {
		CloudsManager.Clouds.Show();
		CameraScript.instance.ZoomOnPosition(CameraScript.instance.attachedCamera.transform.position, CameraScript.instance.minZoom, CameraScript.instance.attachedCamera.orthographicSize, 0.6f);
		yield return new WaitForEndOfFrame();
		// Starts the battle only after the cloud animation has finished.
		while (CloudsManager.Clouds.isPlaying) {
			yield return new WaitForEndOfFrame();
		}
		Battles.instance.StartBattleWith(Village.instance.neighborId, Village.instance.isOffenseMirrored);
	}
		
	/// <summary>
	/// Returns to the support view: neighbor mode, camera over the village, and taps on buildings
	/// perform support.
	/// </summary>
	public void OnGoodActClick() {
		OffenseMode = false;
		footerAnimator.SetBool("FullFooter", false);
		headerAnimator.SetBool("Visible", false);
		Village.instance.setMode(Mode.Neighbor);
		Village.instance.SetCameraOverVillage();
		GridManager.instance.HideAllGrids();
		HideBuildingIcons();
		BottomButtonsManager.instance.HideAll();
		PopulateHeader();
		PopulateFooter();

		foreach (NeighborBuilding building in StaticData.NeighborBuildings.Values) {
			// Shown after HideBuildingIcons so only the clean icons remain.
			building.NeighborBuildingOnScreenScript.PopulateCleanIcon();
		}
		
		Village.instance.supportOnTap = true;
		
		// Sfx
		if (UnitsSounds.instance!=null) {
			UnitsSounds.instance.Play(UnitsSounds.instance.GoodAct);
		}
		
		// The parent follows timeHolder, which PopulateFooter turned on only when a support
		// cooldown is running.
		if (!timeHolder.activeSelf) {
			timeHolder.transform.parent.gameObject.SetActive(false);
		} else {
			timeHolder.transform.parent.gameObject.SetActive(true);
		}
	}
	
	public void HideBuildingIcons() {
		foreach (NeighborBuilding neighborBuilding in StaticData.NeighborBuildings.Values) {
			neighborBuilding.NeighborBuildingOnScreenScript.HideIcon();
		}
	}

	public void OnProfileClicked() {
		GuiManager.gui.ShowProfileWindow(Village.instance.neighborId);
	}
}
