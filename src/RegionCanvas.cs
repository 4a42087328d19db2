using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

/// <summary>
/// Container for the stars.
/// </summary>
public class RegionCanvas : MonoBehaviour {


	/// <summary>
	/// The title.
	/// </summary>
	public Text Title;


	/// <summary>
	/// Array of ACTIVE stars on region
	/// </summary>
	public GameObject[] StarsActive;

	/// <summary>
	/// Array of INACTIVE stars on region
	/// </summary>
	public GameObject[] StarsInactive;


	/// <summary>
	/// Icon background for subregions
	/// </summary>
	public GameObject iconBackground;

	/// <summary>
	/// Icon fort for city
	/// </summary>
	public GameObject iconFort;

	/// <summary>
	/// Icon camp for outpost
	/// </summary>
	public GameObject iconCamp;

	/// <summary>
	/// Icon ritual for ritual region
	/// </summary>
	public GameObject iconRitual;


    
    /// <summary>
    /// Loop bounds come from StarsActive, so StarsInactive must be at least as long. Inactive stars
    /// show the total slots and active stars overlay the earned ones. For example, 3 total with 1
    /// active shows 3 inactive and 1 active.
    /// </summary>
    public void PopulateStars(int totalStarts, int activeStars) {

		for (int i = 0; i < StarsActive.Length; i++) {

			if (totalStarts > i)
				StarsInactive[i].SetActive(true);
			else
				StarsInactive[i].SetActive(false);

			if (activeStars > i)
				StarsActive[i].SetActive(true);
			else
				StarsActive[i].SetActive(false);
		}
	}
}
