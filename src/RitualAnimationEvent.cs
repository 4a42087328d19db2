using UnityEngine;

/// <summary>
/// Ritual animation event is used in Ritual BG to show winning icon
/// </summary>
public class RitualAnimationEvent : MonoBehaviour
{

	/// <summary>
	/// The ritual window instance.
	/// </summary>
	public RitualsWindow ritualWindowInstance;


	/// <summary>
	/// Shows the winning icon.
	/// </summary>
	public void ShowWinningIcon()
	{
		// The null check lets the animation event fire harmlessly when no window is linked.
		if (ritualWindowInstance != null)
		{
			ritualWindowInstance.ApplyWinningIcon();
		}
	}

	/// <summary>
	/// Unlike ShowWinningIcon, this has no null check, so it needs ritualWindowInstance to be
	/// assigned.
	/// </summary>
	public void EnableButtonEvent()
	{
		ritualWindowInstance.EnableButtonEvent();
	}
}
