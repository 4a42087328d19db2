/*
 * Stores the side and state it is given, with no animation or other effect on change.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefenseTarpit : UnitsCommon 
{
	public GameObject Smoke;

	public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false){
		Side = newSide;
	}
	
	public override void SetState(UnitState newState, bool forceChange = false){
		State = newState;
	}
}
