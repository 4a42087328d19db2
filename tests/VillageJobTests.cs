/*
 * Drives the startup player's village through GameRun: each test starts a fresh run in a using
 * block and feeds it command strings such as click, drag, call, wait and show. It then checks
 * three things: the text dump that show returns, the client's StaticData tables, and the requests
 * that run.Server recorded. At, imported statically from GameRun, turns an on-screen object or an
 * isometric cell into the position that a click or drag command takes. Some tests change
 * StaticData directly before a command, to reach a case that the startup data doesn't hold.
 */
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;
using static GameRun;

// Jobs V1 to V7: the village map of the startup player (api/startup.json), driven by taps and drags.
public class VillageJobTests
{
    /// <summary>
    /// Looks a building up by its database id in the castle's building table and returns its
    /// on-screen script, through which the tests read transforms and components. Key 0 holds a
    /// building that is still being placed, as V2 shows.
    /// </summary>
    static BuildingOnScreen Building(int dbId)
    {
        return StaticData.MyCastleBuildings[dbId].BuildingOnScreenScript;
    }

    [Fact]
    public void V1_VillageShowsTheCastleFromStartup()
    {
        using (GameRun run = GameRun.Start())
        {
            // With no window name, show dumps the whole screen (header values, map objects and
            // panels) as lines that the asserts below match by substring.
            string screen = run.Run("show");
            Assert.Contains("HeaderManager/Wealth: 1,200", screen);
            Assert.Contains("HeaderManager/Workers: 300", screen);
            Assert.Contains("map: Village/MyCastle/townhall_1(Clone) BuildingOnScreen", screen);
            Assert.Contains("map: Village/MyCastle/scaffold_2x2(Clone) BuildingOnScreen", screen);
            // The market, 1004, stands on cell 4,5, and its transform must equal that cell's
            // screen point exactly.
            Assert.Equal(Isometric.IsoToScreen(new Vector2(4, 5), true), Building(1004).transform.position);
            // The timer on 1003 is checked against a range, 1790 to 1801, so the seconds that pass
            // while the run starts don't fail the check.
            Assert.InRange(Building(1003).GetComponent<Timer>().CountDown, 1790f, 1801f);
            // Each road and wall segment holds several piece objects and shows one of them: 1010
            // shows its end piece, 1012 its straight one and the wall 1021 its horizontal segment.
            Assert.True(Building(1010).GetComponent<RoadOrientation>().road_end.activeSelf);
            Assert.True(Building(1012).GetComponent<RoadOrientation>().road_straight.activeSelf);
            Assert.True(Building(1021).GetComponent<WallOrientation>().wall_segment_h.activeSelf);
            // Unit 203 stands on cell 20,2, while 204 has no on-screen script because it isn't on
            // the map yet; V7 places it.
            Assert.Equal(Isometric.IsoToScreen(new Vector2(20, 2), true), StaticData.MyCastleUnits[203].UnitOnScreenScript.transform.position);
            Assert.Null(StaticData.MyCastleUnits[204].UnitOnScreenScript);
            Assert.True(FooterManager.instance.tacticsMark.activeSelf);

            // Tapping the market opens its radial menu, whose header names the building.
            run.Run("click " + At(Building(1004)));
            Assert.Contains("RadialOverlay/buildingName: Market", run.Run("show RadialOverlay"));
            // A tap elsewhere plays the panels' hide: the menu closes and the collect button comes back.
            Assert.Contains("error: no active RadialOverlay", run.Run("click 300 900", "wait 2", "show RadialOverlay"));
            Assert.True(BottomButtonsManager.instance.btnCollect.activeSelf);
            // The barracks' panel lists its two units' prices.
            Assert.Contains("OverlayMilitary/txtAmount11: 40\n", run.Run("click " + At(Building(1006)), "wait", "show RadialOverlay"));
        }
    }

