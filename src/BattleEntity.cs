using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit or building in a battle replay, with its timeline of events.
/// </summary>
public class BattleEntity
{
	public List<BattleEvent> Events;
	public int buildingId;
	public int currentTarget;
	public float despawn_time;
	public bool despawned;
	public int height;
	public int id;
	public bool isDefense;
	public int maxRange;
	public int minRange;
	public int revealed;
	public Vector2 startCoords;
	public GameObject theGameObject;
	public int unitId;
	public UnitsCommon unitScript;
	public int width;
}
