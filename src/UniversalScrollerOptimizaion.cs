/*
 * Hides the children of the object it sits on whenever they lie wholly outside a scroller rect's
 * bounds, and shows them again when they come back into view. RePopulateChilds caches the child
 * RectTransforms and turns rect sizes into world-space extents on each side of the pivot, using
 * the canvas scale. OnScrollValueChange then compares each child's extents with the scroller's
 * along one axis. It also turns the main canvas's pixelPerfect off while a scroll moves fast and
 * back on when it slows. ClearAllItems destroys the cached children and ShowAllItems reveals them.
 */
using UnityEngine;
using UnityEngine.UI;

public class UniversalScrollerOptimizaion : MonoBehaviour
{
    public RectTransform scrollerRect;
    public bool horizontalScroller = false;
    public bool staticScroller;                         // set to false if parent size is modified during runtime
    public bool staticItemSize = true;                  // set to false if childs size is modified during runtime

    /// <summary>
    /// Cached children. Entries become null once their objects are destroyed, so every loop checks
    /// them.
    /// </summary>
    private RectTransform[] childRects;
    private ScrollRect scroller;
    /// <summary>
    /// Item extents below and above the pivot, in world units. They come from the first child
    /// unless staticItemSize is false.
    /// </summary>
    private Vector2 itemMinSizeDelta;
    private Vector2 itemMaxSizeDelta;
    private Vector2 parentMinSizeDelta;
    private Vector2 parentMaxSizeDelta;
    private int count;
    /// <summary>
    /// Canvas scale, read once from the CanvasScaler's transform; Vector2.zero marks it as not yet
    /// read.
    /// </summary>
    private Vector2 canvasScaller = Vector2.zero;

    /// <summary>
    /// World-space edges of the scroller rect, used as the visibility window.
    /// </summary>
    private float minParentPositionX;
    private float maxParentPositionX;
    private float minParentPositionY;
    private float maxParentPositionY;

    private void Start()
    {
        // Children are cached before the ScrollRect is fetched. OnScrollValueChange uses scroller,
        // so it must not run before Start.
        RePopulateChilds();
        scroller = scrollerRect.GetComponent<ScrollRect>();
    }

    // Call this when needed to get all the refreshed childs;
    public void RePopulateChilds()
    {
        count = transform.childCount;
        childRects = new RectTransform[count];

        for (int i = 0; i < count; i++)
        {
            childRects[i] = transform.GetChild(i).GetComponent<RectTransform>();
        }

        if (canvasScaller == Vector2.zero)
        {
            canvasScaller = GetComponentInParent<CanvasScaler>().transform.localScale;
        }

        if (count > 0)
        {
            // Extents split the size at the pivot. A 200-wide item with scale 0.5 and pivot 0.5
            // gives 50 on each side; with pivot 0 it gives 0 on the left and 100 on the right.
            itemMinSizeDelta.x = childRects[0].rect.width * canvasScaller.x * childRects[0].pivot.x;
            itemMinSizeDelta.y = childRects[0].rect.height * canvasScaller.y * childRects[0].pivot.y;
            itemMaxSizeDelta.x = childRects[0].rect.width * canvasScaller.x * (1 - childRects[0].pivot.x);
            itemMaxSizeDelta.y = childRects[0].rect.height * canvasScaller.y * (1 - childRects[0].pivot.y);
        }

        parentMinSizeDelta.x = scrollerRect.rect.width * canvasScaller.x * scrollerRect.pivot.x;
        parentMinSizeDelta.y = scrollerRect.rect.height * canvasScaller.y * scrollerRect.pivot.y;
        parentMaxSizeDelta.x = scrollerRect.rect.width * canvasScaller.x * (1 - scrollerRect.pivot.x);
        parentMaxSizeDelta.y = scrollerRect.rect.height * canvasScaller.y * (1 - scrollerRect.pivot.y);

        // An 800-wide scroller with scale 0.5, pivot 0.5 and position x 400 gives a window from
        // 200 to 600.
        minParentPositionX = scrollerRect.position.x - parentMinSizeDelta.x;
        maxParentPositionX = scrollerRect.position.x + parentMaxSizeDelta.x;
        minParentPositionY = scrollerRect.position.y - parentMinSizeDelta.y;
        maxParentPositionY = scrollerRect.position.y + parentMaxSizeDelta.y;
    }

