using System.Linq;
using GameServerStandIn;
using Xunit;

public class MessagesJobTests
{
    /// <summary>
    /// Opens window 7, picks a category and returns what "show" prints for the messages window. As
    /// the tests below use it, category 0 is the conversation list, 1 the kingdom chat, 2 battle
    /// reports and 3 system messages.
    /// </summary>
    static string Open(GameRun run, int category)
    {
        return run.Run("call GuiManager.OpenWindow 7", "wait", "call MessagesWindowScript.OnCategoryClicked " + category, "wait", "show MessagesWindowScript");
    }

    [Fact]
    public void ConversationOpensSendsAndIsDeleted()
    {
        using (GameRun run = GameRun.Start())
        {
            string list = Open(run, 0);
            // The list must render Berta's row before Cedric's.
            Assert.True(list.IndexOf("partnerNameText: Berta") < list.IndexOf("partnerNameText: Cedric"));

            // A target with no index hits the first conversation item, Berta's, whose partner id
            // turns out to be 102 in the send below.
            run.Run("call ConvesationItemScript.OnItemClicked", "wait");
            Assert.Contains("chateItemPartnerPrefab(Clone)/messageText: Sent by caravan.\n", run.Run("show MessagesWindowScript"));
            string chat = run.Run("call MessagesWindowScript.OnMessageBoxEndEdit Hello Berta", "wait", "show MessagesWindowScript");
            // The typed text appears as a new scroller entry at index 1.
            Assert.Contains("scrollerContent/1/messageText: Hello Berta\n", chat);
            Request sent = run.Last("players/conversations/messages/add.json");
            // Comparing tuples checks both request variables in one assertion.
            Assert.Equal(("102", "Hello Berta"), (sent.Variables["partner_id"], sent.Variables["message_body"]));

            // After going back to the list, item [1] is Cedric's conversation, so the delete
            // request must carry partner 103.
            string back = run.Run("call MessagesWindowScript.OnBackClicked true", "wait", "call ConvesationItemScript[1].DeleteConversation", "wait", "show MessagesWindowScript");
            Assert.Equal("103", run.Last("players/conversations/delete.json").Variables["partners_ids[]"]);
            Assert.DoesNotContain("Cedric", back);
            // The list shows partner names only, so the sent message body must not appear there.
            Assert.DoesNotContain("Hello Berta", back);
            Assert.Contains("partnerNameText: Berta\n", back);
        }
    }

    [Fact]
    public void PartnerWhoIgnoresThePlayerLocksTheInput()
    {
        using (GameRun run = GameRun.Start())
        {
            Open(run, 0);
            string chat = run.Run("call ConvesationItemScript[1].OnItemClicked", "wait", "show MessagesWindowScript");
            Assert.Contains("inputField/Placeholder: This player ignores you.\n", chat);
            // The live component is fetched so its button and field state can be checked directly,
            // beyond the printed text.
            MessagesWindowScript messages = UnityEngine.Object.FindObjectOfType<MessagesWindowScript>();
            Assert.False(messages.sendButton.interactable);

            // The kingdom chat opened next is open to a rank that may write.
            chat = run.Run("call MessagesWindowScript.OnBackClicked", "wait", "call MessagesWindowScript.OnCategoryClicked 1", "wait", "show MessagesWindowScript");
            // The same messages instance is checked again, because the window object stays alive
            // across categories.
            Assert.Contains("inputField/Placeholder: Type something...\n", chat);
            Assert.True(messages.inputField.interactable && messages.inputField.enabled);
        }
    }

    [Fact]
    public void OlderPageTheServerRefusesCanBeAskedForAgain()
    {
        string page1 = GameRun.Reply("players/conversations/messages/102/20/1.json").Replace("\"pages\":1", "\"pages\":2");
        string page2 = "{\"pages\":2,\"messages\":[{\"conversation_id\":501,\"author_id\":102,\"author_name\":\"Berta\",\"body\":\"Still there?\",\"time\":1699999000,\"read\":true}]}";
        // Both pages are preset before the run starts, so the first open already sees two pages.
        using (GameRun run = GameRun.Start(("players/conversations/messages/102/20/1.json", page1), ("players/conversations/messages/102/20/2.json", page2)))
        {
            Open(run, 0);
            run.Run("call ConvesationItemScript.OnItemClicked", "wait");
            // The page-one route is made to refuse with an error body for the next fetch.
            run.Server.SetReply("players/conversations/messages/102/20/1.json", "{\"error\":\"Try later.\"}");
            // A bare "show" prints the whole screen, including any open dialog.
            Assert.Contains("dialog: ErrorDialog: Try later.", run.Run("call MessagesWindowScript.GetPreviousMessagesPage", "wait", "show"));
            MessagesWindowScript messages = UnityEngine.Object.FindObjectOfType<MessagesWindowScript>();
            // The loading overlay must be hidden after the refusal, or it would stay over the chat
            // and block a second try.
            Assert.False(messages.loadingOverlay.activeSelf);

            run.Server.SetReply("players/conversations/messages/102/20/1.json", page1);
            // The error dialog is closed before retrying. Once the good reply is restored,
            // messages from both pages must be listed.
            string chat = run.Run("call ErrorDialog.OKClicked", "call MessagesWindowScript.GetPreviousMessagesPage", "wait", "show MessagesWindowScript");
            Assert.Contains("messageText: Need wood?\n", chat);
            Assert.Contains("messageText: Still there?\n", chat);
        }
    }

