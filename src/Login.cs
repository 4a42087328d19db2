/*
 * Drives the login scene from launch until the village scene loads. It first fetches the
 * login-form translations, then chooses a Facebook, stored-credential or guest login from
 * PlayerPrefs, and sends every login or registration reply to OnLoginRequest. After a successful
 * reply, each callback issues the next ApiService request (languages, then startup data, then
 * guild data when the player has a guild) and advances the progress bar. LoginStatus is shared by
 * all steps and read in Update to pick the animated footer text, with 0 meaning idle. A failure at
 * any step hides the loading screen, shows the main view and opens an error dialog.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Spine.Unity;

/// <summary>
/// Manages login info
/// </summary>
public class Login : MonoBehaviour {
    
    #region UI_Components
    public GameObject mainView;
    public GameObject loadingScreen;
    public Image progressFill;
    public Text loadingFooterText;
    // Forms UI
    public RectTransform formsParent;
    public GameObject loginForm;
    public GameObject registerForm;
    public InputField txtEmail;
    public InputField txtPassword;
    public InputField txtEmailRegister;
    public InputField txtPasswordRegister;
    public InputField txtConfirmPasswordRegister;
    public GameObject btnRegister;
    public GameObject btnLogin;
    public GameObject loginFacebookContainer;
    public GameObject loginFacebookButton;
    public GameObject registerFacebookContainer;
    public GameObject registerFacebookButton;
    public RectTransform footer;
    public GameObject footerLoginContainer;
    public GameObject footerRegisterContainer;
    public GameObject registrationAdvice;
    // Reset Password UI
    public GameObject resetPassParent;
    public InputField resetPassInput;
    #endregion

    /// <summary>
    /// Count of progress steps. Each completed request adds 1/4 to progressFill, so login,
    /// languages and startup bring the bar to 0.75 before the final step sets it to 1.
    /// </summary>
    private int numberOfRequests = 4;
    /// <summary>
    /// Phase read by Update: 1 logging in, 2 and 3 startup data, 4 and 5 languages, 6 loading the
    /// scene, 7 registering or creating a guest account, 8 guild data. Any value of 0 or below
    /// stops the footer animation.
    /// </summary>
    private int LoginStatus = 0;
    /// <summary>
    /// Seconds accumulated toward the 1.5-second dots cycle in Update.
    /// </summary>
    private float DotsTime = 0f;
    private string Dots = string.Empty;

    /// <summary>
    /// The ApiService on the same GameObject, fetched in Start. Every request and its callback go
    /// through it, so Start must run before any other method here.
    /// </summary>
    ApiService WEB;

    /// <summary>
    /// Credentials of the attempt in progress. On success OnLoginRequest saves them to PlayerPrefs,
    /// first replacing each with the reply's value when the reply has one.
    /// </summary>
    private string email, password;
    /// <summary>
    /// Footer texts, filled only once the login translations have arrived.
    /// </summary>
    private string translationLoadingLogging;
    private string translationLoadingRegistering;
    private string translationLoadingStaticData;
    private string translationLoadingGuildData;
    private string translationLoadingTranslations;
    private string translationLoadingLoadScene;

    /// <summary>
    /// When true, requests add config_file=1 and a VersionTooHigh reply no longer switches servers.
    /// Start sets it to false.
    /// </summary>
    private bool configIsPresent;
    
    /// <summary>
    /// Sets up state before any request. WEB must be assigned before GetLoginTranslations calls it,
    /// and player data is cleared so the session starts empty. The audio setting is applied only
    /// when the "audio" key exists, and any value other than 1 mutes the listener.
    /// </summary>
    void Start() {

        Application.targetFrameRate = 60;
        Application.runInBackground = false;
        WEB = GetComponent<ApiService>();
        ManageFacebookButtons();
        configIsPresent = false;
        StaticData.ClearPlayerData();
        GetLoginTranslations();
        if (PlayerPrefs.HasKey("audio")) {
            int access = PlayerPrefs.GetInt("audio");
            if (access == 1) {
                StaticData.playAudio = true;
                AudioListener.volume = 1.0f;
            } else {
                StaticData.playAudio = false;
                AudioListener.volume = 0.0f;
            }
        }
        NotificationManager.Init();
    }

    void ManageFacebookButtons() {
    }

    /// <summary>
    /// Gets the translations required for the login dynamic texts
    /// </summary>
    void GetLoginTranslations() {
        // First request of the scene. The loading screen stays up with an empty bar until
        // OnLoginTranslationsDone continues the flow.
        WEB.Call("translations/get_login_form_translations.json", null, OnLoginTranslationsDone, false);
        loadingScreen.SetActive(true);
        mainView.SetActive(false);
        progressFill.fillAmount = 0f;
    }

    void OnLoginTranslationsDone(string response) {
        // The reply is read as a JSON object. An "error" key ends the flow here and returns the
        // player to the main view.
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;
        if (dict.ContainsKey("error")) {
            loadingScreen.SetActive(false);
            mainView.SetActive(true);
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString());
            return;
        }
        
        Translations.UpdateDictionary(dict);
        // Passing true includes inactive components, so forms that are currently hidden also show
        // the new texts when opened.
        TranslateText[] textComps = GuiManager.gui.mainCanvas.GetComponentsInChildren<TranslateText>(true);
        for (int i = 0; i < textComps.Length; i++) {
            textComps[i].ReTranslate();
        }
        // Cached so Update can build the footer text every frame without translating again.
        translationLoadingLogging = Translations.Translate("login_loading_logging");
        translationLoadingRegistering = Translations.Translate("login_loading_registering");
        translationLoadingStaticData = Translations.Translate("login_loading_get_data");
        translationLoadingTranslations = Translations.Translate("login_loading_get_translations");
        translationLoadingGuildData = Translations.Translate("login_loading_get_kingdom");
        translationLoadingLoadScene = Translations.Translate("login_loading_load_village");
        
        // The login choice runs only after translations, so its dialogs and the footer already
        // have their texts.
        ContinueWithLogin();
    }

    /// <summary>
    /// Picks the login path in a fixed order: Facebook flag first, then stored credentials, then a
    /// guest account. first_start is created as 1 only when missing, and OnLoginRequest sets it to
    /// 0 after a success. A fresh install therefore takes the guest path, while a device that has
    /// logged in once uses saved credentials or the forms.
    /// </summary>
    void ContinueWithLogin() {
        if (!PlayerPrefs.HasKey("first_start")) {
            PlayerPrefs.SetInt("first_start", 1);
        }

        if (!PlayerPrefs.HasKey("api")) {
            // Written only when missing, so a value saved by ChangeServer is kept.
            PlayerPrefs.SetString("api", StaticData.API_URL);
        }

        progressFill.fillAmount = 0f;
        // First check's if the player previously logged with a facebook account
        if (PlayerPrefs.HasKey("facebook_logged") && PlayerPrefs.GetInt("facebook_logged") == 1) {
            FBLogin();
            return;
        }

        // Second we check if the player has logged at least once
        if (PlayerPrefs.GetInt("first_start") == 0) {
            // Here we check wether the player has stored credentials or not
            if (PlayerPrefs.HasKey("login_email") && PlayerPrefs.HasKey("login_password")) {
                // Logs in automatically with the saved credentials and skips the forms.
                LogIn(PlayerPrefs.GetString("login_email"), PlayerPrefs.GetString("login_password"));
                return;
            } else {
                // If not we present login/register forms
                loadingScreen.SetActive(false);
                // No stored credentials, so the login form is shown and the register form is
                // hidden.
                mainView.SetActive(true);
                loginForm.SetActive(true);
                registerForm.SetActive(false);
            }
        } else {
            // But if he's never logged in we get him a guest account

            mainView.SetActive(false);
            loadingScreen.SetActive(true);

            Dictionary<string, string> p = new Dictionary<string, string>();
            // The guest account is requested with the same device fields that login and register
            // send.
            p.Add("device_id", SystemInfo.deviceUniqueIdentifier);
            p.Add("device_os", "Android");
            p.Add("device_model", SystemInfo.deviceModel.ToString());
            p.Add("device_type", SystemInfo.deviceType.ToString());
            p.Add("device_name", SystemInfo.deviceName.ToString());
            if (configIsPresent) {
                p.Add("config_file", "1");
            }
            WEB.Call("api/guest.json", p, OnLoginRequest, true);
            // The guest request shows the registering text in the footer.
            LoginStatus = 7;
        }
    }

    #region facebook

    /// <summary>
    /// Callback of FB.Init. On success it asks for read permissions. On failure it shows an error
    /// and returns to the forms.
    /// </summary>
    void FacebookInitCallback() {
        if (FB.IsInitialized) {
            FB.ActivateApp();
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, FacebookLogCallback);
        } else { 
            Debug.Log("FB didn't initialize");
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("login_facebookInit_failed"));
            mainView.SetActive(true);
            loadingScreen.SetActive(false);
        }
    }
    
    /// <summary>
    /// Passed to FB.Init as the hide-Unity callback; it only logs.
    /// </summary>
    void FacebookOnHideUnity(bool isGameShown) {
        Debug.Log("Game should pause now: " + !isGameShown);
    }

    /// <summary>
    /// Starts the Facebook chain: Init, FacebookInitCallback, permission login, a Graph "me" query,
    /// GetFBDataDone, LogWithFacebook, and finally OnLoginRequest.
    /// </summary>
    public void FBLogin() {
        mainView.SetActive(false);
        loadingScreen.SetActive(true);
        FB.Init(FacebookInitCallback, FacebookOnHideUnity);
    }

    void FacebookLogCallback(ILoginResult result) {
        if (FB.IsLoggedIn) {
            // Asks the Graph API for the id, email and first name that LogWithFacebook sends on.
            FB.API("me?fields=id,email,first_name", HttpMethod.GET, GetFBDataDone);
        } else {
            Debug.Log("Failed to log with FB");
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("login_facebookInit_failed"));
            mainView.SetActive(true);
            loadingScreen.SetActive(false);
        }
    }

    void GetFBDataDone(IGraphResult result) {
        Dictionary<string, object> dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;

        if (!dict.ContainsKey("error")) {
            string id = dict["id"].ToString();
            string name = dict["first_name"].ToString();
            // A missing or null email is sent as an empty string.
            string email = dict.ContainsKey("email") && dict["email"] != null ? dict["email"].ToString() : string.Empty;
            LogWithFacebook(id, name, email);
        } else {
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("login_facebookInit_failed"));
            mainView.SetActive(true);
            loadingScreen.SetActive(false);
        }
    }

    void LogWithFacebook(string id, string fName, string email) {

        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("uid", id);
        p.Add("email", email);
        // Sends the current Facebook access token along with the profile data so the server can
        // check it.
        p.Add("token", AccessToken.CurrentAccessToken.TokenString);
        p.Add("name", fName);
        p.Add("device_id", SystemInfo.deviceUniqueIdentifier);
        p.Add("device_os", "Android");
        p.Add("device_model", SystemInfo.deviceModel.ToString());
        p.Add("device_type", SystemInfo.deviceType.ToString());
        p.Add("device_name", SystemInfo.deviceName.ToString());
        WEB.Call("api/facebook_login.json", p, OnLoginRequest, true);

        // The flag is set when the request is sent, before any reply. From then on
        // ContinueWithLogin goes straight to Facebook on every launch.
        PlayerPrefs.SetInt("facebook_logged", 1);
        LoginStatus = 1;
    }

    #endregion

    #region regularLogin

    /// <summary>
    /// Shared callback for the login, register, guest and Facebook replies. VersionTooLow opens a
    /// dialog whose button goes to the store page, leaving the loading screen up. VersionTooHigh,
    /// when configIsPresent is false, takes error_message as the new API URL and reloads the Login
    /// scene, which restarts the whole flow against that server. Any other error returns to the
    /// main view.
    /// </summary>
    void OnLoginRequest(string response) {
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;

        if (dict.ContainsKey("error")) {
            string errorText = dict["error"].ToString();
            if (errorText == "Exceptions::VersionTooLow") {
                GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("login_low_version_error"), GoToUpdateGame);
                return;
            } else if (errorText == "Exceptions::VersionTooHigh") {
                // When configIsPresent is true, VersionTooHigh falls through to the status checks
                // below.
                if (!configIsPresent) {
                    string newServerAddress = dict["error_message"].ToString();
                    StaticData.API_URL = newServerAddress;
                    SceneManager.LoadSceneAsync("Login");
                    return;
                }
            } else {
                loadingScreen.SetActive(false);
                mainView.SetActive(true);
                GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString());
                return;
            }
        }
        
        // A "status" of "1" means success.
        if (dict.ContainsKey("status") && dict["status"].ToString() == "1") {
            if (dict.ContainsKey("email")) {
                email = dict["email"].ToString();
            }

            if (dict.ContainsKey("password")) {
                password = dict["password"].ToString();
            }
            
            // Saved so the next launch can log in without the forms.
            PlayerPrefs.SetString("login_email", email);
            PlayerPrefs.SetString("login_password", password);

            // Marks the device as having logged in, which changes the path ContinueWithLogin takes
            // on later launches.
            PlayerPrefs.SetInt("first_start", 0);
            PlayerPrefs.Save();

            if (dict.ContainsKey("auth_token") && dict["auth_token"] != null) {
                StaticData.API_AuthToken = dict["auth_token"].ToString();
            }
            if (dict.ContainsKey("authenticity_token") && dict["authenticity_token"] != null) {
                StaticData.API_AuthenticityToken = dict["authenticity_token"].ToString();
            }

            // Next step is languages. The bar goes from 0 to 0.25.
            WEB.Call("language.json", null, OnLanguagesRequest, false);
            progressFill.fillAmount += 1f / numberOfRequests;
            LoginStatus = 4;
        } else if (dict.ContainsKey("status") && dict["status"].ToString() == "0") {
                GuiManager.gui.ShowErrorDialogWindow(dict["message"].ToString());
                LoginStatus = 0;
        } else{
            LoginStatus = 0;
        }
        // Only failures reset the screens. A success keeps the loading screen up for the following
        // requests.
        if (LoginStatus == 0) {
            loadingScreen.SetActive(false);
            mainView.SetActive(true);
        }
        
    }

    /// <summary>
    /// Parses the startup data into StaticData. A player with a nonzero guildId gets the guild
    /// fetched first (bar to 0.75). Otherwise the bar jumps to 1 and the Village scene loads.
    /// SceneLoadingTime records the real time when loading starts.
    /// </summary>
    void OnStaticDataRequest(string response) {
        LoginStatus = 3;
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;
        if (dict.ContainsKey("error")) {
            loadingScreen.SetActive(false);
            mainView.SetActive(true);
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString());
            return;
        }

        StaticData.ParseJsonData(dict);

        // guildId is read only after ParseJsonData has filled StaticData.Player.
        if (StaticData.Player.guildId != 0) {
            progressFill.fillAmount += 1f / numberOfRequests;
            LoginStatus = 8;
            WEB.Call(string.Format("guilds/{0}.json", StaticData.Player.guildId), null, OnGuildRequest);
        } else {
            progressFill.fillAmount = 1f;
            LoginStatus = 6;
            StaticData.SceneLoadingTime = Time.realtimeSinceStartup;
            
            SceneManager.LoadSceneAsync("Village");
        }
    }

    /// <summary>
    /// Merges the language reply into Translations and then requests startup data, moving the bar
    /// from 0.25 to 0.5.
    /// </summary>
    void OnLanguagesRequest(string response) {
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;
        if (dict.ContainsKey("error")) {
            loadingScreen.SetActive(false);
            mainView.SetActive(true);
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString());
            return;
        }
        LoginStatus = 5;
        Translations.UpdateDictionary(dict);
        WEB.Call("api/startup.json", null, OnStaticDataRequest);
        progressFill.fillAmount += 1f / numberOfRequests;
        LoginStatus = 2;
    }

    /// <summary>
    /// Last step of the chain. It stores the parsed guild in StaticData.MyGuild, fills the bar and
    /// loads the Village scene.
    /// </summary>
    void OnGuildRequest(string response) {
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;
        if (dict.ContainsKey("error")) {
            loadingScreen.SetActive(false);
            mainView.SetActive(true);
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString());
            return;
        }

        StaticData.MyGuild = StaticData.parseGuildData(dict);

        progressFill.fillAmount = 1f;
        LoginStatus = 6;
        StaticData.SceneLoadingTime = Time.realtimeSinceStartup;
        SceneManager.LoadSceneAsync("Village");
    }

    /// <summary>
    /// Updates the in-memory URL and the saved "api" key together.
    /// </summary>
    public void ChangeServer(string api_url) {
        StaticData.API_URL = api_url;
        PlayerPrefs.SetString("api", api_url);
    }

    #endregion

    /// <summary>
    /// Checks in order that the trimmed email is not empty, that a password is entered, that a
    /// confirmation is entered and that the two match. The first failing check shows fade-out text
    /// and stops. The email is sent untrimmed, so "  " is rejected but " a@b " is sent as typed.
    /// </summary>
    public void OnRegisterClicked() {
        string errorMessage = string.Empty;
        if (string.IsNullOrEmpty(txtEmailRegister.text.Trim())) {
            errorMessage = Translations.Translate("login_no_email");
        } else if (string.IsNullOrEmpty(txtPasswordRegister.text)) {
            errorMessage = Translations.Translate("login_no_password");
        } else if (string.IsNullOrEmpty(txtConfirmPasswordRegister.text)) {
            errorMessage = Translations.Translate("login_register_pass_noconfirm");
        } else if (txtPasswordRegister.text != txtConfirmPasswordRegister.text) {
            errorMessage = Translations.Translate("login_register_pass_missmatch");
        }
        if (!string.IsNullOrEmpty(errorMessage)) {
            GuiManager.gui.ShowFadeOutText(errorMessage, 2.5f, 2f, Screen.height / 2f);
            LoginStatus = 0;
            return;
        }
        // Kept so OnLoginRequest can store them if the reply returns no credentials.
        email = txtEmailRegister.text;
        password = txtPasswordRegister.text;

        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("player[email]", txtEmailRegister.text);
        p.Add("player[password]", txtPasswordRegister.text);
        p.Add("device_id", SystemInfo.deviceUniqueIdentifier);
        p.Add("device_os", "Android");
        p.Add("device_model", SystemInfo.deviceModel.ToString());
        p.Add("device_type", SystemInfo.deviceType.ToString());
        p.Add("device_name", SystemInfo.deviceName.ToString());
        if (configIsPresent) {
            p.Add("config_file", "1");
        }
		WEB.Call("api/register.json", p, OnLoginRequest, true);
        mainView.SetActive(false);
        loadingScreen.SetActive(true);
        LoginStatus = 7;
    }

    /// <summary>
    /// No validation here; empty fields are sent to the server as they are.
    /// </summary>
    public void OnLoginBtnClick () {
        LogIn(txtEmail.text, txtPassword.text);
    }

    /// <summary>
    /// Used both by the login button and by auto-login at startup. It switches to the loading
    /// screen while the request is pending.
    /// </summary>
    void LogIn(string login_email, string login_password) {
        email = login_email;
        password = login_password;
        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("player[email]", email);
        p.Add("player[password]", password);
        p.Add("device_id", SystemInfo.deviceUniqueIdentifier);
        p.Add("device_os", "Android");
        p.Add("device_model", SystemInfo.deviceModel.ToString());
        p.Add("device_type", SystemInfo.deviceType.ToString());
        p.Add("device_name", SystemInfo.deviceName.ToString());
        if (configIsPresent) {
            p.Add("config_file", "1");
        }
        WEB.Call("api/login.json", p, OnLoginRequest, true);
        mainView.SetActive(false);
        loadingScreen.SetActive(true);
        LoginStatus = 1;
    }

    /// <summary>
    /// Button callback of the VersionTooLow dialog; opens the store page.
    /// </summary>
    void GoToUpdateGame() {
        Application.OpenURL("market://details?id=com.prirovio.ragewar");
    }

    /// <summary>
    /// Accepts any non-empty text containing "@". For example "name" is rejected and "a@" is sent.
    /// The local email hides the field, so the stored credentials are left unchanged.
    /// </summary>
    public void OnForgottenPasswordClick() {
        string email = resetPassInput.text;
        string errorMessage = string.Empty;

        if (string.IsNullOrEmpty(email)) {
            errorMessage = Translations.Translate("login_no_email");
        } else if (!email.Contains("@")) {
            errorMessage = Translations.Translate("login_invalid_mail");
        }

        if (!string.IsNullOrEmpty(errorMessage)) {
            GuiManager.gui.ShowFadeOutText(errorMessage, 3f, 2f, Screen.height / 2f);
            return;
        }

        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("email", email);
        WEB.Call("players/forgotten/password.json", p, OnForgottenPasswordDone, true);
    }

    /// <summary>
    /// A "msg" key shows the text and closes the reset panel through OnBlackOverlayClick. A reply
    /// with neither "error" nor "msg" does nothing.
    /// </summary>
    void OnForgottenPasswordDone(string response) {
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;

        if (dict.ContainsKey("error")) {
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString());
            return;
        }

        if (dict.ContainsKey("msg")) {
            string successMessage = dict["msg"].ToString();
            GuiManager.gui.ShowFadeOutText(successMessage, 3f, 2f, Screen.height / 2);
            OnBlackOverlayClick();
        }
    }

    public void OnAnimationsBtnClick() {
        SceneManager.LoadSceneAsync("TestAnimations");
    }

    /// <summary>
    /// Shows one form and its footer and hides the other pair, so exactly one form is visible
    /// afterwards.
    /// </summary>
    public void SwapForms(bool isLogin) {
        
        if (isLogin) {
            loginForm.SetActive(true);
            registerForm.SetActive(false);
            footerLoginContainer.SetActive(true);
            footerRegisterContainer.SetActive(false);
        } else {
            loginForm.SetActive(false);
            registerForm.SetActive(true);
            footerLoginContainer.SetActive(false);
            footerRegisterContainer.SetActive(true);
        }
    }

    public void OpenPrivacyPolicy() {
        Application.OpenURL("http://prirovio.example/privacypolicy.html");
    }
    public void OpenTermsAndConditions() {
        Application.OpenURL("http://prirovio.example/termsandconditions.html");
    }

    /// <summary>
    /// Animates the footer while LoginStatus is positive. Dots change every half second and the
    /// cycle resets after 1.5 s. For example, DotsTime 0.7 gives " ..", and 1.6 resets to 0 and
    /// gives " .". Phase 6 shows its text without dots.
    /// </summary>
    void Update() {
        if (LoginStatus > 0) {
            DotsTime += Time.deltaTime;
            if (DotsTime < 0.5f) {
                Dots = " .";
            } else if (DotsTime < 1f) {
                Dots = " ..";
            } else if (DotsTime < 1.5f) {
                Dots = " ...";
            } else {
                DotsTime = 0f;
                Dots = " .";
            }
            switch (LoginStatus) {
                case 1:// login
                    loadingFooterText.text = translationLoadingLogging + Dots;
                    break;
                case 2:// static data request
                    loadingFooterText.text = translationLoadingStaticData + Dots;
                    break;
                case 3:// static data parsing
                    loadingFooterText.text = translationLoadingStaticData + Dots;
                    break;
                case 4:// translation request
                    loadingFooterText.text = translationLoadingTranslations + Dots;
                    break;
                case 5:// translation parsing
                    loadingFooterText.text = translationLoadingTranslations + Dots;
                    break;
                case 6:// load village
                    loadingFooterText.text = translationLoadingLoadScene;
                    break;
                case 7:
                    loadingFooterText.text = translationLoadingRegistering + Dots;
                    break;
                case 8:
                    loadingFooterText.text = translationLoadingGuildData + Dots;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Acts only while the main view is active. It picks the reset panel first, then the login
    /// form, then the register form.
    /// </summary>
    public void OnEnterClicked() {
        if (mainView.activeSelf) {
            if (resetPassParent.gameObject.activeSelf) {
                OnForgottenPasswordClick();
            } else if(loginForm.activeSelf) {
                OnLoginBtnClick();
            } else if(registerForm.activeSelf) {
                OnRegisterClicked();
            }
        }
    }

    /// <summary>
    /// Clears the reset input, plays the panel's scale-out and hides the black background. It does
    /// nothing while the panel is already hidden.
    /// </summary>
    public void OnBlackOverlayClick() {
        if (resetPassParent.gameObject.activeSelf) {
            resetPassInput.text = string.Empty;
            resetPassParent.GetComponent<ScaleOutScript>().StartScaleOut();
            GuiManager.gui.blackBackground.SetActive(false);
        }
    }
}
