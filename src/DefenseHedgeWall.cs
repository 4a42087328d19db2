/*
 * Stores the side and state it is given and does nothing else with them.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefenseHedgeWall : UnitsCommon {
	
	public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false){
		Side = newSide;
	}
	
	public override void SetState(UnitState newState, bool forceChange = false){
		State = newState;
	}
}
