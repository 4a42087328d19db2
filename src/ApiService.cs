/*
 * Sends HTTP GET and POST requests to StaticData.API_URL through Unity WWW coroutines, adding the
 * stored auth tokens and client_version to every parameter set. Call starts a request at once.
 * QueCall appends to a static FIFO that runs one request at a time: each completion runs the
 * head's callback, removes it and starts the next. A successful response's SET-COOKIE header
 * replaces StaticData.API_Cookie, which Call sends back as a Cookie header. A network error clears
 * the queue and shows an error dialog with OnConnectionLost, which switches to the Login scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Kern;

public class ApiQueRequest
{
    public string route;
    public Dictionary<string, string> vars;
    public Action<string> callback;
    public bool is_post;
}

public class ApiService : MonoBehaviour
{
    public static string defaultAvatarUrl = "http://static.game.example/player_avatar_01.png";
    /// <summary>
    /// When an enqueue brings the pending count to this value or more, a saving window is shown. It
    /// is hidden when the queue drains or is cancelled.
    /// </summary>
    public static int queLimit = 5;

    Dictionary<string, string> Headers;

    private static List<ApiQueRequest> QueRequests = new List<ApiQueRequest>();

    public static ApiService instance;
    public static Texture2D defaultAvatarTexture;

    void Awake()
    {
        instance = this;
    }

    public void QueCall(string Route, Dictionary<string, string> Vars, Action<string> Callback, bool isPost = false)
    {
        ApiQueRequest que = new ApiQueRequest();

        if(Vars == null)
        {
            Vars = new Dictionary<string, string>();
        }

        // A token is added only when it is set and the caller has not supplied its own value.
        if (!string.IsNullOrEmpty(StaticData.API_AuthenticityToken) && !Vars.ContainsKey("authenticity_token"))
        {
            Vars.Add("authenticity_token", StaticData.API_AuthenticityToken);
        }

        if (!string.IsNullOrEmpty(StaticData.API_AuthToken) && !Vars.ContainsKey("auth_token"))
        {
            Vars.Add("auth_token", StaticData.API_AuthToken);
        }

        // Add throws on a duplicate key. The caller's dictionary must not already hold
        // client_version, and that includes a dictionary reused from an earlier call, since this
        // method writes into it.
        Vars.Add("client_version", StaticData.API_ClientVersion);

        que.vars = Vars;
        que.route = Route;
        que.callback = Callback;
        que.is_post = isPost;

        QueRequests.Add(que);

        // A count of 1 means the queue was idle, so this request starts now. Otherwise the running
        // request's completion will reach it.
        if (QueRequests.Count == 1)
        {
            ProcessQue();
        }
        else if (QueRequests.Count >= queLimit)
        {
            GuiManager.gui.ShowLoadingWindow(Translations.Translate("global_saving_que"));
        }
    }

    public void QueCancel()
    {
        // A request already in flight still finishes. Its handler then finds the list empty, the
        // failed read of index 0 is caught and logged, and no callback runs.
        QueRequests.Clear();
        GuiManager.gui.HideLoadingWindow();
    }

    private void ProcessQue()
    {
        if (QueRequests.Count > 0)
        {
            if (QueRequests[0].is_post)
            {
                StartCoroutine(MakePostRequest(QueRequests[0].route, QueRequests[0].vars, OnQueRequestDone));
            }
            else
            {
                StartCoroutine(MakeGetRequest(QueRequests[0].route, QueRequests[0].vars, OnQueRequestDone));
            }
        }
        else
        {
            GuiManager.gui.HideLoadingWindow();
        }
    }

    private void OnQueRequestDone(string response)
    {
        // The head is removed after its callback returns, even when the callback throws.
        try
        {
            QueRequests[0].callback(response);
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }

        // Guards against the callback, or an earlier cancel, having emptied the queue.
        if (QueRequests.Count > 0)
        {
            QueRequests.RemoveAt(0);
        }

        ProcessQue();
    }

    public void Call(string Route, Dictionary<string, string> Vars, Action<string> Callback, bool isPost = false)
    {
        if(Vars == null)
        {
            Vars = new Dictionary<string, string>();
        }

        if (!string.IsNullOrEmpty(StaticData.API_AuthenticityToken) && !Vars.ContainsKey("authenticity_token"))
        {
            Vars.Add("authenticity_token", StaticData.API_AuthenticityToken);
        }

        if (!string.IsNullOrEmpty(StaticData.API_AuthToken) && !Vars.ContainsKey("auth_token"))
        {
            Vars.Add("auth_token", StaticData.API_AuthToken);
        }

        Vars.Add("client_version", StaticData.API_ClientVersion);

        // Headers is a shared field that is rebuilt only here, so queued requests started by
        // ProcessQue send whatever headers the last Call built.
        Headers = new Dictionary<string, string>();

        if (!string.IsNullOrEmpty(StaticData.API_Cookie))
        {
            Headers.Add("Cookie", StaticData.API_Cookie);
        }

        if(isPost)
        {
            StartCoroutine(MakePostRequest(Route, Vars, Callback));
        }
        else
        {
            StartCoroutine(MakeGetRequest(Route, Vars, Callback));
        }
    }

    IEnumerator MakePostRequest(string Route, Dictionary<string, string> Vars, Action<string> Callback)
    {
        WWWForm form = new WWWForm();

        foreach (KeyValuePair<string, string> post_arg in Vars)
        {
            if(post_arg.Value != null)
            {
                form.AddField(post_arg.Key, post_arg.Value);
            }
        }

        WWW www = new WWW(StaticData.API_URL + "/" + Route, form.data, Headers);

        yield return www;

        if (www.error == null)
        {
            // Only successful responses update the cookie, and an empty header leaves the previous
            // one in place.
            if (www.responseHeaders.ContainsKey("SET-COOKIE") && !string.IsNullOrEmpty(www.responseHeaders["SET-COOKIE"]))
			{
				StaticData.API_Cookie = www.responseHeaders["SET-COOKIE"];
			}

            if (Callback != null)
            {
                Callback(www.text);
            }
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);

            // On error the callback is never called, so a queued request never reaches
            // OnQueRequestDone. ShowConnectionLost empties the queue instead, which lets the next
            // QueCall start fresh.
            ShowConnectionLost();
        }
    }

    IEnumerator MakeGetRequest(string Route, Dictionary<string, string> Vars, Action<string> Callback)
    {
        string GetParams = string.Empty;

        foreach (KeyValuePair<string, string> var_arg in Vars)
        {
            if (!string.IsNullOrEmpty(var_arg.Key) && !string.IsNullOrEmpty(var_arg.Value))
            {
                // Keys and values are URL-escaped; empty keys or values are dropped.
                GetParams += WWW.EscapeURL(var_arg.Key) + "=" + WWW.EscapeURL(var_arg.Value) + "&";
            }
        }

        // Example: {a:"1", b:""} gives "a=1&" and then "a=1". A route that already holds "?", such
        // as "list?page=2", becomes "list?page=2&a=1". With no usable pairs the URL ends in a bare
        // "?" or "&".
        GetParams = GetParams.TrimEnd('&');

        string URL = StaticData.API_URL + "/" + Route + (Route.Contains("?") ? "&" : "?") + GetParams;

        WWW www = new WWW(URL, null, Headers);

        yield return www;

        if (www.error == null)
        {
            if (www.responseHeaders.ContainsKey("SET-COOKIE") && !string.IsNullOrEmpty(www.responseHeaders["SET-COOKIE"]))
			{
				StaticData.API_Cookie = www.responseHeaders["SET-COOKIE"];
			}
			
            if (Callback != null)
            {
                Callback(www.text);
            }
        }
        else
        {
            Debug.Log("WWW Error: " + www.error + " on URL: " + StaticData.API_URL + "/" + Route);
            ShowConnectionLost();
        }
    }

    void ShowConnectionLost()
    {
        QueRequests.Clear();

        string msg = Translations.Translate("global_connection_lost");

        // If Translate returns its own key, that is treated as a missing entry and replaced by an
        // English fallback.
        if (msg == "global_connection_lost")
        {
            msg = "Connection lost";
        }

        string ok = Translations.Translate("global_try_again");

        if (ok == "global_try_again")
        {
            ok = "Try again";
        }

        GuiManager.gui.ShowErrorDialogWindow(msg, OnConnectionLost, ok);
    }

    public void OnConnectionLost()
    {
        GuiManager.gui.SwitchScene("Login");
    }

    public void DownloadTexture(string url, Action<Texture2D, string> callback)
    {
        // An empty url starts nothing and the callback is never run. Any other value, including
        // null, is passed on.
        if (url != string.Empty)
        {
            StartCoroutine(GetTexture(url, callback));
        }
    }

    IEnumerator GetTexture(string url, Action<Texture2D, string> callback)
    {
        // The cached default avatar is returned without a network request.
        if (url == defaultAvatarUrl && defaultAvatarTexture != null)
        {
            callback(defaultAvatarTexture, string.Empty);
        }
        else
        {
            WWW www = new WWW(url);
            yield return www;
            if (www.error != null)
            {
                Debug.Log(string.Format("Unable to download texture from URL {0} with error {1}", url, www.error));
            }
            // The first download of the default avatar URL fills the cache checked above.
            if (url == defaultAvatarUrl && defaultAvatarTexture == null)
            {
                defaultAvatarTexture = www.texture;
            }
            // The callback runs after every download, with a null error on success.
            callback(www.texture, www.error);
        }
    }
}
