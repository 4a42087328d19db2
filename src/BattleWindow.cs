using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;

/// <summary>
/// Battle screen. It shows the live progress header, timer, speed button and earned stars during
/// the fight, and then plays an animated report driven by Battles.instance.Report.
/// </summary>
public class BattleWindow : WindowScript {

	//Battle progress header filling
	public Image AttackerProgress;
	public Image AttackerProgressBackground;
	public Image DefenderProgress;
	public Image DefenderProgressBackground;
	private float AttackerArmy;
	private float DefenderArmy;

	//Battle progress texts
	public Text
	txtRibon,
	AttackerUsername, DefenderUsername,
	AttackerGuildName, DefenderGuildName,
	AttackerProgressText, DefenderProgressText,
	BattleTimer;

	//Statys text and its parent Middle
	public TextAnimation StatusText;

	//Progress and report avatars
	public RawImage AttackerAvatar;
	public RawImage DefenderAvatar;

	//Parent GameObjects
	public GameObject Header;
	public GameObject Footer;
	public GameObject Middle;
	public GameObject Victory;
	public GameObject Defeat;

	//Alliance banners
	public GameObject allianceAttacker;
	public GameObject allianceDefender;

	public GameObject BattleProgress;
	public GameObject blackBackground;

	//Report header
	public GameObject btnCloseReport;
	public TextAnimation reportHeaderAttackTxt;
	public TextAnimation reportHeaderDefenderTxt;

	public CanvasGroup reportAttackerInfoGroup;
	public CanvasGroup reportDefenderInfoGroup;
	public CanvasGroup reportProgressGroup;

	//Progress Header Banners
	public GameObject attackerBanner;
	public Text txtHeadAttackerGuildName;
	public Text txtHeadAttackerName;
	public GameObject defenderBanner;
	public Text txtHeadDefenderGuildName;
	public Text txtHeadDefenderName;

	public Text
	txtAvailableWorkers, txtAvailableWealth,
	txtLootedWorkers, txtLootedWealth,
	txtBtnSpeed;

	//Collected resources
	public ResourceItem[] resItems;
	public RollingNumberEffect[] resItemsText;
	public ScaleInScript[] resItemsScale;

	//Battle stars
	public Image[] stars;
	public Text starNameText;
	public AnimateAlphaScript starNameAlphaTween;

	//Report buttons
	public GameObject txtSaveReport;
	public GameObject boxSaveReport;
	public GameObject SaveReportTick;
	public GameObject btnReplay;
	public GameObject btnBottomClose;

	//Default image assets
	public Texture defaultAvatar;

	public bool isReplay = false;

	//Progress header fixed timer
	private float timePassed = 0;

	//Star spawn queue
	private float nextStarTime = 0;

	//Report Coroutine
	private Coroutine reportCoroutine;

