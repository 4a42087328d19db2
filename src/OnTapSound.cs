/*
 * Plays a tap sound on pointer down, using the village sounds when present and otherwise the
 * campaign sounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnTapSound : MonoBehaviour, IPointerDownHandler {

	public void OnPointerDown(PointerEventData eventData)
	{
		if (VillageSounds.instance != null)
		{
			VillageSounds.instance.PlayTap();
		}
		else if (CampaignSounds.instance != null)
		{
			CampaignSounds.instance.PlayTap();
		}
	}
}
