/*
 * Runs a Facebook sign-in chain made of callbacks. FBLogin initializes the SDK, the init callback
 * asks for read permissions, and the login callback fetches the user's id, email and first name
 * from the Graph API. A dialog then offers to rename the player to the Facebook first name, and
 * both of its choices end in LogWithFacebook, which posts the Facebook identity and access token
 * to the game server. A successful reply stores the returned credentials in PlayerPrefs, puts the
 * auth tokens in StaticData and loads the Login scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using MiniJSON;
using UnityEngine.SceneManagement;

public class FacebookLoginScript : MonoBehaviour
{
	private string email;
	private string password;
	/// <summary>
	/// These fb fields are filled by GetFBDataDone and read later by ChangePlayerName and
	/// LogWithFacebook, so those two must only run after it.
	/// </summary>
	private string fbId;
	private string fbFirstName;
	private string fbEmail;

	public FacebookLoginScript() {}


	public void FBLogin()
	{
		Facebook.Unity.FB.Init(this.FacebookInitCallback, this.FacebookOnHideUnity, null);
	}


	private void FacebookInitCallback()
	{
		if (Facebook.Unity.FB.IsInitialized) {
			Facebook.Unity.FB.ActivateApp();
			var perms = new List<string>(){"public_profile", "email", "user_friends"};
			Facebook.Unity.FB.LogInWithReadPermissions(perms, this.FacebookLogCallback);
		} else {
			Debug.Log("FB didn't initialize");
		}
	}


	private void FacebookOnHideUnity(bool isGameShown)
	{
		Debug.Log("Game should pause now: " + !isGameShown);
	}


	private void FacebookLogCallback(ILoginResult result)
	{
		// The result argument is not read; success is judged from the SDK's global login state.
		if (Facebook.Unity.FB.IsLoggedIn) {
			Facebook.Unity.FB.API("me?fields=id,email,first_name", Facebook.Unity.HttpMethod.GET, this.GetFBDataDone, null);
		} else {
			Debug.Log("Failed to log with FB");
		}
	}


	private void GetFBDataDone(IGraphResult result)
	{
		Dictionary<string, object> data = Json.Deserialize(result.RawResult) as Dictionary<string, object>;

		if (data.ContainsKey("error")) {
			return;
		}

		fbId = data["id"].ToString();
		fbFirstName = data["first_name"].ToString();
		// The email field is optional: if it is missing or null, it becomes an empty string so the
		// server request still carries an email value.
		fbEmail = data.ContainsKey("email") && data["email"] != null ? data["email"].ToString() : string.Empty;

		// The translated format receives the Facebook first name as {0} and the current player
		// name as {1}.
		string text = string.Format(Translations.Translate("login_facebook_name_change"), fbFirstName, StaticData.Player.name);
		// ChangePlayerName is passed as the first action and LogWithFacebook as the second, so
		// both choices end in the server login.
		GuiManager.gui.ShowConfirmDialogWindow(text, this.ChangePlayerName, this.LogWithFacebook, "confirm_ok", "confirm_cancel");
	}


	private void ChangePlayerName()
	{
		var parameters = new Dictionary<string, string>(){{"user", fbFirstName}};
		ApiService.instance.Call("players/user/change.json", parameters, this.ChangePlayerNameDone, true);
		// The login request goes out right away, without waiting for the rename reply in
		// ChangePlayerNameDone.
		this.LogWithFacebook();
	}


	private void ChangePlayerNameDone(string response)
	{
		Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;

		if (data.ContainsKey("error")) {
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			return;
		}

		StaticData.ParseJsonData(data, true);
		HeaderManager.instance.Populate(true);
	}


	private void LogWithFacebook()
	{
		var parameters = new Dictionary<string, string>(){
			{"uid", fbId},
			{"email", fbEmail},
			{"token", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString},
			{"name", fbFirstName},
			{"device_id", SystemInfo.deviceUniqueIdentifier}
		};

		ApiService.instance.Call("api/facebook_login.json", parameters, this.OnLoginRequest, true);
		// The flag is set as soon as the request is sent, before any server reply arrives.
		PlayerPrefs.SetInt("facebook_logged", 1);
	}


	private void OnLoginRequest(string result)
	{
		Dictionary<string, object> data = Json.Deserialize(result) as Dictionary<string, object>;

		if (data.ContainsKey("error")) {
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			return;
		}

		// A reply with no error and no status of "1" does nothing, and no message is shown.
		if (data.ContainsKey("status") && data["status"].ToString() == "1") {
			if (data.ContainsKey("email")) {
				this.email = data["email"].ToString();
			}

			if (data.ContainsKey("password")) {
				this.password = data["password"].ToString();
			}

			// If the reply lacks email or password, the value the field already held is saved.
			PlayerPrefs.SetString("login_email", this.email);
			PlayerPrefs.SetString("login_password", this.password);
			PlayerPrefs.SetInt("first_start", 0);
			PlayerPrefs.Save();

			if (data.ContainsKey("auth_token") && data["auth_token"] != null) {
				StaticData.API_AuthToken = data["auth_token"].ToString();
			}

			if (data.ContainsKey("authenticity_token") && data["authenticity_token"] != null) {
				StaticData.API_AuthenticityToken = data["authenticity_token"].ToString();
			}

			SceneManager.LoadSceneAsync("Login");
		}
	}
}