	//Populates Winow
	public override void PopulateWindow(){
		//Setup basic window
		base.PopulateWindow ();

		// The report background and the global overlay start hidden and only appear when
		// ShowReport runs.
		blackBackground.SetActive (false);

		GuiManager.gui.blackOverlay.SetActive (false);

		Header.SetActive (true);
		Footer.SetActive (true);

		BattleProgress.SetActive (false);
		Middle.SetActive(false);

		// The button is reset to "x2" here, and OnReplayClick also goes through this method.
		txtBtnSpeed.text = "x2";

		BottomButtonsManager.instance.HideAll();

		//Attacker and Defender army names
		string attacker_name = string.Empty;
		// Non-player sides (province, city, camp, fort) have no username, so a localized type name
		// is shown instead.
		if(Battles.instance.Report.attacker.type != (int)BattleSide.player)
			attacker_name = ParticipantTypeToString(Battles.instance.Report.attacker.type);
		else
			attacker_name = Battles.instance.Report.attacker.username;

		string defender_name = string.Empty;
		if(Battles.instance.Report.defender.type != (int)BattleSide.player)
			defender_name = ParticipantTypeToString(Battles.instance.Report.defender.type);
		else
			defender_name = Battles.instance.Report.defender.username;

		//Sets texts
		txtHeadAttackerName.text = attacker_name;
		txtHeadDefenderName.text = defender_name;

		//Sets attacker and defender banners
		if(Battles.instance.Report.attacker.guildId != 0){
			// A guildId of 0 means no guild, and the banner and guild name are hidden.
			txtHeadAttackerGuildName.text = Battles.instance.Report.attacker.guildName;
			attackerBanner.SetActive(true);
			//Populates attacker banner
			int formIndex = Battles.instance.Report.attacker.bannerFormIndex;
			int symbolIndex = Battles.instance.Report.attacker.bannerSymbolIndex;
			int colorIndex = Battles.instance.Report.attacker.bannerColorIndex;
			KingdomBannerManager.PopulateKingdomBanner(attackerBanner, formIndex, symbolIndex, colorIndex);
		} else {
			attackerBanner.SetActive(false);
			txtHeadAttackerGuildName.gameObject.SetActive(false);
		}

		if(Battles.instance.Report.defender.guildId != 0){
			txtHeadDefenderGuildName.text = Battles.instance.Report.defender.guildName;
			defenderBanner.SetActive(true);
			//Populates defender banner
			int formIndex = Battles.instance.Report.defender.bannerFormIndex;
			int symbolIndex = Battles.instance.Report.defender.bannerSymbolIndex;
			int colorIndex = Battles.instance.Report.defender.bannerColorIndex;
			KingdomBannerManager.PopulateKingdomBanner(defenderBanner, formIndex, symbolIndex, colorIndex);
		} else {
			defenderBanner.SetActive(false);
			txtHeadDefenderGuildName.gameObject.SetActive(false);
		}

		HideStars ();
	}

	public void OnSkipClick(){
		Battles.instance.SkipToReport ();
		return;
	}

	public void OnXClick(){
		blackBackground.SetActive (false);

		// Own battle: where to go depends on the result and on who the defender was. Replay:
		// always go home.
		if (!isReplay) {

			//After attacking a field village / neutral camp
			if(Battles.instance.Report.won){
				if(Battles.instance.Report.defender.type == (int)BattleSide.player){
					
					//Go to home screen
					ReturnToHomeScreen();

				} else {

                    //check for SOS campaign attack
                    if (StaticData.isSOSCampaignAttack == true)
                    {
                        // The SOS flag is cleared after ReturnToHomeScreen, so that call still
                        // runs while the flag is set. The return then skips the campaign scene
                        // switch.
                        ReturnToHomeScreen();
                        StaticData.isSOSCampaignAttack = false;
                        StaticData.AttackCampaignSubRegion = null;
                        return;
                    }

					//Go to the campaign after winning from a campaign battle
					GuiManager.gui.SwitchScene("Campaign");

				}

			//After attaking other player or campaign battle
			} else {

				// Losing paths end the battle here. The winning paths end it inside
				// ReturnToHomeScreen or rely on the scene switch.
				Battles.instance.EndBattle();

				if(Battles.instance.Report.defender.type == (int)BattleSide.player){

					//Stay in the neighborhood after attaking a player
					Village thisVillage = Village.instance;
					thisVillage.ShowNeighbor(Battles.instance.Report.defender.playerId, Battles.instance.Report.defender.username, -1);
					GuiManager.gui.OpenWindow(6);

				} else {

					//Go to the campaign after attaking a camp
					Village.instance.ShowCamp();

				}
			}

		// Replay another's report
		} else {
			//Reset so it doesnt overwrite data
			StaticData.AttackCampaignSubRegion = null;
			// isReplay is cleared only after ReturnToHomeScreen, so the delete check in there
			// still sees true and leaves the replayed report alone.
			ReturnToHomeScreen();
			isReplay = false;
		}
	}

