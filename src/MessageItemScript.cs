using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class represents the Item prefab in the Messages scroller. The client populates the UI members of the prefab, in the scroller's Populate Cell Delegate.
/// </summary>
public class MessageItemScript : EnhancedUI.CustomEnhancedScroller.CustomEnhancedScrollerCellView
{
    public int authorId;							///< The owner ID
    public string authorName;					///< The user that owns the message
    public Text messageText;					///< Reference to the message text attached to this object
    public RawImage avatar;						///< Reference to the avatar image attached to this object
    public Text timeText;						///< Reference to the time text attached to this object

    public int requestId = -1;					///< Reference to the request id
    public int guildId = -1;                    ///< Reference to the Guild id
    public GameObject messageConfirmationObject;	///< Reference to the messageConfirmation to get an answer from a player when sending him message yourself

    public MessagesWindowScript messageWindow;

    public Text playerNameText;						///< Reference to the playerName text attached to this object
    public GameObject lowerRankText;					///< Reference to the lowerRank text attached to this object

    public Button acceptButton;					///< Reference to the accept button
    public Button cancelButton;					///< Reference to the cancel button

    /// <summary>
    /// Fills this cell with the given message. The scroller recycles views so this function
    /// may be called many times for one cell.
    /// </summary>
    /// <param name="messageInstance">The message shown by this cell</param>
    /// <param name="messageWindow">The messages window that owns the scroller</param>
    public void Populate(Message messageInstance, MessagesWindowScript messageWindow)
    {
        this.authorId = messageInstance.authorId;
        this.authorName = messageInstance.authorName;
        this.messageWindow = messageWindow;

        this.messageText.text = messageInstance.message;
        this.timeText.text = StaticData.ServerUnixToLocalFormatedDateTime(messageInstance.time);

        // If is the last responded PM
        if (MessagesWindowScript.instantMessagePartnerId != 0 && authorId == MessagesWindowScript.instantMessagePartnerId)
        {
            if (MessagesWindowScript.instantMessageAvatar != null) { avatar.texture = MessagesWindowScript.instantMessageAvatar; }
            else
            {
                // If The NEIGHBOR is in Neighbors dict.
                if (StaticData.Neighbors.ContainsKey(authorId))
                {
                    ApiService.instance.DownloadTexture(StaticData.Neighbors[authorId].avatarLink, AvatarCallback);
                }
            }
        }
        else // If is a responded PM, but we wrote after him
        {
            if (messageInstance.authorAvatar != null) { avatar.texture = messageInstance.authorAvatar; }
            else
            {
                // An empty link skips the download, leaving the previous texture of a recycled
                // cell.
                if (messageInstance.avatarLink != string.Empty)
                {
                    ApiService.instance.DownloadTexture(messageInstance.avatarLink, AvatarCallback);
                }
            }
        }

        if (this.playerNameText != null) { this.playerNameText.text = authorName; }

        this.CheckIfNewMessage(messageInstance);
    }

    /// <summary>
    /// Populates the message confirmation.
    /// </summary>
    public void PopulateMessageConfirmation()
    {
        this.messageConfirmationObject.SetActive(true);
    }

    public void OnAvatarClicked()
    {
        Vector2 coords = this.avatar.rectTransform.position;
        coords.x += this.avatar.rectTransform.rect.width;

        int verticalDirection = 1;
        if (this.avatar.transform.position.y < this.messageWindow.playerMenu.rect.height * 1.2f) { verticalDirection = -1; }

        this.messageWindow.OnOpenPlayerMenu(coords, this.authorName, this.authorId, verticalDirection);
    }

