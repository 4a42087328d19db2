/*
 * Tests the social window, neighbour visits, the friends list and the options window through
 * GameRun commands. It checks the text that show prints for a window, the routes the Server
 * recorded, and values kept in StaticData. A visit draws the neighbour's village on the map with
 * each building's screen point, which a click command can then hit. Stepping between neighbours
 * wraps at the ends of the list, and each step fetches that neighbour's visit.json.
 */
using System.Linq;
using GameServerStandIn;
using Xunit;

public class SocialJobTests
{
    [Fact]
    public void NeighboursAreListedVisitedSteppedThroughAndSupported()
    {
        using (GameRun run = GameRun.Start())
        {
            // Category 0 is the neighbours list. Its rows are shown in columns, each with a First
            // and a Second item.
            string list = run.Run("call HeaderManager.OnSocialClick", "wait", "call SocialWindowScript.OnCategoryClicked 0", "wait", "show SocialWindowScript");
            Assert.Contains("Social column 0/First/playerNamelbl: Berta", list);
            // The cooldown labels show minutes left, counted from the reply's times against the
            // server clock.
            Assert.Contains("Social column 0/Second/actionCooldown/txtCooldownLabel: 59m", list);
            Assert.Contains("Social column 1/First/attackCooldown/txtAttackCooldown: 59m", list);

            string visit = run.Run("call SocialItemScript.OnItemClicked", "wait", "show");
            Assert.Contains("window: SocialInteractionWindow", visit);
            Assert.Contains("txtPlayerName: Berta", visit);
            // The map line gives the market's screen point, which the click below uses to support
            // it.
            Assert.Contains("map: Village/Neighbor/market_1(Clone) NeighborBuildingOnScreen @ 933,537", visit);

            // Supporting posts buildings/support/1022.json, and the castle's wealth becomes 1230
            // from the reply. The log is checked so that an exception thrown during the click
            // fails the test.
            Assert.Contains("txtTimeLeft: 23h 59m", run.Run("click 933 537", "wait", "show SocialInteractionWindow"));
            Assert.DoesNotContain("Exception", run.Log.ToString());
            Assert.Contains(run.Server.Requests, r => r.Route == "buildings/support/1022.json");
            Assert.Equal(1230, StaticData.MyCastle.wealth);

            // Stepping back from the first neighbour wraps to the last, the shielded one.
            string last = run.Run("call SocialInteractionWindow.OnNextPrevPlayerClick -1", "wait", "show SocialInteractionWindow");
            Assert.Contains("txtPlayerName: Dagna", last);
            Assert.Contains("txtShieldTimer: 59m", last);
            // Berta has no shield: the shield's timer is hidden with it.
            string next = run.Run("call SocialInteractionWindow.OnNextPrevPlayerClick 1", "wait", "show SocialInteractionWindow");
            Assert.Contains("txtPlayerName: Berta", next);
            Assert.DoesNotContain("txtShieldTimer", next);
            // The first visit plus the two steps make three visit requests. Stepping back onto
            // player 102 fetches its visit again.
            Assert.Equal(new[] { "players/102/visit.json", "players/104/visit.json", "players/102/visit.json" }, run.Server.Requests.Where(r => r.Route.EndsWith("visit.json")).Select(r => r.Route));

            Assert.Contains("window: none", run.Run("call SocialInteractionWindow.OnHomeClick", "wait", "show"));
        }
    }

