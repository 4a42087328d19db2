/*
 * Holds the unit sounds and plays unit voice clips in turn, with at least three seconds of real
 * time between them.
 */
using UnityEngine;

public class UnitsSounds : SoundManager {

	public static UnitsSounds instance;

	public AudioSource MilitaryTap;
	public AudioSource Chains;
	public AudioSource MaxLimit;
	public AudioSource GoodAct;
	public AudioSource BadAct;
	public AudioSource StartAttack;

	private int lastUnitSoundIndex = 0;
	private float lastUnitSound = 0f;
	private float timeBetweenUnitSounds = 3f;

	void Awake()
	{
		instance = this;
	}

	public void PlayUnitSound(ref AudioSource[] sounds)
	{
		// Calls within three seconds of the last played sound are dropped; an empty array does not
		// reset the clock.
		if (lastUnitSound + timeBetweenUnitSounds > Time.realtimeSinceStartup)
		{
			return;
		}
		if (sounds.Length == 0)
		{
			return;
		}
		lastUnitSound = Time.realtimeSinceStartup;
		// Clips play in order. With three clips the calls play indices 0, 1 and 2; after that, the
		// first clip plays and the index resets to 0.
		if (sounds.Length > lastUnitSoundIndex)
		{
			Play(sounds[lastUnitSoundIndex]);
			lastUnitSoundIndex++;
		}
		else
		{
			Play(sounds[0]);
			lastUnitSoundIndex = 0;
		}
	}
}