	//Returns to hama screen
	private void ReturnToHomeScreen(){

		//delete report if not saved
		if (!SaveReportTick.activeSelf && !isReplay)
			ApiService.instance.Call ("battle_reports/" + Battles.instance.Report.id + "/destroy.json", null, OnDeleteReportDone, true);

		//Kraq na batanqta
		Battles.instance.EndBattle();
		
		//Check if the map was mirrored for the current battle
		Village.instance.isOffenseMirrored = false;
		
		//Sets camera over village
		Village.instance.SetCameraOverVillage();
		
		//Shows my village button, saved as the state the window's close below restores
		Village.instance.ShowMyCastle();
		Village.instance.SaveLastState();
		
		//Hide all army icons from map
		BottomButtonsManager.instance.HideUnits();
		
		//Collect button if some camp can be collected
		BottomButtonsManager.instance.CheckForCollectButton();
		
		//Hide all grids from the battle field
		GridManager.instance.HideAllGrids();
		
		//Populate header to fix the timer
		HeaderManager.instance.Populate(true);
		
		//Closes window from the animation
		OnCloseClick();

	}
	
	//Replay last report. When pressed, the close button in battle progress dispears and the user cant close the window.
	//The only way to close the window is to press the close from the winner popup
	public void OnReplayClick(){
		// The window is repopulated first, so header, buttons and stars are reset before the
		// replay starts feeding it progress.
		PopulateWindow();
		Battles.instance.EndBattle();
		Battles.instance.ReplayBattle (Battles.instance.Report.id);
	}

	//If the battle result is not to be saved we destroy it
	private void OnDeleteReportDone(string response){
		// The server response carries updated player data, and it is applied before the header is
		// refreshed.
		Dictionary<string,object> dict = Json.Deserialize(response) as Dictionary<string,object>;
		StaticData.ParseJsonData(dict, true);

		//Update the resource count
		HeaderManager.instance.Populate (true);
	}

	public void OnChangeSpeedClick(){
		// Cycles the speed 1 to 2 to 4 and back to 1. The label shows the speed just set. Any
		// value other than 1 or 2 falls back to 1.
		if(Battles.instance.SpeedМultiplier == 1){
			txtBtnSpeed.text = "x2";
			Battles.instance.SetSpeedTo(2);
		} else if(Battles.instance.SpeedМultiplier == 2){
			txtBtnSpeed.text = "x4";
			Battles.instance.SetSpeedTo(4);
		} else {
			txtBtnSpeed.text = "x1";
			Battles.instance.SetSpeedTo(1);
		}
	}

	//Updates the battle time
	void FixedUpdate(){
		if(Battles.instance.inBattle){

			//Updates only ones a second
			timePassed += Time.fixedDeltaTime;
			// The timer text changes only once per accumulated second. The counter is reset to 0
			// rather than reduced by 1, so any overshoot is dropped.
			if(timePassed >= 1){
				timePassed = 0f;

				// Shows the remaining time rounded to whole seconds. For example, a MaxBattleTime
				// of 180 and a CurrentTime of 42.6 shows 137 seconds.
				BattleTimer.text = StaticData.SecToTime((int)Mathf.Round(Battles.instance.MaxBattleTime - Battles.instance.CurrentTime), false);
			}
		}
	}

	//Converts a numeric type to a localized string
	private string ParticipantTypeToString(int type){
		
		switch(type){
		case (int)BattleSide.village:
			return Translations.Translate("battle_province");
			
		case (int)BattleSide.city:
			return Translations.Translate("battle_city");
			
		case (int)BattleSide.holy_city:
			return Translations.Translate("battle_holy_city");
			
		case (int)BattleSide.camp:
			return Translations.Translate("battle_camp");
			
		case (int)BattleSide.fort:
			return Translations.Translate("battle_fort");
		}
		
		// Player and any unlisted side types give an empty string.
		return string.Empty;
	}

