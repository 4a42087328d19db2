/*
 * Runs a technology tree window. On start it fetches research definitions and player progress from
 * the server, parses them into StaticData.PlayerResearches, repopulates every ResearchItem under
 * the scroll content, and scrolls the view towards the lowest unresearched level. Selecting a
 * research opens a popup whose stage comes from the research's active, paid and researched flags:
 * spending discovery points (one, several, or gems), paying the unlock cost in resources or gems,
 * or a celebration once researched. Each purchase goes through ApiService with a callback that
 * parses the reply and refreshes StaticData, every tree item and the header. Coroutine handles for
 * the scroll, popup scale and progress bar are kept in fields so a new animation, a skip or a
 * close can stop the running one.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class TechnologyWindowScript : WindowScript {

	/// <summary>
	/// Width in layout units of one level column. MoveSliderToFirstInactive multiplies a level
	/// index by it to get an x position inside the scroll content.
	/// </summary>
	private const int LevelContainerWidth = 300;

	public GameObject MainScreen;

	public GameObject ScrollContent;

	public GameObject DiscoveryPopup;

	public CelebrationScript CelebrationScreen;

	public GameObject spendPointsHolder;

	public GameObject unlockCostHolder;

	public GameObject unlockDoneHolder;

	public GameObject spendPointsButtonsHolder;

	public GameObject txtSpendPointsLoading;

	public Image DiscoveryPointsProgress;

	public Text DiscoveryPointsText;

	public GameObject resourcesHolder;

	public Text btnText1;

	public Text btnText2;

	public Text btnText3;

	/// <summary>
	/// Whether each spend button should become interactable once the progress bar animation ends.
	/// PopulateSpendPoints and OnResearchGemsRequestDone set these, and PopulateDiscoveryPoints and
	/// StopProgressBarAnimation apply them.
	/// </summary>
	[HideInInspector]
	public bool btn1Active;

	[HideInInspector]
	public bool btn2Active;

	[HideInInspector]
	public bool btn3Active;

	public ScrollRect Scroller;

	public Text PopupTitle;

	public TechnologyUnlockItem UnlockItem1;

	public TechnologyUnlockItem UnlockItem2;

	public Text UnlockPopupTitle;

	public GameObject UnlockPopupResourcesHolder;

	public Button btnUnlock;

	public Button btnGemsUnlock;

	public Text txtUnlockBtn;

	public Text txtGemsUnlockBtn;

	public Text UnlockDoneTextDiscovery;

	public Text UnlockDoneTextUnlock;

	public GameObject ResourceItem;

	public GameObject ResourceLongItem;


	/// <summary>
	/// When the lowest unresearched level is in this list, the scroll target steps back one extra
	/// level. For example, minimum level 9 gives 9 - 1 - 1 = 7.
	/// </summary>
	private List<int> secondToFinalLevelsPerAge = new List<int>() {
		4,
		9,
		15,
		22
	};


	/// <summary>
	/// When the lowest unresearched level is in this list, the scroll target steps back two extra
	/// levels. For example, minimum level 10 gives 10 - 1 - 2 = 7.
	/// </summary>
	private List<int> finalLevelsPerAge = new List<int>() {
		5,
		10,
		16,
		23
	};

	public List<GameObject> headerAgeImages;

	public GameObject btnPopupSkipAnimations;

	public GameObject scrollAnimationOverlay;

	/// <summary>
	/// Handle of the running MoveSliderToFirstInactive. The coroutine clears it when it finishes,
	/// and OnCloseCallback clears it when it stops the coroutine early.
	/// </summary>
	public Coroutine scrollingCoroutine;

	/// <summary>
	/// Tree items keyed by their ResearchId, filled once in Awake. A duplicate ResearchId makes
	/// Dictionary.Add throw there.
	/// </summary>
	Dictionary<int, ResearchItem> Items = new Dictionary<int, ResearchItem>();

	// Selected Item
	private int ResearchId;

	/// <summary>
	/// Points that button 2 spends: the smaller of held points and missing points, or 0 when the
	/// player holds fewer than 2.
	/// </summary>
	private int btn2Point;

	/// <summary>
	/// Points sent in the add_points request; 0 for a gem purchase.
	/// </summary>
	private int spendPoints;

	// Gems Variables
	private bool buyWithGems = false;

	/// <summary>
	/// For each priced resource, the price minus the amount held, rebuilt on every
	/// PopulateRequiredResources call. Entries can be zero or negative when the player has enough.
	/// It is passed to the missing-resources window for a gem unlock.
	/// </summary>
	private GameResources unlockMissingResources;

	/// <summary>
	/// Gem price returned by check_dp_price and sent back as the "gems" field in add_points.
	/// </summary>
	private int GemsResearchPrice = 0;

	/// <summary>
	/// Gem price returned by check_research_price and sent back as the "gems" field in the research
	/// request.
	/// </summary>
	private int GemsUnlockPrice = 0;

	private Coroutine DiscoveryPopupAnimation;

	private Coroutine DiscoveryBarAnimation;


	void Awake() {

		// Passing true includes inactive children, so items under hidden containers are registered
		// too.
		ResearchItem[] list = ScrollContent.GetComponentsInChildren<ResearchItem>(true);
		int length = list.Length;

		if (list != null && length > 0) {

			for (int i = 0; i < length; i++) {

				Items.Add(list[i].ResearchId, list[i]);

			}

		}

	}


	void Start() {
		
		// The reply arrives later in OnResearchesDone, which fills the research data and starts
		// the first scroll. Until then PlayerResearches holds whatever it held before.
		ApiService.instance.Call("researches.json", null, OnResearchesDone);

		MainScreen.SetActive(true);
		DiscoveryPopup.SetActive(false);
		CelebrationScreen.gameObject.SetActive(false);

	}

	/// <summary>
	/// Scrolls again only when research data is already loaded. On first open the scroll is started
	/// by OnResearchesDone instead.
	/// </summary>
	public override void PopulateWindow() {

		if (StaticData.PlayerResearches != null && StaticData.PlayerResearches.Count > 0) {
			//If we don't do this, the scroll transform GetSize() stays being 1300.
			//The buffer stops in the few tiles before the end.
			ScrollContent.GetComponent<ScrollerOptimization>().GetNextLevelBorder();

			scrollingCoroutine = StartCoroutine(MoveSliderToFirstInactive());

		}
	}

	/// <summary>
	/// Refreshes the header and footer menus. It also stops a pending scroll and hides its overlay,
	/// because otherwise only the coroutine itself would hide the overlay when it finishes.
	/// </summary>
	public override void OnCloseCallback() {
		HeaderManager.instance.PopulateNewMenus();
		FooterManager.instance.PopulateNewMenus();

		if (scrollingCoroutine != null) {
			StopCoroutine(scrollingCoroutine);
			scrollingCoroutine = null;
			scrollAnimationOverlay.SetActive(false);
		}
	}

	IEnumerator MoveSliderToFirstInactive() {
		// The overlay stays up for the whole animation and is hidden on every exit path below.
		scrollAnimationOverlay.SetActive(true);

		//get the min level not researched
		int minLevelNotResearched = 9999;

		// Levels already researched are skipped. If every research is researched, the value stays
		// 9999, the target position lies far past the content, and Clamp01 below sends the view to
		// the end (1).
		foreach (Research res in StaticData.PlayerResearches.Values) {
			if(!(res.researched ) && res.level_id < minLevelNotResearched) {
				minLevelNotResearched = res.level_id;
			}
		}

		// When the lowest unresearched level is 2 or below, the view is left where it is. The
		// handle and overlay must be cleared here because the normal end of the coroutine is
		// skipped.
		if(minLevelNotResearched <= 2) {
			scrollingCoroutine = null;
			scrollAnimationOverlay.SetActive(false);
			yield break;
		}

		//Check the end points

		int levelToScrollTo = minLevelNotResearched - 1;

		if(secondToFinalLevelsPerAge.Contains(minLevelNotResearched)) {
			levelToScrollTo = levelToScrollTo - 1;
		} else if(finalLevelsPerAge.Contains(minLevelNotResearched)) {
			levelToScrollTo = levelToScrollTo - 2;
		}

		// Adding 150, half the column width, targets the column centre. Example: minimum level 7
		// gives target level 6, so 6 * 300 + 150 = 1950.
		int levelPosition = levelToScrollTo * LevelContainerWidth + 150;

		// Converts content units to a normalized position. horizontalNormalizedPosition spans 0 to
		// 1 over the scrollable distance, which is the content width minus the viewport width.
		double normalizedPosPerUnit = 1f / 
			(ScrollContent.GetComponent<RectTransform>().rect.width - 
				Scroller.GetComponent<RectTransform>().rect.width);

		// Subtracting half the viewport centres the column. Example: with a viewport 1000 wide and
		// content 7000 wide, 1950 - 500 = 1450, and 1450 / 6000 gives about 0.24.
		float scrollPositionLimit = levelPosition - 
			Scroller.GetComponent<RectTransform>().rect.width / 2;

		float sliderPosition = Mathf.Clamp01((float) (scrollPositionLimit * normalizedPosPerUnit));
		//Wait for the layout to be rebuilt and final position of objects set
		yield return new WaitForEndOfFrame();

		float animationTime = 0.5f;

		float velocity = 0;

		// SmoothDamp needs velocity carried by ref across frames. The loop ends once the position
		// is within 0.0005 of the target, so its length depends on distance, not on a fixed time.
		while(Mathf.Abs(Scroller.horizontalNormalizedPosition - sliderPosition) > 0.0005f) {
			Scroller.horizontalNormalizedPosition = Mathf.SmoothDamp(
				Scroller.horizontalNormalizedPosition,
				sliderPosition,
				ref velocity,
				animationTime
			);
			yield return new WaitForEndOfFrame();
		}

		scrollingCoroutine = null;
		scrollAnimationOverlay.SetActive(false);
	}

	private void OnResearchesDone(string response) {
		// The whole dictionary is replaced before parsing, so no entry from an earlier load
		// survives. A repeated research id makes the Add at the end of the loop throw.
		StaticData.PlayerResearches = new Dictionary<int, Research>();

		Dictionary<string, object> jsonResults = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

		// Parse Researches
		if (jsonResults.ContainsKey("researches")) {

			List<object> researches = jsonResults["researches"] as List<object>;

			foreach (object res_obj in researches) {

				Dictionary<string, object> res_data = res_obj as Dictionary<string, object>;

				Research r = new Research();
				r.id = int.Parse(res_data["id"].ToString());
				r.age_id = int.Parse(res_data["age_id"].ToString());
				r.level_id = int.Parse(res_data["level"].ToString());
				r.name = res_data["name"].ToString();
				r.discovery_points_needed = int.Parse(res_data["discovery_points"].ToString());

				// Unlocks are encoded as strings that PopulateUnlockRewards decodes:
				// "building_<id>", "expansions" or "guilds". Only building keys "1" and "2" are
				// read, so at most two buildings are stored. Example: buildings {"1": 12} becomes
				// "building_12".
				r.unlock = new List<string>();
				Dictionary<string, object> unlock_data = res_data["unlock"] as Dictionary<string, object>;
				foreach (string k in unlock_data.Keys) {

					if (k == "buildings") {
						Dictionary<string, object> buildings_data = unlock_data["buildings"] as Dictionary<string, object>;

						if (buildings_data.ContainsKey("1")) {
							r.unlock.Add("building_" + int.Parse(buildings_data["1"].ToString()));
						}
						if (buildings_data.ContainsKey("2")) {
							r.unlock.Add("building_" + int.Parse(buildings_data["2"].ToString()));
						}
					} else if (k == "expansions") {
						r.unlock.Add("expansions");
					} else if (k == "guilds") {
						r.unlock.Add("guilds");
					}
				}

				// Goods stays null when the price has no goods entry, and
				// PopulateRequiredResources checks for that null.
				r.price = new GameResources();
				Dictionary<string, object> price_data = res_data["price"] as Dictionary<string, object>;
				if (price_data.Count > 0) {
					if (price_data.ContainsKey("wealth")) {
						r.price.Wealth = int.Parse(price_data["wealth"].ToString());
					}
					if (price_data.ContainsKey("workers")) {
						r.price.Workers = int.Parse(price_data["workers"].ToString());
					}
					if (price_data.ContainsKey("goods")) {

						r.price.Goods = new Dictionary<int, int>();

						Dictionary<string, object> goods_need = price_data["goods"] as Dictionary<string, object>;

						foreach (string g_id in goods_need.Keys) {
							// Goods are keyed by the good id parsed from the JSON key string, with
							// the required amount as the value.
							r.price.Goods.Add(int.Parse(g_id), int.Parse(goods_need[g_id].ToString()));
						}
					}
				}


				StaticData.PlayerResearches.Add(r.id, r);
			}

		}

		// Parse player Researches Data
		if (jsonResults.ContainsKey("player_researches")) {

			// Player progress must be parsed after the definitions, because parsePlayerResearches
			// indexes existing entries and a research id not defined above throws
			// KeyNotFoundException.
			parsePlayerResearches(jsonResults["player_researches"]);

		}

		// Populate all tech items
		foreach (ResearchItem item in Items.Values) {
			// The back-reference is set before PopulateItem on every load.
			item.techWindow = this;
			item.PopulateItem();
		}

		//If we don't do this, the scroll transform GetSize() stays being 1300.
		//The buffer stops in the few tiles before the end.
		ScrollContent.GetComponent<ScrollerOptimization>().GetNextLevelBorder();

		scrollingCoroutine = StartCoroutine(MoveSliderToFirstInactive());
	}

	/// <summary>
	/// Updates existing research entries in place with spent points and the three flags.
	/// bool.TryParse is case-insensitive, so "True" from a boolean's ToString parses; any text it
	/// cannot parse sets the flag to false.
	/// </summary>
	private void parsePlayerResearches(object jsonData) {

		List<object> player_researches = jsonData as List<object>;

		foreach (object player_d in player_researches) {

			Dictionary<string, object> data = player_d as Dictionary<string, object>;

			int r_id = int.Parse(data["research_id"].ToString());
			StaticData.PlayerResearches[r_id].discovery_points_spend = int.Parse(data["discovery_points"].ToString());

			bool.TryParse(data["active"].ToString(), out StaticData.PlayerResearches[r_id].active);
			bool.TryParse(data["paid"].ToString(), out StaticData.PlayerResearches[r_id].paid);
			bool.TryParse(data["researched"].ToString(), out StaticData.PlayerResearches[r_id].researched);

		}

	}


	public void ShowPopup(int research_id, bool justUpdate = false) {
		// The selected id is stored first, so every later Populate method and callback works on
		// this research until the popup closes.
		ResearchId = research_id;

		if (!StaticData.PlayerResearches[ResearchId].active) {
			// Trying to research not enough researched?
			return;
		}

		PopupTitle.text = Translations.Translate(StaticData.PlayerResearches[ResearchId].name);

		// Picks one of three stages. Not paid shows spend points; paid but not researched shows
		// the unlock cost; researched replays the celebration (false) and returns before the
		// rewards and popup animation.
		if (!StaticData.PlayerResearches[ResearchId].paid) {

			PopulateSpendPoints(justUpdate);

			spendPointsHolder.SetActive(true);
			unlockCostHolder.SetActive(false);
			unlockDoneHolder.SetActive(false);

		} else if (!StaticData.PlayerResearches[ResearchId].researched) {

			PopulateUnlockCost();

			spendPointsHolder.SetActive(false);
			unlockCostHolder.SetActive(true);
			unlockDoneHolder.SetActive(false);

		} else {

			//Customized popup for celebration and windows sound
			CelebrationScreen.Show(StaticData.PlayerResearches[ResearchId], this, false);
			return;
		}

		PopulateUnlockRewards(UnlockItem1, UnlockItem2);

		// Stops any show or hide still running so two scale animations never fight over the popup.
		if (DiscoveryPopupAnimation != null) {
			StopCoroutine(DiscoveryPopupAnimation);
		}
		DiscoveryPopupAnimation = StartCoroutine(ShowPopupWindow());

	}

	/// <summary>
	/// Decodes the first two unlock strings into the two reward slots. Both slots are hidden when
	/// nothing unlocks, and the second is hidden when only one entry exists. Example: "building_12"
	/// strips the prefix and calls PopulateBuilding(12).
	/// </summary>
	public void PopulateUnlockRewards (TechnologyUnlockItem itemOne, TechnologyUnlockItem itemTwo) {
		if (StaticData.PlayerResearches[ResearchId].unlock.Count == 0) {
			itemOne.gameObject.SetActive (false);
			itemTwo.gameObject.SetActive (false);

		} else {
			//if the first reward is a building
			itemOne.gameObject.SetActive (true);
			if (StaticData.PlayerResearches [ResearchId].unlock [0].StartsWith ("building")) {
				itemOne.PopulateBuilding (
					int.Parse (StaticData.PlayerResearches [ResearchId].unlock [0].Replace ("building_", string.Empty))
				);
			} else if (StaticData.PlayerResearches [ResearchId].unlock [0].Equals ("expansions")) {
				itemOne.PopulateExpansions ();
				//expansions unlocked
			} else if (StaticData.PlayerResearches [ResearchId].unlock [0].Equals ("guilds")) {
				itemOne.PopulateGuilds ();
				//guilds unlocked
			}

			if (StaticData.PlayerResearches[ResearchId].unlock.Count > 1) {
				itemTwo.gameObject.SetActive (true);

				if (StaticData.PlayerResearches [ResearchId].unlock [1].StartsWith ("building")) {
					itemTwo.PopulateBuilding (
						int.Parse (StaticData.PlayerResearches [ResearchId].unlock [1].Replace ("building_", string.Empty))
					);
				} else if (StaticData.PlayerResearches [ResearchId].unlock [1].Equals ("expansions")) {
					itemTwo.PopulateExpansions ();
				} else if (StaticData.PlayerResearches [ResearchId].unlock [1].Equals ("guilds")) {
					itemTwo.PopulateGuilds ();
				}
			} else {
				itemTwo.gameObject.SetActive (false);
			}
		}
	}

	private void PopulateSpendPoints(bool justUpdate) {

		// Gems Research
		GemsResearchPrice = 0;
		// The gem button starts hidden and disabled. The check_dp_price reply may arrive before or
		// after the bar animation ends, and OnResearchGemsRequestDone decides then whether to show
		// it.
		btnText3.transform.parent.gameObject.SetActive(false);
		btnText3.transform.parent.GetComponent<Button>().interactable = false;
		btn3Active = false;
		ApiService.instance.Call("researches/check_dp_price/" + ResearchId + ".json", null, OnResearchGemsRequestDone);

		if (DiscoveryBarAnimation != null) {
			StopCoroutine(DiscoveryBarAnimation);
		}

		// The skip button stays visible until the bar coroutine finishes, and its visibility is
		// read below to tell whether that coroutine is still running.
		btnPopupSkipAnimations.SetActive(true);


		// Required Resources
		if (!justUpdate) {
			PopulateRequiredResources(resourcesHolder, ResourceItem);
		}

		// Use Points
		btnText1.text = string.Format(Translations.Translate("technology_menu_popup_use_point"), 1);

		// With no points, only the gem button is offered and button 2 is hidden.
		if (StaticData.Player.discovery_points == 0) {

			btnText2.text = string.Format(Translations.Translate("technology_menu_popup_use_points"), 2);
			btn2Point = 0;

			btnText3.transform.parent.gameObject.SetActive(true);
			btnText2.transform.parent.gameObject.SetActive(false);

			btn1Active = false;
			btn2Active = false;
			btn3Active = true;

		} else if (StaticData.Player.discovery_points == 1) {

			btnText2.text = string.Format(Translations.Translate("technology_menu_popup_use_points"), 2);
			btnText2.transform.parent.gameObject.SetActive(false);
			btn2Point = 0;

			btn1Active = true;
			btn2Active = false;

		} else {

			// Button 2 spends min(held, missing). Example: 5 held, 10 needed, 7 spent gives
			// missing 3, so btn2Point is 3 and no gems are offered. With 2 held and 3 missing,
			// btn2Point is 2 and the gem button is shown.
			btn2Point = StaticData.Player.discovery_points;
			int research_missing = StaticData.PlayerResearches[ResearchId].discovery_points_needed - StaticData.PlayerResearches[ResearchId].discovery_points_spend;
			if (research_missing < btn2Point) {
				btn2Point = research_missing;	
			} else {
				btnText3.transform.parent.gameObject.SetActive(true);

				btn3Active = true;
			}

			btnText2.text = string.Format(Translations.Translate("technology_menu_popup_use_points"), btn2Point.ToString());

			btn1Active = true;
			// When exactly one point would be spent, button 2 is disabled because button 1 already
			// does that.
			btn2Active = btn2Point != 1;

			btnText2.transform.parent.gameObject.SetActive(btn2Active);
		}

		// StartCoroutine runs the body at once up to its first yield. With nothing spent and the
		// research unfinished, the whole coroutine completes inside this call.
		Coroutine barAnimation = StartCoroutine(
			PopulateDiscoveryPoints(
				StaticData.PlayerResearches[ResearchId].discovery_points_spend, 
				StaticData.PlayerResearches[ResearchId].discovery_points_needed,
				justUpdate
			)
		);
		// The coroutine hides the skip button when it ends, so a hidden button means it already finished.
		DiscoveryBarAnimation = btnPopupSkipAnimations.activeSelf ? barAnimation : null;

	}

	/// <summary>
	/// The gem price request is asynchronous; its reply only fills the gem button text.
	/// </summary>
	private void PopulateUnlockCost() {

		// Gems Unlock
		ApiService.instance.Call("researches/check_research_price/" + ResearchId + ".json", null, OnUnlockGemsRequestDone);

		UnlockPopupTitle.text = string.Format(Translations.Translate("technology_menu_popup_successfully_discovered"), Translations.Translate(StaticData.PlayerResearches[ResearchId].name));

		PopulateRequiredResources(UnlockPopupResourcesHolder, ResourceLongItem, Translations.Translate("resources_required"));

		// The plain unlock text shows only when StaticData.canBuy accepts the price; otherwise the
		// gem button shows instead.
		if (StaticData.canBuy(StaticData.PlayerResearches[ResearchId].price)) {
			btnGemsUnlock.gameObject.SetActive(false);
			txtUnlockBtn.gameObject.SetActive(true);
		} else {
			btnGemsUnlock.gameObject.SetActive(true);
			txtUnlockBtn.gameObject.SetActive(false);
		}

	}

	private void PopulateUnlockDone() {

		UnlockDoneTextDiscovery.text = string.Format(Translations.Translate("technology_menu_popup_successfully_discovered"), Translations.Translate(StaticData.PlayerResearches[ResearchId].name));
		UnlockDoneTextUnlock.text = string.Format(Translations.Translate("technology_menu_popup_successfully_unlocked"), Translations.Translate(StaticData.PlayerResearches[ResearchId].name));

	}

	/// <summary>
	/// Rebuilds the list from scratch: one prefab instance for wealth, one for workers, and one per
	/// good. Each shows price/held, wrapped in red rich text when the price exceeds the amount
	/// held. The prefix and a space are put in front, so an empty prefix still leaves a leading
	/// space. Example: wealth price 500 with 300 held turns red and records 200 missing.
	/// </summary>
	private void PopulateRequiredResources(GameObject parent, GameObject prefab, string Prefix = "") {

		// Destroy is deferred to the end of the frame, so old children still exist while the new
		// ones are added.
		ClearAllChild(parent.transform);

		string strAmount = "";

		unlockMissingResources = new GameResources();

		// Wealth
		if (StaticData.PlayerResearches[ResearchId].price.Wealth > 0) {

			GameObject res_item = GameObject.Instantiate(prefab) as GameObject;
			res_item.transform.SetParent(parent.transform);
			// SetParent keeps the world transform by default, so local scale and position are
			// reset to fit inside the layout.
			res_item.transform.localScale = Vector3.one;
			res_item.transform.localPosition = Vector3.zero;

			strAmount = StaticData.NumberFormat(StaticData.PlayerResearches[ResearchId].price.Wealth, false) + "/" + StaticData.NumberFormat(StaticData.MyCastle.wealth, false);
			if (StaticData.PlayerResearches[ResearchId].price.Wealth > StaticData.MyCastle.wealth) {
				strAmount = "<color=red>" + strAmount + "</color>";
			}

			res_item.GetComponent<ResourceItem>().PopulateWealth(Prefix + " " + strAmount);

			unlockMissingResources.Wealth = StaticData.PlayerResearches[ResearchId].price.Wealth - StaticData.MyCastle.wealth;

		}

		// Workers
		if (StaticData.PlayerResearches[ResearchId].price.Workers > 0) {

			GameObject res_item = GameObject.Instantiate(prefab) as GameObject;
			res_item.transform.SetParent(parent.transform);
			res_item.transform.localScale = Vector3.one;
			res_item.transform.localPosition = Vector3.zero;

			strAmount = StaticData.NumberFormat(StaticData.PlayerResearches[ResearchId].price.Workers, false) + "/" + StaticData.NumberFormat(StaticData.MyCastle.workers, false);
			if (StaticData.PlayerResearches[ResearchId].price.Workers > StaticData.MyCastle.workers) {
				strAmount = "<color=red>" + strAmount + "</color>";
			}

			res_item.GetComponent<ResourceItem>().PopulateWorkers(Prefix + " " + strAmount);

			unlockMissingResources.Workers = StaticData.PlayerResearches[ResearchId].price.Workers - StaticData.MyCastle.workers;

		}

		// Goods
		if (StaticData.PlayerResearches[ResearchId].price.Goods != null && StaticData.PlayerResearches[ResearchId].price.Goods.Count > 0) {

			unlockMissingResources.Goods = new Dictionary<int, int>();

			foreach (int g_id in StaticData.PlayerResearches[ResearchId].price.Goods.Keys) {

				int g_owned = StaticData.PlayerResearches[ResearchId].price.Goods[g_id];
				// A good missing from MyGoods counts as zero held.
				int g_player = 0;

				if (StaticData.MyGoods.ContainsKey(g_id)) {
					g_player = StaticData.MyGoods[g_id];
				}

				GameObject res_item = GameObject.Instantiate(prefab) as GameObject;
				res_item.transform.SetParent(parent.transform);
				res_item.transform.localScale = Vector3.one;
				res_item.transform.localPosition = Vector3.zero;


				strAmount = StaticData.NumberFormat(g_owned, false) + "/" + StaticData.NumberFormat(g_player, false);
				if (g_owned > g_player) {
					strAmount = "<color=red>" + strAmount + "</color>";
				}

				res_item.GetComponent<ResourceItem>().PopulateGoods(g_id, Prefix + " " + strAmount);

				unlockMissingResources.Goods.Add(g_id, g_owned - g_player);
			
			}

		}

		// Marks the layout for rebuild so the layout group positions the new children.
		LayoutRebuilder.MarkLayoutForRebuild(parent.GetComponent<RectTransform>());

	}

	/// <summary>
	/// Animates the discovery bar and then applies the button states. The fill starts from 0 unless
	/// justUpdate is set, in which case it moves from the current fill. When spent equals needed it
	/// changes the popup from spend points to unlock cost. It ends by clearing its own handle and
	/// hiding the skip button, which PopulateSpendPoints relies on.
	/// </summary>
	private IEnumerator PopulateDiscoveryPoints(int current, int total, bool justUpdate) {

		if(!justUpdate) {
			DiscoveryPointsProgress.fillAmount = 0f;
		}

		DiscoveryPointsText.text = current + "/" + total;
		// Target fill is spent divided by needed, clamped to 0 to 1. Example: 7 of 10 gives 0.7.
		float fillAmount = Mathf.Clamp01((float)current / (float)total);

		float maxTime = 2.5f;
		double currentTime = 0f;
		float smoothState = 0f;

		// With nothing spent there is nothing to animate, so the bar snaps and the buttons are
		// enabled right away.
		if (current > 0) {
			btnText1.transform.parent.GetComponent<Button>().interactable = false;
			btnText2.transform.parent.GetComponent<Button>().interactable = false;
			btnText3.transform.parent.GetComponent<Button>().interactable = false;

			GuiManager.gui.SetToGrayscale(btnText1.transform.parent.gameObject, true);
			GuiManager.gui.SetToGrayscale(btnText2.transform.parent.gameObject, true);
			GuiManager.gui.SetToGrayscale(btnText3.transform.parent.gameObject, true);


			// Runs for a fixed 2.5 seconds instead of stopping at the target. The buttons stay
			// disabled and gray for that whole time.
			while (currentTime < maxTime) {
				currentTime += Time.deltaTime;

				DiscoveryPointsProgress.fillAmount = Mathf.SmoothDamp(DiscoveryPointsProgress.fillAmount, fillAmount, ref smoothState, 0.8f);

				yield return new WaitForEndOfFrame();

			}

		}

		DiscoveryPointsProgress.fillAmount = fillAmount;

		btnText1.transform.parent.GetComponent<Button>().interactable = btn1Active;
		btnText2.transform.parent.GetComponent<Button>().interactable = btn2Active;
		btnText3.transform.parent.GetComponent<Button>().interactable = btn3Active;

		// Gray is removed only from buttons that end up active, so inactive buttons keep the gray
		// look from above.
		if (btn1Active) {
			GuiManager.gui.RemoveGrayscale(btnText1.transform.parent.gameObject, true);
		}
		if (btn2Active) {
			GuiManager.gui.RemoveGrayscale(btnText2.transform.parent.gameObject, true);
		}
		if (btn3Active) {
			GuiManager.gui.RemoveGrayscale(btnText3.transform.parent.gameObject, true);
		}

		// The research is fully paid in points, so the spend panel shrinks while the unlock panel
		// grows over 0.5 seconds. At 0.25 seconds both scales are 0.5.
		if (current == total) {

			PopulateUnlockCost();

			spendPointsHolder.transform.localScale = Vector3.one;
			unlockCostHolder.transform.localScale = Vector3.zero;

			spendPointsHolder.SetActive(true);
			unlockCostHolder.SetActive(true);

			maxTime = 0.5f;
			currentTime = 0f;

			while (currentTime < maxTime) {
				currentTime += Time.deltaTime;

				float lerpValue = Mathf.Clamp01((float)currentTime / maxTime);

				spendPointsHolder.transform.localScale = new Vector3(1 - lerpValue, 1 - lerpValue, 1 - lerpValue);
				unlockCostHolder.transform.localScale = new Vector3(lerpValue, lerpValue, lerpValue);


				yield return new WaitForEndOfFrame();
			}

			// Scales are reset to one after the swap so either panel appears full size the next
			// time it is shown.
			spendPointsHolder.SetActive(false);
			unlockCostHolder.SetActive(true);

			spendPointsHolder.transform.localScale = Vector3.one;
			unlockCostHolder.transform.localScale = Vector3.one;

		} else {
			// Brings back the buttons that ConfirmBuyResearch hid while its request was pending.
			spendPointsButtonsHolder.SetActive(true);
		}

		DiscoveryBarAnimation = null;
		btnPopupSkipAnimations.SetActive(false);

	}

	/// <summary>
	/// Activates the popup at zero scale, waits a frame, then scales it up linearly over 0.2
	/// seconds. MainScreen is hidden only once the popup is full size.
	/// </summary>
	private IEnumerator ShowPopupWindow() {

		float maxTime = 0.2f;
		double currentTime = 0f;

		DiscoveryPopup.SetActive(true);

		DiscoveryPopup.transform.localScale = Vector3.zero;

		yield return new WaitForEndOfFrame();


		while (currentTime < maxTime) {
			currentTime += Time.deltaTime;
			DiscoveryPopup.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, (float)currentTime / maxTime);

			yield return new WaitForEndOfFrame();
		}

		DiscoveryPopup.transform.localScale = Vector3.one;
		MainScreen.SetActive(false);

		DiscoveryPopupAnimation = null;

	}

	/// <summary>
	/// Reverses ShowPopupWindow. MainScreen is shown first so it sits behind the shrinking popup,
	/// and the popup is deactivated and reset to full scale at the end.
	/// </summary>
	private IEnumerator HidePopupWindow() {

		float maxTime = 0.2f;
		double currentTime = 0f;

		MainScreen.SetActive(true);

		DiscoveryPopup.transform.localScale = Vector3.one;

		while (currentTime < maxTime) {
			currentTime += Time.deltaTime;
			DiscoveryPopup.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, (float)currentTime / maxTime);

			yield return new WaitForEndOfFrame();
		}

		DiscoveryPopup.SetActive(false);
		DiscoveryPopup.transform.localScale = Vector3.one;

		DiscoveryPopupAnimation = null;

	}

	/// <summary>
	/// Handles the check_dp_price reply. On error it shows a dialog and changes nothing; otherwise
	/// it decides the gem button and then applies the general data in the reply.
	/// </summary>
	private void OnResearchGemsRequestDone(string response) {

		Dictionary<string, object> jsonResults = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

		if (jsonResults.ContainsKey("error")) {

			GuiManager.gui.ShowErrorDialogWindow(jsonResults["error"].ToString(), null, "error_ok");

			return;
		}

		if (jsonResults.ContainsKey("premium_price")) {

			GemsResearchPrice = int.Parse(jsonResults["premium_price"].ToString());

			int current = StaticData.Player.discovery_points;
			int missing = StaticData.PlayerResearches[ResearchId].discovery_points_needed - StaticData.PlayerResearches[ResearchId].discovery_points_spend;

			// Gems are offered only when held points cannot cover the missing points and the price
			// is positive. Example: 10 needed, 4 spent, 3 held gives missing 6, which is more than
			// 3, so gems are offered if the price is above zero.
			if (missing <= current) {
				btn3Active = false;
			} else if (GemsResearchPrice > 0) {

				btnText3.text = string.Format(Translations.Translate("technology_menu_popup_use_gems"), StaticData.NumberFormat(GemsResearchPrice, false));

				btn3Active = true;
		
			} else {
				btn3Active = false;
			}

			// While the bar animation runs, the button is left alone; the coroutine later applies
			// btn3Active to its interactable state when it ends.
			if (DiscoveryBarAnimation == null) {
				btnText3.transform.parent.gameObject.SetActive(btn3Active);
				btnText3.transform.parent.GetComponent<Button>().interactable = btn3Active;
				if (btn3Active) {
					GuiManager.gui.RemoveGrayscale(btnText3.transform.parent.gameObject, true);
				}
			}

		}

		StaticData.ParseJsonData(jsonResults, true);
		HeaderManager.instance.Populate(true);

	}

	private void OnUnlockGemsRequestDone(string response) {

		Dictionary<string, object> jsonResults = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

		if (jsonResults.ContainsKey("error")) {

			GuiManager.gui.ShowErrorDialogWindow(jsonResults["error"].ToString(), null, "error_ok");

			return;
		}

		if (jsonResults.ContainsKey("premium_price")) {

			// A price that does not parse leaves GemsUnlockPrice at 0, and the button text is then
			// left unchanged.
			int.TryParse(jsonResults["premium_price"].ToString(), out GemsUnlockPrice);

			if (GemsUnlockPrice > 0) {

				txtGemsUnlockBtn.text = string.Format(Translations.Translate("technology_menu_popup_use_gems"), StaticData.NumberFormat(GemsUnlockPrice, false));

			}

		} else {

			// A reply without premium_price is treated only as a general data update.
			StaticData.ParseJsonData(jsonResults, true);
			HeaderManager.instance.Populate(true);
		}
	}


	/// <summary>
	/// Button 1 spends one point and button 2 spends btn2Point. Button 3 buys the missing points
	/// with gems and confirms only through the missing-resources window callback. Both points
	/// buttons confirm immediately.
	/// </summary>
	public void OnBuyClick(int btn_id) {
		buyWithGems = false;
		spendPoints = 1;

		if (btn_id == 2) {
			spendPoints = btn2Point;
		}

		if (btn_id == 3) {
			buyWithGems = true;
			spendPoints = 0;

			GameResources missingRes = new GameResources();
			// Points still needed after using every held point. Example: 10 - 4 - 3 = 3.
			missingRes.DiscoveryPoints = StaticData.PlayerResearches[ResearchId].discovery_points_needed - StaticData.PlayerResearches[ResearchId].discovery_points_spend - StaticData.Player.discovery_points;

			GuiManager.gui.ShowMissingResourcesWindow(ConfirmBuyResearch);
			GuiManager.gui.missingResourceWindow.Populate(missingRes);
		}

		if(!buyWithGems)
			ConfirmBuyResearch();
	}

	private void ConfirmBuyResearch() {

		// The gems field is sent only for a gem purchase.
		Dictionary<string, string> data = new Dictionary<string, string>();

		if (buyWithGems) {
			data.Add("gems", GemsResearchPrice.ToString());
		}


		// The buttons stay hidden with a loading text until OnAddPointsDone, which brings them
		// back on error or through the bar coroutine on success.
		spendPointsButtonsHolder.SetActive(false);
		txtSpendPointsLoading.SetActive(true);
		ApiService.instance.Call("researches/add_points/" + ResearchId + "/" + spendPoints + ".json", data, OnAddPointsDone, true);
	}

	/// <summary>
	/// Applies the add_points reply. On error it restores the buttons; otherwise it updates
	/// StaticData, then the selected research, then redraws the popup, the tree items and the
	/// header.
	/// </summary>
	public void OnAddPointsDone(string response) {

		Dictionary<string, object> jsonResults = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

		txtSpendPointsLoading.SetActive(false);

		if (jsonResults.ContainsKey("error")) {

			GuiManager.gui.ShowErrorDialogWindow(jsonResults["error"].ToString(), null, "error_ok");

			spendPointsButtonsHolder.SetActive(true);

			return;
		}

		StaticData.ParseJsonData(jsonResults, true);

		//Updates the content of the discovery window with the new information
		if (jsonResults.ContainsKey("player_research")) {

			Dictionary<string,object> research_data = jsonResults["player_research"] as Dictionary<string,object>;

			int r_id = int.Parse(research_data["research_id"].ToString());

			bool.TryParse(research_data["active"].ToString(), out StaticData.PlayerResearches[r_id].active);
			bool.TryParse(research_data["researched"].ToString(), out StaticData.PlayerResearches[r_id].researched);
			bool.TryParse(research_data["paid"].ToString(), out StaticData.PlayerResearches[r_id].paid);

			int.TryParse(research_data["discovery_points"].ToString(), out StaticData.PlayerResearches[r_id].discovery_points_spend);

			if (StaticData.PlayerResearches[r_id].paid) {
				if(StaticData.PlayerResearches[r_id].discovery_points_spend != StaticData.PlayerResearches[r_id].discovery_points_needed) {
					//Force this to trigger the transition to celebration on paid
					StaticData.PlayerResearches[r_id].discovery_points_spend = StaticData.PlayerResearches[r_id].discovery_points_needed;
				}
			}

		}

		// Show PopUp
		PopulateSpendPoints(true);

		// Populate all tech items
		foreach (ResearchItem item in Items.Values) {
			item.PopulateItem();
		}

		HeaderManager.instance.Populate(true);

	}

	// Unlock Click - unlock with Wealth and Workers
	public void OnUnlockClick(bool useGems) {

		// The plain unlock button stays disabled until OnUnlockDone re-enables it, whether the
		// request succeeds or fails.
		txtUnlockBtn.transform.parent.GetComponent<Button>().interactable = false;

		buyWithGems = useGems;

		// A gem unlock waits for confirmation in the missing-resources window, filled from the
		// shortfall computed by the last PopulateRequiredResources. A resource unlock plays a
		// sound, if a sound instance exists, and confirms immediately.
		if (buyWithGems) {
			GuiManager.gui.ShowMissingResourcesWindow(ConfirmUnlockResearch);
			GuiManager.gui.missingResourceWindow.Populate(unlockMissingResources);
		} else {
			//We're unlocking research using resources
			if(WindowsSounds.instance != null) {
				WindowsSounds.instance.Play(WindowsSounds.instance.DiscoveryTapToUnlock);
			}
		}

		if(!buyWithGems)
			ConfirmUnlockResearch();
	}

	private void ConfirmUnlockResearch() {

		Dictionary<string, string> data = new Dictionary<string, string>();

		if (buyWithGems) {
			// The gem button is disabled while the request runs, and OnUnlockDone re-enables it.
			txtGemsUnlockBtn.transform.parent.GetComponent<Button>().interactable = false;

			data.Add("gems", GemsUnlockPrice.ToString());
		} 
				
		ApiService.instance.Call("researches/research/" + ResearchId + ".json", data, OnUnlockDone, true);

	}

	public void OnUnlockDone(string response) {

		// Both buttons are re-enabled before the error check, so they are usable again even after
		// a failed request.
		txtGemsUnlockBtn.transform.parent.GetComponent<Button>().interactable = true;
		txtUnlockBtn.transform.parent.GetComponent<Button>().interactable = true;

		Dictionary<string, object> jsonResults = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

		if (jsonResults.ContainsKey("error")) {

			GuiManager.gui.ShowErrorDialogWindow(jsonResults["error"].ToString(), null, "error_ok");

			return;
		}

		StaticData.ParseJsonData(jsonResults, true);

		// Parse researches
		if (jsonResults.ContainsKey("player_researches")) {
			parsePlayerResearches(jsonResults["player_researches"]);
		}

		foreach (ResearchItem item in Items.Values) {
			item.PopulateItem();
		}

		// Records the research in PlayerPlayedResearches only once, so repeated unlock replies add
		// no duplicate.
		if (!StaticData.PlayerPlayedResearches.Contains(ResearchId))
			StaticData.PlayerPlayedResearches.Add(ResearchId);

		// The research is read before OnCloseDiscoveryPopup, because that call resets ResearchId
		// to 0.
		Research currentResearch = StaticData.PlayerResearches [ResearchId];
		CelebrationScreen.Show(currentResearch, this, true);

		OnCloseDiscoveryPopup();

		HeaderManager.instance.Populate(true);

		//If we don't do this, the scroll transform GetSize() stays being 1300.
		//The buffer stops in the few tiles before the end.
		ScrollContent.GetComponent<ScrollerOptimization>().GetNextLevelBorder();

	}

	public void OnCloseDiscoveryPopup() {
		// Clears the selection and replaces any running popup animation with the hide animation.
		ResearchId = 0;

		if (DiscoveryPopupAnimation != null) {
			StopCoroutine(DiscoveryPopupAnimation);
		}
		DiscoveryPopupAnimation = StartCoroutine(HidePopupWindow());

	}

	/// <summary>
	/// Jumps the bar straight to its final state. It applies the same button and panel results as
	/// the end of PopulateDiscoveryPoints but without the scale cross-fade, and resets both panel
	/// scales in case the fade was stopped halfway.
	/// </summary>
	public void StopProgressBarAnimation() {
		if (DiscoveryBarAnimation != null) {
			StopCoroutine(DiscoveryBarAnimation);
		}

		int current = StaticData.PlayerResearches[ResearchId].discovery_points_spend;
		int total = StaticData.PlayerResearches[ResearchId].discovery_points_needed;
		DiscoveryPointsText.text = current + "/" + total;
		float fillAmount = Mathf.Clamp01((float)current / (float)total);



		DiscoveryPointsProgress.fillAmount = fillAmount;

		btnText1.transform.parent.GetComponent<Button>().interactable = btn1Active;
		btnText2.transform.parent.GetComponent<Button>().interactable = btn2Active;
		btnText3.transform.parent.GetComponent<Button>().interactable = btn3Active;

		if (btn1Active) {
			GuiManager.gui.RemoveGrayscale(btnText1.transform.parent.gameObject, true);
		}
		if (btn2Active) {
			GuiManager.gui.RemoveGrayscale(btnText2.transform.parent.gameObject, true);
		}
		if (btn3Active) {
			GuiManager.gui.RemoveGrayscale(btnText3.transform.parent.gameObject, true);
		}

		if (current == total) {

			PopulateUnlockCost();

			spendPointsHolder.SetActive(false);
			unlockCostHolder.SetActive(true);

			spendPointsHolder.transform.localScale = Vector3.one;
			unlockCostHolder.transform.localScale = Vector3.one;

		} else {
			spendPointsButtonsHolder.SetActive(true);
		}

		btnPopupSkipAnimations.SetActive(false);
	}

	/// <summary>
	/// Children are gathered into a list before being destroyed. Destroy takes effect only after
	/// the current frame's update, so the parent still lists them until then.
	/// </summary>
	private void ClearAllChild(Transform parent) {

		List<GameObject> toDestroy = new List<GameObject>();

		foreach (Transform child in parent) {

			toDestroy.Add(child.gameObject);

		}

		foreach (GameObject obj in toDestroy) {
			Destroy(obj);
		}

		toDestroy = null;
	}
}