    [Fact]
    public void V2_BuildARoadWhereItFits()
    {
        using (GameRun run = GameRun.Start())
        {
            // Opens the build window, picks the road category and builds its first element; the
            // new road waits in the table under key 0, at cell 4,0, until it is confirmed.
            run.Run("call FooterManager.OnBuildClick", "wait", "call BuildWindowScript.OnCategoryClick Road", "call BuildingElement.OnBuildClick", "wait");
            CastleBuilding placed = StaticData.MyCastleBuildings[0];
            Assert.Equal((4, 0), (placed.x, placed.y));

            // A drop on cell 1,1 is refused and the road keeps cell 4,0, while the drop on cell
            // 6,4 is taken.
            run.Run("drag " + At(placed.BuildingOnScreenScript) + " " + At(1, 1));
            Assert.Equal((4, 0), (placed.x, placed.y));
            run.Run("drag " + At(placed.BuildingOnScreenScript) + " " + At(6, 4));
            Assert.Equal((6, 4), (placed.x, placed.y));

            // Confirming sends buildings/buy.json with the cell and building id 5, and takes 5
            // wealth: 1,200 becomes 1,195.
            string screen = run.Run("call Village.OnConfirmNewBuilding", "wait", "show");
            Request buy = run.Last("buildings/buy.json");
            Assert.Equal(("6", "4", "5"), (buy.Variables["x"], buy.Variables["y"], buy.Variables["building_id"]));
            Assert.Contains("HeaderManager/Wealth: 1,195", screen);
            Assert.True(Building(1030).GetComponent<RoadOrientation>().road_straight.activeSelf);
            // After the buy, key 0 holds a road again, one cell along at 7,4, showing its end
            // piece.
            Assert.True(Building(0).GetComponent<RoadOrientation>().road_end.activeSelf);
            Assert.Equal((7, 4), (StaticData.MyCastleBuildings[0].x, StaticData.MyCastleBuildings[0].y));
        }
    }

    [Fact]
    public void V3_MoveABuilding()
    {
        using (GameRun run = GameRun.Start())
        {
            // Tapping the market and then Move puts it in move mode for the drags below.
            run.Run("click " + At(Building(1004)), "call BottomButtonsManager.OnMoveBtnClick");
            // Cell 1,6 is refused: the market stays on 4,5 and no move request for any building
            // goes out.
            run.Run("drag " + At(Building(1004)) + " " + At(1, 6));
            Assert.Equal((4, 5), (StaticData.MyCastleBuildings[1004].x, StaticData.MyCastleBuildings[1004].y));
            Assert.DoesNotContain(run.Server.Requests, r => r.Route.StartsWith("buildings/move/"));

            // A drop on 8,5 is accepted: the move request carries the new cell, and the table is
            // updated to match.
            run.Run("drag " + At(Building(1004)) + " " + At(8, 5), "wait");
            Request move = run.Last("buildings/move/1004.json");
            Assert.Equal(("8", "5"), (move.Variables["x"], move.Variables["y"]));
            Assert.Equal((8, 5), (StaticData.MyCastleBuildings[1004].x, StaticData.MyCastleBuildings[1004].y));
        }
    }

    [Fact]
    public void V3_MoveIsSentAfterAQueuedMoveLostTheConnection()
    {
        using (GameRun run = GameRun.Start())
        {
            // With the server stopped, the first move, to 8,5, can't be sent, and the client shows
            // its error dialog.
            run.Server.Stop();
            run.Run("click " + At(Building(1004)), "call BottomButtonsManager.OnMoveBtnClick", "drag " + At(Building(1004)) + " " + At(8, 5), "wait");
            // Restarting on the same port brings the server back where the client expects it; the
            // dialog is then dismissed.
            run.Server.Start(run.Server.Port);
            run.Run("call ErrorDialog.OKClicked", "wait");
            // A second move, to 8,6, must reach the server; the assert looks only for a move
            // request with y 6 among all those recorded.
            run.Run("click " + At(Building(1004)), "call BottomButtonsManager.OnMoveBtnClick", "drag " + At(Building(1004)) + " " + At(8, 6), "wait");
            Assert.Contains(run.Server.Requests, r => r.Route == "buildings/move/1004.json" && r.Variables["y"] == "6");
        }
    }

    [Fact]
    public void V4_SellABuilding()
    {
        using (GameRun run = GameRun.Start())
        {
            // Selling the market first opens a window that shows the wealth the sale returns, 16.
            string window = run.Run("click " + At(Building(1004)), "call Village.OnSellBuildingClick", "wait", "show SellBuildingWindow");
            Assert.Contains("window: SellBuildingWindow", window);
            Assert.Contains("wealthText: 16", window);

            // Confirming sends buildings/sell/1004.json and adds the 16, so 1,200 becomes 1,216;
            // the market then leaves both the map and the table.
            string screen = run.Run("call SellBuildingWindow.OnConfirmClicked", "call SellBuildingWindow.OnCloseClick", "wait", "show");
            Assert.Contains(run.Server.Requests, r => r.Route == "buildings/sell/1004.json");
            Assert.Contains("HeaderManager/Wealth: 1,216", screen);
            Assert.DoesNotContain("market_1", screen);
            Assert.False(StaticData.MyCastleBuildings.ContainsKey(1004));
        }
    }

