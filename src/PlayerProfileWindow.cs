/*
 * Shows a player's profile, either the local player's own (editable name, avatar picker, ranking
 * trends) or another player's (ignore, friend, visit and message actions). PopulateWindow requests
 * the profile for playerProfile, ProfileCallback parses it into profile and sets isMyProfile, and
 * PopulateUI fills the view, fetching the guild separately for other players. On the own profile,
 * ranking positions are compared with values kept in PlayerPrefs to show up or down arrows. The
 * avatar scroller's children are also matched to StaticData.defaultAvatars there, before
 * PopulateAvatarsScroller fills them. Most button handlers update the view before the request
 * returns, and their callbacks refresh labels or restore state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using MiniJSON;
using UnityEngine.UI;

public class PlayerProfileWindow : WindowScript
{
	public GameObject myProfileParent;
	public GameObject otherProfileParent;


	public GameObject kingdomFlag;
	public Text playerNameText;
	public InputField playerNameInput;
	public GameObject editPlayerNameDummyButton;
	public GameObject kingdomNameTopLabel;
	public Text kingdomNameText;
	public Image eraImage;
	public RawImage avatarImage;


	public GameObject playerIgnoredTick;
	public Text playerIgnoredText;
	public GameObject playerFriendsTick;
	public Text playerFriendsText;

	public GameObject guildPlaceHolder;

	public GameObject closeButton;
	public GameObject loadingScreen;
	public GameObject sendMessageButton;
	public GameObject visitButton;
	public GameObject goToKingdomsButton;

	public Text overallRankingText;
	public GameObject overallRankingArrowUp;
	public GameObject overallRankingArrowDown;

	public Text militaryRankingText;
	public GameObject militaryRankingArrowUp;
	public GameObject militaryRankingArrowDown;

	public Text economicRankingText;
	public GameObject economicRankingArrowUp;
	public GameObject economicRankingArrowDown;

	public Text guildRankingText;
	public GameObject guildRankingArrowUp;
	public GameObject guildRankingArrowDown;

	public Text friendRankingText;
	public GameObject friendRankingArrowUp;
	public GameObject friendRankingArrowDown;

	public GameObject avatarItemPrefab;
	public Transform scrollerContent;
	public GameObject dummyButton;
	public GameObject avatarChooseParent;

	/// <summary>
	/// Id of the player to show. It must be set before PopulateWindow, which puts it in the request
	/// path and compares it with the local id to choose the layout.
	/// </summary>
	public int playerProfile = 0;

	private PlayerInfo profile;
	private bool isMyProfile;
	/// <summary>
	/// Set once the avatar items are filled and never cleared, so later calls only reset the scroll
	/// position.
	/// </summary>
	private bool avatarsPopulated = false;

	/// <summary>
	/// One-shot flag: hides the visit button on the next populate of another player's profile, and
	/// PopulateUI then clears it.
	/// </summary>
	[HideInInspector]
	public bool hideButtons;

	#region NORMAL METHODS
	public override void PopulateWindow()
	{
		// The loading screen stays up until ProfileCallback runs.
		loadingScreen.SetActive (true);
		// The layout is chosen from the requested id before the response arrives; isMyProfile is
		// set later from the parsed id.
		myProfileParent.SetActive(playerProfile == StaticData.Player.id);
		otherProfileParent.SetActive(playerProfile != StaticData.Player.id);

		ApiService.instance.Call(string.Format("players/{0}/profile.json", playerProfile), null, ProfileCallback, false);
	}

	private void ProfileCallback(string response)
	{
		loadingScreen.SetActive (false);

        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;

        // On an error key the dialog is shown and profile keeps whatever it held before.
        if (dict.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString(),null, "error_ok");
            return;
        }

        profile = new PlayerInfo();
        StaticData.ParsePlayerInfo(dict["player"] as Dictionary<string, object>, profile);
        isMyProfile = profile.id == StaticData.Player.id;
        PopulateUI();
	}

	#region POPULATE_UI
	private void PopulateUI()
	{
		playerNameText.text = profile.name;
		PopulateRanking ();

		// A guildId of 0 means no guild, so the placeholder shows instead of the flag.
		guildPlaceHolder.SetActive (profile.guildId == 0);
		kingdomFlag.SetActive(profile.guildId != 0);

		if (profile.guildId != 0) 
		{
			// The own guild is already cached in StaticData.MyGuild, so only other players' guilds
			// are fetched.
			if (isMyProfile)
				PopulateKingdom (StaticData.MyGuild);
			else
				ApiService.instance.Call (string.Format ("guilds/{0}.json", profile.guildId), null, OnGuildRequest, false);
		} else 
		{
			kingdomNameTopLabel.SetActive (false);
			kingdomNameText.gameObject.SetActive (false);
		}

		
		eraImage.sprite = EraImages.GetBigAge(profile.ageId);
	

		// With an empty link the previous avatar texture stays in place.
		if (profile.avatarLink != string.Empty)
			ApiService.instance.DownloadTexture (profile.avatarLink, SetAvatar);
			
		if (!isMyProfile)
		{
			// Other players' names use the full width; the own profile pulls the name's right edge
			// in by 50 units.
			playerNameText.rectTransform.offsetMax = new Vector2(0,0);

			playerIgnoredTick.SetActive (profile.ignored);
			if (profile.ignored)
				playerIgnoredText.text = Translations.Translate ("profile_ignored_true");
			else
				playerIgnoredText.text = Translations.Translate ("profile_ignored_false");

			playerFriendsTick.SetActive (profile.friend);
			if (profile.friend)
				playerFriendsText.text = Translations.Translate ("profile_friend_true");
			else
				playerFriendsText.text = Translations.Translate ("profile_friend_false");

			sendMessageButton.SetActive (true);

			if (hideButtons)
			{
				hideButtons = false;
				visitButton.SetActive (false);
			}
			else
				visitButton.SetActive (true);
			
			// Ignored players cannot be messaged, which overrides the activation above.
			if (profile.ignored)
			{
				sendMessageButton.SetActive (false);
			}
		} else
		{
			playerNameText.rectTransform.offsetMax = new Vector2(-50,0);
			goToKingdomsButton.SetActive (StaticData.MyGuild != null);
		}

		closeButton.SetActive(!isMyProfile);

		if (isMyProfile) 
		{
			// Keeps one scroller child per default avatar. With 8 avatars and 10 children, diff is
			// −2 and children 0 and 1 are destroyed; with 5 children, diff is 3 and three items
			// are added. Destroy takes effect at frame end, so GetChild(i) still returns distinct
			// children inside the loop.
			int diff = StaticData.defaultAvatars.Count - scrollerContent.childCount;
			if (diff != 0) 
			{
				for (int i = 0; i < Mathf.Abs (diff); i++) 
				{
					if (diff < 0)
						Destroy (scrollerContent.GetChild (i).gameObject);
					else 
					{
						GameObject dummyItem = Instantiate (avatarItemPrefab);
						dummyItem.SetActive (true);
						dummyItem.transform.SetParent (scrollerContent);
						dummyItem.transform.localScale = Vector3.one;
					}
				}
			}
		}
	}

	private void SetAvatar(Texture2D tex, string response)
	{
		avatarImage.texture = tex;
	}

	private void PopulateRanking()
	{
		if (isMyProfile) 
		{
			// When the stored Player_ID differs from this profile's id, the stored overall,
			// military and economic positions are dropped; Player_ID itself is written only when
			// it is missing.
			if (PlayerPrefs.HasKey ("Player_ID")) 
			{
				if (PlayerPrefs.GetInt ("Player_ID") != profile.id) 
				{
					PlayerPrefs.DeleteKey ("OverallRanking");
					PlayerPrefs.DeleteKey ("MilitaryRanking");
					PlayerPrefs.DeleteKey ("EconomicRanking");
				}
			} 
			else 
			{
				PlayerPrefs.SetInt ("Player_ID", profile.id);
			}

			overallRankingText.text = FormatRankingPosition (profile.overall_ranking_position);
			// A lower position is better: a stored 120 against a current 90 shows the up arrow,
			// and equal values show neither. The stored value is written only when absent, so
			// arrows compare against the first recorded position.
			if (!PlayerPrefs.HasKey ("OverallRanking")) 
			{
				PlayerPrefs.SetInt ("OverallRanking", profile.overall_ranking_position);
				overallRankingArrowUp.SetActive (false);
				overallRankingArrowDown.SetActive (false);
			} 
			else 
			{
				int lastRanking = PlayerPrefs.GetInt ("OverallRanking");
				overallRankingArrowUp.SetActive (lastRanking > profile.overall_ranking_position);
				overallRankingArrowDown.SetActive (lastRanking < profile.overall_ranking_position);
			}

			militaryRankingText.text = FormatRankingPosition (profile.military_ranking_position);
			if (!PlayerPrefs.HasKey ("MilitaryRanking")) {
				PlayerPrefs.SetInt ("MilitaryRanking", profile.military_ranking_position);
				militaryRankingArrowUp.SetActive (false);
				militaryRankingArrowDown.SetActive (false);
			} else {
				int lastRanking = PlayerPrefs.GetInt ("MilitaryRanking");
				militaryRankingArrowUp.SetActive (lastRanking > profile.military_ranking_position);
				militaryRankingArrowDown.SetActive (lastRanking < profile.military_ranking_position);
			}

			economicRankingText.text = FormatRankingPosition (profile.economy_ranking_position);
			if (!PlayerPrefs.HasKey ("EconomicRanking")) {
				PlayerPrefs.SetInt ("EconomicRanking", profile.economy_ranking_position);
				economicRankingArrowUp.SetActive (false);
				economicRankingArrowDown.SetActive (false);
			} else {
				int lastRanking = PlayerPrefs.GetInt ("EconomicRanking");
				economicRankingArrowUp.SetActive (lastRanking > profile.economy_ranking_position);
				economicRankingArrowDown.SetActive (lastRanking < profile.economy_ranking_position);
			}

			// The guild ranking appears only when the local player has a guild; otherwise its row
			// is hidden and its arrows' parent is grayed out.
			if (StaticData.MyGuild != null) 
			{
				guildRankingText.transform.parent.gameObject.SetActive (true);
				GuiManager.gui.RemoveGrayscale (guildRankingArrowUp.transform.parent.gameObject, true);

				guildRankingText.text = FormatRankingPosition (profile.my_guild_ranking_position);
				if (!PlayerPrefs.HasKey ("GuildRanking")) 
				{
					PlayerPrefs.SetInt ("GuildRanking", profile.my_guild_ranking_position);
					guildRankingArrowUp.SetActive (false);
					guildRankingArrowDown.SetActive (false);
				} 
				else 
				{
					int lastRanking = PlayerPrefs.GetInt ("GuildRanking");
					guildRankingArrowUp.SetActive (lastRanking > profile.my_guild_ranking_position);
					guildRankingArrowDown.SetActive (lastRanking < profile.my_guild_ranking_position);
				}
			} 
			else 
			{
				guildRankingText.transform.parent.gameObject.SetActive (false);
				GuiManager.gui.SetToGrayscale (guildRankingArrowUp.transform.parent.gameObject, true);
			}

			friendRankingText.text = FormatRankingPosition (profile.friends_ranking_position);
			if (!PlayerPrefs.HasKey ("FriendsRanking")) 
			{
				PlayerPrefs.SetInt ("FriendsRanking", profile.friends_ranking_position);
				friendRankingArrowUp.SetActive (false);
				friendRankingArrowDown.SetActive (false);
			} 
			else 
			{
				int lastRanking = PlayerPrefs.GetInt ("FriendsRanking");
				friendRankingArrowUp.SetActive (lastRanking > profile.friends_ranking_position);
				friendRankingArrowDown.SetActive (lastRanking < profile.friends_ranking_position);
			}
		}
		else
		{
			// Other players get positions only, with all arrows off.
			overallRankingText.text = FormatRankingPosition (profile.overall_ranking_position);
			overallRankingArrowUp.SetActive(false);
			overallRankingArrowDown.SetActive(false);

			militaryRankingText.text = FormatRankingPosition (profile.military_ranking_position);
			militaryRankingArrowUp.SetActive(false);
			militaryRankingArrowDown.SetActive(false);

			economicRankingText.text = FormatRankingPosition (profile.economy_ranking_position);
			economicRankingArrowUp.SetActive(false);
			economicRankingArrowDown.SetActive(false);

			// The guild position is shown only when the viewed player belongs to a guild.
			if (profile.guildId != 0)
			{
				guildRankingText.transform.parent.gameObject.SetActive (true);
				guildRankingText.text = FormatRankingPosition (profile.my_guild_ranking_position);
			} else
				guildRankingText.transform.parent.gameObject.SetActive (false);
			
			guildRankingArrowUp.SetActive(false);
			guildRankingArrowDown.SetActive(false);

			friendRankingText.text = FormatRankingPosition (profile.friends_ranking_position);
			friendRankingArrowUp.SetActive(false);
			friendRankingArrowDown.SetActive(false);
		}
	}

	private void OnGuildRequest(string response)
	{
		Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;

		// Same error handling as ProfileCallback, using the guild response.
		if (dict.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString(),null, "error_ok");
            return;
        }

		Guild guild = StaticData.parseGuildData (dict);
		PopulateKingdom (guild);
	}

	private void PopulateKingdom(Guild guild)
	{
		// A null guild leaves the flag unpopulated and the name unchanged.
		if (guild == null)
			return;
		
		guildPlaceHolder.SetActive(false);

		KingdomBannerManager.PopulateKingdomBanner (kingdomFlag, guild.bannerFormIndex, guild.bannerSymbolIndex, guild.bannerColorIndex);
		kingdomNameText.text = guild.name;
	}
	#endregion

	#region AVATARS_SCROLLER
	public void PopulateAvatarsScroller()
	{
		// Depends on PopulateUI having matched the child count to the avatars; otherwise it logs
		// and does nothing.
		if (scrollerContent.childCount != StaticData.defaultAvatars.Count) 
		{
			Debug.Log ("instantiated avatars are different from default avatars in static data");
			return;
		}
		if (!avatarsPopulated) 
		{
			int iteration = 0;
			// Children are paired with avatar keys in dictionary enumeration order, and each
			// AvatarItem receives the link, the key and this window.
			foreach (var k in StaticData.defaultAvatars.Keys) 
			{
				scrollerContent.GetChild (iteration).GetComponent<AvatarItem> ().Populate (StaticData.defaultAvatars[k], k, this);
				iteration++;
			}
			avatarsPopulated = true;
		}

		// The scroll position returns to the start on every call, even after the items are filled.
		scrollerContent.GetComponentInParent<ScrollRect> ().horizontalNormalizedPosition = 0;
	}
	#endregion

	/// <summary>
	/// Caps the displayed rank: 1000 shows as 1000, 1001 as 1k+ and 250000 as 100k+, while zero and
	/// negative values print as plain numbers.
	/// </summary>
	public static string FormatRankingPosition(int position)
	{
		if (position > 100000)
			return "100k+";
		else if (position > 1000)
			return "1k+";

		return position.ToString ();
	}
	#endregion

	#region ONVALUECHANGED_BUTTONCLICKED
	/// <summary>
	/// index is a defaultAvatars key. The change request has no callback, so the image,
	/// Player.avatarLink and the header update right away.
	/// </summary>
	public void OnAvatarChoosed(int index, Texture imageTexture)
	{
		Dictionary<string, string> data = new Dictionary<string, string> ();
		data.Add ("avatar_id", index.ToString ());

		ApiService.instance.Call ("players/avatar/change.json", data, null, true);

		avatarImage.texture = imageTexture;
		dummyButton.SetActive (false);
		avatarChooseParent.SetActive (false);

		StaticData.Player.avatarLink = StaticData.defaultAvatars [index];
		HeaderManager.instance.Populate (true);
	}

	public void OnEditPlayerNameClicked()
	{
		// Works as a toggle. With the input open, a non-empty entry is sent and shown at once and
		// an empty one just closes editing; otherwise the input opens and takes focus.
		if (playerNameInput.gameObject.activeSelf) 
		{
			if (playerNameInput.text != string.Empty) 
			{
				ChangePlayerName (playerNameInput.text);
				playerNameText.text = playerNameInput.text;
			}

			playerNameInput.gameObject.SetActive (false);
			editPlayerNameDummyButton.SetActive (false);
			playerNameText.gameObject.SetActive (true);
			playerNameInput.text = string.Empty;
		} else 
		{
			playerNameText.gameObject.SetActive (false);
			playerNameInput.gameObject.SetActive (true);
			editPlayerNameDummyButton.SetActive (true);
			playerNameInput.ActivateInputField ();
		}
	}

	private void ChangePlayerName(string newName)
	{
		Dictionary<string, string> data = new Dictionary<string, string> ();
		data.Add ("user", newName);

		ApiService.instance.Call ("players/user/change.json", data, ChangePlayerNameDone, true);
	}

	private void ChangePlayerNameDone(string response)
	{
		Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;

		// On error the shown name reverts to the stored one, undoing the early update in
		// OnEditPlayerNameClicked.
		if (dict.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString(),null, "error_ok");
			playerNameText.text = StaticData.Player.name;
            return;
        }

		// On success StaticData is refreshed from the response before the header and the label
		// reread the player's name.
		StaticData.ParseJsonData (dict, true);
		HeaderManager.instance.Populate (true);
		playerNameText.text = StaticData.Player.name;
	}

	public void OnVisitClicked()
	{
		// Uses the requested playerProfile id and the displayed name.
		Village.instance.ShowNeighbor (playerProfile, playerNameText.text, -1);

		GuiManager.gui.OpenWindow (6);

		base.gameObject.SetActive(false); 
		GuiManager.gui.blackBackground.SetActive(false);
	}

	public void OnSendMessage()
	{
		// These static fields are set before the window opens, so the messages window finds the
		// partner and the avatar already in place.
		MessagesWindowScript.instantMessagePartnerId = profile.id;
		MessagesWindowScript.instantMessageAvatar = avatarImage.texture;
		GuiManager.gui.OpenWindow (7);
		base.gameObject.SetActive(false); 
		GuiManager.gui.blackBackground.SetActive(false);
	}

	public void OnLeaveKingdomClicked()
	{
		// A leader (rank 1) may leave only when they are the sole member.
		if (StaticData.Player.guildRank == 1 && StaticData.MyGuild.membersCount > 1) 
		{
			GuiManager.gui.ShowErrorDialogWindow ("You're the leader of the kingdom. You need to promote somebody else to be leader before you can leave.", null, "error_ok");
			return;
		}
		ApiService.instance.Call ("members/leave.json", null, OnLeaveCallback, true);
	}

	private void OnLeaveCallback(string response)
	{
		// Guild state is cleared locally, and PopulateWindow then reloads the profile to reflect
		// it.
		GuiManager.gui.CloseActiveWindow (false);

		StaticData.MyGuild = null;
		StaticData.Player.guildRank = 0;
		StaticData.Player.guildId = 0;
		StaticData.Player.guildMemberId = 0;	

		PopulateWindow ();
	}

	public void OnGoToKingdoms()
	{
		// Nothing happens unless 57 is in the played research list.
		if (StaticData.PlayerPlayedResearches.Contains (57)) 
		{
			// On the own profile this opens the kingdoms window; for others it previews their
			// guild.
			if (profile.id == StaticData.Player.id)
				GuiManager.gui.OpenKingdomsWindow ();
			else
				GuildWindowScript.PreviewGuild (profile.guildId);
			
			GuiManager.gui.blackBackground.SetActive(false);
			base.gameObject.SetActive(false); 
		}
	}

	public void OnPlayerIgnoreClicked()
	{
		// The tick and the send button change before the request is sent; OnPlayerIgnoreDone only
		// rewrites the label from the toggled flag.
		profile.ignored = !profile.ignored;
		playerIgnoredTick.SetActive (profile.ignored);
		sendMessageButton.SetActive (!profile.ignored);

		Dictionary<string, string> data = new Dictionary<string, string> ();
		data.Add ("id", profile.id.ToString());

		ApiService.instance.Call ("players/ignoring.json", data, OnPlayerIgnoreDone, true);
	}

	private void OnPlayerIgnoreDone(string response)
	{
		if (profile.ignored)
			playerIgnoredText.text = Translations.Translate ("profile_ignored_true");
		else
			playerIgnoredText.text = Translations.Translate ("profile_ignored_false");
	}

	public void OnPlayerFriendClicked()
	{
		// The tick flips before the request is sent; OnPlayerFriendDone sets the label from the
		// toggled flag.
		profile.friend = !profile.friend;
		playerFriendsTick.SetActive (profile.friend);

		Dictionary<string, string> data = new Dictionary<string, string> ();
		data.Add ("player_id", profile.id.ToString());

		ApiService.instance.Call ("friendships/update.json", data, OnPlayerFriendDone, true);
	}

	private void OnPlayerFriendDone(string response)
	{
		if (profile.friend)
			playerFriendsText.text = Translations.Translate ("profile_friend_true");
		else
			playerFriendsText.text = Translations.Translate ("profile_friend_false");
	}
	#endregion
		
	public void CloseProfile ()
	{
		// Hides the shared black background before the base window closes.
		GuiManager.gui.blackBackground.SetActive (false);
		base.CloseWindow ();
	}
}
