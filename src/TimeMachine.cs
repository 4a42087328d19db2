/*
 * Shows one level object for each rank of the player's event machine, and animates them only while
 * a machine event is still pending. It runs once at Start and is exposed through a static
 * instance.
 */
using UnityEngine;

public class TimeMachine : MonoBehaviour {

	public static TimeMachine instance;

	public GameObject[] LevelObject;
	private bool activeAnimation;

	void Awake()
	{
		instance = this;
	}

	// Use this for initialization
	void Start ()
	{
		Populate();
	}

	void Populate()
	{
		if (StaticData.MyEventMachine == null)
		{
			return;
		}
		// An event counts as active only while its eventTime is later than the server's current
		// time.
		activeAnimation = StaticData.MyEventMachine.MachineEvent != null && StaticData.MyEventMachine.MachineEvent.eventTime > ServerTime.GetTime();

		for (int i=0; i<LevelObject.Length; i++)
		{
			if (LevelObject[i] != null)
			{
				// Objects are shown by index below rank. With rank 3, indices 0, 1 and 2 are shown
				// and the rest are hidden; null slots are left as they are.
				if (i < StaticData.MyEventMachine.rank)
				{
					LevelObject[i].SetActive(true);
					Animator[] anim = LevelObject[i].transform.GetComponentsInChildren<Animator>();
					for (int j = 0; j < anim.Length; j++)
					{
						anim[j].enabled = activeAnimation;
					}
				}
				else
				{
					LevelObject[i].SetActive(false);
				}
			}
		} 
	}

}
