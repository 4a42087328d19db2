/*
 * Lays out a paged list of fixed-height items inside a ScrollRect's content rect, placing each
 * instantiated prefab at a computed local position. Init must run first. It converts
 * scrollItemSize from referenceResolution units into itemWidth and itemHeight for the current
 * screen and canvas scale, and every later placement uses these. PopulateScroller sizes the
 * content for all pages loaded so far, places one item per index and passes each item to
 * addScrollContentAction to be filled. Dragging past the end calls LoadNextPage, which raises
 * currentPage and asks the owner, through loadNextPageAction, to populate again. removedItemsCount
 * and skippedItems reduce the slot indices and the content height.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using UnityEngine.UI;

public class ScrollerContentManager : CustomScrollerOptimization
{
    /// <summary>
    /// Sets how many slots each earlier page takes up, both when placing items and when restoring
    /// the scroll position.
    /// </summary>
    public int itemsPerPage;
    /// <summary>
    /// Paging from OnUIScollValueChange stops once currentPage reaches this value.
    /// </summary>
    public int totalPages;

    public RectTransform itemPrefab;
    public RectTransform loadMorePrefab;

    /// <summary>
    /// scrollItemSize is given in the units of this resolution; Init scales it to the real screen.
    /// </summary>
    public Vector2 referenceResolution;
    public Vector2 scrollItemSize;

    /// <summary>
    /// One-based. ResetContent sets it back to 1 and LoadNextPage increments it.
    /// </summary>
    public int currentPage = 1;

    /// <summary>
    /// Set only by AddLoadMoreButton and destroyed by LoadNextPage.
    /// </summary>
    private GameObject loadMoreButtonInstance;

    private float itemHeight;
    private float itemWidth;
    /// <summary>
    /// The share of the reference resolution that one item takes on each axis.
    /// </summary>
    private float contentHeighKoef;
    private float contentWidthKoef;
    /// <summary>
    /// The distance from the content's bottom edge to its pivot, recomputed on each populate; rows
    /// are placed downward from this point.
    /// </summary>
    private float contentPivotY;
    /// <summary>
    /// Counts RemoveContent calls since the last ResetContent; it is subtracted from slot indices
    /// and from the content height.
    /// </summary>
    private int removedItemsCount = 0;

    /// <summary>
    /// Always subtracted from the content height, but from slot indices only on pages after the
    /// first.
    /// </summary>
    public int skippedItems;
    public bool verticalAlign;

    public float moveScrollerSmoothTime = 0.9f;

    /// <summary>
    /// Receives the data index, the slot index and the new item object.
    /// </summary>
    public System.Action<int, int, GameObject> addScrollContentAction;
    public System.Action loadNextPageAction;
    public System.Action onScrollerPopulatedAction;

    /// <summary>
    /// SmoothDamp velocity carried between frames of MoveScroller; it is not reset between calls.
    /// </summary>
    private float moveScrollerSpeed;

    /// <summary>
    /// Example: scrollItemSize.y 100, referenceResolution.y 1920, Screen.height 1080 and canvas
    /// scale y 0.5625 give 1080 * 100 / 1920 / 0.5625 = 100 canvas units per item.
    /// </summary>
    public void Init()
    {
        // The canvas scale is looked up only while it is still zero, so a value set earlier is
        // kept.
        if (canvasScaller == Vector2.zero)
        {
            canvasScaller = GetComponentInParent<UnityEngine.UI.CanvasScaler>().transform.localScale;
        }
        contentWidthKoef = scrollItemSize.x / referenceResolution.x;
        contentHeighKoef = scrollItemSize.y / referenceResolution.y;
        itemWidth = Screen.width * contentWidthKoef / canvasScaller.x;
        itemHeight = Screen.height * contentHeighKoef / canvasScaller.y;

        if (uiScoll == null)
        {
            uiScoll = GetComponent<ScrollRect>();
        }
    }

    /// <summary>
    /// Call this before populating a new list; otherwise the page and removal offsets carry over
    /// into the next layout.
    /// </summary>
    public void ResetContent()
    {
        ClearAllItems();
        currentPage = 1;
        removedItemsCount = 0;
    }

    public void PopulateScrollerContent(int startIndex, int endIndex, int totalCount)
    {
        // The work spans several frames, so the items do not exist yet when this returns.
        StartCoroutine(PopulateScroller(startIndex, endIndex, totalCount));
    }

    private IEnumerator PopulateScroller(int startIndex, int endIndex, int totalCount)
    {
        // Disabling the component keeps the paging check in OnUIScollValueChange from firing while
        // the content is rebuilt.
        enabled = false;
        uiScoll.StopMovement();
        // The view is returned to the top and the content's top offset is cleared before the new
        // height is set.
        uiScoll.normalizedPosition = Vector2.one;
        scrollerContent.offsetMax = Vector2.zero;
        uiScoll.vertical = false;
        uiScoll.horizontal = false;
        yield return null;

        // The number of items this call adds.
        int number = endIndex - startIndex;
        // The end index is clamped to totalCount when it lies beyond totalCount.
        if (endIndex > totalCount)
        {
            number = totalCount - startIndex;
            endIndex = totalCount;
        }

        // The number of slots belonging to earlier pages.
        float baseNumber = (currentPage - 1) * itemsPerPage;
        // Example: itemsPerPage 10, currentPage 2, number 10, removedItemsCount 1, skippedItems 0
        // and itemHeight 100 give (10 + 10 - 1) * 100 = 1900.
        float middleNumber = (number + baseNumber - removedItemsCount - skippedItems) * itemHeight;
        if (middleNumber < 0)
            middleNumber = 0;

        // The extra half row gives 1950 in the example. With a positive itemHeight this value is
        // positive, so the next check flips it to -1950 and the bottom edge sits that far below
        // its anchor.
        scrollerContent.offsetMin = new Vector2(0, middleNumber + (itemHeight * 0.5f));
        if (scrollerContent.offsetMin.y > 0)
            scrollerContent.offsetMin *= -1;

        // Read after the resize, because item positions are measured from this pivot height.
        contentPivotY = scrollerContent.rect.height * scrollerContent.pivot.y;
        // Both prefabs are resized to itemWidth by itemHeight only when their height differs, so
        // the clones come out at the scaled size.
        if (itemPrefab.offsetMin.y != -itemHeight)
        {
            itemPrefab.offsetMin = new Vector2(0, -itemHeight);
            itemPrefab.offsetMax = new Vector2(itemWidth, 0);
        }
        if (loadMorePrefab.offsetMin.y != -itemHeight)
        {
            loadMorePrefab.offsetMin = new Vector2(0, -itemHeight);
            loadMorePrefab.offsetMax = new Vector2(itemWidth, 0);
        }

        for (int i = startIndex;
             i < endIndex;
             i++)
        {
            // Example: page 2, itemsPerPage 10, the first item of the call, removedItemsCount 1
            // and skippedItems 2 give slot 10 - 1 - 2 = 7.
            int scrollerIndex = (i - startIndex) + (itemsPerPage * (currentPage - 1));
            scrollerIndex -= removedItemsCount;
            if (currentPage > 1)
            {
                scrollerIndex -= skippedItems;
            }
            AddScrollItem(i, scrollerIndex);
        }
        yield return null;

        if (currentPage > 1)
        {
            // Example: page 2, itemsPerPage 10 and number 10 give 10 / 20 = 0.5, so the view is
            // set to 0.5 from the top, near where the new page begins.
            float scrollerPosition = ((currentPage - 1) * itemsPerPage) / ((float)number + baseNumber);
            uiScoll.verticalNormalizedPosition = 1 - scrollerPosition;
        }

        if (verticalAlign)
        {
            // Content shorter than the viewport is stretched to the viewport's height.
            if (scrollerContent.rect.height < scrollerRect.rect.height)
            {
                scrollerContent.offsetMin = new Vector2(scrollerContent.offsetMin.x, -scrollerRect.rect.height);
            }
        }

        // Re-enabled before RePopulateChilds and OnScrollValueChange run, so these see the
        // finished layout with the component active.
        enabled = true;
        RePopulateChilds();
        OnScrollValueChange();
        yield return null;

        if (onScrollerPopulatedAction != null)
        {
            onScrollerPopulatedAction();
        }

        // Only one axis is enabled again, chosen by horizontalScroller.
        uiScoll.vertical = !horizontalScroller;
        uiScoll.horizontal = horizontalScroller;
    }

    /// <summary>
    /// The item's centre y is contentPivotY - (scrollerIndex + 0.5) * itemHeight. Example: content
    /// 1950 high with pivot 0.5 gives contentPivotY 975, so slot 0 is centred at 925, half a row
    /// below the top.
    /// </summary>
    private void AddScrollItem(int index, int scrollerIndex)
    {
        GameObject item = Instantiate(itemPrefab.gameObject);
        item.gameObject.SetActive(true);

        item.transform.SetParent(scrollerContent);
        // Scale is reset to one after parenting, because SetParent keeps the world transform by
        // default.
        item.transform.localScale = Vector3.one;
        item.transform.localPosition = new Vector3(0, contentPivotY - ((scrollerIndex * itemHeight) + (itemHeight / 2)), 0);
        if (addScrollContentAction != null)
        {
            addScrollContentAction(index, scrollerIndex, item);
        }
    }

    /// <summary>
    /// Places an item at the given slot without resizing the content or calling
    /// addScrollContentAction; the caller fills the returned object.
    /// </summary>
    public GameObject AddSingleScrollItem(int scrollerIndex)
    {
        ResetAllChildren();
        GameObject item = Instantiate(itemPrefab.gameObject);
        item.gameObject.SetActive(true);

        item.transform.SetParent(scrollerContent);
        item.transform.localScale = Vector3.one;
        item.transform.localPosition = new Vector3(0, contentPivotY - ((scrollerIndex * itemHeight) + (itemHeight / 2)), 0);

        RePopulateChilds();
        enabled = true;
        return item;
    }

    /// <summary>
    /// Uses childRects.Length as the slot, so placement depends on childRects as it stands before
    /// RePopulateChilds runs.
    /// </summary>
    public GameObject AddSingleScrollItemLast()
    {
        ResetAllChildren();
        GameObject item = Instantiate(itemPrefab.gameObject);
        item.gameObject.SetActive(true);

        item.transform.SetParent(scrollerContent);
        item.transform.localScale = Vector3.one;
        item.transform.localPosition = new Vector3(0, contentPivotY - ((childRects.Length * itemHeight) + (itemHeight / 2)), 0);

        RePopulateChilds();
        enabled = true;
        return item;
    }

    /// <summary>
    /// Always places the new item at slot 1, the second row; no other item is moved here.
    /// </summary>
    public GameObject InsertSingleScrollItem()
    {
        ResetAllChildren();
        GameObject item = Instantiate(itemPrefab.gameObject);
        item.gameObject.SetActive(true);

        item.transform.SetParent(scrollerContent);
        item.transform.localScale = Vector3.one;
        item.transform.localPosition = new Vector3(0, contentPivotY - ((1 * itemHeight) + (itemHeight / 2)), 0);

        RePopulateChilds();
        enabled = true;
        return item;
    }

    /// <summary>
    /// The button instance is remembered so LoadNextPage can destroy it.
    /// </summary>
    private void AddLoadMoreButton(int scrollerIndex)
    {
        GameObject loadMoreButton = Instantiate(loadMorePrefab.gameObject);
        loadMoreButton.SetActive(true);
        loadMoreButton.transform.SetParent(scrollerContent);
        loadMoreButton.transform.localScale = Vector3.one;
        loadMoreButton.transform.localPosition = new Vector3(0, contentPivotY - ((scrollerIndex * itemHeight) + (itemHeight / 2)), 0);
        loadMoreButtonInstance = loadMoreButton.gameObject;
    }

    public void LoadNextPage()
    {
        // The page is incremented before loadNextPageAction runs, so a populate started from that
        // callback lays out the new page.
        currentPage++;
        Destroy(loadMoreButtonInstance);
        loadMoreButtonInstance = null;
        if (loadNextPageAction != null)
        {
            loadNextPageAction();
        }
    }

    /// <summary>
    /// Moves every row below the removed one up by scrollItemSize.y and shrinks the content by the
    /// same amount. The normalized scroll position is saved first and written back after the
    /// resize.
    /// </summary>
    public void RemoveContent(RectTransform rectToRemove)
    {
        // Rows lower in the list have a smaller local y, because rows are placed downward from the
        // pivot.
        RectTransform[] rectsLower = childRects.Where(p => p.localPosition.y < rectToRemove.localPosition.y).ToArray();
        Vector3 upMovePosition = new Vector2(0, scrollItemSize.y);
        Vector2 lastPosition = uiScoll.normalizedPosition;
        uiScoll.StopMovement();
        uiScoll.normalizedPosition = Vector2.one;
        scrollerContent.offsetMin += (Vector2)upMovePosition;
        uiScoll.normalizedPosition = lastPosition;

        for (int i = 0; i < rectsLower.Length; i++)
        {
            RectTransform rectTransform = rectsLower[i];
            // Destroyed Unity objects compare equal to null, so rows already deleted but still in
            // childRects are skipped.
            if (rectTransform == null)
            {
                continue;
            }
            rectTransform.localPosition += upMovePosition;
        }

        StartCoroutine(DeleteItem(rectToRemove.gameObject));

        // Later populates subtract this count so that new rows close up behind the removed ones.
        removedItemsCount++;
    }

    /// <summary>
    /// Waits for the end of the frame after Destroy, so RePopulateChilds runs after the object is
    /// gone rather than while it is still pending.
    /// </summary>
    private IEnumerator DeleteItem(GameObject itemToRemove)
    {
        Destroy(itemToRemove);
        yield return new WaitForEndOfFrame();
        RePopulateChilds();
        enabled = true;
    }

    public void OnUIScollValueChange()
    {
        OnScrollValueChange();
        if (horizontalScroller)
        {
            // A horizontal normalized position above 1 means the list was dragged past its end.
            // Clearing enabled makes this fire once until the next populate.
            if (uiScoll.horizontalNormalizedPosition > 1 && enabled && currentPage < totalPages)
            {
                enabled = false;
                LoadNextPage();
            }
        }
        else if (uiScoll.verticalNormalizedPosition < 0 && enabled && currentPage < totalPages)
        {
            enabled = false;
            LoadNextPage();
        }

        // Pixel-perfect rendering is switched off while the squared velocity is above 2.5 (a speed
        // of about 1.58) and switched back on when the scroll slows down.
        if (uiScoll.velocity.sqrMagnitude > 2.5f)
        {
            if (GuiManager.gui.mainCanvas.pixelPerfect)
            {
                GuiManager.gui.mainCanvas.pixelPerfect = false;
            }
        }
        else
        {
            if (!GuiManager.gui.mainCanvas.pixelPerfect)
            {
                GuiManager.gui.mainCanvas.pixelPerfect = true;
            }
        }
    }

    /// <summary>
    /// Counts entries in childRects, not necessarily the rows currently visible.
    /// </summary>
    public int ItemsCount
    {
        get
        {
            return childRects.Length;
        }
    }

    /// <summary>
    /// Turns off dragging and eases verticalNormalizedPosition toward the target once per frame
    /// until it is within 0.0005. It then writes the exact target and restores the scroll axis.
    /// </summary>
    private IEnumerator MoveScroller(float destinationPosition)
    {
        uiScoll.StopMovement();
        uiScoll.vertical = false;
        uiScoll.horizontal = false;
        yield return new WaitForEndOfFrame();
        while (Mathf.Abs(uiScoll.verticalNormalizedPosition - destinationPosition) > 0.0005f)
        {
            uiScoll.verticalNormalizedPosition = Mathf.SmoothDamp(uiScoll.verticalNormalizedPosition, destinationPosition, ref moveScrollerSpeed, moveScrollerSmoothTime);
            yield return new WaitForEndOfFrame();
        }
        uiScoll.verticalNormalizedPosition = destinationPosition;
        uiScoll.vertical = !horizontalScroller;
        uiScoll.horizontal = horizontalScroller;
    }

    public void MoveScrollerToPosition(float destinationPosition)
    {
        StartCoroutine(MoveScroller(destinationPosition));
    }
}
