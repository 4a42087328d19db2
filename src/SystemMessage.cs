using UnityEngine;

/// <summary>
/// Data record for one system message. Its string fields start empty, not null, and its type can
/// change its cell height.
/// </summary>
public class SystemMessage {
    public int id;
    public SystemMessageType type;
    public bool isShown;
    public string body = string.Empty;
    public int amount;
    public int contributionPosition;
    public string wonderOwnerName = string.Empty;
    public string kingdomName = string.Empty;
    public int createdAt;
    public string kickedBy = string.Empty;
}
