/*
 * Checks the static data layer. The startup reply fills the game's tables and the player's castle,
 * and a later partial reply replaces only the sections it contains. Translations fall back to the
 * key when a text is missing. The time and number formatters are checked with single worked cases.
 */
using System.Linq;
using Xunit;

public class DataLayerTests
{
    [Fact]
    public void StartupReplyFillsTablesAndCastle()
    {
        EngineFixture.LoadStartup();

        // The sizes of five tables are compared in one array, in this order: buildings, units,
        // goods, countries, wonders.
        Assert.Equal(new[] { 9, 3, 5, 4, 1 }, new[] { StaticData.BuildingsInfo.Count, StaticData.Units.Count, StaticData.AllGoods.Count, StaticData.Countries.Count, StaticData.Wonders.Count });
        Assert.Equal(5, StaticData.BuildingsInfo[6].package[1].reward.Goods[1]);
        Assert.Equal("Aldric", StaticData.Player.name);
        Assert.Equal(1200, StaticData.MyCastle.wealth);
        Assert.Equal(10, StaticData.MyCastle.attack_price.Workers);
        CastleBuilding farm = StaticData.MyCastleBuildings[1005];
        Assert.Equal((6, 5, 0), (farm.building_id, farm.x, farm.y));
        Assert.Equal(17, StaticData.MyCastleBuildings.Count);
        Assert.Equal(new[] { 1020, 1021, 1022 }, StaticData.WallBuildingDbIds.OrderBy(i => i));
        Assert.Equal(6, StaticData.RoadBuildingDbIds.Count);
        Assert.Equal("offense", StaticData.MyCastleUnits[202].place);
        // Goods are ordered by id so that dictionary order does not matter.
        Assert.Equal(new[] { (1, 25), (2, 10), (4, 3) }, StaticData.MyGoods.OrderBy(g => g.Key).Select(g => (g.Key, g.Value)));
        Assert.Equal(100, StaticData.MyCastleTerritory.Count);
        Assert.Equal(14, StaticData.Quests.Count);
        // Server time is taken from the startup reply.
        Assert.Equal(1700000000, ServerTime.GetTime());
    }

    [Fact]
    public void LaterReplyRefreshesOnlyItsParts()
    {
        EngineFixture.LoadStartup();

        // As InventoryItemScript parses the reply to using an item.
        StaticData.ParseJsonData(EngineFixture.Reply("""{"player":{"credits":235},"castle":{"healing_points":80},"inventory_items":[{"id":3,"name":"healing_60","type":"HealingTime","amount":0,"price":15,"bonus_value":3600}]}"""), true);

        // Credits change while the name stays, so fields absent from the partial reply keep their
        // values.
        Assert.Equal((235, "Aldric"), (StaticData.Player.credits, StaticData.Player.name));
        Assert.Equal((80, 1200), (StaticData.MyCastle.healing_points, StaticData.MyCastle.wealth));
        // An amount of 0 updates item 3 but does not remove it, so the item count stays at 6.
        Assert.Equal(0, StaticData.PlayerInventoryItems[3].amount);
        Assert.Equal(6, StaticData.PlayerInventoryItems.Count);
        // Sections the reply does not mention (goods, buildings, building info) are left as they
        // were.
        Assert.Equal(25, StaticData.MyGoods[1]);
        Assert.Equal(17, StaticData.MyCastleBuildings.Count);
        Assert.Equal(9, StaticData.BuildingsInfo.Count);
    }

    [Fact]
    public void TranslateOfMissingKeyGivesTheKey()
    {
        Translations.UpdateDictionary(EngineFixture.Reply("""{"coretests_text":"Text"}"""));

        Assert.Equal("Text", Translations.Translate("coretests_text"));
        // An unknown key is returned as it is, not as null or an empty string.
        Assert.Equal("no_such_text_key", Translations.Translate("no_such_text_key"));
    }

    [Theory]
    [InlineData(-5, false, "0s")]
    [InlineData(90061, false, "1d 01h")]
    [InlineData(3600, true, "1h")]
    [InlineData(3660, true, "1h 1m")]
    public void SecToTime(int seconds, bool shortFormat, string expected)
    {
        // Negative seconds give "0s". 90061 is 86400 + 3600 + 61, which gives "1d 01h" with the
        // hours padded and the rest dropped. The short form gives "1h" and "1h 1m".
        Assert.Equal(expected, StaticData.SecToTime(seconds, shortFormat));
    }

    [Theory]
    [InlineData(25300, false, "25,300")]
    [InlineData(9999, true, "9,999")]
    [InlineData(25300, true, "25.3K")]
    [InlineData(1234567, true, "1.2M")]
    public void NumberFormat(int number, bool shortFormat, string expected)
    {
        // The short form keeps 9,999 in full and abbreviates larger numbers to one decimal: 25300
        // becomes 25.3K and 1234567 becomes 1.2M.
        Assert.Equal(expected, StaticData.NumberFormat(number, shortFormat));
    }

    [Theory]
    [InlineData("25,300", 25300)]
    [InlineData("+25.3K", 25300)]
    [InlineData("1.2M", 1200000)]
    public void FormatToNumber(string text, double expected)
    {
        // Parsing accepts separators, a leading plus and K or M suffixes. A tolerance of 0.5
        // absorbs floating-point error in the scaled results.
        Assert.Equal(expected, StaticData.FormatToNumber(text), 0.5);
    }
}
