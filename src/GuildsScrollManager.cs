/*
 * Feeds a paged guild list to a CustomEnhancedScroller as its delegate. It answers the cell count,
 * a fixed cell height cached from the prefab in Start, and filled cell views. Building the view
 * for the last loaded guild while pages remain advances currentPage and invokes
 * loadNextPageAction, so other code can append guilds and call PopulateScroll.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EnhancedUI.CustomEnhancedScroller;

public class GuildsScrollManager : MonoBehaviour, ICustomEnhancedScrollerDelegate
{

	public GuildWindowScript guildWindow;
	public CustomEnhancedScroller scroller;
	public CustomEnhancedScrollerCellView cellViewPrefab;
	public Action loadNextPageAction;

	[HideInInspector]
	public int currentPage = 1;
	[HideInInspector]
	public int totalPages;

	[HideInInspector]
	public List<Guild> guilds = new List<Guild>();
	
	private float prefabSize;
	private int pendingCount = -1;
	private int pendingPage = -1;


	void Start ()
	{
		prefabSize = cellViewPrefab.GetComponent<RectTransform>().rect.height;
		scroller.Delegate = this;
	}

	public void PopulateScroll ()
	{
		scroller.ReloadData ();
	}

	public void ClearScroller ()
	{
		if(scroller.NumberOfCells > 0)
		{
			scroller.ClearCells ();
		}
	}

	public float GetCellViewSize (CustomEnhancedScroller scroller, int dataIndex)	{
		return prefabSize;
	}
	
	public int GetNumberOfCells (CustomEnhancedScroller scroller)	{
		return guilds.Count;
	}

	public CustomEnhancedScrollerCellView GetCellView (CustomEnhancedScroller scroller, int dataIndex, int cellIndex) {

		GuildItemScript cellView = scroller.GetCellView (cellViewPrefab) as GuildItemScript;

		cellView.Populate (guilds[dataIndex], guildWindow);

		// The pending pair stops a repeat request: if the last cell is rebuilt before the list
		// grows, count and page still match and nothing is fired.
		if(currentPage < totalPages && dataIndex ==  guilds.Count-1 && !(guilds.Count == pendingCount && currentPage == pendingPage)){
			currentPage++;
			pendingCount = guilds.Count;
			pendingPage = currentPage;
			loadNextPageAction?.Invoke();
		}

		return cellView;
	}
}