	//Animates the report window appears
	public void ShowReport(){
		// Without a report there is nothing to animate, so the window closes through the normal
		// exit path.
		if(Battles.instance.Report == null){
			OnXClick();
			return;
		}

		blackBackground.SetActive (true);
		Header.SetActive (false);
		Footer.SetActive (false);
		BattleProgress.SetActive (false);

		//If there is already a report animating stops it
		if(reportCoroutine != null)
			StopCoroutine(reportCoroutine);

		//Plays battle report report sound
		if(Battles.instance.Report.won){
			if(BattleSounds.instance != null)
				BattleSounds.instance.Play(BattleSounds.instance.Victory);
		} else {
			if(BattleSounds.instance != null)
				BattleSounds.instance.Play(BattleSounds.instance.Defeat);
		}

		// The handle is kept so a later call can stop this run. The coroutine nulls it when it
		// finishes.
		reportCoroutine = StartCoroutine(AnimateReport());
	}

	//Animates the report window appearing one by one
	private IEnumerator AnimateReport(){

		//Reset animation state
		ResetReportState();

		// ResetReportState must run first. It sets Middle to zero scale, which the grow loop below
		// depends on.
		yield return new WaitForEndOfFrame();

		//Shows middle part
		Middle.SetActive(true);

		Vector3 scale = Vector3.zero;
		// Grows by 0.125 per frame, so it takes 8 frames to go from 0 to 1. The loop exits at x >=
		// 1, and the scale is then snapped to exactly one.
		while(Middle.transform.localScale.x < 1){
			scale.x += .125f;
			scale.y += .125f;
			scale.z += .125f;
			Middle.transform.localScale = scale;
			yield return new WaitForEndOfFrame();
		}

		//This animation is not supposed to end at 1 for some reason
		Middle.transform.localScale = Vector3.one;

		//step 3
		yield return new WaitForSeconds(.1f);

		//Shows the appropriate header
		Transform header = null;
		if(Battles.instance.Report.won){
			header = Victory.transform;
			Victory.SetActive(true);
			Defeat.SetActive(false);
			txtRibon.text = Translations.Translate("battle_report_victory");
		} else {
			header = Defeat.transform;
			Victory.SetActive(false);
			Defeat.SetActive(true);
			txtRibon.text = Translations.Translate("battle_report_defeat");
		}
		// The ribbon and header start at double size and shrink by 0.125 per frame, taking 8
		// frames to reach 1.
		header.localScale = new Vector3(2f,2f,2f);
		txtRibon.gameObject.SetActive(true);
		txtRibon.transform.localScale = new Vector3(2f,2f,2f);
		
		//Animate header
		yield return new WaitForEndOfFrame();
		scale = new Vector3(2f,2f,2f);
		while(header.localScale.x > 1){
			scale.x -= .125f;
			scale.y -= .125f;
			scale.z -= .125f;
			header.localScale = scale;
			txtRibon.transform.localScale = scale;
			yield return new WaitForEndOfFrame();
		}
		header.localScale = Vector3.one;
		txtRibon.transform.localScale = Vector3.one;

		//step 7
		//Shows close button and play scale in animation
		btnCloseReport.GetComponent<ScaleInScript>().StartScaleIn();

		//Shows the report headers
		reportHeaderAttackTxt.gameObject.SetActive(true);
		reportHeaderAttackTxt.Populate(Translations.Translate("battle_report_attacker"));
		reportHeaderDefenderTxt.gameObject.SetActive(true);
		reportHeaderDefenderTxt.Populate(Translations.Translate("battle_report_defender"));

		//Populates the names of the players and the guilds
		string attackerName = string.Empty, defenderName = string.Empty;
		if(Battles.instance.Report.attacker.type != (int)BattleSide.player){
			allianceAttacker.SetActive(false);
			attackerName = ParticipantTypeToString(Battles.instance.Report.attacker.type);
		} else {
			if(Battles.instance.Report.attacker.guildId != 0)
				allianceAttacker.SetActive(true);

			attackerName = Battles.instance.Report.attacker.username;
		}

		if(Battles.instance.Report.defender.type != (int)BattleSide.player){
			allianceDefender.SetActive(false);
			defenderName = ParticipantTypeToString(Battles.instance.Report.defender.type);
		} else {
			if(Battles.instance.Report.defender.guildId != 0)
				allianceDefender.SetActive(true);

			defenderName = Battles.instance.Report.defender.username;
		}

		AttackerUsername.text = attackerName;
		DefenderUsername.text = defenderName;
		AttackerGuildName.text = Battles.instance.Report.attacker.guildName;
		DefenderGuildName.text = Battles.instance.Report.defender.guildName;

		// Show attacker avatar if exists
		ApiService.instance.DownloadTexture(Battles.instance.Report.attacker.avatarUrl, AttackerAvatarCallback);

		// find parent and check if it's a player
		if(Battles.instance.Report.defender.type == (int)BattleSide.player && !string.IsNullOrEmpty(Battles.instance.Report.defender.avatarUrl)) {
			ApiService.instance.DownloadTexture(Battles.instance.Report.defender.avatarUrl, DefenderAvatarCallback);
		} else {
			DefenderAvatar.texture = defaultAvatar;
		}

		//Shows header info
		// step 8
		yield return new WaitForEndOfFrame();
		reportAttackerInfoGroup.GetComponent<AnimateAlphaScript>().PlayForward();
		reportDefenderInfoGroup.GetComponent<AnimateAlphaScript>().PlayForward();
		// The next group starts once the info fades reach 0.7 alpha, so the steps overlap instead
		// of waiting for full opacity.
		while(reportAttackerInfoGroup.alpha < .7f)
			yield return new WaitForEndOfFrame();

		// step 9
		//Shows the battle progress bars
		reportProgressGroup.GetComponent<AnimateAlphaScript>().PlayForward();
		while(reportProgressGroup.alpha < .8f)
			yield return new WaitForEndOfFrame();
		// Both bars animate in parallel and are not awaited. The report keeps going while they
		// fill.
		StartCoroutine(ShowAttackerProgress());
		StartCoroutine(ShowDefenderProgress());

		//Shows the status and collected resources if it is won
		string status = string.Empty;
		// The loot shown is the attacker's resources when the local player attacked, and the
		// defender's otherwise.
		if(Battles.instance.Report.attacker.playerId == StaticData.Player.id){
			status = Translations.Translate("battle_report_youwon");
			
			//Plyaer attackes someone
			StartCoroutine(PopulateReportResources(Battles.instance.Report.attacker.resources));

		} else {
			status = Translations.Translate("battle_report_youlose");

			//Opponent attackes player
			StartCoroutine(PopulateReportResources(Battles.instance.Report.defender.resources));
		}
		StatusText.gameObject.SetActive(true);
		StatusText.Populate (status);

		//We need this delay so the Popularte Report Resources coroutine can append items
		yield return new WaitForSeconds(.8f);

		// The save checkbox appears only for own battles, and it starts ticked. Unticking it makes
		// ReturnToHomeScreen delete the report.
		if(!isReplay){
			// step 14
			//Shows the save report checkbox
			boxSaveReport.SetActive(true);
			SaveReportTick.SetActive(!isReplay);
			boxSaveReport.GetComponent<CanvasGroup>().alpha = 0f;
			yield return new WaitForEndOfFrame();
			boxSaveReport.GetComponent<AnimateAlphaScript>().PlayForward();
			yield return new WaitForSeconds(.06f);
		}

		// Replay is offered only for a report with a server id. An id of 0 has nothing to replay.
		if(Battles.instance.Report.id != 0){
			//Shows the replay button
			btnReplay.SetActive(true);
			btnReplay.GetComponent<CanvasGroup>().alpha = 0f;
			yield return new WaitForEndOfFrame();
			btnReplay.GetComponent<AnimateAlphaScript>().PlayForward();
		}

		//step 15
		//Shows the bottom close button
		yield return new WaitForSeconds(.06f);
		btnBottomClose.SetActive(true);
		btnBottomClose.GetComponent<CanvasGroup>().alpha = 0f;
		yield return new WaitForEndOfFrame();
		btnBottomClose.GetComponent<AnimateAlphaScript>().PlayForward();

		//Animation has ended
		reportCoroutine = null;
	}

