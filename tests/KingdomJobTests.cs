using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using Xunit;

public class KingdomJobTests
{
    /// <summary>
    /// The command that opens the kingdom window; the player starts in the kingdom Iron Wolves.
    /// </summary>
    const string Window = "call GuiManager.OpenKingdomsWindow";

    [Fact]
    public void KingdomsAreListedSearchedAndAskedToJoin()
    {
        using (GameRun run = GameRun.Start())
        {
            Assert.Contains("myGuildScreenNameText: Iron Wolves", run.Run(Window, "wait", "show GuildWindowScript"));
            string list = run.Run("call GuildWindowScript.OnSearchGuildScreenClicked", "wait", "show GuildsScrollManager");
            // Names keeps the order the list printed, so this also checks the server's ordering.
            Assert.Equal(new[] { "Stone Crows", "Gold Hawks", "Iron Wolves" }, Names(list, "guildNameText"));

            // A two-letter search is refused on the client with a dialog.
            Assert.Contains("dialog: ErrorDialog: Please enter at least 3 characters.", run.Run("set GuildWindowScript.searchField Go", "call GuildWindowScript.OnSearchClicked", "wait", "show"));
            run.Run("call ErrorDialog.OKClicked", "set GuildWindowScript.searchField Hawks", "call GuildWindowScript.OnSearchClicked", "wait");
            // The first guilds.json call has no search variable and reads as an empty string here;
            // only the second carries Hawks.
            Assert.Equal(new[] { "", "Hawks" }, run.Server.Requests.Where(r => r.Route == "guilds.json").Select(r => r.Variables.GetValueOrDefault("search", "")));

            // The sliders set the member range, and the advanced search goes to its own route with
            // an accept_new_members filter of true.
            run.Run("call GuildWindowScript.OnAdvancedSearchClicked", "call GuildWindowScript.OnKingdomMinMembersCountSliderValueChange 5",
                "call GuildWindowScript.OnKingdomMaxMembersCountSliderValueChange 20", "call GuildWindowScript.OnSearchClicked", "wait");
            Request search = run.Server.Requests.Single(r => r.Route == "guilds/search.json");
            Assert.Equal(("5", "20", "true"), (search.Variables["min_members"], search.Variables["max_members"], search.Variables["accept_new_members"]));
            // Within 5 to 20 members, only Gold Hawks is left in the list.
            Assert.Equal(new[] { "Gold Hawks" }, Names(run.Run("show GuildsScrollManager"), "guildNameText"));

            Assert.Contains("joinGuildScreen/joinGuildScreenDescriptionText: Traders of the coast.", run.Run("call GuildItemScript.OnPointerClick", "wait", "show GuildWindowScript"));
            // Log gathers what the frame loop caught, so any exception while showing the join
            // screen fails the test even if the screen looks right.
            Assert.DoesNotContain("Exception", run.Log.ToString());
            Assert.Contains("dialog: ErrorDialog: Your request to join was sent.", run.Run("call GuildWindowScript.OnRequestGuildMembershipClicked", "wait", "show"));
            // The membership request goes to kingdom 23, the entry that was clicked.
            Assert.Contains(run.Server.Requests, r => r.Route == "guilds/request_membership/23.json");
        }
    }

    [Fact]
    public void KingdomIsCreatedAtItsPrice()
    {
        using (GameRun run = GameRun.Start())
        {
            string screen = run.Run(Window, "wait", "call GuildWindowScript.GoToCreateGuild", "show GuildWindowScript");
            // Each price line shows two amounts separated by a slash: 1,000 against 1,200 for
            // wealth, and 200 against 300 for workers.
            Assert.Contains("createGuildPriceWealthText: 1,000/1,200", screen);
            Assert.Contains("createGuildPriceWorkersText: 200/300", screen);

            // The colour strip is swiped two screens on from colour 4 of 5: it stops at the last.
            run.Run("set GuildWindowScript.inputFieldCreateGuildName Silver Foxes", "set GuildWindowScript.inputFieldCreateGuildDescription New kingdom.",
                "call GuildWindowScript.ShowBannerWindow", "wait 1", "swipe ChooseBannerWindowScript.scrollerSnapColor -440", "wait 1",
                "call ChooseBannerWindowScript.OnConfirmClicked", "call GuildWindowScript.OnCreateGuildClicked false", "wait");
            Request create = run.Server.Requests.Single(r => r.Route == "guilds/create.json");
            // accept_new_members is sent as True with a capital T, and the colour swipe ends on
            // colour 5.
            Assert.Equal(("Silver Foxes", "True", "5"), (create.Variables["name"], create.Variables["accept_new_members"], create.Variables["flag_color"]));
            Assert.Contains("myGuildScreenNameText: Silver Foxes", run.Run("show GuildWindowScript"));
            // After creating, the new kingdom is MyGuild with id 24, and the castle's wealth is
            // 200.
            Assert.Equal((24, 200), (StaticData.MyGuild.id, StaticData.MyCastle.wealth));
        }
    }

