/*
 * Feeds the enhanced scroller with columns that each hold two socialItems. Start caches the prefab
 * width as every cell's size and registers this object as delegate, so socialItems must be filled
 * before PopulateScroll reloads the data.
 */
using UnityEngine;
using System.Collections.Generic;
using EnhancedUI.CustomEnhancedScroller;
using UnityEngine.UI;

public class SocialScrollManager : MonoBehaviour, ICustomEnhancedScrollerDelegate {
	public SocialWindowScript socialInstance;
	
	public CustomEnhancedScroller scroller;
	public CustomEnhancedScrollerCellView cellViewPrefab;

	private float prefabSize;

	[HideInInspector]
	public List<SocialItem> socialItems = new List<SocialItem>();

	void Start () {
		prefabSize = cellViewPrefab.GetComponent<RectTransform> ().rect.width;
		scroller.Delegate = this;
		
		HorizontalLayoutGroup horizontalLayoutGroup = GetComponentInChildren<HorizontalLayoutGroup> ();
		horizontalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
		horizontalLayoutGroup.childForceExpandHeight = false;
		horizontalLayoutGroup.spacing = 30f;
	}
	
	public void PopulateScroll() {
		scroller.ReloadData();
	}
	
	public void ClearScroller() {
		if (scroller.NumberOfCells>0) {
			scroller.ClearCells();
		}
	}
	#region enhanced scroller callbacks
	public float GetCellViewSize(CustomEnhancedScroller scroller, int dataIndex) {
		return prefabSize;
	}
	
	public int GetNumberOfCells(CustomEnhancedScroller scroller) {
		// Rounds up: 5 items give 3 columns, 4 give 2.
		return socialItems.Count%2==0 ? socialItems.Count/2 : socialItems.Count/2+1;
	}
	
	public CustomEnhancedScrollerCellView GetCellView(CustomEnhancedScroller scroller, int dataIndex, int cellIndex) {
		SocialItemsColumn cellView = scroller.GetCellView(cellViewPrefab) as SocialItemsColumn;
		cellView.name = "Social column " + dataIndex;

		// Column i shows items 2i and 2i+1; with 5 items column 2 gets item 4 and an empty second
		// card.
		int i1 = dataIndex*2;
		int i2 = i1+1;
		if (i2 < socialItems.Count) {
			cellView.SetData(socialItems[i1], socialItems[i2], socialInstance);
		}
		else {
			cellView.SetData(socialItems[i1], null, socialInstance);
		}
		
		return cellView;
	}
	#endregion
}