    // The monument gives 20 of the castle's 50 culture: it sells while 30 or less is used.
    [Theory]
    [InlineData(30, "window: SellBuildingWindow")]
    [InlineData(31, "dialog: ErrorDialog: Your village needs the culture of this building.")]
    public void V4_CultureCheckRefusesASaleThatLeavesCultureShort(int cultureUsed, string shown)
    {
        using (GameRun run = GameRun.Start())
        {
            // culture_used is set before the tap. At 31, the 50 less the monument's 20 leaves 29,
            // one short, so the error dialog comes up in place of the sell window.
            StaticData.MyCastle.culture_used = cultureUsed;
            Assert.Contains(shown, run.Run("click " + At(Building(1007)), "call Village.OnSellBuildingClick", "wait", "show"));
        }
    }

    [Fact]
    public void V5_CollectProduceCancelFinishNow()
    {
        using (GameRun run = GameRun.Start())
        {
            // Tapping 1002 collects it at once through buildings/collect/1002.json: it brings 20
            // workers, so 300 becomes 320.
            Assert.Contains("HeaderManager/Workers: 320", run.Run("click " + At(Building(1002)), "wait", "show"));
            Assert.Contains(run.Server.Requests, r => r.Route == "buildings/collect/1002.json");
            run.Run("call Village.OnCollectAllClick", "wait");
            Assert.Contains(run.Server.Requests, r => r.Route == "buildings/collect_all.json");

            // Choosing package 1 at the market starts its production and sets the building's
            // action_end.
            run.Run("click " + At(Building(1004)), "call RadialOverlay.OnPackageClick 1", "wait");
            Assert.Equal(1700000300, StaticData.MyCastleBuildings[1004].action_end);

            // Cancelling the work at 1005 sends buildings/cancel/1005.json, and wealth then reads
            // 1,220; tapping the building again offers its goods packages, the first at +5.
            Assert.Contains("HeaderManager/Wealth: 1,220", run.Run("click " + At(Building(1005)), "call RadialOverlay.OnCancelProgress", "wait", "show"));
            Assert.Contains(run.Server.Requests, r => r.Route == "buildings/cancel/1005.json");
            Assert.Contains("RadialOverlay/OverlayGoods/txtAmount0: +5", run.Run("click " + At(Building(1005)), "show RadialOverlay"));

            // Finishing 1003 now pays 13 gems, sent as premium, leaving 237. The client then
            // fetches buildings/get/1003.json, after which the building can produce and its object
            // is house_1(Clone).
            string screen = run.Run("click " + At(Building(1003)), "call Village.OnFinishNowBuildingClick", "wait", "show");
            Assert.Equal("13", run.Last("buildings/1003/finish.json").Variables["premium"]);
            Assert.Contains("HeaderManager/Gems: 237", screen);
            Assert.Contains(run.Server.Requests, r => r.Route == "buildings/get/1003.json");
            Assert.True(StaticData.MyCastleBuildings[1003].can_produce);
            Assert.Equal("house_1(Clone)", Building(1003).name);
        }
    }

    // Collecting past the storage asks first; the request goes out on OK.
    [Fact]
    public void V5_CollectOverStorageAsksFirst()
    {
        using (GameRun run = GameRun.Start())
        {
            // At 990 workers, the 20 that 1002 yields would go past the storage.
            StaticData.MyCastle.workers = 990;
            Assert.Contains("dialog: ConfirmDialog", run.Run("click " + At(Building(1002)), "wait", "show"));
            Assert.DoesNotContain(run.Server.Requests, r => r.Route == "buildings/collect/1002.json");
            run.Run("call ConfirmDialog.OKClicked", "wait");
            Assert.Contains(run.Server.Requests, r => r.Route == "buildings/collect/1002.json");
        }
    }

