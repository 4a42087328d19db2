/*
 * Drives one region of the campaign map, which sits in one of three visual states. Locked shows a
 * red mask. Travelable shows a green mask while travel time remains. Open shows a canvas with a
 * title, icons and stars. Populate picks one of these states. PopulateSubs zooms into the region:
 * it shows the subregion markers, greys the other two regions of its group of three, hides its own
 * overlays and disables its collider. CleanSubs reverses this by repopulating those two siblings
 * and destroying every subregion marker.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class CampaignRegion : MonoBehaviour {

	[HideInInspector]
	public bool 	locked 		= true;
	public SpriteRenderer	Mask;
	public GameObject		Lock;
	public GameObject		Unlock;
	public GameObject		SubRegionsParent;

	[HideInInspector]
	public int			RegionId;
	[HideInInspector]
	public int			TravelId;
	[HideInInspector]
	public GameResources	price;

	[HideInInspector]
	public TimeSpan		travelRemainingTime;
	[HideInInspector]
	public TimeSpan		travelTime;
	[HideInInspector]
	public bool			canTravel;
	[HideInInspector]
	public int			id;
	[HideInInspector]
	public int			cutTravelPrice;

	/// <summary>
	/// Disabled while the subregion markers are shown, and re-enabled by CleanSubs and Populate.
	/// </summary>
	private PolygonCollider2D	polyCollider;

	public CampaignSubRegion[] SubRegions;
	public RegionCanvas RegionCanvasScript;
	public Vector2 CameraPosition;
	public float CameraZoom;

	void Awake()
	{
		polyCollider = GetComponent<PolygonCollider2D>();
	}

	public void PopulateSubs ()
	{
		SubRegionsParent.SetActive(true);

		// Campaign.instance.Regions is indexed directly by RegionId, and ids form groups of three
		// starting at 1, so this remainder finds the two siblings. For example, RegionId 5 gives
		// 2, which selects 4 and 6, while RegionId 6 gives 0, which selects 5 and 4.
		int regionIndex = RegionId % 3;

		switch (regionIndex) {
		case 0:
			Campaign.instance.Regions[RegionId - 1].GreyRegion();
			Campaign.instance.Regions[RegionId - 2].GreyRegion();
			break;
		case 1:
			Campaign.instance.Regions[RegionId + 1].GreyRegion();
			Campaign.instance.Regions[RegionId + 2].GreyRegion();
			break;
		case 2:
			Campaign.instance.Regions[RegionId - 1].GreyRegion();
			Campaign.instance.Regions[RegionId + 1].GreyRegion();
			break;
		default:
			break;
		}

		// Only the first subregion not yet captured is made interactive. With captured flags true,
		// false, false, index 1 gets Populate(true) and the others get Populate(false).
		bool firstUncaptured = true;

		for (int i = 0; i < SubRegions.Length; i++) {

			if(!SubRegions[i].captured && firstUncaptured){
				firstUncaptured = false;
				SubRegions[i].Populate(true);
			} else {
				SubRegions[i].Populate(false);
			}
		}

		Mask.gameObject.SetActive(false);
		Lock.gameObject.SetActive(false);
		Unlock.gameObject.SetActive(false);
		RegionCanvasScript.gameObject.SetActive(false);

		polyCollider.enabled = false;
	}

	public void CleanSubs()
	{
		SubRegionsParent.SetActive(false);

		int regionIndex = RegionId % 3;
		
		switch (regionIndex) {
		case 0:
			Campaign.instance.Regions[RegionId - 1].Populate();
			Campaign.instance.Regions[RegionId - 2].Populate();
			break;
		case 1:
			Campaign.instance.Regions[RegionId + 1].Populate();
			Campaign.instance.Regions[RegionId + 2].Populate();
			break;
		case 2:
			Campaign.instance.Regions[RegionId - 1].Populate();
			Campaign.instance.Regions[RegionId + 1].Populate();
			break;
		default:
			break;
		}

		foreach (CampaignSubRegion sub in SubRegions) {
			sub.CleanUp();
		}

		polyCollider.enabled = true;
	}

	public void Populate ()
	{
		// This reduces to canTravel or not locked, so a locked region that can be travelled to
		// still takes the unlocked path.
		if (locked && canTravel || !locked) {
			UnlockRegion ();
		} else {
			LockRegion ();
		}

		SubRegionsParent.SetActive(false);

		polyCollider.enabled = true;
	}

	public void LockRegion ()
	{
		Mask.color = Color.red;
		Mask.gameObject.SetActive(true);
		Lock.SetActive(true);
		Unlock.SetActive(false);
		RegionCanvasScript.gameObject.SetActive(false);
	}

	public void UnlockRegion ()
	{
		// A remaining time of exactly zero still shows the green travel mask. Region 1 always
		// skips to the canvas branch.
		if (travelRemainingTime >= TimeSpan.Zero && RegionId != 1) {
			Mask.color = Color.green;
			Mask.gameObject.SetActive(true);
			Unlock.SetActive(true);
			Lock.SetActive(false);
			RegionCanvasScript.gameObject.SetActive(false);
		} else {
			Mask.gameObject.SetActive(false);
			Unlock.SetActive(false);
			Lock.SetActive(false);

			RegionCanvasScript.gameObject.SetActive(true);

			// The title uses the last subregion's Name, so SubRegions must not be empty.
			RegionCanvasScript.Title.text = Translations.Translate("campaign_" + SubRegions[SubRegions.Length - 1].Name);
			RegionCanvasScript.iconCamp.SetActive(false);
			RegionCanvasScript.iconFort.SetActive(false);
			RegionCanvasScript.iconRitual.SetActive(false);
			RegionCanvasScript.iconBackground.SetActive(false);

			// Counts captured subregions for the stars; for example, 4 subregions with 2 captured
			// gives PopulateStars(4, 2).
			int capt = 0;

			for(int i = 0; i < SubRegions.Length; i++)
			{
				if(SubRegions[i].captured)
				{
					capt++;
				}
				// The background is shared by all three icons and is turned on by whichever
				// condition matches first. The ritual icon also needs the holy city to be captured
				// and a free ritual to be available.
				if(SubRegions[i].holyCity && SubRegions[i].captured && StaticData.Player.hasFreeRitual)
				{
					RegionCanvasScript.iconBackground.SetActive(true);
					RegionCanvasScript.iconRitual.gameObject.SetActive(true);
				}
				if(SubRegions[i].hasCamp)
				{
					RegionCanvasScript.iconBackground.SetActive(true);
					RegionCanvasScript.iconCamp.gameObject.SetActive(true);
				}
				if(SubRegions[i].outPost != null)
				{
					RegionCanvasScript.iconBackground.SetActive(true);
					RegionCanvasScript.iconFort.gameObject.SetActive(true);
				}
			}

			RegionCanvasScript.PopulateStars(SubRegions.Length, capt);
		}
	}

	/// <summary>
	/// Used on the two siblings while a region is zoomed in; it leaves the collider as it was.
	/// </summary>
	public void GreyRegion ()
	{
		Mask.color = Color.black;
		Mask.gameObject.SetActive(true);
		Lock.SetActive(false);
		Unlock.SetActive(false);

		SubRegionsParent.SetActive(false);
		RegionCanvasScript.gameObject.SetActive(false);
	}
}
