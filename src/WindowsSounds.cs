/*
 * Holds window and dialog sounds. The trade ambient is swapped with the village ambient so only
 * one of them plays.
 */
using UnityEngine;

public class WindowsSounds : SoundManager {

	public static WindowsSounds instance;

	public AudioSource TradeAmbient;
	public AudioSource MessagesDelete;
	public AudioSource MessagesSend;

	public AudioSource DiscoveryTapToUnlock;
	public AudioSource DiscoveryRelationsBlink;

	public AudioSource GemsPurchase;

	public AudioSource[] KingdomEvents;
	public AudioSource KingdomJoin;

	public AudioSource QuestFinish;
	public AudioSource QuestClaim;

	void Awake()
	{
		instance = this;
	}

	public void PlayTradeAmbient()
	{
		// The isPlaying guard stops a repeat call from restarting the fade. The village ambient
		// fades out while the trade ambient fades in.
		if (StaticData.playAudio && !TradeAmbient.isPlaying)
		{
			StartCoroutine(FadeInAudio(TradeAmbient, 1f, 1f));
			if (VillageSounds.instance != null)
			{
				VillageSounds.instance.StopVillageAmbient();
			}
		}
	}

	public void StopTradeAmbient()
	{
		// The trade ambient fades out over half a second while the village loop fades back in to
		// 0.4.
		if (TradeAmbient.isPlaying)
		{
			StartCoroutine(FadeOutAudio(TradeAmbient, 0.5f, 1f));
			if (VillageSounds.instance != null)
			{
				VillageSounds.instance.StartVillageAmbient();
			}
		}
	}

	public void PlayKingdomEvent(int eventId)
	{
		// Event ids outside the array are ignored without sound.
		if (eventId >= 0 && eventId < KingdomEvents.Length)
		{
			Play(KingdomEvents[eventId]);
		}
	}

}
