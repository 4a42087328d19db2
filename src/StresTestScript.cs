/*
 * Spawns count copies of prefab at random points in a rectangle spanning x from -12 to 21 and y
 * from 72 to 90, on the z = 0 plane, all with no rotation.
 */
using UnityEngine;

public class StresTestScript : MonoBehaviour {

	public GameObject prefab;
	public int count;
	private	Vector2 mapDimentionsMin = new Vector2(-12, 72);
	private Vector2 mapDimentionsMax = new Vector2(21, 90);

	// Use this for initialization
	void Start ()
	{
		for (int i = 0; i < count; i++)
		{
			// The float overload of Random.Range includes both ends, so a copy can land on the
			// rectangle's edge.
			Instantiate(prefab, new Vector3(Random.Range(mapDimentionsMin.x, mapDimentionsMax.x), Random.Range(mapDimentionsMin.y, mapDimentionsMax.y), 0), Quaternion.identity);
		}
	}
}
