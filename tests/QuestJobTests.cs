/*
 * Tests the quests window. Each test reaches the Village with GameRun.Start, opens the window on a
 * category through Open, and checks the window's shown text, StaticData's quest and castle state,
 * and how many requests went to each quest route. Count filters the Server's recorded requests by
 * route, and optionally by quest_id, so a test can prove that a request was or was not sent.
 * Actions that need confirmation are checked in two steps: no request after the first click, and
 * one after ConfirmDialog's OK.
 */
using System.Linq;
using Xunit;

public class QuestJobTests
{
    static int Count(GameRun run, string route, string questId = null)
    {
        // With questId null, every request to the route counts. Otherwise only requests whose
        // quest_id variable equals it as text are counted, so 16 is passed as "16".
        return run.Server.Requests.Count(r => r.Route == route && (questId == null || r.Variables["quest_id"] == questId));
    }

    static string Open(GameRun run, int category)
    {
        // Each wait lets the window's request or animation finish before the next call. The last
        // command prints only the QuestsWindow subtree.
        return run.Run("call GuiManager.OpenQuestsWindow", "wait", "call QuestsWindow.ChooseCategory " + category, "wait", "show QuestsWindow");
    }

    // The quest list as the server sends it, with the day of the last daily reset.
    static string List(int lastReset)
    {
        string file = GameRun.Reply("players/quests/list/normal.json");
        // Replace only changes the reply while the stored file holds that exact reset text. If the
        // text is absent, the file comes back unchanged.
        return file.Replace("\"daily_quests_last_reset\":1699964000", "\"daily_quests_last_reset\":" + lastReset);
    }

    [Fact]
    public void ListCountsEachCategoryAndShowsTheNewQuestFirst()
    {
        using (GameRun run = GameRun.Start())
        {
            string main = run.Run("call GuiManager.OpenQuestsWindow", "wait", "show QuestsWindow");
            Assert.Contains("CategoriesNumbers1: 2\n", main);
            Assert.Contains("CategoriesNumbers4: 7\n", main);
            Assert.Contains("CategoriesNumbers5: 1\n", main);
            // A category with no quests has no count label at all, rather than a label showing 0.
            Assert.DoesNotContain("CategoriesNumbers3:", main);

            string quest = run.Run("call QuestsWindow.ChooseCategory 2", "wait", "show QuestsWindow");
            Assert.Contains("txtTitle: Caravan (2/2)\n", quest);
            Assert.Contains("txtTimer: 0s\n", quest);
            // Showing a quest in its category marks it is_shown in StaticData.
            Assert.True(StaticData.Quests[22].is_shown);
            // ShowNextQuest 1 moves to the second quest of the category, and the title shows its
            // position as (1/2).
            Assert.Contains("txtTitle: Market day (1/2)\n", run.Run("call QuestsWindow.ShowNextQuest 1", "wait", "show QuestsWindow"));
        }
    }

    [Fact]
    public void ShowMeGuidesOnlyQuestsWithAPathAndATapElsewhereEndsIt()
    {
        using (GameRun run = GameRun.Start())
        {
            QuestsWindow window = UnityEngine.Object.FindObjectOfType<GuiManager>().questsWindow;
            Open(run, 6);
            // Category 6's quest offers no ShowMe button, and category 3's quest offers one.
            Assert.False(window.ShowMeButton.activeSelf);
            run.Run("call QuestsWindow.OnBackClick", "wait", "call QuestsWindow.ChooseCategory 3", "wait");
            Assert.True(window.ShowMeButton.activeSelf);

            run.Run("call QuestsWindow.OnShowMeClicked", "wait 1");
            Assert.True(QuestSystem.instance.questCanvas.activeSelf);
            // A click at a screen point away from the guide hides the quest canvas.
            run.Run("click 10 10");
            Assert.False(QuestSystem.instance.questCanvas.activeSelf);
        }
    }

    [Fact]
    public void ClaimOnlyACompletedQuestAndWarnOfAFullStorage()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Server.SetReply("players/quests/rewards/claim.json", "{\"quest_id\":16,\"castle\":{\"wealth\":1300}}");
            Open(run, 3);
            // Category 3's quest is not completed, so the action sends no claim.
            run.Run("call QuestsWindow.OnActionClicked", "wait");
            Assert.Equal(0, Count(run, "players/quests/rewards/claim.json"));

            run.Run("call QuestsWindow.OnBackClick", "wait", "call QuestsWindow.ChooseCategory 1", "wait");
            // Wealth is set close to the storage limit, so the reward would overflow it and the
            // game asks for confirmation before claiming.
            StaticData.MyCastle.wealth = 4950;
            Assert.Contains("Your storage is full", run.Run("call QuestsWindow.OnActionClicked", "show"));
            Assert.Equal(0, Count(run, "players/quests/rewards/claim.json"));