    public void PopulateGuildRequest(Message message, MessagesWindowScript messageWindow)
    {
        this.requestId = message.requestId;
        this.guildId = message.guildId;

        this.authorId = message.authorId;
        this.authorName = message.authorName;
        this.messageWindow = messageWindow;

        if (this.playerNameText != null) { this.playerNameText.text = this.authorName; }

        if (message.authorAvatar != null) { avatar.texture = message.authorAvatar; }
        else { ApiService.instance.DownloadTexture(message.avatarLink, AvatarCallback); }

        if (this.timeText != null) { this.timeText.text = StaticData.ServerUnixToLocalFormatedDateTime(message.time); }

        // Ranks below 3 may answer join requests; higher rank numbers see both buttons disabled
        // and grayed.
        if (StaticData.Player.guildRank < 3)
        {
            if (this.lowerRankText != null) { this.lowerRankText.SetActive(false); }
        }
        else
        {
            if (this.lowerRankText != null) { this.lowerRankText.SetActive(true); }

            this.acceptButton.interactable = false;
            GuiManager.gui.SetToGrayscale(this.acceptButton.gameObject, true);

            this.cancelButton.interactable = false;
            GuiManager.gui.SetToGrayscale(this.cancelButton.gameObject, true);
        }

        this.CheckIfNewMessage(message);
    }

    private void CheckIfNewMessage(Message messageInstance)
    {
        // Highlights the time when the message is unread from someone else, or its id is in the
        // window's unread guild message or request sets. A messageId of 0 and a requestId of -1
        // mean no such id.
        if ( (messageInstance.unreadMessage && authorId != StaticData.Player.id) ||
            (messageInstance.messageId != 0 && this.messageWindow.unreadGuildMessagesId.Contains(messageInstance.messageId)) ||
            (messageInstance.requestId != -1 && this.messageWindow.unreadGuildRequestsId.Contains(messageInstance.requestId)) )
        {
            this.timeText.color = new Color(0.9254902f, 0.6901961f, 0.07450981f);
        }
        else { this.timeText.color = Color.white; }
    }

    /// <summary>
    /// Shows the downloaded avatar.
    /// </summary>
    /// <param name="avatarTx">The downloaded texture.</param>
    /// <param name="error">The download error, if any.</param>
    void AvatarCallback(Texture2D avatarTx, string error)
    {
        if (avatarTx != null && avatar != null)
        {
            avatar.texture = avatarTx;

            // If avatar is from last read conversation
            if (MessagesWindowScript.instantMessagePartnerId != 0 && this.messageWindow.currentCoversationPartnerAvatar == null)
            {
                this.messageWindow.currentCoversationPartnerAvatar = avatarTx;
            }
        }
    }

    public void SendYourselfDone(string response)
    {
        // A response that does not parse to an object still shows the confirmation; only an error
        // key stops it.
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;

        if (dict != null)
        {
            if (dict.ContainsKey("error"))
            {
    		    GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString(), null, "error_ok");
                return;
            }

            StaticData.ParseJsonData(dict, true);
            HeaderManager.instance.Populate(true);
        }


        this.messageConfirmationObject.SetActive(true);
    }

    /// <summary>
    /// Accepts the member.
    /// </summary>
    public void OnAcceptMemberClicked()
    {
        if (this.requestId != -1)
        {
            ApiService.instance.Call("guilds/accept_member/" + this.requestId + ".json", null, this.AcceptMemberCallback, false);
        }
    }

    public void AcceptMemberCallback(string response)
    {
        var dict = Json.Deserialize(response) as Dictionary<string, object>;

        // dict is not null-checked here, so a response that does not parse to an object throws.
        if (dict.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(dict["error"].ToString(), null, "error_ok");
            return;
        }

        // A success reply carries accept_message; a reply without it or an error is treated as the
        // kingdom being full.
        if (dict.ContainsKey("accept_message"))
        {
            this.messageWindow.OnAcceptRequestCallback(response);
            this.messageWindow.RemoveItem(this.gameObject);
        }
        else
        {
            // Kingdom is full
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("messages_kingdom_full"), null, "error_ok");
        }
    }

    /// <summary>
    /// Cancels the member.
    /// </summary>
    public void OnCancelMemberRequestClicked()
    {
        if (this.requestId != -1)
        {
            ApiService.instance.Call("guilds/cancel_request/" + this.requestId + ".json", null, this.CancelMemberCallback, false);
        }
    }

    /// <summary>
    /// Cancels the member.
    /// </summary>
    /// <param name="response">Response.</param>
    public void CancelMemberCallback(string response)
    {
        // Removes the request from the list whatever the server answered.
        this.messageWindow.RemoveItem(this.gameObject);
    }
}
