/*
 * Drives the gem store window. PopulateWindow hides the starter-pack slot when pack 3 is not in
 * StaticData.paymentPacks and shifts the remaining slots to close the gap, then staggers each
 * button's scale-in. The relogin threshold is 600 while the store is open and goes back to 60 on
 * Close. A completed purchase reply refreshes player data and shows the gems received. It removes
 * the starter pack once bought and then runs a one-shot static callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class GemsStore : WindowScript
{
	private const int StarterPackId = 3;

	public static bool isComingFromSomewhere = false;
	public static System.Action paymentCallback = null;

	public ScaleInScript[] scaleItems;

	private int selectedPackId;

	private bool isPopulated = false;
	private bool isWaiting = false;


	public override void PopulateWindow()
	{
		// This guard stops a reopen from shifting the slots a second time.
		if (!isPopulated) {
			if (!StaticData.paymentPacks.ContainsKey(StarterPackId)) {
				scaleItems[0].gameObject.SetActive(false);

				// Walking backward hands each slot its predecessor's original position before that
				// one is overwritten. For four slots, slot 3 takes slot 2's spot, slot 2 takes
				// slot 1's and slot 1 takes slot 0's, so the visible slots fill positions 0 to 2.
				for (int i = scaleItems.Length - 1; i > 0; i--) {
					Transform prev = scaleItems[i - 1].transform;
					Transform next = scaleItems[i].transform;
					next.localPosition = prev.localPosition;
				}
			}

			isPopulated = true;
		}

		StartCoroutine(ScaleInButtons());
		StaticData.reloginThreshold = 600;
	}


	private IEnumerator ScaleInButtons()
	{
		for (int i = 0; i < scaleItems.Length; i++) {
			scaleItems[i].transform.localScale = UnityEngine.Vector3.zero;
			scaleItems[i].isRunning = false;
		}

		// Every button starts at zero scale for a frame before any animation begins.
		yield return new UnityEngine.WaitForEndOfFrame();

		int startIndex = 0;
		int length = scaleItems.Length;

		if (StaticData.paymentPacks.ContainsKey(StarterPackId)) {
			// With the starter pack present, only indices 0 to 5 animate, so at least six items
			// are needed.
			length = 6;
		} else {
			startIndex = 1;
		}

		for (int i = startIndex; i < length; i++) {
			// There is a 0.06 s gap before each button, so six buttons finish starting after about
			// 0.36 s.
			yield return new UnityEngine.WaitForSeconds(0.06f);
			scaleItems[i].StartScaleIn();
		}
	}


	public void OnPackPurchase(int id)
	{
		switch (id) {
			case 1:
				PaymentsManager.GooglePurchaseProduct("com.prirovio.ragewar.package2");
				break;
			case 2:
				PaymentsManager.GooglePurchaseProduct("com.prirovio.ragewar.package3");
				break;
			case 3:
				PaymentsManager.GooglePurchaseProduct("com.prirovio.ragewar.package1");
				break;
			case 4:
				PaymentsManager.GooglePurchaseProduct("com.prirovio.ragewar.package4");
				break;
			case 5:
				PaymentsManager.GooglePurchaseProduct("com.prirovio.ragewar.package5");
				break;
			case 6:
				PaymentsManager.GooglePurchaseProduct("com.prirovio.ragewar.package6");
				break;
			case 7:
				PaymentsManager.GooglePurchaseProduct("com.prirovio.ragewar.package7");
				break;
			// An unknown id buys the same product as case 1.
			default:
				PaymentsManager.GooglePurchaseProduct("com.prirovio.ragewar.package2");
				break;
		}
	}


	private void OnHackRequestDone(string response)
	{
		Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
		StaticData.ParseJsonData(data, true);
		HeaderManager.instance.Populate(true);

		int purchasedAmount = StaticData.paymentPacks[selectedPackId];
		UnityEngine.Sprite sprite = StaticData.getIcon("crystal");
		string text = Translations.Translate("gems_buy_success");

		GuiManager.gui.ShowFadeOutImageText(purchasedAmount.ToString(), sprite, text, 2.5f, 3f, 0f);

		// The starter pack can be bought only once. Clearing isPopulated makes PopulateWindow
		// repeat the hide-and-shift.
		if (selectedPackId == StarterPackId) {
			StaticData.paymentPacks.Remove(StarterPackId);
			isPopulated = false;
			this.PopulateWindow();
		}

		isWaiting = false;

		if (paymentCallback != null) {
			paymentCallback();
			// Clearing the callback after calling it makes each registered callback run only once.
			paymentCallback = null;
		}
	}


	public void Close()
	{
		if (GuiManager.gui.currentWindow == this) {
			GuiManager.gui.CloseActiveWindow(false);
		}

		PaymentsManager.Init();
		StaticData.reloginThreshold = 60;
		this.CloseWindow();
	}


	public override void OnOpenFinishedCallback()
	{
		// This static flag is set from outside; the hint shows once and the flag is then reset.
		if (isComingFromSomewhere) {
			GuiManager.gui.ShowFadeOutText(Translations.Translate("gemsstore_add_more_gems"), 2f, 3f, 0f);
			isComingFromSomewhere = false;
		}
	}
}
