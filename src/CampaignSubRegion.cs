/*
 * Builds the map marker for one subregion. It loads a castle, holy or province icon for its island
 * from Resources, then adds a Province, Camp or Fort overlay depending on state. A Fort overlay
 * counts down to outPost.timeInvasion, and FixedUpdate keeps refreshing that countdown and
 * switches the overlay to the invaded title when time runs out. CampaignRegion.CleanSubs calls
 * CleanUp to destroy the icon and overlay that Populate created.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignSubRegion : MonoBehaviour {
	public int RegionId;
	public int SubRegionId;
	
	public string	Name;
	
	public GameResources price;
	public GameResources reward;
	public int	buyId;
	
	public bool city;
	public bool holyCity;
	public bool province;
	public bool captured;
	public bool hasCamp;
	public int	ritualCount;
	public int 	bonusGoodId;
	public Outpost outPost;
	
	private GameObject icon;
	private GameObject overlay;
	
	/// <summary>
	/// isInteractive only affects provinces; castle and holy icons always show their glow.
	/// </summary>
	public void Populate (bool isInteractive = true)
	{
		if (city) {
			icon = Instantiate(Resources.Load<GameObject>("Campaign/Island" + IslandId() + "_castle")) as GameObject;
			icon.transform.SetParent(transform);
			icon.transform.localPosition = Vector3.zero;
			icon.transform.FindChild("Glow").gameObject.SetActive(true);
		} else if (holyCity) {
			icon = Instantiate(Resources.Load<GameObject>("Campaign/Island" + IslandId() + "_holy")) as GameObject;
			icon.transform.SetParent(transform);
			icon.transform.localPosition = Vector3.zero;
			icon.transform.FindChild("Glow").gameObject.SetActive(true);
		} else {
			icon = Instantiate(Resources.Load<GameObject>("Campaign/Island" + IslandId() + "_province")) as GameObject;
			icon.transform.SetParent(transform);
			icon.transform.localPosition = Vector3.zero;

			if(!isInteractive)
			{
				// A captured province with a camp keeps its glow and collider even when
				// non-interactive; any other non-interactive province loses both.
				if(captured && hasCamp)
				{

				}else{
					icon.transform.FindChild("Glow").gameObject.SetActive(false);
					icon.GetComponent<BoxCollider2D>().enabled = false;
				}
			}else{
				icon.transform.FindChild("Glow").gameObject.SetActive(true);

				if(!hasCamp && !captured && outPost == null)
				{
		
					overlay = Instantiate(Resources.Load<GameObject>("Campaign/Province")) as GameObject;
					overlay.transform.SetParent(transform);
					overlay.transform.localPosition = new Vector3(0, 0.5f, 0);
					overlay.SetActive(true);
		
				}
			}
		}
		
		icon.SetActive(true);
		
		if (captured) {
			if (hasCamp) {
				overlay = Instantiate(Resources.Load<GameObject>("Campaign/Camp")) as GameObject;
				overlay.transform.SetParent(transform);
				overlay.transform.localPosition = new Vector3(0,0.5f,0);
				overlay.SetActive(true);
			}
			else if (outPost != null) {
				overlay = Instantiate(Resources.Load<GameObject>("Campaign/Fort")) as GameObject;
				overlay.transform.SetParent(transform);
				overlay.transform.localPosition = new Vector3(0,0.5f,0);
				overlay.SetActive(true);

				if(outPost.isInvaded)
				{
					overlay.transform.FindChild("Title").GetComponent<Text>().text = Translations.Translate("campaign_fort_invided");
					overlay.transform.FindChild("TimerBackground").gameObject.SetActive(false);
					overlay.transform.FindChild("TimerText").gameObject.SetActive(false);
					// Clearing the reference stops FixedUpdate from writing into the hidden timer
					// text.
					outPost.remainingTime = null;

				}else{
					overlay.transform.FindChild("Title").GetComponent<Text>().text = Translations.Translate("campaign_fort_invasion_id");
					// Absolute gap in seconds; for example, timeInvasion 1000 with server time 940
					// gives 60.
					int remainingTime = Mathf.Abs(outPost.timeInvasion - ServerTime.GetTime());

					// Kept on the outpost so FixedUpdate can refresh this Text every step.
					outPost.remainingTime = overlay.transform.FindChild("TimerText").GetComponent<Text>();
					outPost.remainingTime.text = StaticData.SecToTime(remainingTime, false);
				}
			}
		}

	}

	void FixedUpdate()
	{
		// This expects overlay to be the Fort overlay that Populate created for this outpost.
		if(outPost != null && !outPost.isInvaded)
		{
			int remainingTime = Mathf.Abs(outPost.timeInvasion - ServerTime.GetTime());

			if(outPost.remainingTime != null)
			{
				outPost.remainingTime.text = StaticData.SecToTime(remainingTime, false);
			}

			// At one second or less the outpost is marked invaded, and the timer parts are hidden
			// instead of showing zero.
			if(remainingTime <= 1)
			{
				outPost.isInvaded = true;

				overlay.transform.FindChild("Title").GetComponent<Text>().text = Translations.Translate("campaign_fort_invided");
				overlay.transform.FindChild("TimerBackground").gameObject.SetActive(false);
				overlay.transform.FindChild("TimerText").gameObject.SetActive(false);

			}
		}
	}
	
	private int IslandId()
	{
		// Maps regions to islands in groups of three, matching CampaignRegion: 1 to 3 give 1, and
		// 5 gives ceil(1.67), which is 2.
		return (int)Mathf.Ceil((float)RegionId / 3.0f);
	}
	
	public void CleanUp()
	{
		if (icon != null)
			Destroy (icon);
		
		if (overlay != null)
			Destroy (overlay);
	}
}
