/*
 * Models the castle's isometric tile grid in static state. RebuildGrid derives the main grid size
 * and the defense zone corner from territory cells, each worth 3 tiles per side, and must run
 * before the other methods read that state. CollisionCheck reports whether a rectangle is blocked,
 * in defense, offense or main-castle mode, by testing bounds and then overlap with stored units,
 * buildings or territory. FindFreeSpace and FindNearestSpace search through CollisionCheck, while
 * IsoToScreen and ScreenToIso convert between tiles and world positions.
 */
using UnityEngine;

/// <summary>
/// Tile rectangle with x2 and y2 exclusive, so x1 = 2 with width 3 spans tiles 2, 3 and 4.
/// </summary>
public class IsoSqare
{
	public int x1;
	public int x2;
	public int y1;
	public int y2;
}

public static class Isometric
{
    public static int GridWidth = 1;
    public static int GridHeight = 1;
	public static Vector3 GridDefaultPosition = new Vector3(51.19f, 44.22f, 0f);

    public static Vector2 DefenseGridCoords = new Vector2(0, 0);

    /// <summary>
    /// Rebuild grid from own territory
    /// </summary>
    public static void RebuildGrid()
    {
        // An empty territory or building map leaves the previous grid values untouched.
        if((StaticData.MyCastleTerritory != null && StaticData.MyCastleTerritory.Count == 0) || (StaticData.MyCastleBuildings != null && StaticData.MyCastleBuildings.Count == 0))
        {
            return;
        }

        DefenseGridCoords = new Vector2(0, 0);
        GridWidth = 1;
        GridHeight = 1;

		// Defense cells set the zone corner from their largest x and y, and all other cells set
		// the grid size from theirs.
		foreach(Territory terr in StaticData.MyCastleTerritory.Values)
		{
            if (terr.type == TerritoryType.Defense)
            {
                if (DefenseGridCoords.x < terr.x)
                {
                    DefenseGridCoords.x = terr.x;
                }

                if (DefenseGridCoords.y < terr.y)
                {
                    DefenseGridCoords.y = terr.y;
                }
            }
            else
            {
                if (GridWidth < terr.x)
                {
                    GridWidth = terr.x;
                }

                if (GridHeight < terr.y)
                {
                    GridHeight = terr.y;
                }
            }
		}

        // Cell values become tile values. With the largest defense cell at (13, 10), the corner
        // becomes ((13-3)*3, (10-3)*3) = (30, 21), and a largest other cell x of 9 gives a
        // GridWidth of 27.
        DefenseGridCoords.x -= 3;
        DefenseGridCoords.y -= 3;
        DefenseGridCoords.x *= 3;
        DefenseGridCoords.y *= 3;
     
        GridWidth *= 3;
        GridHeight *= 3;
    }

