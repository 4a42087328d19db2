/*
 * Runs a defense that turns its UnitAnimator object toward its target every half second. In the
 * Hit state it launches a projectile every 1.4 seconds. The projectile flies straight to the aim
 * point, a smoke object appears there, and then the target's health bar is updated.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DefenseGreekFire : UnitsCommon 
{
	/// <summary>
	/// This is a plain GameObject, not an Animator; rotation is set on it directly.
	/// </summary>
	public GameObject UnitAnimator;

	public GameObject UnitProjectileStart;
	public GameObject[] UnitProjectiles;
	public GameObject[] UnitProjectilesSmokes;

	private int currentProjectileId = 0;
	private float IdleTimeLeft;
	private float IdleTime = 1.4f;
	private float LookAtTime;

	public override void SetTarget(UnitsCommon targetUnit){
		base.SetTarget(targetUnit);
		if(CurrentTarget != null){
			LookAtTarget(true);
		}
	}
	
	public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false){
		if(Side == newSide) return;
		Side = newSide;
	}
	
	public override void SetState(UnitState newState, bool forceChange = false){
		State = newState;
	}

	private void LookAtTarget(bool newTarget = false){
		if(UnitAnimator != null){
			Vector2 pOne = UnitAnimator.transform.position - UnitAnimator.transform.forward;
			Vector2 pTwo = UnitAnimator.transform.position;
			Vector2 pThree = CurrentTarget.transform.position;
			
			float targetAngle = Isometric.ThreePointAngle(pOne, pTwo, pThree);
			targetAngle += 90.0f;

			// Keeps a fixed tilt on x and y and sets only z, to the ThreePointAngle result plus 90
			// degrees. There is no small-turn threshold here.
			UnitAnimator.transform.localEulerAngles = new Vector3(-56.5246f, -180, newTarget ? targetAngle : (UnitAnimator.transform.localEulerAngles.z - targetAngle) * Time.deltaTime);
		}
	}

	void FixedUpdate(){
		if(CurrentTarget != null){
			if(LookAtTime >= 0.5f){
				LookAtTarget(true);
				LookAtTime = 0;
			}
			LookAtTime += Time.deltaTime;
		}else{
			LookAtTime = 0;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if(UnitAnimator == null) return;

		//Attack target
		if(State == UnitState.Hit){
			IdleTimeLeft += Time.deltaTime;
			
			if(IdleTimeLeft >= IdleTime){
				IdleTimeLeft = 0f;
				if(UnitAnimator != null){
					StartCoroutine(UpdateProjectile());
				}
			}
		}
	}
	
	IEnumerator UpdateProjectile(){
		GameObject target = CurrentTarget.GiveMeTarget();
		if(target == null) yield break;
		Vector3 targetPosition = target.transform.position;
		// For buildings, the aim point is replaced by the one GetBuildingRandomHit returns.
		BuildingInBattle buildingInfo = target.GetComponent<BuildingInBattle>();
		if(buildingInfo != null){
			targetPosition = buildingInfo.GetBuildingRandomHit();
		}

		int projectileId = currentProjectileId;
		currentProjectileId++;
		if(currentProjectileId >= UnitProjectiles.Length){
			currentProjectileId = 0;
		}

		UnitProjectiles[projectileId].transform.position = UnitProjectileStart.transform.position;
		UnitProjectiles[projectileId].transform.LookAt(target.transform);
		
		//Disable smoke
		UnitProjectilesSmokes[projectileId].SetActive(false);

		if(UnitAnimator != null){
			UnitProjectiles[projectileId].SetActive(true);
			
			Vector3 projStart = UnitProjectileStart.transform.position;
			
			UnitProjectiles[projectileId].transform.position = projStart;

			// Both ends share z = -50, so the timing distance is in x and y only: 10 units take 1
			// s.
			projStart.z = -50.0f;
			targetPosition.z = -50.0f;

			double currentTime = 0;
			float totalTime = 0.1f * Vector3.Distance(projStart, targetPosition);
			while (currentTime < totalTime) {
				UnitProjectiles[projectileId].transform.position =  Vector3.Lerp(projStart, targetPosition, (float)currentTime/totalTime);

				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			//Move smoke here
			UnitProjectilesSmokes[projectileId].transform.position = targetPosition;
			UnitProjectilesSmokes[projectileId].SetActive(true);
		}
		UnitProjectiles[projectileId].SetActive(false);
		
		if(CurrentTarget != null){
			CurrentTarget.PopulateHealthBar(true);
		}
	}
}
