// Stand-in for Unity's engine (UnityEngine): WWW and WWWForm over real HTTP, to this machine only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
        static List<WWW> pending = new List<WWW>();
        Task<HttpResponseMessage> task;
        byte[] body;
        Dictionary<string, string> headers = new Dictionary<string, string>();

        /// <summary>Requests made and not yet completed by a frame.</summary>
        public static int InFlight { get { return pending.Count; } }

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get { return body ?? new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(bytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return headers; } }
        /// <summary>
        /// Every read gives a new blank 2 by 2 texture and the body is never decoded, unlike Unity,
        /// which builds the texture from the downloaded image.
        /// </summary>
        public Texture2D texture { get { return new Texture2D(2, 2); } }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage request = new HttpRequestMessage();
            try
            {
                request.RequestUri = new Uri(url);
                // A request to any host but this machine fails with an error and is never sent,
                // unlike Unity's WWW, which fetches from any reachable host.
                if (!request.RequestUri.IsLoopback)
                {
                    throw new HttpRequestException("no network beyond this machine: " + request.RequestUri.Host);
                }
                if (postData != null)
                {
                    request.Method = HttpMethod.Post;
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>())
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                task = client.SendAsync(request);
            }
            catch (Exception e)
            {
                task = Task.FromException<HttpResponseMessage>(e);
            }
            pending.Add(this);
        }

        /// <summary>Run by each frame: waits for the requests made before it and completes them on the frame thread.</summary>
        internal static void Complete()
        {
            foreach (WWW w in pending.ToArray())
            {
                w.Finish();
                pending.Remove(w);
            }
        }

        internal static void Abandon() { pending.Clear(); }

        void Finish()
        {
            try
            {
                HttpResponseMessage r = task.GetAwaiter().GetResult();
                body = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                headers["STATUS"] = "HTTP/" + r.Version + " " + (int)r.StatusCode + " " + r.ReasonPhrase;
                foreach (var h in r.Headers.Concat(r.Content.Headers))
                {
                    headers[h.Key.ToUpperInvariant()] = h.Value.Last();
                }
                if (!r.IsSuccessStatusCode)
                {
                    error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = (e.InnerException ?? e).Message;
            }
            isDone = true;
        }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e) { return HttpUtility.UrlEncode(s, e); }
    }

    public class WWWForm
    {
        List<string> fields = new List<string>();

        public void AddField(string fieldName, string value) { fields.Add(WWW.EscapeURL(fieldName) + "=" + WWW.EscapeURL(value)); }

        public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
    }
}
