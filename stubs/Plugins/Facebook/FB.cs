// Stand-in for the Facebook SDK for Unity: sign-in. Init succeeds; a log-in succeeds only for the
// account that the environment variable FB_STANDIN_ACCOUNT names, as key=value pairs split by ';':
//   FB_STANDIN_ACCOUNT="id=123;name=Jane Doe;email=jane@example.com;token=abc"
// (first_name is the first word of name unless given). Without it the log-in is cancelled.
// FB.API("me...") answers that account as JSON: id, name, first_name, email.
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// Calls onInitComplete at once and ignores onHideUnity and authResponse; the SDK's Init
        /// finishes asynchronously.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete();
        }

        /// <summary>
        /// Does nothing here; the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        /// <summary>
        /// Permissions are ignored and no log-in dialog is shown; the callback runs before this
        /// method returns.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Dictionary<string, string> account = Account();
            AccessToken.CurrentAccessToken = account == null ? null : new AccessToken(account["token"]);
            callback(new Result(account == null ? "{\"cancelled\":true}" : Json.Serialize(new Dictionary<string, string> { { "access_token", account["token"] } }), null));
        }

        /// <summary>
        /// The method and formData are ignored, and only queries starting with "me" get an answer;
        /// the SDK sends the query to the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            Dictionary<string, string> account = IsLoggedIn ? Account() : null;
            if (account == null || !query.StartsWith("me"))
            {
                callback(new Result("{\"error\":\"no answer\"}", "no answer"));
                return;
            }
            account.Remove("token");
            callback(new Result(Json.Serialize(account), null));
        }

        private static Dictionary<string, string> Account()
        {
            string setting = Environment.GetEnvironmentVariable("FB_STANDIN_ACCOUNT");
            if (string.IsNullOrEmpty(setting))
            {
                return null;
            }
            Dictionary<string, string> account = setting.Split(';').Select(pair => pair.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2).ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
            string name;
            account.TryGetValue("name", out name);
            if (!account.ContainsKey("first_name"))
            {
                account["first_name"] = (name ?? "").Split(' ')[0];
            }
            foreach (string key in new[] { "id", "email", "token", "name" })
            {
                if (!account.ContainsKey(key))
                {
                    account[key] = "";
                }
            }
            return account;
        }

        private class Result : ILoginResult, IGraphResult
        {
            public Result(string raw, string error)
            {
                RawResult = raw;
                Error = error;
                ResultDictionary = Json.Deserialize(raw) as Dictionary<string, object>;
            }

            public string Error { get; private set; }

            public IDictionary<string, object> ResultDictionary { get; private set; }

            public bool Cancelled
            {
                get { return ResultDictionary.ContainsKey("cancelled"); }
            }

            public string RawResult { get; private set; }

            public AccessToken AccessToken
            {
                get { return AccessToken.CurrentAccessToken; }
            }

            public IList<object> ResultList
            {
                get { return null; }
            }

            public UnityEngine.Texture2D Texture
            {
                get { return null; }
            }
        }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString)
        {
            TokenString = tokenString;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
    }

    // Kept for the SDK's interfaces in src/Facebook/Unity; nothing in the game calls them.
    internal interface IFacebook
    {
    }

    internal interface IFacebookCallbackHandler
    {
    }

    public interface IAppInviteResult : IResult
    {
    }
}
