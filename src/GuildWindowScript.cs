/*
 * Runs the guild (kingdom) window: it loads the player, then either the player's own guild or the
 * landing screen, and moves between sub-screens (search, join preview, my guild with editing,
 * create, features, members) by switching GameObjects on and off. Server work goes through
 * ApiService.instance.Call with a callback per request; RequestGuildsCallback handles plain
 * search, advanced search and paging, and CreateGuildCallback handles both creating and editing.
 * The era, country and banner pickers are shared, and each sends its result to whichever of the
 * search, create or my-guild screens is active, checked in that order. Instance fields carry the
 * cached guild and member lists, the guild being viewed, the banner indices and a pending preview
 * guild across these calls.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each screen below is a child GameObject; only the active ones matter to the pickers, which route
/// their result by checking activeSelf.
/// </summary>
public class GuildWindowScript : WindowScript
{
	/// <summary>
	/// Not assigned in this class; GoToCreateGuild and OnCreateGuildClicked read its Workers and
	/// Wealth, so it must be set before the create screen opens.
	/// </summary>
	public static GameResources newGuildPrice;
	public static GameResources[] skillsPrices;

	public GameObject mainScreen;
	public GameObject loadingScreen;

	public GameObject searchKingdoms;
	public GameObject advancedSearchArea;
	public GameObject advancedSearchArrowUp;
	public GameObject advanceSearchArrowDown;
	public GuildsScrollManager guildsScrollManager;
	public GameObject loadingImage;
	public Text acceptMembersToggleText;
	public Toggle acceptMembersToggle;
	public Text currentValueMinKingdomMembersCount;
	public Text currentValueMaxKingdomMembersCount;
	public Text minSliderMaxValue;
	public Text maxSliderMinValue;
	public Slider minMembersCountSlider;
	public Slider maxMembersCountSlider;
	public InputField searchField;
	public GameObject nothingFoundText;
	public Image searchEraImage;
	public RawImage searchGuildCountryFlagChoosed;
	public Button searchGuildButton;

	public GameObject joinGuildScreen;
	public Text joinGuildScreenTitleText;
	public Text joinGuildScreenNameText;
	public Text joinGuildScreenDescriptionText;
	public TextureDownloader joinGuildLocationImageDownloader;
	public Image joinGuildEraImage;
	public Text joinGuildScreenRankingText;
	public GameObject joinGuildBannerParent;
	public Text joinGuildAcceptableText;
	public GameObject joinGuildJoinButton;
	public GameObject joinGuildMembersButton;

	public GameObject myGuildScreen;
	public Text myGuildScreenTitleText;
	public Text myGuildScreenDetailsBtnText;
	public Text myGuildScreenNameText;
	public Text myGuildScreenDescriptionText;
	public Text myGuildScreenRankingText;
	public Image myGuildEraImage;
	public TextureDownloader myGuildFlagDownloader;
	/// <summary>
	/// Country filter for advanced search; OnAdvancedSearchClicked fills it with the country whose
	/// code is "int" when it is still null, and OnSearchClicked reads its id.
	/// </summary>
	Country searchGuildCountryChoosed;
	/// <summary>
	/// True while the advanced search panel is open; OnSearchClicked uses it to choose between the
	/// filtered search endpoint and the plain name search.
	/// </summary>
	bool isUsingAdvancedsSearch;
	bool searchGuildAcceptMembers = true;
	/// <summary>
	/// Sent as min_members and max_members by advanced search; the slider handlers overwrite these
	/// defaults with whole numbers from 1 to 50.
	/// </summary>
	int searchMembersCountMin = 10000;
	int searchMembersCountMax = 100000;
	int searchEra = 1;
	public GameObject locationRowPrefab;
	public RectTransform chooseLocationParent;
	public GameObject chooseLocationWindow;
	public RawImage internationalCountryImage;
	public ScrollRect chooseCountryScroller;

	public Button createGuildButton;
	public Button createGuildWithGemsButton;
	public Text createGuildGemsText;
	public GameObject createGuildScreen;
	public InputField inputFieldCreateGuildName;
	public InputField inputFieldCreateGuildDescription;
	public GameObject createGuildFlagParent;
	public RawImage createGuildCountryFlagChoosed;
	public Image createEraSmallImage;
	int createGuildEra = 1;
	Country createGuildCountryChoosed;
	public Text createGuildPriceWealthText;
	public Text createGuildPriceWorkersText;
	public GameObject createGuildAcceptMembersTick;

	public GameObject normalUserParent;
	public GameObject superUserParent;
	public InputField editNameInputField;
	public InputField editDescriptionInputField;
	public Text superUserRankingText;
	public Button saveGuildButton;
	public Image editEraSmallImage;
	int editGuildEraChoosed = 1;
	public RawImage editGuildCountryFlagChoosed;
	public GameObject editGuildFlagParent;
	public GameObject editGuildFlagInfo;
	public TextureDownloader editGuildFlagDownloader;
	public GameObject editGuildAcceptMemeberTick;
	/// <summary>
	/// True when the player's guildRank is below 3; it decides whether GoToMyGuild shows the
	/// editable or the read-only layout and whether the accept-members tick can be toggled.
	/// </summary>
	bool canEditGuild;
	/// <summary>
	/// Working copies of the edited name and description; GoToMyGuild loads them from
	/// StaticData.MyGuild, and OnSaveKingdomChanges sends them and then empties them.
	/// </summary>
	string editedGuildName;
	string editedGuildDescription;
	Country editGuildCountryChoosed;
	/// <summary>
	/// Set only when saving from the close-confirm dialog, so that CreateGuildCallback closes the
	/// window instead of going back to the my-guild screen.
	/// </summary>
	bool unsavedChanges;

	public GameObject featuresScreen;
	public RawImage eventsButtonImage;
	public ScaleInScript[] featuresButtons;

	public GameObject membersScreen;
	public GuildMembersScrollManager membersScrollManager;
	[HideInInspector]
	public List<PlayerInfo> guildMembers;
	public ScrollerSnap scrollerSnap;
	public RectTransform playerMenu;
	public Text playerMenuNamelbl;
	/// <summary>
	/// Y scale given to the player menu's children; ShowPlayerMenu also multiplies the menu's y
	/// growth by it.
	/// </summary>
	int playerMenuScaleFactor = 1;
	/// <summary>
	/// Scale added per frame: starting at 0, the loop runs while x &lt;= 1, so x goes 0.15, 0.30 …
	/// 0.90, 1.05 and the menu is full size after 7 frames.
	/// </summary>
	float showPlayerMenuStep = 0.15f;
	/// <summary>
	/// Every fetched page of search results, gathered and re-sorted as a whole; null means nothing
	/// has been fetched, which makes OnSearchGuildScreenClicked request page one.
	/// </summary>
	List<Guild> guilds;
	/// <summary>
	/// Id of the guild shown on the join or my-guild screen, used by the membership request,
	/// ShowGuildMembers and BackToKingdomFeatures.
	/// </summary>
	int clickedGuildId;

	/// <summary>
	/// Seven UV rectangles, indexed by StaticData.MyGuild.ActiveEvent in OnKingdomFeaturesClicked;
	/// they are only built in the non-preview branch of PopulateWindow.
	/// </summary>
	Rect[] eventsButtonImageCoords;

	public ChooseBannerWindowScript bannerWindow;
	/// <summary>
	/// Banner choice: reset to 1 in PopulateWindow, loaded from MyGuild in GoToMyGuild, replaced by
	/// OnBannerConfirmed, and sent as flag_form, flag_symbol and flag_color on create and edit.
	/// </summary>
	int currentBannerFormIndex = 1;
	int currentBannerSymbolIndex = 1;
	int currentBannerColorsIndex = 1;

	public GameObject treasuryScreen;
	public GameObject skillsScreen;
	public GameObject eventsScreen;

	int clickedPlayerId;
	string clickedPlayerName;

	/// <summary>
	/// Set by the static OnPreviewGuildRequest; if it is not null when PopulateWindow runs, the
	/// window goes straight to the join screen for that guild.
	/// </summary>
	Guild previewGuild;

	/// <summary>
	/// Index of a window to reopen after this one closes; -1 means none. It also makes PopupClose
	/// close this window instead of going back to search.
	/// </summary>
	public static int windowNumItCameFrom = -1;

	public override void PopulateWindow ()
	{
		// Stays visible until OnPopulateCallback or OnGuildRequest hides it, or until the preview
		// branch below hides it.
		loadingScreen.SetActive (true);
		currentBannerFormIndex = 1;
		currentBannerSymbolIndex = 1;
		currentBannerColorsIndex = 1;
		// Wires paging and era snapping back into this window before any sub-screen can use them.
		guildsScrollManager.loadNextPageAction = new System.Action(LoadNextPageAction);
		scrollerSnap.CallbackMethod = new System.Action<int>(OnEraChoosed);
		scrollerSnap.SetScreen(1);
		mainScreen.SetActive(false);
		searchKingdoms.SetActive(false);
		joinGuildScreen.SetActive(false);
		myGuildScreen.SetActive(false);
		createGuildScreen.SetActive(false);
		featuresScreen.SetActive(false);
		membersScreen.SetActive(false);
		bannerWindow.Init ();
		// Preview mode: OnGuildClicked checks previewGuild to pick the join and back buttons, so
		// the field is cleared only after that call.
		if (previewGuild != null) {
			mainScreen.SetActive (false);
			loadingScreen.SetActive (false);
			joinGuildScreen.SetActive (true);
			OnGuildClicked (previewGuild);
			previewGuild = null;
		} else {
			
			eventsButtonImageCoords = new Rect[7];
			eventsButtonImageCoords [0] = new Rect (0.1875f, 0.547f, 0.1875f, 0.453f);
			eventsButtonImageCoords [1] = new Rect (0, 0.094f, 0.1875f, 0.453f);
			eventsButtonImageCoords [2] = new Rect (0.378f, 0.545f, 0.1875f, 0.453f);
			eventsButtonImageCoords [3] = new Rect (0.567f, 0.547f, 0.1875f, 0.453f);
			eventsButtonImageCoords [4] = new Rect (0.19f, 0.094f, 0.1875f, 0.453f);
			eventsButtonImageCoords [5] = new Rect (0.378f, 0.094f, 0.1875f, 0.453f);
			eventsButtonImageCoords [6] = new Rect (0, 0.543f, 0.1875f, 0.453f);
			
			// Starts the normal load chain: player data, then the player's guild if there is one
			// (OnPopulateCallback, then OnGuildRequest).
			ApiService.instance.Call ("my_player.json", null, new System.Action<string> (OnPopulateCallback), false);
		}
	}

	void OnPopulateCallback (string response)
	{
		// Refreshes StaticData.Player in place; a guildId of 0 means the player has no guild,
		// which leads to the main screen without a second request.
		StaticData.ParsePlayerInfo (MiniJSON.Json.Deserialize (response) as Dictionary<string, object>, StaticData.Player);
		if (StaticData.Player.guildId != 0) {
			ApiService.instance.Call (string.Format ("guilds/{0}.json", StaticData.Player.guildId), null, new System.Action<string> (OnGuildRequest), false);
		} else {
			GoToMainScreen ();
			loadingScreen.SetActive (false);
		}
		HeaderManager.instance.Populate (true);
	}

	void OnGuildRequest (string response)
	{
		loadingScreen.SetActive (false);
		// If parseGuildData gives null, the player is treated as having no guild and sees the main
		// screen.
		StaticData.MyGuild = StaticData.parseGuildData (MiniJSON.Json.Deserialize (response) as Dictionary<string, object>);
		if (StaticData.MyGuild != null) {
			// Ranks 0, 1 and 2 may edit; rank 3 and above get the read-only view. GoToMyGuild
			// recomputes the same flag.
			if (StaticData.Player.guildRank < 3) {
				canEditGuild = true;
			} else {
				canEditGuild = false;
			}
			GoToMyGuild ();
		} else {
			GoToMainScreen ();
		}
	}

	/// <summary>
	/// Shows the search screen; page one is requested only when no list is cached, so coming back
	/// keeps the earlier results until ClearScrollers resets them.
	/// </summary>
	public void OnSearchGuildScreenClicked ()
	{
		mainScreen.SetActive (false);
		joinGuildScreen.SetActive (false);
		searchKingdoms.SetActive (true);
		advancedSearchArea.SetActive (false);
		searchField.text = string.Empty;
		if (guilds == null) {
			loadingImage.SetActive (true);
			ApiService.instance.Call ("guilds.json", null, new System.Action<string> (RequestGuildsCallback), false);
		}
	}

	/// <summary>
	/// Hides every sub-screen and drops the cached guild and member lists, so the next search
	/// fetches from page one again.
	/// </summary>
	public void GoToMainScreen ()
	{
		mainScreen.SetActive (true);
		searchKingdoms.SetActive (false);
		createGuildScreen.SetActive (false);
		myGuildScreen.SetActive (false);
		joinGuildScreen.SetActive (false);
		featuresScreen.SetActive (false);
		membersScreen.SetActive (false);
		treasuryScreen.SetActive (false);
		skillsScreen.SetActive (false);
		eventsScreen.SetActive (false);

		ClearScrollers ();
	}

	public override void OnCloseCallback ()
	{		
		StartCoroutine (ClearOpenedScreens ());
	}

	/// <summary>
	/// Waits until the closing animation has shrunk the window's x scale to 0.01 or below, then
	/// hides the feature screens, clears the lists and reopens the window it came from, if any.
	/// </summary>
	IEnumerator ClearOpenedScreens ()
	{
		while (rectTransform.localScale.x > 0.01f) {
			yield return new WaitForEndOfFrame ();
		}
		if (treasuryScreen.activeSelf) {
			treasuryScreen.SetActive (false);
		}
		if (skillsScreen.activeSelf) {
			skillsScreen.SetActive (false);
		}
		if (eventsScreen.activeSelf) {
			eventsScreen.SetActive (false);
		}
		ClearScrollers ();
		// The stored index is reset after use, so the window it came from is reopened only once.
		if (windowNumItCameFrom != -1) {
			GuiManager.gui.OpenWindow (windowNumItCameFrom);
			windowNumItCameFrom = -1;
		}
	}
		
	/// <summary>
	/// Puts both scrollers back to an empty state and resets paging to page 1; guilds is set to
	/// null, not just emptied, because null is what triggers a new fetch.
	/// </summary>
	public void ClearScrollers ()
	{
		guildsScrollManager.ClearScroller ();
		guildsScrollManager.guilds.Clear ();
		guildsScrollManager.currentPage = 1;
		if (guilds != null) {
			guilds.Clear ();
			guilds = null;
		}
		membersScrollManager.ClearScroller ();
		membersScrollManager.guildMembers.Clear ();
		if (guildMembers != null) {
			guildMembers.Clear ();
			guildMembers = null;
		}
	}

	public void OnMainScreenHomeClicked ()
	{
		ClearScrollers ();
		GuiManager.gui.CloseActiveWindow (false);
	}

	void RequestGuildsCallback (string response)
	{
		
		// If the advanced panel is still open, calling the toggle closes it (the flag flips to
		// false), so the list scroller shows the results again.
		if (isUsingAdvancedsSearch) {
			OnAdvancedSearchClicked ();
		}
		if (nothingFoundText.activeSelf)
		{
			nothingFoundText.SetActive (false);
		}
		Dictionary<string, object> jsonData = MiniJSON.Json.Deserialize (response) as Dictionary<string, object>;

		if (jsonData.ContainsKey ("total_pages")) {
			// A value that does not parse leaves totalPages at 0, since TryParse writes 0 to its
			// out argument when it fails.
			int.TryParse (jsonData ["total_pages"].ToString (), out guildsScrollManager.totalPages);
		}

		// With no "guilds" key the cached list is left as it is and the loading image stays on.
		if (jsonData.ContainsKey ("guilds")) {
			if (guilds == null) {
				guilds = new List<Guild> ();
			}

			List<object> jsonKingdomsArray = jsonData ["guilds"] as List<object>;
			for (int i = 0; i < jsonKingdomsArray.Count; i++) {
				Dictionary<string, object> guildData = jsonKingdomsArray [i] as Dictionary<string, object>;
				Guild myGuild = StaticData.parseGuildData (guildData);

				if (guildData.ContainsKey ("sort_order")) {
					// Offsets the server's per-page order by 60 per earlier page: sort_order 5 on
					// page 3 becomes 5 + 60 × 2 = 125, so later pages sort after earlier ones when
					// ranks are equal.
					myGuild.sortIndex = int.Parse (guildData ["sort_order"].ToString ());
					myGuild.sortIndex += 60 * (guildsScrollManager.currentPage - 1);
				}

				guilds.Add (myGuild);
			}

			// Sorts by rankPosition, then by sortIndex when ranks are equal; the whole list
			// gathered so far is sorted again and handed back to the scroller on every page.
			guilds.Sort (delegate(Guild a, Guild b) {
				int result = a.rankPosition.CompareTo (b.rankPosition);
				if (result != 0) {
					return result; 
				} else {
					return a.sortIndex.CompareTo (b.sortIndex);
				}
			});

			guildsScrollManager.guilds = guilds;
			guildsScrollManager.PopulateScroll ();
			loadingImage.SetActive (false);
		}
		// Covers both a response with no guilds key on a first fetch (list still null) and an
		// empty result.
		if (guilds == null || guilds.Count == 0) {
			nothingFoundText.SetActive (true);
		}
	}

	/// <summary>
	/// Paging resends the plain search text, if any, with the scroller's currentPage; the advanced
	/// filters are not included here.
	/// </summary>
	void LoadNextPageAction ()
	{
		loadingImage.SetActive (true);
		Dictionary<string, string> apiData = new Dictionary<string, string> ();
		apiData.Add ("page", guildsScrollManager.currentPage.ToString ());
		if (searchField.text != string.Empty) {
			apiData.Add ("search", searchField.text);
		}
		ApiService.instance.Call ("guilds.json", apiData, new System.Action<string> (RequestGuildsCallback), false);
	}

	/// <summary>
	/// Each call flips the panel, hides or shows the result list and the name field, and greys out
	/// the plain search button while the panel is open.
	/// </summary>
	public void OnAdvancedSearchClicked ()
	{
		advancedSearchArea.SetActive (!advancedSearchArea.activeSelf);
		advancedSearchArrowUp.SetActive (advancedSearchArea.activeSelf);
		advanceSearchArrowDown.SetActive (!advancedSearchArea.activeSelf);
		guildsScrollManager.gameObject.SetActive (!advancedSearchArea.activeSelf);
		searchField.interactable = !advancedSearchArea.activeSelf;
		isUsingAdvancedsSearch = !isUsingAdvancedsSearch;
		searchGuildButton.interactable = !isUsingAdvancedsSearch;
		// Both sliders go back to the range 1–50, with min at 1 and max at 50, every time the
		// panel is toggled.
		minMembersCountSlider.minValue = 1;
		minMembersCountSlider.maxValue = 50;
		maxMembersCountSlider.minValue = 1;
		maxMembersCountSlider.maxValue = 50;
		minMembersCountSlider.value = 1;
		maxMembersCountSlider.value = 50;
		if (isUsingAdvancedsSearch) {
			GuiManager.gui.SetToGrayscale (searchGuildButton.gameObject, true);
			// Falls back to the country with code "int" (compared in lower case) when no country
			// has been picked yet.
			if (searchGuildCountryChoosed == null) {
				searchGuildCountryChoosed = StaticData.Countries.Find (delegate(Country c) {
					return c.code.ToLower () == "int";
				});
			}
		} else {
			GuiManager.gui.RemoveGrayscale (searchGuildButton.gameObject, true);
		}
		if (nothingFoundText.activeSelf)
		{
			nothingFoundText.SetActive (false);
		}
	}

	/// <summary>
	/// Era numbers 1–7 map to translation keys ending _0 to _6, one lower than the era; any other
	/// value gives an empty string.
	/// </summary>
	public static string EraToString (int era)
	{
		switch (era) {
		case 1:
			return Translations.Translate ("guild_search_era_0");
		case 2:
			return Translations.Translate ("guild_search_era_1");
		case 3:
			return Translations.Translate ("guild_search_era_2");
		case 4:
			return Translations.Translate ("guild_search_era_3");
		case 5:
			return Translations.Translate ("guild_search_era_4");
		case 6:
			return Translations.Translate ("guild_search_era_5");
		case 7:
			return Translations.Translate ("guild_search_era_6");
		default:
			return string.Empty;
		}
	}

	int currentEraChoosed;
	int lastChoosedEra;


	/// <summary>
	/// Only records the era the snap scroller is showing; nothing changes until OnConfirmChoosedEra
	/// commits it.
	/// </summary>
	public void OnEraChoosed (int eraIndex)
	{
		currentEraChoosed = eraIndex;
	}

	/// <summary>
	/// Commits the pending era to whichever screen is active: search first, then create, then my
	/// guild.
	/// </summary>
	public void OnConfirmChoosedEra ()
	{
		lastChoosedEra = currentEraChoosed;
		if (searchKingdoms.activeSelf) {
			searchEra = lastChoosedEra;
			searchEraImage.sprite = EraImages.GetSmallAge (lastChoosedEra);
		} else if (createGuildScreen.activeSelf) {
			createGuildEra = lastChoosedEra;
			createEraSmallImage.sprite = EraImages.GetSmallAge (lastChoosedEra);
		} else if (myGuildScreen.activeSelf) {
			editGuildEraChoosed = lastChoosedEra;
			editEraSmallImage.sprite = EraImages.GetSmallAge (lastChoosedEra);
			// Enables save only when the era differs from the stored requirement; picking the
			// stored era again does not disable it.
			if (editGuildEraChoosed != StaticData.MyGuild.newMemberAgeRequirement) {
				GuiManager.gui.RemoveGrayscale (saveGuildButton.gameObject, true);
				saveGuildButton.interactable = true;
			}
		}
	}

	/// <summary>
	/// On the first open the picker starts at the player's own ageId; after that it starts at the
	/// last confirmed era.
	/// </summary>
	public void OnOpenChooseEraWindow ()
	{
		if (lastChoosedEra == 0) {
			lastChoosedEra = StaticData.Player.ageId;
		}
		scrollerSnap.SetScreen (lastChoosedEra);
	}

	public void OnAcceptMembersValueChange (bool newValue)
	{
		// newValue is ignored and the toggle is read directly; the stored filter is the inverse of
		// isOn, so a switched-on toggle searches for guilds that do not accept members.
		searchGuildAcceptMembers = !acceptMembersToggle.isOn;
		acceptMembersToggleText.text = Translations.Translate (searchGuildAcceptMembers ? "guild_search_acceptmembers_yes" : "guild_search_acceptmembers_no");
	}

	/// <summary>
	/// Raises the max slider's lower bound to the new minimum: min set to 20 makes the max slider's
	/// range 20–50. The max handler below lowers the min slider's upper bound the same way.
	/// </summary>
	public void OnKingdomMinMembersCountSliderValueChange (float newValue)
	{
		searchMembersCountMin = (int)newValue;
		currentValueMinKingdomMembersCount.text = newValue.ToString ();
		maxSliderMinValue.text = ((int)newValue).ToString ();
		maxMembersCountSlider.minValue = (int)newValue;
	}

	public void OnKingdomMaxMembersCountSliderValueChange (float newValue)
	{
		searchMembersCountMax = (int)newValue;
		currentValueMaxKingdomMembersCount.text = newValue.ToString ();
		minSliderMaxValue.text = ((int)newValue).ToString ();
		minMembersCountSlider.maxValue = (int)newValue;
	}

	public void OnSearchClicked ()
	{
		// Clears the cached lists first, so the results replace the earlier list instead of being
		// added to it.
		ClearScrollers ();
		if (isUsingAdvancedsSearch) {
			Dictionary<string, string> apiData = new Dictionary<string, string> ();
			apiData.Add ("country_id", searchGuildCountryChoosed.id.ToString ());
			// bool.ToString gives "True" or "False", lowered here to "true" or "false".
			apiData.Add ("accept_new_members", searchGuildAcceptMembers.ToString ().ToLower ());
			apiData.Add ("new_member_age_req", searchEra.ToString ());
			apiData.Add ("min_members", searchMembersCountMin.ToString ());
			apiData.Add ("max_members", searchMembersCountMax.ToString ());

			ApiService.instance.Call ("guilds/search.json", apiData, new System.Action<string> (RequestGuildsCallback), false);
		} else {
			string searchKey = searchField.text.Trim ();
			// Rejects a search key of 1 or 2 characters after trimming; an empty key goes through.
			if (searchKey.Length > 0 && searchKey.Length < 3) {
				GuiManager.gui.ShowErrorDialogWindow (Translations.Translate ("rankingwindow_search_min_char"), null, "error_ok");
				return;
			}
			// The empty string is still sent, which asks for an unfiltered list.
			Dictionary<string, string> apiData = new Dictionary<string, string> ();
			apiData.Add ("search", searchKey);

			ApiService.instance.Call ("guilds.json", apiData, new System.Action<string> (RequestGuildsCallback), false);
		}
	}

	/// <summary>
	/// Fills the join screen from a guild object; it is used for clicks in the search list, for
	/// PopulateJoinGuild and for preview mode.
	/// </summary>
	public void OnGuildClicked (Guild guild)
	{
		joinGuildScreen.SetActive (true);
		searchKingdoms.SetActive (false);
		joinGuildScreenTitleText.text = guild.name;
		joinGuildScreenNameText.text = guild.name;
		joinGuildScreenDescriptionText.text = guild.description;
		joinGuildEraImage.sprite = EraImages.GetSmallAge (guild.newMemberAgeRequirement);
		// The ranking text gets two leading spaces, the same as the ranking texts in GoToMyGuild.
		joinGuildScreenRankingText.text = "  " + StaticData.NumberFormat (guild.guildRanking, true);
		KingdomBannerManager.PopulateKingdomBanner (joinGuildBannerParent, guild.bannerFormIndex, guild.bannerSymbolIndex, guild.bannerColorIndex);

		Country guildCountry = StaticData.Countries.Find (delegate (Country c) {
			return c.id == guild.country_id;
		});

		// If no country matches country_id, the flag downloader is not called and shows whatever
		// it last held.
		if (guildCountry != null) {
			joinGuildLocationImageDownloader.Populate (guildCountry.flagUrl, true);
		}


		if (guild.acceptNewMembers) {
			joinGuildAcceptableText.text = Translations.Translate ("guild_search_acceptmembers");
		} else {
			joinGuildAcceptableText.text = Translations.Translate ("guild_search_doesntacceptmembers");
		}
		clickedGuildId = guild.id;

		// In preview mode there is no search screen to go back to, so back is hidden, and join is
		// shown only to players who have no guild.
		if (previewGuild != null) {

			if (StaticData.MyGuild == null) {
				joinGuildJoinButton.SetActive (true);
			} else {
				joinGuildJoinButton.SetActive (false);
			}
			joinGuildScreen.transform.FindChild ("btnBack").gameObject.SetActive (false);
			joinGuildScreen.transform.FindChild ("btnClose").gameObject.SetActive (true);
		} else {
			joinGuildJoinButton.SetActive (true);
			joinGuildScreen.transform.FindChild ("btnBack").gameObject.SetActive (true);
			joinGuildScreen.transform.FindChild ("btnClose").gameObject.SetActive (true);
		}

	}

	/// <summary>
	/// Turns a raw guild response into the join screen; a response with an "error" key shows that
	/// message instead and leaves the screen as it was.
	/// </summary>
	public void PopulateJoinGuild (string response)
	{
		Dictionary<string, object> guildData = MiniJSON.Json.Deserialize (response) as Dictionary<string, object>;
		if (guildData.ContainsKey ("error")) {
			GuiManager.gui.ShowErrorDialogWindow (guildData ["error"].ToString (), null, "error_ok");
			return;
		}
		Guild guild = StaticData.parseGuildData (guildData);
		OnGuildClicked (guild);
	}

	public void OnRequestGuildMembershipClicked ()
	{
		if (WindowsSounds.instance) {
			WindowsSounds.instance.Play (WindowsSounds.instance.KingdomJoin);
		}
		// clickedGuildId was set by OnGuildClicked, so this asks to join the guild currently on
		// the join screen.
		ApiService.instance.Call (string.Format ("guilds/request_membership/{0}.json", clickedGuildId), null, new System.Action<string> (RequestGuildMembershipCallback), false);
	}

	void RequestGuildMembershipCallback (string response)
	{
		// The response is not read; the "request sent" dialog appears for any reply, and
		// PopupClose runs when it is dismissed.
		GuiManager.gui.ShowErrorDialogWindow (Translations.Translate ("guild_join_request_sent"), PopupClose, "error_ok");
	}

	/// <summary>
	/// When the window was opened from another window it closes; otherwise the player goes back to
	/// the search screen.
	/// </summary>
	void PopupClose ()
	{
		GuiManager.gui.ErrorDialogWindow.gameObject.SetActive (false);
		if (windowNumItCameFrom != -1) {
			OnMainScreenHomeClicked ();
		} else {
			OnSearchGuildScreenClicked ();
		}
	}

	public void GoToMyGuild ()
	{
		Country guildCountry = StaticData.Countries.Find (delegate (Country c) {
			return c.id == StaticData.MyGuild.country_id;
		});

		// Falls back to the first country in StaticData.Countries when the guild's country_id has
		// no match.
		if (guildCountry == null) {
			guildCountry = StaticData.Countries [0];
		}

		if (StaticData.Player.guildRank < 3) {
			canEditGuild = true;
		} else {
			canEditGuild = false;
		}
		searchKingdoms.SetActive (false);
		mainScreen.SetActive (false);
		myGuildScreen.SetActive (true);
		membersScreen.SetActive (false);
		featuresScreen.SetActive (false);
		createGuildScreen.SetActive (false);
		myGuildScreenTitleText.text = StaticData.MyGuild.name;
		myGuildScreenNameText.text = StaticData.MyGuild.name;
		myGuildScreenDescriptionText.text = StaticData.MyGuild.description;
		myGuildEraImage.sprite = EraImages.GetSmallAge (StaticData.MyGuild.newMemberAgeRequirement);
		myGuildScreenRankingText.text = "  " + StaticData.NumberFormat (StaticData.MyGuild.guildRanking, true);
		// Resets every edit field to the stored guild values and greys out save, so save only
		// becomes active after a change.
		editedGuildName = StaticData.MyGuild.name;
		editedGuildDescription = StaticData.MyGuild.description;
		editNameInputField.text = StaticData.MyGuild.name;
		editDescriptionInputField.text = StaticData.MyGuild.description;
		editEraSmallImage.sprite = EraImages.GetSmallAge (StaticData.MyGuild.newMemberAgeRequirement);
		editGuildEraChoosed = StaticData.MyGuild.newMemberAgeRequirement;
		superUserRankingText.text = "  " + StaticData.NumberFormat (StaticData.MyGuild.guildRanking, true);
		saveGuildButton.interactable = false;
		GuiManager.gui.SetToGrayscale (saveGuildButton.gameObject, true);

		// Loads the guild's banner into the shared indices, so the banner picker starts from it
		// and an edit without banner changes sends it back unchanged.
		currentBannerFormIndex = StaticData.MyGuild.bannerFormIndex;
		currentBannerSymbolIndex = StaticData.MyGuild.bannerSymbolIndex;
		currentBannerColorsIndex = StaticData.MyGuild.bannerColorIndex;

		// Editors get the editable layout with a clickable flag; other members get the read-only
		// layout, and the flag button and its state manager are turned off.
		if (canEditGuild) {
			normalUserParent.SetActive (false);
			superUserParent.SetActive (true);
			editGuildFlagParent.GetComponent<Button> ().enabled = true;
			editGuildFlagParent.GetComponent<ButtonStateManager> ().enabled = true;
			editGuildFlagInfo.SetActive (true);
			editGuildFlagDownloader.Populate (guildCountry.flagUrl, true);
			myGuildScreenDetailsBtnText.text = Translations.Translate ("guild_create_enter_details");
		} else {
			normalUserParent.SetActive (true);
			superUserParent.SetActive (false);
			editGuildFlagParent.GetComponent<Button> ().enabled = false;
			editGuildFlagParent.GetComponent<ButtonStateManager> ().enabled = false;
			editGuildFlagInfo.SetActive (false);
			myGuildFlagDownloader.Populate (guildCountry.flagUrl, true);
			myGuildScreenDetailsBtnText.text = Translations.Translate ("guild_join_show_details");
		}

		KingdomBannerManager.PopulateKingdomBanner (editGuildFlagParent, StaticData.MyGuild.bannerFormIndex, StaticData.MyGuild.bannerSymbolIndex, StaticData.MyGuild.bannerColorIndex);
		editNameInputField.gameObject.SetActive (false);
		editDescriptionInputField.gameObject.SetActive (false);
		myGuildScreenNameText.gameObject.SetActive (true);
		myGuildScreenDescriptionText.gameObject.SetActive (true);
		// Points member lookups and BackToKingdomFeatures at the player's own guild.
		clickedGuildId = StaticData.MyGuild.id;
		if (playerMenu.gameObject.activeSelf) {
			playerMenu.gameObject.SetActive (false);
		}
		editGuildAcceptMemeberTick.SetActive (StaticData.MyGuild.acceptNewMembers);

	}

	/// <summary>
	/// Resets the create form: empty name and description (which greys out the create button
	/// through OnCreateGuildNameValueChange) and the country with code "int".
	/// </summary>
	public void GoToCreateGuild ()
	{
		mainScreen.SetActive (false);
		searchKingdoms.SetActive (false);
		myGuildScreen.SetActive (false);
		createGuildScreen.SetActive (true);
		inputFieldCreateGuildName.text = string.Empty;
		inputFieldCreateGuildDescription.text = string.Empty;
		OnCreateGuildNameValueChange ();
		// Sets only the pending era to 1; createGuildEra keeps its value until OnConfirmChoosedEra
		// runs on this screen.
		OnEraChoosed (1);
		createGuildCountryChoosed = StaticData.Countries.Find (delegate (Country c) {
			return c.code.ToLower () == "int";
		});
		bool haveResources = true;
		// Shows "price/owned" for each resource and colours it red when the player has less than
		// the price; any shortfall switches to the gem button.
		string priceWorkersString = StaticData.NumberFormat (newGuildPrice.Workers, true) + "/" + StaticData.NumberFormat (StaticData.MyCastle.workers, true);
		if (newGuildPrice.Workers > StaticData.MyCastle.workers) {
			priceWorkersString = "<color=red>" + priceWorkersString + "</color>";
			haveResources = false;
		}
		createGuildPriceWorkersText.text = priceWorkersString;

		string priceWealthString = StaticData.NumberFormat (newGuildPrice.Wealth, true) + "/" + StaticData.NumberFormat (StaticData.MyCastle.wealth, true);
		if (newGuildPrice.Wealth > StaticData.MyCastle.wealth) {
			priceWealthString = "<color=red>" + priceWealthString + "</color>";
			haveResources = false;
		}
		createGuildPriceWealthText.text = priceWealthString;

		if (haveResources) {
			createGuildWithGemsButton.transform.parent.gameObject.SetActive (false);
			createGuildButton.transform.parent.gameObject.SetActive (true);
		} else {
			createGuildWithGemsButton.transform.parent.gameObject.SetActive (true);
			createGuildButton.transform.parent.gameObject.SetActive (false);
			// Gems cover only the shortfall: short 150 wealth and 3 workers, at rates 0.05 and 2,
			// gives 7.5 + 6 = 13.5, rounded up to 14.
			int priceInWealth = 0;
			if (newGuildPrice.Wealth > StaticData.MyCastle.wealth) {
				priceInWealth += newGuildPrice.Wealth - StaticData.MyCastle.wealth;
			}
			int priceInWorkers = 0;
			if (newGuildPrice.Workers > StaticData.MyCastle.workers) {
				priceInWorkers += newGuildPrice.Workers - StaticData.MyCastle.workers;
			}
			float priceInGems = priceInWealth * StaticData.ExchangeRate.wealth + priceInWorkers * StaticData.ExchangeRate.workers;
			createGuildGemsText.text = StaticData.NumberFormat (Mathf.CeilToInt (priceInGems), false);
		}
		// New guilds default to accepting members; OnAcceptNewMembersClicked flips this tick while
		// the create screen is active.
		createGuildAcceptMembersTick.SetActive (true);
	}

	public void OnCreateGuildClicked (bool payWithGems)
	{
		// Checks in order: an empty name, a name of 1–4 characters (message formatted with 5),
		// then an empty description; the first that fails shows its error and stops.
		if (inputFieldCreateGuildName.text.Length < 1) {
			GuiManager.gui.ShowErrorDialogWindow (Translations.Translate ("guild_create_name_missingerror"), null, "error_ok");
			return;
		}
		if (inputFieldCreateGuildName.text.Length < 5) {
			string errorMsg = string.Format ((Translations.Translate ("guild_create_name_lengtherror")), 5);
			GuiManager.gui.ShowErrorDialogWindow (errorMsg, null, "error_ok");
			return;
		}
		if (inputFieldCreateGuildDescription.text.Length < 1) {
			GuiManager.gui.ShowErrorDialogWindow (Translations.Translate ("guild_create_description_missing"), null, "error_ok");
			return;
		}

		createGuildWithGems = payWithGems;

		// Paying with gems first opens the missing-resources window with ConfirmCreateGuild as its
		// callback; each missing amount is the price minus the current stock.
		if (createGuildWithGems) {
			GameResources missingResources = new GameResources ();
			missingResources.Workers = newGuildPrice.Workers - StaticData.MyCastle.workers;
			missingResources.Wealth = newGuildPrice.Wealth - StaticData.MyCastle.wealth;
			GuiManager.gui.ShowMissingResourcesWindow (ConfirmCreateGuild);
			GuiManager.gui.missingResourceWindow.Populate (missingResources);
		} else {
			ConfirmCreateGuild ();
		}
	}
	/// <summary>
	/// Set by OnCreateGuildClicked and read by ConfirmCreateGuild, which may run later from the
	/// missing-resources window.
	/// </summary>
	bool createGuildWithGems;

	private void ConfirmCreateGuild ()
	{
		Dictionary<string, string> apiData = new Dictionary<string, string> ();
		if (createGuildWithGems) {
			// The gem amount is read back from the text GoToCreateGuild displayed, so that text is
			// the source of the price that is sent.
			int priceInGems = Mathf.CeilToInt (StaticData.FormatToNumber (createGuildGemsText.text));
			apiData.Add ("gems", priceInGems.ToString ());
		}
		apiData.Add ("name", inputFieldCreateGuildName.text);
		apiData.Add ("description", inputFieldCreateGuildDescription.text);
		apiData.Add ("new_member_age_req", createGuildEra.ToString ());
		apiData.Add ("country_id", createGuildCountryChoosed.id.ToString ());
		apiData.Add ("flag_form", currentBannerFormIndex.ToString ());
		apiData.Add ("flag_symbol", currentBannerSymbolIndex.ToString ());
		apiData.Add ("flag_color", currentBannerColorsIndex.ToString ());
		// Sends bool.ToString of the tick, so the value is "True" or "False" and not lower-cased.
		apiData.Add ("accept_new_members", createGuildAcceptMembersTick.activeSelf.ToString ());
		ApiService.instance.Call ("guilds/create.json", apiData, new System.Action<string> (CreateGuildCallback), true);
	}

	/// <summary>
	/// Enables the visible create button only when the name is not empty; each branch acts only
	/// when the interactable state actually has to change.
	/// </summary>
	public void OnCreateGuildNameValueChange ()
	{
		if (inputFieldCreateGuildName.text != string.Empty) {
			if (createGuildButton.gameObject.activeSelf) {
				if (!createGuildButton.interactable) {
					createGuildButton.interactable = true;
					GuiManager.gui.RemoveGrayscale (createGuildButton.transform.parent.gameObject, true);
				}
			} else {
				if (!createGuildWithGemsButton.interactable) {
					createGuildWithGemsButton.interactable = true;
					GuiManager.gui.RemoveGrayscale (createGuildWithGemsButton.transform.parent.gameObject, true);
				}
			}
		} else {
			if (createGuildButton.gameObject.activeSelf) {
				if (createGuildButton.interactable) {
					createGuildButton.interactable = false;
					GuiManager.gui.SetToGrayscale (createGuildButton.transform.parent.gameObject, true);
				}
			} else {
				if (createGuildWithGemsButton.interactable) {
					createGuildWithGemsButton.interactable = false;
					GuiManager.gui.SetToGrayscale (createGuildWithGemsButton.transform.parent.gameObject, true);
				}
			}
		}
	}

	/// <summary>
	/// Shared by create and edit; the success message depends on whether the create screen is still
	/// active.
	/// </summary>
	void CreateGuildCallback (string response)
	{
		Dictionary<string,object> jsonData = MiniJSON.Json.Deserialize (response) as Dictionary<string, object>;
		if (jsonData.ContainsKey ("error")) {
			GuiManager.gui.ShowErrorDialogWindow (jsonData ["error"].ToString (), null, "error_ok");
			return;
		}
		if (createGuildScreen.activeSelf) {
			GuiManager.gui.ShowFadeOutText (Translations.Translate ("guild_create_success"), 2, 2, Screen.height / 2.2f);
		} else {
			GuiManager.gui.ShowFadeOutText (Translations.Translate ("guild_update_success"), 2, 2, Screen.height / 2.2f);
		}
		// Updates both the cached guild and the general game data from the same response before
		// refreshing the header.
		StaticData.MyGuild = StaticData.parseGuildData (jsonData);
		StaticData.ParseJsonData (jsonData, false);
		HeaderManager.instance.Populate (true);
		// After a save from the close dialog the window closes; otherwise the my-guild screen is
		// rebuilt from the new MyGuild.
		if (unsavedChanges) {
			unsavedChanges = false; 
			GuiManager.gui.CloseActiveWindow (false);
		} else {
			GoToMyGuild ();
		}
	}

	/// <summary>
	/// The first click swaps the name label for the input field and focuses it; the second copies a
	/// changed value back to the label, enables save and swaps back.
	/// </summary>
	public void OnEditKingdomNameClicked ()
	{
		if (myGuildScreenNameText.gameObject.activeSelf) {
			myGuildScreenNameText.gameObject.SetActive (false);
			editNameInputField.gameObject.SetActive (true);
			editNameInputField.ActivateInputField ();
			editNameInputField.Select ();
		} else {
			if (myGuildScreenNameText.text != editNameInputField.text) {
				myGuildScreenNameText.text = editNameInputField.text;
				if (!saveGuildButton.interactable) {
					GuiManager.gui.RemoveGrayscale (saveGuildButton.gameObject, true);
					saveGuildButton.interactable = true;
				}
			}
			myGuildScreenNameText.gameObject.SetActive (true);
			editNameInputField.gameObject.SetActive (false);
		}
	}

	public void OnEditGuildNameValueChange (string newValue)
	{
		// Any keystroke updates the working name and enables save, even if the text ends up the
		// same as the stored name.
		editedGuildName = editNameInputField.text;
		if (!saveGuildButton.interactable) {
			GuiManager.gui.RemoveGrayscale (saveGuildButton.gameObject, true);
			saveGuildButton.interactable = true;
		}
	}

	public void OnEditKingdomDescriptionClicked ()
	{
		if (myGuildScreenDescriptionText.gameObject.activeSelf) {
			myGuildScreenDescriptionText.gameObject.SetActive (false);
			editDescriptionInputField.gameObject.SetActive (true);
			editDescriptionInputField.ActivateInputField ();
			editDescriptionInputField.Select ();
		} else {
			if (myGuildScreenDescriptionText.text != editDescriptionInputField.text) {
				myGuildScreenDescriptionText.text = editDescriptionInputField.text;
				if (!saveGuildButton.interactable) {
					GuiManager.gui.RemoveGrayscale (saveGuildButton.gameObject, true);
					saveGuildButton.interactable = true;
				}
			}
			myGuildScreenDescriptionText.gameObject.SetActive (true);
			editDescriptionInputField.gameObject.SetActive (false);
		}
	}

	public void OnEditGuildDescriptionValueChange (string newValue)
	{
		editedGuildDescription = editDescriptionInputField.text;
		if (!saveGuildButton.interactable) {
			GuiManager.gui.RemoveGrayscale (saveGuildButton.gameObject, true);
			saveGuildButton.interactable = true;
		}
	}

	public void BackToKingdomFeatures ()
	{
		membersScreen.SetActive (false);
		// Goes back to the features screen only when viewing the player's own guild; members of
		// any other guild go back to its join screen.
		if (StaticData.MyGuild != null && StaticData.MyGuild.id == clickedGuildId) {
			OnKingdomFeaturesClicked ();
		} else {
			joinGuildScreen.SetActive (true);
		}
		// Drops the member list so the next members view fetches it again.
		ClearScrollers ();
	}

	public void OnKingdomFeaturesClicked ()
	{
		myGuildScreen.SetActive (false);
		featuresScreen.SetActive (true);
		// ActiveEvent must be 0–6 to index the table, which must already have been built by the
		// non-preview branch of PopulateWindow.
		int eventIndex = StaticData.MyGuild.ActiveEvent;
		Rect uvCoords = eventsButtonImageCoords [eventIndex];
		eventsButtonImage.uvRect = new Rect (uvCoords.x, uvCoords.y, uvCoords.width, uvCoords.height);
		StartCoroutine (ScaleFeaturesButtons ());
	}

	/// <summary>
	/// Stops and zeroes every button first, waits one frame, then starts each scale-in 0.06 s after
	/// the one before, so they appear one after another.
	/// </summary>
	IEnumerator ScaleFeaturesButtons ()
	{
		for (int i = 0; i < featuresButtons.Length; i++) {
			featuresButtons [i].isRunning = false;
			featuresButtons [i].transform.localScale = Vector3.zero;
		}
		yield return new WaitForEndOfFrame ();
		for (int i = 0; i < featuresButtons.Length; i++) {
			yield return new WaitForSeconds (.06f);
			featuresButtons [i].StartScaleIn ();
		}
	}

	public void OnSaveKingdomChanges ()
	{
		// Only the name is checked here: fewer than 5 characters shows the length error and
		// nothing is sent.
		if (editedGuildName.Length < 5) {
			string errorMsg = string.Format ((Translations.Translate ("guild_create_name_lengtherror")), 5);
			GuiManager.gui.ShowErrorDialogWindow (errorMsg, null, "error_ok");
			return;
		}
		Dictionary<string, string> apiData = new Dictionary<string, string> ();
		apiData.Add ("guild_id", StaticData.MyGuild.id.ToString ());
		apiData.Add ("name", editedGuildName);
		apiData.Add ("description", editedGuildDescription);
		apiData.Add ("new_member_age_req", editGuildEraChoosed.ToString ());
		// Keeps the stored country when none was picked on this screen.
		apiData.Add ("country_id", editGuildCountryChoosed != null ? editGuildCountryChoosed.id.ToString () : StaticData.MyGuild.country_id.ToString ());
		apiData.Add ("flag_form", currentBannerFormIndex.ToString ());
		apiData.Add ("flag_symbol", currentBannerSymbolIndex.ToString ());
		apiData.Add ("flag_color", currentBannerColorsIndex.ToString ());
		apiData.Add ("accept_new_members", StaticData.MyGuild.acceptNewMembers.ToString ().ToLower ());
		ApiService.instance.Call ("guilds/edit_guild.json", apiData, new System.Action<string> (CreateGuildCallback), true);
		// The working copies are emptied right after sending; CreateGuildCallback normally calls
		// GoToMyGuild, which fills them again.
		editedGuildDescription = string.Empty;
		editedGuildName = string.Empty;
	}

	public void OnAcceptNewMembersClicked ()
	{
		// On the my-guild screen the flag is changed directly on StaticData.MyGuild, before any
		// save; on the create screen only the tick changes, and ConfirmCreateGuild reads it.
		if (myGuildScreen.activeSelf && canEditGuild) {
			StaticData.MyGuild.acceptNewMembers = !StaticData.MyGuild.acceptNewMembers;
			editGuildAcceptMemeberTick.SetActive (StaticData.MyGuild.acceptNewMembers);
			if (!saveGuildButton.interactable) {
				GuiManager.gui.RemoveGrayscale (saveGuildButton.gameObject, true);
				saveGuildButton.interactable = true;
			}
		} else if (createGuildScreen.activeSelf) {
			createGuildAcceptMembersTick.SetActive (!createGuildAcceptMembersTick.activeSelf);
		}
	}

	public void OnFeatureClicked (int feature)
	{
		// 0 members, 1 treasury, 2 skills, 3 events; any other value just hides the features
		// screen.
		switch (feature) {
		case 0:
			membersScreen.SetActive (true);
			loadingImage.SetActive (true);
			ApiService.instance.Call (string.Format ("guilds/guild_members/{0}.json", StaticData.MyGuild.id), null, new System.Action<string> (OnMembersRequestedCallback), false);
			break;
		case 1:
			treasuryScreen.SetActive (true);
			break;
		case 2:
			skillsScreen.SetActive (true);
			break;
		case 3:
			eventsScreen.SetActive (true);
			break;
		default:
			break;
		}
		featuresScreen.SetActive (false);
	}

	/// <summary>
	/// Lists the members of the guild on the join screen, which may be a guild the player is not
	/// in.
	/// </summary>
	public void ShowGuildMembers ()
	{
		joinGuildScreen.SetActive (false);
		membersScreen.SetActive (true);
		loadingImage.SetActive (true);
		ApiService.instance.Call (string.Format ("guilds/guild_members/{0}.json", clickedGuildId), null, new System.Action<string> (OnMembersRequestedCallback), false);
	}

	public void OnMembersRequestedCallback (string response)
	{
		guildMembers = new List<PlayerInfo> ();
		List<object> arrayOfMembers = MiniJSON.Json.Deserialize (response) as List<object>;
		for (int i = 0; i < arrayOfMembers.Count; i++) {
			PlayerInfo playerData = new PlayerInfo ();
			Dictionary<string, object> jsonMemberData = arrayOfMembers [i] as Dictionary<string, object>;
			StaticData.ParsePlayerInfo (jsonMemberData, playerData);
			guildMembers.Add (playerData);
			// Keeps the player's own cached rank in line with the list, so the next GoToMyGuild
			// recomputes canEditGuild from the current rank.
			if (playerData.id == StaticData.Player.id) {
				if (playerData.guildRank != StaticData.Player.guildRank) {
					StaticData.Player.guildRank = playerData.guildRank;
				}
			}
		}
		// Ascending rank, so the lowest rank number (the highest office) comes first.
		guildMembers.Sort (delegate(PlayerInfo p1, PlayerInfo p2) {
			return p1.guildRank.CompareTo (p2.guildRank);
		});
		membersScrollManager.guildMembers = guildMembers;
		membersScrollManager.PopulateScroll ();
		loadingImage.SetActive (false);
	}

	/// <summary>
	/// Clicking the player's own entry does nothing; for anyone else the menu is placed at the
	/// click, its children get the y scale factor, and it grows in.
	/// </summary>
	public void OnOpenPlayerMenu (Vector2 position, string playerName, int playerId, int scaleFactor)
	{
		if (playerId == StaticData.Player.id) {
			return;
		}
		playerMenu.gameObject.SetActive (true);
		playerMenu.position = position;
		playerMenuScaleFactor = scaleFactor;
		foreach (Transform trns in playerMenu.transform) {
			Vector3 sc = trns.localScale;
			sc.y = playerMenuScaleFactor;
			trns.localScale = sc;
		}
		StartCoroutine (ShowPlayerMenu ());
		playerMenuNamelbl.text = playerName;
		// Stored for OnVisitMemberClicked and OnMemberProfileClicked.
		clickedPlayerId = playerId;
		clickedPlayerName = playerName;
	}

	IEnumerator ShowPlayerMenu ()
	{
		playerMenu.localScale = Vector3.zero;
		while (playerMenu.localScale.x <= 1) {
			playerMenu.localScale += new Vector3 (showPlayerMenuStep, showPlayerMenuStep * playerMenuScaleFactor, showPlayerMenuStep);
			yield return new WaitForEndOfFrame ();
		}
	}

	public void OnMembersScrollerValueChange (float newValue)
	{
		// Any scroll of the members list hides an open player menu.
		if (playerMenu.gameObject.activeSelf) {
			playerMenu.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Picks the "int" country with the internationalCountryImage texture and moves the remembered
	/// picker scroll back to 1, the top of a ScrollRect.
	/// </summary>
	public void OnDefaultCountryChoosed ()
	{
		if (StaticData.Countries != null) {
			Country defaultCountry = StaticData.Countries.Find (delegate(Country c) {
				return c.code.ToLower () == "int";
			});
			if (defaultCountry != null) {
				OnCountryChoosed (internationalCountryImage.texture, defaultCountry);
			}
		}
		chooseCountryLastPosition = 1f;
	}

	/// <summary>
	/// Scroll position restored each time the country picker opens; OnCountryChoosed saves it.
	/// </summary>
	float chooseCountryLastPosition = 1;

	public void OnGuildChooseLocationClicked ()
	{
		chooseLocationWindow.SetActive (true);
		chooseCountryScroller.verticalNormalizedPosition = chooseCountryLastPosition;
		// The grid is built once; later opens only restore the scroll position.
		if (chooseLocationParent.childCount > 0) {
			return;
		}
		if (StaticData.Countries == null) {
			return;
		}
		// Six countries per row: 40 countries gives ceil(40 / 6) = 7 rows, so 42 slots.
		int rows = Mathf.CeilToInt (StaticData.Countries.Count / 6f);
		for (int i = 0; i < rows; i++) {
			GameObject newChooseLocationRow = Instantiate (locationRowPrefab);
			newChooseLocationRow.transform.SetParent (chooseLocationParent);
			newChooseLocationRow.transform.localScale = Vector3.one;
		}
		CountryItemScript[] guildCountries = chooseLocationParent.GetComponentsInChildren<CountryItemScript> ();
		// Stops without filling the slots when the rows hold fewer items than there are countries.
		if (guildCountries.Length < StaticData.Countries.Count) {
			return;
		}
		for (int i = 0; i < guildCountries.Length; i++) {
			// Hides the rows of spare slots past the end of the list and of the "int" country,
			// which has its own button in OnDefaultCountryChoosed.
			if (i >= StaticData.Countries.Count ||
			    StaticData.Countries [i].code.ToLower () == "int") {
				guildCountries [i].transform.parent.gameObject.SetActive (false);
			} else {
				guildCountries [i].Populate (StaticData.Countries [i], OnCountryChoosed);
			}
		}
	}

	/// <summary>
	/// Saves the scroll position, closes the picker, and applies the flag and country to the active
	/// screen, checked in the order search, create, my guild.
	/// </summary>
	public void OnCountryChoosed (Texture flag, Country country)
	{
		chooseCountryLastPosition = chooseCountryScroller.verticalNormalizedPosition;
		chooseLocationWindow.SetActive (false);
		if (searchKingdoms.activeSelf) {
			searchGuildCountryFlagChoosed.texture = flag;
			searchGuildCountryChoosed = country;
		} else if (createGuildScreen.activeSelf) {
			createGuildCountryFlagChoosed.texture = flag;
			createGuildCountryChoosed = country;
		} else if (myGuildScreen.activeSelf) {
			editGuildCountryFlagChoosed.texture = flag;
			editGuildCountryChoosed = country;
			// On the my-guild screen save is enabled only when the country differs from the stored
			// one.
			if (editGuildCountryChoosed.id != StaticData.MyGuild.country_id) {
				GuiManager.gui.RemoveGrayscale (saveGuildButton.gameObject, true);
				saveGuildButton.interactable = true;
			}
		}
	}

	public void ShowBannerWindow ()
	{
		// Opens the banner picker at the current indices, which are the guild's own banner on the
		// my-guild screen.
		bannerWindow.PopulateWindow (currentBannerFormIndex, currentBannerSymbolIndex, currentBannerColorsIndex);
	}

	/// <summary>
	/// Stores the choice for the next create or edit request and redraws the banner on the active
	/// screen; on my guild it also enables save.
	/// </summary>
	public void OnBannerConfirmed (int formIndex, int symbolIndex, int colorIndex)
	{
		bannerWindow.gameObject.SetActive (false);
		currentBannerFormIndex = formIndex;
		currentBannerSymbolIndex = symbolIndex;
		currentBannerColorsIndex = colorIndex;
		if (createGuildScreen.activeSelf) {
			KingdomBannerManager.PopulateKingdomBanner (createGuildFlagParent, formIndex, symbolIndex, colorIndex);
		} else if (myGuildScreen.activeSelf) {
			KingdomBannerManager.PopulateKingdomBanner (editGuildFlagParent, formIndex, symbolIndex, colorIndex);
			GuiManager.gui.RemoveGrayscale (saveGuildButton.gameObject, true);
			saveGuildButton.interactable = true;
		}
	}

	public void OnVisitMemberClicked ()
	{
		// Shows the chosen member's village, then opens window 6 and hides the menu.
		Village.instance.ShowNeighbor (clickedPlayerId, clickedPlayerName, -1);
		GuiManager.gui.OpenWindow (6);
		playerMenu.gameObject.SetActive (false);
	}

	public void OnMemberProfileClicked ()
	{
		GuiManager.gui.ShowProfileWindow (clickedPlayerId, false);
		playerMenu.gameObject.SetActive (false);
	}

	public void OnCloseEditGuildScreen ()
	{
		// An interactable save button marks unsaved edits; then the player is asked to save or
		// discard before closing.
		if (saveGuildButton.interactable) {
			GuiManager.gui.ShowConfirmDialogWindow (Translations.Translate ("guild_edit_save_confirm"), OnSaveUnsavedChanges, OnDiscardUnasavedChanges, "confirm_ok", "confirm_cancel");
		} else {
			GuiManager.gui.CloseActiveWindow (false);
		}
	}

	void OnSaveUnsavedChanges ()
	{
		// Makes CreateGuildCallback close the window after a successful save instead of returning
		// to the my-guild screen.
		unsavedChanges = true;
		OnSaveKingdomChanges ();
	}

	void OnDiscardUnasavedChanges ()
	{
		GuiManager.gui.CloseActiveWindow (false);
	}

	/// <summary>
	/// Static, so other windows can open a guild preview knowing only its id.
	/// </summary>
	public static void PreviewGuild (int guildId)
	{
		ApiService.instance.Call (string.Format ("guilds/{0}.json", guildId), null, new System.Action<string> (OnPreviewGuildRequest), false);
	}

	static void OnPreviewGuildRequest (string response)
	{
		Dictionary<string, object> data = MiniJSON.Json.Deserialize (response) as Dictionary<string, object>;
		if (data.ContainsKey ("error")) {
			GuiManager.gui.ShowErrorDialogWindow (data ["error"].ToString (), null, "error_ok");
			return;
		}
		// The parsed guild is put on whichever GuildWindowScript GuiManager reports as current
		// after OpenKingdomsWindow.
		Guild guildData = StaticData.parseGuildData (data);
		GuiManager.gui.OpenKingdomsWindow ();
		GuildWindowScript window = GuiManager.gui.currentWindow as GuildWindowScript;
		window.previewGuild = guildData;
	}

	/// <summary>
	/// Destroys the window once closing has finished, so instance fields do not carry over to the
	/// next open; static fields such as windowNumItCameFrom do.
	/// </summary>
	public override void OnCloseFinishedCallback ()
	{
		Destroy (gameObject);
	}
}
