/*
 * Base class for the scene sound components. Each helper here returns without sound when
 * StaticData.playAudio is off. The fade coroutines must be started with StartCoroutine on a live
 * component.
 */
using UnityEngine;
using System.Collections;

public class SoundManager : MonoBehaviour {

	public void Play(AudioSource sound)
	{
		if (StaticData.playAudio)
		{
			sound.Play();
		}
	}

	public void PlayOneShot(AudioSource sound)
	{
		if (StaticData.playAudio)
		{
			sound.PlayOneShot(sound.clip);
		}
	}

	public void PlayWithDelay(AudioSource sound, float delay)
	{
		if (StaticData.playAudio)
		{
			sound.PlayDelayed(delay);
		}
	}

	/// <summary>
	/// Starts the source at volume 0 and raises it linearly each frame. With totalTime 2 and
	/// endVolume 1, the volume is 0.25 after 0.5 seconds.
	/// </summary>
	public IEnumerator FadeInAudio(AudioSource source, float totalTime = 1f, float endVolume = 1f)
	{
		if (!StaticData.playAudio)
		{
			yield break;
		}

		float currentTime = 0f;
		source.volume = 0;
		source.Play();
		while (currentTime < totalTime)
		{
			source.volume = Mathf.Lerp(0f, endVolume, currentTime/totalTime);
			currentTime += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		// The loop stops before the ratio reaches 1, so the exact end volume is set here.
		source.volume = endVolume; 
	}

	/// <summary>
	/// Jumps to startVolume, lowers it linearly to 0 over totalTime, then stops the source. The
	/// volume left after Stop is whatever the last frame set.
	/// </summary>
	public IEnumerator FadeOutAudio(AudioSource source, float totalTime = 0.5f, float startVolume = 1f)
	{
		if (!StaticData.playAudio)
		{
			yield break;
		}

		float currentTime = 0f;
		source.volume = startVolume;
		while (currentTime < totalTime)
		{
			source.volume = Mathf.Lerp(startVolume, 0f, currentTime/totalTime);
			currentTime += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		source.Stop();
	}
}
