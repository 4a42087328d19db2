/*
 * Drives the battle feature end to end through a scripted GameRun. Each test starts a run and
 * issues handler calls and waits as text commands, then checks the requests the run recorded, the
 * text dump of a window, the analytics log and static game state. Attack walks the social windows
 * to the attack handler, and At polls the battle clock so a test can sample the battle at set
 * times. Entity reads the battle's private entity list to follow single units. At and Entity both
 * read Battles.instance, so a battle must already be running when they are called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using Xunit;

public class BattleJobTests
{
    // Visits Berta, turns to offense and attacks, as the player taps it; the battle then starts behind the clouds.
    static void Attack(GameRun run)
    {
        // Each handler call is followed by a wait so the next window exists before its handler is
        // called. The last command waits a full second rather than one step.
        run.Run("call HeaderManager.OnSocialClick", "wait", "call SocialWindowScript.OnCategoryClicked 0", "wait", "call SocialItemScript.OnItemClicked", "wait",
            "call SocialInteractionWindow.OnBadActClick", "wait", "call SocialInteractionWindow.OnAttackClick", "wait 1");
    }

    // Frames until the battle's clock reaches t.
    static void At(GameRun run, float t)
    {
        // Returns at the first sample at or past t, so the clock may overshoot by up to one 0.05
        // step. For example, from 3.97, At(run, 4f) waits once and returns near 4.02. It returns
        // only once CurrentTime reaches t.
        while (Battles.instance.CurrentTime < t)
        {
            run.Run("wait 0.05");
        }
    }

    static BattleEntity Entity(int id)
    {
        // Entities is a non-public instance field read by reflection. A renamed field makes
        // GetField return null, and a different field type makes the cast throw, so either change
        // fails every test that uses Entity.
        List<BattleEntity> all = (List<BattleEntity>)typeof(Battles).GetField("Entities", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Battles.instance);
        // Single throws when no entity or more than one entity has the id, so a wrong id fails at
        // once instead of picking an arbitrary unit.
        return all.Single(e => e.id == id);
    }

    [Fact]
    public void AttackOnNeighbourPlaysOutToTheReport()
    {
        using (GameRun run = GameRun.Start())
        {
            Attack(run);
            Request attack = run.Last("battles/attack_player.json");
            // Request variables are strings, so the id and the mirror flag are compared as text in
            // one tuple.
            Assert.Equal(("102", "False"), (attack.Variables["id"], attack.Variables["mirror"]));
            // Only the newest analytics entry is checked, so this must run before anything else
            // logs.
            Assert.Equal("event Battles PvP Player battle 0", GoogleAnalyticsV3.Logged.Last());
            string fight = run.Run("show BattleWindow");
            Assert.Contains("txtHeadAttackerName: Aldric\n", fight);
            Assert.Contains("txtHeadDefenderName: Berta\n", fight);

            // Twenty-eight seconds of waits carry the battle through to the report.
            string report = run.Run("wait 20", "wait 8", "show BattleWindow");
            Assert.Contains("txtRibon: Victory\n", report);
            Assert.Contains("StatusText/textComponent: You won\n", report);
            Assert.Contains("resItems0/ResourceText: 120\n", report);
            Assert.Contains("resItems2/ResourceText: 4\n", report);
            Assert.Contains("AttackerProgressText: 80%\n", report);
            // These match the report rows: startup wealth 1200 plus the 120 in resItems0 gives
            // 1320, and good 2's startup 10 plus the 4 in resItems2 gives 14.
            Assert.Equal((1320, 320, 14), (StaticData.MyCastle.wealth, StaticData.MyCastle.workers, StaticData.MyGoods[2]));

            string home = run.Run("call BattleWindow.OnXClick", "wait", "show");
            Assert.Contains("window: none\n", home);
            Assert.Contains("HeaderManager/Workers: 320\n", home);
            Assert.Contains("map: Village/MyCastle/townhall_1(Clone) BuildingOnScreen @", home);
            Assert.Equal(Mode.View, Village.instance.GameMode);
            // Closing without touching the save checkbox sends no destroy request, so the report
            // is kept. The next test toggles the checkbox to get the opposite case.
            Assert.Null(run.Last("battle_reports/904/destroy.json"));
        }
    }

    [Fact]
    public void SpeedSkipReplayAndAnUnsavedReport()
    {
        using (GameRun run = GameRun.Start())
        {
            Attack(run);
            // The speed button switches between two states: the first click shows x4 and sets
            // timeScale to 4, and the second click goes back to x1.
            Assert.Contains("txtBtnSpeed: x4\n", run.Run("call BattleWindow.OnChangeSpeedClick", "show BattleWindow"));
            Assert.Equal(4f, UnityEngine.Time.timeScale);
            Assert.Contains("txtBtnSpeed: x1\n", run.Run("call BattleWindow.OnChangeSpeedClick", "show BattleWindow"));

            Assert.Contains("txtRibon: Victory\n", run.Run("call BattleWindow.OnSkipClick", "wait", "wait 3", "show BattleWindow"));

            // A replay fetches report 904 and puts the game back into battle mode.
            run.Run("call BattleWindow.OnReplayClick", "wait 1");
            Assert.NotNull(run.Last("battle_reports/904.json"));
            Assert.True(Battles.instance.inBattle);
            // Toggling the checkbox before closing is what sends the destroy request for the
            // replayed report.
            run.Run("wait 20", "wait 3", "call BattleWindow.ToggleCheckBox", "call BattleWindow.OnXClick", "wait");
            Assert.NotNull(run.Last("battle_reports/904/destroy.json"));
        }
    }

    [Fact]
    public void ReportReplayedFromTheMessages()
    {
        using (GameRun run = GameRun.Start())
        {
            // Window 7 is opened by number, and category 2 of the messages window holds the report
            // item whose replay handler is called.
            run.Run("call GuiManager.OpenWindow 7", "wait", "call MessagesWindowScript.OnCategoryClicked 2", "wait",
                "call BattleReportItemScript.ReplayBattle", "wait 1");
            Assert.NotNull(run.Last("battle_reports/901.json"));
            Assert.Contains("txtHeadDefenderName: Berta\n", run.Run("show BattleWindow"));

            string report = run.Run("wait 20", "wait 3", "show BattleWindow");
            Assert.Contains("txtRibon: Victory\n", report);
            // A report replayed from the messages hides the save box, so closing it sends no
            // destroy request for 901.
            Assert.False(UnityEngine.Object.FindObjectOfType<BattleWindow>().boxSaveReport.activeSelf);
            run.Run("call BattleWindow.OnXClick", "wait");
            Assert.Null(run.Last("battle_reports/901/destroy.json"));
            Assert.False(Battles.instance.inBattle);
        }
    }

    [Fact]
    public void TargetsAndRangesFollowTheEvents()
    {
        using (GameRun run = GameRun.Start())
        {
            Attack(run);
            // Entity ids 4 and 11 come from the battle data the attack loads.
            BattleEntity hunter = Entity(4), clubman = Entity(11);
            Assert.IsType<Hunter>(hunter.unitScript);
            // The range read at the start is 5; at t = 4 it reads 4, so the range follows the
            // battle's events instead of staying fixed.
            Assert.Equal(5f, hunter.unitScript.maxRange);

            At(run, 4f);
            // By t = 4 the two units target each other, which is checked by reference.
            Assert.Same(clubman.unitScript, hunter.unitScript.CurrentTarget);
            Assert.Same(hunter.unitScript, clubman.unitScript.CurrentTarget);
            Assert.Equal(4f, hunter.unitScript.maxRange);

            At(run, 9.5f);
            // At 9.5 the hunter has no target and is idle, while the clubman has moved on to
            // entity 1.
            Assert.Null(hunter.unitScript.CurrentTarget);
            Assert.Equal(UnitState.Idle, hunter.unitScript.State);
            Assert.Same(Entity(1).unitScript, clubman.unitScript.CurrentTarget);
        }
    }

    [Fact]
    public void DamageRunsBetweenSamplesAndDeathsAndDespawnsFollow()
    {
        using (GameRun run = GameRun.Start())
        {
            Attack(run);
            BattleEntity runner = Entity(12), hunter = Entity(4), house = Entity(3), road = Entity(2);

            At(run, 3.5f);
            // Health is checked against a range because At overshoots by up to one step and health
            // changes between the sampled points.
            Assert.InRange(runner.unitScript.Health, 0.34f, 0.36f);

            At(run, 7f);
            // Despawned is set by t = 7, but the object stays active for a while; four more
            // seconds later it is inactive.
            Assert.True(runner.despawned);
            run.Run("wait 4");
            Assert.False(runner.theGameObject.activeSelf);

            At(run, 11.5f);
            // The hunter is marked dead at 11.5 and stays visible until about 12.5, so death and
            // hiding are separate steps.
            Assert.Equal(UnitState.Dead, hunter.unitScript.State);
            Assert.True(hunter.theGameObject.activeSelf);
            At(run, 12.5f);
            Assert.False(hunter.theGameObject.activeSelf);

            // The house stays idle until the later event; it is dead only after 15.5 plus one more
            // second, and the road is never despawned.
            Assert.Equal(UnitState.Idle, house.unitScript.State);
            At(run, 15.5f);
            run.Run("wait 1");
            Assert.Equal(UnitState.Dead, house.unitScript.State);
            Assert.False(road.despawned);
        }
    }

    [Fact]
    public void SleepSchedulesNotificationsAndWakingCancelsThem()
    {
        using (GameRun run = GameRun.Start())
        {
            // Pausing schedules two notifications in this order. Their delays are given as ranges
            // to allow for time that has passed during the run.
            run.Run("pause");
            Assert.Equal(new[] { "Your building is done!", "Your discovery points are full!" }, ELANManager.Scheduled.Select(n => n.message));
            Assert.InRange(ELANManager.Scheduled[0].delay, 1700, 1800);
            Assert.InRange(ELANManager.Scheduled[1].delay, 23300, 23400);

            string awake = run.Run("resume", "wait", "show");
            // Resuming cancels every scheduled notification and returns to the village scene.
            Assert.Empty(ELANManager.Scheduled);
            Assert.Contains("scene: Village\n", awake);
        }
    }
}
