/*
 * Runs the build menu window. It shows a grid of category buttons; clicking one fills a horizontal
 * slider with the available buildings of that type. A wonders branch loads the wonder list from
 * the server, opens one wonder's build or upgrade screen, and sends donate and upgrade requests.
 * Server replies come back through ApiService callbacks, which parse the JSON with MiniJSON,
 * redraw the panels and pass the data on to StaticData. CurrentWonder, the point totals, the
 * premium prices and the missing-resource figures are filled by OnSingleWondersRequestDone and
 * must be set before the donate, build and upgrade handlers read them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class BuildWindowScript : WindowScript {
	/// <summary>
	/// Window id to return to from a wonder screen, with -1 meaning none. OnBackButtonClick only
	/// acts on 12, and the value is reset to -1 after that return or when the window finishes
	/// closing.
	/// </summary>
	public static int callbackWindow = -1;
	public Text txtTitle;

	public GameObject Slider;
	public GameObject SliderGroup;
	public GameObject BuildingItem;
	public GameObject WonderItem;
	public GameObject MainButtons;
	public GameObject BackButton;
	public GameObject CloseButton;
	public GameObject Footer;

	public GameObject WonderScreen;
	public GameObject UpgradeScreen;

	public Image WonderPointsProgress;
	public Image UpgradePointsProgress;
	public Text WonderPointsText;
	public Text UpgradePointsText;

	public GameObject WonderPremiumBtn;
	public GameObject WonderNormalBtn;
	public GameObject UpgradeBlueprintNormal;
	public GameObject UpgradeBlueprintPremium;
	public GameObject UpgradeGoodsNormal;
	public GameObject UpgradeGoodsPremium;
	public Text WonderPremiumPrice;
	public Text UpgradeBlueprintPrice;
	public Text UpgradeGoodsPrice;

	public WonderRewards WonderRewardsScreen;
	public WonderRewards UpgradeRewardsScreen;

	public Text UpgradeCurrentLevel;

	public List<GameObject> Ribons;

	public List<WonderPictureElement> WonderScreenPicture;
	public List<WonderPictureElement> UpdateScreenPicture;

	public List<ResourceItem> WonderScreenResources;
	public List<ResourceItem> UpdateScreenResources;

	public List<GameObject> CategoriesImages;
	public List<GameObject> CategoriesTextImages;

	public ScaleInScript[] scaleInScripts;
	/// <summary>
	/// ScaleInScript components of the slider items built for the current list, in creation order.
	/// StartScaleEffects plays them in reverse.
	/// </summary>
	List<ScaleInScript> scaleItems = new List<ScaleInScript>();

	public RawImage[] categoriesGlows;
	public Button wondersBtn;

	public ScrollRect scroller;

	public Material newBuildingsMaterial;

	public CelebrationScript wonderCelebrationScreen;
	/// <summary>
	/// Set by both upgrade confirm handlers, so the next single-wonder reply with a level above
	/// zero opens the celebration screen once. Cleared on an error reply or after the screen is
	/// shown.
	/// </summary>
	bool shouldShowCelebrationScreen;

	/// <summary>
	/// For each good id, the amount required minus the amount owned, taken from the last
	/// single-wonder reply. It is negative when more is owned than needed, and it is handed to the
	/// missing-resources window.
	/// </summary>
	Dictionary<int, int> currentWonderMissingGoods;
	/// <summary>
	/// Random blueprints still needed: the total asked for minus one for each blueprint kind
	/// already held at least once.
	/// </summary>
	int requiredBlueprintsCount;

	/// <summary>
	/// Id, point totals and premium prices of the wonder screen now shown. A price of zero means
	/// the normal action is offered instead of the premium one.
	/// </summary>
	int CurrentWonder;
	int TotalPoints;
	int CurrentPoints;
	int BlueprintPrice;
	int GoodsPrice;

	/// <summary>
	/// Clears old slider items first, then returns to the category grid and scales the buttons in
	/// one by one.
	/// </summary>
	public override void PopulateWindow() {
		OnCloseCallback ();

		txtTitle.text = Translations.Translate("build_menu_title");

		MainButtons.SetActive (true);
		Slider.SetActive (false);
		BackButton.SetActive (false);
		CloseButton.SetActive (true);
		WonderScreen.SetActive (false);
		UpgradeScreen.SetActive (false);
		Footer.SetActive (true);

		PopulateCategories ();
		StartCoroutine (ScaleInButtons ());
	}

	/// <summary>
	/// Every button is zeroed before waiting for the end of the frame, so none is drawn at full
	/// size. Each scale-in then starts 0.06 s after the previous one; with 8 buttons, the last
	/// starts about 0.48 s after the first.
	/// </summary>
	IEnumerator ScaleInButtons()
	{
		for (int i = 0; i < scaleInScripts.Length; i++) {
			scaleInScripts [i].transform.localScale = Vector3.zero;
			scaleInScripts [i].isRunning = false;
		}
		yield return new WaitForEndOfFrame ();

		for (int i = 0; i < scaleInScripts.Length; i++) {
			yield return new WaitForSeconds (0.06f);
			scaleInScripts [i].StartScaleIn ();
		}
	}

	/// <summary>
	/// Greys out categories with no available building, and marks categories holding newly unlocked
	/// buildings with a ribbon and the glow material. Within one category, the last building
	/// visited decides the glow, because a building that is not newly unlocked sets it back to
	/// null.
	/// </summary>
	void PopulateCategories(){
		HideNewLabel ();
		Dictionary<int, bool> availableCategories = new Dictionary<int, bool>	();
		// Every category starts unavailable. Keys run from 0 to CategoriesImages.Count - 1, so a
		// mapped index beyond that range is never marked.
		for (int i = 0; i < CategoriesImages.Count; i ++) {
			availableCategories.Add(i, false);
		}

		foreach (int buildingId in StaticData.AvailableBuildings) {
			int cat = CategoryNameToNumber (StaticData.BuildingsInfo [buildingId].type);
			// Types outside the known list map to -1 and are skipped entirely.
			if (cat == -1) {
				continue;
			}

			if (StaticData.BuildingsInfo [buildingId].newlyUnlocked) {

				// The length checks keep a category index from running past shorter ribbon or glow
				// lists.
				if (Ribons.Count > cat) {
					Ribons [cat].SetActive (true);
				}

				if (categoriesGlows.Length > cat)
					categoriesGlows [cat].material = newBuildingsMaterial;
			} else {
				if (categoriesGlows.Length > cat)
					categoriesGlows [cat].material = null;
			}
			
			//Tutorial
			if(StaticData.MyCastle.tutorial_step > 0) {
				// During the tutorial, only building 2 lights its category and counts it as
				// available. Every other building is skipped here after its ribbon and glow were
				// already set, so its category stays grey.
				if(buildingId == 2)
				{
					categoriesGlows [cat].material = newBuildingsMaterial;
				}else {
					continue;
				}
			}
			//END OF Tutorial
			
			if(availableCategories.ContainsKey(cat)) {
				availableCategories [cat] = true;
			}
		}

		// CategoriesTextImages is indexed with the same i, so it needs at least as many entries as
		// CategoriesImages.
		for (int i = 0; i < CategoriesImages.Count; i ++) {
			if (availableCategories [i]) {
				GuiManager.gui.RemoveGrayscale (CategoriesImages [i], false);
				GuiManager.gui.RemoveGrayscale (CategoriesTextImages [i], false);
			} else {
				GuiManager.gui.SetToGrayscale (CategoriesImages [i], false);
				GuiManager.gui.SetToGrayscale (CategoriesTextImages [i], false);
			}
		}

		//Tutorial
		if(StaticData.MyCastle.tutorial_step > 0) {
			// In the tutorial, the back and close buttons and the footer stay hidden on the grid
			// as well.
			BackButton.SetActive(false);
			CloseButton.SetActive(false);
			Footer.SetActive(false);
		}
		//END OF Tutorial
		
		if (StaticData.MyCastle.wondersUnlocked) {
			wondersBtn.interactable = true;
			GuiManager.gui.RemoveGrayscale (wondersBtn.gameObject, true);
		} else {
			wondersBtn.interactable = false;
			GuiManager.gui.SetToGrayscale (wondersBtn.gameObject, true);
		}
	}

	/// <summary>
	/// Clears every ribbon and glow before PopulateCategories sets them again, so marks from an
	/// earlier opening do not stay.
	/// </summary>
	void HideNewLabel(){
		foreach (GameObject ribbon in Ribons) {
			ribbon.SetActive(false);
		}
		for (int i = 0; i < categoriesGlows.Length; i ++)
			categoriesGlows [i].material = null;
	}
	
	/// <summary>
	/// Turns a building type string into the index 0 to 7 used for CategoriesImages, Ribons and
	/// categoriesGlows. Any other string gives -1.
	/// </summary>
	int CategoryNameToNumber(string name){
		if (name == "House")
			return 0;
		if (name == "WealthBuilding")
			return 1;
		if (name == "GoodsBuilding")
			return 2;
		if (name == "CulturalBuilding")
			return 3;
		if (name == "MilitaryBuilding")
			return 4;
		if (name == "DefensiveBuilding")
			return 5;
		if (name == "Road")
			return 6;
		if (name == "Building::Wonder")
			return 7;
		return -1;
	}
	
	/// <summary>
	/// Closes the window at once when StaticData.MyCastleBuildings has an entry with key 0.
	/// </summary>
	public override void OnOpenCallback() {
		if (StaticData.MyCastleBuildings != null && StaticData.MyCastleBuildings.ContainsKey (0)) {
			GuiManager.gui.CloseActiveWindow(false);
		}
	}

	/// <summary>
	/// Destroys the slider items and deactivates the category buttons' objects. PopulateWindow
	/// calls this first so it starts from an empty slider.
	/// </summary>
	public override void OnCloseCallback() {
		ClearChildItems ();
		for (int i = 0; i < scaleInScripts.Length; i++) 
			scaleInScripts [i].gameObject.SetActive (false);
	}

	public override void OnCloseFinishedCallback(){
		callbackWindow = -1;
	}

	/// <summary>
	/// Each slider item was set as first sibling, so the last one created sits leftmost, and
	/// walking the list backwards grows them from the left. Example: ids 3, 5, 8 appear as 8, 5, 3
	/// on screen, and 8 grows first. The scroll is pinned to the left edge on every step.
	/// </summary>
	IEnumerator StartScaleEffects(){
		for (int i = scaleItems.Count - 1; i >= 0; i--) {
			scaleItems [i].StartScaleIn ();
			scroller.horizontalNormalizedPosition = 0;
			yield return new WaitForSeconds (0.06f);
		}
	}
	
	/// <summary>
	/// CategoryIndex is a building type string, not a number. It is matched against BuildingsInfo
	/// types and picks the title, and during the tutorial only "WealthBuilding" gets through.
	/// </summary>
	public void OnCategoryClick(string CategoryIndex){
		//Tutorial
		if(StaticData.MyCastle.tutorial_step > 0 && CategoryIndex != "WealthBuilding"){
			return;
		}
		//END OF Tutorial

		scaleItems.Clear ();

		List<int> Ids = new List<int> ();

		foreach (int key in StaticData.BuildingsInfo.Keys) {
			if (StaticData.BuildingsInfo [key].type != CategoryIndex)
				continue;
			if (!StaticData.AvailableBuildings.Contains (key))
				continue;
			Ids.Add (key);
		}

		// With no available building in the category, nothing is built and the view does not
		// switch.
		if (Ids.Count == 0)
			return;

		// Ids are sorted ascending; because each item is placed first, the highest id ends up
		// leftmost.
		Ids.Sort ();

		for (int i = 0; i < Ids.Count; i++) {
			GameObject go = (GameObject)Instantiate (BuildingItem);
			go.transform.SetParent (SliderGroup.transform);
			go.transform.localScale = Vector3.zero;
			go.transform.SetAsFirstSibling ();
			go.GetComponent<BuildingElement> ().BuildingId = Ids [i];
			scaleItems.Add(go.GetComponent<ScaleInScript>());
		}

		StartCoroutine (StartScaleEffects ());

		switch (CategoryIndex) {
		case "MilitaryBuilding":
			txtTitle.text = Translations.Translate ("build_menu_military_title");
			break;
		case "WealthBuilding":
			txtTitle.text = Translations.Translate ("build_menu_wealth_title");
			break;
		case "House":
			txtTitle.text = Translations.Translate ("build_menu_houses_title");
			break;
		case "GoodsBuilding":
			txtTitle.text = Translations.Translate ("build_menu_goods_title");
			break;
		case "DefensiveBuilding":
			txtTitle.text = Translations.Translate ("build_menu_defense_title");
			break;
		case "CulturalBuilding":
			txtTitle.text = Translations.Translate ("build_menu_culture_title");
			break;
		case "Road":
			txtTitle.text = Translations.Translate ("build_menu_road_title");
			break;
		// An unknown type shows its raw string as the title.
		default:
			txtTitle.text = CategoryIndex;
			break;
		}

		//Tutorial
		if(StaticData.MyCastle.tutorial_step > 0) {
			Tutorial.instance.OnBuildCategorieClick();
		}
		//END OF Tutorial

		MainButtons.SetActive (false);
		Slider.SetActive (true);
		BackButton.SetActive (true);

		//Tutorial
		if(StaticData.MyCastle.tutorial_step > 0) {
			BackButton.SetActive(false);
			CloseButton.SetActive(false);
			Footer.SetActive(false);
		}
		//END OF Tutorial

		SetMainButtonZeroScale ();
	}

	/// <summary>
	/// Turns the canvas's pixel-perfect mode off while the slider's squared speed is above 2.5 (a
	/// speed of about 1.58), and back on once it is slower. The inner checks avoid setting the flag
	/// when it already has that value.
	/// </summary>
	public void OnScrollValueChange() {
		if (scroller.velocity.sqrMagnitude > 2.5f) {
			if(GuiManager.gui.mainCanvas.pixelPerfect){
				GuiManager.gui.mainCanvas.pixelPerfect = false;
			}
		}
		else if (!GuiManager.gui.mainCanvas.pixelPerfect)
		{	
			GuiManager.gui.mainCanvas.pixelPerfect = true;
		}
	}

	/// <summary>
	/// Does nothing during the tutorial. Otherwise it switches to the slider with a loading title
	/// and requests the wonder list; OnWondersRequestDone builds the items.
	/// </summary>
	public void PopulateWonders(){
		//Tutorial
		if(StaticData.MyCastle.tutorial_step > 0){
			return;
		}
		//END OF Tutorial
		
		txtTitle.text = Translations.Translate ("global_loading");

		MainButtons.SetActive (false);
		WonderScreen.SetActive (false);
		UpgradeScreen.SetActive (false);
		Footer.SetActive (true);
		Slider.SetActive (true);
		BackButton.SetActive (true);

		ApiService.instance.Call ("wonders.json", null, OnWondersRequestDone, false);

		SetMainButtonZeroScale ();
	}

	/// <summary>
	/// Builds one slider item per listed wonder, skipping ids above 1009 and ids 1007 and 1008.
	/// Each item gets its name, level and this window.
	/// </summary>
	void OnWondersRequestDone(string response) {
		txtTitle.text = Translations.Translate ("build_menu_wonders_title");
		Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;

		// An error reply only shows a dialog and leaves the panels as PopulateWonders set them.
		if(data.ContainsKey("error")) {
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
		} else {
			scaleItems.Clear ();
			if(data.ContainsKey("wonders")) {
				List<object> wonders = data["wonders"] as List<object>;
				foreach(object wonder in wonders) {
					Dictionary<string, object> d = wonder as Dictionary<string, object>;
					int wonderId = int.Parse(d["id"].ToString());
					if(wonderId > 1009 || wonderId == 1007 || wonderId == 1008){
						continue;
					}
					GameObject go = (GameObject)Instantiate(WonderItem);
					go.transform.SetParent(SliderGroup.transform);
					go.transform.localScale = Vector3.zero;
					go.transform.SetAsFirstSibling();
					go.GetComponent<WonderElement>().WonderId = wonderId;
					go.GetComponent<WonderElement>().Populate(d["name"].ToString(), string.Format(Translations.Translate("build_menu_wonders_pieces"), d["blueprints_count"].ToString(), "9"), d["level"].ToString(), this);
					scaleItems.Add(go.GetComponent<ScaleInScript>());
				}
			}

			StartCoroutine (StartScaleEffects());

			MainButtons.SetActive (false);
			WonderScreen.SetActive (false);
			UpgradeScreen.SetActive (false);
			Footer.SetActive (true);
			Slider.SetActive (true);
			BackButton.SetActive (true);
		}
	}

	/// <summary>
	/// Stores the id for the later donate, build and upgrade calls, then requests the wonder's
	/// details.
	/// </summary>
	public void OnWonderClick(int WonderId) {
		CurrentWonder = WonderId;
		ApiService.instance.Call ("wonders/" + WonderId.ToString () + ".json", null, OnSingleWondersRequestDone, false);
	}

	/// <summary>
	/// Fills the build screen for level 0 or the upgrade screen for a higher level from one wonder
	/// reply. This handler serves OnWonderClick and both upgrade requests.
	/// </summary>
	void OnSingleWondersRequestDone(string response) {
		Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
		
		if(data.ContainsKey("error")) {
			shouldShowCelebrationScreen = false;
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
		} else {
			Dictionary<string, object> wonderObj = data["wonder"] as Dictionary<string, object>;
			Dictionary<string, object> wonderStatsObj = data["wonder_stats"] as Dictionary<string, object>;

			int newWonderId = int.Parse(wonderObj["id"].ToString());
			string wonderNameEn = wonderObj["name"].ToString();
			TotalPoints = int.Parse(wonderStatsObj["total_points"].ToString());
			CurrentPoints = int.Parse(wonderStatsObj["points"].ToString());
			int level = int.Parse(wonderStatsObj["level"].ToString());
			if(level == 0) {
				int premium = int.Parse(wonderStatsObj["build_price_premium"].ToString());
				// The premium build price is stored on the building info, where OnWonderBuildClick
				// reads it. Zero hides the premium button and ungreys the normal one.
				StaticData.BuildingsInfo[newWonderId].credits_price = premium;
				if(premium == 0) {
					WonderPremiumBtn.SetActive(false);
					GuiManager.gui.RemoveGrayscale(WonderNormalBtn, true);
				} else {
					WonderPremiumBtn.SetActive(true);
					WonderPremiumPrice.text = StaticData.NumberFormat(premium);
					GuiManager.gui.SetToGrayscale(WonderNormalBtn, true);
				}
				// The fill is points over total, clamped to 0..1; for example, 40 of 100 fills
				// 0.4.
				WonderPointsProgress.fillAmount = Mathf.Clamp01((float)CurrentPoints / (float)(TotalPoints));
				WonderPointsText.text = StaticData.NumberFormat(CurrentPoints) + "/" + StaticData.NumberFormat(TotalPoints);

				WonderRewardsScreen.ClearAll();
				if(wonderStatsObj.ContainsKey("bonuses_next_level")) {
					Dictionary<string, object> rewards = wonderStatsObj["bonuses_next_level"] as Dictionary<string, object>;
					foreach(string key in rewards.Keys) {
						WonderRewardsScreen.ShowBonus(key, StaticData.NumberFormat(int.Parse(rewards[key].ToString())));
					}
				}
			} else {
				// Shown only after an upgrade request, because only the upgrade confirm handlers
				// set the flag.
				if(shouldShowCelebrationScreen) {
					wonderCelebrationScreen.ShowWonder(UpgradeRewardsScreen, newWonderId);
					shouldShowCelebrationScreen = false;
				}
				UpgradeCurrentLevel.text = string.Format(Translations.Translate("build_menu_wonders_current_to_next"), level);
				BlueprintPrice = int.Parse(wonderStatsObj["blueprints_price_premium"].ToString());
				GoodsPrice = int.Parse(wonderStatsObj["goods_price_premium"].ToString());
				UpgradeBlueprintNormal.SetActive(BlueprintPrice == 0);
				UpgradeBlueprintPremium.SetActive(BlueprintPrice > 0);
				UpgradeBlueprintPrice.text = StaticData.NumberFormat(BlueprintPrice);
				UpgradeGoodsNormal.SetActive(GoodsPrice == 0);
				UpgradeGoodsPremium.SetActive(GoodsPrice > 0);
				UpgradeGoodsPrice.text = StaticData.NumberFormat(GoodsPrice);
				UpgradePointsProgress.fillAmount = Mathf.Clamp01((float)CurrentPoints / (float)(TotalPoints));
				UpgradePointsText.text = StaticData.NumberFormat(CurrentPoints) + "/" + StaticData.NumberFormat(TotalPoints);

				UpgradeRewardsScreen.ClearAll();
				if(wonderStatsObj.ContainsKey("bonuses_next_level")) {
					Dictionary<string, object> rewards = wonderStatsObj["bonuses_next_level"] as Dictionary<string, object>;
					foreach(string key in rewards.Keys) {
						UpgradeRewardsScreen.ShowBonus(key, StaticData.NumberFormat(int.Parse(rewards[key].ToString())));
					}
				}
			}

			// Sums every count in blueprints_price, then subtracts one for each held kind below.
			// Example: prices {1:1, 2:1, 3:1} give 3, and held {1:2, 3:0} lowers that to 2.
			requiredBlueprintsCount = 0;
			// Sorted by blueprint id, so the picture pieces below are filled in ascending id
			// order. Every priced kind starts at zero held.
			SortedDictionary<int, int> blueprints = new SortedDictionary<int, int>();
			Dictionary<string, object> reqBlueprints = wonderStatsObj["blueprints_price"] as Dictionary<string, object>;
			foreach(KeyValuePair<string, object> blueprint in reqBlueprints) {
				blueprints.Add(int.Parse(blueprint.Key), 0);
				requiredBlueprintsCount += int.Parse(blueprint.Value.ToString());
			}
			// Held counts overwrite the zero placeholders, and a missing blueprints entry counts
			// as nothing held.
			reqBlueprints = wonderStatsObj["blueprints"] as Dictionary<string, object>;
			if(reqBlueprints == null)
				reqBlueprints = new Dictionary<string, object>();
			foreach(KeyValuePair<string, object> blueprint in reqBlueprints) {
				int bpCount = int.Parse(reqBlueprints[blueprint.Key].ToString());
				blueprints[int.Parse(blueprint.Key)] = bpCount;
				if(bpCount > 0)
					requiredBlueprintsCount--;
			}

			currentWonderMissingGoods = new Dictionary<int, int>();

			int goodCount = 0;
			Dictionary<string, object> reqGoods = wonderStatsObj["goods_price"] as Dictionary<string, object>;
			foreach(string key in reqGoods.Keys) {
				int quality = int.Parse(reqGoods[key].ToString());
				int myQ = 0;
				if(StaticData.MyGoods.ContainsKey(int.Parse(key))) {
					myQ = StaticData.MyGoods[int.Parse(key)];
				}
				// Stores required minus owned; for example, 50 needed with 20 owned records 30
				// missing and shows "50/20" in red.
				currentWonderMissingGoods.Add(int.Parse(key), quality - myQ);
				string qs = StaticData.NumberFormat(quality) + "/" + StaticData.NumberFormat(myQ);
				if(quality > myQ) {
					qs = "<color=red>" + qs + "</color>";
				} else {
					qs = "<color=#00ff00>" + qs + "</color>";
				}
				// The counter runs across both slot lists. Once the slots are used up it steps
				// back, so every further good writes into the last slot.
				if(level == 0) {
					WonderScreenResources[goodCount++].PopulateGoods(int.Parse(key), Translations.Translate("resources_required") + " " + qs);
					if(goodCount == WonderScreenResources.Count)
						goodCount--;
				} else {
					UpdateScreenResources[goodCount++].PopulateGoods(int.Parse(key), Translations.Translate("resources_required") + " " + qs);
					if(goodCount == UpdateScreenResources.Count)
						goodCount--;
				}
			}

			// Piece sprites load from a Resources folder named by the wonder's name field. They
			// are paired by position with the pictures in ascending blueprint id, each with its
			// held count.
			Sprite[] pieces = Resources.LoadAll<Sprite>("Buildings/Wonders/" + wonderNameEn);

			int pieceCount = 0;
			foreach(int key in blueprints.Values) {
				if(level == 0) {
					WonderScreenPicture[pieceCount].Populate(pieces[pieceCount++], key);
				} else {
					UpdateScreenPicture[pieceCount].Populate(pieces[pieceCount++], key);
				}
			}
			
			// Only one of the two screens is shown, chosen by the level just read.
			WonderScreen.SetActive (level == 0);
			UpgradeScreen.SetActive (level > 0);
			
			// The whole reply is then passed to StaticData and the header redrawn.
			StaticData.ParseJsonData (data, true);
			HeaderManager.instance.Populate (true);
			
			MainButtons.SetActive (false);
			Footer.SetActive (false);
			Slider.SetActive (false);
			BackButton.SetActive (true);
		}
	}

	/// <summary>
	/// With no discovery points, this opens the inventory in discovery-points mode instead.
	/// Otherwise it donates one point to CurrentWonder.
	/// </summary>
	public void OnSpendPointClick() {
		if (StaticData.Player.discovery_points == 0) {
			InventoryWindowScript.isDiscoveryPoints = true;
			GuiManager.gui.ShowInventoryWindow();
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("castle_id", StaticData.MyCastle.id.ToString());
		parameters.Add("points", "1");

		ApiService.instance.Call ("wonders/" + CurrentWonder.ToString () + "/donate.json", parameters, OnPointSpended, true);
	}

	/// <summary>
	/// Updates only the points, the price buttons and the progress. TotalPoints keeps its value
	/// from the last single-wonder reply, and the build and upgrade panels are not swapped here.
	/// </summary>
	void OnPointSpended(string response) {
		Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;

		if(data.ContainsKey("error")) {
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
		} else {
			if(data.ContainsKey("wonder")) {
				Dictionary<string, object> wonderStatsObj = data["wonder_stats"] as Dictionary<string, object>;

				CurrentPoints = int.Parse(wonderStatsObj["points"].ToString());
				int level = int.Parse(wonderStatsObj["level"].ToString());
				if(level == 0) {
					int premium = int.Parse(wonderStatsObj["build_price_premium"].ToString());
					StaticData.BuildingsInfo[CurrentWonder].credits_price = premium;
					if(premium == 0) {
						WonderPremiumBtn.SetActive(false);
						GuiManager.gui.RemoveGrayscale(WonderNormalBtn, true);
					} else {
						WonderPremiumBtn.SetActive(true);
						WonderPremiumPrice.text = StaticData.NumberFormat(premium);
						GuiManager.gui.SetToGrayscale(WonderNormalBtn, true);
					}
					WonderPointsProgress.fillAmount = Mathf.Clamp01((float)CurrentPoints / (float)(TotalPoints));
					WonderPointsText.text = StaticData.NumberFormat(CurrentPoints) + "/" + StaticData.NumberFormat(TotalPoints);
				} else {
					BlueprintPrice = int.Parse(wonderStatsObj["blueprints_price_premium"].ToString());
					GoodsPrice = int.Parse(wonderStatsObj["goods_price_premium"].ToString());
					UpgradeBlueprintNormal.SetActive(BlueprintPrice == 0);
					UpgradeBlueprintPremium.SetActive(BlueprintPrice > 0);
					UpgradeBlueprintPrice.text = StaticData.NumberFormat(BlueprintPrice);
					UpgradeGoodsNormal.SetActive(GoodsPrice == 0);
					UpgradeGoodsPremium.SetActive(GoodsPrice > 0);
					UpgradeGoodsPrice.text = StaticData.NumberFormat(GoodsPrice);
					UpgradePointsProgress.fillAmount = Mathf.Clamp01((float)CurrentPoints / (float)(TotalPoints));
					UpgradePointsText.text = StaticData.NumberFormat(CurrentPoints) + "/" + StaticData.NumberFormat(TotalPoints);
				}
			}
			
			
			StaticData.ParseJsonData (data, true);
			HeaderManager.instance.Populate (true);
		}
	}

	/// <summary>
	/// Hands the shortfall to the missing-resources window: total minus current minus the player's
	/// points. For example, 100, 40 and 25 give 35, and the result can be negative. Confirming
	/// places the wonder.
	/// </summary>
	public void OnWonderBuildPremiumClick() {
		GameResources gr = new GameResources ();
		gr.DiscoveryPoints = TotalPoints - CurrentPoints - StaticData.Player.discovery_points;
		gr.RandomBlueprint = requiredBlueprintsCount;
		gr.Goods = currentWonderMissingGoods;

		GuiManager.gui.ShowMissingResourcesWindow (OnWonderBuildPremiumConfirm);
		GuiManager.gui.missingResourceWindow.Populate (gr);
	}

	void OnWonderBuildPremiumConfirm() {
		GuiManager.gui.CloseActiveWindow(false);
		Village.instance.NewBuildingPlace(CurrentWonder);
	}

	/// <summary>
	/// Acts only when the stored premium build price is zero.
	/// </summary>
	public void OnWonderBuildClick() {
		if (StaticData.BuildingsInfo [CurrentWonder].credits_price > 0)
			return;

		GuiManager.gui.CloseActiveWindow(false);
		Village.instance.NewBuildingPlace(CurrentWonder);
	}

	/// <summary>
	/// With a premium price, the missing-resources window must be confirmed first; with none, the
	/// upgrade is sent at once.
	/// </summary>
	public void OnUpgradeWithBlueprintsClick() {
		if (BlueprintPrice > 0) {
			GameResources gr = new GameResources ();
			gr.DiscoveryPoints = TotalPoints - CurrentPoints - StaticData.Player.discovery_points;
			gr.RandomBlueprint = requiredBlueprintsCount;
			
			GuiManager.gui.ShowMissingResourcesWindow (UpgradeWithBlueprintsConfirm);
			GuiManager.gui.missingResourceWindow.Populate (gr);
		} else {
			UpgradeWithBlueprintsConfirm();
		}
	}

	/// <summary>
	/// The reply goes to OnSingleWondersRequestDone, which redraws the screen and shows the
	/// celebration when the level is above zero.
	/// </summary>
	void UpgradeWithBlueprintsConfirm() {
		shouldShowCelebrationScreen = true;
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("castle_id", StaticData.MyCastle.id.ToString());
		parameters.Add("blueprints", "true");
		parameters.Add("premium", BlueprintPrice.ToString());

		ApiService.instance.Call ("wonders/" + CurrentWonder.ToString () + "/upgrade.json", parameters, OnSingleWondersRequestDone, true);
	}

	/// <summary>
	/// Same flow as the blueprint upgrade, but the missing-resources window gets goods instead of
	/// blueprints.
	/// </summary>
	public void OnUpgradeWithGoodsClick() {
		if (GoodsPrice > 0) {
			GameResources gr = new GameResources ();
			gr.DiscoveryPoints = TotalPoints - CurrentPoints - StaticData.Player.discovery_points;
			gr.Goods = currentWonderMissingGoods;
			
			GuiManager.gui.ShowMissingResourcesWindow (UpgradeWithGoodsConfirm);
			GuiManager.gui.missingResourceWindow.Populate (gr);
		} else {
			UpgradeWithGoodsConfirm();
		}
	}

	void UpgradeWithGoodsConfirm() {
		shouldShowCelebrationScreen = true;
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("castle_id", StaticData.MyCastle.id.ToString());
		parameters.Add("blueprints", "false");
		parameters.Add("premium", GoodsPrice.ToString());
		
		ApiService.instance.Call ("wonders/" + CurrentWonder.ToString () + "/upgrade.json", parameters, OnSingleWondersRequestDone, true);
	}

	/// <summary>
	/// From a wonder screen, this goes back to window 12 when the wonder was opened from there, and
	/// otherwise reloads the wonder list. From a slider, it returns to the category grid.
	/// </summary>
	public void OnBackButtonClick() {
		if (WonderScreen.activeSelf || UpgradeScreen.activeSelf) {
			if(callbackWindow == 12) {
				GuiManager.gui.OpenWindow(12);
				WondersWindowScript wws = GuiManager.gui.currentWindow as WondersWindowScript;
				wws.PopulateWonder(CurrentWonder, StaticData.MyCastle.id);
				callbackWindow = -1;
			} else {
				ClearChildItems ();
				PopulateWonders ();
			}
		} else {
			MainButtons.SetActive (true);
			Slider.SetActive (false);
			BackButton.SetActive (false);
			WonderScreen.SetActive (false);
			UpgradeScreen.SetActive (false);
			Footer.SetActive (true);
			
			ClearChildItems ();
			txtTitle.text = Translations.Translate ("build_menu_title");
			PopulateCategories ();
			StartCoroutine (ScaleInButtons ());
		}
	}

	/// <summary>
	/// Hides the category buttons by scale while the slider or a wonder screen is shown.
	/// </summary>
	void SetMainButtonZeroScale() {
		for (int i = 0; i < scaleInScripts.Length; i++) 
			scaleInScripts [i].transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// Children are gathered into a list before being destroyed. Unity's Destroy removes them at
	/// the end of the frame, so they stay in the hierarchy until then.
	/// </summary>
	void ClearChildItems() {
		List<GameObject> list = new List<GameObject> ();
		foreach (Transform t in SliderGroup.transform) {
			list.Add (t.gameObject);
		}
		foreach (GameObject go in list) {
			Destroy (go);
		}
		list = null;
	}
}
