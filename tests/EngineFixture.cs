using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in and StaticData are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class EngineFixture
{
    /// <summary>
    /// A file of the repository: the folder with Game.sln above the test assembly, or above this source
    /// file when the build's artifacts lie outside the repository.
    /// </summary>
    public static string RepoFile(string path, [CallerFilePath] string source = "")
    {
        foreach (string start in new[] { AppContext.BaseDirectory, source })
        {
            for (string dir = start; dir != null; dir = Path.GetDirectoryName(dir))
            {
                if (File.Exists(Path.Combine(dir, "Game.sln")))
                {
                    return File.ReadAllText(Path.Combine(dir, path));
                }
            }
        }
        throw new FileNotFoundException(path);
    }

    public static Dictionary<string, object> Reply(string json)
    {
        return (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
    }

    /// <summary>
    /// A clean engine and the player of the server stand-in's startup reply, parsed as Login does.
    /// </summary>
    public static void LoadStartup()
    {
        UnityEngine.Frames.Reset();
        StaticData.ClearPlayerData();
        StaticData.ParseJsonData(Reply(RepoFile("stubs/GameServer/replies/api/startup.json")));
    }
}
