/*
 * Fills one wonder entry with a translated title, the pieces text, the level inserted into a
 * translated template, and an icon loaded by the untranslated name. A click passes WonderId to the
 * BuildWindowScript given to Populate.
 */
using UnityEngine;
using UnityEngine.UI;

public class WonderElement : MonoBehaviour 
{
	public Text txtTitle;
	public Text txtPieces;
	public Text txtLevel;
	public Image iconBuilding;
	[HideInInspector]
	public int WonderId;

	private BuildWindowScript buildScreen;
	public void Populate(string name, string pieces, string level, BuildWindowScript instance)
	{
		buildScreen = instance;
		txtTitle.text = Translations.Translate (name);
		txtPieces.text = pieces;
		txtLevel.text = string.Format(Translations.Translate ("build_menu_wonders_level"), level);
		Sprite iconSprite = Resources.Load<Sprite>("BuildingsIcons/" + name);
		if(iconSprite)
		{
			iconBuilding.sprite = iconSprite;
		}else{
			Debug.LogError("Sprite not found: BuildingsIcons/" + name);
		}
	}

	public void OnWonderClick()
	{
		// Clicks are ignored until Populate has stored a window and WonderId is nonzero.
		if (buildScreen != null && WonderId != 0)
		{
			buildScreen.OnWonderClick(WonderId);
		}
	}
}