            run.Run("call ConfirmDialog.OKClicked", "wait");
            Assert.Equal(1, Count(run, "players/quests/rewards/claim.json", "16"));
            // The reply's castle wealth replaces the local value, and the claimed quest is removed
            // from StaticData.Quests.
            Assert.Equal(1300, StaticData.MyCastle.wealth);
            Assert.False(StaticData.Quests.ContainsKey(16));
        }
    }

    [Fact]
    public void SkipAsksFirstThenSkipsAndReloads()
    {
        using (GameRun run = GameRun.Start())
        {
            Open(run, 2);
            run.Run("call QuestsWindow.ShowNextQuest 1", "wait");
            // Skipping asks first, and the question alone sends nothing.
            Assert.Contains("Skip this quest?", run.Run("call QuestsWindow.OnActionClicked", "show"));
            Assert.Equal(0, Count(run, "players/quests/skip.json"));

            string main = run.Run("call ConfirmDialog.OKClicked", "wait", "show QuestsWindow");
            Assert.Equal(1, Count(run, "players/quests/skip.json", "23"));
            // After the skip of quest 23 the list is fetched a second time, and the window returns
            // to its main page titled Quests.
            Assert.Equal(2, Count(run, "players/quests/list/normal.json"));
            Assert.Contains("txtTitle: Quests\n", main);
        }
    }

    [Fact]
    public void ExpiredQuestIsDismissed()
    {
        using (GameRun run = GameRun.Start())
        {
            Open(run, 2);
            // The first quest of category 2 is expired, so its action dismisses quest 22 and then
            // reloads the list.
            run.Run("call QuestsWindow.OnActionClicked", "wait");
            Assert.Equal(1, Count(run, "players/quests/dismiss.json", "22"));
            Assert.Equal(2, Count(run, "players/quests/list/normal.json"));
        }
    }

    [Fact]
    public void FacebookLikeCompletesTheQuest()
    {
        using (GameRun run = GameRun.Start())
        {
            QuestsWindow window = UnityEngine.Object.FindObjectOfType<GuiManager>().questsWindow;
            Open(run, 6);
            Assert.True(window.FacebookButton.activeSelf);
            string liked = run.Run("call QuestsWindow.OnFacebookClicked", "wait", "show QuestsWindow");
            // The like sends players/quests/facebook/like/update. The quest's progress becomes
            // 1/1, and the Facebook button gives way to the claim button.
            Assert.Equal(1, Count(run, "players/quests/facebook/like/update"));
            Assert.Contains("txtProgress: 1/1\n", liked);
            Assert.False(window.FacebookButton.activeSelf);
            Assert.True(window.ClaimButton.activeSelf);
        }
    }

    [Fact]
    public void DailyQuestsShowClaimATaskButNotAnUnfinishedChest()
    {
        using (GameRun run = GameRun.Start())
        {
            run.Server.SetReply("players/quests/rewards/claim.json", "{\"quest_id\":4,\"castle\":{\"wealth\":1250}}");
            string daily = Open(run, 5);
            Assert.Contains("dailyQuestsItems0/requirementText: Economy task 1\n", daily);
            Assert.Contains("dailyQuestsItems0/progressText: 3/3\n", daily);
            // The daily timer is computed from the stored reset time and the server clock.
            Assert.Contains("timeLeftDailyQuest: 1h 46m\n", daily);

            // DailyQuestItem's claim posts quest 4, and StaticData marks that quest
            // is_reward_claimed.
            run.Run("call DailyQuestItem.OnClaimReward", "wait");
            Assert.Equal(1, Count(run, "players/quests/rewards/claim.json", "4"));
            Assert.True(StaticData.Quests[4].is_reward_claimed);

            // Daily task 2 is unfinished, so its claim shows "Not completed" and the total claim
            // count stays at 1.
            Assert.Contains("Not completed", run.Run("call QuestsWindow.OnDailyQuestClaim 2", "show"));
            Assert.Equal(1, Count(run, "players/quests/rewards/claim.json"));
        }
    }

    [Fact]
    public void DailyChestOpensTheRiteWithoutAClaimForEachTask()
    {
        using (GameRun run = GameRun.Start())
        {
            Open(run, 5);
            // Claim index 1 is the chest. It opens RitualsWindow with ritualType 3 and sends no
            // claim for the tasks.
            Assert.Contains("window: RitualsWindow\n", run.Run("call QuestsWindow.OnDailyQuestClaim 1", "wait", "show"));
            Assert.Equal(3, RitualsWindow.ritualType);
            Assert.Equal(0, Count(run, "players/quests/rewards/claim.json"));
            // A game static that outlives the run (the rituals tests start from 0).
            RitualsWindow.ritualType = 0;
        }
    }

    [Fact]
    public void DailyTimerPastTheDayAsksForTheNewDayOnce()
    {
        // The timer counts from the village's start while the daily panel is hidden: the last reset was yesterday.
        string startup = GameRun.Reply("api/startup.json").Replace("\"daily_quests_last_reset\":1699964000", "\"daily_quests_last_reset\":1699833600");
        // GameRun.Start takes route/reply pairs that replace the Server's stored replies before
        // the game starts.
        using (GameRun run = GameRun.Start(("api/startup.json", startup)))
        {
            run.Run("wait");
            // One wait lets the timer pass the day and fetch the list. StaticData then holds the
            // reset time from the list's reply, not the older one from startup.
            Assert.Equal(1, Count(run, "players/quests/list/normal.json"));
            Assert.Equal(1699964000, StaticData.DailyQuestLastReset);
            string daily = run.Run("call GuiManager.OpenQuestsWindow", "wait", "call QuestsWindow.ChooseCategory 5", "wait 2", "show QuestsWindow");
            // Opening the daily category fetches the list again, and the timer counts from the new
            // reset.
            Assert.Equal(2, Count(run, "players/quests/list/normal.json"));
            Assert.Contains("timeLeftDailyQuest: 1h 46m\n", daily);
        }
    }
}
