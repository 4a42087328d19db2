/*
 * Plays the tap sound of a military building whose name ends in a one-based number. Other code
 * reaches it through the static instance set in Awake.
 */
using UnityEngine;

public class BuildingsSounds : SoundManager {

	public static BuildingsSounds instance;

	public AudioSource[] MillitaryBuildings;
	public AudioSource Scaffold;

	void Awake()
	{
		instance = this;
	}

	public void OnBuildingTap(string building_name)
	{
		if (!StaticData.playAudio)
		{
			return;
		}

		if (building_name.StartsWith("military_"))
		{
			// The text after the prefix is parsed as a one-based number, so "military_3" selects
			// index 2; a suffix that is not an integer makes int.Parse throw.
			int barack_number = int.Parse(building_name.Replace("military_", string.Empty)) - 1;
			// Indices outside the array, and slots left unassigned, are skipped without sound.
			if (MillitaryBuildings.Length > barack_number && barack_number >= 0 && MillitaryBuildings[barack_number] != null)
			{
				Play(MillitaryBuildings[barack_number]);
			}
		}
	}
}
