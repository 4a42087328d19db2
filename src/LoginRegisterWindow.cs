/*
 * Runs the sign-in window: email login, registration, login through the Facebook SDK, and password
 * reset, each sending form values through ApiService.instance.Call. Login, registration and
 * Facebook login all end in OnLoginRequest. On status "1" it saves the credentials to PlayerPrefs,
 * stores any auth tokens in StaticData and loads the Login scene. The Facebook path is a callback
 * chain: FBLogin initialises the SDK, FacebookInitCallback requests read permissions, and
 * FacebookLogCallback queries the profile. GetFBDataDone then offers the Facebook first name
 * before LogWithFacebook posts the profile. The email and password fields carry entered
 * credentials from the click handlers to OnLoginRequest.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginRegisterWindow : WindowScript {

    ///------------------------------------------------------------------------------------------- Vars

    #region Vars

    public Text title;
    public RectTransform formsParent;
    public GameObject loginForm, registerForm;

    public InputField txtEmail, txtPassword;
    public InputField txtEmailRegister, txtPasswordRegister, txtConfirmPasswordRegister;

    public GameObject btnRegister, btnLogin;
    public GameObject loginFacebookContainer, loginFacebookButton;
    public GameObject registerFacebookContainer, registerFacebookButton;

    public RectTransform footer;
    public GameObject footerLoginContainer, footerRegisterText;

    public GameObject registrationAdvice;

    /// <summary>
    /// Set from code rather than the inspector. When true, switching to the register form also
    /// shows the registration advice. Close resets it to false.
    /// </summary>
    [HideInInspector]
    public bool showRegisterAdvice;

    public GameObject resetPassParent;
    public InputField resetPassInput;

    /// <summary>
    /// Filled by OnLoginClick or OnRegisterClick. Either value may be overwritten by the server
    /// reply before OnLoginRequest saves them.
    /// </summary>
    string email, password;
    /// <summary>
    /// Profile values from the Graph API reply, kept for ChangePlayerName and LogWithFacebook.
    /// </summary>
    string fbId, fbFirstName, fbEmail;
    public Text progressMsg;

    #endregion // Vars

    ///------------------------------------------------------------------------------------------- Public

    #region MyRegion

    public void HideFacebookButton()
    {
    }

    /// <summary>
    /// Activates one form and the matching footer part and sets the title. Only the register branch
    /// may also show the registration advice.
    /// </summary>
    public void SwapForms(bool isLogin)
    {
        if (isLogin)
        {
            title.text = Translations.Translate("login_login");

            loginForm.SetActive(true);
            registerForm.SetActive(false);

            footerLoginContainer.SetActive(true);
            footerRegisterText.SetActive(false);
        }
        else
        {
            title.text = Translations.Translate("login_register");

            loginForm.SetActive(false);
            registerForm.SetActive(true);

            footerLoginContainer.SetActive(false);
            footerRegisterText.SetActive(true);

            if (showRegisterAdvice)
            {
                ShowRegistrationAdvice();
            }
        }
    }

    /// <summary>
    /// Hides the login button, shows the advice, and moves only the vertical anchors of the forms
    /// area, keeping its horizontal anchors.
    /// </summary>
    public void ShowRegistrationAdvice()
    {
        btnLogin.SetActive(false);
        registrationAdvice.SetActive(true);

        formsParent.anchorMin = new Vector2(formsParent.anchorMin.x, 0.051247183f);
        formsParent.anchorMax = new Vector2(formsParent.anchorMax.x, 0.7066481f);
    }

    /// Facebook login

    public void FBLogin()
    {
        FB.Init(FacebookInitCallback, FacebookOnHideUnity);
    }

    private void FacebookInitCallback()
    {
        // Runs after FB.Init. If the SDK reports it is initialised, it activates the app and asks
        // for profile, email and friends read permissions; otherwise it shows a translated error.
        if ( FB.IsInitialized )
        {
            FB.ActivateApp();

            List<string> permissions = new List<string>()
            {
                "public_profile", "email", "user_friends"
            };

            FB.LogInWithReadPermissions(permissions, FacebookLogCallback);
        }
        else
        {
            Debug.Log("FB didn't initialize");
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("login_facebookInit_failed"));
        }
    }

    private void FacebookOnHideUnity(bool isGameShown)
    {
        // Only logs; nothing is paused here.
        Debug.Log("Game should pause now: " + !isGameShown);
    }

    private void FacebookLogCallback( ILoginResult result )
    {
        // Success is judged by FB.IsLoggedIn rather than by the result argument. On success the
        // Graph API is asked for id, email and first name.
        if ( FB.IsLoggedIn )
        {
            FB.API("me?fields=id,email,first_name", HttpMethod.GET, GetFBDataDone);
        }
        else
        {
            Debug.Log("Failed to log with FB");
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("login_facebookInit_failed"));
        }
    }

    private void GetFBDataDone(IGraphResult result)
    {
        Dictionary<string, object> deserializedObject = MiniJSON.Json.Deserialize(result.RawResult) as Dictionary<string, object>;

        // A reply with an error key ends the flow with no message.
        if ( !deserializedObject.ContainsKey("error") )
        {
            fbId = deserializedObject["id"].ToString();
            fbFirstName = deserializedObject["first_name"].ToString();
            // The email may be absent or null, in which case an empty string is sent later by
            // LogWithFacebook.
            fbEmail = deserializedObject.ContainsKey("email") && deserializedObject["email"] != null ? deserializedObject["email"].ToString() : string.Empty;

            string msg = string.Format(Translations.Translate("login_facebook_name_change"), fbFirstName, StaticData.Player.name);

            // Offers the Facebook name in place of StaticData.Player.name, passing
            // ChangePlayerName and LogWithFacebook as the dialog's two callbacks.
            GuiManager.gui.ShowConfirmDialogWindow(msg, ChangePlayerName, LogWithFacebook);
        }
    }

    private void ChangePlayerName()
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        values.Add("user", fbFirstName);
        // The rename request is sent and the Facebook login starts immediately after, without
        // waiting for ChangePlayerNameDone, so both requests are in flight together.
        ApiService.instance.Call("players/user/change.json", values, ChangePlayerNameDone);

        LogWithFacebook();
    }

    private void ChangePlayerNameDone(string response)
    {
        Dictionary<string, object> deserializedObject = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

        // An error shows a dialog; otherwise the reply is parsed into StaticData and the header is
        // repopulated.
        if ( deserializedObject.ContainsKey("error") )
        {
            GuiManager.gui.ShowErrorDialogWindow(deserializedObject["error"].ToString());
        }
        else
        {
            StaticData.ParseJsonData(deserializedObject);

            HeaderManager.instance.Populate();
        }
    }

    private void LogWithFacebook()
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        // Needs fbId, fbFirstName and fbEmail from GetFBDataDone and a current access token.
        values.Add("uid", fbId);
        values.Add("email", fbEmail);
        values.Add("token", AccessToken.CurrentAccessToken.TokenString);
        values.Add("name", fbFirstName);

        values.Add("device_id", SystemInfo.deviceUniqueIdentifier);
        values.Add("device_os", "Android");
        values.Add("device_model", SystemInfo.deviceModel.ToString());
        values.Add("device_type", SystemInfo.deviceType.ToString());
        values.Add("device_name", SystemInfo.deviceName.ToString());

        ApiService.instance.Call("api/facebook_login.json", values, OnLoginRequest);

        // The facebook_logged preference is set as soon as the request is issued, before any reply
        // arrives.
        PlayerPrefs.SetInt("facebook_logged", 1);
    }

    /// Classic login

    public void OnLoginClick()
    {
        // The typed email and password are sent as they are, with no local checks, plus the same
        // device fields used by registration and Facebook login.
        email = txtEmail.text;
        password = txtPassword.text;

        Dictionary<string, string> values = new Dictionary<string, string>();
        values.Add("player[email]", email);
        values.Add("player[password]", password);

        values.Add("device_id", SystemInfo.deviceUniqueIdentifier);
        values.Add("device_os", "Android");
        values.Add("device_model", SystemInfo.deviceModel.ToString());
        values.Add("device_type", SystemInfo.deviceType.ToString());
        values.Add("device_name", SystemInfo.deviceName.ToString());

        ApiService.instance.Call("api/login.json", values, OnLoginRequest);
    }

    public void OnRegisterClick()
    {
        // validations
        string errorMsg = string.Empty;
        // Checks run in a fixed order and only the first failure is reported. For example, an
        // empty email with mismatched passwords gives just the no-email message.
        if (string.IsNullOrEmpty(txtEmailRegister.text))
        {
            errorMsg = Translations.Translate("login_no_email");
        }
        else if (string.IsNullOrEmpty(txtPasswordRegister.text))
        {
            errorMsg = Translations.Translate("login_no_password");
        }
        else if (string.IsNullOrEmpty(txtConfirmPasswordRegister.text))
        {
            errorMsg = Translations.Translate("login_register_pass_noconfirm");
        }
        else if (txtPasswordRegister.text != txtConfirmPasswordRegister.text)
        {
            errorMsg = Translations.Translate("login_register_pass_missmatch");
        }

        // A failure shows fading text and sends nothing.
        if (!string.IsNullOrEmpty(errorMsg))
        {
            GuiManager.gui.ShowFadeOutText(errorMsg, 2.5f, 2f, Screen.height / 2f);
            return;
        }

        // Kept so OnLoginRequest can save them when the server reply doesn't echo them back.
        email = txtEmailRegister.text;
        password = txtPasswordRegister.text;

        Dictionary<string, string> values = new Dictionary<string, string>();
        values.Add("player[email]", txtEmailRegister.text.ToString());
        values.Add("player[password]", txtPasswordRegister.text.ToString());

        values.Add("device_id", SystemInfo.deviceUniqueIdentifier);
        values.Add("device_os", "Android");
        values.Add("device_model", SystemInfo.deviceModel.ToString());
        values.Add("device_type", SystemInfo.deviceType.ToString());
        values.Add("device_name", SystemInfo.deviceName.ToString());

        ApiService.instance.Call("api/register.json", values, OnLoginRequest);
    }

    #endregion // Public

    ///------------------------------------------------------------------------------------------- Callbacks

    #region Callbacks

    private void OnLoginRequest(string result)
    {
        // An error key shows a dialog, success requires status "1", and any other reply does
        // nothing.
        Dictionary<string, object> deserializedObject = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
        // handle result
        if (deserializedObject.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(deserializedObject["error"].ToString());
        }
        else if (deserializedObject.ContainsKey("status") && deserializedObject["status"].ToString() == "1")
        {
            // success
            if (deserializedObject.ContainsKey("email"))
            {
                // Email and password from the reply take precedence over the typed ones. Both are
                // then written to PlayerPrefs with first_start set to 0.
                email = deserializedObject["email"].ToString();
            }

            if (deserializedObject.ContainsKey("password"))
            {
                password = deserializedObject["password"].ToString();
            }

            PlayerPrefs.SetString("login_email", email);
            PlayerPrefs.SetString("login_password", password);

            PlayerPrefs.SetInt("first_start", 0);

            PlayerPrefs.Save();
            
            // Set Auth Token
            if (deserializedObject.ContainsKey("auth_token") && deserializedObject["auth_token"] != null)
            {
                StaticData.API_AuthToken = deserializedObject["auth_token"].ToString();
            }

            // Set Authenticity Token
            if (deserializedObject.ContainsKey("authenticity_token") && deserializedObject["authenticity_token"] != null)
            {
                StaticData.API_AuthenticityToken = deserializedObject["authenticity_token"].ToString();
            }          

            // The Login scene is loaded after PlayerPrefs.Save, so the saved values are written
            // first.
            SceneManager.LoadSceneAsync("Login");
        }
    }

    #endregion // Callbacks

    ///------------------------------------------------------------------------------------------- Private

    #region Private

    public void Close()
    {
        // Clears the advice flag and closes through GuiManager when this is the current window. It
        // then calls CloseWindow in every case.
        showRegisterAdvice = false;
        if (GuiManager.gui.currentWindow == this)
        {
            GuiManager.gui.CloseActiveWindow();
        }
        this.CloseWindow();
    }

    public void OpenPrivacyPolicy()
    {
        Application.OpenURL("http://studio.example/privacypolicy.html");
    }

    public void OpenTermsAndConditions()
    {
        Application.OpenURL("http://studio.example/termsandconditions.html");
    }

    public void OnForgottenPasswordClick()
    {
        // Uses its own email local, not the field.
        string email = resetPassInput.text;

        string errorMsg = string.Empty;
        // Only emptiness and the presence of an @ are checked, so a value like a@b passes.
        if (string.IsNullOrEmpty(email))
        {
            errorMsg = Translations.Translate("login_no_email");
        }
        else if (!email.Contains("@"))
        {
            errorMsg = Translations.Translate("login_invalid_mail");
        }

        if (!string.IsNullOrEmpty(errorMsg))
        {
            GuiManager.gui.ShowFadeOutText(errorMsg, 3f, 2f, Screen.height / 2f);
            return;
        }

        Dictionary<string, string> values = new Dictionary<string, string>();
        values.Add("email", email);
        ApiService.instance.Call("players/forgotten/password.json", values, OnForgottenPasswordDone);
    }

    void OnForgottenPasswordDone(string response)
    {
        Dictionary<string, object> deserializedObject = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

        // An error reply shows a dialog. A msg reply is shown as fading text, the input is cleared
        // and the reset panel scales out. A reply with neither key changes nothing.
        if (deserializedObject.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(deserializedObject["error"].ToString());
            return;
        }

        if (deserializedObject.ContainsKey("msg"))
        {
            string msg = deserializedObject["msg"].ToString();
            GuiManager.gui.ShowFadeOutText(msg, 3f, 2f, Screen.height / 2);

            resetPassInput.text = string.Empty;
            resetPassParent.GetComponent<ScaleOutScript>().StartScaleOut();
        }
    }

    public void OnEnterClicked() {
        // Enter follows the visible form, checking the reset panel first, then login, then
        // register. If none is active, nothing happens.
        if(resetPassParent.gameObject.activeSelf) {
            OnForgottenPasswordClick();
        }else if(loginForm.activeSelf) {
            OnLoginClick();
        }else if(registerForm.activeSelf) {
            OnRegisterClick();
        }
    }

    public override void OnCloseFinishedCallback()
    {
        // When the close callback runs, the whole GameObject is destroyed, so a new instance is
        // needed to show the window again.
        Destroy(gameObject);
    }

    #endregion // Private
}
