/*
 * Runs the startup player's wonder, ritual and time-machine windows through GameRun commands,
 * mostly by calling window methods by name rather than by tapping. Besides the text dumps from
 * show, run.Saw reports whether a route was requested, and run.Sent gives the variables of a
 * request to a route. The Rituals helper returns a run that is back in the campaign from an attack
 * on sub-region 2005, and each test that uses it disposes that run. Some tests set gems, wealth or
 * discovery points directly to reach the refusals and confirmations.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The V20 wonders, V21 rituals and V22 the time machine, as a player runs them. The wonder 1001 (level 1)
// stands at 1202,200; the player holds 3 discovery points, 25 spices, 10 wood, 250 gems.
public class WonderJobTests
{
    [Fact]
    public void V20_ListDonateAndUpgradeAWonder()
    {
        using (GameRun run = GameRun.Start())
        {
            // Window 0 is the build window; its wonder list shows the wonder with all 9 of its 9
            // pieces and leaves out Sun Temple.
            string screen = run.Run("call GuiManager.OpenWindow 0", "wait", "call BuildWindowScript.PopulateWonders", "wait", "show BuildWindowScript");
            Assert.Contains("WonderItem(Clone)/txtPieces: 9/9 pieces\n", screen);
            Assert.DoesNotContain("Sun Temple", screen);

            // Choosing the wonder opens its upgrade screen, which shows 18 of 20 points, and 30
            // spices needed against the 25 held, in red.
            screen = run.Run("call WonderElement.OnWonderClick", "wait", "show BuildWindowScript");
            Assert.Contains("Canvas/Buildings/UpgradeScreen/UpgradePointsText: 18/20\n", screen);
            Assert.Contains("UpdateScreenResources0/ResourceText: Required <color=red>30/25</color>\n", screen);

            // Spending a point donates 1 for castle 11: the bar goes to 19/20 and discovery points
            // drop from 3 to 2.
            screen = run.Run("call BuildWindowScript.OnSpendPointClick", "wait", "show BuildWindowScript");
            Assert.Equal(("11", "1"), (run.Sent("wonders/1001/donate.json")["castle_id"], run.Sent("wonders/1001/donate.json")["points"]));
            Assert.Contains("Canvas/Buildings/UpgradeScreen/UpgradePointsText: 19/20\n", screen);
            Assert.Equal(2, StaticData.Player.discovery_points);

            // The blueprints are all there (no premium price): the upgrade goes straight to the server.
            screen = run.Run("call BuildWindowScript.OnUpgradeWithBlueprintsClick", "wait", "show BuildWindowScript");
            // The upgrade sends blueprints true and premium 0; the wonder reaches level 2, its
            // points start again at 0 of 40, and the celebration screen shows.
            Assert.Equal(("true", "0"), (run.Sent("wonders/1001/upgrade.json")["blueprints"], run.Sent("wonders/1001/upgrade.json")["premium"]));
            Assert.Contains("Canvas/Buildings/UpgradeScreen/UpgradeCurrentLevel: Level 2\n", screen);
            Assert.Contains("Canvas/Buildings/UpgradeScreen/UpgradePointsText: 0/40\n", screen);
            Assert.Contains("wonderCelebrationScreen/subtitleText: Wonder upgraded\n", screen);
            Assert.Equal(2, StaticData.Wonders[1001].level);
        }
    }

    [Fact]
    public void WonderUpgradeWithGoodsPaysTheMissingGoodsInGems()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run("call GuiManager.OpenWindow 0", "wait", "call BuildWindowScript.OnWonderClick 1001", "wait");
            // 5 spices short at 0.5 gems each: 2.5, shown rounded up.
            string screen = run.Run("call BuildWindowScript.OnUpgradeWithGoodsClick", "wait", "show MissingResourcesWindow");
            // The missing-resources window lists the 5 spices at a price of 3 gems, and no upgrade
            // is sent while it waits.
            Assert.Contains("resourceItems0/ResourceText: 5\n", screen);
            Assert.Contains("gemsPriceText: 3\n", screen);
            Assert.False(run.Saw("wonders/1001/upgrade.json"));
            run.Run("call MissingResourcesWindow.OnBuyClick", "wait");
            // Buying sends the goods upgrade with blueprints false and the 3 gems as premium.
            Assert.Equal(("false", "3"), (run.Sent("wonders/1001/upgrade.json")["blueprints"], run.Sent("wonders/1001/upgrade.json")["premium"]));
        }
    }

    [Fact]
    public void WonderWindowFromTheMapShowsDonorsAndWithoutPointsOpensTheInventory()
    {
        using (GameRun run = GameRun.Start())
        {
            // A tap on 1202,200 hits the wonder and opens its radial menu, named Great Obelisk.
            Assert.Contains("RadialOverlay/buildingName: Great Obelisk\n", run.Run("click 1202 200", "wait", "show RadialOverlay"));
            // The menu's upgrade button opens the wonders window, which shows the same 18/20
            // progress.
            string screen = run.Run("call RadialOverlayWonders.OnUpgradeClick", "wait", "show WondersWindowScript");
            Assert.Contains("Canvas/Wonders/ProgressBarText: 18/20\n", screen);
            // Each donor goes on top: the list reads in reverse of the reply.
            Assert.Contains("txtName: Aldric\nCanvas/Wonders/ScrollerContent/blueprintContribute(Clone)/txtDescription: 8 points\nCanvas/Wonders/ScrollerContent/blueprintContribute(Clone)/txtName: Cedric\n", screen);

            // With no discovery points, Donate sends nothing and opens the inventory titled
            // Discovery.
            StaticData.Player.discovery_points = 0;
            Assert.Contains("Canvas/Inventory/title: Discovery\n", run.Run("call WondersWindowScript.OnDonateClick", "wait", "show InventoryWindowScript"));
            Assert.False(run.Saw("wonders/1001/donate.json"));
            run.Run("call InventoryWindowScript.CloseInventoryWindow", "wait");
        }
    }

    // Back in the campaign from an attack on the holy city (sub-region 2005 of region 1), which opens its rituals.
    static GameRun Rituals()
    {
        // Setting the attack's sub-region before the campaign opens brings up the holy city's
        // rituals; the caller owns the returned run and has to dispose it.
        GameRun run = GameRun.Start();
        StaticData.AttackCampaignSubRegion = new TransferCampaignSubRegion { buyId = 2005, RegionId = 1 };
        run.Run("call FooterManager.OnCampaignClick", "wait");
        return run;
    }

    [Fact]
    public void V21_RollARitualThenClaimTheReward()
    {
        using (GameRun run = Rituals())
        {
            // The first roll costs 20 gems.
            Assert.Contains("ritualsWindow(Clone)/rollPriceText: 20\n", run.Run("show RitualsWindow"));
            // The ritual animation's events show the prize, then its amount and the claim button.
            run.Run("call RitualsWindow.OnRollClicked", "wait", "call RitualsWindow.ApplyWinningIcon", "call RitualsWindow.EnableButtonEvent");
            // Rolling sends campaign/play_ritual/2005.json and takes the 20, so 250 gems become
            // 230; the prize is 300.
            Assert.True(run.Saw("campaign/play_ritual/2005.json"));
            Assert.Contains("rewardBadge/rewardAmountText: 300\n", run.Run("show RitualsWindow"));
            Assert.Equal(230, StaticData.Player.credits);

            // Claiming sends the claim route and adds the 300 to wealth, so 1,200 becomes 1,500;
            // afterwards the reward badge is gone.
            string screen = run.Run("call RitualsWindow.ClaimReward", "wait", "show RitualsWindow");
            Assert.True(run.Saw("campaign/claim_ritual_reward/2005.json"));
            Assert.Equal(1500, StaticData.MyCastle.wealth);
            // The next roll at the price the claim sent.
            Assert.Contains("ritualsWindow(Clone)/rollPriceText: 25\n", screen);
            Assert.DoesNotContain("rewardAmountText", screen);
        }
    }

    [Fact]
    public void RitualBeyondTheGemsOpensTheStoreAndAnOverflowingRewardAsksFirst()
    {
        using (GameRun run = Rituals())
        {
            // 19 gems is one short of the 20 a roll costs: nothing is sent and the gem store opens
            // instead.
            StaticData.Player.credits = 19;
            run.Run("call RitualsWindow.OnRollClicked", "wait");
            Assert.False(run.Saw("campaign/play_ritual/2005.json"));
            Assert.True(GuiManager.gui.gemsStoreWindow.gameObject.activeSelf);

            StaticData.Player.credits = 250;
            // With 250 gems again, the store is closed and a roll is made, leaving a prize of 300
            // to claim.
            run.Run("call GemsStore.Close", "wait", "call RitualsWindow.OnRollClicked", "wait", "call RitualsWindow.ApplyWinningIcon");
            // 4,900 wealth and 300 won in a storage of 5,000: 200 over.
            StaticData.MyCastle.wealth = 4900;
            string screen = run.Run("call RitualsWindow.ClaimReward", "wait", "show");
            Assert.Contains("dialog: ConfirmDialog: Your storage is full; part of the reward will be lost.", screen);
            // The dialog's wealth line shows the 200 that would be lost.
            Assert.Equal("200", GuiManager.gui.ConfirmDialogWindow.wealthResource.ResourceText.text);
            Assert.False(run.Saw("campaign/claim_ritual_reward/2005.json"));
            // The claim goes out only once OK is pressed.
            run.Run("call ConfirmDialog.OKClicked", "wait");
            Assert.True(run.Saw("campaign/claim_ritual_reward/2005.json"));
        }
    }

    [Fact]
    public void DailyRitualIsFreeAndClosesOnceTheDailyChestIsClaimed()
    {
        using (GameRun run = GameRun.Start())
        {
            // As the quests window does once the daily chest is claimed.
            RitualsWindow.ritualType = 3;
            // With ritual type 3 the daily ritual opens, and it shows no roll price.
            run.Run("call GuiManager.OpenRitualsWindow", "wait");
            Assert.DoesNotContain("rollPriceText", run.Run("show RitualsWindow"));

            // The roll goes out for sub-region 2001 and also claims the reward of quest 1.
            run.Run("call RitualsWindow.OnRollClicked", "wait", "call RitualsWindow.ApplyWinningIcon", "call RitualsWindow.EnableButtonEvent");
            Assert.True(run.Saw("campaign/play_ritual/2001.json"));
            Assert.Equal("1", run.Sent("players/quests/rewards/claim.json")["quest_id"]);
            // A discovery-points item shows its bonus value.
            Assert.Contains("rewardBadge/rewardAmountText: 3\n", run.Run("show RitualsWindow"));

            // Claiming the daily reward goes to route 0 with daily_roll 1; inventory item 2 then
            // holds 3, and the window closes.
            run.Run("call RitualsWindow.ClaimReward", "wait");
            Assert.Equal("1", run.Sent("campaign/claim_ritual_reward/0.json")["daily_roll"]);
            Assert.Equal(3, StaticData.PlayerInventoryItems[2].amount);
            Assert.Null(GuiManager.gui.currentWindow);
        }
    }

    [Fact]
    public void V22_TheTimeMachineShowsItsRankAndComingSoon()
    {
        using (GameRun run = GameRun.Start())
        {
            // Rank 2 with the event still ahead (2 h): two levels stand, animated.
            GameObject[] levels = TimeMachine.instance.LevelObject;
            // Of the three level objects, the first two are active, and the second one's Animator
            // runs.
            Assert.Equal(new[] { true, true, false }, levels.Select(l => l.activeSelf));
            Assert.True(levels[1].GetComponent<Animator>().enabled);
            // A tap on 1877,267 hits the time machine, whose menu reads Coming soon.
            Assert.Contains("RadialOverlay/buildingName: Coming soon\n", run.Run("click 1877 267", "wait", "show RadialOverlay"));
        }
    }
}
