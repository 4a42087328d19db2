/*
 * Shows the Fire object only while in the Hit state; the side is stored with no visual change.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefenseFireTrap : UnitsCommon {

	public GameObject Fire;
	
	public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false){
		Side = newSide;
	}

	public override void SetState(UnitState newState, bool forceChange = false){
		State = newState;
		Fire.SetActive(State == UnitState.Hit);
	}
}
