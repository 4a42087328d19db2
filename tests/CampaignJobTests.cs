/*
 * Plays the campaign jobs as taps and handler calls. Each test gets a running game, usually
 * already on the campaign map through Campaign(). It then sends click commands at the screen
 * points listed below and calls window handlers. It asserts on the text dump of the screen or of a
 * window, on the requests the run saw or sent, and on static game state. Some tests start from a
 * recorded reply changed by string replacement, which reaches cases the default data never shows,
 * such as an unaffordable bonus change or a later tutorial step. A sub-region point only means
 * something after its region has been opened by a first click.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The campaign jobs (C1-C7) as a player runs them: the footer's campaign button, taps on the map (screen points
// from the host's layout: regions 1-6 at x 42, 348, 654, 960, 1266, 1572; an opened region's sub-regions 1-5 at
// x 582, 771, 960, 1149, 1338, region 1's at 0, 189, 378, 567, 756), the windows' handlers.
public class CampaignJobTests
{
    /// <summary>
    /// The caller owns the returned run and must dispose it, which every test does with using.
    /// </summary>
    static GameRun Campaign()
    {
        GameRun run = GameRun.Start();
        run.Run("call FooterManager.OnCampaignClick", "wait");
        return run;
    }

    [Fact]
    public void C1_MapShowsRegionsAndOwnTerritoryThenBackToVillage()
    {
        using (GameRun run = Campaign())
        {
            string screen = run.Run("show");
            Assert.Contains("scene: Campaign", screen);
            Assert.Contains("Region1/RegionCanvasScript/Title: Greenvale", screen);
            Assert.Contains("Region4/RegionCanvasScript/Title: Ironhold", screen);
            Assert.DoesNotContain("Region5/RegionCanvasScript", screen);
            // Region 5 is locked but can be travelled to, while region 6 cannot. Its title is
            // missing from the map only because of the lock.
            Assert.True(global::Campaign.instance.Regions[5].locked && global::Campaign.instance.Regions[5].canTravel);
            Assert.False(global::Campaign.instance.Regions[6].canTravel);
            // Goods 1 and 2 carry a bonus in the default data.
            Assert.Equal(new List<int> { 1, 2 }, StaticData.GoodsWithBonus);
            // Analytics starts first, so the village's loading time and the campaign's opening are logged; the cloud drifts.
            Assert.Contains(GoogleAnalyticsV3.Logged, l => l.StartsWith("timing Loading ") && l.EndsWith(" Village Loading Village ms"));
            Assert.Contains("event Campaign Open Campaign Open 0", GoogleAnalyticsV3.Logged);
            UnityEngine.Transform cloud = UnityEngine.Object.FindObjectOfType<CampaignCloudScript>().transform;
            // Only a strict increase is required after one second, not a particular speed.
            float x = cloud.position.x;
            run.Run("wait 1");
            Assert.True(cloud.position.x > x);

            // Clicking at 42 opens region 1, whose sub-region 5 sits at 756. Sub-regions are
            // indexed from zero, so SubRegions[2] is sub-region 3, while Regions is indexed by
            // region number.
            screen = run.Run("click 42 540", "wait", "show");
            Assert.NotNull(global::Campaign.instance.Regions[1].SubRegions[2].transform.Find("Camp(Clone)"));
            Assert.Contains("Region1/SubRegionsParent/SubRegion5 CampaignSubRegion @ 756,540", screen);

            Assert.Contains("scene: Village", run.Run("call GuiManager.SwitchScene Village", "wait", "show"));
        }
    }

    [Fact]
    public void C2_TravelToARegionAndCutItShort()
    {
        using (GameRun run = Campaign())
        {
            // Clicking at 1266 is region 5, which is locked, so the voyage window opens showing a
            // cost of 800 against 1,200 owned.
            string screen = run.Run("click 1266 540", "wait", "show VoyageWindow");
            Assert.Contains("window: VoyageWindow", screen);
            Assert.Contains("resourceItems0/ResourceText: 800/1,200", screen);

            screen = run.Run("call VoyageWindow.OnTravelClicked", "wait", "show TravellingWindow");
            Assert.True(run.Saw("campaign/observe_region/1005.json"));
            Assert.Contains("window: TravellingWindow", screen);

            // Cutting the travel short sends arrive with one gem and then check_arrive. One gem
            // leaves 249 credits, so the run starts with 250; the same base gives 205 after 45
            // gems and 230 after a 20-gem bonus change.
            screen = run.Run("call TravellingWindow.OnCutTravelClicked", "wait", "show");
            Assert.Equal("1", run.Sent("campaign/arrive/1005.json")["gems"]);
            Assert.True(run.Saw("campaign/check_arrive/1005.json"));
            Assert.Equal(249, StaticData.Player.credits);
            Assert.Contains("Region5/RegionCanvasScript/Title: Saltmarsh", screen);
        }
    }

    [Fact]
    public void TravelRules_WhileTravellingAFreeSubRegionShowsTheTravelAndTheTripEndsByItself()
    {
        using (GameRun run = Campaign())
        {
            // Closing the travelling window leaves the trip running.
            run.Run("click 1266 540", "wait", "call VoyageWindow.OnTravelClicked", "wait", "call TravellingWindow.OnCloseClick", "wait");
            // While travelling, region 4's middle sub-region, which is free, opens the travelling
            // window again instead of asking the server for its price.
            Assert.Contains("window: TravellingWindow", run.Run("click 960 540", "wait", "click 960 540", "wait", "show"));
            Assert.False(run.Saw("campaign/check_sub_region_price/2018.json"));

            // After 35 seconds the trip ends without any paid arrival: only check_arrive is sent,
            // and region 5 is unlocked.
            run.Run("call TravellingWindow.OnCloseClick", "wait 35");
            Assert.True(run.Saw("campaign/check_arrive/1005.json"));
            Assert.False(run.Saw("campaign/arrive/1005.json"));
            Assert.False(global::Campaign.instance.Regions[5].locked);
        }
    }

    [Fact]
    public void C3_TakeASubRegionWithResources()
    {
        using (GameRun run = Campaign())
        {
            // Clicking 960 twice opens region 4 and then its sub-region 3. The price window asks
            // the server first, and each cost row reads as needed/owned.
            string screen = run.Run("click 960 540", "wait", "click 960 540", "wait", "show TakeSubRegionWindow");
            Assert.Contains("costResourceItems0/ResourceText: 300/1,200 Wealth", screen);
            Assert.Contains("costResourceItems2/ResourceText: 10/25 spices", screen);
            Assert.True(run.Saw("campaign/check_sub_region_price/2018.json"));

            // Argument 0 pays with resources, so the buy request carries no gems, and the
            // sub-region at index 2 becomes captured.
            run.Run("call TakeSubRegionWindow.OnBuySubRegionClicked 0", "wait 4");
            Assert.False(run.Sent("campaign/buy_sub_region/2018.json").ContainsKey("gems"));
            Assert.True(global::Campaign.instance.Regions[4].SubRegions[2].captured);
            Assert.Equal(1100, StaticData.MyCastle.wealth);
            Assert.Contains("window: none", run.Run("show"));
        }
    }

    [Fact]
    public void PriceRules_ShortOfResourcesAndAServerPremiumBuyWithGemsThroughTheMissingResources()
    {
        using (GameRun run = Campaign())
        {
            run.Run("click 960 540", "wait", "click 960 540", "wait", "call TakeSubRegionWindow.OnBuySubRegionClicked 0", "wait 4");
            string screen = run.Run("click 1149 540", "wait", "show TakeSubRegionWindow");
            // A cost that exceeds what is owned is wrapped in red. 1,100 is the wealth left after
            // the first buy.
            Assert.Contains("costResourceItems0/ResourceText: <color=red>2,500/1,100</color> Wealth", screen);
            Assert.Contains("costResourceItems1/ResourceText: <color=red>20/0</color> marble", screen);
            Assert.Contains("buy/buyButton/buyButtonText", screen);

            // Argument 1 buys with gems. Because resources are missing, the missing-resources
            // window opens with a price of 38, and nothing is bought yet.
            screen = run.Run("call TakeSubRegionWindow.OnBuySubRegionClicked 1", "wait", "show");
            Assert.Contains("missingResourceWindow/gemsPriceText: 38", screen);
            Assert.False(run.Saw("campaign/buy_sub_region/2019.json"));

            run.Run("call MissingResourcesWindow.OnBuyClick", "wait");
            // The buy is only sent from the missing-resources window, with 45 gems, which leaves
            // 205 credits.
            Assert.Equal("45", run.Sent("campaign/buy_sub_region/2019.json")["gems"]);
            Assert.Equal(205, StaticData.Player.credits);
        }
    }

    [Fact]
    public void C4_OutpostsNegotiateAnInvadedCityAndSendSOS()
    {
        using (GameRun run = Campaign())
        {
            // Region 3 (654), then sub-region 5 (1338), opens an outpost window after a price
            // check for outpost 501.
            string screen = run.Run("click 654 540", "wait", "click 1338 540", "wait", "show OutpostWindow");
            Assert.Contains("costResourceItems0/ResourceText: 400/1,200 Wealth", screen);
            Assert.Contains("This fort was invaded. Take it back!", screen);
            Assert.True(run.Saw("campaign/check_outpost_price/501.json"));

            // Negotiating pays with wealth, 1200 minus 400 leaving 800. It clears that
            // sub-region's outpost and goes on to the bonus window.
            screen = run.Run("call OutpostWindow.OnNegotiateClicked", "wait", "show");
            Assert.False(run.Sent("campaign/outpost/buy/501.json").ContainsKey("gems"));
            Assert.Contains("window: ChangeBonusWindow", screen);
            Assert.Null(global::Campaign.instance.Regions[3].SubRegions[4].outPost);
            Assert.Equal(800, StaticData.MyCastle.wealth);

            // Argument false ends the bonus change without paying. Back on the map, region 1's
            // sub-region 5 holds outpost 502 with an SOS timer running.
            run.Run("call ChangeBonusWindow.OnChangeGoodClicked false", "wait", "call Campaign.OnBackRegionClicked", "wait");
            screen = run.Run("click 42 540", "wait", "click 756 540", "wait", "show OutpostWindow");
            Assert.Contains("timerSOSParentText: 1h 59m", screen);
            screen = run.Run("call OutpostWindow.OnSOSClicked", "wait", "show");
            Assert.True(run.Saw("campaign/outpost/sos/502.json"));
            Assert.Contains("fading: Your call for help was sent.", screen);
            Assert.True(global::Campaign.instance.Regions[1].SubRegions[4].outPost.hadSendSOS);
        }
    }

    [Fact]
    public void C5_AttackACampFromTheVillage()
    {
        using (GameRun run = Campaign())
        {
            // Region 1's sub-region 3 (378) holds a camp.
            Assert.Contains("window: CampWindow", run.Run("click 42 540", "wait", "click 378 540", "wait", "show"));
            // Attacking a camp switches to the village scene, loads the camp's battlefield, and
            // shows three neighbour buildings.
            string screen = run.Run("call CampWindow.OnAttackClicked", "wait", "show");
            Assert.Contains("scene: Village", screen);
            Assert.Contains("window: CampInteractionWindow", screen);
            Assert.Contains("map: Village/Neighbor/barracks_1(Clone) NeighborBuildingOnScreen @", screen);
            Assert.True(run.Saw("campaign/battlefield/2003.json"));
            Assert.Equal(3, StaticData.NeighborBuildings.Count);

            // Heal all sends its request only after the confirm dialog's OK is called.
            run.Run("call CampInteractionWindow.OnHealAll", "call ConfirmDialog.OKClicked", "wait");
            Assert.True(run.Saw("castle_units/heal_all/offense.json"));
        }
    }

    [Fact]
    public void C6_ChangeTheGoodBonusOfAConqueredCity()
    {
        using (GameRun run = Campaign())
        {
            // Region 2's sub-region 5 is already conquered, so the bonus window opens directly and
            // the server is told the current good, 0.
            Assert.Contains("window: ChangeBonusWindow", run.Run("click 348 540", "wait", "click 1338 540", "wait", "show"));
            Assert.True(run.Saw("campaign/set_good_bonus/2010/0.json"));

            // Switching on toggle 2 and choosing bonus 3 shows the price of 20 on the buy button.
            Assert.Contains("buyButton: 20\n", run.Run("call Toggle[2].set_isOn true", "call ChangeBonusWindow.OnBonusChoosed 3", "show ChangeBonusWindow"));
            // Argument true pays gems: 250 minus 20 leaves 230, and the new good id 3 is stored on
            // the sub-region.
            Assert.Contains("HeaderManager/Gems: 230\n", run.Run("call ChangeBonusWindow.OnChangeGoodClicked true", "wait", "show HeaderManager"));
            Assert.True(run.Saw("campaign/set_good_bonus/2010/3.json"));
            Assert.Equal(3, global::Campaign.instance.Regions[2].SubRegions[4].bonusGoodId);
            Assert.Contains("window: none", run.Run("show"));
        }
    }

    [Fact]
    public void BonusRules_APaidChangeBeyondTheGemsOpensTheStore()
    {
        // The startup reply is edited so the bonus change costs 400, which is more than the
        // player's gems.
        using (GameRun run = GameRun.Start(("api/startup.json", GameRun.Reply("api/startup.json").Replace("\"good_bonus_price\":20", "\"good_bonus_price\":400"))))
        {
            run.Run("call FooterManager.OnCampaignClick", "wait", "click 348 540", "wait", "click 1338 540", "wait", "call Toggle[2].set_isOn true", "call ChangeBonusWindow.OnBonusChoosed 3");
            // When the gems are short, the bonus window stays open, the gem store opens, and no
            // change is sent.
            Assert.Contains("buyButton: 400\n", run.Run("call ChangeBonusWindow.OnChangeGoodClicked true", "wait", "show ChangeBonusWindow"));
            Assert.True(GuiManager.gui.gemsStoreWindow.gameObject.activeSelf);
            Assert.False(run.Saw("campaign/set_good_bonus/2010/3.json"));
        }
    }

    [Fact]
    public void C7_LockedRegionShowsTheForbiddenIsland()
    {
        using (GameRun run = Campaign())
        {
            // Clicking at 1572 is region 6, which cannot be travelled to, so the forbidden island
            // window appears instead of a voyage.
            Assert.Contains("window: ForbiddenIsland", run.Run("click 1572 540", "wait", "show"));
        }
    }

    [Fact]
    public void C7_CampaignTutorialOffersOnlyTheAttackThenIsSkipped()
    {
        // The walls taken, the second province not: the tutorial goes on to step 5, the attack-only window.
        using (GameRun run = GameRun.Start(("api/startup.json", GameRun.Reply("api/startup.json").Replace("\"tutorial_campaign_step\":0", "\"tutorial_campaign_step\":1")),
            ("campaign.json", GameRun.Reply("campaign.json").Replace("\"campaign_sub_region_id\":2,\"captured\":true", "\"campaign_sub_region_id\":2,\"captured\":false")),
            ("campaign/check_sub_region_price/2002.json", "{\"premium_price\":0}")))
        {
            // Opening the campaign with tutorial step 1 creates the tutorial.
            run.Run("call FooterManager.OnCampaignClick", "wait");
            Assert.NotNull(TutorialCampaign.instance);
            Assert.Contains("CampaignTutorial(Clone)/Leonadro/LeonardoDescription: The time machine broke apart.", run.Run("show"));
            // The tutorial's continue and tap handlers open the take window for uncaptured
            // sub-region 2. With a premium price of 0 it shows a reward row and no cost rows.
            string window = run.Run("call TutorialCampaign.OnContinueClick", "wait", "call TutorialCampaign.OnTapAnimationClick", "wait 2", "show TakeSubRegionWindow");
            Assert.Contains("rewardResourceItems0/ResourceText: 100\n", window);
            Assert.DoesNotContain("costResourceItems0", window);

            // Skipping is reported to the server, resets the step to 0, and fetches campaign.json
            // a second time before showing the normal map.
            string screen = run.Run("call TutorialCampaign.OnSkipClick", "wait", "show");
            Assert.True(run.Saw("tutorial/campaign_skip.json"));
            Assert.Equal(0, StaticData.MyCastle.tutorial_campaign_step);
            Assert.Equal(2, run.Server.Requests.Count(r => r.Route == "campaign.json"));
            Assert.Contains("Region1/RegionCanvasScript/Title", screen);
        }
    }

    [Fact]
    public void C5_CampPlacesAUnitFromItsPadThenRecallsTheWholeOffense()
    {
        using (GameRun run = Campaign())
        {
            // The reply to placing unit 204 is set in advance and lists three offense units, so
            // the later recall sees all of them.
            run.Server.SetReply("castle_units/place/204.json", "{\"castle_units\":[{\"id\":201,\"unit_id\":1,\"place\":\"offense\",\"x\":2,\"y\":0},{\"id\":202,\"unit_id\":1,\"place\":\"offense\",\"x\":4,\"y\":0},{\"id\":204,\"unit_id\":1,\"place\":\"offense\",\"x\":0,\"y\":0}]}");
            run.Run("click 42 540", "wait", "click 378 540", "wait", "call CampWindow.OnAttackClicked", "wait");
            // Tapping the unit item places unit 204 in offense, and its count drops to 0.
            Assert.Contains("UnitItem1/txtQuantity: 0", run.Run("call UnitItem.OnUnitClick", "wait", "show CampInteractionWindow"));
            Assert.Equal("offense", run.Sent("castle_units/place/204.json")["place"]);

            run.Run("call CampInteractionWindow.OnRecallAllClick", "call ConfirmDialog.OKClicked", "wait");
            // Recall all sends one place request with place none for each offense unit. The unit
            // id is the third path segment, and the order 201, 202, 204 is checked.
            Assert.Equal(new[] { "201", "202", "204" }, run.Server.Requests.Where(r => r.Route.StartsWith("castle_units/place/") && r.Variables["place"] == "none").Select(r => r.Route.Split('/')[2].Replace(".json", "")));
        }
    }

    [Fact]
    public void C5_SosAttackOnAKingdomMatesCampEndsAtHome()
    {
        using (GameRun run = GameRun.Start())
        {
            // Social category 1 lists a kingdom mate's SOS; its handler opens the camp interaction
            // window in the village.
            run.Run("call HeaderManager.OnSocialClick", "wait", "call SocialWindowScript.OnCategoryClicked 1", "wait", "call SocialItemScript.OnSOSClicked", "wait");
            string screen = run.Run("call CampInteractionWindow.OnAttackClick", "wait", "show BattleWindow");
            // An SOS attack goes to the sos route with mirror False, never to the normal camp
            // attack route.
            Assert.Equal("False", run.Sent("campaign/sos/attack/2020.json")["mirror"]);
            Assert.False(run.Saw("campaign/attack/2020.json"));
            Assert.Contains("txtRibon: Victory", screen);
            Assert.Contains("resItems0/ResourceText: 100", screen);

            screen = run.Run("call BattleWindow.OnXClick", "wait", "show");
            Assert.Contains("scene: Village", screen);
            Assert.Contains("window: none", screen);
            Assert.Contains("HeaderManager/Wealth: 1,300", screen);
            Assert.Contains("map: Village/MyCastle/townhall_1(Clone) BuildingOnScreen @", screen);
            // Closing the report clears the SOS flag, so later campaign visits are not treated as
            // SOS attacks.
            Assert.False(StaticData.isSOSCampaignAttack);

            // The kingdom mate's camp is not kept: the campaign opens as usual and the village does not reopen it.
            Assert.Contains("Region1/RegionCanvasScript/Title: Greenvale", run.Run("call FooterManager.OnCampaignClick", "wait", "show"));
            // Returning to the village opens no window, and the mate's battlefield is never
            // fetched.
            Assert.Contains("window: none", run.Run("call GuiManager.SwitchScene Village", "wait", "show"));
            Assert.False(run.Saw("campaign/battlefield/2020.json"));
        }
    }
}