    /// <summary>
    /// Check if Space is Occupied
    /// </summary>
    /// <param name="iso">Object coordinates</param>
    /// <param name="width">Object width</param>
    /// <param name="height">Object height</param>
    /// <param name="isDefense">Object is Defense building</param>
    /// <param name="isOffense">Object is Offense unit</param>
    /// <param name="skipDbId">Skip DB Id</param>
    /// <returns>Occupied?</returns>
    public static bool CollisionCheck(Vector2 iso, int width, int height, bool isDefense = false, bool isOffense = false, int skipDbId = -1)
    {
		if(iso.x < 0 || iso.y < 0)
		{
			return true;
		}

		IsoSqare sqare1 = new IsoSqare()
		{
			x1 = (int)iso.x,
			x2 = (int)iso.x + width,
			y1 = (int)iso.y,
			y2 = (int)iso.y + height
		};

		IsoSqare sqare2 = new IsoSqare();

        // The defense zone is two bands around DefenseGridCoords. With a corner of (30, 21), the
        // horizontal band covers x 0 to 30 and y 21 to 33, and the vertical band covers x 30 to 42
        // and y 0 to 30, since the clamp caps both at 30.
        if (isDefense)
        {
            // Horizontal

			sqare2.x1 = 0;
			sqare2.y1 = (int)DefenseGridCoords.y;
			sqare2.x2 = Mathf.Clamp(sqare2.y1 + 12, 0, 30);
			sqare2.y2 = sqare2.y1 + 12;

		    bool outsideH	= SqareOutsideChecker(ref sqare1, ref sqare2);
		    bool collideH	= SqareCollisionChecker(ref sqare1, ref sqare2);

            // Vertical

			sqare2.x1 = (int)DefenseGridCoords.x;
			sqare2.y1 = 0;
			sqare2.x2 = sqare2.x1 + 12;
			sqare2.y2 = Mathf.Clamp(sqare2.x1 + 12, 0, 30);

		    bool outsideV	= SqareOutsideChecker(ref sqare1, ref sqare2);
		    bool collideV	= SqareCollisionChecker(ref sqare1, ref sqare2);

		    // The object must overlap at least one band and also lie wholly inside at least one;
		    // failing either makes it blocked.
		    if ((!collideH && !collideV) || (outsideH && outsideV))
		    {
			    return true;
		    }

		    // Other units

		    foreach (int db_id in StaticData.MyCastleUnits.Keys)
		    {
			    // skipDbId lets the object being moved ignore its own record, and the same id is
			    // skipped in both the unit and building maps.
			    if (db_id == skipDbId || StaticData.MyCastleUnits[db_id].place != "defense")
			    {
				    continue;
			    }
			    else
			    {
				    CastleUnit unit = StaticData.MyCastleUnits[db_id];

					sqare2.x1 = unit.x;
					sqare2.y1 = unit.y;
					sqare2.x2 = sqare2.x1 + StaticData.Units[unit.unit_id].width;
					sqare2.y2 = sqare2.y1 + StaticData.Units[unit.unit_id].height;

				    if(SqareCollisionChecker(ref sqare1, ref sqare2))
				    {
					    return true;
				    }
			    }
		    }

		    // Other buildings

		    foreach (int db_id in StaticData.MyCastleBuildings.Keys)
		    {
			    if (db_id == skipDbId || !StaticData.BuildingsInfo[StaticData.MyCastleBuildings[db_id].building_id].is_defense)
			    {
				    continue;
			    }
			    else
			    {
				    CastleBuilding unit = StaticData.MyCastleBuildings[db_id];

					sqare2.x1 = unit.x;
					sqare2.y1 = unit.y;
					sqare2.x2 = sqare2.x1 + StaticData.BuildingsInfo[unit.building_id].width;
					sqare2.y2 = sqare2.y1 + StaticData.BuildingsInfo[unit.building_id].height;

				    if(SqareCollisionChecker(ref sqare1, ref sqare2))
				    {
					    return true;
				    }
			    }
		    }
        }
        else if (isOffense)
        {
			// Offense placement only needs to fit inside a fixed 30 by 12 tile area and avoid
			// other offense units; buildings are not checked.
			sqare2.x1 = 0;
			sqare2.y1 = 0;
			sqare2.x2 = 30;
			sqare2.y2 = 12;

		    if(SqareOutsideChecker(ref sqare1, ref sqare2))
		    {
			    return true;
		    }
	
		    // Other units

		    foreach (int db_id in StaticData.MyCastleUnits.Keys)
		    {
			    if (db_id == skipDbId || StaticData.MyCastleUnits[db_id].place != "offense")
			    {
				    continue;
			    }
			    else
			    {
				    CastleUnit unit = StaticData.MyCastleUnits[db_id];

					sqare2.x1 = unit.x;
					sqare2.y1 = unit.y;
					sqare2.x2 = sqare2.x1 + StaticData.Units[unit.unit_id].width;
					sqare2.y2 = sqare2.y1 + StaticData.Units[unit.unit_id].height;

				    if(SqareCollisionChecker(ref sqare1, ref sqare2))
				    {
					    return true;
				    }
			    }
		    }
	    }
        else
        {
	    // Outside

		    if(sqare1.x2 > DefenseGridCoords.x || sqare1.y2 > DefenseGridCoords.y)
		    {
			    return true;
		    }

		    // Check Buildings

		    foreach (int db_id in StaticData.MyCastleBuildings.Keys)
		    {
			    if (db_id == skipDbId || StaticData.BuildingsInfo[StaticData.MyCastleBuildings[db_id].building_id].is_defense)
			    {
				    continue;
			    }
			    else
			    {
				    CastleBuilding unit = StaticData.MyCastleBuildings[db_id];

					sqare2.x1 = unit.x;
					sqare2.y1 = unit.y;
					sqare2.x2 = sqare2.x1 + StaticData.BuildingsInfo[unit.building_id].width;
					sqare2.y2 = sqare2.y1 + StaticData.BuildingsInfo[unit.building_id].height;

				    if(SqareCollisionChecker(ref sqare1, ref sqare2))
				    {
					    return true;
				    }
			    }
		    }

		    // Territory

		    foreach(Territory t in StaticData.MyCastleTerritory.Values)
		    {
			    // Expansion-type territory cells block placement, each covering a 3 by 3 tile
			    // block that starts at its cell coordinates times 3.
			    if (t.type == TerritoryType.Expansion)
			    {
                    sqare2.x1 = t.x * 3;
                    sqare2.y1 = t.y * 3;
                    sqare2.x2 = sqare2.x1 + 3;
                    sqare2.y2 = sqare2.y1 + 3;

				    if(SqareCollisionChecker(ref sqare1, ref sqare2))
				    {
					    return true;
				    }
			    }
		    }
	    }

        return false;
    }

