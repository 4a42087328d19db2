/*
 * Gives a UI element press feedback. On pointer down it scales targetRect up by ScaleFactor and
 * plays a tap sound, and on pointer up it restores the scale recorded at the first press.
 */
#region Usings

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
#endregion

public class ButtonStateManager : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	#region Fields

	public float ScaleFactor = 1.15f;
	public RectTransform targetRect;
	public bool playSound = true;
	public bool forceCheck = false;

	private Vector3 originalScale;
	private bool firstClick = false;
	#endregion

#region Unity Methods
	private void Awake()
	{
		if(targetRect == null && GetComponent<RectTransform>() != null)
		{
			targetRect = GetComponent<RectTransform>();
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// The scale is captured only on the first press unless forceCheck is set, so repeated
		// presses keep restoring the same size; a scale of 1 becomes 1.15 while held.
		if((!firstClick || forceCheck) && targetRect != null)
		{
			originalScale = targetRect.localScale;
			firstClick = true;
		}

		if(targetRect != null)

			targetRect.localScale = originalScale*ScaleFactor;

		if(playSound)
		{
			// VillageSounds is preferred; CampaignSounds plays only when no village instance
			// exists.
			if(VillageSounds.instance != null)
			{
				VillageSounds.instance.PlayTap();
			}else if(CampaignSounds.instance != null)
			{
				CampaignSounds.instance.PlayTap();
			}
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if(targetRect != null)

			targetRect.localScale = originalScale;

	}
#endregion
}
