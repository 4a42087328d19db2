/*
 * Holds integer coordinates x and y with a Pad object; SetCoords writes both.
 */
using UnityEngine;

public class ExpansionOnScreen : MonoBehaviour {

	public int x;
	public int y;
	public GameObject Pad;

	public void SetCoords (int setX, int setY)
	{
		x = setX;
		y = setY;
	}
}
