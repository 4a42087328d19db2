/*
 * Lets a press on the tech tree interrupt its scroll animation: a running scrolling coroutine is
 * stopped and cleared, and the animation overlay is hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TechTreeScrollerAnimation:MonoBehaviour, IPointerDownHandler
{
	public TechnologyWindowScript scienceWindowScript;

	public void OnPointerDown(PointerEventData eventData)
	{
		if(scienceWindowScript.scrollingCoroutine != null)
		{
			StopCoroutine(scienceWindowScript.scrollingCoroutine);
			scienceWindowScript.scrollingCoroutine = null;
		}
		scienceWindowScript.scrollAnimationOverlay.SetActive(false);
	}
}
