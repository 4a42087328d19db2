// Stands in for the game's server: answers GET/POST /<route> with the file replies/<route>, on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameServerStandIn
{
    public record Request(string Method, string Route, Dictionary<string, string> Variables);

    public class Server
    {
        public static readonly string DefaultRepliesDir = Path.Combine(SourceDir(), "replies");

        HttpListener listener;
        string repliesDir;
        readonly List<Request> requests = new List<Request>();
        readonly Dictionary<string, string> replies = new Dictionary<string, string>();

        public int Port { get; private set; }
        public string Url => "http://127.0.0.1:" + Port;

        // A copy of the requests seen so far, in arrival order.
        public List<Request> Requests
        {
            get { lock (requests) return new List<Request>(requests); }
        }

        // A reply for the route, answered instead of its file (a test's server error).
        public void SetReply(string route, string json)
        {
            lock (replies) replies[route] = json;
        }

        // Port 0 picks a free loopback port; returns the port listened on.
        public int Start(int port, string repliesDir = null)
        {
            this.repliesDir = repliesDir ?? DefaultRepliesDir;
            Port = port != 0 ? port : FreePort();
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Loop);
            return Port;
        }

        public void Stop()
        {
            listener.Close();
        }

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            string route = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
            Dictionary<string, string> vars = new Dictionary<string, string>();
            Add(vars, req.QueryString);
            if (req.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
                {
                    Add(vars, HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }
            lock (requests)
            {
                requests.Add(new Request(req.HttpMethod, route, vars));
            }
            StringBuilder line = new StringBuilder(req.HttpMethod + " " + route);
            foreach (KeyValuePair<string, string> v in vars)
            {
                line.Append(' ').Append(v.Key).Append('=').Append(v.Value);
            }
            Console.WriteLine(line);

            string file = Path.Combine(repliesDir, route);
            string reply;
            lock (replies) replies.TryGetValue(route, out reply);
            byte[] body = reply != null ? Encoding.UTF8.GetBytes(reply)
                : route.Length > 0 && File.Exists(file) ? File.ReadAllBytes(file)
                : Encoding.UTF8.GetBytes("{\"error\":\"no reply for " + route.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}");
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static void Add(Dictionary<string, string> vars, System.Collections.Specialized.NameValueCollection values)
        {
            foreach (string key in values.AllKeys)
            {
                if (key != null)
                {
                    vars[key] = values[key];
                }
            }
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static string SourceDir([CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }
    }

    public static class Program
    {
        // dotnet run --project stubs/GameServer -- --port N [--replies DIR]
        public static void Main(string[] args)
        {
            int port = 8080;
            string replies = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--replies")
                {
                    replies = args[i + 1];
                }
            }
            Server server = new Server();
            server.Start(port, replies);
            Console.WriteLine("game server stand-in on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
