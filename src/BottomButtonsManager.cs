/*
 * Drives the bottom action bar, showing and hiding building and unit buttons for the current
 * selection and forwarding clicks to Village through the stored UnitDbId and BuildingDbId. The
 * ShowBuildingsMenu, ShowUnitsMenu and ShowNeighbourUnitsMenu methods set those ids and the layout
 * padding; the click handlers read them later. While a connected scaffold is shown, FixedUpdate
 * recomputes the finish-now price each physics step until HideBuildings clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class BottomButtonsManager : MonoBehaviour
{
	public GameObject btnCollect;
	public GameObject btnSell;
	public GameObject btnMove;
	public GameObject btnCancel;
	public GameObject btnFinishNow;
	public GameObject btnHealUnit;
	public GameObject btnInfoUnit;
	public GameObject btnReacllUnit;
	public Text txtFinishNowPrice;
	public Text txtHeallPrice;
	public static BottomButtonsManager instance;
	public HorizontalLayoutGroup HorizontalGroup;
	public int UnitDbId;
	public int BuildingDbId;
	public int FinishNowPrice;

	/// <summary>
	/// Sets the static instance so other scripts can reach this bar; the last object to wake wins.
	/// </summary>
	private  void Awake()
	{
		instance = this;
	}

	public void HideBuildings()
	{
		UpdateFinishNow = false;
		FinishNowPrice = 0;
		btnCollect.SetActive(false);
		btnSell.SetActive(false);
		btnMove.SetActive(false);
		btnCancel.SetActive(false);
		btnFinishNow.SetActive(false);
	}

	public void  HideUnits()
	{
		btnHealUnit.SetActive(false);
		btnInfoUnit.SetActive(false);
		btnReacllUnit.SetActive(false);
	}

	public void  HideAll()
	{
		HideBuildings();
		HideUnits();
	}

	public void ShowScaffoldButtons()
	{

		btnMove.SetActive(true);
		btnCancel.SetActive(true);
		// Finish-now is offered only for connected buildings; otherwise the flag is cleared so
		// FixedUpdate stops repricing.
		if (StaticData.MyCastleBuildings[BuildingDbId].connected) {
			UpdateFinishNow = true;
			btnFinishNow.SetActive(true);
			CalculateFinishNow();
		} else {
			UpdateFinishNow = false;
			btnFinishNow.SetActive(false);
		}
	}

	void CalculateFinishNow()
	{
		if (BuildingDbId > 0) {
			int secNeed = StaticData.MyCastleBuildings[BuildingDbId].action_end - ServerTime.GetTime();
			if (secNeed <= 300)
			{
				FinishNowPrice = 0;
				txtFinishNowPrice.text = Translations.Translate("footer_finishnow_free");
			}
			else
			{
				secNeed -= 300;
				FinishNowPrice = (int)Mathf.Ceil(secNeed / 60.0f * StaticData.ExchangeRate.minutes);
				txtFinishNowPrice.text = StaticData.NumberFormat(FinishNowPrice, false);
			}
		} else
			txtFinishNowPrice.text = string.Empty;
	}

	bool UpdateFinishNow;
	void FixedUpdate ()
	{
		if (UpdateFinishNow)
			CalculateFinishNow();
	}

	public void CheckForCollectButton()
	{
		if (Village.instance.GameMode == Mode.View)
		{
			foreach (var b in StaticData.MyCastleBuildings.Values)
			{
				if (b.can_collect)
				{
					ShowCollect();
					return;
				}
			}
		}
		HideCollect();
	}

	public void HideCollect()
	{
		btnCollect.SetActive(false);
	}

	public void ShowCollect()
	{
		btnCollect.SetActive(true);
	}

	/// <summary>
	/// A building selection shows only Move and hides Sell. A unit selection keys UnitDbId as a
	/// MyCastleUnits entry and zeroes BuildingDbId, which OnInfoClick relies on.
	/// </summary>
	public void ShowUnitsMenu(int dbId, bool isBuilding=true)
	{
		isNighbour = false;
		if (isBuilding) {
			ShowMoveMode ();

		} else {
			HorizontalGroup.padding.top = -15;
			HorizontalGroup.padding.bottom = 60;
			UnitDbId = dbId;
			BuildingDbId = 0;
			// Heal appears only for a damaged unit, and its label shows the heal points it costs
			// as a negative number.
			if (StaticData.MyCastleUnits [UnitDbId].damage > 0) {
				btnHealUnit.SetActive (true);
				txtHeallPrice.text = "-" + StaticData.MyCastleUnits [UnitDbId].healPointsReq;
			} else {
				btnHealUnit.SetActive (false);
			}
			btnInfoUnit.SetActive (true);
			btnReacllUnit.SetActive (true);
		}
		HideCollect();
	}

	/// <summary>
	/// Makes OnInfoClick pass UnitDbId straight to the popup instead of looking it up in the
	/// player's own units.
	/// </summary>
	bool isNighbour;
	public void ShowNeighbourUnitsMenu(int unitId)
	{
		isNighbour = true;
		HorizontalGroup.padding.top = -15;
		HorizontalGroup.padding.bottom = 60;
		UnitDbId = unitId;
		btnInfoUnit.SetActive (true);
		btnReacllUnit.SetActive (false);
		btnHealUnit.SetActive (false);
		HideCollect();
	}

	public void HideUnitsMenu()
	{
		HorizontalGroup.padding.top = 40;
		HorizontalGroup.padding.bottom = 10;
		btnHealUnit.SetActive(false);
		btnInfoUnit.SetActive (false);
		btnReacllUnit.SetActive(false);

	}

	public void HideHeal()
	{
		btnHealUnit.SetActive(false);
	}

	public void OnRecallClick()
	{
		Village.instance.RecallUnit(UnitDbId);
	}

	public void OnHealClick()
	{
		Village.instance.HealUnit(UnitDbId);
	}

	public void OnInfoClick()
	{
		// Only an own-unit selection holds a MyCastleUnits key, which must be turned into unit_id
		// first; in the other cases UnitDbId already holds the id that the popup expects.
		if (BuildingDbId == 0 && !isNighbour)
		{
			GuiManager.gui.ShowUnitPopup(StaticData.MyCastleUnits[UnitDbId].unit_id, (Village.instance.GameMode == Mode.MoveOffense) );
		}
		else
		{
			GuiManager.gui.ShowUnitPopup(UnitDbId, false);
		}
	}

	public void ShowBuildingsMenu(int buildingDbId)
	{
		BuildingDbId = buildingDbId;
		UnitDbId = 0;
		HorizontalGroup.padding.top = 40;
		HorizontalGroup.padding.bottom = 10;
		btnSell.SetActive(true);
		btnMove.SetActive(true);
		if (StaticData.BuildingsInfo[StaticData.MyCastleBuildings[BuildingDbId].building_id].is_defense)
		{
			btnInfoUnit.SetActive(true);
			switch (StaticData.MyCastleBuildings[BuildingDbId].building_id)
			{
				case 9:
					UnitDbId = 7;
					break;
				case 61:
					UnitDbId = 8;
					break;
				case 129:
					UnitDbId = 9;
					break;
				case 130:
					UnitDbId = 23;
					break;
				case 131:
					UnitDbId = 28;
					break;
				case 132:
					UnitDbId = 26;
					break;
				case 133:
					UnitDbId = 25;
					break;
				case 987:
					UnitDbId = 24;
					break;
				case 988:
					UnitDbId = 27;
					break;
				default:
					Debug.Log("Invalid unitId");
					btnInfoUnit.SetActive(false);
					break;
			}
		}

	}

	public void HideBuildingsMenu()
	{
		HorizontalGroup.padding.top = 40;
		HorizontalGroup.padding.bottom = 10;
		btnSell.SetActive(false);
		btnMove.SetActive(false);
		btnInfoUnit.SetActive(false);
	}

	public void ShowMoveMode()
	{
		HideSell();
		btnMove.SetActive(true);
	}

	public void OnMoveBtnClick()
	{
		Village.instance.OnMoveBuildingsClick(BuildingDbId);
	}

	public void  HideSell()
	{
		btnSell.SetActive (false);
	}

	public void  HideMove()
	{
		// During MoveBuilding mode the Move button stays visible.
		if (Village.instance.GameMode == Mode.MoveBuilding)
			return;
		btnMove.SetActive (false);
	}
}
