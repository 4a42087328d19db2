using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class represents the Item prefab in the Conversations scroller. The client populates the UI members of the prefab, in the scroller's Populate Cell Delegate.
/// </summary>
public class ConvesationItemScript : EnhancedUI.CustomEnhancedScroller.CustomEnhancedScrollerCellView
{
	public string avatarURL;					///< The url to get the avatar
	public int partnerID;					    ///< The conversation's owner ID
	public int conversationID;                  ///< The conversation ID
    public int lastMessageDate;                 ///< The last message date in this conversation (unix ts)
	public string partnerName;					///< The user that owns the conversation
	
	public RawImage avatarImage;				///< Reference to avatar image
	public Text partnerNameText;				///< Reference to the partner name text
	public Text lastMessageDateText;			///< Reference to the last message date text
    public GameObject unreadBackground;
    public GameObject readBackground;

    public MessagesWindowScript messagesWindow;
    private Conversation conversation;

	/// <summary>
	/// Fills this cell with the given conversation. The scroller recycles views so this function
	/// may be called many times for one cell.
	/// </summary>
	/// <param name="conversation">The conversation shown by this cell</param>
	/// <param name="messagesWindowInstance">The messages window that owns the scroller</param>
	public void Populate(Conversation conversation, MessagesWindowScript messagesWindowInstance)
	{
        this.conversation = conversation;
		avatarURL = conversation.avatarURL;                      
		partnerID = conversation.partnerID;
		partnerName = conversation.partnerName;
        lastMessageDate = conversation.lastMessageDate;
        conversationID = conversation.conversationID;

		// update the UI fields
		partnerNameText.text = conversation.partnerName;
        lastMessageDateText.text = StaticData.ServerUnixToLocalFormatedDateTime(lastMessageDate);

        this.messagesWindow = messagesWindowInstance;

		// Downloads the avatar
		ApiService.instance.DownloadTexture(avatarURL, AvatarCallback);

        // Unread state lives in the window's unreadConversations set, not in the conversation, so
        // it survives cell recycling.
        if (this.messagesWindow.unreadConversations.Contains(conversationID))
        {
            readBackground.SetActive(false);
            unreadBackground.SetActive(true);
        }
        else
        {
            unreadBackground.SetActive(false);
            readBackground.SetActive(true);
        }
    }


    /// <summary>
    /// Shows the downloaded avatar.
    /// </summary>
    /// <param name="avatarTx">The downloaded texture.</param>
    /// <param name="error">The download error, if any.</param>
    void AvatarCallback(Texture2D avatarTx, string error)
    {
        if (avatarTx != null && avatarImage != null)
        {
            avatarImage.texture = avatarTx;
        }
    }

    /// <summary>
    /// Deletes this conversation.
    /// </summary>
    public void DeleteConversation()
	{
		if (this.messagesWindow == null)
		{
			return;
		}

        this.messagesWindow.DeleteConversation(conversation);

    }

    public void OnItemClicked()
    {
        if (this.messagesWindow == null)
        {
            return;
        }

        // Clears the unread mark before requesting, so the cell shows as read on its next refresh.
        if (this.messagesWindow.unreadConversations.Contains(this.conversationID))
        {
            this.messagesWindow.unreadConversations.Remove(this.conversationID);
        }

        this.messagesWindow.currentConversationInitialCall = true;

        // Request conv
        this.messagesWindow.RequestConversation(this.partnerID, this.avatarImage.texture, this.partnerName);
    }

	public void OnAvatarClicked()
	{
        Vector2 coords = this.avatarImage.rectTransform.position;
        coords.x += this.avatarImage.rectTransform.rect.width;

        int verticalDirection = 1;
        // Opens the menu downward when the avatar sits within 1.2 menu heights of the screen
        // bottom, so it stays on screen.
        if (this.avatarImage.transform.position.y < this.messagesWindow.playerMenu.rect.height * 1.2f) { verticalDirection = -1; }

        this.messagesWindow.OnOpenPlayerMenu(coords, this.partnerName, this.partnerID, verticalDirection);
    }

	/// <summary>
	/// This function is called by EnhancedScroller and it is the cell view's
	/// opportunity to update its UI
	/// </summary>
	public override void RefreshCellView()
	{
        // Reads by dataIndex from the window's list; messagesWindow must be set by an earlier
        // Populate.
        var data = this.messagesWindow.scrollManager.conversations[this.dataIndex];
        Populate(data, this.messagesWindow);
    }
}
