using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TextureDownloader : MonoBehaviour
{
    public Image imageComponent;
    public RawImage rawImageComponent;

    private bool isDownloading = false;

    void Awake()
    {
        if (imageComponent == null)
        {
            imageComponent = GetComponent<Image>();
        }

        if (rawImageComponent == null)
        {
            rawImageComponent = GetComponent<RawImage>();
        }
    }

    public void Populate(string avatarLink, bool force = true)
    {
        // isDownloading is cleared only in AssignImage, so after a failed download non-forced
        // calls keep returning here.
        if (isDownloading  && !force)
        {
            return;
        }
        // Coroutines cannot start on an inactive object, so inactive objects and empty links are
        // ignored.
        if (avatarLink != string.Empty && gameObject.activeInHierarchy)
        {
            StartCoroutine(GetTexture(avatarLink));
        }
    }

    private IEnumerator GetTexture(string url)
    {
        isDownloading = true;
        if (url == ApiService.defaultAvatarUrl && ApiService.defaultAvatarTexture != null)
        {
            AssignImage(ApiService.defaultAvatarTexture);
        }
        else
        {
            WWW www = new WWW(url);
            yield return www;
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
        isDownloading = false;
        if (imageComponent != null)
        {
            imageComponent.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        if (rawImageComponent != null)
        {
            rawImageComponent.texture = texture;
        }
    }
}
