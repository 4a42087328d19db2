/*
 * Keeps only the scroll-list items that overlap the visible area active under the content
 * container, and parks the rest inactive under a second parent. RePopulateChilds caches the
 * content's children, the first item's size and the viewport's world-space bounds, all scaled by
 * the canvas scale, then PopulateActiveChilds names each item by its index and either marks it
 * active or parks it. Drag callbacks run OnScrollValueChange, which parks each active item that is
 * past a viewport edge and brings in the item one active-count further along the list.
 * activeChilds is the shared state, and while it is null the main loop does nothing.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CustomScrollerOptimization : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform scrollerContent;
    public bool horizontalScroller;
    public Transform secondParent;
    public ScrollRect uiScoll;
    public RectTransform scrollerRect;
    /// <summary>
    /// Items in their original content order; an item's array index is its key in activeChilds and
    /// the number in its "Current_Item_" name.
    /// </summary>
    public RectTransform[] childRects;

    /// <summary>
    /// Taken from the first item only, so every item is measured as if it had that size.
    /// </summary>
    private Vector2 itemSize;
    private Vector2 itemHalfSize;
    private Vector2 parentHalfSize;
    /// <summary>
    /// Viewport edges in world units along the scrolling axis; the other axis's pair keeps whatever
    /// values it had.
    /// </summary>
    private float minParentPositionX;
    private float maxParentPositionX;

    private float minParentPositionY;
    private float maxParentPositionY;

    /// <summary>
    /// Zero means it is read from the parent CanvasScaler's local scale on the first populate; a
    /// non-zero value set beforehand is kept.
    /// </summary>
    public Vector2 canvasScaller = Vector2.zero;

    /// <summary>
    /// Keyed by item index, so keys of visible items form a run such as 3..7.
    /// </summary>
    public SortedDictionary<int, RectTransform> activeChilds;

    void Start()
    {
        // Populates only if nothing has been set up yet, so an earlier external RePopulateChilds
        // is not repeated.
        if (activeChilds == null)
        {
            RePopulateChilds();
        }
    }

    /// <summary>
    /// remove all objects from the container on run time
    /// </summary>
    public void ClearAllItems()
    {
        foreach (Transform child in scrollerContent)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in secondParent)
        {
            Destroy(child.gameObject);
        }

        // With both null, OnScrollValueChange does nothing until RePopulateChilds runs again.
        childRects = null;
        activeChilds = null;
    }

    public void RePopulateChilds()
    {
        int childCount = scrollerContent.childCount;
        childRects = new RectTransform[childCount];

        for (int i = 0; i < childCount; i++)
        {
            childRects[i] = scrollerContent.GetChild(i).GetComponent<RectTransform>();

            // A centred pivot makes position the item's centre, which the half-size bound checks
            // below rely on.
            childRects[i].pivot = new Vector2(0.5f, 0.5f);
        }

        if (canvasScaller == Vector2.zero)
        {
            canvasScaller = GetComponentInParent<CanvasScaler>().transform.localScale;
        }

        if (uiScoll == null)
        {
            uiScoll = GetComponent<ScrollRect>();
        }

        // With no children, the sizes and bounds keep their previous values.
        if (childCount > 0)
        {
            // Rect sizes are local, so they are multiplied by the canvas scale to compare with
            // world positions: a width of 200 at scale 0.5 gives itemSize.x 100 and itemHalfSize.x
            // 50.
            itemSize.x = childRects[0].rect.width * canvasScaller.x;
            itemSize.y = childRects[0].rect.height * canvasScaller.y;

            itemHalfSize.x = (childRects[0].rect.width * canvasScaller.x) / 2.0f;
            itemHalfSize.y = (childRects[0].rect.height * canvasScaller.y) / 2.0f;

            scrollerRect = GetComponent<RectTransform>();
            scrollerRect.pivot = new Vector2(0.5f, 0.5f);

            parentHalfSize.x = (scrollerRect.rect.width * canvasScaller.x) / 2.0f;
            parentHalfSize.y = (scrollerRect.rect.height * canvasScaller.y) / 2.0f;

            if (horizontalScroller)
            {
                // Example: viewport centred at x 400 with parentHalfSize.x 150 gives bounds 250 to
                // 550.
                minParentPositionX = scrollerRect.position.x - (parentHalfSize.x);
                maxParentPositionX = scrollerRect.position.x + (parentHalfSize.x);
            }
            else
            {
                minParentPositionY = scrollerRect.position.y - parentHalfSize.y;
                maxParentPositionY = scrollerRect.position.y + parentHalfSize.y;
            }
        }

        PopulateActiveChilds();
    }

    /// <summary>
    /// disables the optimization and moves all item rects back to the content container
    /// </summary>
    public void ResetAllChildren()
    {
        // Disabling first stops OnScrollValueChange from moving items while they are being
        // returned.
        this.enabled = false;
        activeChilds = null;
        for (int i = 0; i < childRects.Length; i++)
        {
            if (childRects[i] == null)
                continue;
            RectTransform rect = childRects[i];
            int index = -1;
            int.TryParse(rect.name.Split('_')[1], out index);

            // current item
            if (index != -1)
            {
                rect.gameObject.SetActive(true);
                // The local position is saved and restored around SetParent so the item keeps the
                // same local coordinates under the content.
                Vector3 originalPosition = rect.localPosition;
                rect.SetParent(scrollerContent);
                rect.SetSiblingIndex(childRects.Length - index);
                rect.localPosition = originalPosition;
            }
        }
    }

    /// <summary>
    /// populates the dictionary with rects that are currently inview
    /// </summary>
    void PopulateActiveChilds()
    {
        activeChilds = new SortedDictionary<int, RectTransform>();
        for (int i = 0; i < childRects.Length; i++)
        {
            RectTransform rect = childRects[i];

            if (rect == null)
                continue;
            // The name records the item's index.
            rect.name = "Current_Item_" + i;

            // The viewport bounds are widened by half an item. With a max of 550 and half-size 50,
            // the limit is 600, so an item centred at x 640 (xMin 590) still counts as active.
            float minParentPosY = minParentPositionY - itemHalfSize.y;
            float maxParentPosY = maxParentPositionY + itemHalfSize.y;

            float minParentPosX = minParentPositionX - itemHalfSize.x;
            float maxParentPosX = maxParentPositionX + itemHalfSize.x;

            if (horizontalScroller)
            {
                float xMin = rect.position.x - (itemHalfSize.x);
                float xMax = rect.position.x + (itemHalfSize.x);

                if (xMin < maxParentPosX && xMax > minParentPosX)
                {
                    if (!activeChilds.ContainsKey(i))
                    {
                        activeChilds.Add(i, rect);
                    }
                }
                else
                {
                    // Items outside the widened bounds start out parked and inactive.
                    RemoveItem(i, rect);
                }
            }
            else
            {
                float yMin = rect.position.y - itemHalfSize.y;
                float yMax = rect.position.y + itemHalfSize.y;

                if (yMin < maxParentPosY && yMax > minParentPosY)
                {
                    if (!activeChilds.ContainsKey(i))
                    {
                        activeChilds.Add(i, rect);

                    }
                }
                else // item must be removed and parented to the second parent 
                {
                    RemoveItem(i, rect);
                }
            }
        }
    }

    /// <summary>
    /// responsible for swaping objects in and out to and from the parent
    /// </summary>
    /// <param name="currenItem"></param>
    /// <param name="goingUp"></param>
    void ReParentPair(KeyValuePair<int, RectTransform> currenItem, bool goingUp)
    {
        // check in bounds ?
        int newIndex = goingUp == true ? (currenItem.Key + activeChilds.Count) : (currenItem.Key - activeChilds.Count);

        // At either end of the list nothing is swapped, and the outgoing item stays active.
        if (newIndex < 0 || newIndex >= childRects.Length)
        {
            return;
        }

        // remove transform from container / parent
        RemoveItem(currenItem.Key, currenItem.Value);

        // add transfom to container
        RectTransform rectToAdd = childRects[newIndex];
        // Both guards return after the outgoing item has already been parked.
        if (rectToAdd == null)
        {
            Debug.Log("rectToAdd == null");
            return;
        }
        if (activeChilds.ContainsKey(newIndex))
        {
            Debug.Log("activeChilds.ContainsKey(newIndex)");
            return;
        }
        activeChilds.Add(newIndex, rectToAdd);

        Vector3 originalPosition = rectToAdd.localPosition;

        rectToAdd.gameObject.SetActive(true);
        rectToAdd.SetParent(scrollerContent);
        // Scale is reset to one after reparenting, matching RemoveItem.
        rectToAdd.localScale = Vector3.one;
        rectToAdd.localPosition = originalPosition;
    }

    void RemoveItem(int index, RectTransform rectToRemove)
    {
        // The guard lets RemoveItem also park items that were never active, as
        // PopulateActiveChilds does.
        if (activeChilds.ContainsKey(index))
        {
            activeChilds.Remove(index);
        }

        //set the parent for the next pair
        Vector3 originalPosition = rectToRemove.localPosition;
        rectToRemove.SetParent(secondParent);
        rectToRemove.localPosition = originalPosition;
        rectToRemove.localScale = Vector3.one;
        // Deactivating after reparenting and restoring position leaves the item ready to be
        // brought back where it was.
        rectToRemove.gameObject.SetActive(false);
    }

    /// <summary>
    /// Swaps are evaluated only when a drag event fires or OnScrollValueChange is called from
    /// elsewhere.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        OnScrollValueChange();
    }

    public void OnDrag(PointerEventData data)
    {
        OnScrollValueChange();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        OnScrollValueChange();
    }

    /// <summary>
    /// main loop
    /// </summary>
    public void OnScrollValueChange()
    {

        // nothing to update while disabled or not yet populated
        if (enabled == false || activeChilds == null) return;

        // Iterates over a copy because ReParentPair adds and removes entries, and changing a
        // SortedDictionary while enumerating it throws.
        foreach (KeyValuePair<int, RectTransform> item in new List<KeyValuePair<int, RectTransform>>(activeChilds))
        {
            if (item.Value == null)
            {
            }
            else
            {
                if (horizontalScroller)
                {
                    // These tests use the viewport's own edges without the half-item margin, so an
                    // item is swapped only once it lies wholly outside.
                    float xMin = item.Value.position.x - itemHalfSize.x;
                    float xMax = item.Value.position.x + itemHalfSize.x;
                
                    // Horizontal swaps also check the scroll rect's horizontal velocity, unlike the
                    // vertical branch, which swaps on position alone. An item leaving on the right
                    // is replaced from further left in the list; one leaving on the left from
                    // further right.
                    if (xMin > maxParentPositionX)
                    {
                        // ScrollRect.velocity is the content's velocity, so an item past the right
                        // edge is swapped only while the content moves right.
                        if (uiScoll.velocity.x > 0)
                        {
                            ReParentPair(item, false);
                        }
                    }
                    else if (xMax < minParentPositionX)
                    {
                        if (uiScoll.velocity.x < 0)
                        {
                            ReParentPair(item, true);
                        }
                    }
                }
                else
                {
                    //item bellow parent top -> dragging dowd
                    // item above parent bottom -> dragging up
                    float yMin = item.Value.position.y - itemHalfSize.y;
                    float yMax = item.Value.position.y + itemHalfSize.y;

                    // An item wholly above the top is swapped for the item active-count higher;
                    // one wholly below is swapped for the item active-count lower.
                    if (yMin > maxParentPositionY)
                    {
                        ReParentPair(item, true);
                    }
                    else if (yMax < minParentPositionY)
                    {
                        ReParentPair(item, false);
                    }
                }
            }
        }
    }
}
