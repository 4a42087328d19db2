/*
 * Runs the screen for arranging and launching an attack on a camp. Opening it switches the village
 * into offense-placement mode on the left side, shows only the offense grid, and fills the unit
 * items and the Recall All and Heal All buttons from StaticData. Unit items found under
 * UnitsHolder at Awake are keyed by UnitId and given a reference to this window. Going home zooms
 * the camera under clouds before restoring the player's own castle. Attacking closes the window
 * and starts the battle once the clouds stop playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CampInteractionWindow : WindowScript
{

    public Text txtPopulation;
    public Transform UnitsHolder;
    /// <summary>
    /// Keyed by UnitId, so items are visited in ascending id order; Add throws if two child items
    /// share an id.
    /// </summary>
    public SortedDictionary<int, UnitItem> Units;
    public GameObject btnHealAll;
    public GameObject btnRecallAll;

    private void Awake()
    {
        Units = new SortedDictionary<int, UnitItem>();
        // This overload skips inactive children, so only items active at Awake are collected.
        UnitItem[] items = UnitsHolder.GetComponentsInChildren<UnitItem>();
        foreach (UnitItem Item in items)
        {
            Item.CampInstance = this;
            Item.isOffense = true;
            Units.Add(Item.UnitId, Item);
        }
    }

    public override void PopulateWindow()
    {
        base.PopulateWindow();
        GuiManager.gui.blackOverlay.SetActive(false);
        Village.instance.SetCameraOverOffense(OffenseSide.Left, false);
        // Every grid is hidden first, so the left offense grid shown below is the only one
        // visible.
        GridManager.instance.HideAllGrids();
        BottomButtonsManager.instance.HideAll();
        Village.instance.setMode(Mode.MoveOffense);
        Village.instance.supportOnTap = false;
        GridManager.instance.ShowOffenseGrid(OffenseSide.Left);
        PopulateScreen();
    }


    public void PopulateScreen()
    {
        // Shows used capacity over the limit, e.g. "12/40".
        this.txtPopulation.text = StaticData.MyCastle.offense_army_limit_used + "/" +
                                  StaticData.MyCastle.offense_army_limit;

        foreach (UnitItem Item in Units.Values)
        {
            Item.isOffense = true;
            Item.Populate();
        }
        
        // The scan stops at the first damaged offense unit; hasOffenseArmy is already true by
        // then, so both flags are final. Units whose place is not "offense" are ignored, so a
        // damaged unit at home leaves Heal All hidden.
        bool hasOffenseArmy = false;
        bool hasDamagedUnits = false;
        foreach (CastleUnit Unit in StaticData.MyCastleUnits.Values)
        {
            if (Unit.place == "offense")
            {
                hasOffenseArmy = true;
                if (Unit.damage > 0)
                {
                    hasDamagedUnits = true;
                    break;
                }
            }
        }

        btnRecallAll.SetActive(hasOffenseArmy);
        btnHealAll.SetActive(hasDamagedUnits);
    }

    public void OnHomeClick()
    {
        StartCoroutine(GoHome());
    }

    private IEnumerator GoHome()
    {
        CloudsManager.Clouds.Show();
        // The zoom lasts .6 s and the wait below matches it, so the castle swap happens while the
        // clouds cover the screen.
        CameraScript.instance.ZoomOnPosition(CameraScript.instance.attachedCamera.transform.position, CameraScript.instance.minZoom, CameraScript.instance.attachedCamera.orthographicSize, .6f);
        yield return new WaitForSeconds(.6f);
        Village.instance.setMode(Mode.View);
        BottomButtonsManager.instance.HideUnits();
        BottomButtonsManager.instance.CheckForCollectButton();
        GridManager.instance.HideAllGrids();
        OnCloseClick();
        Village.instance.isOffenseMirrored = false;
        Village.instance.ShowMyCastle();
        // Clearing the sub-region ends the camp context, which StartBattle reads through
        // AttackCampaignSubRegion.
        StaticData.AttackCampaignSubRegion = null;
        CloudsManager.Clouds.Hide();
        CameraScript.instance.ZoomOnPosition(Village.instance.CameraOverVillagePosition(), CameraScript.instance.defaultZoom, CameraScript.instance.minZoom, .6f);
    }

    public void OnRecallAllClick()
    {
        GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("social_menu_recall_confirm"), OnRecallConfirmed);
    }
    public void OnRecallConfirmed()
    {
        foreach (int key in StaticData.MyCastleUnits.Keys)
        {
            if (StaticData.MyCastleUnits[key].place == "offense")
            {
                Village.instance.RecallUnit(key);
            }
        }
    }

    public void OnHealAll()
    {
        GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("social_menu_healall_confirm"), OnHealAllConfirmed);
        Village.instance.UpdateHealAllConfirmWindow("offense");

    }

    public void OnHealAllConfirmed()
    {
        // Sums healPointsReq over every offense unit. Example: units needing 5 and 8 give 13; with
        // healing_points at 10 the inventory opens in healing mode instead of healing.
        int healPoints = 0;
        foreach (int key in StaticData.MyCastleUnits.Keys)
        {
            if (StaticData.MyCastleUnits[key].place == "offense")
            {
                healPoints += StaticData.MyCastleUnits[key].healPointsReq;
            }
        }

        if (StaticData.MyCastle.healing_points < healPoints)
        {
            InventoryWindowScript.isHealingUnits = true;
            GuiManager.gui.ShowInventoryWindow();
        }
        else
        {
            Village.instance.HealAllUnits("offense");
            btnHealAll.SetActive(false);
        }
    }

    public void OnMirrorOffense()
    {
        // Toggles the flag that StartBattle passes to the battle and that GoHome resets to false.
        if (Village.instance.isOffenseMirrored)
        {
            Village.instance.isOffenseMirrored = false;
        }
        else
        {
            Village.instance.isOffenseMirrored = true;
        }
    }

    public void PlaceOffenseUnit(int UnitId)
    {
        Village.instance.NewOffenseUnitPlace(UnitId, OffenseSide.Left);
        if (UnitsSounds.instance != null)
        {
            UnitsSounds.instance.Play(UnitsSounds.instance.MilitaryTap);
        }
    }

    public void OnAttackClick()
    {
        // With zero offense units an error dialog is shown and the window stays open.
        int unitsCount = 0;
        foreach (int key in StaticData.MyCastleUnits.Keys)
        {
            if (StaticData.MyCastleUnits[key].place == "offense")
            {
                unitsCount++;
            }
        }
        
        if (unitsCount > 0)
        {
            GuiManager.gui.CloseActiveWindow();
            // Started on Village so the coroutine is not tied to this window, which was closed on
            // the line above.
            Village.instance.StartCoroutine(StartBattle());
            if (UnitsSounds.instance != null)
            {
                UnitsSounds.instance.Play(UnitsSounds.instance.StartAttack);
            }
        }
        else
        {
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("social_menu_no_army_to_attack_with"));
        }
        

    }

    private IEnumerator StartBattle()
    {
        CloudsManager.Clouds.Show();
        // At least one frame passes before isPlaying is polled; the loop then waits until the
        // clouds stop playing before the battle starts.
        yield return new WaitForEndOfFrame();
        while (CloudsManager.Clouds.isPlaying)
        {
            yield return new WaitForEndOfFrame();
        }
        Battles.instance.StartBattleWithCamp(StaticData.AttackCampaignSubRegion.buyId, Village.instance.isOffenseMirrored);
    }
}
