/*
 * Polls for new messages once at start and then about every callPeriod seconds of fixed-step time.
 */
using UnityEngine;

public class ServerPush : MonoBehaviour {

	public MessagesWindowScript messageWindowScript;

	private float timer = 0;
	public float callPeriod = 10f;
	
	void Start ()
	{
		messageWindowScript.CheckForNewMessages();
	}
	
	void FixedUpdate ()
	{
		// The timer counts up by the fixed timestep. With callPeriod 10, a poll fires on the first
		// step after 10 seconds, and the count then restarts from 0.
		if (timer > callPeriod)
		{
			if (messageWindowScript != null)
				messageWindowScript.CheckForNewMessages();
			timer = 0;
		}
		else
		{
			timer += Time.fixedDeltaTime;
		}
	}
}