    [Fact]
    public void ShieldRunningOutLeavesTheAttackHiddenWhereTheNeighbourMayNotBeAttacked()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run("call HeaderManager.OnSocialClick", "wait", "call SocialWindowScript.OnCategoryClicked 0", "wait", "call SocialItemScript.OnItemClicked", "wait");
            // Dagna may not be attacked; her shield runs out ten seconds after the visit.
            run.Server.SetReply("players/104/visit.json", GameRun.Reply("players/104/visit.json").Replace("1700003600", (ServerTime.GetTime() + 10).ToString()));
            Assert.Contains("shieldImage/txtShieldTimer: ", run.Run("call SocialInteractionWindow.OnNextPrevPlayerClick -1", "wait", "show SocialInteractionWindow"));
            Assert.DoesNotContain("txtShieldTimer", run.Run("wait 12", "show SocialInteractionWindow"));
            // After the shield is gone, the attack button stays disabled for a neighbour who may
            // not be attacked.
            Assert.False(UnityEngine.Object.FindObjectOfType<SocialInteractionWindow>().btnBadAct.enabled);
        }
    }

    [Fact]
    public void FriendsLeaveOutThePlayerAndOneIsRemoved()
    {
        using (GameRun run = GameRun.Start())
        {
            // Category 2 is the friends list, and the player's own entry is left out of it.
            string friends = run.Run("call HeaderManager.OnSocialClick", "wait", "call SocialWindowScript.OnCategoryClicked 2", "wait", "show SocialWindowScript");
            Assert.Contains("First/playerNamelbl: Berta", friends);
            Assert.Contains("Second/playerNamelbl: Edwin", friends);
            Assert.DoesNotContain("Aldric", friends);

            string left = run.Run("call SocialItemScript[1].OnDeleteItem", "wait", "show SocialWindowScript");
            Assert.DoesNotContain("Edwin", left);
            Request update = run.Server.Requests.Single(r => r.Route == "friendships/update.json");
            Assert.Equal("105", update.Variables["player_id"]);
        }
    }

    [Fact]
    public void OptionsChangeSoundPasswordLanguageAndLogOut()
    {
        using (GameRun run = GameRun.Start())
        {
            // ToggleAudio false clears StaticData.playAudio at once, with no request.
            run.Run("call GuiManager.OpenWindow 17", "wait", "call OptionsWindowScript.ToggleAudio false");
            Assert.False(StaticData.playAudio);
            // The support click fetches feedback/url.json and closes the options window.
            Assert.Contains("window: none", run.Run("call OptionsWindowScript.OnSupportClick", "wait", "show"));
            Assert.Contains(run.Server.Requests, r => r.Route == "feedback/url.json");

            run.Run("call GuiManager.OpenWindow 17", "wait", "call OptionsWindowScript.OpenChangePassword",
                "set OptionsWindowScript.inputCurrentPass old", "set OptionsWindowScript.inputNewPass new1", "set OptionsWindowScript.inputConfirmPass new1",
                "call OptionsWindowScript.ChangePassword", "wait");
            Request change = run.Server.Requests.Single(r => r.Route == "players/password/change.json");
            Assert.Equal("new1", change.Variables["password"]);
            // The reply's new auth token replaces the stored one.
            Assert.Equal("auth-101b", StaticData.API_AuthToken);

            run.Run("call OptionsWindowScript.OpenChangeLanguage", "call OptionsWindowScript.ChangeLanguage 2", "wait");
            Assert.Equal("2", run.Server.Requests.Single(r => r.Route == "players/language/change.json").Variables["language_id"]);
            // Changing the language posts language_id 2 and then reloads language.json, the second
            // such request of the run.
            Assert.Equal(2, run.Server.Requests.Count(r => r.Route == "language.json"));

            Assert.Contains("scene: Login", run.Run("call GuiManager.Logout", "wait", "show"));
            // Logging out returns to Login and clears the auth token.
            Assert.Null(StaticData.API_AuthToken);
        }
    }

    /// <summary>
    /// Each row leaves the first required field empty, in order, or gives a mismatched
    /// confirmation. The message is the one shown for that check.
    /// </summary>
    [Theory]
    [InlineData("", "", "", "Please enter your current password.")]
    [InlineData("old", "", "", "Please enter a new password.")]
    [InlineData("old", "new1", "", "Please confirm the new password.")]
    [InlineData("old", "new1", "new2", "The passwords do not match.")]
    public void PasswordChecksRefuseBeforeAnyRequest(string current, string password, string confirm, string message)
    {
        using (GameRun run = GameRun.Start())
        {
            run.Run("call GuiManager.OpenWindow 17", "wait", "call OptionsWindowScript.OpenChangePassword");
            // SetFields sets all three inputs in one call, empty strings included.
            run.SetFields("OptionsWindowScript", ("inputCurrentPass", current), ("inputNewPass", password), ("inputConfirmPass", confirm));
            Assert.Contains("fading: " + message, run.Run("call OptionsWindowScript.ChangePassword", "wait", "show"));
            Assert.DoesNotContain(run.Server.Requests, r => r.Route == "players/password/change.json");
        }
    }
}
