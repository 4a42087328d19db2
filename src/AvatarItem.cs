/*
 * Shows one selectable avatar picture: Populate stores the owning profile window and slot index,
 * then loads the image through a coroutine, reusing the cached default texture when the URL
 * matches it. OnClick passes this slot's index and the texture currently on the RawImage back to
 * that window.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AvatarItem : MonoBehaviour
{
	private PlayerProfileWindow profileWindow;
	private int index;
	
	public RawImage rawImageComponent;
	
	#region PUBLIC METHODS
	public void Populate(string url, int index, PlayerProfileWindow profileWnd)
	{
		profileWindow = profileWnd;
		this.index = index;

		// Only an exact empty string skips loading, and the image keeps whatever texture it
		// already had.
		if(url != string.Empty)
		{
			StartCoroutine(GetTexture(url));
		}
	}
	
	public void OnClick()
	{
		if(this.profileWindow != null)
		{
			profileWindow.OnAvatarChoosed(this.index, this.rawImageComponent.texture);
		}
	}
	#endregion
	
	#region PRIVATE METHODS
	private IEnumerator GetTexture(string url)
	{
		if(url == ApiService.defaultAvatarUrl && ApiService.defaultAvatarTexture != null)
		{
			AssignImage(ApiService.defaultAvatarTexture);
		}
		else
		{
			WWW www = new WWW(url);
			
			yield return www;
			
			// A failed download is only logged, so the previous texture stays on screen.
			if (www.error != null)
			{
				Debug.Log(string.Format("Unable to download texture from URL {0} with error {1}", url, www.error));
			}
			else
			{
				AssignImage(www.texture);
			}
		}
	}
	
	private void AssignImage(Texture2D texture)
	{
		if(this.rawImageComponent != null)
		{
			this.rawImageComponent.texture = texture;
		}
	}
	#endregion
}