	//Resets all elements so that they are ready to play the report animation again
	private void ResetReportState(){
		//Transform report elements back to zero scale
		Middle.transform.localScale = Vector3.zero;

		//Victory / Defeat ribon
		Victory.SetActive(false);
		Defeat.SetActive(false);
		txtRibon.gameObject.SetActive(false);

		//Close button
		btnCloseReport.transform.localScale = Vector3.zero;

		//Report Header 
		reportHeaderAttackTxt.gameObject.SetActive (false);
		reportHeaderDefenderTxt.gameObject.SetActive (false);
		allianceAttacker.SetActive(false);
		allianceDefender.SetActive(false);

		//Header Info
		reportAttackerInfoGroup.alpha = 0;
		reportDefenderInfoGroup.alpha = 0;

		//Progress Bars
		reportProgressGroup.alpha = 0;

		AttackerProgress.color = new Color(1, 0, 0, 1);
		AttackerProgressBackground.color = new Color(.5f, 0, 0, 1);
		AttackerProgressText.text = "0%";
		AttackerProgress.fillAmount = 0;
		// The damage value is used directly as the fill target, so it is expected in the range 0
		// to 1.
		AttackerArmy = Battles.instance.Report.attacker.damage;
		
		DefenderProgress.color = new Color(1, 0, 0, 1);
		DefenderProgressBackground.color = new Color(.5f, 0, 0, 1);
		DefenderProgressText.text = "0%";
		DefenderProgress.fillAmount = 0;
		DefenderArmy = Battles.instance.Report.defender.damage;

		//Status and Collected Resources
		StatusText.textComponent.text = string.Empty;
		StatusText.gameObject.SetActive(false);
		foreach(ResourceItem item in resItems){
			item.transform.localScale = Vector3.zero;
			item.gameObject.SetActive(false);
		}

		//Bottom buttons
		boxSaveReport.GetComponent<CanvasGroup>().alpha = 0;
		btnReplay.GetComponent<CanvasGroup>().alpha = 0;
		btnBottomClose.GetComponent<CanvasGroup>().alpha = 0;
		boxSaveReport.SetActive(false);
		btnReplay.SetActive(false);
		btnBottomClose.SetActive(false);
	}

