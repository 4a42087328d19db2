using System.Collections.Generic;
using EnhancedUI.CustomEnhancedScroller;
using UnityEngine;

/// <summary>
/// Supplies guildMembers to the scroller. Every cell uses the prefab's height.
/// </summary>
public class GuildMembersScrollManager : MonoBehaviour, ICustomEnhancedScrollerDelegate 
{
	public GuildWindowScript guildWindow;
	public CustomEnhancedScroller scroller;
	public CustomEnhancedScrollerCellView cellViewPrefab;

	[HideInInspector]
	public List<PlayerInfo> guildMembers = new List<PlayerInfo>();

	private float prefabSize;

	private void Start () 
	{
		//To get the cell's prefab size the easiest way, just get the prefab's size set on its Transform, but this math works whether it's set or auto-set (by VerticalLayoutGroup or HorizontalLayoutGroup)
		prefabSize = cellViewPrefab.GetComponent<RectTransform>().rect.height; 

		//This tells the scroller what function to use for the delegate methods: GetNumberOfCells and GetCellViewSize
		scroller.Delegate = this;
	}

	public void PopulateScroll()
	{
		// Call this after changing guildMembers; the scroller only reads the list through the
		// delegate methods.
		scroller.ReloadData(); 
	}

	public void ClearScroller()
    {
        if(scroller.NumberOfCells != 0)
        {
            scroller.ClearCells();
        }
    }

	///////////////////////////////////////////////////////////////////////////////
	////// DELEGATE METHODS ///////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////////

	#region ICustomEnhancedScrollerDelegate implementation
	
	//This tells the scroller the size of a given cell
	public float GetCellViewSize (CustomEnhancedScroller scroller, int dataIndex)
	{
		return prefabSize;
	}

	//This tells the scroller how many cells should be in the scroller
	public int GetNumberOfCells (CustomEnhancedScroller scroller)
	{
		return guildMembers.Count;
	}

	//This tells the scroller what the cells should look like for each data index
	public CustomEnhancedScrollerCellView GetCellView (CustomEnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		// The prefab must carry GuildPlayerItemScript, or the cast yields null and Populate
		// throws.
		GuildPlayerItemScript cellView = scroller.GetCellView(cellViewPrefab) as GuildPlayerItemScript;

		cellView.Populate(guildMembers[dataIndex], guildWindow);

		return cellView;
	}

	#endregion
}
