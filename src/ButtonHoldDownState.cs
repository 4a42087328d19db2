/*
 * Reports a value that grows while a UI button is held. Pointer down resets the timer and starts
 * reporting, and pointer up stops it. On each physics step in between, CallbackMethod receives an
 * int interpolated from minValue to maxValue over TimeToMax seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonHoldDownState : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public float minValue = 1f;
	public float maxValue = 10f;
    //Max number after TimeToMax
    public float TimeToMax = 4;
	[HideInInspector]
	public Action<int> CallbackMethod;

	bool btnHolded = false;
	float timeDown = 0;

	#region IPointerDownHandler implementation

	public void OnPointerDown(PointerEventData eventData)
	{
		timeDown = 0;
		btnHolded = true;
	}

	#endregion

	#region IPointerUpHandler implementation

	public void OnPointerUp(PointerEventData eventData)
	{
		btnHolded = false;
	}

	#endregion

	void FixedUpdate ()
	{
		if(btnHolded && CallbackMethod != null)
		{
			timeDown += Time.deltaTime;
			// Lerp clamps once TimeToMax has passed, and the cast truncates; with 1, 10 and 4, two
			// seconds gives 5.5, which is reported as 5.
			CallbackMethod(
				(int)Mathf.Lerp(minValue, maxValue, timeDown/TimeToMax)
			);
		}
	}
}