	//Places resource items into the View Group Layout depending on what resources are available
	private IEnumerator PopulateReportResources(GameResources resources){

		int index = 0;

		// Zero still counts, so wealth and workers show even when nothing was looted.
		if(resources.Wealth >= 0){
			resItems[index].PopulateWealth(StaticData.NumberFormat(resources.Wealth, false));
			resItems[index].gameObject.SetActive(true);
			index++;
		}
		if(resources.Workers >= 0){
			resItems[index].PopulateWorkers(StaticData.NumberFormat(resources.Workers, false));
			resItems[index].gameObject.SetActive(true);
			index++;
		}
		if(resources.Goods != null && resources.Goods.Count > 0){
			foreach(int good_id in resources.Goods.Keys){
				resItems[index].PopulateGoods(good_id, StaticData.NumberFormat(resources.Goods[good_id], false));
				resItems[index].gameObject.SetActive(true);
				index++;
			}
		} else {
			// With no goods, a random-good slot showing "0" keeps the goods position filled.
			resItems[index].PopulateRandomGood("0");
			resItems[index].gameObject.SetActive(true);
			index++;
		}
		if(resources.Blueprints != null && resources.Blueprints.Count > 0){
			// All blueprint kinds are summed into one item. For example, counts 2 and 3 show "x5".
			int count = 0;
			foreach(int blueprintCount in resources.Blueprints.Values){
				count += blueprintCount;
			}
			resItems[index].PopulateBlueprints("x" + StaticData.NumberFormat(count, false));
			resItems[index].gameObject.SetActive(true);
			index++;
		}

		//Animates every element
		int i = 0;
		for(; i < index; i ++){
		
			resItemsScale[i].StartScaleIn();
			// The blueprint item is always last, and its "x" prefix is not a plain number. It only
			// scales in and skips the rolling count.
			if(i == index - 1 && resources.Blueprints != null && resources.Blueprints.Count > 0 ){
				continue;
			}
			resItemsText[i].Reset();
			// The rolling count target is parsed back from the formatted text that was just set.
			float endValue =  StaticData.FormatToNumber(resItems[i].ResourceText.text);
			resItemsText[i].UpdateNumber(endValue, 1f, string.Empty, string.Empty);

			yield return new WaitForSeconds(.06f);
		}
	}