	static bool SqareCollisionChecker(ref IsoSqare sqare1, ref IsoSqare sqare2)
	{
		// The comparisons are strict, so shared edges do not collide: spans 0 to 2 and 2 to 4 give
		// 2 > 2, which is false.
		return (sqare1.x1 < sqare2.x2 && sqare1.x2 > sqare2.x1 && sqare1.y1 < sqare2.y2 && sqare1.y2 > sqare2.y1);
	}

	static bool SqareOutsideChecker(ref IsoSqare sqare1, ref IsoSqare sqare2)
	{
		// True when any edge of sqare1 reaches past sqare2, so a partial overlap counts as
		// outside.
		return (sqare1.x1 < sqare2.x1 || sqare1.y1 < sqare2.y1 || sqare1.x2 > sqare2.x2 || sqare1.y2 > sqare2.y2);
	}

    /// <summary>
    /// Finds some nearby space from reference point
    /// </summary>
    /// <returns>Either sweet spot or -1,-1</returns>
    public static Vector2 FindNearestSpace(Vector2 referenceCoords, bool isDefense = false)
    {
        // Tries the reference tile, then one step right, one left, one lower in y and one higher
        // in y, each as a 1 by 1 object. The x+1, x-2, x+1 steps return x to its start before y
        // changes.
        if (CollisionCheck(referenceCoords, 1, 1, isDefense))
        {
            referenceCoords.x += 1;

            if (CollisionCheck(referenceCoords, 1, 1, isDefense))
            {
                referenceCoords.x -= 2;

                if (CollisionCheck(referenceCoords, 1, 1, isDefense))
                {
                    referenceCoords.x += 1;
                    referenceCoords.y -= 1;

                    if (CollisionCheck(referenceCoords, 1, 1, isDefense))
                    {
                        referenceCoords.y += 2;

                        if (CollisionCheck(referenceCoords, 1, 1, isDefense))
                        {
                            return new Vector2(-1, -1);
                        }
                    }
                }
            }
        }

        return referenceCoords;
    }

    /// <summary>
    /// Finds unoccupied and reachable space
    /// </summary>
    public static Vector2 FindFreeSpace(int width, int height, bool isDefense = false, bool isOffense = false, bool isTutorial = false)
    {
        Vector2 iso = new Vector2();

        int startX = 0;
        int startY = 0;
        int endX = 0;
        int endY = 0;

        // Defense scans a 12-row band from the corner's y, from x 0 to 12 past the corner's x.
        // Offense scans the 30 by 12 area, starting at x 2 in the tutorial. The main castle scans
        // up to the defense corner.
        if (isDefense)
        {
            startY = (int)DefenseGridCoords.y;
            endX = (int)DefenseGridCoords.x + 12;
            endY = startY + 12;
        }
        else if (isOffense)
        {
            if (isTutorial)
			{
				startX = 2;
				startY = 0;
			}

            endX = 30;
            endY = 12;
        }
        else
        {
            endX = (int)DefenseGridCoords.x;
            endY = (int)DefenseGridCoords.y;
        }

        // A row-major scan that returns the first free top-left tile, so low y wins first and then
        // low x. No skipDbId is passed, so every stored object counts.
        for (int y = startY; y < endY; y++)
        {
            for (int x = startX; x < endX; x++)
            {
                iso.Set(x, y);

                if (!CollisionCheck(iso, width, height, isDefense, isOffense))
                {
                    return iso;
                }
            }
        }

        return new Vector2(-1, -1);
    }

