/*
 * Shows a wonder picture with its blueprint count. A count of 0 hides the counter and greys the
 * object; any other count shows the number and removes the grey.
 */
using UnityEngine;
using UnityEngine.UI;

public class WonderPictureElement : MonoBehaviour 
{
	public Image mainPicture;
	public Text txtCount;
	public GameObject objCount;

	public void Populate(Sprite picture, int blueprint_count)
	{
		mainPicture.sprite = picture;
		if (blueprint_count ==0)
		{
			objCount.SetActive(false);
			GuiManager.gui.SetToGrayscale(gameObject, true);
		}
		else
		{
			objCount.SetActive(true);
			txtCount.text=blueprint_count.ToString();
			GuiManager.gui.RemoveGrayscale(gameObject, true);
		}
	}
}
