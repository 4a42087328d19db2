/*
 * Supplies banner sprites and colours and applies them to a banner's Image components. getIcon
 * loads the Banners resource folder on first use and finds sprites by lowercase name. GetForm,
 * GetFrame and GetSymbol build those names from indices, and PopulateKingdomBanner pairs them with
 * GetColor. Init separately fills arrays from Kingdom/Banners, once per run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public static class KingdomBannerManager
{
	private static Sprite[] allForms;
	private static Sprite[] allFrames;
	private static Sprite[] allSymbols;
	private static Sprite[] Icons;
	private static string[] IconsNames;

	private static bool isInitialized;

	public static void Init()
	{
		if (isInitialized) return;

		allForms = new Sprite[7];
		allFrames = new Sprite[7];

		// i runs from 1 to 7 and D2 pads it, giving banner_background_01 to _07 at indices 0 to 6.
		for (var i = 1; i < 8; i++)
		{
			allForms[i - 1] = Resources.Load<Sprite>("Kingdom/Banners/banner_background_" + i.ToString("D2"));
			allFrames[i - 1] = Resources.Load<Sprite>("Kingdom/Banners/banner_frame_" + i.ToString("D2"));
		}

		allSymbols = new Sprite[10];

		for (var i = 1; i < 11; i++) allSymbols[i - 1] = Resources.Load<Sprite>("Kingdom/Banners/banner_symbol_" + i.ToString("D2"));
		isInitialized = true;
	}

	public static Sprite getIcon(string name)
	{
		name = name.ToLower();
		if (Icons == null || Icons.Length <= 0)
		{
			Icons = Resources.LoadAll<Sprite>("Banners");
			IconsNames = new string[Icons.Length];
			for (var i = 0; i < IconsNames.Length; i++)
			{
				IconsNames[i] = Icons[i].name;
			}
		}

		if (Array.IndexOf(IconsNames, name) == -1)
		{
			Debug.LogError("Sprite not found: Banners/" + name);
			return new Sprite();
		}

		return Icons[Array.IndexOf(IconsNames, name)];
	}

	public static void PopulateKingdomBanner(GameObject flagImageParent, int formIndex, int symbolIndex, int colorIndex)
	{
		// Inactive children are included. The first three Images must be background, frame and
		// symbol, and fewer than three makes the indexing throw.
		var enemyBannerImages = flagImageParent.GetComponentsInChildren<Image>(true);
		enemyBannerImages[0].sprite = GetForm(formIndex);
		// The frame also uses formIndex, so frame and background always share an index.
		enemyBannerImages[1].sprite = GetFrame(formIndex);
		enemyBannerImages[2].sprite = GetSymbol(symbolIndex);

		// The background takes the primary shade. The frame and symbol share the secondary shade.
		enemyBannerImages[0].color = GetColor(colorIndex, 0);
		enemyBannerImages[1].color = GetColor(colorIndex, 1);
		enemyBannerImages[2].color = GetColor(colorIndex, 1);
	}

	public static Sprite GetForm(int index)
	{
		// No zero padding: GetForm(3) looks up "banner_background_3".
		return getIcon("banner_background_" + index);
	}

	public static Sprite GetSymbol(int index)
	{
		return getIcon("banner_symbol_" + index);
	}

	public static Sprite GetFrame(int index)
	{
		return getIcon("banner_frame_" + index);
	}

	public static Color GetColor(int index, int subIndex)
	{
		// Turns the 1-based index into a case number. For example, index 3 with subIndex 0 gives
		// (0, 0.4784, 0.6666). Any nonzero subIndex selects the second shade, and indices outside
		// 1 to 5 give black.
		index--;
		switch (index)
		{
			case 0: //Red

				if (subIndex == 0)
					return new Color(0.5529f, 0.1607f, 0.1607f);
				return new Color(0.8745f, 0.6941f, 0.36862f);
			case 1: //Green
				if (subIndex == 0)
					return new Color(0.1882f, 0.5529f, 0.1607f);
				return new Color(0.8392f, 0.7137f, 0.0196f);
			case 2: //Blue
				if (subIndex == 0)
					return new Color(0f, 0.4784f, 0.6666f);
				return new Color(0.9019f, 0.9019f, 0.9019f);
			case 3: //Purple
				if (subIndex == 0)
					return new Color(0.6f, 0.4f, 1);
				return new Color(0.5764f, 0.745f, 1);
			case 4: //Black
				if (subIndex == 0)
					return new Color(0.2549f, 0.2549f, 0.2549f);
				return new Color(0.698f, 0.196f, 0.196f);
			default:
				return Color.black;
		}
	}
}
