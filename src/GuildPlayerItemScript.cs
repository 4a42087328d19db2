/*
 * Fills one guild member row and handles its actions. Populate picks buttons, background and
 * avatar frame from the member's guildRank and the viewer's own rank. Smaller rank numbers hold
 * more authority: promoting subtracts one. Kick, leave, promote and demote each call the server,
 * and most replies go to GuildWindowScript.OnMembersRequestedCallback. Leaving instead clears the
 * local guild state. Rows for members of other guilds hide all action controls.
 */
using System.Collections.Generic;
using EnhancedUI.CustomEnhancedScroller;
using MiniJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GuildPlayerItemScript : CustomEnhancedScrollerCellView, IPointerClickHandler 
{
	public RawImage playerAvatarImage;	
	public Text playerNameText;
	public Image playerEraImage;
	public Text playerRankText;
	public Button kickButton;
	public GameObject leaveButton;
	public GameObject normalBackground;
	public GameObject greenBackground;
	public GameObject goldAvatarFrame;
	public GameObject grayAvatarFrame;
	public GameObject beigeAvatarFrame;
	public GameObject normalAvatarFrame;
	public RectTransform rectTransform;
	public GameObject promoteButton;
	public GameObject demoteButton;
	public GameObject rightMostSeparator;
	
	private PlayerInfo playerInfo;
	private GuildWindowScript guildWindowScript;

	/// <summary>
	/// Marks which request is pending so the shared promote/demote callback knows which message to
	/// show.
	/// </summary>
	private bool isPromoted = false;
	private bool isDemoted = false;

	public void Populate(PlayerInfo playerInfo, GuildWindowScript guildWindow)
	{
		guildWindowScript = guildWindow;
		this.playerInfo = playerInfo;

		playerNameText.text = playerInfo.name;
		playerEraImage.sprite = EraImages.GetSmallAge(playerInfo.ageId);
		playerRankText.text = playerInfo.overall_ranking_position.ToString();

		ApiService.instance.DownloadTexture(playerInfo.avatarLink, AvatarCallback);

        // The separator is turned back on for every row, because a reused cell may have had it
        // hidden by the other-guild check below.
        rightMostSeparator.SetActive(true);

		bool mePlayer = playerInfo.id == StaticData.Player.id;
		if (mePlayer)
		{
			kickButton.gameObject.SetActive(false);
			leaveButton.SetActive(true);
			greenBackground.SetActive(true);
			normalBackground.SetActive(false);
			promoteButton.SetActive(false);
			demoteButton.SetActive(false);
		}
		else
		{
			kickButton.gameObject.SetActive(true);		

			// A member can be kicked only when the viewer's rank number is below 3 and the
			// target's is above 1. For example, a viewer of rank 2 can kick a member of rank 3 but
			// not one of rank 1.
			if(StaticData.Player.guildRank < 3 && playerInfo.guildRank > 1)
			{
				GuiManager.gui.RemoveGrayscale(kickButton.gameObject, true);
				kickButton.interactable = true;
			}
			else
			{
				GuiManager.gui.SetToGrayscale(kickButton.gameObject, true);
				kickButton.interactable = false;
			}

			leaveButton.SetActive(false);
			normalBackground.SetActive(true);
			greenBackground.SetActive(false);
		}

		switch(playerInfo.guildRank)
		{
			case (int)GuildManager.Titles.Warchief:
				goldAvatarFrame.SetActive(true);
				grayAvatarFrame.SetActive(false);
				beigeAvatarFrame.SetActive(false);
				normalAvatarFrame.SetActive(false);
				promoteButton.SetActive(false);
				demoteButton.SetActive(!mePlayer && StaticData.Player.guildRank < 2);
				break;
			case (int)GuildManager.Titles.WarlordAndAide:
				goldAvatarFrame.SetActive(false);
				grayAvatarFrame.SetActive(true);
				beigeAvatarFrame.SetActive(false);
				normalAvatarFrame.SetActive(false);
				promoteButton.SetActive(!mePlayer && StaticData.Player.guildRank < 2);
				demoteButton.SetActive(!mePlayer && StaticData.Player.guildRank < 2);
				break;
			case (int)GuildManager.Titles.WarmasterAndCommander:
				goldAvatarFrame.SetActive(false);
				grayAvatarFrame.SetActive(false);
				beigeAvatarFrame.SetActive(true);
				normalAvatarFrame.SetActive(false);
				promoteButton.SetActive(!mePlayer && StaticData.Player.guildRank < 3);
				demoteButton.SetActive(!mePlayer && StaticData.Player.guildRank < 3);
				break;
			case (int)GuildManager.Titles.Soldier:
				goldAvatarFrame.SetActive(false);
				grayAvatarFrame.SetActive(false);
				beigeAvatarFrame.SetActive(false);
				normalAvatarFrame.SetActive(true);
				promoteButton.SetActive(!mePlayer && StaticData.Player.guildRank < (int)GuildManager.Titles.Soldier);
				demoteButton.SetActive(false);
				break;
		}

		// This runs after the switch, so for members outside the player's guild it overrides every
		// button set above.
		if (StaticData.MyGuild == null ||this.playerInfo.guildId != StaticData.MyGuild.id)
		{
			this.promoteButton.SetActive(false);
			this.demoteButton.SetActive(false);
			this.rightMostSeparator.SetActive(false);
			this.leaveButton.SetActive(false);
			this.kickButton.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// The texture is applied only if it arrived and the image still exists. A failed download
    /// leaves the previous avatar in place.
    /// </summary>
    private void AvatarCallback(Texture2D avatarTx, string error)
    {
        if (avatarTx != null && playerAvatarImage != null)
        {
            playerAvatarImage.texture = avatarTx;
        }
        else
        {
		
        }
    }
	
	public void OnKickClicked()
	{
		GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("guild_kick_confirmation"), OnKickConfirmed, null, "confirm_ok", "confirm_cancel");
	}

	private void OnKickConfirmed()
	{
		// The kick request uses the membership id, not the player id.
		ApiService.instance.Call(string.Format("members/{0}/kick.json", this.playerInfo.guildMemberId), null, OnKickCallback, true);
	}

	private void OnKickCallback(string response)
	{
		guildWindowScript.OnMembersRequestedCallback(response);
	}

	public void OnLeaveClicked()
	{
		GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("guild_leave_confirmation"), OnLeaveConfirm, null, "confirm_ok", "confirm_cancel");

	}

	private void OnLeaveConfirm()
	{
		// A Warchief who still has other members gets an error instead of the leave request.
		if(StaticData.Player.guildRank == (int)GuildManager.Titles.Warchief && guildWindowScript.guildMembers != null && guildWindowScript.guildMembers.Count > 1)
		{
			GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("guild_leave_leader"), null, "error_ok");
		}
		else
		{
			ApiService.instance.Call("members/leave.json", null, OnLeaveCallback, true);
		}
	}

	private void OnLeaveCallback(string response)
	{
		// The guild fields are zeroed after the user data is parsed, so the zeroed values are what
		// remain before the window goes to the main screen.
		StaticData.ParseJsonData(Json.Deserialize(response) as Dictionary<string, object>);    //Just parse user first
		StaticData.MyGuild = null;                                                             //Reset our guild
		StaticData.Player.guildRank = 0;
		StaticData.Player.guildId = 0;
		StaticData.Player.guildMemberId = 0;
		guildWindowScript.GoToMainScreen();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if(guildWindowScript == null)
		{
			return;
		}

		// The menu bubble flips downward when the row sits lower than 1.2 times the menu height.
		// For example, with a 200-high menu, a row at y = 180 is under 240 and gets -1.
		var bubbleDirection = 1;
		if(rectTransform.position.y < guildWindowScript.playerMenu.rect.height*1.2f)
		{
			bubbleDirection = -1;
		}

		var position = new Vector2(eventData.position.x, rectTransform.transform.position.y);
		guildWindowScript.OnOpenPlayerMenu(position, this.playerNameText.text, this.playerInfo.id, bubbleDirection);
	}
	
	public void OnPromotePlayerClicked()
	{
		isPromoted = true;
		ApiService.instance.Call(string.Format("members/{0}/promote.json", this.playerInfo.guildMemberId), null, OnPromoteDemoteCallback, true);
	}
	
	private void OnPromoteDemoteCallback(string response)
	{
		if( isPromoted )
		{
			// playerInfo still holds the rank from before the request, so a promotion from rank 3
			// looks up "guild_members_rank_2". A demotion uses the rank plus one.
			string rankAfterPromote = Translations.Translate("guild_members_rank_" + (this.playerInfo.guildRank-1));
			string messageToShow = string.Format(Translations.Translate("guild_members_promote"), this.playerInfo.name, rankAfterPromote);
			GuiManager.gui.ShowFadeOutText(messageToShow, 2.5f, 3f, 0f);
			isPromoted = false;
		}
		else if( isDemoted )
		{
			string rankAfterDemote = Translations.Translate("guild_members_rank_" + (this.playerInfo.guildRank+1));
			string messageToShow = string.Format(Translations.Translate("guild_members_demote"), this.playerInfo.name, rankAfterDemote);
			GuiManager.gui.ShowFadeOutText(messageToShow, 2.5f, 3f, 0f);
			isDemoted = false;
		}
		
		// The message is shown first, and then the reply goes to the window's member handler, as a
		// kick reply does.
		guildWindowScript.OnMembersRequestedCallback(response);
	}
	
	public void OnDemotePlayerClicked()
	{
		isDemoted = true;
		ApiService.instance.Call(string.Format("members/{0}/demote.json", this.playerInfo.guildMemberId), null, OnPromoteDemoteCallback, true);
	}
}