    /// <summary>
    /// Converts IsoSpace <b>iso</b> to 3D world point
    /// </summary>
    /// <returns>Vector3 from iso</returns>
    public static Vector3 IsoToScreen(Vector2 from, bool isBuilding = false, bool isDragging = false)
    {
		Vector3 worldPos = new Vector3(-1, -1, 0);

        // Each step in x moves the point by (+0.75, -0.375) and each step in y by (-0.75, -0.375).
        // So tile (2, 0) lands at (1.5, -0.75) before the grid offset is added.
        worldPos.x = 0 - (from.y - from.x) * 0.75f;
        worldPos.y = 0 - (from.y + from.x) * 0.375f;

        // Buildings shift left by 0.5 and get a z that follows their height, so lower sprites get
        // a smaller z. While dragging, a fixed z of -90 is used instead.
        if (isBuilding)
		{
			worldPos.x += 0.25f * -2;

			if (isDragging)
			{
				worldPos.z = -90;
			}
			else
			{
				worldPos.z = worldPos.y * 2;
			}
		}

        return worldPos + GridDefaultPosition;
    }

    /// <summary>
    /// Inverts IsoToScreen function
    /// </summary>
    /// <returns>Vector3 from screen</returns>
    public static Vector2 ScreenToIso(Vector3 from)
    {
        Vector2 iso;

        Vector3 fwdPoint = GridDefaultPosition - from;

		// Solves the non-building mapping: with d as the offset to the grid origin, d.y / 0.375 =
		// x + y and d.x / 0.75 = y - x. For tile (2, 0) these are 2 and -2, giving back (2, 0).
		// Floor snaps points inside a tile to that tile, and the building shift is not undone.
		iso.x = (int)Mathf.Floor((fwdPoint.y / 0.375f - fwdPoint.x / 0.75f) / 2);
		iso.y = (int)Mathf.Floor((fwdPoint.x / 0.75f + fwdPoint.y / 0.375f) / 2);

        return iso;
    }

    /// <summary>
    /// Calculate angle between 3 points
    /// </summary>
    public static float ThreePointAngle(Vector2 a, Vector2 b, Vector2 c)
    {
        float result = 0.0f;

        // create the lengths of the sides

        float ab = Vector2.Distance(a, b);
        float bc = Vector2.Distance(b, c);
        float ac = Vector2.Distance(a, c);

        // work out what the angle is

        float divisor = Mathf.Pow(ac, 2.0f) - Mathf.Pow(ab, 2.0f) - Mathf.Pow(bc, 2.0f);

        // By the law of cosines this is minus the cosine of the angle at b, so 180 minus its
        // arccosine is that interior angle in degrees. Example: a (0, 0), b (1, 0), c (1, 1) gives
        // (2 - 1 - 1) / 2 = 0, so the result is 90.
        divisor /= (2.0f * ab * bc);

        // convert into an angle

        result = 180 - (Mathf.Acos(divisor) * (180.0f / Mathf.PI));

        // if divisor is NaN, acos blows up, so return 0

        if (float.IsNaN(result))
        {
            // A zero-length side makes the division 0/0 or infinite, and acos then yields NaN, so
            // coincident points give 0.
            return 0.0f;
        }

        // The cross product of b - a and c - a gives the turn direction. Collinear points (0) take
        // the negative sign, and the example above gives 1, so the result is +90.
        float direction = ((b.x - a.x) * (c.y - a.y)) - ((b.y - a.y) * (c.x - a.x));

        if (direction > 0.0f)
        {
            // Possitive Angle
        }
        else
        {
            // Negative Angle
            result *= -1;
        }

        // we are done

        return result;
    }


}
