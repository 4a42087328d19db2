/*
 * Keeps a unit's on-screen object in step with its castle record, looked up in
 * StaticData.MyCastleUnits by db_id. Awake caches the UnitsCommon component, which Start, OnEnable
 * and SetSide then use to refresh side and health, while PopulatePosition places the object on the
 * isometric grid.
 */
using UnityEngine;
using System;

public class UnitOnScreen : MonoBehaviour
{    

#region Member Variables	
	public int unit_id;
    public int db_id;
    public bool currently_moving = false;
    public UnitsCommon unitScript;
    public bool isOffense = true;
#endregion

#region Monobehaviour functions
	void Awake()
    {
        unitScript = GetComponent<UnitsCommon>();
    }
    void Start()
    {
        Populate();
    }
	void OnEnable()
	{        
		// Re-applies the unit's current side each time the object is re-enabled, then reloads its
		// health.
		unitScript.SetSide(unitScript.Side, false, false);
		Populate();
	}
	#endregion

    public void SetSide(UnitSide newSide)
    {
        if (unitScript)
        {
            unitScript.SetSide(newSide, false, false);
        }
    }
	
    public void Populate()
    {
        // A db_id of zero or less skips the lookup, so the health already set stays.
        if (db_id > 0)
        {
            unitScript.SetHealth(StaticData.MyCastleUnits[db_id].damage);
            unitScript.PopulateHealthBar(false);
        }
    }

    public void PopulatePosition()
    {
        // Leaves the position alone while this unit or the village is in a move mode, so an
        // in-progress drag isn't overwritten.
        if (currently_moving || Village.instance.GameMode == Mode.MoveOffense || Village.instance.GameMode == Mode.MoveDefense)
            return;
        Vector2 pos = new Vector2();
        // Stored cell plus the unit type's offset; for example, x 10 with offset_x 0.5 gives 10.5.
        pos.x = StaticData.MyCastleUnits[db_id].x + StaticData.Units[unit_id].offset_x;
        pos.y = StaticData.MyCastleUnits[db_id].y + StaticData.Units[unit_id].offset_y;
        if (isOffense)
        {
            // Offense units add only the y of the offense position; x is unchanged.
            Vector2 offensePostion = GridManager.instance.GetOffensePosition();
            this.gameObject.transform.position = Isometric.IsoToScreen(pos+new Vector2(0,offensePostion.y), true, false);            
        }
        else
            this.gameObject.transform.position = Isometric.IsoToScreen(pos, true, false);
    }

    public void RemoveMe()
    {
        try
        {
            Destroy(this.gameObject);
            Destroy(this);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);

        }
    }
}
