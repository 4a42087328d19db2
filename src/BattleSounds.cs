/*
 * Holds the battle audio sources and exposes the most recently awakened component through the
 * static instance field.
 */
using UnityEngine;

public class BattleSounds : SoundManager {

	public static BattleSounds instance;

	public AudioSource ReportIsLoaded;

	public AudioSource Victory;
	public AudioSource Defeat;
	public AudioSource DestroyCastle;
	public AudioSource DestroyBuilding;

	void Awake()
	{
		instance = this;
	}
}
