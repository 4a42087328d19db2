using UnityEngine;

/// <summary>
/// Plain data for a message or a kingdom join request; requestId -1 marks a message that is not a
/// request.
/// </summary>
public class Message
{
    /// <summary>
    /// Set for join requests; CheckIfNewMessage and the accept and cancel actions treat -1 as none.
    /// </summary>
    public int requestId;
    public int guildId;
    /// <summary>
    /// Zero means no guild message id for the unread lookup.
    /// </summary>
    public int messageId;

    /// <summary>
    /// The conversation ID
    /// </summary>
    public int conversationId;

    /// <summary>
    /// The authors unique ID
    /// </summary>
    public int authorId;

    /// <summary>
    /// Name of the author (user)
    /// </summary>
    public string authorName;

    /// <summary>
    /// The time the message was posted. Expressed in seconds
    /// </summary>
    public int time;

    /// <summary>
    /// The contents of the actual message
    /// </summary>
    public string message;

    /// <summary>
    /// The downloaded texture for the author avatar
    /// </summary>
    public Texture authorAvatar;

    /// <summary>
    /// The link to download the avatar
    /// </summary>
    public string avatarLink;

    /// <summary>
    /// Is the message unread.
    /// </summary>
    public bool unreadMessage;
}
