/*
 * Serves as the delegate of a CustomEnhancedScroller for a paged ranking, taking cell count and
 * cell views from either the player ranking items or the guild list, chosen by isNormalRanking.
 * Every cell has the prefab's fixed height. Pages load on demand: building the last cell, or the
 * first cell in player mode, moves currentPage past pages already loaded and fires the next or
 * previous page callback if the page it reaches is still missing. The caller fills the lists, sets
 * totalPages and currentPage, then calls PopulateScroll, which marks that page loaded.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.CustomEnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class RankingScrollManager : MonoBehaviour, ICustomEnhancedScrollerDelegate
{
    [HideInInspector]
    public List<RankingItem> rankingItems = new List<RankingItem>();

    /// <summary>
    /// 1-based page number; loadedPages is indexed as currentPage - 1, so the value must stay
    /// within 1..totalPages.
    /// </summary>
    [HideInInspector] public int currentPage = 1;

    public RankingWindow rankingWindow;

    public CustomEnhancedScroller scroller;

    public RectTransform cellPrefab;

    public Action loadNextPageAction;

    public Action loadPreviousPageAction;

    [HideInInspector] public bool isNormalRanking;

    [HideInInspector] public int totalPages;

    /// <summary>
    /// Holds one flag per page, allocated on the first PopulateScroll with totalPages entries, so
    /// totalPages must be set before that call.
    /// </summary>
    [HideInInspector] public bool[] loadedPages;

    [HideInInspector] public List<Guild> guilds = new List<Guild>();

    [HideInInspector] public bool isInitialized;

    private CustomEnhancedScrollerCellView cellViewPrefab;

    private float prefabSize;

    private int previousCellIndex = 0;

    void Start()
    {

        SetNewPrefab();

        scroller.Delegate = this;
    }

    void SetNewPrefab()
    {
        cellViewPrefab = cellPrefab.GetComponent<CustomEnhancedScrollerCellView>();
        prefabSize = cellViewPrefab.GetComponent<RectTransform>().rect.height;
    }


    public void PopulateScroll()
    {

        // The first call allocates the page flags, re-reads the prefab and fully reloads the
        // scroller; later calls resize it without clearing existing cells.
        if (isInitialized)
        {
            scroller.ResizeWithoutClear();
        }
        if (!isInitialized)
        {
            loadedPages = new bool[totalPages];
            SetNewPrefab();
            isInitialized = true;
            scroller.ReloadData();
        }

        loadedPages[currentPage - 1] = true;
    }

    public void ClearScroller()
    {
        if (scroller.NumberOfCells != 0)
        {
            scroller.ClearCells();
        }

    }

    #region ICustomEnhancedScrollerDelegate

    public float GetCellViewSize(CustomEnhancedScroller scroller, int dataIndex)
    {
        return prefabSize;
    }

    public int GetNumberOfCells(CustomEnhancedScroller scroller)
    {

        if (isNormalRanking)
        {
            return rankingItems.Count;
        }
        else
        {
            return guilds.Count;
        }

    }

    public CustomEnhancedScrollerCellView GetCellView(CustomEnhancedScroller scroller, int dataIndex, int cellIndex)
    {

        if (isNormalRanking)
        {
            var cellView = scroller.GetCellView(cellViewPrefab) as UIRankItem;
            cellView.name = "Ranking item " + dataIndex.ToString();
            cellView.Populate(rankingItems[dataIndex], rankingItems[dataIndex].sortIndex, rankingWindow);


            // Building the first or last cell is what triggers paging; guild mode only pages
            // forward.
            GetPreviousPage(dataIndex);
            GetNextPage(dataIndex);


            return cellView;
        }
        else
        {

            var cellView = scroller.GetCellView(cellViewPrefab) as GuildItemScript;

            cellView.name = "Ranking item " + dataIndex.ToString();

            cellView.Populate(guilds[dataIndex], null);

            GetNextPage(dataIndex);

            return cellView;

        }

    }

    private void GetNextPage(int dataIndex)
    {
        // The last-cell test counts the list that is currently shown, players or guilds.
        if ((dataIndex == (isNormalRanking ? rankingItems.Count : guilds.Count) - 1) && (currentPage < totalPages))
        {
            // currentPage advances past loaded pages without passing the last page, and the
            // callback fires only if it lands on an unloaded page. E.g. with 5 pages, pages 1 and
            // 2 loaded and currentPage 2: page 2 is loaded, so currentPage becomes 3; page 3 is
            // not loaded, so page 3 is requested.
            int totalCurrentPages = loadedPages.Length;

            for (int i = currentPage; i < totalCurrentPages; i++)
            {
                if ((currentPage < totalPages) && (loadedPages[currentPage - 1]))
                {
                    currentPage++;
                }
                else
                {
                    break;
                }
            }

            if (!loadedPages[currentPage - 1] && (loadNextPageAction != null))
            {
                loadNextPageAction();
            }
        }
    }

    public void GetPreviousPage(int dataIndex)
    {
        if ((dataIndex == 0) && (currentPage > 1))
        {
            int totalCurrentPages = currentPage;

            // Mirrors the forward case: with pages 2 and 3 loaded and currentPage 3, it steps down
            // to 1. Page 1 is unloaded, so the window's jump flag is set and the previous page is
            // requested.
            for (int i = 1; i <= totalCurrentPages; i++)
            {
                if (currentPage > 1 && loadedPages[currentPage - 1])
                {
                    currentPage--;
                }
                else
                {
                    break;
                }
            }

            if (!loadedPages[currentPage - 1] && (loadPreviousPageAction != null))
            {
                rankingWindow.shouldJumpToIndex = true;
                loadPreviousPageAction();
            }
        }
    }

    public void JumpToPosition(int dataIndex)
    {
        scroller.JumpToDataIndex(dataIndex);
        scroller.RefreshActiveCellViews();
    }

    #endregion
}

public class RankingItem
{
    public string name;
    public int rankValue;
    public Texture2D avatar;
    public Texture2D guildAvatar;
    public int guildId;
    public string guildName;
    public int flagForm;
    public int flagSybmol;
    public int flagColor;
    public int playerId;
    public string playerAvatarLink;
    public int position;
    public int sortIndex;
}
