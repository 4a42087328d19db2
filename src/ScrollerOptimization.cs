/*
 * Limits a horizontal scroller to a border and culls its children. Each scroll deactivates the
 * child rects outside the visible span of MyRect, and stops the view at a border level chosen from
 * the player's research. GetNextLevelBorder picks that level from StaticData.PlayerResearches and
 * converts its anchor into a horizontal normalized position. OnScrollValueChange and
 * OnSliderValueChanged both clamp to this position, and the header slider and the scroller copy
 * each other's value. Start collects the direct children once, so children added later are never
 * culled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ScrollerOptimization : MonoBehaviour {

    public Slider headerSlider;
    public RectTransform secondEraLevel;
    public RectTransform thirdEraLevel;
    public RectTransform fourthEraLevel;

    public RectTransform MyRect;
    public ScrollRect scroller;

    private RectTransform nextEraFirstLevel;
    private float scrollBorderPosition;

    /// <summary>
    /// Filled once in Start with the direct children of this transform.
    /// </summary>
    private List<RectTransform> childTransforms = new List<RectTransform>();
	
	private void Start () 
	{
       foreach (Transform child in transform)
       {
           childTransforms.Add(child.GetComponent<RectTransform>());
       }
	}

    /// <summary>
    /// Example: active, unresearched entries with age_id 1 and 2 give levelToHide 2, so the border
    /// is thirdEraLevel. If there are none, it stays at 1 and secondEraLevel is used. An age of 4
    /// or higher leaves no border.
    /// </summary>
    public void GetNextLevelBorder()
    {
        scrollBorderPosition = 0;
        int levelToHide = 1;
        foreach (var research in StaticData.PlayerResearches.Values)
        {
            if (!research.researched && research.active && research.age_id > levelToHide)
            {
                levelToHide = research.age_id;
            }
        }

        switch (levelToHide)
        {
            case 1:
                nextEraFirstLevel = secondEraLevel;
                break;

            case 2:
                nextEraFirstLevel = thirdEraLevel;
                break;

            case 3:
                nextEraFirstLevel = fourthEraLevel;
                break;

            default:
                nextEraFirstLevel = null;
                break;
        }

        if (nextEraFirstLevel != null)
        {
            RectTransform scrollerRect = scroller.GetComponent<RectTransform>();
            // One over the scrollable width converts a distance in content units into a normalized
            // horizontal position.
            double convertMultiplyer = 1 / (scroller.content.rect.width - scrollerRect.rect.width);
            // Example: anchorMin.x 0.5, MyRect and content width 4000 and viewport width 1000 give
            // finalPos 1000 and a border of 1000 / 3000 = 0.333.
            float finalPos = (nextEraFirstLevel.anchorMin.x * MyRect.rect.width) - scrollerRect.rect.width;
            scrollBorderPosition = (float)(finalPos * convertMultiplyer);
        }
    }

    public void OnScrollValueChange()
    {
        // rightDist and leftDist, as named here, are the fractions of MyRect's width at its left
        // and right offsets. Example: width 4000, offsetMin.x -1000 and offsetMax.x -2000 give
        // rightDist 0.25 and leftDist 0.5.
        float outerDistLeft = Mathf.Abs(MyRect.offsetMin.x);
        float outerDistRight = Mathf.Abs(MyRect.offsetMax.x);

        float rightDist = outerDistLeft / MyRect.rect.width;
        float leftDist = 1 - (outerDistRight / MyRect.rect.width);

        if (nextEraFirstLevel != null)
        {
            // Once the border level's left anchor falls within the window, it is hidden and the
            // view is pinned to the border. The method returns before the slider sync and the
            // culling.
            if (nextEraFirstLevel.anchorMin.x <= leftDist)
            {
                nextEraFirstLevel.gameObject.SetActive(false);
                scroller.horizontalNormalizedPosition = scrollBorderPosition;
                if (!GuiManager.gui.mainCanvas.pixelPerfect)
                {
                    GuiManager.gui.mainCanvas.pixelPerfect = true;
                }

                return;
            }
        }

        headerSlider.value = scroller.horizontalNormalizedPosition;

        for (int i = 0; i < childTransforms.Count; i++)
		{
            RectTransform child = childTransforms[i];
            // A child is deactivated when its whole anchor span lies outside the window, and
            // reactivated only if it is currently inactive.
            if (child.anchorMax.x < rightDist || child.anchorMin.x > leftDist)
            {               
                child.gameObject.SetActive(false);
            }
            else if (!child.gameObject.activeSelf)
            {
                child.gameObject.SetActive(true);
            }
		}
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
	}

    public void OnSliderValueChanged()
    {
        if (nextEraFirstLevel != null)
        {
            // A value past the border is set to 0.999 of the border, so the slider stays strictly
            // below it.
            if (headerSlider.value > scrollBorderPosition)
            {
                headerSlider.value = scrollBorderPosition - (scrollBorderPosition * 0.001f);
            }
        }
        scroller.horizontalNormalizedPosition = headerSlider.value;
    }
}
