/*
 * Links a neighbor's unit to its UnitsCommon component. It applies stored damage from
 * StaticData.NeighborUnits and shows the range from StaticData.Units.
 */
using UnityEngine;

public class NeighborUnitOnScreen : MonoBehaviour {
    public int unit_id;
    public int db_id;
    private UnitsCommon unitScript;
    public bool isOffense = true;

    public void Awake() {
        unitScript = GetComponent<UnitsCommon>();
    }

    public void Start() {
        // A db_id of 0 or below skips populating.
        if (db_id > 0) {
            Populate();
        }
    }

    public void SetSide(UnitSide newSide) {
        if (unitScript) {
            unitScript.SetSide(newSide);
        }
    }
    public void Populate() {
        if (unitScript) {
            unitScript.SetHealth(StaticData.NeighborUnits[db_id].damage);
            unitScript.PopulateHealthBar();
        }
    }

    public void ShowRange() {
        // ShowRange and HideRange need a UnitsCommon component on the object, since they call it
        // directly.
        unitScript.minRange = StaticData.Units[unit_id].defense.min_range;
        unitScript.maxRange = StaticData.Units[unit_id].defense.max_range;
        unitScript.ShowRange(3f);
    }

    public void HideRange() {
        unitScript.HideRange();
    }
}
