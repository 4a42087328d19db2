// Plays Unity's part: starts the game (Login), then runs frames for a person's commands, one a line.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        // dotnet run --project host -- --api http://127.0.0.1:N [--prefs FILE] [--input FILE] [--scene Movie]
        public static int Main(string[] args)
        {
            string api = null, prefs = "host.prefs.json", input = null, scene = "Login";
            // Arguments are read in pairs, so an unknown flag skips its value along with it and a
            // flag left at the end without a value is ignored; "--x 1 --api U" still sets api to
            // U.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--api": api = args[i + 1]; break;
                    case "--prefs": prefs = args[i + 1]; break;
                    case "--input": input = args[i + 1]; break;
                    case "--scene": scene = args[i + 1]; break;
                }
            }
            if (api == null)
            {
                Console.Error.WriteLine("usage: host --api http://127.0.0.1:N [--prefs FILE] [--input FILE] [--scene Movie]");
                return 2;
            }
            TextReader reader = input != null ? new StreamReader(input) : Console.In;
            // Commands are echoed with a "> " prefix when they come from a file or from piped
            // input, so a transcript shows each command above its output; lines typed at a
            // terminal are not echoed.
            bool echo = input != null || Console.IsInputRedirected;
            // Start runs an initial wait and drops what it prints, so the first command is read
            // only once the start scene has settled or the wait cap is reached.
            Session session = Session.Start(api, Path.GetFullPath(prefs), scene);
            string line;
            // Quit is tested before each read, so "quit" ends the loop without taking another
            // line; end of input also ends it, and both exit with 0.
            while (!session.Quit && (line = reader.ReadLine()) != null)
            {
                if (echo && line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line);
                }
                Console.Write(session.Run(line));
            }
            return 0;
        }
    }
}
