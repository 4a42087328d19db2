/*
 * Fills one contributor row. Name, description and the blueprint icon are set at once, while the
 * avatar is requested through ApiService.DownloadTexture and applied in AvatarCallback when it
 * arrives.
 */
using UnityEngine;
using UnityEngine.UI;
public class WonderContributer : MonoBehaviour 
{
	public RawImage Avatar;
	public GameObject BlueprintIcon;
	public Text txtName;
	public Text txtDescription;

	public void Populate(string avatarURL, string name, string description, bool blueprints)
	{
		ApiService.instance.DownloadTexture(avatarURL, AvatarCallback);
		BlueprintIcon.SetActive(blueprints);
		txtName.text = name;
		txtDescription.text = description;
	}
	void AvatarCallback(Texture2D avatarTx, string error)
	{
		// On failure, the previous texture stays and only the error is logged.
		if(avatarTx != null)
		{
			Avatar.texture = avatarTx;
		}else{
			Debug.Log("Unable to download avatar " + error);
		}
	}
}
