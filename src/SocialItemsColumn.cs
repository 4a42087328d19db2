/*
 * One scroller cell holding two cards; a null item hides its card, which happens to the second
 * card in the last column when the list has an odd count.
 */
using UnityEngine;
using EnhancedUI.CustomEnhancedScroller;

public class SocialItemsColumn : CustomEnhancedScrollerCellView {
	public SocialItemScript First;
	public SocialItemScript Second;
	public void SetData(SocialItem first, SocialItem second, SocialWindowScript socialWindow) { 
		if (first!=null) {
			First.gameObject.SetActive(true);
			First.Populate(first, socialWindow);
		}
		else {
			First.gameObject.SetActive(false);
		}

		if (second!=null) {
			Second.gameObject.SetActive(true);
			Second.Populate(second, socialWindow);
		}
		else {
			Second.gameObject.SetActive(false);
		}
	}
}
