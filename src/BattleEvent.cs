using UnityEngine;

/// <summary>
/// One timed event of a battle entity. For targeting, startDamage and endDamage hold stamina.
/// </summary>
public class BattleEvent
{
	public Vector2 endCoords;
	public float endDamage;
	public float endTime;
	public bool happened;
	public float range;
	public Vector2 startCoords;
	public float startDamage;
	public float startTime;
	public int target;
	public BattleEventTypes type;
}