    [Fact]
    public void BattleReportsListFilterDeleteAndDeleteAll()
    {
        using (GameRun run = GameRun.Start())
        {
            string list = Open(run, 2);
            Assert.Contains("opponentName: Berta\n", list);
            Assert.Contains("resultText: Total victory\n", list);
            Assert.Contains("kingdomName: Stone Crows\n", list);
            Assert.Contains("opponentName: Camp\n", list);

            // Deleting the first report, Berta's, must send its id 901 in the route and drop the
            // row.
            string left = run.Run("call BattleReportItemScript.OnDeleteReport", "wait", "show MessagesWindowScript");
            Assert.Contains(run.Server.Requests, r => r.Route == "battle_reports/901/destroy.json");
            Assert.DoesNotContain("Berta", left);

            // Filter 1 sends filter_id 1 and hides Dagna's report while keeping the camp report.
            string attacks = run.Run("call MessagesWindowScript.OnFilterBattleReports 1", "wait", "show MessagesWindowScript");
            Assert.Equal("1", run.Last("battle/reports/filter/update.json").Variables["filter_id"]);
            Assert.DoesNotContain("Dagna", attacks);
            Assert.Contains("opponentName: Camp\n", attacks);
            // Calling the same filter again switches it off: filter_id goes back to 0 and Dagna
            // returns.
            Assert.Contains("Dagna", run.Run("call MessagesWindowScript.OnFilterBattleReports 1", "wait", "show MessagesWindowScript"));
            Assert.Equal("0", run.Last("battle/reports/filter/update.json").Variables["filter_id"]);

            // Delete-all only sends its request after the confirm dialog's OK. The window then
            // returns to the main Messages view with no report items.
            string main = run.Run("call MessagesWindowScript.OnDeleteAllBattleReports", "call ConfirmDialog.OKClicked", "wait", "show MessagesWindowScript");
            Assert.Contains(run.Server.Requests, r => r.Route == "battle_reports/destroy_all.json");
            Assert.Contains("Messages/title: Messages\n", main);
            Assert.DoesNotContain("battleReportItemPrefab", main);
        }
    }

    [Fact]
    public void SystemMessagesListAndDelete()
    {
        using (GameRun run = GameRun.Start())
        {
            string list = Open(run, 3);
            Assert.Contains("txtGemsAmount: 300\n", list);
            Assert.Contains("txtBigSysMessage: Servers rest on Sunday at noon.\n", list);

            // Deletes the second system message. The request carries delete_all false and that
            // message's id.
            string left = run.Run("call SystemMessageScript[1].DeleteMessage", "wait", "show MessagesWindowScript");
            Request delete = run.Last("players/system/messages/delete.json");
            Assert.Equal(("false", "602"), (delete.Variables["delete_all"], delete.Variables["id"]));
            Assert.DoesNotContain("Servers rest", left);

            // In the system category this call, after confirmation, sends a delete request with
            // delete_all true. The route is looked up here without the .json suffix.
            run.Run("call MessagesWindowScript.DeleteAllConversations", "call ConfirmDialog.OKClicked", "wait");
            Assert.Equal("true", run.Last("players/system/messages/delete").Variables["delete_all"]);
        }
    }

    [Fact]
    public void KingdomChatAcceptsAndCancelsAMembershipRequest()
    {
        using (GameRun run = GameRun.Start())
        {
            string chat = Open(run, 1);
            Assert.Contains("Messages/title: Kingdom Iron Wolves\n", chat);
            Assert.Contains("chateItemPartnerPrefab(Clone)/messageText: Donate to the treasury, please.\n", chat);
            Assert.Contains("guilMemberRequest(Clone)/playerNameText: Dagna\n", chat);

            // Item [2] in the kingdom chat is the membership request row for Dagna, with request
            // id 801.
            run.Run("call MessageItemScript[2].OnCancelMemberRequestClicked", "wait");
            Assert.Contains(run.Server.Requests, r => r.Route == "guilds/cancel_request/801.json");
            Assert.DoesNotContain("guilMemberRequest", run.Run("show MessagesWindowScript"));

            // The kingdom chat is reopened so that the server reply brings the request row back
            // before it is accepted.
            run.Run("call MessagesWindowScript.OnBackClicked true", "wait", "call MessagesWindowScript.OnCategoryClicked 1", "wait");
            string accepted = run.Run("call MessageItemScript[2].OnAcceptMemberClicked", "wait", "show MessagesWindowScript");
            Assert.Contains(run.Server.Requests, r => r.Route == "guilds/accept_member/801.json");
            Assert.DoesNotContain("guilMemberRequest", accepted);
            // Accepting removes the request row and shows a join message in the chat.
            Assert.Contains("chateItemMePrefab(Clone)/messageText: Dagna joined the kingdom.\n", accepted);
        }
    }

