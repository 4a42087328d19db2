/*
 * Renders particles through a dedicated camera into a render texture at half the screen
 * resolution. A RawImage then shows that texture in the UI, and the particle transforms are
 * widened to match the screen width. It does nothing if the camera, the image or the transform
 * array is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIParticleManager : MonoBehaviour
{
	public Camera particleCamera;
	public Transform[] particleTransform;
	public RawImage rawImge;


	// Use this for initialization
	void Awake () 
	{

		if(particleCamera == null || rawImge == null || particleTransform == null)
			return;

		// The orthographic size is half the view height in world units, so this makes one world
		// unit match one screen pixel.
		particleCamera.orthographicSize = Screen.height / 2f;
		RenderTexture renderTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 0);
		renderTexture.anisoLevel = 0;
		renderTexture.filterMode = FilterMode.Point;
		renderTexture.wrapMode = TextureWrapMode.Clamp;
		renderTexture.antiAliasing = 1;
		renderTexture.name = "RuntimeRenderTexture";

		// The camera's existing target texture is released before it is swapped for the new
		// runtime texture.
		particleCamera.targetTexture.Release();
		particleCamera.targetTexture = renderTexture;
		rawImge.texture = renderTexture;

		Color c = rawImge.color;
		c.a = 255;
		rawImge.color = c;

		for (int i = 0; i < particleTransform.Length; i++)
		{
			// The loop returns at the first null entry, so later transforms keep their scale.
			if(particleTransform[i] == null)
				return;
			// The width is scaled relative to 1024 pixels, so a 2048-pixel-wide screen gives an x
			// scale of 2.
			particleTransform[i].localScale = new Vector3 ( Screen.width / 1024f, 1f, 1f);
		}
	}
}
