/*
 * Feeds rows from a Trade list to a CustomEnhancedScroller, every row sized to the prefab's
 * height, and drives paging: when the last loaded row is requested and pages remain, it advances
 * currentPage and calls loadNextPageAction, whose reply reloads the scroller with the longer list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EnhancedUI.CustomEnhancedScroller;

public class TradesScrollManager : MonoBehaviour, ICustomEnhancedScrollerDelegate
{
	[HideInInspector]
	public int currentPage = 1;

	[HideInInspector]
	public List<Trade> trades = new List<Trade>();
	public TradeWindowScript tradeInstance;
	public CustomEnhancedScroller scroller;
	public CustomEnhancedScrollerCellView cellViewPrefab;
	float prefabSize;

	public bool isMyOffer;

	[HideInInspector]
	public int totalPages;

	public Action loadNextPageAction;

	void Start()
	{
		prefabSize = cellViewPrefab.GetComponent<RectTransform>().rect.height;
		scroller.Delegate = this;
	}

    public void PopulateScroll()
    {
        scroller.ReloadData();
    }

    public void ClearScroller()
    {
        if (scroller.NumberOfCells != 0)
        {
            scroller.ClearCells();
        }
    }

	public float GetCellViewSize(CustomEnhancedScroller scroller, int dataIndex)
	{
		return prefabSize;
	}

	public int GetNumberOfCells(CustomEnhancedScroller scroller)
	{
		return trades.Count;
	}

	/// <summary>
	/// With totalPages 3 and 20 trades loaded, showing index 19 on page 1 moves to page 2 and
	/// requests it; on page 3 nothing more is requested.
	/// </summary>
	public CustomEnhancedScrollerCellView GetCellView(CustomEnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		TradeItemRow cellView = scroller.GetCellView(cellViewPrefab) as TradeItemRow;
		cellView.Populate(trades[dataIndex], isMyOffer, tradeInstance);
        if(currentPage < totalPages)
		{
			if (dataIndex == trades.Count-1)
			{
				currentPage++;
				if (loadNextPageAction != null)
				{
					loadNextPageAction();
				}
			}
		}


		return cellView;
	}
}
