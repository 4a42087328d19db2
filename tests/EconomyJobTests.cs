using System.Linq;
using GameServerStandIn;
using Xunit;

public class EconomyJobTests
{
    [Fact]
    public void TechnologyAddsAPointThenUnlocksWithGems()
    {
        using (GameRun run = GameRun.Start())
        {
            // A tap on the locked research makes its path blink red.
            run.Run("call GuiManager.OpenWindow 1", "wait", "call ResearchItem[3].OnPointerClick", "wait 0.1");
            // The fourth ResearchItem found is the one just clicked; the first image along its
            // path must have turned red.
            Assert.Equal(UnityEngine.Color.red, UnityEngine.Object.FindObjectsOfType<ResearchItem>()[3].myPath[0].GetComponent<UnityEngine.UI.Image>().color);
            // The two-second wait runs before the next click, so the earlier blink has time to
            // pass before research 1 opens its discovery popup.
            run.Run("wait 2", "call ResearchItem[1].OnPointerClick", "wait");
            // The trailing newline pins the whole value, so a text such as 2/50 would not match.
            Assert.Contains("Canvas/Science/DiscoveryPopup/DiscoveryPointsText: 2/5\n", run.Run("show TechnologyWindowScript"));
            run.Run("call TechnologyWindowScript.OnBuyClick 1", "wait");
            // A single point bought for research 58 goes to the add_points route with the amount
            // as the last segment.
            Assert.Contains("researches/add_points/58/1.json", run.Routes(0));
            Assert.Contains("Canvas/Science/DiscoveryPopup/DiscoveryPointsText: 3/5\n", run.Run("show TechnologyWindowScript"));
            // After the purchase the popup reads 3/5, and the player is left with 2 discovery
            // points; the pair is checked together so both fields are shown on a failure.
            Assert.Equal((2, 3), (StaticData.Player.discovery_points, StaticData.PlayerResearches[58].discovery_points_spend));

            // Research 59 is paid; its price (1,500 wealth, 30 spices) is beyond the castle, so gems unlock it.
            run.Run("call TechnologyWindowScript.OnCloseDiscoveryPopup", "call ResearchItem[2].OnPointerClick", "wait");
            string popup = run.Run("show TechnologyWindowScript");
            // Each price line shows what is needed against what the castle holds, in red when it
            // falls short: 300 wealth and 5 spices are missing.
            Assert.Contains("ResourceText: Required <color=red>1,500/1,200</color>\n", popup);
            Assert.Contains("ResourceText: Required <color=red>30/25</color>\n", popup);
            // Passing true to OnUnlockClick is what leads to the missing-resources window instead
            // of a plain unlock.
            run.Run("call TechnologyWindowScript.OnUnlockClick true", "wait");
            // 300 wealth * 0.02 + 5 spices * 0.5 = 8.5 gems, shown rounded up.
            Assert.Contains("gemsPriceText: 9\n", run.Run("show MissingResourcesWindow"));
            run.Run("call MissingResourcesWindow.OnBuyClick", "wait");
            Request unlock = run.Last("researches/research/59.json");
            // The unlock request carries a gems variable; the test takes its exact value from the
            // reply flow and does not derive it from the 9 shown.
            Assert.Equal("40", unlock.Variables["gems"]);
            Assert.True(StaticData.PlayerResearches[59].researched);
            // Unlocking 59 also makes research 60 active and records 59 among the played
            // researches.
            Assert.True(StaticData.PlayerResearches[60].active);
            Assert.Contains(59, StaticData.PlayerPlayedResearches);
            // The celebration shows both rewards and the popup is closed; the header shows the reply's wealth.
            string screen = run.Run("show TechnologyWindowScript");
            Assert.Contains("CelebrationScreen/celebrationItem1/title: Barracks\n", screen);
            Assert.Contains("CelebrationScreen/celebrationItem2/title: Expansions\n", screen);
            Assert.DoesNotContain("DiscoveryPopup", screen);
            // The header is read only after the technology window closes, and its wealth of 900
            // comes from the server's reply rather than from a local subtraction.
            Assert.Contains("HeaderManager/Wealth: 900\n", run.Run("call TechnologyWindowScript.OnCloseClick", "wait", "show HeaderManager"));
        }
    }

