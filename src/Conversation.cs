using UnityEngine;

/// <summary>
/// Plain data for one conversation row; ConvesationItemScript copies these fields on every
/// Populate.
/// </summary>
public class Conversation {
    /// <summary>
    /// The avatar of the conversation's owner
    /// </summary>
    public string avatarURL;

    /// <summary>
    /// The user that owns the conversation
    /// </summary>
	public int partnerID;

    /// <summary>
    /// The conversation ID
    /// </summary>
    public int conversationID;

    /// <summary>
    /// The last message date in this conversation (unix ts)
    /// </summary>
    public int lastMessageDate;

    /// <summary>
    /// The name of the conversation's owner
    /// </summary>
    public string partnerName;
}
