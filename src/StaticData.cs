/*
 * Keeps the session settings, the game's tables and the player's state in static fields, and turns
 * the server's parsed JSON (string-keyed dictionaries and object lists) into them. ParseJsonData
 * looks up each known key in a reply and hands the value to a per-part parser. Every parser reads
 * values through Get, Int, Float, Bool and Str, so a missing or null key gives a default or keeps
 * the old value. The static constructor runs ClearPlayerData, so the player collections exist
 * before the first reply. The formatting helpers turn times and numbers into display text for the
 * UI scripts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The client's whole state: the session, the player's castle and the game's tables, filled from
/// the server's replies by ParseJsonData.
/// </summary>
public static class StaticData
{
	// GuiManager.allWindows indexes. Village: 0 BuildWindowScript, 1 TechnologyWindowScript, 2 TradeWindowScript,
	// 3 TacticsWindow, 4 RankingWindow, 6 SocialInteractionWindow (neighbour visit), 7 MessagesWindowScript,
	// 8 BattleWindow, 9 BuyResourceWindow, 10 plain WindowScript (coming soon), 11 CampInteractionWindow,
	// 12 WondersWindowScript, 13 InventoryWindowScript, 14 SocialWindowScript, 17 OptionsWindowScript,
	// 18 SellBuildingWindow; 15 QuestsWindow, 16 GuildWindowScript, 19 RitualsWindow, 20 GemsStore open as
	// screen windows, their ids only keep them apart in OpenWindow. Campaign: 5 ChangeBonusWindow, 21 VoyageWindow,
	// 22 TravellingWindow, 23 ForbiddenIsland, 24 OutpostWindow, 25 CampWindow, 26 TakeSubRegionWindow.
	public enum Windows
	{
		/// <summary>
		/// Each member has an explicit value, so inserting or reordering members leaves the other
		/// windows' numbers unchanged.
		/// </summary>
		Buildings = 0,
		Science = 1,
		Trade = 2,
		Tactics = 3,
		Ranking = 4,
		CampaignWindowConquered = 5,
		NeighborCastle = 6,
		Messages = 7,
		BattleWindow = 8,
		BuyResource = 9,
		ComingSoon = 10,
		CampInteraction = 11,
		Wonders = 12,
		Inventory = 13,
		SocialMenu = 14,
		Quests = 15,
		Kingdoms = 16,
		Settings = 17,
		Sell = 18,
		Rituals = 19,
		Wallet = 20,
		CampaignWindowGeneral = 21,
		CampaignWindowTravelingRegion = 22,
		CampaignWindowLocked = 23,
		CampaignWindowOutpost = 24,
		CampaignWindowCamp = 25,
		TakeSubRegion = 26
	}

	public const string API_ClientVersion = "1.0.0";
	public const int MAX_DISCOVERY_POINTS = 10;

	/// <summary>
	/// Set by the start; the game names no server of its own.
	/// </summary>
	public static string API_URL = string.Empty;
	public static string API_AuthToken;
	public static string API_AuthenticityToken;
	public static string API_Cookie;

	public static bool playAudio = true;
	public static float SceneLoadingTime;
	public static long lastSleepTime;
	/// <summary>
	/// Seconds in the background after which the game goes back to Login.
	/// </summary>
	public static int reloginThreshold = 60;

	// The game's tables
	public static Dictionary<int, Building> BuildingsInfo = new Dictionary<int, Building>();
	/// <summary>
	/// Like BuildingsInfo, these tables survive ClearPlayerData, so after a logout they keep the
	/// previous session's contents until a reply replaces them.
	/// </summary>
	public static Dictionary<int, Unit> Units = new Dictionary<int, Unit>();
	public static Dictionary<int, string> UnitTypes = new Dictionary<int, string>();
	public static Dictionary<int, Goods> AllGoods = new Dictionary<int, Goods>();
	public static List<Country> Countries = new List<Country>();
	public static Dictionary<int, Wonder> Wonders = new Dictionary<int, Wonder>();
	/// <summary>
	/// Replaced whole by each exchange_rate part, and any factor that part omits becomes 0.
	/// </summary>
	public static ExchangeRate ExchangeRate = new ExchangeRate();
	public static Dictionary<int, int> paymentPacks = new Dictionary<int, int>();
	public static Dictionary<int, string> defaultAvatars = new Dictionary<int, string>();

	// The player's state, emptied by ClearPlayerData
	public static PlayerInfo Player;
	/// <summary>
	/// ParseCastle writes into this instance rather than replacing it, so a reference to it stays
	/// current until ClearPlayerData puts in a new Castle.
	/// </summary>
	public static Castle MyCastle;
	/// <summary>
	/// Keyed by the server's castle building id. Each value keeps its BuildingOnScreenScript when a
	/// reply refreshes that id.
	/// </summary>
	public static Dictionary<int, CastleBuilding> MyCastleBuildings;
	public static Dictionary<int, CastleUnit> MyCastleUnits;
	public static Dictionary<int, Territory> MyCastleTerritory;
	/// <summary>
	/// Keys of MyCastleBuildings whose building is a road. Like WallBuildingDbIds, it is rebuilt
	/// only when a reply holds castle_buildings.
	/// </summary>
	public static List<int> RoadBuildingDbIds;
	public static List<int> WallBuildingDbIds;
	/// <summary>
	/// Good id to the amount held. canBuy treats a good missing from this map as unaffordable.
	/// </summary>
	public static Dictionary<int, int> MyGoods;
	/// <summary>
	/// ParseJsonData never sets it. parseGuildData returns a Guild, and its caller must store that
	/// Guild here itself.
	/// </summary>
	public static Guild MyGuild;
	public static EventMachine MyEventMachine;
	public static List<int> AvailableBuildings;
	public static Dictionary<int, Research> PlayerResearches;
	public static List<int> PlayerPlayedResearches;
	public static Dictionary<int, Quest> Quests;
	public static List<int> PlayerPlayedQuests;
	/// <summary>
	/// ClearPlayerData makes this array with exactly seven entries, and no code in this class
	/// resizes it.
	/// </summary>
	public static bool[] PlayerUnlockedQuestCategories;
	public static int DailyQuestLastReset;
	public static int Quests_ShowMe_id;
	public static int Quests_ShowMe_event;
	/// <summary>
	/// Entries are updated in place by ParseInventoryItem. parseAsGameResource looks up item types
	/// here, so items must be loaded before any resources that name them.
	/// </summary>
	public static Dictionary<int, InventoryItem> PlayerInventoryItems;
	public static Dictionary<int, Neighbor> Neighbors;
	public static Dictionary<int, NeighborBuilding> NeighborBuildings;
	public static Dictionary<int, NeighborUnit> NeighborUnits;
	public static List<int> GoodsWithBonus;
	public static TransferCampaignSubRegion AttackCampaignSubRegion;
	public static bool isSOSCampaignAttack;

	/// <summary>
	/// Runs ClearPlayerData before any member is first used, so the player collections are never
	/// null at startup.
	/// </summary>
	static StaticData()
	{
		ClearPlayerData();
	}

	/// <summary>
	/// Swaps in fresh instances rather than clearing in place. A reference taken before the call
	/// keeps seeing the old data. The game tables and the session fields are left as they are.
	/// </summary>
	public static void ClearPlayerData()
	{
		Player = new PlayerInfo();
		MyCastle = new Castle();
		MyCastleBuildings = new Dictionary<int, CastleBuilding>();
		MyCastleUnits = new Dictionary<int, CastleUnit>();
		MyCastleTerritory = new Dictionary<int, Territory>();
		RoadBuildingDbIds = new List<int>();
		WallBuildingDbIds = new List<int>();
		MyGoods = new Dictionary<int, int>();
		// These reset to null, not to empty objects, so code that reads them must check for null.
		MyGuild = null;
		MyEventMachine = null;
		AvailableBuildings = new List<int>();
		PlayerResearches = new Dictionary<int, Research>();
		PlayerPlayedResearches = new List<int>();
		Quests = new Dictionary<int, Quest>();
		PlayerPlayedQuests = new List<int>();
		PlayerUnlockedQuestCategories = new bool[7];
		DailyQuestLastReset = 0;
		Quests_ShowMe_id = 0;
		Quests_ShowMe_event = 0;
		PlayerInventoryItems = new Dictionary<int, InventoryItem>();
		Neighbors = new Dictionary<int, Neighbor>();
		NeighborBuildings = new Dictionary<int, NeighborBuilding>();
		NeighborUnits = new Dictionary<int, NeighborUnit>();
		GoodsWithBonus = new List<int>();
		AttackCampaignSubRegion = null;
		isSOSCampaignAttack = false;
	}

	/// <summary>
	/// Refreshes every part the reply holds; api/startup.json holds them all. A list part replaces
	/// its table, or with update merges into it by id. Castle buildings and units keep the on-screen
	/// scripts of the ids they had.
	/// </summary>
	public static void ParseJsonData(Dictionary<string, object> data, bool update = false)
	{
		object v;
		// Time comes first. ServerTime then counts real seconds from this moment on.
		if (data.TryGetValue("time", out v))
			ServerTime.SetTime(Convert.ToInt32(v));
		if (data.TryGetValue("exchange_rate", out v))
		{
			Dictionary<string, object> d = (Dictionary<string, object>)v;
			// The whole ExchangeRate is replaced, never merged. Float gives 0 for any factor the
			// part leaves out.
			ExchangeRate = new ExchangeRate { wealth = Float(d, "wealth"), workers = Float(d, "workers"), goods = Float(d, "goods"), minutes = Float(d, "minutes"), discovery_points = Float(d, "discovery_points"), blueprint = Float(d, "blueprint") };
		}
		if (data.TryGetValue("payment_packs", out v))
			paymentPacks = IntMap(v, Convert.ToInt32);
		if (data.TryGetValue("default_avatars", out v))
			defaultAvatars = IntMap(v, Convert.ToString);
		if (data.TryGetValue("unit_types", out v))
			UnitTypes = IntMap(v, Convert.ToString);
		if (data.TryGetValue("countries", out v))
			Countries = ((List<object>)v).ConvertAll(o => ParseCountry((Dictionary<string, object>)o));
		if (data.TryGetValue("goods", out v))
			AllGoods = ParseTable(v, AllGoods, update, "id", d => new Goods { good_id = Int(d, "id"), name = Str(d, "name"), age_id = Int(d, "age_id") });
		if (data.TryGetValue("units", out v))
			Units = ParseTable(v, Units, update, "id", ParseUnit);
		// Buildings must load before castle_buildings below, because the road and wall sort looks
		// each building up in BuildingsInfo.
		if (data.TryGetValue("buildings", out v))
			BuildingsInfo = ParseTable(v, BuildingsInfo, update, "id", ParseBuilding);
		if (data.TryGetValue("wonders", out v))
			Wonders = ParseTable(v, Wonders, update, "id", d => new Wonder { id = Int(d, "id"), level = Int(d, "level") });
		// Replaced whole even when update is true, as are the played quest and research lists
		// below.
		if (data.TryGetValue("available_buildings", out v))
			AvailableBuildings = ((List<object>)v).ConvertAll(Convert.ToInt32);
		// Writes into the existing Player, so keys missing from the part keep their values even
		// when update is false.
		if (data.TryGetValue("player", out v))
			ParsePlayerInfo((Dictionary<string, object>)v, Player);
		if (data.TryGetValue("castle", out v))
			ParseCastle((Dictionary<string, object>)v);
		// Replaced whole even when update is true. A partial castle_goods part therefore drops
		// every good it omits.
		if (data.TryGetValue("castle_goods", out v))
			MyGoods = IntMap(v, Convert.ToInt32);
		// Always a full replace. Enum.Parse throws on a type string that TerritoryType does not
		// name, and Territory gets no id of its own from the part.
		if (data.TryGetValue("castle_territories", out v))
			MyCastleTerritory = ParseTable(v, MyCastleTerritory, false, "id", d => new Territory { x = Int(d, "x"), y = Int(d, "y"), type = (TerritoryType)Enum.Parse(typeof(TerritoryType), Str(d, "type")) });
		if (data.TryGetValue("castle_buildings", out v))
		{
			// ParseCastleBuilding reads the old MyCastleBuildings while this call is still filling
			// its result. The on-screen scripts therefore carry over on a full replace as well as
			// on a merge.
			MyCastleBuildings = ParseTable(v, MyCastleBuildings, update, "id", ParseCastleBuilding);
			// Both lists are rebuilt from the whole table after the merge, not only from the
			// entries this reply holds.
			RoadBuildingDbIds.Clear();
			WallBuildingDbIds.Clear();
			foreach (KeyValuePair<int, CastleBuilding> pair in MyCastleBuildings)
			{
				// Every castle building's building_id must already be in BuildingsInfo, or the
				// indexer throws KeyNotFoundException.
				Building b = BuildingsInfo[pair.Value.building_id];
				// The name check comes first. A building named defense_1 counts as a wall even if
				// its type is Road.
				if (b.name == "defense_1")
					WallBuildingDbIds.Add(pair.Key);
				else if (b.type == "Road")
					RoadBuildingDbIds.Add(pair.Key);
			}
		}
		if (data.TryGetValue("castle_units", out v))
			MyCastleUnits = ParseTable(v, MyCastleUnits, update, "id", ParseCastleUnit);
		if (data.TryGetValue("inventory_items", out v))
			PlayerInventoryItems = ParseTable(v, PlayerInventoryItems, update, "id", ParseInventoryItem);
		if (data.TryGetValue("quests", out v))
			Quests = ParseTable(v, Quests, update, "quest_id", ParseQuest);
		if (data.TryGetValue("daily_quests_last_reset", out v))
			DailyQuestLastReset = Convert.ToInt32(v);
		if (data.TryGetValue("played_quests", out v))
			PlayerPlayedQuests = ((List<object>)v).ConvertAll(Convert.ToInt32);
		if (data.TryGetValue("played_researches", out v))
			PlayerPlayedResearches = ((List<object>)v).ConvertAll(Convert.ToInt32);
		if (data.TryGetValue("neighbors", out v))
			Neighbors = ParseTable(v, Neighbors, update, "id", d => new Neighbor { id = Int(d, "id"), user = Str(d, "user"), avatarLink = Str(d, "avatar"), age = Int(d, "age"), lockedUntil = Int(d, "locked_until"), nextAction = Int(d, "next_action") });
		if (data.TryGetValue("guild_price", out v))
			GuildWindowScript.newGuildPrice = parseAsGameResource(v);
		if (data.TryGetValue("guild_skills_prices", out v))
			GuildWindowScript.skillsPrices = ((List<object>)v).ConvertAll(o => parseAsGameResource(o)).ToArray();
		if (data.TryGetValue("good_bonus_price", out v))
			ChangeBonusWindow.price = Convert.ToInt32(v);
		if (data.TryGetValue("event_machine", out v))
		{
			Dictionary<string, object> d = (Dictionary<string, object>)v;
			// A new EventMachine is made on each event_machine part. Its MachineEvent stays unset
			// unless the part holds machine_event.
			MyEventMachine = new EventMachine { rank = Int(d, "rank") };
			if (d.TryGetValue("machine_event", out v))
				MyEventMachine.MachineEvent = new MachineEvent { eventTime = Int((Dictionary<string, object>)v, "event_time") };
		}
	}

	/// <summary>
	/// Fills info with the player keys the reply holds; the others keep their values.
	/// </summary>
	public static void ParsePlayerInfo(Dictionary<string, object> data, PlayerInfo info)
	{
		// Each value falls back to the field's current value, so only the keys present change
		// anything.
		info.id = Int(data, "id", info.id);
		info.name = Str(data, "user", info.name);
		info.avatarLink = Str(data, "avatar", info.avatarLink);
		info.ageId = Int(data, "age", info.ageId);
		info.credits = Int(data, "credits", info.credits);
		info.wealth = Int(data, "wealth", info.wealth);
		info.workers = Int(data, "workers", info.workers);
		info.discovery_points = Int(data, "discovery_points", info.discovery_points);
		// The long field goes through Int. It is narrowed to an int to serve as the default and
		// read as a 32-bit value.
		info.discovery_points_time = Int(data, "discovery_points_time", (int)info.discovery_points_time);
		// The guild id comes from the my_guild key, and the name below comes from user.
		info.guildId = Int(data, "my_guild", info.guildId);
		info.guildMemberId = Int(data, "guild_member_id", info.guildMemberId);
		info.guildRank = Int(data, "guild_rank", info.guildRank);
		info.donateRank = Int(data, "donate_rank", info.donateRank);
		info.nextAction = Int(data, "next_action", info.nextAction);
		info.overall_ranking_position = Int(data, "overall_ranking_position", info.overall_ranking_position);
		info.military_ranking_position = Int(data, "military_ranking_position", info.military_ranking_position);
		info.economy_ranking_position = Int(data, "economy_ranking_position", info.economy_ranking_position);
		info.friends_ranking_position = Int(data, "friends_ranking_position", info.friends_ranking_position);
		info.my_guild_ranking_position = Int(data, "my_guild_ranking_position", info.my_guild_ranking_position);
		info.friend = Bool(data, "friend", info.friend);
		info.ignored = Bool(data, "ignored", info.ignored);
		info.ignored_by = Bool(data, "ignored_by", info.ignored_by);
		info.isGuest = Bool(data, "is_guest", info.isGuest);
		info.hasFriends = Bool(data, "has_friends", info.hasFriends);
		info.hasFreeRitual = Bool(data, "has_free_ritual", info.hasFreeRitual);
	}

	/// <summary>
	/// A guild from its reply; null when the reply holds no guild id.
	/// </summary>
	public static Guild parseGuildData(Dictionary<string, object> data)
	{
		// A part without id gives null rather than an empty Guild, so callers must check the
		// result.
		if (!data.ContainsKey("id"))
			return null;
		Guild guild = new Guild();
		guild.id = Int(data, "id");
		guild.name = Str(data, "name");
		guild.description = Str(data, "description");
		guild.country_id = Int(data, "country_id");
		guild.wealth = Int(data, "wealth");
		guild.workers = Int(data, "workers");
		guild.gems = Int(data, "gems");
		guild.acceptNewMembers = Bool(data, "accept_new_members");
		guild.newMemberAgeRequirement = Int(data, "new_member_age_req");
		// The banner indexes default to 1, not 0, when their keys are missing.
		guild.bannerFormIndex = Int(data, "flag_form", 1);
		guild.bannerSymbolIndex = Int(data, "flag_symbol", 1);
		guild.bannerColorIndex = Int(data, "flag_color", 1);
		guild.guildRanking = Int(data, "ranking");
		guild.rankPosition = Int(data, "rank_position");
		guild.maxMembers = Int(data, "max_members");
		guild.membersCount = Int(data, "members_count");
		guild.membersSkillLevel = Int(data, "members_skill_level");
		guild.socialSkillLevel = Int(data, "social_skill_level");
		guild.supportSkillLevel = Int(data, "support_skill_level");
		guild.currentEvent = Int(data, "current_event");
		guild.currentEventEndTime = Int(data, "current_event_end_time");
		object v;
		if (data.TryGetValue("event_prices", out v))
		{
			List<object> prices = (List<object>)v;
			// At most eventPrices.Length prices are copied. Extra prices are dropped, and missing
			// ones keep whatever Guild starts the array with.
			for (int i = 0; i < prices.Count && i < guild.eventPrices.Length; i++)
				guild.eventPrices[i] = parseAsGameResource(prices[i]);
		}
		return guild;
	}

	/// <summary>
	/// A battle side from a report's player part (id, user, avatar, my_guild, guild_name, guild_flag).
	/// </summary>
	public static BattleReportPlayer ParseBattlePlayer(ref Dictionary<string, object> data)
	{
		// data is passed by ref but never reassigned here. The Str fallbacks are the new object's
		// own initial values.
		BattleReportPlayer player = new BattleReportPlayer();
		player.playerId = Int(data, "id");
		player.username = Str(data, "user", player.username);
		player.avatarUrl = Str(data, "avatar", player.avatarUrl);
		player.guildId = Int(data, "my_guild");
		player.guildName = Str(data, "guild_name", player.guildName);
		object v;
		// Without guild_flag, the banner indexes keep the object's initial values. The fallback of
		// 1 applies only when the flag is present but a key is missing.
		if (data.TryGetValue("guild_flag", out v))
		{
			Dictionary<string, object> flag = (Dictionary<string, object>)v;
			player.bannerFormIndex = Int(flag, "flag_form", 1);
			player.bannerSymbolIndex = Int(flag, "flag_symbol", 1);
			player.bannerColorIndex = Int(flag, "flag_color", 1);
		}
		return player;
	}

	/// <summary>
	/// The BattleSide value of a participant type ("player", "camp" ...); -1 for any other, e.g.
	/// barbarians.
	/// </summary>
	public static int BattleParticipantFromStringToType(string type)
	{
		BattleSide side;
		// TryParse matches member names case-sensitively. A numeric string such as "7" also
		// succeeds and gives 7, whether or not BattleSide defines that value.
		return Enum.TryParse(type, out side) ? (int)side : -1;
	}

	/// <summary>
	/// Resources from a reply part: wealth, workers, culture, credits (gems), discovery_points,
	/// unit_id, free_ritual, random_good, random_blueprint, and the maps goods, blueprints and
	/// buildings (id: amount) and items (inventory item id: amount, kept as type: item id). Each key
	/// is looked up with prefix in front. Null gives empty resources.
	/// </summary>
	public static GameResources parseAsGameResource(object data, string prefix = "")
	{
		GameResources res = new GameResources();
		Dictionary<string, object> d = data as Dictionary<string, object>;
		// Any value that is not a dictionary, including null or a list, gives empty resources.
		if (d == null)
			return res;
		// Every key takes the prefix. With prefix "reward_" this reads "reward_wealth", and so on
		// for the rest.
		res.Wealth = Int(d, prefix + "wealth");
		res.Workers = Int(d, prefix + "workers");
		res.Culture = Int(d, prefix + "culture");
		// Gems come from the credits key.
		res.Gems = Int(d, prefix + "credits");
		res.DiscoveryPoints = Int(d, prefix + "discovery_points");
		res.Unit_Id = Int(d, prefix + "unit_id");
		res.FreeRitual = Int(d, prefix + "free_ritual");
		res.RandomGood = Int(d, prefix + "random_good");
		res.RandomBlueprint = Int(d, prefix + "random_blueprint");
		object v;
		if (d.TryGetValue(prefix + "goods", out v))
			res.Goods = IntMap(v, Convert.ToInt32);
		if (d.TryGetValue(prefix + "blueprints", out v))
			res.Blueprints = IntMap(v, Convert.ToInt32);
		if (d.TryGetValue(prefix + "buildings", out v))
			res.Buildings = IntMap(v, Convert.ToInt32);
		if (d.TryGetValue(prefix + "items", out v))
		{
			res.Items = new Dictionary<InventoryItemTypes, int>();
			// Only the keys are used, and the amounts are read and discarded. Each item id must
			// already be in PlayerInventoryItems, or the indexer throws. Two items of the same
			// type leave only the later id.
			foreach (int itemId in IntMap(v, Convert.ToInt32).Keys)
				res.Items[PlayerInventoryItems[itemId].type] = itemId;
		}
		return res;
	}

	/// <summary>
	/// Whether the castle holds the wealth, workers and goods and the player the gems of price.
	/// </summary>
	public static bool canBuy(GameResources price)
	{
		// Only wealth, workers, gems and goods are checked. Other parts of the price, such as
		// Culture or Blueprints, never block a purchase.
		if (price.Wealth > MyCastle.wealth || price.Workers > MyCastle.workers || price.Gems > Player.credits)
			return false;
		if (price.Goods != null)
		{
			foreach (KeyValuePair<int, int> good in price.Goods)
			{
				// An entry for a good that is not in MyGoods fails, even when its amount is 0.
				if (!MyGoods.ContainsKey(good.Key) || MyGoods[good.Key] < good.Value)
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Seconds as its two largest units from the first non-zero one: 90061 gives "1d 01h", 300 gives
	/// "5m 00s", 45 gives "45s". The short form drops a zero second unit and the padding, for
	/// periods: 3600 gives "1h", 5400 gives "1h 30m". Negative counts as 0.
	/// </summary>
	public static string SecToTime(int seconds, bool shortFormat = false)
	{
		// Negative input counts as 0, so -5 gives "0s".
		seconds = Mathf.Max(seconds, 0);
		// Days are not capped: 90061 gives [1, 1, 1, 1], and 200 days give "200d".
		int[] values = { seconds / 86400, seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };
		string[] units = { "d", "h", "m", "s" };
		int i = 0;
		// Leading zero units are skipped. i stops at 3, so 0 seconds still shows "0s".
		while (i < 3 && values[i] == 0)
			i++;
		string text = values[i] + units[i];
		// The seconds unit never gets a second part. In short form, 5400 gives [0, 1, 30, 0] and
		// "1h 30m". 3600 gives "1h", while the long form gives "1h 00m".
		if (i < 3 && !(shortFormat && values[i + 1] == 0))
			text += " " + values[i + 1].ToString(shortFormat ? "0" : "00") + units[i + 1];
		return text;
	}

	/// <summary>
	/// A number with thousands separators, 25300 gives "25,300". The short form abbreviates from
	/// 10,000 on: "25.3K", "1.2M".
	/// </summary>
	public static string NumberFormat(int number, bool shortFormat = false)
	{
		// The million check comes first. 1234567 gives 1.234567 and "1.2M", while 9999 stays
		// "9,999" even in short form.
		if (shortFormat && Mathf.Abs(number) >= 1000000)
			return (number / 1000000f).ToString("0.#", CultureInfo.InvariantCulture) + "M";
		// Mathf.Abs lets negatives abbreviate too: -25300 gives "-25.3K".
		if (shortFormat && Mathf.Abs(number) >= 10000)
			return (number / 1000f).ToString("0.#", CultureInfo.InvariantCulture) + "K";
		// The invariant culture always uses commas, whatever the device locale, and 0 gives "0".
		return number.ToString("#,0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The inverse of NumberFormat: "25,300" and "+25.3K" give 25300.
	/// </summary>
	public static float FormatToNumber(string text)
	{
		// "25.3K" gives scale 1000, trims to "25.3" and returns 25300. A lowercase suffix is not
		// recognised, so float.Parse throws.
		float scale = text.EndsWith("M") ? 1000000f : text.EndsWith("K") ? 1000f : 1f;
		// The invariant culture's default number styles accept the comma groups and a leading "+",
		// as NumberFormat's output needs.
		return float.Parse(text.TrimEnd('K', 'M'), CultureInfo.InvariantCulture) * scale;
	}

	public static long ToUnixTime(DateTime time)
	{
		// A DateTime of unspecified kind is treated as local time by ToUniversalTime. The cast
		// drops fractional seconds.
		return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	/// <summary>
	/// Unix seconds as local time.
	/// </summary>
	public static DateTime UnixToDateTime(long unixTime)
	{
		// The result uses the device's time zone, so it can differ between players for the same
		// server time.
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime).ToLocalTime();
	}

	public static string ServerUnixToLocalFormatedDateTime(int unixTime)
	{
		// The date is written in 24-hour local time with no seconds.
		return UnixToDateTime(unixTime).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
	}

	public static Sprite getIcon(string name)
	{
		// The path is relative to a Resources folder. Resources.Load returns null when no sprite
		// is there.
		return Resources.Load<Sprite>("Icons/" + name);
	}

	public static Sprite getItemIcon(InventoryItemTypes type)
	{
		// The enum member's name is the file name under ItemsIcons.
		return Resources.Load<Sprite>("ItemsIcons/" + type);
	}

	/// <summary>
	/// The scaffold prefab for a building footprint, like the ruin_WxH prefabs of battles.
	/// </summary>
	public static string Scaffold(int width, int height)
	{
		// A footprint of 2 by 3 gives "scaffold_2x3".
		return "scaffold_" + width + "x" + height;
	}

	static void ParseCastle(Dictionary<string, object> d)
	{
		// Writes into the existing MyCastle, using each current value as the fallback.
		Castle c = MyCastle;
		c.id = Int(d, "id", c.id);
		c.age_id = Int(d, "age_id", c.age_id);
		c.wealth = Int(d, "wealth", c.wealth);
		c.workers = Int(d, "workers", c.workers);
		c.storage_wealth = Int(d, "storage_wealth", c.storage_wealth);
		c.storage_workers = Int(d, "storage_workers", c.storage_workers);
		c.culture_total = Int(d, "culture_total", c.culture_total);
		c.culture_used = Int(d, "culture_used", c.culture_used);
		c.healing_points = Int(d, "healing_points", c.healing_points);
		c.healing_points_max = Int(d, "healing_points_max", c.healing_points_max);
		c.offense_army_limit = Int(d, "offense_army_limit", c.offense_army_limit);
		c.offense_army_limit_used = Int(d, "offense_army_limit_used", c.offense_army_limit_used);
		c.defense_army_limit = Int(d, "defense_army_limit", c.defense_army_limit);
		c.defense_army_limit_used = Int(d, "defense_army_limit_used", c.defense_army_limit_used);
		// The cast keeps only the low 8 bits, so a step of 300 would read as 44.
		c.tutorial_step = (byte)Int(d, "tutorial_step", c.tutorial_step);
		c.tutorial_campaign_step = (byte)Int(d, "tutorial_campaign_step", c.tutorial_campaign_step);
		c.lockedUntil = Int(d, "locked_until", c.lockedUntil);
		c.daily_quests_locked = Int(d, "daily_quests_locked", c.daily_quests_locked);
		c.wondersUnlocked = Bool(d, "wonders_unlocked", c.wondersUnlocked);
		// attack_price changes only when the key is present. A null value there gives empty
		// resources.
		if (d.ContainsKey("attack_price"))
			c.attack_price = parseAsGameResource(d["attack_price"]);
	}

	static Building ParseBuilding(Dictionary<string, object> d)
	{
		// A fresh Building is made each time, so every missing key resets to 0, false or null. The
		// table key, not a field, holds the id.
		Building b = new Building();
		b.name = Str(d, "name");
		b.type = Str(d, "type");
		b.age_id = Int(d, "age_id");
		b.width = (byte)Int(d, "width");
		b.height = (byte)Int(d, "height");
		// The offsets are signed bytes, so negative values from -128 to 127 survive the cast.
		b.offset_x = (sbyte)Int(d, "offset_x");
		b.offset_y = (sbyte)Int(d, "offset_y");
		b.build_time = Int(d, "build_time");
		b.culture = Int(d, "culture");
		b.storage = Int(d, "storage");
		b.credits_price = Int(d, "credits_price");
		b.is_defense = Bool(d, "is_defense");
		b.available = Bool(d, "available");
		b.can_charge = Bool(d, "can_charge");
		b.can_clean = Bool(d, "can_clean");
		b.newlyUnlocked = Bool(d, "newly_unlocked");
		// data, price and sell_price are never null, because parseAsGameResource gives empty
		// resources when a key is missing.
		b.data = parseAsGameResource(Get(d, "data"));
		b.price = parseAsGameResource(Get(d, "price"));
		b.sell_price = parseAsGameResource(Get(d, "sell_price"));
		// Package ids come from the JSON object's keys. Without packages, b.package keeps
		// Building's initial value.
		if (d.ContainsKey("packages"))
			b.package = IntMap(d["packages"], p => new Packages { period = Int((Dictionary<string, object>)p, "period"), price = parseAsGameResource(Get((Dictionary<string, object>)p, "price")), reward = parseAsGameResource(Get((Dictionary<string, object>)p, "reward")) });
		return b;
	}

	static Unit ParseUnit(Dictionary<string, object> d)
	{
		Unit u = new Unit();
		u.name = Str(d, "name");
		u.type = Int(d, "type");
		u.building_id = Int(d, "building_id");
		u.attacks_air = Bool(d, "attacks_air");
		u.width = (byte)Int(d, "width");
		u.height = (byte)Int(d, "height");
		u.offset_x = (sbyte)Int(d, "offset_x");
		u.offset_y = (sbyte)Int(d, "offset_y");
		// Unlike GameResources parts, offense and defense are null when missing, so users must
		// check them.
		u.offense = ParseUnitInfo(Get(d, "offense"));
		u.defense = ParseUnitInfo(Get(d, "defense"));
		return u;
	}

	static UnitInfo ParseUnitInfo(object data)
	{
		Dictionary<string, object> d = data as Dictionary<string, object>;
		if (d == null)
			return null;
		// The ranges are read as floats and the other stats as ints.
		return new UnitInfo { ap = Int(d, "ap"), dps = Int(d, "dps"), hp = Int(d, "hp"), min_range = Float(d, "min_range"), max_range = Float(d, "max_range"), priority_type_id = Int(d, "priority_type_id") };
	}

	static Country ParseCountry(Dictionary<string, object> d)
	{
		return new Country { id = Int(d, "id"), name = Str(d, "name"), code = Str(d, "code"), flagUrl = Str(d, "flag_url") };
	}

	static CastleBuilding ParseCastleBuilding(Dictionary<string, object> d)
	{
		// A fresh object each time, unlike inventory items, so missing keys reset to their
		// defaults.
		CastleBuilding cb = new CastleBuilding();
		cb.building_id = Int(d, "building_id");
		cb.x = Int(d, "x");
		cb.y = Int(d, "y");
		cb.status = Int(d, "status");
		cb.action_start = Int(d, "action_start");
		cb.action_end = Int(d, "action_end");
		cb.current_package = Int(d, "current_package");
		cb.can_collect = Bool(d, "can_collect");
		cb.can_produce = Bool(d, "can_produce");
		cb.connected = Bool(d, "connected");
		cb.is_item = Bool(d, "is_item");
		cb.support_active = Bool(d, "support_active");
		cb.collect_amount = parseAsGameResource(Get(d, "collect_amount"));
		// packageBonus is set only when the part holds it. Otherwise it keeps CastleBuilding's
		// initial value.
		if (d.ContainsKey("package_bonus"))
			cb.packageBonus = IntMap(d["package_bonus"], p => parseAsGameResource(p));
		CastleBuilding old;
		// The lookup reaches the table that ParseTable is still filling or replacing. The old
		// entry under this id is therefore still there.
		if (MyCastleBuildings.TryGetValue(Int(d, "id"), out old))
			cb.BuildingOnScreenScript = old.BuildingOnScreenScript;
		return cb;
	}

	static CastleUnit ParseCastleUnit(Dictionary<string, object> d)
	{
		CastleUnit cu = new CastleUnit();
		cu.db_id = Int(d, "id");
		cu.unit_id = Int(d, "unit_id");
		// place defaults to the string "none", not null.
		cu.place = Str(d, "place", "none");
		cu.slot = Int(d, "slot");
		cu.x = Int(d, "x");
		cu.y = Int(d, "y");
		cu.damage = Float(d, "damage");
		cu.healPointsReq = Int(d, "heal_points_req");
		cu.building_db_id = Int(d, "castle_building_id");
		CastleUnit old;
		// The on-screen script carries over even on a full replace, because the old MyCastleUnits
		// is still the one assigned at this point.
		if (MyCastleUnits.TryGetValue(cu.db_id, out old))
			cu.UnitOnScreenScript = old.UnitOnScreenScript;
		return cu;
	}

	static InventoryItem ParseInventoryItem(Dictionary<string, object> d)
	{
		// A known item is refreshed in place: the inventory rows hold it.
		InventoryItem item;
		// The lookup is in the current table, so identity is kept even when ParseJsonData is
		// replacing the table.
		if (!PlayerInventoryItems.TryGetValue(Int(d, "id"), out item))
			item = new InventoryItem();
		item.id = Int(d, "id");
		// Enum.Parse is case-sensitive here and throws ArgumentException on a type that
		// InventoryItemTypes does not name.
		item.type = (InventoryItemTypes)Enum.Parse(typeof(InventoryItemTypes), Str(d, "type"));
		item.amount = Int(d, "amount");
		item.price = Int(d, "price");
		// Only bonusValue keeps its previous value when missing. The other fields reset to 0 on
		// every refresh.
		item.bonusValue = Int(d, "bonus_value", item.bonusValue);
		item.cooldown = Int(d, "cooldown");
		item.cooldownLeft = Int(d, "cooldown_left");
		return item;
	}

	static Quest ParseQuest(Dictionary<string, object> d)
	{
		Quest q = new Quest();
		q.quest_id = Int(d, "quest_id");
		q.category = Int(d, "category");
		q.title = Str(d, "title");
		q.description = Str(d, "description");
		q.created_at = Int(d, "created_at");
		q.elapses_at = Int(d, "elapses_at");
		q.is_completed = Bool(d, "is_completed");
		q.is_daily = Bool(d, "is_daily");
		q.is_normal_time_limited = Bool(d, "is_normal_time_limited");
		q.is_reward_claimed = Bool(d, "is_reward_claimed");
		q.is_shown = Bool(d, "is_shown");
		q.is_skippable = Bool(d, "is_skippable");
		// A missing or null requirements key gives an empty list. A value that is not a list
		// throws InvalidCastException.
		q.requirements = ((List<object>)Get(d, "requirements") ?? new List<object>()).ConvertAll(o => new QuestRequirement { text = Str((Dictionary<string, object>)o, "text"), current = Int((Dictionary<string, object>)o, "current"), total = Int((Dictionary<string, object>)o, "total") });
		q.rewards = ((List<object>)Get(d, "rewards") ?? new List<object>()).ConvertAll(o => parseAsGameResource(o));
		return q;
	}

	/// <summary>
	/// A table from a list part, keyed by idKey: a new one, or with update the old one with these
	/// entries put in.
	/// </summary>
	static Dictionary<int, T> ParseTable<T>(object list, Dictionary<int, T> old, bool update, string idKey, Func<Dictionary<string, object>, T> parse)
	{
		// With update, the existing instance is changed and returned. Without it, a new table
		// drops every entry the list omits.
		Dictionary<int, T> table = update ? old : new Dictionary<int, T>();
		// Each element is cast to a dictionary, so a non-object element throws. An element without
		// idKey lands under key 0.
		foreach (Dictionary<string, object> d in (List<object>)list)
			table[Int(d, idKey)] = parse(d);
		return table;
	}

	/// <summary>
	/// A map part ({"id": value}) keyed by int.
	/// </summary>
	static Dictionary<int, T> IntMap<T>(object map, Func<object, T> value)
	{
		Dictionary<int, T> result = new Dictionary<int, T>();
		foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)map)
			result[int.Parse(pair.Key)] = value(pair.Value);
		return result;
	}

	static object Get(Dictionary<string, object> d, string key)
	{
		object v;
		// A missing key and a JSON null both give null, and the typed readers treat both as
		// absent.
		d.TryGetValue(key, out v);
		return v;
	}

	static int Int(Dictionary<string, object> d, string key, int value = 0)
	{
		object v = Get(d, key);
		// Convert.ToInt32 rounds doubles to even, so 2.5 gives 2 and 3.5 gives 4. Numeric strings
		// such as "12" also parse.
		return v != null ? Convert.ToInt32(v) : value;
	}

	static float Float(Dictionary<string, object> d, string key)
	{
		object v = Get(d, key);
		// There is no fallback parameter, so a missing value is always 0.
		return v != null ? Convert.ToSingle(v) : 0f;
	}

	static bool Bool(Dictionary<string, object> d, string key, bool value = false)
	{
		object v = Get(d, key);
		// Numbers count as true when non-zero. The strings "true" and "False" parse whatever their
		// case, while "1" throws FormatException.
		return v != null ? Convert.ToBoolean(v) : value;
	}

	static string Str(Dictionary<string, object> d, string key, string value = null)
	{
		object v = Get(d, key);
		// Values that are not strings go through ToString, so the number 5 gives "5" and true
		// gives "True".
		return v != null ? v.ToString() : value;
	}
}
