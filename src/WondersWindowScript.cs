/*
 * Shows a wonder's detail window for a castle. PopulateWonder resets the view, loads the piece
 * sprites and requests stats: for the player's own castle with the upgrade button, for other
 * castles through the visit call with castle_id. OnWonderRequestDone and OnPointSpended parse the
 * JSON reply into level, points, donor rows and current bonuses. CurrentPoints and TotalPoints are
 * shared with ShowProgress, which animates the bar. progressRoutine keeps a single animation
 * running at a time. Each donate click spends one discovery point, or opens the inventory when the
 * player has none.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class WondersWindowScript : WindowScript
{
	public Text Title;
	public List<Image> WonderPieces;
	public Image ProgressBarImage;
	public Text ProgressBarText;
	public Text CurrentLevel;
	public Transform ScrollerContent;
	public GameObject blueprintContribute;
	public WonderRewards RewardsPrefab;
	public GameObject UpgradeButton;

	/// <summary>
	/// CurrentWonder and CastleId are kept for the later donate and upgrade calls.
	/// </summary>
	private int CurrentWonder;
	private int CastleId;
	private int TotalPoints;
	private int CurrentPoints;
	/// <summary>
	/// The running bar animation. It is stopped before a new one starts so two coroutines don't
	/// both drive fillAmount, and ShowProgress clears it when done.
	/// </summary>
	private Coroutine progressRoutine = null;

	public void PopulateWonder(int wonderId, int castleId)
	{
		CurrentWonder = wonderId;
		CastleId = castleId;

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		if (castleId == StaticData.MyCastle.id)
		{
			UpgradeButton.SetActive(true);
			// The reply arrives later in OnWonderRequestDone; the title, sprites and reset below
			// are applied right away.
			ApiService.instance.Call("wonders/" + CurrentWonder.ToString() + ".json", parameters, OnWonderRequestDone, false);
		}
		else
		{
			UpgradeButton.SetActive(false);
			parameters.Add("castle_id", castleId.ToString());
			ApiService.instance.Call("wonders/" + CurrentWonder.ToString() + "/visit.json", parameters, OnWonderRequestDone, false);
		}
		string wonderName = StaticData.BuildingsInfo[wonderId].name;
		Title.text = Translations.Translate(wonderName);


		// Sprites are assigned in load order, one per Image in WonderPieces.
		Sprite[] wonderPics = Resources.LoadAll<Sprite>("Buildings/Wonders/" + wonderName);
		ProgressBarImage.fillAmount = 0;
		ProgressBarText.text = string.Empty;

		int counter = 0;
		foreach (Image img in WonderPieces)
		{
			img.sprite = wonderPics[counter++];
		}
		// Old donor rows are removed now; new ones come from the reply.
		ClearAllDonators();
	}		

	/// <summary>
	/// Children are gathered into a list first and then destroyed, rather than destroyed while
	/// iterating ScrollerContent.
	/// </summary>
	void ClearAllDonators()
	{
		List<GameObject> objListToRemove = new List<GameObject>();
		foreach (Transform c in ScrollerContent)
		{
			objListToRemove.Add(c.gameObject);
		}
		foreach (GameObject obj in objListToRemove)
		{
			Destroy(obj);
		}
	}

	void OnWonderRequestDone(string response)
	{
		Dictionary<string, object> resultInfo = Json.Deserialize(response) as Dictionary<string, object>;
		Dictionary<string, object> wonderInfo = resultInfo["wonder_stats"] as Dictionary<string, object>;

		CurrentLevel.text = string.Format(Translations.Translate("build_menu_wonders_current_to_next"), wonderInfo["level"].ToString());
		// The JSON values are converted through their string form.
		TotalPoints = int.Parse(wonderInfo["total_points"].ToString());
		CurrentPoints = int.Parse(wonderInfo["points"].ToString());
		
		// The bar restarts from zero on each reply, and ShowProgress animates it up.
		ProgressBarImage.fillAmount = 0;
		ProgressBarText.text = "0/" + StaticData.NumberFormat(TotalPoints);

		if(progressRoutine != null)
			StopCoroutine(progressRoutine);
		progressRoutine = StartCoroutine(ShowProgress());

		if (wonderInfo.ContainsKey("donations"))
			StartCoroutine(PopulateDonations(wonderInfo["donations"]));

		RewardsPrefab.ClearAll();
		if (wonderInfo.ContainsKey("bonuses_current_level"))
		{
			Dictionary<string, object> bonuses = wonderInfo["bonuses_current_level"] as Dictionary<string, object>;
			foreach (string bonusName in bonuses.Keys)
			{
				RewardsPrefab.ShowBonus(bonusName, StaticData.NumberFormat(int.Parse(bonuses[bonusName].ToString())));
			}
		}
	}

	/// <summary>
	/// Clears old rows and waits until end of frame before adding one row per donor from the list.
	/// </summary>
	IEnumerator PopulateDonations(object donators)
	{
		ClearAllDonators();

		yield return new WaitForEndOfFrame();

		List<object> danations = donators as List<object>;
		foreach (object donator in danations)
		{
			Dictionary<string, object> player = donator as Dictionary<string, object>;
			GameObject pItem = Instantiate(blueprintContribute);
			pItem.transform.SetParent(ScrollerContent);
			pItem.transform.localScale = Vector3.one;
			// Each new row is moved to the top, so rows end up in reverse order of the reply.
			pItem.transform.SetAsFirstSibling();

			string description = string.Format(Translations.Translate ("build_menu_wonders_forge_points"), player["points"].ToString());
			bool blueprints = false;
			// The blueprint icon shows when a reward is present and isn't "0".
			if(player.ContainsKey("reward") && player["reward"].ToString() != "0")
				blueprints = true;
			
			pItem.GetComponent<WonderContributer>().Populate(player["avatar"].ToString(), player["user"].ToString(), description, blueprints);
		}
	}

	public void OnDonateClick()
	{
		// With no discovery points, no request is sent and the inventory opens on discovery points
		// instead.
		if (StaticData.Player.discovery_points == 0)
		{
			InventoryWindowScript.isDiscoveryPoints = true;
			GuiManager.gui.ShowInventoryWindow();
		}
		else
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("castle_id", CastleId.ToString());
			parameters.Add("points", "1");
			ApiService.instance.Call("wonders/" + CurrentWonder.ToString() + "/donate.json", parameters, OnPointSpended, true);
		}
	}

	/// <summary>
	/// An error reply is only shown. Otherwise the points update, the bar animates from its current
	/// fill, donors are rebuilt, and the whole reply goes to StaticData.ParseJsonData before the
	/// header refreshes.
	/// </summary>
	void OnPointSpended(string response)
	{
		Dictionary<string, object> resultInfo = Json.Deserialize(response) as Dictionary<string, object>;
		if (resultInfo.ContainsKey("error"))
		{ // show error only
		  GuiManager.gui.ShowErrorDialogWindow(resultInfo["error"].ToString());
		}
		else
		{
			// The check is for "wonder_stats", the same key the code reads below.
			if (resultInfo.ContainsKey("wonder_stats"))
			{
				Dictionary<string, object> stats = resultInfo["wonder_stats"] as Dictionary<string, object>;
				CurrentPoints = int.Parse(stats["points"].ToString());
				if (progressRoutine != null)
					StopCoroutine(progressRoutine);
				progressRoutine = StartCoroutine(ShowProgress());

				if (stats.ContainsKey("donations"))
					StartCoroutine(PopulateDonations(stats["donations"]));
			}

			StaticData.ParseJsonData(resultInfo, true);
			HeaderManager.instance.Populate(true);
		}
	}

	public void OnUpgradeClick()
	{
		GuiManager.gui.OpenWindow((int)StaticData.Windows.Buildings);
		BuildWindowScript.callbackWindow = (int)StaticData.Windows.Wonders;
		// Relies on OpenWindow having made the build window current; that window then opens this
		// wonder.
		BuildWindowScript build = GuiManager.gui.currentWindow as BuildWindowScript;
		build.OnWonderClick(CurrentWonder);
	}

	public void OnXClick()
	{
		if (Village.instance.GameMode == Mode.Neighbor)
		{
			GuiManager.gui.OpenWindow((int)StaticData.Windows.NeighborCastle);
		}
		else
		{
			OnCloseClick();
		}
	}

	/// <summary>
	/// Eases fill toward CurrentPoints/TotalPoints with SmoothDamp (0.5 smoothing time) and shows
	/// the rounded fill times the total each frame. For example, with 300 of 1200 points the target
	/// is 0.25, and a fill of 0.1 shows 120. The loop ends on reaching the target or after about 2
	/// seconds, then the exact values are set. A fill already at or above the target skips the
	/// loop, and Clamp01 keeps the final fill within 0..1.
	/// </summary>
	IEnumerator ShowProgress()
	{
		float currentVelocity = 0f;
		float fillMax = (float)CurrentPoints / TotalPoints;
		float timeCount = 0;
		while(ProgressBarImage.fillAmount < fillMax && timeCount < 2)
		{
			ProgressBarImage.fillAmount = Mathf.SmoothDamp(ProgressBarImage.fillAmount, fillMax, ref currentVelocity, 0.5f);
			ProgressBarText.text = StaticData.NumberFormat((int)(Mathf.Round(ProgressBarImage.fillAmount * TotalPoints))) + "/" + StaticData.NumberFormat(TotalPoints);
			timeCount += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		ProgressBarImage.fillAmount = Mathf.Clamp01((float)CurrentPoints / TotalPoints);
		ProgressBarText.text = StaticData.NumberFormat(CurrentPoints) + "/" + StaticData.NumberFormat(TotalPoints);
		progressRoutine = null;
	}
}