    [Fact]
    public void V6_UseThenBuyAnExpansion()
    {
        using (GameRun run = GameRun.Start())
        {
            // The market is in move mode when the expansion tile is tapped.
            run.Run("click " + At(Building(1004)), "call BottomButtonsManager.OnMoveBtnClick");
            // The first expansion is confirmed through inventory item 1, with buy false at 5,0;
            // territory 6 turns Free, and ten expansion tiles are then listed.
            run.Run("click " + At(GridManager.instance.Expansions[0].GetComponent<ExpansionOnScreen>()), "call Village.OnConfirmExpansion", "wait");
            Request use = run.Last("inventory/use/1.json");
            Assert.Equal(("false", "5", "0"), (use.Variables["buy"], use.Variables["options[x]"], use.Variables["options[y]"]));
            Assert.Equal(TerritoryType.Free, StaticData.MyCastleTerritory[6].type);
            Assert.Equal(10, GridManager.instance.Expansions.Count);

            // The new first tile, at 5,1, asks through a ConfirmDialog first and, on OK, sends the
            // same route with buy true.
            run.Run("click " + At(GridManager.instance.Expansions[0].GetComponent<ExpansionOnScreen>()), "call Village.OnConfirmExpansion");
            Assert.Contains("dialog: ConfirmDialog", run.Run("show"));
            run.Run("call ConfirmDialog.OKClicked", "wait");
            Request buy = run.Last("inventory/use/1.json");
            Assert.Equal(("true", "5", "1"), (buy.Variables["buy"], buy.Variables["options[x]"], buy.Variables["options[y]"]));
        }
    }

    [Fact]
    public void V7_PlaceMoveHealRecallUnits()
    {
        using (GameRun run = GameRun.Start())
        {
            // Opening tactics and tapping a unit item places unit 204 in defense at cell 0,18,
            // through castle_units/place/204.json.
            run.Run("call FooterManager.OnTacticsClick", "wait", "call UnitItem.OnUnitClick", "wait");
            Request place = run.Last("castle_units/place/204.json");
            Assert.Equal(("defense", "0", "18"), (place.Variables["place"], place.Variables["x"], place.Variables["y"]));

            // Dragging the placed unit one cell along, to 1,18, sends a move that keeps the
            // defense place.
            run.Run("drag " + At(StaticData.MyCastleUnits[204].UnitOnScreenScript) + " " + At(1, 18), "wait");
            Request move = run.Last("castle_units/move/204.json");
            Assert.Equal(("defense", "1", "18"), (move.Variables["place"], move.Variables["x"], move.Variables["y"]));

            // After switching to offense, tapping unit 202 brings up the heal button among the
            // bottom buttons.
            run.Run("call TacticsWindow.OnShowOffenseClick", "wait");
            run.Run("click " + At(StaticData.MyCastleUnits[202].UnitOnScreenScript));
            Assert.True(BottomButtonsManager.instance.btnHealUnit.activeSelf);
            // The info window names the unit; after it is closed and a one-second wait passes, it
            // is no longer active.
            run.Run("call BottomButtonsManager.OnInfoClick", "wait");
            Assert.Contains("unitPopupWindow/unitNameText: Clubman", run.Run("show UnitInfoWindow"));
            Assert.Contains("error: no active UnitInfoWindow", run.Run("call UnitInfoWindow.CloseWindow", "wait 1", "show UnitInfoWindow"));
            // Healing sends castle_units/heal/202.json, sets the unit's damage to 0 and leaves 15
            // healing points.
            run.Run("call BottomButtonsManager.OnHealClick", "wait");
            Assert.Contains(run.Server.Requests, r => r.Route == "castle_units/heal/202.json");
            Assert.Equal(15, StaticData.MyCastle.healing_points);
            Assert.Equal(0f, StaticData.MyCastleUnits[202].damage);

            // OnDamageAllClicked sends hack/damage_units.json; heal all then asks through a
            // ConfirmDialog before it sends castle_units/heal_all/offense.json.
            run.Run("call TacticsWindow.OnDamageAllClicked", "wait", "call TacticsWindow.OnHealAll", "call ConfirmDialog.OKClicked", "wait");
            Assert.Contains(run.Server.Requests, r => r.Route == "hack/damage_units.json");
            Assert.Contains(run.Server.Requests, r => r.Route == "castle_units/heal_all/offense.json");

            // Recall sends the place route with place none, and the unit's own place then reads
            // none as well.
            run.Run("click " + At(StaticData.MyCastleUnits[202].UnitOnScreenScript), "call BottomButtonsManager.OnRecallClick", "wait");
            Assert.Equal("none", run.Last("castle_units/place/202.json").Variables["place"]);
            Assert.Equal("none", StaticData.MyCastleUnits[202].place);
        }
    }
}
