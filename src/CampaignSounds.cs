/*
 * Drives the campaign map's audio through the static instance set in Awake. On wake it fades in
 * the seven island loops and the volcano loop together. Travel popups duck those loops to 0.1
 * while their own ambient plays, and restore them to full volume when they end. StopIslandAmbient
 * fades all eight out. Every public method except PlayTravelNotPossiblePopupTapOk checks
 * StaticData.playAudio itself; that one relies on the same check inside the inherited Play.
 */
using UnityEngine;

public class CampaignSounds : SoundManager {

	public static CampaignSounds instance;

	public AudioSource Tap;
	public AudioSource TravelPopupAmbient;
	public AudioSource TravelPopupOpens;
	public AudioSource TravelPopupTapTravel;
	public AudioSource TravelNotPossiblePopupOpens;
	public AudioSource TravelNotPossiblePopupTapOk;
	public AudioSource[] TravelInProgressPopupAmbient;
	public AudioSource TravelInProgressPopupAmbientOpens;
	public AudioSource TravelInProgressPopupAmbientTapArriveNow;

	//ambients:
	public AudioSource Island1Ambient;
	public AudioSource Island2Ambient;
	public AudioSource Island3Ambient;
	public AudioSource Island4Ambient;
	public AudioSource Island5Ambient;
	public AudioSource Island6Ambient;
	public AudioSource Island7Ambient;
	public AudioSource VolcanoAmbient;

	public AudioSource CityPopupTapBuy;
	public AudioSource RitualAnimation;

	public AudioSource AttackProvince;
	public AudioSource BuyProvince;
	
	void Awake()
	{
		instance = this;

		// Each loop starts at volume 0 and rises to 1 over two seconds; all eight coroutines run
		// in parallel on this component.
		if (StaticData.playAudio)
		{
			StartCoroutine(FadeInAudio(Island1Ambient, 2f, 1f));
			StartCoroutine(FadeInAudio(Island2Ambient, 2f, 1f));
			StartCoroutine(FadeInAudio(Island3Ambient, 2f, 1f));
			StartCoroutine(FadeInAudio(Island4Ambient, 2f, 1f));
			StartCoroutine(FadeInAudio(Island5Ambient, 2f, 1f));
			StartCoroutine(FadeInAudio(Island6Ambient, 2f, 1f));
			StartCoroutine(FadeInAudio(Island7Ambient, 2f, 1f));
			StartCoroutine(FadeInAudio(VolcanoAmbient, 2f, 1f));
		}
	}
	
	/// <summary>
	/// Sets all eight ambient loops to the same absolute volume; the popup methods use 0.1 to duck
	/// them and 1 to restore them.
	/// </summary>
	public void SetIslandAmbientVolume(float vol)
	{
		if (StaticData.playAudio)
		{
			Island1Ambient.volume = vol;
			Island2Ambient.volume = vol;
			Island3Ambient.volume = vol;
			Island4Ambient.volume = vol;
			Island5Ambient.volume = vol;
			Island6Ambient.volume = vol;
			Island7Ambient.volume = vol;
			VolcanoAmbient.volume = vol;
		}
	}

	public void StopIslandAmbient()
	{
		if (StaticData.playAudio)
		{
			// Each fade first sets the volume to 1, whatever it was before, then lowers it to 0
			// over half a second and stops the source.
			StartCoroutine(FadeOutAudio(Island1Ambient, 0.5f, 1f));
			StartCoroutine(FadeOutAudio(Island2Ambient, 0.5f, 1f));
			StartCoroutine(FadeOutAudio(Island3Ambient, 0.5f, 1f));
			StartCoroutine(FadeOutAudio(Island4Ambient, 0.5f, 1f));
			StartCoroutine(FadeOutAudio(Island5Ambient, 0.5f, 1f));
			StartCoroutine(FadeOutAudio(Island6Ambient, 0.5f, 1f));
			StartCoroutine(FadeOutAudio(Island7Ambient, 0.5f, 1f));
			StartCoroutine(FadeOutAudio(VolcanoAmbient, 0.5f, 1f));
		}
	}

	public void StartTravelPopupAmbient()
	{
		if (StaticData.playAudio)
		{
			// Ducks the island loops so the popup ambient is heard over them;
			// EndTravelPopupAmbient restores them to 1.
			SetIslandAmbientVolume(0.1f);
			TravelPopupAmbient.Play();
		}
	}

	public void EndTravelPopupAmbient()
	{
		if (StaticData.playAudio)
		{
			SetIslandAmbientVolume(1f);
			TravelPopupAmbient.Stop();
		}
	}


	public void StartTravelInProgressPopupAmbient()
	{
		if (!StaticData.playAudio)
			return;
		SetIslandAmbientVolume(0.1f);
		// The integer overload of Random.Range excludes its upper bound, so with three sources the
		// index is 0, 1 or 2.
		int index = Random.Range(0, TravelInProgressPopupAmbient.Length);
		TravelInProgressPopupAmbient[index].Play();
	}
	
	public void EndTravelInProgressPopupAmbient()
	{
		if (!StaticData.playAudio)
			return;
		SetIslandAmbientVolume(1f);
		// The chosen index is not stored, so every variant is stopped to be sure the one that
		// played ends.
		foreach (AudioSource source in TravelInProgressPopupAmbient)
		{
			source.Stop();
		}
	}

	public void PlayTap()
	{
		if (StaticData.playAudio)
		{
			Play(Tap);
		}
	}

	public void PlayTravelNotPossiblePopupTapOk()
	{
		Play(TravelNotPossiblePopupTapOk);
	}
}
