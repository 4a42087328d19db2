/*
 * Territory cell: grid position, type, block object and pad sprite renderer.
 */
using UnityEngine;

public class Territory
{
	public GameObject Block;

	public SpriteRenderer Pad;

	public TerritoryType type;

	public int x;

	public int y;
}
