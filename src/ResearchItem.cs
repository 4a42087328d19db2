/*
 * Drives one research tile in a tech tree. PopulateItem reads the player's research record at
 * ResearchId from StaticData and sets the tile's greyscale, progress bar, lock, check mark and
 * glow to match one of four states: inactive, active and gathering points, paid, or researched.
 * AddGlow and RemoveGlow share the isGlowAttached flag so that at most one GlowingImage is
 * attached to Glow. A click on an active tile opens techWindow's popup; a click on an inactive
 * tile flashes its myPath connectors. techWindow must be set before PopulateItem or a click runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ResearchItem : MonoBehaviour, IPointerClickHandler
{
	public Text Title;
	public GameObject Glow;
	public GameObject leftIcon, rightIcon;
	public GameObject Reserched;
	public GameObject Locked;
	public GameObject Progressbar;
	public Image progressBarImage;
	public Text progressBarText;
	public int ResearchId;
	public GameObject[] myPath;
	/// <summary>
	/// Starts true for a tile drawn in grey; PopulateItem clears it once when the research turns
	/// active and never sets it back.
	/// </summary>
	private bool isGray = true;
	private bool initialized;
	private bool isGlowAttached = false;

	[HideInInspector]
	public TechnologyWindowScript techWindow;

	public void PopulateItem()
	{
		if (!initialized)
		{
			initialized = true;
		}

		if (StaticData.PlayerResearches [ResearchId].active) 
		{
			if (isGray) 
			{
				isGray = false;
				GuiManager.gui.RemoveGrayscale (gameObject);
				foreach (GameObject path in myPath)
				{
					GuiManager.gui.RemoveGrayscale (path, false);
				}
				// age_id counts from 1 while headerAgeImages is indexed from 0, so age_id 1 lights
				// headerAgeImages[0].
				int age = StaticData.PlayerResearches [ResearchId].age_id - 1;
				GuiManager.gui.RemoveGrayscale (techWindow.headerAgeImages [age], false);
			}

			if (StaticData.PlayerResearches [ResearchId].researched) 
			{
				// Destroy removes the bar and lock for good, and the null checks let later
				// PopulateItem calls on a researched tile pass over them.
				if(Progressbar != null)
				{
					GameObject.Destroy(Progressbar);
				}
				if(Locked != null)
				{
					GameObject.Destroy(Locked);
				}
				// The glow animation is force-stopped and removed, and Glow is then tinted a
				// steady green.
				RemoveGlow (true);
				Glow.GetComponent<Image> ().color = new Color (0f, 1f, 0f, 1f);
				Reserched.SetActive (true);

			} 
			else if (StaticData.PlayerResearches [ResearchId].paid) 
			{

				Reserched.SetActive (false);
				Progressbar.SetActive (false);
				Locked.SetActive (true);

				Glow.SetActive (true);

				// Glow pulses only while the player can afford the price.
				if (StaticData.canBuy (StaticData.PlayerResearches [ResearchId].price)) {
					AddGlow ();
				} else {
					RemoveGlow ();
				}

			} 
			else 
			{
				progressBarText.text = StaticData.PlayerResearches [ResearchId].discovery_points_spend + "/" +
					StaticData.PlayerResearches [ResearchId].discovery_points_needed;
				// With 3 of 10 points spent the text reads "3/10" and the bar is 0.3 full; Clamp01
				// keeps an overspent bar at 1.
				progressBarImage.fillAmount = Mathf.Clamp01 ((float)StaticData.PlayerResearches [ResearchId].discovery_points_spend 
				                                                  / (float)StaticData.PlayerResearches [ResearchId].discovery_points_needed);

				// Glow pulses while the player has any discovery points left to spend.
				if (StaticData.Player.discovery_points > 0) {
					AddGlow ();
				} else {
					RemoveGlow ();
				}
			}
		}
		else
		{
			// An inactive tile stays grey and only its point count is updated.
			progressBarText.text = StaticData.PlayerResearches [ResearchId].discovery_points_spend + "/" +StaticData.PlayerResearches [ResearchId].discovery_points_needed;
		}
			
	}

	private void AddGlow()
	{
		// The flag keeps repeated calls from stacking GlowingImage components.
		if (!isGlowAttached) 
		{
			Glow.AddComponent<GlowingImage> ();
			isGlowAttached = true;
		}
	}

	private void RemoveGlow(bool forceToStop = false)
	{
		GlowingImage glowComponent = Glow.GetComponent<GlowingImage>();
		// Removal needs both the flag and a component actually present on Glow.
		if(isGlowAttached && glowComponent != null)
		{
			if (forceToStop)
			{
				glowComponent.forceStop();
            }
			Destroy(glowComponent);
			isGlowAttached = false;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (StaticData.PlayerResearches [ResearchId].active) 
		{
			techWindow.ShowPopup (ResearchId, false);
		} 
		else 
		{
			StartCoroutine (RelationBlink ());
			if(WindowsSounds.instance != null)
			{
				WindowsSounds.instance.Play(WindowsSounds.instance.DiscoveryRelationsBlink);
			}
		}
	}

	/// <summary>
	/// Shakes the tile for about 1.5 seconds with Reserched and Glow hidden. Each loop waits two
	/// frames, adds both frame times and moves the tile to a random offset within 10 units.
	/// Afterwards both objects are turned on and the tile is recentred.
	/// </summary>
	public IEnumerator JustUnlocked()
	{
		float maxTime = 1.5f;
		double currentTime = 0.0;
		Reserched.SetActive (false);
		Glow.SetActive (false);
		RectTransform thisRect = gameObject.GetComponent<RectTransform>();
		while(currentTime < maxTime)
		{
			currentTime += Time.deltaTime;
			yield return new WaitForEndOfFrame ();
			thisRect.anchoredPosition = Random.insideUnitSphere * 10.0f;
			currentTime += Time.deltaTime;
			yield return new WaitForEndOfFrame ();
		}
		Glow.SetActive (true);
		Reserched.SetActive (true);
		thisRect.anchoredPosition = Vector2.zero;
	}


	private IEnumerator RelationBlink()
	{
		Color red = new Color(1,0,0,1);
		Color original = new Color(1,1,1,1);

		foreach (GameObject path in myPath)
		{
			// SetAsLastSibling draws each red connector above its siblings.
			path.transform.SetAsLastSibling();
			path.GetComponent<Image>().color = red;
		}

		bool gray = isGray;
		int cnt = 0;
		
		// Six toggles 0.3 seconds apart take about 1.8 seconds. Because the count is even, the
		// tile ends in the grey or coloured state it started in.
		while (cnt < 6)
		{
			if (gray)
			{
				GuiManager.gui.RemoveGrayscale (gameObject);
				foreach (GameObject path in myPath)
				{
					path.transform.SetAsLastSibling();
					GuiManager.gui.RemoveGrayscale (path, false);
				}
			}
			else
			{
				GuiManager.gui.SetToGrayscale (gameObject);
				foreach (GameObject path in myPath)
				{
					GuiManager.gui.SetToGrayscale (path, false);
				}
			}
			gray = !gray;


			yield return new WaitForSeconds (0.3f);
			cnt++;
		}

		foreach (GameObject path in myPath)
		{
			path.transform.SetAsLastSibling();
			// Connectors are reset to plain white, not to whatever colour they had before.
			path.GetComponent<Image>().color = original;
		}
	}
}