	//Attacker Avatar downloaded
	private void AttackerAvatarCallback(Texture2D avatarTx, string error){
		if (avatarTx != null) {
			AttackerAvatar.texture = avatarTx;
		} else {
			AttackerAvatar.texture = defaultAvatar;
		}
	}
	
	//Defender Avatar downloaded
	private void DefenderAvatarCallback(Texture2D avatarTx, string error){
		if (avatarTx != null) {
			DefenderAvatar.texture = avatarTx;
		} else {
			Debug.Log ("kurec");
		}
	}

	//Guild Banner click
	public void OnGuildClick(bool is_attacker){

		blackBackground.SetActive(false);
		Battles.instance.EndBattle();
		
		//Check if the map was mirrored for the current battle
		Village.instance.isOffenseMirrored = false;
		
		//Sets camera over village
		Village.instance.SetCameraOverVillage();
		
		//Shows my village button
		Village.instance.ShowMyCastle();
		
		//Hide all army icons from map
		BottomButtonsManager.instance.HideUnits();
		
		//Collect button if some camp can be collected
		BottomButtonsManager.instance.CheckForCollectButton();
		
		//Hide all grids from the battle field
		GridManager.instance.HideAllGrids();

		// When the attacker has no guild, a click with is_attacker set falls through to the
		// defender's guild.
		if(is_attacker && Battles.instance.Report.attacker.guildId > 0){
			//Go to the attacker guild
			GuildWindowScript.PreviewGuild(Battles.instance.Report.attacker.guildId);
		} else if(Battles.instance.Report.defender.guildId > 0) {
			//Go to the defender guild
			GuildWindowScript.PreviewGuild(Battles.instance.Report.defender.guildId);
		}

	}

	//Username tags click
	public void OnUsernameClick(bool is_attacker){
		blackBackground.SetActive (false);
		Battles.instance.EndBattle();

		if(is_attacker){
			if(Battles.instance.Report.attacker.type == (int)BattleSide.player){
				// Clicking one's own name, or a non-player side, closes the report normally
				// instead of visiting.
				if(Battles.instance.Report.attacker.playerId == StaticData.Player.id){
					OnXClick ();
				} else {
					StartCoroutine(VisitOpponent(Battles.instance.Report.attacker));
				}
			} else {
				OnXClick ();
			}
		} else {
			if(Battles.instance.Report.defender.type == (int)BattleSide.player){
				if(Battles.instance.Report.defender.playerId == StaticData.Player.id){
					OnXClick ();
				} else {
					StartCoroutine(VisitOpponent(Battles.instance.Report.defender));
				}
			} else {
				OnXClick ();
			}
		}
	}

	//Zoom out animation
	private IEnumerator VisitOpponent(BattleReportPlayer playerReport){

		// The camera zooms out behind the clouds, and the wait matches the 0.6 second zoom before
		// the neighbour village is loaded.
		CloudsManager.Clouds.Show();
		CameraScript.instance.ZoomOnPosition(CameraScript.instance.attachedCamera.transform.position, CameraScript.instance.minZoom,
		                                     CameraScript.instance.attachedCamera.orthographicSize, .6f, true);
		yield return new WaitForSeconds(.6f);

		//Shows the opponent's village
		Village.instance.ShowNeighbor(playerReport.playerId, playerReport.username, -1);
		GuiManager.gui.OpenWindow(6);
	}

	//If the player doesnt want the report to be saved
	public void ToggleCheckBox(){
		SaveReportTick.SetActive(!SaveReportTick.activeSelf);
	}

