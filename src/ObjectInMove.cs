/*
 * Plain data holder with public fields only and no behaviour, grouping a moved object's game
 * objects, pad sprite, database id, start and current isometric positions, footprint and type
 * flags.
 */
using UnityEngine;

public class ObjectInMove
{
	public GameObject movingObject;
	public GameObject padObject;
	public SpriteRenderer padSprite;
	public int ObjectDBId;
	public Vector2 startISO;
	public Vector2 currentISO;
	public bool is_building = true;
	public bool is_defense;
	public bool is_offense;
	public bool is_expansion;
	public string name;
	public byte height;
	public byte width;
	public sbyte offset_x;
	public sbyte offset_y;
	public bool is_pad_green = true;
	public BuildingOnScreen buildingOnScreenScript;
	public UnitOnScreen unitOnScreenScript;
	public bool active;
}
