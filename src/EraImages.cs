/*
 * Finds age icon sprites in the Ages resource folder by name, caching the sprites and their names
 * in parallel arrays.
 */
using System;
using UnityEngine;

public static class EraImages
{
	private static Sprite[] Icons;
	private static string[] IconsNames;

	public static Sprite getIcon(string name)
	{
		// Names are matched exactly, so only assets with lowercase names can be found.
		name = name.ToLower();
		// Loading happens on first use. An empty folder leaves the array empty, so the load runs
		// again on every call.
		if (Icons == null || Icons.Length <= 0)
		{
			Icons = Resources.LoadAll<Sprite>("Ages");
			IconsNames = new string[Icons.Length];
			for (var i = 0; i < IconsNames.Length; i++)
			{
				IconsNames[i] = Icons[i].name;
			}
		}
		if (Array.IndexOf(IconsNames, name) == -1)
		{
			Debug.LogError("Sprite not found: Ages/" + name);
			return new Sprite();
		}
		return Icons[Array.IndexOf(IconsNames, name)];
	}

	public static Sprite GetSmallAge(int age)
	{
		// For example, age 3 looks up "small_age_3".
		return getIcon("small_age_" + age);
	}

	public static Sprite GetBigAge(int age)
	{
		return getIcon("big_age_" + age);
	}

}
