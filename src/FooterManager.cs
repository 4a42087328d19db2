/*
 * Runs the bottom menu bar through a static instance. Populate sets three indicators. The
 * technology mark shows when discovery points are at maximum and building 3 is available. The
 * tactics mark shows when healing points are full or any unit is damaged. The shield timer counts
 * down from MyCastle.lockedUntil. PopulateNewMenus reveals buttons once certain quest or research
 * ids appear in player progress, and attaches a PulseEffect the first time each one appears. Click
 * handlers remove that pulse and open a window by index. FixedUpdate ticks the shield timer down
 * once per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class FooterManager : MonoBehaviour {

	public static FooterManager instance;
	
	//icons
	public GameObject		imgBuild;
	public GameObject		imgScience;
	public GameObject		imgCampaign;
	public GameObject		imgTactics;
	public GameObject		imgTrade;
	public GameObject		imgKingdoms;
	public GameObject		imgInventor;
	
	//buttons
	public Button			btnSettings;
	public Button			btnBuild;
	public Button			btnScience;
	public Button			btnCampaign;
	public Button			btnTactics;
	public Button			btnTrade;
	public Button			btnKingdoms;
	public Button			btnInventory;
	public Button			btnMessages;
	public Button			btnShield;

	
	/// <summary>
	/// Set by PopulateNewMenus or ShowBuildMenu when a PulseEffect is attached, then destroyed and
	/// nulled by the matching click handler.
	/// </summary>
	private PulseEffect		pulseBuild;
	private PulseEffect		pulseScience;
	private PulseEffect		pulseCampaign;
	private PulseEffect		pulseTactics;
	private PulseEffect		pulseTrade;
	private PulseEffect		pulseKingdoms;
	private PulseEffect		pulseInventor;
	private PulseEffect		pulseMessages;

	public GameObject				technologyMark;
	public GameObject				tacticsMark;
	public Text						shieldTimer;
	/// <summary>
	/// Whole seconds of shield left; zero means FixedUpdate does nothing.
	/// </summary>
	private int						shieldTimeLeft;
	/// <summary>
	/// Gathers frame time until a full second has passed.
	/// </summary>
	private float					shieldSecondsCounter;

	void Awake ()
	{
		instance = this;
	}

	// Use this for initialization
	void Start () {
		Populate();
		PopulateNewMenus();
	}

	public void Populate () {
		
		if(technologyMark != null) {
			technologyMark.SetActive(StaticData.Player.discovery_points >= StaticData.MAX_DISCOVERY_POINTS && StaticData.AvailableBuildings.Contains(3));
		}

		if(tacticsMark != null) {
			// The loop stops at the first unit with damage above zero.
			bool damagaedTroops = false;

			foreach(CastleUnit un in StaticData.MyCastleUnits.Values)
			{
				if(un.damage > 0f)
				{
					damagaedTroops = true;
					break;
				}
			}
			
			tacticsMark.SetActive (StaticData.MyCastle.healing_points == StaticData.MyCastle.healing_points_max || damagaedTroops);

		}
		
		if (shieldTimer != null) {
			// A lockedUntil of zero or in the past hides the timer. For example, lockedUntil 5000
			// with server time 4700 shows 300 seconds.
			if (StaticData.MyCastle.lockedUntil != 0 && StaticData.MyCastle.lockedUntil > ServerTime.GetTime()) {
				shieldTimeLeft = StaticData.MyCastle.lockedUntil - ServerTime.GetTime();
				shieldTimer.transform.parent.gameObject.SetActive(true);
				shieldTimer.text = StaticData.SecToTime(shieldTimeLeft, false);
			} else {
				shieldTimeLeft = 0;
				shieldTimer.transform.parent.gameObject.SetActive(false);
			}
		}
	}
	
	public void PopulateNewMenus ()
	{
		// Each block acts only on a change of state, so a pulse is attached once per reveal and
		// repeated calls change nothing. The button is null-checked, but its icon is used without
		// a check.
		if (btnScience != null) {
			if (StaticData.PlayerPlayedQuests.Contains(16)) {
				if (!btnScience.gameObject.activeSelf) {
					btnScience.gameObject.SetActive (true);
					imgScience.SetActive(true);
					pulseScience = imgScience.AddComponent<PulseEffect> ();
				}
			} else {
				if (btnScience.gameObject.activeSelf) {
					btnScience.gameObject.SetActive (false);
					imgScience.SetActive(false);
				}
			}
		}

		if (btnCampaign != null) {
			if (StaticData.PlayerPlayedQuests.Contains(20)) {
				if (!btnCampaign.gameObject.activeSelf) {
					btnCampaign.gameObject.SetActive (true);
					imgCampaign.SetActive(true);
					pulseCampaign = imgCampaign.AddComponent<PulseEffect> ();
				}
			} else {
				if (btnCampaign.gameObject.activeSelf) {
					btnCampaign.gameObject.SetActive (false);
					imgCampaign.SetActive(false);
				}
			}
		}

		if (btnTactics != null) {
			// Any one of three quests reveals tactics.
			if (StaticData.PlayerPlayedQuests.Contains(33) || StaticData.PlayerPlayedQuests.Contains(66) || StaticData.PlayerPlayedQuests.Contains(54)) {
				if (!btnTactics.gameObject.activeSelf) {
					btnTactics.gameObject.SetActive (true);
					imgTactics.SetActive(true);
					pulseTactics = imgTactics.AddComponent<PulseEffect> ();
				}
			} else {
				if (btnTactics.gameObject.activeSelf) {
					btnTactics.gameObject.SetActive (false);
					imgTactics.SetActive(false);
				}
			}
		}

		if (btnTrade != null) {
			if (StaticData.PlayerPlayedQuests.Contains(23)) {
				if (!btnTrade.gameObject.activeSelf) {
					btnTrade.gameObject.SetActive (true);
					imgTrade.SetActive(true);
					pulseTrade = imgTrade.AddComponent<PulseEffect> ();
				}
			} else {
				if (btnTrade.gameObject.activeSelf) {
					btnTrade.gameObject.SetActive (false);
					imgTrade.SetActive(false);
				}
			}
		}

		if (btnKingdoms != null) {
			// Kingdoms is unlocked by a research, not a quest.
			if (StaticData.PlayerPlayedResearches.Contains(57)) {
				if (!btnKingdoms.gameObject.activeSelf) {
					btnKingdoms.gameObject.SetActive (true);
					imgKingdoms.SetActive(true);
					pulseKingdoms = imgKingdoms.AddComponent<PulseEffect> ();
				}
			} else {
				if (btnKingdoms.gameObject.activeSelf) {
					btnKingdoms.gameObject.SetActive (false);
					imgKingdoms.SetActive(false);
				}
			}
		}

		// Messages has no separate icon, so its pulse goes on the button itself.
		if (btnMessages != null) {
			if (StaticData.PlayerPlayedQuests.Contains(22)) {
				if (!btnMessages.gameObject.activeSelf) {
					btnMessages.gameObject.SetActive (true);
					pulseMessages = btnMessages.gameObject.AddComponent<PulseEffect> ();
				}
			} else {
				if (btnMessages.gameObject.activeSelf) {
					btnMessages.gameObject.SetActive (false);
				}
			}
		}
	}
	
	/// <summary>
	/// This hides every unlockable button whatever the progress. Because PopulateNewMenus acts on
	/// inactive buttons, a later call reveals unlocked buttons again and attaches fresh pulses.
	/// </summary>
	public void ShowDefaultState () {
		imgBuild.SetActive(true);
		imgScience.SetActive(false);
		imgCampaign.SetActive(false);
		imgTactics.SetActive(false);
		imgTrade.SetActive(false);
		imgKingdoms.SetActive(false);
		imgInventor.SetActive(true);
		
		btnSettings.gameObject.SetActive(true);
		btnBuild.gameObject.SetActive(true);
		btnScience.gameObject.SetActive(false);
		btnCampaign.gameObject.SetActive(false);
		btnTactics.gameObject.SetActive (false);
		btnTrade.gameObject.SetActive(false);
		btnKingdoms.gameObject.SetActive(false);
		btnInventory.gameObject.SetActive(true);
		btnMessages.gameObject.SetActive(false);
		btnShield.gameObject.SetActive(true);
	}

	public void HideAll ()
	{
		imgBuild.SetActive(false);
		imgScience.SetActive(false);
		imgCampaign.SetActive(false);
		imgTactics.SetActive(false);
		imgTrade.SetActive(false);
		imgKingdoms.SetActive(false);
		imgInventor.SetActive(false);
		
		btnSettings.gameObject.SetActive(false);
		btnBuild.gameObject.SetActive(false);
		btnScience.gameObject.SetActive(false);
		btnCampaign.gameObject.SetActive(false);
		btnTactics.gameObject.SetActive(false);
		btnTrade.gameObject.SetActive(false);
		btnKingdoms.gameObject.SetActive(false);
		btnInventory.gameObject.SetActive(false);
		btnMessages.gameObject.SetActive(false);
		btnShield.gameObject.SetActive(false);
	}

	/// <summary>
	/// Each call attaches another PulseEffect and keeps only the latest in pulseBuild.
	/// </summary>
	public void ShowBuildMenu () {
		imgBuild.SetActive(true);
		
		btnBuild.gameObject.SetActive(true);
		
		pulseBuild = imgBuild.AddComponent<PulseEffect>();
	}

	/// <summary>
	/// Inside FixedUpdate, Time.deltaTime returns the fixed step. The counter is reset to zero
	/// instead of having one second subtracted, so any leftover fraction is dropped. With 2 seconds
	/// left, the timer reaches 0 after about two seconds and is hidden.
	/// </summary>
	void FixedUpdate () {
		
		if (shieldTimeLeft > 0) {
			
			shieldSecondsCounter += Time.deltaTime;
			
			if (shieldSecondsCounter >= 1.0f) {
				shieldSecondsCounter = 0;
				shieldTimeLeft -= 1;
				shieldTimer.text = StaticData.SecToTime(shieldTimeLeft, false);
			}
			
			if (shieldTimeLeft == 0) {
				shieldTimer.transform.parent.gameObject.SetActive(false);
			}
			
		}
	}
	
	public void OnSettingsClick () {
		// OpenWindow takes a window index; the number in each handler is the only link between the
		// button and its window.
		GuiManager.gui.OpenWindow(17);
	}

	public void OnBuildClick () {
		if (pulseBuild != null)
		{
			Destroy(pulseBuild);
			pulseBuild = null;
		}
		
		// The tutorial is notified before the window opens, and only while a tutorial step is
		// active.
		if(StaticData.MyCastle.tutorial_step > 0 && Tutorial.instance != null)
		{
			Tutorial.instance.OnFooterBuildClick();
		}

		GuiManager.gui.OpenWindow(0);
	}

	public void OnScienceClick () {
		if (pulseScience != null)
		{
			Destroy(pulseScience);
			pulseScience = null;
		}
		
		GuiManager.gui.OpenWindow(1);
	}
	
	public void OnCampaignClick () {
		
		if (pulseCampaign != null)
		{
			Destroy(pulseCampaign);
			pulseCampaign = null;
		}
		// Campaign switches scene rather than opening a window, so any village selection is
		// cleared first.
		Village.instance.deSelectEverything();

		GuiManager.gui.SwitchScene("Campaign");
	}

	public void OnTacticsClick () {
		if (pulseTactics != null)
		{
			Destroy(pulseTactics);
			pulseTactics = null;
		}
		
		GuiManager.gui.OpenWindow(3);
	}
	
	public void OnTradeClick () {
		if (pulseTrade != null)
		{
			Destroy(pulseTrade);
			pulseTrade = null;
		}
		
		GuiManager.gui.OpenWindow(2);
	}
	
	public void OnKingdomsClick () {
		if (pulseKingdoms != null)
		{
			Destroy(pulseKingdoms);
			pulseKingdoms = null;
		}
		
		GuiManager.gui.OpenKingdomsWindow ();
	}
	
	public void OnInventoryClick () {
		if (pulseInventor != null)
		{
			Destroy(pulseInventor);
			pulseInventor = null;
		}
		
		GuiManager.gui.OpenWindow(13);
	}
	
	public void OnMessagesClick () {
		if (pulseMessages != null)
		{
			Destroy(pulseMessages);
			pulseMessages = null;
		}
		
		GuiManager.gui.OpenWindow(7);
	}
	
	public void OnShieldClick () {
		// Opens window 13, the same one OnInventoryClick opens, after setting the static
		// isShieldMenu flag so that window can tell the two entry points apart.
		InventoryWindowScript.isShieldMenu = true;
		GuiManager.gui.OpenWindow(13);
	}
}
