/*
 * Plain data for one social list entry; SocialItemScript reads it and sets alreadyShown.
 */
using UnityEngine;

public class SocialItem {
	public string playerAvatarURL;
	public string playerName;
	public int playerId;
	public int sosSubRegionId;
	public int itemCategory;
	public int age;
	public int nextActionCooldown;
	public int lockedUntil;
	public bool alreadyShown;
}
