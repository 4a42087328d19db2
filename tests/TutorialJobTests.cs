/*
 * Builds each test's start by text replacement on stored replies. NewCastle turns tutorial_step 0
 * into 1, NewCastleReady also moves a unit and a building, and GameRun.Start installs the changed
 * replies per route. Because string.Replace returns its input unchanged when the text is absent,
 * every replacement depends on the exact text of the stored reply. The tests then step Tutorial or
 * TutorialCampaign through continue, click and drag commands, checking CurrentStep, the balloon
 * and description texts, and which routes run.Saw. At, from the static GameRun import, turns a
 * building or a grid cell into the point that click and drag take.
 */
using System.Linq;
using GameServerStandIn;
using Xunit;
using static GameRun;

// V24 the tutorial from a new castle (a startup whose castle has a tutorial step), and the campaign's battles
// (the camp of C5, the campaign tutorial's attack of C7) played to their report.
public class TutorialJobTests
{
    static string NewCastle(string startup)
    {
        // A tutorial_step of 1 makes the startup castle start the tutorial.
        return startup.Replace("\"tutorial_step\":0", "\"tutorial_step\":1");
    }

    // A new castle: the clubmen already on the pads (step 3 goes straight to the attack prompt, step 5) and the
    // monument out of the way of the tutorial's market at (7,4).
    static string NewCastleReady(string reply)
    {
        // Each Replace changes one exact piece: the slot-2 unit's x from 4 to 5, the unplaced
        // entry with castle_building_id 1006 onto offense slot 3 at (3,3), and building 3 from
        // (6,5) to (14,2).
        return NewCastle(reply).Replace("\"slot\":2,\"x\":4", "\"slot\":2,\"x\":5")
            .Replace("\"place\":\"none\",\"castle_building_id\":1006", "\"place\":\"offense\",\"slot\":3,\"x\":3,\"y\":3")
            .Replace("\"building_id\":3,\"x\":6,\"y\":5", "\"building_id\":3,\"x\":14,\"y\":2");
    }

