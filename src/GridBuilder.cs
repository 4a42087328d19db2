/*
 * Draws a diamond grid of two crossing families of 31 lines each, all children of GridParent,
 * which is first placed at the base point.
 */
using UnityEngine;

public class GridBuilder : MonoBehaviour {

	public GameObject GridLine;
	public GameObject GridParent;

	// Use this for initialization
	void Start ()
	{
		//base: 51.19, 44.22
		//delta: 0.75, 0.375
		DrawGrid();
	}

	private void DrawGrid()
	{
		GridParent.transform.position = new Vector3(51.19f, 44.22f, 0f);
		// Each line is stretched along its local y axis and rotated. Its offset grows by 0.75 in x
		// and -0.375 in y per step, a 2:1 ratio, so i = 2 sits at (1.5, -0.75).
		for (int i = 0; i < 31; i++)
		{
			GameObject obj = Instantiate(GridLine) as GameObject;
			obj.transform.parent = GridParent.transform;
			obj.transform.localScale = new Vector3(0.3f, 251.5f, 0);
			obj.transform.eulerAngles = new Vector3(0, 0, 296.6f);
			obj.transform.localPosition = new Vector3(0.75f * i, -0.375f * i, 0);
		}

		// The second family mirrors the first: it negates the x offset and uses 63.4 degrees in
		// place of 296.6, which is 360 minus 63.4.
		for (int i = 0; i < 31; i++)
		{
			GameObject obj = Instantiate(GridLine) as GameObject;
			obj.transform.parent = GridParent.transform;
			obj.transform.localScale = new Vector3(0.3f, 251.5f, 0);
			obj.transform.eulerAngles = new Vector3(0, 0, 63.4f);
			obj.transform.localPosition = new Vector3(-0.75f * i, -0.375f * i, 0);
		}
	}
}