    [Fact]
    public void KingdomNameTheServerRefusesShowsItsErrorAndKeepsTheKingdom()
    {
        // Only the create route is given an error reply; every other route keeps its default
        // reply.
        using (GameRun run = GameRun.Start(("guilds/create.json", "{\"error\":\"This name is taken.\"}")))
        {
            run.Run(Window, "wait", "call GuildWindowScript.GoToCreateGuild");
            run.SetFields("GuildWindowScript", ("inputFieldCreateGuildName", "Stone Crows"), ("inputFieldCreateGuildDescription", "Ours."));
            string screen = run.Run("call GuildWindowScript.OnCreateGuildClicked false", "wait", "show");
            Assert.Contains("dialog: ErrorDialog: This name is taken.", screen);
            Assert.DoesNotContain("Kingdom created", screen);
            // The refused create leaves the player in kingdom 21.
            Assert.Equal(21, StaticData.MyGuild.id);
        }
    }

    /// <summary>
    /// SetFields skips empty texts, so those cases leave a field blank and trigger the matching
    /// message.
    /// </summary>
    [Theory]
    [InlineData("", "", "Please enter a name.")]
    [InlineData("Wolf", "Ours.", "The name must have at least 5 characters.")]
    [InlineData("Wolves", "", "Please enter a description.")]
    public void KingdomNameChecksRefuseBeforeAnyRequest(string name, string description, string message)
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run(Window, "wait", "call GuildWindowScript.GoToCreateGuild");
            run.SetFields("GuildWindowScript", ("inputFieldCreateGuildName", name), ("inputFieldCreateGuildDescription", description));
            Assert.Contains("dialog: ErrorDialog: " + message, run.Run("call GuildWindowScript.OnCreateGuildClicked false", "wait", "show"));
            // Every case is refused before create.json is requested.
            Assert.DoesNotContain(run.Server.Requests, r => r.Route == "guilds/create.json");
        }
    }

    [Fact]
    public void KingdomIsEditedWithItsBanner()
    {
        using (GameRun run = GameRun.Start())
        {
            // The four-letter name Wolf is one short of the five required.
            run.Run(Window, "wait", "call GuildWindowScript.OnEditKingdomNameClicked", "set GuildWindowScript.editNameInputField Wolf",
                "call GuildWindowScript.OnEditGuildNameValueChange Wolf", "call GuildWindowScript.OnSaveKingdomChanges", "wait");
            Assert.Contains("dialog: ErrorDialog: The name must have at least 5 characters.", run.Run("show"));
            Assert.DoesNotContain(run.Server.Requests, r => r.Route == "guilds/edit_guild.json");

            // The value-change argument x differs from the field, yet the field's text is what
            // gets sent, as the edit request below shows.
            run.Run("call ErrorDialog.OKClicked", "set GuildWindowScript.editNameInputField Iron Wolves Reborn", "call GuildWindowScript.OnEditGuildNameValueChange x",
                "call GuildWindowScript.ShowBannerWindow", "wait 1", "swipe ChooseBannerWindowScript.scrollerSnapForm -220", "wait 1",
                "call ChooseBannerWindowScript.OnConfirmClicked", "call GuildWindowScript.OnSaveKingdomChanges", "wait 0.5");
            Request edit = run.Server.Requests.Single(r => r.Route == "guilds/edit_guild.json");
            // A swipe of -220 moves the form one screen, half of the colour strip's -440, and
            // gives form 3; symbol and colour keep their values.
            Assert.Equal(("Iron Wolves Reborn", "3", "3", "4"), (edit.Variables["name"], edit.Variables["flag_form"], edit.Variables["flag_symbol"], edit.Variables["flag_color"]));
            Assert.Contains("fading: Kingdom updated.", run.Run("show"));
            Assert.Equal("Iron Wolves Reborn", StaticData.MyGuild.name);
        }
    }

    [Fact]
    public void MembersAreDemotedKickedAndPromoted()
    {
        using (GameRun run = GameRun.Start())
        {
            string members = run.Run(Window, "wait", "call GuildWindowScript.OnKingdomFeaturesClicked", "wait", "call GuildWindowScript.OnFeatureClicked 0", "wait", "show GuildMembersScrollManager");
            // The member list starts with the leader Aldric, then Edwin and Berta.
            Assert.Equal(new[] { "Aldric", "Edwin", "Berta" }, Names(members, "playerNameText"));

            // Demoting Edwin makes him Commander; promoting him afterwards makes him Warlord
            // again.
            Assert.Contains("fading: Edwin is now Commander.", run.Run("call GuildPlayerItemScript[1].OnDemotePlayerClicked", "wait 0.5", "show"));
            run.Run("call GuildPlayerItemScript[2].OnKickClicked", "call ConfirmDialog.OKClicked", "wait");
            Assert.Contains("fading: Edwin is now Warlord.", run.Run("call GuildPlayerItemScript[1].OnPromotePlayerClicked", "wait 0.5", "show"));
            // Demote and promote both target 303 (Edwin) and the kick targets 302 (Berta), in the
            // order they were clicked.
            Assert.Equal(new[] { "members/303/demote.json", "members/302/kick.json", "members/303/promote.json" }, run.Server.Requests.Where(r => r.Route.StartsWith("members/")).Select(r => r.Route));
            // Berta's row is gone after the kick is confirmed.
            Assert.Equal(new[] { "Aldric", "Edwin" }, Names(run.Run("show GuildMembersScrollManager"), "playerNameText"));

            // The leader may not leave while others remain.
            Assert.Contains("dialog: ErrorDialog: The leader cannot leave the kingdom.", run.Run("call GuildPlayerItemScript[0].OnLeaveClicked", "call ConfirmDialog.OKClicked", "wait", "show"));
            // The leader's leave is refused before any leave request is sent.
            Assert.DoesNotContain(run.Server.Requests, r => r.Route == "members/leave.json");
        }
    }

    [Fact]
    public void TreasuryTakesADonation()
    {
        using (GameRun run = GameRun.Start())
        {
            string treasury = run.Run(Window, "wait", "call GuildWindowScript.OnKingdomFeaturesClicked", "wait", "call GuildWindowScript.OnFeatureClicked 1", "wait", "show TreasuryScript");
            Assert.Contains("contributorItemPrefab(Clone)/playerNameText: Aldric", treasury);
            // The treasury shows the kingdom's own workers and wealth, together with a contributor
            // list.
            Assert.Contains("treasuryScreen/guildWorkersText: 800", treasury);
            Assert.Contains("treasuryScreen/guildWealthText: 5,000\n", treasury);

            // A slider value of 400 donates wealth only, so workers are sent as 0.
            run.Run("call TreasuryScript.OnSliderValueChange 400", "call TreasuryScript.OnDonateClicked", "wait");
            Request donate = run.Server.Requests.Single(r => r.Route == "guilds/donate.json");
            Assert.Equal(("21", "400", "0"), (donate.Variables["id"], donate.Variables["wealth"], donate.Variables["workers"]));
            // Kingdom wealth rises from 5,000 to 5,400, and the castle is left with 800.
            Assert.Equal((800, 5400), (StaticData.MyCastle.wealth, StaticData.MyGuild.wealth));
            Assert.Contains("wealthText: 1,900", run.Run("show TreasuryScript"));
        }
    }

    [Fact]
    public void SkillIsRaisedAndAnEventActivatedAndCollected()
    {
        using (GameRun run = GameRun.Start())
        {
            string skills = run.Run(Window, "wait", "call GuildWindowScript.OnKingdomFeaturesClicked", "wait", "call GuildWindowScript.OnFeatureClicked 2", "wait", "show SkillsWindowScript");
            // The skill costs 1,500 of the kingdom's 5,000 wealth.
            Assert.Contains("costWealth: 1,500/5,000", skills);
            Assert.Contains("skillsScreen/guildWealthText: 5,000\n", skills);
            // One skill-up raises the first skill's level text to 2 and sends the kingdom id 21.
            Assert.Contains("levelTexts0: 2", run.Run("call SkillsWindowScript.OnSkillUp", "wait", "show SkillsWindowScript"));
            Assert.Contains(run.Server.Requests, r => r.Route == "guilds/social_skill_up.json" && r.Variables["id"] == "21");

            // The event at index 4 is activated, and it goes to the server as event_type 5.
            run.Run("call GuildWindowScript.GoToMyGuild", "call GuildWindowScript.OnKingdomFeaturesClicked", "wait", "call GuildWindowScript.OnFeatureClicked 3", "wait",
                "call EventsWindowScript.OnEventItemClicked 4", "call EventsWindowScript.OnActivateEvent", "wait");
            Assert.Equal("5", run.Server.Requests.Single(r => r.Route == "guilds/activate_event.json").Variables["event_type"]);
            string events = run.Run("show EventsWindowScript");
            // Activation leaves 3 discovery points available to collect.
            Assert.Contains("discoveryPointsAvailableText: 3", events);
            Assert.Contains("eventsScreen/guildWealthText: ", events);

            run.Run("call EventsWindowScript.OnCollectDiscoveryPoints", "wait");
            // Events are loaded, the collect action is sent, and events are loaded again, in that
            // order.
            Assert.Equal(new[] { "guilds/event.json", "guilds/event_action.json", "guilds/event.json" }, run.Server.Requests.Select(r => r.Route).Where(r => r.StartsWith("guilds/event")).Take(3));
        }
    }

    [Fact]
    public void ProfilesShowIgnoreRenameChangeAvatarAndLeave()
    {
        using (GameRun run = GameRun.Start())
        {
            string mine = run.Run("call HeaderManager.OnMyProfileClicked", "wait", "show PlayerProfileWindow");
            Assert.Contains("kingdomNameText: Iron Wolves", mine);
            // The own profile shows the kingdom name and a ranking of 3.
            Assert.Contains("guildRankingText: 3", mine);

            // The rename reply returns the new name, so the header can change to it.
            run.Server.SetReply("players/user/change.json", "{\"player\":{\"user\":\"Aldo\"}}");
            // The first click opens name editing and the second, after typing, sends the change.
            run.Run("call PlayerProfileWindow.OnEditPlayerNameClicked", "set PlayerProfileWindow.playerNameInput Aldo", "call PlayerProfileWindow.OnEditPlayerNameClicked", "wait");
            Assert.Equal("Aldo", run.Server.Requests.Single(r => r.Route == "players/user/change.json").Variables["user"]);
            Assert.Contains("HeaderManager/playerName: Aldo", run.Run("show"));

            run.Run("call PlayerProfileWindow.PopulateAvatarsScroller", "call AvatarItem[1].OnClick", "wait");
            // The second avatar in the scroller is sent as avatar_id 2.
            Assert.Equal("2", run.Server.Requests.Single(r => r.Route == "players/avatar/change.json").Variables["avatar_id"]);

            // A kingdom of only its leader may be left.
            run.Server.SetReply("guilds/21.json", "{\"id\":21,\"name\":\"Iron Wolves\",\"members_count\":1}");
            // Opening and closing the kingdom window first lets the one-member reply be loaded
            // before leaving from the profile.
            run.Run(Window, "wait", "call GuildWindowScript.OnCloseClick", "wait", "call HeaderManager.OnMyProfileClicked", "wait", "call PlayerProfileWindow.OnLeaveKingdomClicked", "wait");
            Assert.Contains(run.Server.Requests, r => r.Route == "members/leave.json");
            // Leaving resets guildId to 0 and clears MyGuild.
            Assert.Equal((0, null), (StaticData.Player.guildId, StaticData.MyGuild));

            // Another player, outside any kingdom: the window stays up with the profile.
            string other = run.Run("call HeaderManager.OnSocialClick", "wait", "call SocialWindowScript.OnCategoryClicked 0", "wait", "call SocialItemScript[1].OnItemClicked", "wait",
                "call SocialInteractionWindow.OnProfileClicked", "wait", "wait", "call PlayerProfileWindow.OnPlayerIgnoreClicked", "wait", "show PlayerProfileWindow");
            Assert.Contains("playerNameText: Cedric", other);
            Assert.Contains("playerIgnoredText: Ignored", other);
            // Ignoring Cedric sends his id, 103.
            Assert.Equal("103", run.Server.Requests.Single(r => r.Route == "players/ignoring.json").Variables["id"]);
        }
    }

    [Fact]
    public void LeaderMayNotLeaveAPeopledKingdomFromTheProfile()
    {
        using (GameRun run = GameRun.Start())
        {
            // With other members present, the leader is refused with a dialog and no leave request
            // is sent.
            Assert.Contains("dialog: ErrorDialog: You're the leader", run.Run("call HeaderManager.OnMyProfileClicked", "wait", "call PlayerProfileWindow.OnLeaveKingdomClicked", "wait", "show"));
            Assert.DoesNotContain(run.Server.Requests, r => r.Route == "members/leave.json");
        }
    }

    [Fact]
    public void KingdomChatShowsASentMessage()
    {
        using (GameRun run = GameRun.Start())
        {
            // The chat panel is named after the kingdom before it is opened.
            Assert.Contains("KingdomChat/kingdomName: Iron Wolves", run.Run("show ChatScript"));
            string chat = run.Run("call ChatScript.OnSlideMenuClicked", "set ChatScript.singleMessageInputField Hold the pass",
                "call ChatScript.OnInputFieldValueChange Hold the pass", "call ChatScript.OnSendMessageClicked", "wait", "show ChatScript");
            Assert.Contains("singleMessagePrefab(Clone)/playerName: Aldric", chat);
            // The sent message is shown under the player's own name.
            Assert.Contains("singleMessagePrefab(Clone)/message: Hold the pass", chat);
        }
    }

    /// <summary>
    /// Takes the text after ": " from each line holding /field: , in screen order; for example
    /// "a/guildNameText: Gold Hawks" gives Gold Hawks.
    /// </summary>
    static string[] Names(string screen, string field)
    {
        return screen.Split('\n').Where(l => l.Contains("/" + field + ": ")).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToArray();
    }
}