    [Fact]
    public void V24_NewCastleTutorialBattleBuildAndProduceUpToTheName()
    {
        // The market the tutorial builds at (7,4), in place of the road that buildings/buy.json answers.
        string market = "{\"id\":1031,\"building_id\":2,\"x\":7,\"y\":4,\"connected\":true,\"status\":";
        // others is the buy reply with the road entry 1030 removed. The replies below then add the
        // market back in the state each route answers with.
        string others = NewCastleReady(Reply("buildings/buy.json")).Replace(",{\"id\":1030,\"building_id\":5,\"x\":6,\"y\":4,\"status\":2,\"connected\":true}", "");
        // buy.json returns the market under construction, finish.json returns it first at status
        // 2, get/1031.json marks it can_produce, and start/1.json gives it package 1 with a
        // production window.
        using (GameRun run = GameRun.Start(("api/startup.json", NewCastleReady(Reply("api/startup.json"))),
            ("buildings/buy.json", others.Replace("]}", "," + market + "1,\"action_start\":1700000000,\"action_end\":1700000120}]}")),
            ("buildings/1031/finish.json", others.Replace("[", "[" + market + "2},")), ("buildings/get/1031.json", "{\"castle_buildings\":[" + market + "2,\"can_produce\":true}]}"),
            ("buildings/1031/start/1.json", "{\"castle_buildings\":[" + market + "2,\"current_package\":1,\"action_start\":1700000000,\"action_end\":1700000300}]}")))
        {
            string screen = run.Run("show");
            Assert.Contains("Tutorial(Clone)/Leonadro/LeonardoDescription: Barbarians are near! Attack them.", screen);
            Assert.Contains("map: Village/Neighbor/townhall_1(Clone)", screen);
            // The tutorial's attack target has three neighbour buildings.
            Assert.Equal(3, StaticData.NeighborBuildings.Count);
            Assert.Contains("Baloon/txtBaloon: This is the barbarian village.", run.Run("call Tutorial.OnContinueClick", "wait", "show Tutorial"));
            Assert.Contains("Baloon/txtBaloon: Your army is ready. Attack!", run.Run("call Tutorial.OnContinueClick", "wait", "show Tutorial"));

            // The battle (10 s of events) plays at double speed, then the tutorial moves on instead of the report.
            screen = run.Run("call Tutorial.OnAttackClick", "wait 8", "wait", "show");
            Assert.True(run.Saw("tutorial/attack_battlefield.json"));
            Assert.Contains("window: none", screen);
            Assert.Contains("Leonadro/LeonardoDescription: Victory! Let's build.", screen);
            // After the battle the tutorial leaves battle mode and shows the player's castle
            // again.
            Assert.False(Battles.instance.inBattle);
            Assert.True(Village.instance.MyCastle.activeSelf);

            // Collect the workers of a house, build a market on the pad, then start its production.
            run.Run("call Tutorial.OnContinueClick", "wait");
            // Clicking house 1002 sends buildings/collect/1002.json, and the balloon then points
            // at the build button.
            Assert.Contains("Baloon/txtBaloon: Tap here to build.", run.Run("click " + At(StaticData.MyCastleBuildings[1002].BuildingOnScreenScript), "wait", "show Tutorial"));
            Assert.True(run.Saw("buildings/collect/1002.json"));
            // Only the wealth buildings are open in the build window.
            run.Run("call FooterManager.OnBuildClick", "wait", "call BuildWindowScript.OnCategoryClick Road");
            // Choosing the Road category leaves the step at 10, and only WealthBuilding moves it
            // to 11.
            Assert.Equal(10, Tutorial.instance.CurrentStep);
            run.Run("call BuildWindowScript.OnCategoryClick WealthBuilding", "wait");
            Assert.Equal(11, Tutorial.instance.CurrentStep);
            run.Run("call BuildingElement.OnBuildClick", "wait");
            Assert.Equal(12, Tutorial.instance.CurrentStep);
            // Drags the building under key 0 to cell (7,4), which brings up the confirm canvas.
            run.Run("drag " + At(StaticData.MyCastleBuildings[0].BuildingOnScreenScript) + " " + At(7, 4));
            Assert.True(Village.instance.ConfirmBuildCanvas.activeSelf);
            screen = run.Run("call Village.OnConfirmNewBuilding", "wait", "show Tutorial");
            Request bought = run.Last("buildings/buy.json");
            // The buy request carries the cell (7,4) and building_id 2. The finish reply follows
            // right after it.
            Assert.Equal(("7", "4", "2"), (bought.Variables["x"], bought.Variables["y"], bought.Variables["building_id"]));
            Assert.True(run.Saw("buildings/1031/finish.json"));
            Assert.Contains("Leonadro/LeonardoDescription: Now let's train soldiers.", screen);
            // Entry 1031 from the replies is drawn as a market, the prefab for building_id 2.
            Assert.Equal("market_1(Clone)", StaticData.MyCastleBuildings[1031].BuildingOnScreenScript.name);

            // Clicking the new market opens its packages at step 15.
            run.Run("call Tutorial.OnContinueClick", "wait", "click " + At(StaticData.MyCastleBuildings[1031].BuildingOnScreenScript), "wait");
            Assert.Equal(15, Tutorial.instance.CurrentStep);
            // Starting package 1 posts start/1.json and moves on to the name prompt.
            Assert.Contains("Leonadro/LeonardoDescription: Great! Now tell me your name.", run.Run("call RadialOverlay.OnPackageClick 1", "wait", "show Tutorial"));
            Assert.True(run.Saw("buildings/1031/start/1.json"));
            run.Run("call Tutorial.OnContinueClick", "wait");
            // Step 17 shows the name input.
            Assert.Equal(17, Tutorial.instance.CurrentStep);
            Assert.True(Tutorial.instance.TutorialUserInput.activeSelf);
        }
    }

    // The offense after a placement or a move, as the server echoes it: clubmen 201 (2,0), 202 (5,0), 204 (3,y).
    static string Units(int y204)
    {
        // Only 204's y changes between replies: 0 after the place reply and 3 after the move
        // reply. Unit 203 stays on defense.
        return "{\"castle_units\":[{\"id\":201,\"unit_id\":1,\"place\":\"offense\",\"slot\":1,\"x\":2,\"y\":0},{\"id\":202,\"unit_id\":1,\"place\":\"offense\",\"slot\":2,\"x\":5,\"y\":0},"
            + "{\"id\":203,\"unit_id\":2,\"place\":\"defense\",\"slot\":1,\"x\":20,\"y\":2},{\"id\":204,\"unit_id\":1,\"place\":\"offense\",\"slot\":3,\"x\":3,\"y\":" + y204 + "}]}";
    }