	//Animates the progress bar for the attacker
	private IEnumerator ShowAttackerProgress(){
		float currentVelocity = 0;

		// The bar eases toward the damage value through SmoothDamp with a smoothing time of about
		// 1 second.
		while(AttackerProgress.fillAmount < AttackerArmy){
			AttackerProgress.fillAmount = Mathf.SmoothDamp(AttackerProgress.fillAmount, AttackerArmy, ref currentVelocity, 1);
			AttackerProgressText.text = Mathf.Round(AttackerProgress.fillAmount * 100) + "%";
			// The colour runs red to green: fill 0 gives (1, 0), 0.5 gives (1, 0.5) and 1 gives
			// (0.5, 1). The background is the same hue at half strength.
			AttackerProgress.color = new Color(1 - ((AttackerProgress.fillAmount > .5f) ? AttackerProgress.fillAmount - .5f : 0) , AttackerProgress.fillAmount, 0, 1);
			AttackerProgressBackground.color = new Color(AttackerProgress.color.r / 2, AttackerProgress.color.g / 2, 0, 1);
			yield return new WaitForEndOfFrame();
		}
	}

	//Animates the progress bar for the defender
	private IEnumerator ShowDefenderProgress(){
		float currentVelocity = 0;
		
		while(DefenderProgress.fillAmount < DefenderArmy){
			DefenderProgress.fillAmount = Mathf.SmoothDamp(DefenderProgress.fillAmount, DefenderArmy, ref currentVelocity, 1);
			DefenderProgressText.text = Mathf.Round(DefenderProgress.fillAmount * 100) + "%";
			DefenderProgress.color = new Color(1 - ((DefenderProgress.fillAmount > .5f) ? DefenderProgress.fillAmount - .5f : 0) , DefenderProgress.fillAmount, 0, 1);
			DefenderProgressBackground.color = new Color(DefenderProgress.color.r / 2, DefenderProgress.color.g / 2, 0, 1);
			yield return new WaitForEndOfFrame();
		}
	}

	//Hides all stars that can be earned
	public void HideStars(){
		for(int i = 0; i  < stars.Length; i++){
			if(stars[i] != null)
				stars[i].gameObject.SetActive(false);
		}
	}

	//Animates a star
	//we have a star queue to accumualte the time in case many stars are appended at the same time
	public void ShowStar(string starName){
		float additionalTime = 0;
		//If there is a star waiting for the queue to pass
		if(nextStarTime > Time.realtimeSinceStartup){
			additionalTime = nextStarTime - Time.realtimeSinceStartup;
			nextStarTime += 2f;
		} else {
			//A new queue of stars needs to be opened
			nextStarTime = Time.realtimeSinceStartup + 1.7f;
		}

		// Star names map to stars[0] to stars[4] in a fixed order, and unknown names are ignored.
		switch(starName){
		case "breach":
			StartCoroutine(AnimateStar(0, Translations.Translate("battle_star_defense_breached"), additionalTime));
			break;
		case "damage50":
			StartCoroutine(AnimateStar(1, Translations.Translate("battle_star_damage50"), additionalTime));
			break;
		case "damage75":
			StartCoroutine(AnimateStar(2, Translations.Translate("battle_star_damage75"), additionalTime));
			break;
		case "victory":
			StartCoroutine(AnimateStar(3, Translations.Translate("battle_star_total_victory"), additionalTime));
			break;
		case "fast_victory":
			StartCoroutine(AnimateStar(4, Translations.Translate("battle_star_quick_victory"), additionalTime));
			break;
		}
	}

	//Animates a star flying from the Avatar
	private IEnumerator AnimateStar(int id, string name, float timeout = 0){

		yield return new WaitForSeconds(timeout);

		//Show star name
		starNameText.text = name;
		starNameText.gameObject.SetActive(true);

		//Update text
		yield return new WaitForEndOfFrame();

		//Hide star name
		starNameAlphaTween.PlayReverse();

		//Play star animation
		stars[id].gameObject.SetActive(true);
		// Animator triggers are named "Star1" to "Star5", matching index plus one.
		stars[id].GetComponent<Animator>().SetTrigger("Star" + (id + 1));

		yield return new WaitForSeconds(1f);
		starNameText.gameObject.SetActive(false);

	}
}
