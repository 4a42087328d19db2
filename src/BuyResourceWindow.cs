/*
 * Shows a window for buying storage packages of workers or wealth with gems. PopulateWorkers or
 * PopulateWealth resets the view and requests the package list. The reply handler parses up to
 * four packages into storageItems, and PopulateWorkersItems or PopulateWealthItems then draws them
 * and animates the buttons in. Whichever of workersParent or wealthParent is active is the only
 * record of the current mode, and OnBuyPackage and OnBuyResponse read it to pick the type. A
 * purchase posts to the fill endpoint, and its reply reloads the same list and shows how much was
 * added.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class BuyResourceWindow : WindowScript {

	public Text title;
	
	public GameObject workersParent;
	
	public GameObject wealthParent;
	
	public GameObject btnWorkersBuy;
	public GameObject btnWealthBuy;

	public ScaleInScript[] buyButtonsWorkers;

	public ScaleInScript[] buyButtonsWealth;

	public Text[] workersAmountTexts;

	public Text[] wealthAmountTexts;

	public Text[] workersPricesTexts;

	public Text[] wealthPricesTexts;

	public Text[] workersDescriptions;

	public Text[] wealthDescriptions;
	
	class StorageItem {
		public int amount;
		public int priceGems;
	}
	
	/// <summary>
	/// One slot for each of package_1 to package_4 from the list last received. A null slot means
	/// the package was absent or empty. Each list reply replaces the array, and OnBuyPackage reads
	/// it.
	/// </summary>
	StorageItem[] storageItems;

	public GameObject storageFullGO;
	
	public GameObject loadingText;

	public void PopulateWealth() {
		title.text = Translations.Translate("buy_resources_wealth_storage");
		HideButtons(buyButtonsWealth);

		loadingText.SetActive(true);
		storageFullGO.SetActive(false);
		workersParent.SetActive(false);
		wealthParent.SetActive(false);
		// While the wealth list is shown, the workers button is offered and the wealth one is
		// hidden. PopulateWorkers does the reverse.
		btnWorkersBuy.SetActive(true);
		btnWealthBuy.SetActive(false);

		ApiService.instance.Call("players/storages/list/wealth.json", null, OnWealthPackagesResponse);
	}

	public void PopulateWorkers() {
		title.text = Translations.Translate("buy_resources_workers_storage");
		HideButtons(buyButtonsWorkers);

		loadingText.SetActive(true);
		storageFullGO.SetActive(false);
		workersParent.SetActive(false);
		wealthParent.SetActive(false);
		btnWorkersBuy.SetActive(false);
		btnWealthBuy.SetActive(true);

		ApiService.instance.Call("players/storages/list/workers.json", null, OnWorkersPackagesResponse);
	}

	/// <summary>
	/// Sets each button to zero scale and clears isRunning, so a later ScaleInButtons pass grows it
	/// from nothing.
	/// </summary>
	void HideButtons(ScaleInScript[] scaleInScripts) {
		for (int i = 0; i < scaleInScripts.Length; i++) {
			scaleInScripts[i].transform.localScale = Vector3.zero;
			scaleInScripts[i].isRunning = false;
		}
	}

	/// <summary>
	/// Starts one button every 0.06 seconds, so four buttons begin at 0.06, 0.12, 0.18 and 0.24
	/// seconds.
	/// </summary>
	IEnumerator ScaleInButtons(ScaleInScript[] scaleInScripts) {
		for (int i = 0; i < scaleInScripts.Length; i++) {
			yield return new WaitForSeconds (0.06f);
			scaleInScripts [i].StartScaleIn ();
		}
	}
	
	void PopulateWorkersItems() {
		// Only a null array stops drawing; an array of four null slots is still drawn as four
		// empty packages.
		if (storageItems == null) {
			return;
		}
		
		loadingText.SetActive (false);
		workersParent.SetActive (true);
		wealthParent.SetActive (false);
		
		bool hideScaleInButtons = true;
		// Assumes four slots and at least four entries in each of the workers UI arrays.
		for (int i = 0; i < 4; i++) {
			// Amount and price
			if (storageItems[i] != null && storageItems [i].priceGems <= StaticData.Player.credits) {
				workersAmountTexts [i].text = "+" + StaticData.NumberFormat (storageItems [i].amount, false);
				workersPricesTexts [i].text = StaticData.NumberFormat (storageItems [i].priceGems, false);
				GuiManager.gui.RemoveGrayscale (buyButtonsWorkers [i].gameObject, true);
				workersPricesTexts[i].color = Color.black;

				hideScaleInButtons = false;
			} else {
				workersAmountTexts [i].text = "+0";
				workersPricesTexts [i].text = "0";
				GuiManager.gui.SetToGrayscale (buyButtonsWorkers [i].gameObject, true);
				
				if(storageItems[i] != null && storageItems [i].priceGems > StaticData.Player.credits) {
					workersAmountTexts [i].text = "+" + StaticData.NumberFormat (storageItems [i].amount, false);
					workersPricesTexts [i].text = StaticData.NumberFormat (storageItems [i].priceGems, false);
					workersPricesTexts[i].color = Color.red;
					GuiManager.gui.RemoveGrayscale (workersPricesTexts[i].gameObject, true);

					hideScaleInButtons = false;
				}
			}
			// Description
			switch (i) {
				// Slots 0 to 3 fill the translated description's placeholder with 10%, 20%, 50%
				// and 100%.
				case(0) :
					workersDescriptions[i].text = string.Format(Translations.Translate("resources_buy_description"), "10%");
					break;
				case(1) :
					workersDescriptions[i].text = string.Format(Translations.Translate("resources_buy_description"), "20%");
					break;
				case(2) :
					workersDescriptions[i].text = string.Format(Translations.Translate("resources_buy_description"), "50%");
					break;
				case(3) :
					workersDescriptions[i].text = string.Format(Translations.Translate("resources_buy_description"), "100%");
					break;
			}
		}
		// The storage-full notice shows only when all four slots were null; an unaffordable
		// package still counts as available.
		storageFullGO.SetActive (hideScaleInButtons);

		// Scale in
		StartCoroutine (ScaleInButtons (buyButtonsWorkers));
	}
	
	/// <summary>
	/// Same slot, colour and storage-full rules as PopulateWorkersItems, applied to the wealth
	/// arrays and panel.
	/// </summary>
	void PopulateWealthItems() {
		if (storageItems == null) {
			return;
		}
		
		loadingText.SetActive (false);
		workersParent.SetActive (false);
		wealthParent.SetActive (true);

		bool hideScaleInButtons = true;
		for (int i = 0; i < 4; i++) {
			// Amount and price
			if (storageItems[i] != null && storageItems [i].priceGems <= StaticData.Player.credits) {
				wealthAmountTexts [i].text = "+" + StaticData.NumberFormat (storageItems [i].amount, false);
				wealthPricesTexts [i].text = StaticData.NumberFormat (storageItems [i].priceGems, false);
				GuiManager.gui.RemoveGrayscale (buyButtonsWealth [i].gameObject, true);
				wealthPricesTexts[i].color = Color.black;

				hideScaleInButtons = false;
			} else {
				wealthAmountTexts [i].text = "+0";
				wealthPricesTexts [i].text = "0";
				GuiManager.gui.SetToGrayscale (buyButtonsWealth [i].gameObject, true);

				if(storageItems[i] != null && storageItems [i].priceGems > StaticData.Player.credits) {
					wealthAmountTexts [i].text = "+" + StaticData.NumberFormat (storageItems [i].amount, false);
					wealthPricesTexts [i].text = StaticData.NumberFormat (storageItems [i].priceGems, false);
					wealthPricesTexts [i].color = Color.red;
					GuiManager.gui.RemoveGrayscale (wealthPricesTexts[i].gameObject, true);

					hideScaleInButtons = false;
				}
			}

			// Description
			switch (i) {
				case(0) :
					wealthDescriptions[i].text = string.Format(Translations.Translate("resources_buy_description"), "10%");
					break;
				case(1) :
					wealthDescriptions[i].text = string.Format(Translations.Translate("resources_buy_description"), "20%");
					break;
				case(2) :
					wealthDescriptions[i].text = string.Format(Translations.Translate("resources_buy_description"), "50%");
					break;
				case(3) :
					wealthDescriptions[i].text = string.Format(Translations.Translate("resources_buy_description"), "100%");
					break;
			}

		}
		storageFullGO.SetActive (hideScaleInButtons);
		
		// Scale in
		StartCoroutine (ScaleInButtons (buyButtonsWealth));
	}

	private void OnWorkersPackagesResponse(string response) {
		// A fresh array of four nulls is made before the error check, so an error reply leaves
		// every slot null and nothing is drawn.
		storageItems = new StorageItem[4];

		var jsonResponse = Json.Deserialize(response) as Dictionary<string, object>;

		if (jsonResponse.ContainsKey("error")) {
			Debug.Log("Error on receiving workers storage items" + jsonResponse["error"].ToString());
			return;
		}

		if (jsonResponse.ContainsKey ("storage_packages")) {
			var storagePackages = jsonResponse["storage_packages"] as Dictionary<string, object>;

			// Keys package_1 to package_4 map to slots 0 to 3. A missing or empty package leaves
			// its slot null, and a missing workers or credits key leaves that field at 0.
			for(int i = 1; i < 5; i++) {
				string key = string.Format("package_{0}", i);
				if (storagePackages.ContainsKey(key)) {
					var package = storagePackages[key] as Dictionary<string, object>;
					if(package.Count > 0) {
						storageItems[i-1] = new StorageItem();
					} else {
						continue;
					}
					
					if(package.ContainsKey("workers")) {
						storageItems[i-1].amount = int.Parse(package["workers"].ToString());
					}
					
					if(package.ContainsKey("credits")) {
						storageItems[i-1].priceGems = int.Parse(package["credits"].ToString());
					}
				}
			}
		}

		// Called before drawing, so the affordability test compares against
		// StaticData.Player.credits as read after this call.
		StaticData.ParseJsonData (jsonResponse, true);

		PopulateWorkersItems ();
	}

	/// <summary>
	/// Same parsing as OnWorkersPackagesResponse, but the amount is read from the wealth key.
	/// </summary>
	private void OnWealthPackagesResponse(string response) {
		storageItems = new StorageItem[4];

		var jsonResponse = Json.Deserialize(response) as Dictionary<string, object>;

		if (jsonResponse.ContainsKey("error")) {
			Debug.Log("Error on receiving wealth storage items" + jsonResponse["error"].ToString());
			return;
		}
		
		if (jsonResponse.ContainsKey ("storage_packages")) {
			var storagePackages = jsonResponse["storage_packages"] as Dictionary<string, object>;
			for(int i = 1; i < 5; i++) {
				string key = string.Format("package_{0}", i);
				if (storagePackages.ContainsKey(key)) {
					var package = storagePackages[key] as Dictionary<string, object>;
					if(package.Count > 0) {
						storageItems[i-1] = new StorageItem();
					} else {
						continue;
					}

					if(package.ContainsKey("wealth")) {
						storageItems[i-1].amount = int.Parse(package["wealth"].ToString());
					}
					
					if(package.ContainsKey("credits")) {
						storageItems[i-1].priceGems = int.Parse(package["credits"].ToString());
					}
				}
			}
		}

		StaticData.ParseJsonData (jsonResponse, true);
		
		PopulateWealthItems ();
	}

	/// <summary>
	/// type is 1-based: 3 selects storageItems[2] and is sent as package_3.
	/// </summary>
	public void OnBuyPackage(int type) {
		if (storageItems [type - 1] == null) {
			// For an empty slot, shows the full-storage text if the workers panel is open and
			// workers are at their storage limit, or if wealth is at its limit. Either way,
			// nothing is bought.
			if((workersParent.activeSelf == true && StaticData.MyCastle.workers == StaticData.MyCastle.storage_workers) || 
			   (StaticData.MyCastle.wealth == StaticData.MyCastle.storage_wealth)) {
				GuiManager.gui.ShowFadeOutText(Translations.Translate("buy_resources_full_storage"), 2f, 2f, Screen.height / 2.2f);
			}
			return;
		}
		
		int priceGems = storageItems [type - 1].priceGems;
		
		// Too few gems opens the gems store instead of sending a request.
		if (StaticData.Player.credits < priceGems) {
			
			GemsStore.isComingFromSomewhere = true;
			GuiManager.gui.ShowGemsStore ();
			return;
		}
		
		
		var param = new Dictionary<string, string> ();
		// The active panel decides the type parameter.
		param.Add ("type", workersParent.activeSelf == true ? "workers" : "wealth");
		param.Add ("package", string.Format("package_{0}", type));

		ApiService.instance.Call("players/storages/fill.json", param, OnBuyResponse, true);
	}

	private void OnBuyResponse(string response) {
		var jsonResponse = Json.Deserialize(response) as Dictionary<string, object>;

		if (jsonResponse.ContainsKey("error")) {
			Debug.Log("Error on filling the storage storage items" + jsonResponse["error"].ToString());
			return;
		}

		// Counts are read before the reply is parsed, so the shown gain is the difference. For
		// example, 120 workers before and 170 after displays 50.
		int workers = StaticData.MyCastle.workers;
		int wealth = StaticData.MyCastle.wealth;

		StaticData.ParseJsonData (jsonResponse, true);
		HeaderManager.instance.Populate (true);

		int buyedRes;
		Sprite sprite;
		string addedText;

		// Reloads the list for the panel that was open, which also hides its buttons again and
		// animates them back in.
		if (workersParent.activeSelf) {
			PopulateWorkers();

			buyedRes = StaticData.MyCastle.workers - workers;
			sprite = StaticData.getIcon ("workers");
			addedText = Translations.Translate ("resources_added_workers");

			GuiManager.gui.ShowFadeOutImageText (buyedRes.ToString(), sprite, addedText, 2, 2, Screen.height / 2.2f);

		} else {
			PopulateWealth ();

			buyedRes = StaticData.MyCastle.wealth - wealth;
			sprite = StaticData.getIcon ("wealth");
			addedText = Translations.Translate ("resources_added_wealth");

			GuiManager.gui.ShowFadeOutImageText (buyedRes.ToString(), sprite, addedText, 2, 2, Screen.height / 2.2f);
		}
	}

	public void CloseStorageWindow() {
		GuiManager.gui.CloseActiveWindow (false);
	}
}
