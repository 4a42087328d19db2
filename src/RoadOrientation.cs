/*
 * Picks which road mesh to show, and how to rotate it, from the road tiles directly left, below,
 * right and above a tile. Populate first gathers four neighbor flags, either from the player's own
 * road list in StaticData.MyCastleBuildings or from StaticData.NeighborBuildings. It then hides
 * every piece and shows the piece or pieces that match the flag combination. Callers must run it
 * again whenever a nearby road changes, because nothing here updates by itself.
 */
using UnityEngine;

public class RoadOrientation : MonoBehaviour {
	public GameObject road_end;
	public GameObject road_cross;
	public GameObject road_straight;
	public GameObject road_turn_h;
	public GameObject road_turn_v;
	public GameObject road_only;

	/// <summary>
	/// Only the four tiles that share an edge with (myX, myY) count. Diagonal tiles are ignored.
	/// </summary>
	public void Populate(int myDbId, int myX, int myY, bool neigborhood = false)
	{
		bool left = false;
		bool down = false;
		bool right = false;
		bool up = false;
		// For the player's own castle, only ids from StaticData.RoadBuildingDbIds are checked, so
		// no type test is made. For a neighbor's castle, every building is scanned and non-roads
		// are filtered out by type.
		if (!neigborhood)
		{
			foreach (int dbId in StaticData.RoadBuildingDbIds)
			{
				// The tile's own entry is skipped so it never counts as its own neighbor.
				if (dbId == myDbId)
					continue;
				if (myX - 1 == StaticData.MyCastleBuildings[dbId].x && myY == StaticData.MyCastleBuildings[dbId].y)
					left = true;
				else if (myX == StaticData.MyCastleBuildings[dbId].x && myY - 1 == StaticData.MyCastleBuildings[dbId].y)
					down = true;
				else if (myX + 1 == StaticData.MyCastleBuildings[dbId].x && myY == StaticData.MyCastleBuildings[dbId].y)
					right = true;
				else if (myX == StaticData.MyCastleBuildings[dbId].x && myY + 1 == StaticData.MyCastleBuildings[dbId].y)
					up = true;
			}
		}
		else
		{
			foreach (int dbId in StaticData.NeighborBuildings.Keys)
			{
				if (dbId == myDbId)
					continue;
				// Only buildings whose BuildingsInfo type is exactly "Road" can link to this tile.
				if (StaticData.BuildingsInfo[StaticData.NeighborBuildings[dbId].building_id].type != "Road")
					continue;

				if (myX - 1 == StaticData.NeighborBuildings[dbId].x && myY == StaticData.NeighborBuildings[dbId].y)
					left = true;
				else if (myX == StaticData.NeighborBuildings[dbId].x && myY - 1 == StaticData.NeighborBuildings[dbId].y)
					down = true;
				else if (myX + 1 == StaticData.NeighborBuildings[dbId].x && myY == StaticData.NeighborBuildings[dbId].y)
					right = true;
				else if (myX == StaticData.NeighborBuildings[dbId].x && myY + 1 == StaticData.NeighborBuildings[dbId].y)
					up = true;
			}
		}

		// Every piece is hidden first, so pieces shown by an earlier call never stay visible next
		// to the new choice.
		HideAll();
		if (left && down && up && right)
		{
			road_cross.SetActive(true);
		}
		else if (!left && !down && !up && !right)
		{
			road_only.SetActive(true);
		}
		else if (left && !down && !up && !right)
		{
			// One end mesh covers all four single-neighbor cases by rotation: 0 for left,
			// (0,180,0) for down, (0,180,180) for up and (0,0,180) for right.
			road_end.SetActive(true);
			road_end.transform.localEulerAngles = Vector3.zero;
		}
		else if (!left && down && !up && !right)
		{
			road_end.SetActive(true);
			road_end.transform.localEulerAngles = new Vector3(0, 180, 0);
		}
		else if (!left && !down && up && !right)
		{
			road_end.SetActive(true);
			road_end.transform.localEulerAngles = new Vector3(0, 180, 180);
		}
		else if (!left && !down && !up && right) 
		{
			road_end.SetActive(true);
			road_end.transform.localEulerAngles = new Vector3(0, 0, 180);
		}
		else if (left && !down && !up && right)
		{
			// Opposite neighbors use the straight piece, unrotated for left-right and flipped on y
			// for down-up.
			road_straight.SetActive(true);
			road_straight.transform.localEulerAngles = Vector3.zero;
		}
		else if (!left && down && up && !right)
		{
			road_straight.SetActive(true);
			road_straight.transform.localEulerAngles = new Vector3(0, 180, 0);
		}
		else if (left && down && !up && !right)
		{
			// Two corner meshes cover the four turns: turn_v serves left-down and up-right, and
			// turn_h serves left-up and down-right.
			road_turn_v.SetActive(true);
			road_turn_v.transform.localEulerAngles = new Vector3(0, 0, 180);
		}
		else if (!left && !down && up && right)
		{
			road_turn_v.SetActive(true);
			road_turn_v.transform.localEulerAngles = Vector3.zero;
		}
		else if (left && !down && up && !right)
		{
			road_turn_h.SetActive(true);
			road_turn_h.transform.localEulerAngles = new Vector3(0, 180, 0);
		}
		else if (!left && down && !up && right)
		{
			road_turn_h.SetActive(true);
			road_turn_h.transform.localEulerAngles = Vector3.zero;
		}
		else if (left && down && up && !right)
		{
			// Three neighbors are drawn by showing both turn pieces at once, each rotated as in
			// its single-turn case. For example, left, down and up combine the left-up turn_h at
			// (0,180,0) with the left-down turn_v at (0,0,180).
			road_turn_h.SetActive(true);
			road_turn_h.transform.localEulerAngles = new Vector3(0, 180, 0);

			road_turn_v.SetActive(true);
			road_turn_v.transform.localEulerAngles = new Vector3(0, 0, 180);
		}
		else if (left && down && !up && right)
		{
			road_turn_h.SetActive(true);
			road_turn_h.transform.localEulerAngles = Vector3.zero;

			road_turn_v.SetActive(true);
			road_turn_v.transform.localEulerAngles = new Vector3(0, 0, 180);
		}
		else if (!left && down && up && right)
		{
			road_turn_h.SetActive(true);
			road_turn_h.transform.localEulerAngles = Vector3.zero;

			road_turn_v.SetActive(true);
			road_turn_v.transform.localEulerAngles = Vector3.zero;
		}
		else if (left && !down && up && right)
		{
			road_turn_h.SetActive(true);
			road_turn_h.transform.localEulerAngles = new Vector3(0, 180, 0);

			road_turn_v.SetActive(true);
			road_turn_v.transform.localEulerAngles = Vector3.zero;
		}
		else
		{
			Debug.Log(left.ToString() + " " + down.ToString() + " " + up.ToString() + " " + right.ToString());
			road_only.SetActive(true);
		}
	}
	
	/// <summary>
	/// Deactivates all six pieces so Populate can turn on only the ones it selects.
	/// </summary>
	private void HideAll()
	{
		road_end.SetActive(false);
		road_only.SetActive(false);
		road_cross.SetActive(false);
		road_straight.SetActive(false);
		road_turn_h.SetActive(false);
		road_turn_v.SetActive(false);
	}
}
