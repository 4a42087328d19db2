/*
 * Plays the village ambient loop, and a delayed welcome for a castle at tutorial step 0 that is
 * not in an attack campaign. Tap and gather sounds go through the inherited Play.
 */
using UnityEngine;

public class VillageSounds : SoundManager {

	public static VillageSounds instance;

	public AudioSource VillageAmbient;
	public AudioSource VillageWelcome;

	public AudioSource Tap;
	public AudioSource TapToGather;
	public AudioSource TapToSell;
	public AudioSource DropOnBuilding;

	void Awake()
	{
		instance = this;
	}

	void Start ()
	{
		if (StaticData.playAudio)
		{
			StartVillageAmbient();
			if (StaticData.MyCastle != null && 
			    StaticData.MyCastle.tutorial_step == 0 &&
			    StaticData.AttackCampaignSubRegion == null)
			{
				PlayWithDelay(VillageWelcome, 1.5f);
			}
		}
	}

	/// <summary>
	/// Fades the loop in to 0.4 over one second. WindowsSounds calls this and StopVillageAmbient to
	/// switch with the trade ambient, and FadeInAudio applies the playAudio check.
	/// </summary>
	public void StartVillageAmbient()
	{
		StartCoroutine(FadeInAudio(VillageAmbient, 1f, 0.4f));
	}

	public void StopVillageAmbient()
	{
		StartCoroutine(FadeOutAudio(VillageAmbient, 1f, 0.4f));
	}

	public void PlayTap()
	{
		Play(Tap);
	}

	public void OnTapToGather()
	{
		Play(TapToGather);
	}
}