    [Fact]
    public void V24_PlacingMovesOnOnceEveryClubmanIsOutThenOnceTheyStandOnThePads()
    {
        // Only the slot-2 clubman moves to x 5. The entry with castle_building_id 1006 stays off
        // the field, so the tutorial asks to place a clubman.
        string startup = NewCastle(Reply("api/startup.json")).Replace("\"slot\":2,\"x\":4", "\"slot\":2,\"x\":5");
        using (GameRun run = GameRun.Start(("api/startup.json", startup), ("castle_units/place/204.json", Units(0)), ("castle_units/move/204.json", Units(3))))
        {
            Assert.Contains("Baloon/txtBaloon: Tap the clubman.", run.Run("call Tutorial.OnContinueClick", "call Tutorial.OnContinueClick", "wait", "show Tutorial"));

            // The card puts the last clubman out at the first free cell (3,0): all are out, but not on the pads.
            string screen = run.Run("call UnitItem.OnUnitClick", "wait", "show Tutorial");
            // x 3 is sent because cells 2 and 5 of the offense row are taken.
            Assert.Equal("3", run.Last("castle_units/place/204.json").Variables["x"]);
            Assert.Contains("Baloon/txtBaloon: Tap the field to place him.", screen);
            // The card's count drops to 0 once the last clubman is out.
            Assert.Contains("clubman/txtQuantity: 0", screen);

            // Dragged from (3,0) onto the pad (3,3).
            float row = GridManager.instance.GetOffensePosition().y;
            screen = run.Run("click " + At(3, row, true), "drag " + At(3, row, true) + " " + At(3.5f, row + 3, true), "wait", "show Tutorial");
            Assert.Equal("3", run.Last("castle_units/move/204.json").Variables["y"]);
            Assert.Contains("Baloon/txtBaloon: Your army is ready. Attack!", screen);
        }
    }

    [Fact]
    public void V24_SkipGoesToTheNameWhichMustNotBeEmptyThenFinishes()
    {
        using (GameRun run = GameRun.Start(("api/startup.json", NewCastle(Reply("api/startup.json")))))
        {
            // Skipping jumps straight to step 17, the name prompt, and hides the skip button from
            // then on.
            run.Run("call Tutorial.OnContinueClick", "wait", "call Tutorial.OnSkipClick", "wait");
            Assert.Equal(17, Tutorial.instance.CurrentStep);
            Assert.True(Tutorial.instance.TutorialUserInput.activeSelf);
            Assert.False(Tutorial.instance.btnSkip.activeSelf);

            // An empty name gives an error dialog, sends no change.json and keeps the step at 17.
            string screen = run.Run("call Tutorial.OnUsernameDone", "wait", "show");
            Assert.Contains("dialog: ErrorDialog: Please enter a name.", screen);
            Assert.False(run.Saw("players/user/change.json"));
            Assert.Equal(17, Tutorial.instance.CurrentStep);

            screen = run.Run("call ErrorDialog.OKClicked", "set Tutorial.TutorialUsername Lord Aldo", "call Tutorial.OnUsernameDone", "wait", "show Tutorial");
            // The name is posted as the user variable.
            Assert.Equal("Lord Aldo", run.Last("players/user/change.json").Variables["user"]);
            Assert.Contains("Leonadro/LeonardoDescription: Welcome! Your kingdom awaits.", screen);

            Assert.Contains("Baloon/txtBaloon: Tap here to continue.", run.Run("call Tutorial.OnContinueClick", "wait", "show Tutorial"));
            // Disabling the UI ends the tutorial: it sends tutorial/skip.json, resets
            // tutorial_step to 0, sets reloginThreshold to 60 and opens the quests window.
            screen = run.Run("call Tutorial.OnDisableUIClick", "wait", "show");
            Assert.True(run.Saw("tutorial/skip.json"));
            Assert.Equal(0, StaticData.MyCastle.tutorial_step);
            Assert.Equal(60, StaticData.reloginThreshold);
            // Compared with == null, because Unity's overload reports a destroyed object as null.
            Assert.True(Tutorial.instance == null);
            Assert.Contains("window: QuestsWindow", screen);
        }
    }

