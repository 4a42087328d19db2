/*
 * Shows a pop-up describing one unit from StaticData: portrait, type and icon, offense or defense
 * stats, favorite target, and the building and age it comes from. ShowPopup stores the unit id and
 * mode, centres the window at zero scale, activates it and starts a coroutine that fills the
 * fields and then grows the scale toward one. CloseWindow hides the shared black background and
 * shrinks the window to zero before deactivating it. Both transitions share
 * defaultTransitionSpeed, which each entry point resets so every animation starts at rest.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UnitInfoWindow : MonoBehaviour
{
	public RectTransform rectTransform;
	public Text unitNameText;
	public Text unitTypeText;
	public GameObject AttackAir;
	public GameObject[] TypeIcons;

	public Text favoriteTargetText;
	public Text damageText;
	public Text healthText;
	public Text populationText;

	public Image unitPortrait;
	public Image AgeIcon;
	public Image BuildingIcon;
	public Text BuildingName;

	private int unitID;
	private bool showOffense;                                 // false = defense, true = offense unit
	private Vector3 defaultTransitionSpeed = Vector3.zero;    // Used for transition
	private float defaultTransitionTime = 0.1f;               // Used for transition

	// Find unit by ID and call function to populate text and show window
	public void ShowPopup(int unitId, bool offenseMode)
	{
		unitID = unitId;
		showOffense = offenseMode;
		defaultTransitionSpeed = Vector3.zero;

		// Integer division centres the window, dropping half a pixel on odd screen sizes.
		rectTransform.position = new Vector3(Screen.width / 2, Screen.height / 2);
		rectTransform.localScale = Vector3.zero;
		gameObject.SetActive(true);

		// Start coroutine to show the window to get smooth transition
		StartCoroutine(ShowWindowTransition());
	}

	// Populate window with unit info
	private void PopulateWindow()
	{
		// Moves the window last among its siblings so it draws above them.
		transform.SetAsLastSibling();
		Unit unit = StaticData.Units[unitID];

		// Get unit portrait from Resources
		unitPortrait.sprite = Resources.Load<Sprite>("UnitsIcons/Portraits/" + unit.name);

		// Every type icon is hidden first; only the unit's own icon is turned back on below.
		foreach (GameObject obj in TypeIcons)
			obj.SetActive(false);

		// Determine which infos (offense or defense) we need to parse
		UnitInfo info = showOffense ? unit.offense : unit.defense;

		// Returns before any text is set, so the name, stats and building from the last unit shown
		// stay on screen.
		if (info == null)
			return;

		// Units with a priority type have a favorite target
		if (info.priority_type_id > 0 && info.priority_type_id <= TypeIcons.Length)
			favoriteTargetText.text = string.Format(Translations.Translate("units_info_fav_target"), 
				TranslateUnitType(StaticData.UnitTypes[info.priority_type_id]));

		// Set unit texts
		unitNameText.text = Translations.Translate(unit.name);
		// unit.type indexes UnitTypes directly but TypeIcons at type - 1, so type 1 lights the
		// first icon.
		unitTypeText.text = TranslateUnitType(StaticData.UnitTypes[unit.type]);
		TypeIcons[unit.type - 1].SetActive(true);

		damageText.text = string.Format(Translations.Translate("units_info_damage"), info.dps.ToString());
		healthText.text = string.Format(Translations.Translate("units_info_health"), info.hp.ToString());
		populationText.text = string.Format(Translations.Translate("units_info_population"), info.ap.ToString());
		// The AttackAir object is shown when the unit cannot attack air.
		AttackAir.SetActive(!unit.attacks_air);

		// Set age and building 
		if(unit.building_id > 0)
		{
			// A building_id of 0 or less leaves the age and building fields from the last unit
			// shown.
			AgeIcon.sprite = EraImages.GetSmallAge(StaticData.BuildingsInfo[unit.building_id].age_id);
			BuildingIcon.sprite = Resources.Load<Sprite>("TechnologyBuildingIcons/" + StaticData.BuildingsInfo[unit.building_id].name);
			BuildingName.text = Translations.Translate(StaticData.BuildingsInfo[unit.building_id].name);
		}
	}


	/// <summary>
	/// Maps an English type name to its translation key; any other name yields an empty string.
	/// </summary>
	private string TranslateUnitType(string type)
	{
		string result = string.Empty;

		switch (type)
		{
			case "Infantry":
				result = Translations.Translate("units_info_type_infantry");
				break;
			case "Armored":
				result = Translations.Translate("units_info_type_armored");
				break;
			case "Air":
				result = Translations.Translate("units_info_type_air");
				break;
			case "Building":
				result = Translations.Translate("units_info_type_building");
				break;
		}

		return result;
	}

	private IEnumerator ShowWindowTransition()
	{
		PopulateWindow();
		// Waits one frame after filling the fields before scaling starts.
		yield return null;

		while (rectTransform.localScale != Vector3.one)
		{
			Vector3 scale = rectTransform.localScale;

			// Correct scaling
			if (scale.x > 0.995f)
			{
				// Snaps to exactly one once x passes 0.995, because SmoothDamp only approaches its
				// target and the loop ends only on exact equality.
				Vector3 finalScale = Vector3.one;
				rectTransform.localScale = finalScale;
				yield return finalScale;
			}
			else
			{
				rectTransform.localScale = Vector3.SmoothDamp(rectTransform.localScale, Vector3.one, ref defaultTransitionSpeed, defaultTransitionTime);
				yield return new WaitForEndOfFrame();
			}
		}

		yield break;
	}

	// Close active window
	public void CloseWindow()
	{
		// Clears velocity left over from the opening animation.
		defaultTransitionSpeed = Vector3.zero;
		GuiManager.gui.blackBackground.SetActive(false);

		// Start smooth close transition
		StartCoroutine(CloseWindowTransition());
	}

	/// <summary>
	/// Window closing transition function
	/// </summary>
	private IEnumerator CloseWindowTransition()
	{
		while (rectTransform.localScale != Vector3.zero)
		{
			// Snaps to zero below 0.005 so the exact-equality loop can end, then deactivates the
			// window.
			if (rectTransform.localScale.x < 0.005f)
			{
				rectTransform.localScale = Vector3.zero;
				rectTransform.gameObject.SetActive(false);
				yield return null;
			}
			else
			{
				rectTransform.localScale = Vector3.SmoothDamp(rectTransform.localScale, Vector3.zero, ref defaultTransitionSpeed, defaultTransitionTime);
				yield return new WaitForEndOfFrame();
			}
		}

		yield break;
	}
}