    [Fact]
    public void NewMessageCheckRunsPeriodicallyAndFillsTheBadges()
    {
        using (GameRun run = GameRun.Start())
        {
            // The update check that runs at startup carries the guild id and the CSRF token.
            Request check = run.Last("api/get_updates.json");
            Assert.Equal(("21", "csrf-101"), (check.Variables["guild_id"], check.Variables["authenticity_token"]));
            int checks = run.Server.Requests.Count(r => r.Route == "api/get_updates.json");
            // Advancing the clock by 11 must produce at least one more update request than the
            // snapshot taken above.
            run.Run("wait 11");
            Assert.True(run.Server.Requests.Count(r => r.Route == "api/get_updates.json") > checks);

            string badges = run.Run("call GuiManager.OpenWindow 7", "wait", "show MessagesWindowScript");
            // The badges show the unread counts from the update reply when the messages window
            // opens.
            Assert.Contains("mainBadge/unreadMessagesTextMain: 6\n", badges);
            Assert.Contains("personalBadge/unreadMessagesTextPersonal: 2\n", badges);
            Assert.Contains("guildBadge/unreadMessagesTextGuild: 2\n", badges);
        }
    }

    [Fact]
    public void RankingsOverallMilitaryEconomyAndFriends()
    {
        using (GameRun run = GameRun.Start())
        {
            string overall = run.Run("call HeaderManager.OnRankingClick", "wait", "call RankingWindow.OnCategoryClicked 0", "wait", "show RankingWindow");
            Assert.Contains("Ranking item 1/playerNamelbl: Aldric\n", overall);
            Assert.Contains("Ranking item 1/rankIndexlbl: 42\n", overall);
            Assert.Contains("Ranking item 0/guildNamelbl: Iron Wolves\n", overall);
            // The overall ranking asks for page 1 with local set to false.
            Assert.Equal(("1", "false"), (run.Last("players_ranking/overall_ranking.json").Variables["page"], run.Last("players_ranking/overall_ranking.json").Variables["local"]));

            Assert.Contains("Ranking item 0/rankValuelbl: 820\n", run.Run("call RankingWindow.OnCategoryClicked 1", "wait", "show RankingWindow"));
            Assert.Contains("Ranking item 1/rankValuelbl: 1980\n", run.Run("call RankingWindow.OnCategoryClicked 2", "wait", "show RankingWindow"));
            // The local toggle re-requests the category opened last (economy, category 2) with
            // local set to true.
            run.Run("call RankingWindow.OnLocalClicked", "wait");
            Assert.Equal("true", run.Last("players_ranking/economy_ranking.json").Variables["local"]);

            // Category 4 shows the friends ranking under its own title.
            string friends = run.Run("call RankingWindow.OnCategoryClicked 4", "wait", "show RankingWindow");
            Assert.Contains("Ranking item 2/playerNamelbl: Edwin\n", friends);
            Assert.Contains("title: Friends\n", friends);
        }
    }

    [Fact]
    public void KingdomsRankingAndSearch()
    {
        using (GameRun run = GameRun.Start())
        {
            string kingdoms = run.Run("call HeaderManager.OnRankingClick", "wait", "call RankingWindow.OnCategoryClicked 3", "wait", "show RankingWindow");
            Assert.Contains("Ranking item 0/guildNameText: Stone Crows\n", kingdoms);
            Assert.Contains("Ranking item 2/guildNameText: Iron Wolves\n", kingdoms);
            Assert.Contains("Ranking item 2/membersText: 3/20\n", kingdoms);

            // "set" writes the search text into the field. In the kingdoms category the search
            // goes to guilds.json.
            run.Run("set RankingWindow.searchField Gold Hawks", "call RankingWindow.OnSearchRankingClicked", "wait");
            Assert.Equal("Gold Hawks", run.Last("guilds.json").Variables["search"]);
        }
    }

    [Fact]
    public void RankingSearchRefusesNamesShorterThanThree()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run("call HeaderManager.OnRankingClick", "wait", "call RankingWindow.OnCategoryClicked 0", "wait");
            // Only requests made after this snapshot count toward the check that no ranking
            // request is sent.
            int seen = run.Server.Requests.Count;
            // "Al" has two characters, one below the minimum of three, so an error dialog appears
            // instead of a request.
            string screen = run.Run("set RankingWindow.searchField Al", "call RankingWindow.OnSearchRankingClicked", "show");
            Assert.Contains("dialog: ErrorDialog: Please enter at least 3 characters.", screen);
            Assert.DoesNotContain(run.Server.Requests.Skip(seen), r => r.Route.StartsWith("players_ranking"));

            // A six-character name passes the check and is sent as username to the overall
            // ranking, the category that is open.
            run.Run("call ErrorDialog.OKClicked", "set RankingWindow.searchField Aldric", "call RankingWindow.OnSearchRankingClicked", "wait");
            Assert.Equal("Aldric", run.Last("players_ranking/overall_ranking.json").Variables["username"]);
        }
    }
}