    // Spam this function to toggle the activity of the items for optimization
    public void OnScrollValueChange()
    {
        if (!enabled || childRects == null || childRects.Length == 0)
        {
            return;
        }

        // A squared velocity above 2.5 counts as a fast scroll. pixelPerfect is written only when
        // its value changes.
        if (scroller.velocity.sqrMagnitude > 2.5f)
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

        for (int i = 0; i < childRects.Length; i++)
        {
            RectTransform tempRect = childRects[i];

            if (tempRect == null)
            {
                continue;
            }

            // Calculates for changes if item sizes are not static
            if (!staticItemSize)
            {
                itemMinSizeDelta.x = tempRect.rect.width * canvasScaller.x * tempRect.pivot.x;
                itemMinSizeDelta.y = tempRect.rect.height * canvasScaller.y * tempRect.pivot.y;
                itemMaxSizeDelta.x = tempRect.rect.width * canvasScaller.x * (1 - tempRect.pivot.x);
                itemMaxSizeDelta.y = tempRect.rect.height * canvasScaller.y * (1 - tempRect.pivot.y);
            }
            // Calculates for changes if parent size is not static
            if (!staticScroller)
            {
                parentMinSizeDelta.x = scrollerRect.rect.width * canvasScaller.x * scrollerRect.pivot.x;
                parentMinSizeDelta.y = scrollerRect.rect.height * canvasScaller.y * scrollerRect.pivot.y;
                parentMaxSizeDelta.x = scrollerRect.rect.width * canvasScaller.x * (1 - scrollerRect.pivot.x);
                parentMaxSizeDelta.y = scrollerRect.rect.height * canvasScaller.y * (1 - scrollerRect.pivot.y);

                minParentPositionX = scrollerRect.position.x - parentMinSizeDelta.x;
                maxParentPositionX = scrollerRect.position.x + parentMaxSizeDelta.x;
                minParentPositionY = scrollerRect.position.y - parentMinSizeDelta.y;
                maxParentPositionY = scrollerRect.position.y + parentMaxSizeDelta.y;
            }

            if (horizontalScroller)
            {
                float tempWidth = tempRect.position.x - itemMinSizeDelta.x;
                float tempEndWidth = tempRect.position.x + itemMaxSizeDelta.x;

                // An item is hidden only when it lies wholly outside the window. With a 200..600
                // window, an item spanning 250..350 stays shown and one spanning 610..710 is
                // hidden.
                if (tempWidth > maxParentPositionX || tempEndWidth < minParentPositionX)
                {
                    tempRect.gameObject.SetActive(false);
                }
                else
                {
                    if (!tempRect.gameObject.activeSelf)
                    {
                        tempRect.gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                float tempHeight = tempRect.position.y - itemMinSizeDelta.y;
                float tempEndHeight = tempRect.position.y + itemMaxSizeDelta.y;

                // Same test on y: an item that overlaps the window by any amount stays active.
                if ((tempHeight) > maxParentPositionY || (tempEndHeight) < minParentPositionY)
                {
                    tempRect.gameObject.SetActive(false);
                }
                else
                {
                    if (!tempRect.gameObject.activeSelf)
                    {
                        tempRect.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refreshes only the child cache; the extents and window edges keep their previous values.
    /// </summary>
    public void GetAllChilds()
    {
        count = transform.childCount;
        childRects = new RectTransform[count];

        for (int i = 0; i < count; i++)
        {
            childRects[i] = transform.GetChild(i).GetComponent<RectTransform>();
        }
    }

    public void ClearAllItems()
    {
        if (childRects == null)
        {
            return;
        }

        for (int i = 0; i < childRects.Length; i++)
        {
            if(childRects[i] != null)
            {
                Destroy(childRects[i].gameObject);
            }
        }

        // A null cache makes OnScrollValueChange return early until children are cached again.
        childRects = null;
    }

    public void ShowAllItems()
    {
        if(childRects == null)
        {
            return;
        }

        // Turning the component off stops OnScrollValueChange from hiding items again until it is
        // re-enabled. Like the other methods, this loop skips null entries.
        enabled = false;

        for (int i = 0; i < childRects.Length; i++)
        {
            if (childRects[i] != null)
            {
                childRects[i].gameObject.SetActive(true);
            }
        }
    }
}
