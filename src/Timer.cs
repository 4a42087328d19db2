/*
 * A one-shot countdown that calls Callback with CallbackParam once CountDown reaches zero. It then
 * removes itself, and also its GameObject if DestoryTheGameObject is set.
 */
using UnityEngine;

public class Timer : MonoBehaviour {
	
	public float CountDown;
	public System.Action<object> Callback;
	public object CallbackParam;
	public bool DestoryTheGameObject;
	public bool Pause;

	void FixedUpdate ()
	{
		if (Pause)
		{
			return;
		}
		// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the count drops by
		// that amount each physics step. Pause stops it.
		CountDown -= Time.deltaTime;
		if (CountDown <= 0)
		{
			if (Callback != null)
			{
				Callback(CallbackParam);
			}
			if (DestoryTheGameObject)
			{
				Destroy(gameObject);
			}
			// Removing the component ensures the callback runs only once.
			Destroy(this);
		}
	}
}
