using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GameServerStandIn;
using Host;
using UnityEngine;

/// <summary>
/// One player's run, as a person starts it: the server stand-in on a free loopback port, then the host's scenes
/// from Login with a new prefs file. Dispose stops the server and removes the prefs file.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly Server Server = new Server();
    public readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N") + ".prefs.json");
    public Session Game;
    /// <summary>What the game printed: its log lines and the throws the frame loop caught.</summary>
    public readonly StringWriter Log = new StringWriter();

    /// <summary>
    /// Starts the server with the replies given changed (route, json), then the game; it then stands in the Village
    /// after a first start as a guest.
    /// </summary>
    public static GameRun Start(params (string route, string json)[] replies)
    {
        GameRun run = new GameRun();
        Console.SetOut(run.Log);
        run.Server.Start(0);
        foreach ((string route, string json) in replies)
        {
            run.Server.SetReply(route, json);
        }
        run.Game = Session.Start(run.Server.Url, run.PrefsFile);
        return run;
    }

    /// <summary>The server stand-in's reply file for that route.</summary>
    public static string Reply(string route)
    {
        return File.ReadAllText(Path.Combine(Server.DefaultRepliesDir, route));
    }

    /// <summary>Runs each command line in turn and returns what the last one printed.</summary>
    public string Run(params string[] lines)
    {
        string output = string.Empty;
        foreach (string line in lines)
        {
            output = Game.Run(line);
        }
        return output;
    }

    /// <summary>Types each text into its field of the window; an empty text leaves the field as it is.</summary>
    public void SetFields(string window, params (string field, string text)[] fields)
    {
        foreach ((string field, string text) in fields.Where(f => f.text != ""))
        {
            Run("set " + window + "." + field + " " + text);
        }
    }

    /// <summary>The routes the server saw, from the request numbered from on.</summary>
    public List<string> Routes(int from = 0)
    {
        return Server.Requests.Skip(from).Select(r => r.Route).ToList();
    }

    /// <summary>The last request on that route, or null.</summary>
    public Request Last(string route)
    {
        return Server.Requests.LastOrDefault(r => r.Route == route);
    }

    public Dictionary<string, string> Sent(string route)
    {
        return Last(route).Variables;
    }

    public bool Saw(string route)
    {
        return Server.Requests.Any(r => r.Route == route);
    }

    /// <summary>The screen point of a map object, as `click` and `drag` take it.</summary>
    public static string At(Component c)
    {
        return At(Camera.main.WorldToScreenPoint(c.transform.position));
    }

    /// <summary>The screen point of the middle of an iso square.</summary>
    public static string At(int x, int y)
    {
        return At(x + 0.5f, y + 0.5f, false);
    }

    public static string At(float x, float y, bool unit)
    {
        return At(Camera.main.WorldToScreenPoint(Isometric.IsoToScreen(new Vector2(x, y), unit)));
    }

    static string At(Vector3 p)
    {
        return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
    }

    public void Dispose()
    {
        Server.Stop();
        File.Delete(PrefsFile);
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }
}
