using System;
using System.IO;
using GameServerStandIn;
using Host;

/// <summary>
/// One player's run, as a person starts it: the server stand-in on a free loopback port, then the host's scenes
/// from Login with a new prefs file. Dispose stops the server and removes the prefs file.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly Server Server = new Server();
    public readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N") + ".prefs.json");
    public Session Game;

    /// <summary>Starts the server and the game; it then stands in the Village after a first start as a guest.</summary>
    public static GameRun Start()
    {
        GameRun run = new GameRun();
        run.Server.Start(0);
        run.Game = Session.Start(run.Server.Url, run.PrefsFile);
        return run;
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

    public void Dispose()
    {
        Server.Stop();
        File.Delete(PrefsFile);
    }
}