    [Fact]
    public void MissingResourcesBeyondTheGemsOpenTheStoreInstead()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run("call GuiManager.OpenWindow 1", "wait", "call ResearchItem[2].OnPointerClick", "wait");
            // With 8 gems the player is one short of the 9 that the first test showed for this
            // unlock.
            StaticData.Player.credits = 8;
            // Only requests made after this count are checked, so the startup traffic does not
            // count.
            int seen = run.Server.Requests.Count;
            run.Run("call TechnologyWindowScript.OnUnlockClick true", "call MissingResourcesWindow.OnBuyClick", "wait");
            // Nothing is unlocked on the server; the gems store window opens instead.
            Assert.DoesNotContain("researches/research/59.json", run.Routes(seen));
            Assert.True(GuiManager.gui.gemsStoreWindow.gameObject.activeSelf);
        }
    }

    [Fact]
    public void TradeOffersFilterAcceptAndTradeWithTheMerchant()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run("call GuiManager.OpenWindow 2", "wait", "call TradeWindowScript.OnSubMenuClick 1", "wait");
            string offers = run.Run("show TradeWindowScript");
            // Offers from the other side are listed with the partner's name, and the offer naming
            // Dagna must be filtered out of this sub menu.
            Assert.Contains("leftResourceText: +6 Marble\n", offers);
            Assert.Contains("txtPlayerName: Cedric\n", offers);
            Assert.Contains("txtOtherName: Spice merchant\n", offers);
            Assert.DoesNotContain("Dagna", offers);

            run.Run("call TradeWindowScript.OnLeftFilterClick", "wait", "call TradeGoodsPopup.OnChooseGoods 2", "wait");
            // Picking entry 2 in the goods popup sends offer_good_id 3, so the popup's index and
            // the good id differ by one here.
            Assert.Equal("3", run.Last("trades.json").Variables["offer_good_id"]);

            run.Run("call TradeItemRow[0].OnRowClick", "wait");
            Assert.Contains("trades/accept/501.json", run.Routes(0));
            // Accepting offer 501 changes the local stock of goods 2 and 3 to 5 and 6 without a
            // fresh load.
            Assert.Equal((5, 6), (StaticData.MyGoods[2], StaticData.MyGoods[3]));
            run.Run("call TradeItemRow[1].OnRowClick", "wait");
            // The second row trades with the merchant; its route carries 1 and 3, and afterwards
            // good 1 stands at 17.
            Assert.Contains("trades/npc_trade/1/3.json", run.Routes(0));
            Assert.Equal(17, StaticData.MyGoods[1]);
        }
    }

    [Fact]
    public void TradeCreateAnOfferThenCancelIt()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run("call GuiManager.OpenWindow 2", "wait", "call TradeWindowScript.OnSubMenuClick 2", "wait");
            run.Run("call TradeWindowScript.OnRightCreateTradeClick", "wait", "call TradeGoodsPopup.OnChooseGoods 1", "wait");
            run.Run("call TradeWindowScript.OnLeftCreateTradeClick", "wait", "call TradeGoodsPopup.OnChooseGoods 0", "wait");
            run.Run("call TradeWindowScript.OnCreateOfferClick", "wait");
            // The route holds both chosen goods and their amounts in the order the server expects,
            // with a final false flag.
            Assert.Contains("trades/create/2/10/1/10/false.json", run.Routes(0));
            // Offering the good hands it over, so key 2 is no longer in MyGoods at all, rather
            // than being left at zero.
            Assert.False(StaticData.MyGoods.ContainsKey(2));
            string mine = run.Run("show TradeWindowScript");
            Assert.Contains("Canvas/Trade/Title: My offers\n", mine);
            Assert.Contains("rightResourceText: -3 Wine\n", mine);

            // The only row in My offers is the new offer; clicking it cancels it as offer 601 and
            // the Wine line disappears.
            run.Run("call TradeItemRow.OnRowClick", "wait");
            Assert.Contains("trades/cancel/601.json", run.Routes(0));
            Assert.DoesNotContain("Wine", run.Run("show TradeWindowScript"));
        }
    }

    [Fact]
    public void TradeOfferSellingMoreThanOwnedIsRefused()
    {
        using (GameRun run = GameRun.Start())
        {
            // Buying 25 spices first: wood is then raised to half of it (13), more than the 10 owned.
            run.Run("call GuiManager.OpenWindow 2", "wait", "call TradeWindowScript.OnSubMenuClick 2", "wait");
            run.Run("call TradeWindowScript.OnLeftCreateTradeClick", "wait", "call TradeGoodsPopup.OnChooseGoods 0", "wait");
            run.Run("call TradeWindowScript.OnRightCreateTradeClick", "wait", "call TradeGoodsPopup.OnChooseGoods 1", "wait");
            // The amount is read before submitting, to prove the raise to 13 happened in the form
            // itself.
            Assert.Contains("Canvas/Trade/subMenuCreateOffer/rightResourceAmount: 13\n", run.Run("show TradeWindowScript"));
            run.Run("call TradeWindowScript.OnCreateOfferClick", "wait");
            // The refusal is decided on the client: the error dialog appears and no create request
            // of any shape reaches the server.
            Assert.Contains("dialog: ErrorDialog: You do not have that many goods.", run.Run("show"));
            Assert.DoesNotContain(run.Server.Requests, r => r.Route.StartsWith("trades/create/"));
        }
    }

    // The window opens on the wealth storage; the workers' view hides the wealth packages with their panel.
    [Theory]
    [InlineData("Wealth", "+1,500", "500")]
    [InlineData("Workers", "+300", "100")]
    public void BuyResourcesFillsEachStorage(string storage, string secondPackage, string gain)
    {
        using (GameRun run = GameRun.Start())
        {
            // The lower-case name is both the prefix of the package text fields and the type
            // variable that the fill request sends.
            string type = storage.ToLowerInvariant();
            // Wealth is populated first, as when the window opens, so the Workers case checks that
            // switching views replaces the wealth packages.
            run.Run("call GuiManager.OpenWindow 9", "call BuyResourceWindow.PopulateWealth", "wait", "call BuyResourceWindow.Populate" + storage, "wait");
            string packages = run.Run("show BuyResourceWindow");
            Assert.Contains(type + "AmountTexts1: " + secondPackage + "\n", packages);
            // Exactly one AmountTexts1 line may be printed, so packages from the other storage
            // must not show.
            Assert.Single(packages.Split('\n'), line => line.Contains("AmountTexts1: "));
            // Package 1 is the second package, whose text is checked above, and buying it shows a
            // fading notice with the amount gained.
            Assert.Contains("fading: " + gain + " | " + storage + " added\n", run.Run("call BuyResourceWindow.OnBuyPackage 1", "show"));
            Request fill = run.Last("players/storages/fill.json");
            // Package numbers are sent as package_N, so button 1 becomes package_1.
            Assert.Equal((type, "package_1"), (fill.Variables["type"], fill.Variables["package"]));
        }
    }

    [Fact]
    public void BuyResourcesBeyondTheGemsOpensTheStore()
    {
        using (GameRun run = GameRun.Start())
        {
            // The third workers package costs 300 gems; the player has 250.
            run.Run("call GuiManager.OpenWindow 9", "call BuyResourceWindow.PopulateWorkers", "wait", "call BuyResourceWindow.OnBuyPackage 3", "wait");
            // 300 exceeds 250, so no fill request is made.
            Assert.DoesNotContain(run.Server.Requests, r => r.Route == "players/storages/fill.json");
            Assert.True(GuiManager.gui.gemsStoreWindow.gameObject.activeSelf);
        }
    }

    [Fact]
    public void GemsStorePurchaseIsUnpaidAndAddsNoGems()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run("call HeaderManager.OnGemsClick", "wait");
            int seen = run.Server.Requests.Count;
            run.Run("call GemsStore.OnPackPurchase 2", "wait");
            // The pack purchase leaves the 250 gems unchanged, both in StaticData and in the
            // header.
            Assert.Equal(250, StaticData.Player.credits);
            Assert.Contains("HeaderManager/Gems: 250\n", run.Run("show HeaderManager"));
            // After the store opens, only the periodic get_updates polls may appear; any other
            // route would mean the purchase went to the server.
            Assert.DoesNotContain(run.Server.Requests.Skip(seen), r => r.Route != "api/get_updates.json");
        }
    }

    [Fact]
    public void InventoryUsesDiscoveryPointsAndBuysAShield()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run("call FooterManager.OnInventoryClick", "wait", "call InventoryWindowScript.OnCategoryClicked 0", "wait");
            Assert.Contains("Canvas/Inventory/title: Discovery\n", run.Run("show InventoryWindowScript"));
            run.Run("call InventoryItemScript.OnUseClicked", "wait");
            // Using one discovery item lowers its shown amount to 1.
            Assert.Contains("/amount: 1\n", run.Run("show InventoryWindowScript"));
            Assert.Contains("inventory/use/2.json", run.Routes(0));
            // The use request for item 2 leaves the player with 6 discovery points and one item of
            // that kind.
            Assert.Equal((6, 1), (StaticData.Player.discovery_points, StaticData.PlayerInventoryItems[2].amount));
            // Another category lists only its own items.
            string healing = run.Run("call InventoryWindowScript.OnBackClicked", "wait", "call InventoryWindowScript.OnCategoryClicked 1", "wait", "show InventoryWindowScript");
            Assert.Contains("/title: 60 min healing\n", healing);
            // The healing list must not carry the discovery item's text left over from the
            // previous category.
            Assert.DoesNotContain("discovery points", healing);

            run.Run("call InventoryWindowScript.CloseInventoryWindow", "wait", "call FooterManager.OnShieldClick", "wait");
            Assert.Contains("Canvas/Inventory/shieldButtons2/title: 7 days shield\n", run.Run("show InventoryWindowScript"));
            run.Run("call ShieldItemScript.UseShield", "wait");
            // The 7-day shield is not owned, so using it sends buy=true and pays with gems.
            Assert.Equal("true", run.Last("inventory/use/4.json").Variables["buy"]);
            Assert.Contains("Canvas/Inventory/shieldButtons0/txtTimer: ", run.Run("show InventoryWindowScript"));
            // Gems fall from the 250 of the start to 150, so the shield costs 100.
            Assert.Equal(150, StaticData.Player.credits);
        }
    }

    [Fact]
    public void HeaderCheatsUpdateTheHeader()
    {
        using (GameRun run = GameRun.Start())
        {
            // The three cheats run before one wait, so the header shows all three updates
            // together.
            run.Run("call HeaderManager.OnWealthClick", "call HeaderManager.OnWorkersClick", "call HeaderManager.OnDiscoveryClick", "wait");
            string header = run.Run("show HeaderManager");
            Assert.Contains("HeaderManager/Wealth: 5,000\n", header);
            Assert.Contains("HeaderManager/Workers: 1,000\n", header);
            // Discovery points appear as current over maximum, both at 10.
            Assert.Contains("HeaderManager/DiscoveryPoints/pointsText: 10/10\n", header);
        }
    }
}
