/*
 * Tactics window where the player arranges units in offense or defense mode, with the OffenseMode
 * flag choosing the mode. Awake gathers the UnitItem children into Units and links each back to
 * this window. The show-mode handlers move the camera, swap grids, headers and icons, then
 * repopulate the unit items and the recall and heal buttons from StaticData.MyCastleUnits before
 * switching the village mode. Recall and heal go through a confirm dialog and act only on units
 * whose place matches the current mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class TacticsWindow : WindowScript {

    public GameObject OffenseHeader;
    public GameObject DefenseHeader;

    public GameObject DefenseActive;
    public GameObject DefenseInactive;

    public GameObject UnitsActive;
    public GameObject UnitsInactive;
    public Animator TacticsAnimator;

    public GameObject btnHealAll;
    public GameObject btnRecallAll;

    public RollingNumberEffect txtPopulation;

    public Image iconPopulationOffense;
    public Image iconPopulationDefense;

    public Transform UnitsHolder;

    public TooltipManager tooltipManager;

    /// <summary>
    /// Sorted by UnitId, so items are populated in id order. Two children with the same UnitId
    /// would make Add throw in Awake.
    /// </summary>
    public SortedDictionary<int, UnitItem> Units;

    public bool OffenseMode = false;

    /// <summary>
    /// Resets the toggle visuals to the defense state each time the window opens.
    /// </summary>
    public override void OnOpenCallback () {
        DefenseActive.SetActive (true);
        DefenseInactive.SetActive (false);
        UnitsActive.SetActive (false);
        UnitsInactive.SetActive (true);
    }

    public override void PopulateWindow () {
        base.PopulateWindow ();
        
        GuiManager.gui.blackOverlay.SetActive (false);

        BottomButtonsManager.instance.HideBuildings ();

        Village.instance.RadialMenu.Hide ();

        // Passing false keeps the camera off the middle point and skips the chains sound on open.
        OnShowDefenseClick (false);

        PopulateHeader ();
    }

    private void Awake() {
        Units = new SortedDictionary<int, UnitItem> ();
        // GetComponentsInChildren without arguments skips inactive children, so only items active
        // at Awake are registered.
        UnitItem[] items = UnitsHolder.GetComponentsInChildren<UnitItem>();
        foreach (UnitItem unitItem in items)
        {
            unitItem.TacticInstance = this;
            Units.Add(unitItem.UnitId, unitItem);
        }
    }

    public void OnRecallAllClick () {
        GuiManager.gui.ShowConfirmDialogWindow (Translations.Translate ("social_menu_recall_confirm"), OnRecallConfirmed, null, "confirm_ok", "confirm_cancel");
    }

    public void OnRecallConfirmed () {

        foreach (int key in StaticData.MyCastleUnits.Keys) {
            // Offense mode recalls units whose place is "offense", and defense mode those whose
            // place is "defense". Units with place "none" are never touched.
            if ((StaticData.MyCastleUnits [key].place == "offense" && OffenseMode) || (StaticData.MyCastleUnits [key].place == "defense" && !OffenseMode)) {
                Village.instance.RecallUnit (key);
            }
        }
        if (UnitsSounds.instance != null)
            UnitsSounds.instance.Play (UnitsSounds.instance.MilitaryTap);
    }

    public void OnHealAll () {
        GuiManager.gui.ShowConfirmDialogWindow (Translations.Translate ("social_menu_healall_confirm"), OnHealAllConfirmed, null, "confirm_ok", "confirm_cancel");
        Village.instance.UpdateHealAllConfirmWindow (OffenseMode ? "offense" : "defense");
    }

    public void OnHealAllConfirmed () {
        // Example: defense units needing 30 and 50 points sum to 80. With healing_points at 70 the
        // inventory opens in healing mode, and with 80 or more everything is healed.
        int sumHealPointsReq = 0;

        foreach (int key in StaticData.MyCastleUnits.Keys) {
            if ((StaticData.MyCastleUnits [key].place == "offense" && OffenseMode) || (StaticData.MyCastleUnits [key].place == "defense" && !OffenseMode)) {
                sumHealPointsReq += StaticData.MyCastleUnits [key].healPointsReq;
            }
        }

        if (StaticData.MyCastle.healing_points < sumHealPointsReq) {
            // The flag is set before the inventory opens so that it opens for healing.
            InventoryWindowScript.isHealingUnits = true;
            GuiManager.gui.ShowInventoryWindow ();
        } else {
            Village.instance.HealAllUnits (OffenseMode ? "offense" : "defense");
            btnHealAll.SetActive (false);
            if (UnitsSounds.instance != null) {
                UnitsSounds.instance.Play(UnitsSounds.instance.MilitaryTap);
            }
        }
    }

    public void OnDamageAllClicked () {
        ApiService.instance.Call("hack/damage_units.json", null, OnDamageAllUnitsDone, true);
    }

    /// <summary>
    /// The response is parsed back into StaticData, and then each unit that has an on-screen script
    /// redraws from the new data.
    /// </summary>
    public void OnDamageAllUnitsDone (string response) {
        var results = Json.Deserialize (response) as Dictionary<string, object>;
        
        StaticData.ParseJsonData (results, true);

        foreach (int key in StaticData.MyCastleUnits.Keys) {
            if (StaticData.MyCastleUnits [key].UnitOnScreenScript != null)
                StaticData.MyCastleUnits [key].UnitOnScreenScript.Populate ();
        }
    }

    public void OnHomeClick () {
        Village.instance.SetCameraOverVillage ();
        Village.instance.setMode (Mode.View);
        BottomButtonsManager.instance.HideUnits ();
        BottomButtonsManager.instance.CheckForCollectButton ();
        GridManager.instance.HideAllGrids ();
        OnCloseClick ();
        Village.instance.setMode (Mode.View);
    }

    public void PopulateScreen()
    {
        if (OffenseMode)
        {
            OffensePopulate();
        }
        else
        {
            DefensePopulate();
        }
    }
    
    public void PopulateHeader()
    {
        if (OffenseMode)
        {
            // Shows the used count and passes "/" plus the limit as the fourth argument. For
            // example, a limit of 40 gives "/40".
            txtPopulation.UpdateNumber(StaticData.MyCastle.offense_army_limit_used,1f,string.Empty, "/" + StaticData.MyCastle.offense_army_limit.ToString());
        }
        else
        {
            txtPopulation.UpdateNumber(StaticData.MyCastle.defense_army_limit_used,1f,string.Empty, "/" + StaticData.MyCastle.defense_army_limit.ToString());
        }
    }

    public void OnShowOffenseClick()
    {
        OffenseMode = true;
        DefenseHeader.SetActive(false);
        OffenseHeader.SetActive(true);
        // Offense mode always works on the left side.
        Village.instance.SetCameraOverOffense(OffenseSide.Left, true, 10f);
        GridManager.instance.HideAllGrids();
        GridManager.instance.ShowOffenseGrid(OffenseSide.Left);
        
        iconPopulationDefense.gameObject.SetActive(false);
        iconPopulationOffense.gameObject.SetActive(true);

        TacticsAnimator.SetBool("Units", true);
        
        if (UnitsSounds.instance != null)
                UnitsSounds.instance.Play(UnitsSounds.instance.Chains);
        
        OffensePopulate();
    }
    
    public void OffensePopulate()
    {
        PopulateHeader ();

        // Every item is reactivated here because DefensePopulate may have hidden some of them.
        foreach (UnitItem unit in Units.Values) {
            unit.isOffense = true;

            unit.Populate();
            unit.gameObject.SetActive(true);
        }

        // The loop stops at the first damaged offense unit. areUnitsInOffense is already true at
        // that point, so both buttons show.
        bool areUnitsInOffense = false;
        bool unitsNeedHealing = false;
        foreach (var unit in StaticData.MyCastleUnits.Values)
        {
            if (unit.place == "offense")
            {
                areUnitsInOffense = true;
                if (unit.damage > 0)
                {
                    unitsNeedHealing = true;
                    break;
                }
			}
		}
		btnRecallAll.SetActive(areUnitsInOffense);
		btnHealAll.SetActive(unitsNeedHealing);
        Village.instance.setMode(Mode.MoveOffense);
    }

    public void PlaceOffenseUnit(int UnitId)
    {
        Village.instance.NewOffenseUnitPlace(UnitId, OffenseSide.Left);

        if (UnitsSounds.instance != null)
            UnitsSounds.instance.Play (UnitsSounds.instance.MilitaryTap);

    }
    
    public void OnShowDefenseClick(bool middlePoint = true)
    {
        OffenseMode = false;
        DefenseHeader.SetActive(true);
        OffenseHeader.SetActive(false);
        Village.instance.SetCameraOverDefense (middlePoint);
        GridManager.instance.HideAllGrids();
        GridManager.instance.ShowDefenseGrid();
        
        TacticsAnimator.SetBool("Units", false);
        
        iconPopulationDefense.gameObject.SetActive(true);
        iconPopulationOffense.gameObject.SetActive(false);

        if (middlePoint && UnitsSounds.instance != null)
            UnitsSounds.instance.Play(UnitsSounds.instance.Chains);

        DefensePopulate();
    }
    
    public void DefensePopulate()
    {
        PopulateHeader();
        
        foreach (UnitItem unit in Units.Values)
        {
            unit.isOffense = false;

            unit.Populate();

            // Only the listed unit names stay visible in defense mode, and the empty block keeps
            // them as they are. All other items are hidden until OffensePopulate turns them back
            // on.
            if (StaticData.Units[unit.UnitId].name == "1_clubman" ||
                StaticData.Units[unit.UnitId].name == "2_hunter" ||
                StaticData.Units[unit.UnitId].name == "3_tiger_rider" ||
                StaticData.Units[unit.UnitId].name == "5_swordsman" ||
                StaticData.Units[unit.UnitId].name == "7_marauder" ||
                StaticData.Units[unit.UnitId].name == "8_balista" ||
                StaticData.Units[unit.UnitId].name == "10_catapult" ||
                StaticData.Units[unit.UnitId].name == "11_archer_infantry" ||
                StaticData.Units[unit.UnitId].name == "13_mounted_knight" 
            )
            {
            }
            else {
                unit.gameObject.SetActive(false);
            }
        }

        bool areUnitsInDefense = false;
        bool unitsNeedHealing = false;
        // Same scan as in offense mode, but for units whose place is "defense".
        foreach (var unit in StaticData.MyCastleUnits.Values) {
            if (unit.place == "defense") {
                areUnitsInDefense = true;
                if (unit.damage > 0) {
                    unitsNeedHealing = true;
                    break;
                }
            }
        }
        btnRecallAll.SetActive(areUnitsInDefense);
        btnHealAll.SetActive(unitsNeedHealing);
        Village.instance.setMode(Mode.MoveDefense);
    }
    
    public void PlaceDefenseUnit(int UnitId)
    {
        Village.instance.NewDefenseUnitPlace(UnitId);
        
        if (UnitsSounds.instance != null)
            UnitsSounds.instance.Play(UnitsSounds.instance.MilitaryTap);
    }
    
    public void ShowTooltip()
    {
        // Tooltip 0 belongs to offense mode and tooltip 1 to defense mode.
        if(OffenseMode)
            tooltipManager.OpenTooltip(0);
        else
            tooltipManager.OpenTooltip(1);
    }

}
