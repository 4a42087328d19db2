using System;
using System.IO;
using System.Linq;
using GameServerStandIn;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// V24 the tutorial from a new castle (a startup whose castle has a tutorial step), and the campaign's battles
// (the camp of C5, the campaign tutorial's attack of C7) played to their report.
public class TutorialJobTests
{
    readonly ITestOutputHelper output;
    public TutorialJobTests(ITestOutputHelper o) { output = o; }

    static string Reply(string route)
    {
        return File.ReadAllText(Path.Combine(Server.DefaultRepliesDir, route));
    }

    // The server stand-in with changed replies (route, json), then the game from Login.
    static GameRun Start(params (string route, string json)[] replies)
    {
        GameRun run = new GameRun();
        run.Server.Start(0);
        foreach ((string route, string json) in replies)
        {
            run.Server.SetReply(route, json);
        }
        run.Game = Session.Start(run.Server.Url, run.PrefsFile);
        return run;
    }

    static string NewCastle(string startup)
    {
        return startup.Replace("\"tutorial_step\":0", "\"tutorial_step\":1");
    }

    // The offense after a placement or a move, as the server echoes it: clubmen 201 (2,0), 202 (x,0), 204 (3,y).
    static string Units(int x202, int y204)
    {
        return "{\"castle_units\":[{\"id\":201,\"unit_id\":1,\"place\":\"offense\",\"slot\":1,\"x\":2,\"y\":0},{\"id\":202,\"unit_id\":1,\"place\":\"offense\",\"slot\":2,\"x\":" + x202 + ",\"y\":0},{\"id\":203,\"unit_id\":2,\"place\":\"defense\",\"slot\":1,\"x\":20,\"y\":2},{\"id\":204,\"unit_id\":1,\"place\":\"offense\",\"slot\":3,\"x\":3,\"y\":" + y204 + "}]}";
    }

    [Fact]
    public void Scratch()
    {
        using (GameRun run = Start(("api/startup.json", NewCastle(Reply("api/startup.json"))),
            ("castle_units/place/204.json", Units(4, 0)), ("castle_units/move/202.json", Units(5, 0)), ("castle_units/move/204.json", Units(5, 3))))
        {
            foreach (string c in new[] { "call Tutorial.OnContinueClick", "call Tutorial.OnContinueClick", "wait", "show Tutorial", "call UnitItem.OnUnitClick", "wait", "show" })
                output.WriteLine("> " + c + "\n" + run.Run(c));
            output.WriteLine(string.Join(" ", StaticData.MyCastleUnits.Values.Select(u => u.db_id + ":" + u.place + "@" + u.x + "," + u.y)));
            output.WriteLine(string.Join(" ", run.Server.Requests.Where(r => r.Route.StartsWith("castle_units")).Select(r => r.Route + " " + string.Join("&", r.Variables.Select(k => k.Key + "=" + k.Value)))));
            foreach (int id in new[] { 201, 202 }) output.WriteLine(id + " " + Camera.main.WorldToScreenPoint(StaticData.MyCastleUnits[id].UnitOnScreenScript.transform.position));
            Vector3 at = Camera.main.WorldToScreenPoint(StaticData.MyCastleUnits[202].UnitOnScreenScript.transform.position);
            Vector2 off = GridManager.instance.GetOffensePosition();
            Vector3 to = Camera.main.WorldToScreenPoint(Isometric.IsoToScreen(new Vector2(5, off.y), true, false));
            output.WriteLine(at + " " + to + " " + Camera.main.WorldToScreenPoint(Isometric.IsoToScreen(new Vector2(4, off.y), true, false)) + " " + Camera.main.WorldToScreenPoint(Isometric.IsoToScreen(new Vector2(3, off.y+3), true, false)));
        }
    }
}