    [Fact]
    public void C5_CampBattlePlaysToTheReportThenBackToTheCampaign()
    {
        using (GameRun run = GameRun.Start())
        {
            // The two clicks at fixed screen points pick a camp on the campaign map before the
            // camp window's attack.
            run.Run("call FooterManager.OnCampaignClick", "wait", "click 42 540", "wait", "click 378 540", "wait", "call CampWindow.OnAttackClicked", "wait");
            string screen = run.Run("call CampInteractionWindow.OnMirrorOffense", "call CampInteractionWindow.OnAttackClick", "wait", "show BattleWindow");
            // The mirror flag is posted as "True", the text form of a bool.
            Assert.Equal("True", run.Last("campaign/attack/2003.json").Variables["mirror"]);
            Assert.True(Battles.instance.Mirrored);
            Assert.Contains("txtRibon: Victory", screen);
            Assert.Contains("DefenderUsername: Camp", screen);
            Assert.Contains("resItems0/ResourceText: 200", screen);
            // The battle's reward is added to goods slot 1.
            Assert.Equal(28, StaticData.MyGoods[1]);

            // A won camp battle goes back to the campaign.
            screen = run.Run("call BattleWindow.OnXClick", "wait", "show");
            Assert.Contains("scene: Campaign", screen);
            Assert.Contains("HeaderManager/Wealth: 1,400", screen);
        }
    }

    [Fact]
    public void C7_CampaignTutorialAttackPlaysItsBattle()
    {
        // The walls (sub-region 1) and its neighbour (2) not yet taken: step 3 offers to buy the walls, step 5 to
        // attack the barbarians on the neighbour.
        string campaign = Reply("campaign.json").Replace("\"campaign_sub_region_id\":1,\"captured\":true", "\"campaign_sub_region_id\":1,\"captured\":false")
            .Replace("\"campaign_sub_region_id\":2,\"captured\":true", "\"campaign_sub_region_id\":2,\"captured\":false");
        // A tutorial_campaign_step of 1 starts the campaign tutorial. The buy reply lowers wealth
        // to 1050, and the empty price reply lets sub-region 2002 be opened.
        using (GameRun run = GameRun.Start(("api/startup.json", Reply("api/startup.json").Replace("\"tutorial_campaign_step\":0", "\"tutorial_campaign_step\":1")),
            ("campaign.json", campaign), ("campaign/buy_sub_region/2001.json", "{\"castle\":{\"wealth\":1050}}"), ("campaign/check_sub_region_price/2002.json", "{}")))
        {
            run.Run("call FooterManager.OnCampaignClick", "wait", "call TutorialCampaign.OnContinueClick", "wait", "call TutorialCampaign.OnTapAnimationClick", "wait");
            Assert.Equal(3, TutorialCampaign.instance.CurrentStep);
            // Buying sub-region index 0 posts buy_sub_region/2001.json, and the next tap moves to
            // step 5 without any dialog.
            string screen = run.Run("call TakeSubRegionWindow.OnBuySubRegionClicked 0", "wait", "call TutorialCampaign.OnTapAnimationClick", "wait", "show");
            Assert.True(run.Saw("campaign/buy_sub_region/2001.json"));
            Assert.Equal(5, TutorialCampaign.instance.CurrentStep);
            Assert.Contains("window: TakeSubRegionWindow", screen);
            Assert.DoesNotContain("dialog:", screen);

            // The tutorial's attack posts its own battlefield route instead of a campaign attack,
            // then shows the report.
            screen = run.Run("call TakeSubRegionWindow.OnAttackClicked", "wait", "show BattleWindow");
            Assert.True(run.Saw("tutorial/attack_campaign_battlefield.json"));
            Assert.Contains("window: BattleWindow", screen);
            Assert.Contains("txtRibon: Victory", screen);
            Assert.Contains("resItems0/ResourceText: 150", screen);
            // Closing the report returns to the Campaign scene.
            Assert.Contains("scene: Campaign", run.Run("call BattleWindow.OnXClick", "wait", "show"));
        }
    }
}
