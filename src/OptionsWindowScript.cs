/*
 * Runs the options window. PopulateWindow shows logout for registered players, or login and
 * register for guests, and sets the audio buttons from StaticData.playAudio. The password and
 * language sub-views scale in while mainView is hidden. Their server calls return JSON that is
 * parsed with MiniJSON, and any "error" value is shown in a dialog. A password change stores the
 * returned tokens. A language change fetches the new translations and switches to the Village
 * scene. Close first steps back from an open sub-view, and only closes the window from the main
 * view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class OptionsWindowScript : WindowScript
{
	public Text txtTitle;

	public GameObject mainView;
	public GameObject notificationsRow;
	public GameObject btnNotificationsOn, btnNotificationsOff;
	public GameObject btnAudioOn, btnAudioOff;
	public GameObject logoutButton;
	public GameObject loginButton;
	public GameObject registerButton;
	public GameObject fbLoginButton;

	//change password
	public ScaleInScript changePassScaleIn;
	public ScaleOutScript changePassScaleOut;
	public InputField inputCurrentPass;
	public InputField inputNewPass;
	public InputField inputConfirmPass;
	
	//change language
	public ScaleInScript changeLanguageScaleIn;
	public ScaleOutScript changeLanguageScaleOut;
	
	public override void PopulateWindow()
	{
		txtTitle.text = Translations.Translate("options_title");

		logoutButton.SetActive( false );
		loginButton.SetActive( false ); 
		registerButton.SetActive( false );
		// Nothing in this method turns the Facebook login button back on.
		fbLoginButton.SetActive( false );

		if(!StaticData.Player.isGuest)
		{
			logoutButton.SetActive( true );
		}
		else
		{
			loginButton.SetActive( true ); 
			registerButton.SetActive( true );
		}

		if(StaticData.playAudio)
		{
			btnAudioOn.SetActive(true);
			btnAudioOff.SetActive(false);
		}
		else
		{
			btnAudioOn.SetActive(false);
			btnAudioOff.SetActive(true);
		}
	}

	public override void OnOpenCallback()
	{
		// Also called after a successful password change to wipe the typed passwords.
		inputCurrentPass.text = string.Empty;
		inputNewPass.text = string.Empty;
		inputConfirmPass.text = string.Empty;
	}

	public void OpenChangePassword()
	{
		txtTitle.text = Translations.Translate("change_pass_title");
		
		mainView.SetActive( false );
		changePassScaleIn.StartScaleIn();
	}

	public void ChangePassword()
	{
		//error checking
		string errorMsg = string.Empty;
		
		// Checks run in order and only the first failure is reported. If both the current and new
		// fields are empty, only the missing-current message appears.
		if( string.IsNullOrEmpty(inputCurrentPass.text) )
		{
			errorMsg = Translations.Translate("options_password_change_nocurrent");
		}
		else if( string.IsNullOrEmpty(inputNewPass.text) )
		{
			errorMsg = Translations.Translate("options_password_change_nonew");
		}
		else if( string.IsNullOrEmpty(inputConfirmPass.text) )
		{
			errorMsg = Translations.Translate("options_password_change_noconfirm");
		}
		else if( inputNewPass.text != inputConfirmPass.text )
		{
			// The comparison is an exact, case-sensitive string match.
			errorMsg = Translations.Translate("options_password_change_missmatch");
		}
		
		//error?
		if(!string.IsNullOrEmpty(errorMsg))
		{
			GuiManager.gui.ShowFadeOutText(errorMsg, 2.5f, 2f, Screen.height/2f );
			return;
		}
		
		//go to server, ask to change credentials
		Dictionary<string, string> fields = new Dictionary<string, string>();
		fields.Add("current_password", inputCurrentPass.text);
		fields.Add("password", inputNewPass.text);
		fields.Add("password_confirmation", inputConfirmPass.text);
		
		ApiService.instance.Call("players/password/change.json", fields, ChangePasswordDone, true);
	}
	
	private void ChangePasswordDone(string response)
	{
		Dictionary<string, object> data = MiniJSON.Json.Deserialize( response ) as Dictionary<string, object>;
		
		//error?
		if(data.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			return;
		}

		// Each token is replaced only when the response carries a non-null value. Otherwise the
		// stored value stays.
		if(data.ContainsKey("auth_token") && data["auth_token"] != null)
		{
			StaticData.API_AuthToken = data["auth_token"].ToString();
		}

		if(data.ContainsKey("authenticity_token") && data["authenticity_token"] != null)
		{
			StaticData.API_AuthenticityToken = data["authenticity_token"].ToString();
		}
		
		//show message
		string successMsg = Translations.Translate("options_password_change_success");
		
		GuiManager.gui.ShowFadeOutText(successMsg, 2.5f, 2f, Screen.height/2f );

		// With the password sub-view open, Close returns to the main view rather than closing the
		// window. OnOpenCallback then clears the three fields.
		Close ();
		OnOpenCallback();
	}
	
	public void ToggleAudio(bool isOn)
	{
		if(isOn)
		{
			// Sets the runtime flag, persists "audio" as 1 or 0 and sets the global listener
			// volume. Ambient sound changes only when a VillageSounds instance exists.
			StaticData.playAudio = true;
			PlayerPrefs.SetInt("audio", 1);
			AudioListener.volume = 1;
			
			if(VillageSounds.instance != null)
			{
				VillageSounds.instance.StartVillageAmbient();
			}
		}
		else
		{
			StaticData.playAudio = false;
			PlayerPrefs.SetInt("audio", 0);
			AudioListener.volume = 0;

			if(VillageSounds.instance != null)
			{
				VillageSounds.instance.StopVillageAmbient();
			}
		}
		
		// Writes the preference to disk so the choice survives a restart.
		PlayerPrefs.Save();
	}


	public void OpenChangeLanguage()
	{
		txtTitle.text = Translations.Translate("options_change_language_title");
		
		mainView.SetActive( false );
		changeLanguageScaleIn.StartScaleIn();
	}

	public void ChangeLanguage(int id)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		
		fields.Add("language_id", id.ToString());
		
		ApiService.instance.Call("players/language/change.json", fields, ChangeLanguageDone, true);
	}
	
	private void ChangeLanguageDone(string response)
	{
		Dictionary<string, object> data = MiniJSON.Json.Deserialize( response ) as Dictionary<string, object>;
	
		//error?
		if(data.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			return;
		}

		// A successful change is followed by a second call that downloads the translations for the
		// new language.
		GetNewLanguage();
	}
	
	private void GetNewLanguage()
	{
		ApiService.instance.Call("language.json", null, GetNewLanguageDone, false);
	}
	
	private void GetNewLanguageDone(string response)
	{
		Dictionary<string, object> data = MiniJSON.Json.Deserialize( response ) as Dictionary<string, object>;
		
		//error?
		if(data.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			return;
		}
		
		Translations.UpdateDictionary(data);

		// Translations are updated before the scene switch, so the reloaded Village scene uses the
		// new strings.
		GuiManager.gui.SwitchScene("Village");
	}

	public void OpenLoginRegisterWindow( bool isLogin )
	{
		GuiManager.gui.OpenLoginRegisterWindow();

		// Depends on OpenLoginRegisterWindow making that window current right away. If
		// currentWindow is another type, the form is not swapped.
		LoginRegisterWindow loginRegisterWindow = GuiManager.gui.currentWindow as LoginRegisterWindow;

		if(loginRegisterWindow != null)
		{
			loginRegisterWindow.SwapForms( isLogin );
		}
	}

	public void OnSupportClick()
	{
		ApiService.instance.Call("feedback/url.json", null, OnSupportCallback, false);
	}

	private void OnSupportCallback( string response )
	{
		Dictionary<string, object> data = MiniJSON.Json.Deserialize( response ) as Dictionary<string, object>;
		
		//error?
		if(data.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			return;
		}

		// When the response has no feedback_url, nothing opens and the window stays up.
		if(data.ContainsKey("feedback_url"))
		{
			string url = data["feedback_url"].ToString();

			Application.OpenURL(url);
			Close();
		}
	}


	public void Close()
	{
		// The activeSelf state of the scale-in objects tells which sub-view is open. The password
		// view is checked first.
		if(changePassScaleIn.gameObject.activeSelf)
		{
			txtTitle.text = Translations.Translate("options_title");

			changePassScaleOut.StartScaleOut();
			mainView.SetActive( true );
		}
		else if(changeLanguageScaleIn.gameObject.activeSelf)
		{
			txtTitle.text = Translations.Translate("options_title");

			changeLanguageScaleOut.StartScaleOut();
			mainView.SetActive( true );
		}
		else
		{
			OnCloseClick();
		}
	}
	
	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
		{
			// Enter submits only while the password sub-view is showing and the main view is
			// hidden.
			if(changePassScaleIn.gameObject.activeSelf && !mainView.activeSelf)
			{
				ChangePassword();
			}
		}
	}
}
