/*
 * Controls a squad of soldiers that share one health value; each Animator is one soldier, and the
 * indices below DeadUnits count as dead. PopulateHealthBar turns Health into a dead count and
 * kills soldiers from the front of the array. Update picks random living soldiers to idle or
 * attack. An attack is either a thrown projectile at range or a melee hit with delayed damage, and
 * both end by calling the target's PopulateHealthBar.
 */
using UnityEngine;
using System.Collections;

public class Clubman : UnitsCommon
{
	public Animator[] UnitAnimator;
	public GameObject[] UnitProjectiles;

	private float IdleTimeLeft;
	private float IdleTime = 0.75f;
	private float LookAtTime;

	/// <summary>
	/// Set from the array length in Start. Living soldiers are indices DeadUnits to TotalUnits - 1,
	/// the range every Random.Range call here draws from, since its upper bound is exclusive.
	/// </summary>
	private int TotalUnits;
	private int DeadUnits;

	private int currentProjectileId = 0;

	// Use this for initialization
	void Start ()
	{
		TotalUnits = UnitAnimator.Length;
		DeadUnits = 0;

		//something random
		foreach(Animator anime in UnitAnimator){
			if(anime != null) {
				anime.speed = Random.Range(0.85f, 1.5f);
			}
		}
	}

	private void RotateSingleUnit(Animator anime, UnitSide side){
		switch(side){
		case UnitSide.FrontLeft: anime.gameObject.transform.localEulerAngles = new Vector3(380,-133,381); break;
		case UnitSide.FrontRight: anime.gameObject.transform.localEulerAngles = new Vector3(380,-227,339); break;
		case UnitSide.BackLeft: anime.gameObject.transform.localEulerAngles = new Vector3(337,43,342); break;
		case UnitSide.BackRight: anime.gameObject.transform.localEulerAngles = new Vector3(329,-43,380); break;
		default: break;
		}
	}

	public override void SetTarget(UnitsCommon targetUnit){
		base.SetTarget(targetUnit);
		if(CurrentTarget != null){
			LookAtTarget(true);
		}
	}

	public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false){
		if(Side == newSide && !forceChange) return;

		foreach(Animator anime in UnitAnimator) {
			if(anime != null) {
				RotateSingleUnit(anime, newSide);
			}
		}

		Side = newSide;
	}

	public override void SetState(UnitState newState, bool forceChange = false){
		if(State == newState) return;

		if(newState == UnitState.Walk){
			foreach(Animator anime in UnitAnimator){
				if(anime != null){
					anime.SetBool("Walk", true);
				}
			}
		}else if(State == UnitState.Walk){
			foreach(Animator anime in UnitAnimator){
				if(anime != null){
					anime.SetBool("Walk", false);
				}
			}
		}

		State = newState;
	}

	public override GameObject GiveMeTarget(){
		if(DeadUnits >= TotalUnits) return null;
		// Picks a random living soldier; returns null when all are dead or that slot was detached.
		int rnd = Random.Range(DeadUnits, TotalUnits);
		return UnitAnimator[rnd] != null ? UnitAnimator[rnd].gameObject : null;
	}

	public override void PopulateHealthBar(bool detach = false)
	{
		base.PopulateHealthBar();
		// Health is read as the fraction lost: 5 soldiers at Health 0.45 give floor(2.25) = 2, so
		// indices 0 and 1 die.
		int deadUnitsFromHealth = (int)Mathf.Floor(TotalUnits * Health);

		//Update health bar
		if(DeadUnits > 0 && deadUnitsFromHealth == 0){
			//Revive ALL troops
			DeadUnits = 0;
			
			for(int i = 0; i < TotalUnits; i++){
				if(UnitAnimator[i] != null){
					UnitAnimator[i].SetBool("Dead", false);
					RotateSingleUnit(UnitAnimator[i], Side);
				}					
			}
		}else{
			//Remove X troops from battle
			DeadUnits = deadUnitsFromHealth;
			
			for(int i = 0; i < deadUnitsFromHealth; i++){
				if(UnitAnimator[i] != null){
					UnitAnimator[i].SetBool("Walk", false);
					UnitAnimator[i].SetBool("Dead", true);
					
					//Rotate
					UnitAnimator[i].transform.Rotate(Vector3.up * Random.Range(0f, 359f));

					if(detach){
						// A detached body moves to its grandparent so it no longer follows the
						// squad. Its slot becomes null, so later picks skip it.
						UnitAnimator[i].transform.SetParent(UnitAnimator[i].transform.parent.transform.parent.transform);
						UnitAnimator[i].transform.position = new Vector3(
							UnitAnimator[i].transform.position.x, 
							UnitAnimator[i].transform.position.y, 
							UnitAnimator[i].transform.position.z); 
						UnitAnimator[i] = null;
					}
				}
			}
		}
		
	}

	private void LookAtTarget(bool newTarget = false){
		for(int i = 0; i < UnitAnimator.Length; i++){
			if(UnitAnimator[i] != null){
				Vector2 pOne = UnitAnimator[i].transform.position + UnitAnimator[i].transform.forward;
				Vector2 pTwo = UnitAnimator[i].transform.position;
				Vector2 pThree = CurrentTarget.transform.position;
				
				// The forward point lies in front of the soldier and no offset is added.
				// FixedUpdate calls this without newTarget, so the soldier turns by angle times
				// deltaTime; SetTarget turns by the full angle.
				float targetAngle = Isometric.ThreePointAngle(pOne, pTwo, pThree);
				if(Mathf.Abs(targetAngle) > 3.0f){
					UnitAnimator[i].transform.Rotate(Vector3.up, newTarget ? targetAngle : targetAngle * Time.deltaTime);
				}
			}
		}
	}

	public override void Despawn(){
		// Marking every soldier dead makes Update return at once and GiveMeTarget return null.
		DeadUnits = TotalUnits;

		Vector3 unitDisplaySumary = new Vector3(0, 0.32f, -1.0f);
		foreach(Animator anime in UnitAnimator){
			if(anime != null){
				StartCoroutine(DespawnUnit(anime.transform, unitDisplaySumary, Vector3.one));
			}
		}

		//Destroy parent
		StartCoroutine(DespawnTheObject(3.0f));
	}

	void FixedUpdate(){
		if(CurrentTarget != null){
			if(LookAtTime >= 0.5f){
				LookAtTarget();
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
		if(DeadUnits == TotalUnits) return;

		// The action interval grows by half a second per dead soldier, e.g. 2 dead gives 1.75 s.
		// Idle and Hit share IdleTimeLeft.
		IdleTime = 0.75f + (DeadUnits * 0.5f);

		//Idle
		if(State == UnitState.Idle)
		{
			IdleTimeLeft += Time.deltaTime;
			
			if(IdleTimeLeft >= IdleTime)
			{
				IdleTimeLeft = 0f;

				int rnd = Random.Range(DeadUnits, TotalUnits);
				if(UnitAnimator[rnd] != null){
					UnitAnimator[rnd].SetTrigger("Idle");
				}
			}
		}

		//Attack
		if(State == UnitState.Hit){
			IdleTimeLeft += Time.deltaTime;
			
			if(IdleTimeLeft >= IdleTime){
				IdleTimeLeft = 0f;

				int rndSoulder = Random.Range(DeadUnits, TotalUnits);
				if(UnitAnimator[rndSoulder] != null){
					PopulateStaminaBar();
					
					// At a distance of 2 or more the soldier throws; closer than that, it plays a
					// melee hit and the damage lands 1.5 s later.
					if(Vector2.Distance(UnitAnimator[rndSoulder].transform.position, CurrentTarget.transform.position) >= 2.0f){
						StartCoroutine(UpdateProjectile(rndSoulder));
					}else{
						UnitAnimator[rndSoulder].SetTrigger("Hit");
						
						StartCoroutine(UpdateTargetHealth(1.5f));
					}
				}
			}
		}
	}

	IEnumerator UpdateTargetHealth(float Timeout){
		yield return new WaitForSeconds(Timeout);
		
		if(CurrentTarget != null){
			CurrentTarget.PopulateHealthBar(true);
		}
	}

	IEnumerator UpdateProjectile(int UnitId){
		GameObject target = CurrentTarget.GiveMeTarget();
		UnitAnimator[UnitId].SetTrigger("HitRange");

		int projectileId = currentProjectileId;
		currentProjectileId++;
		if(currentProjectileId >= UnitProjectiles.Length){
			currentProjectileId = 0;
		}

		// Waits for the throw animation, scaled by that soldier's random speed.
		yield return new WaitForSeconds(0.2f / UnitAnimator[UnitId].speed);

		if(UnitAnimator[UnitId] != null && target != null){
			UnitProjectiles[projectileId].SetActive(true);

			Vector3 projStart = UnitAnimator[UnitId].transform.position;
			projStart.z = target.transform.position.z;
			double currentTime = 0;
			// Flight takes 0.25 s per unit, e.g. 4 units take 1 s. The end point is read every
			// frame, so the projectile follows a moving target while spinning 15 degrees per
			// frame.
			float totalTime = 0.25f * Vector3.Distance(projStart, target.transform.position);
			
			while (currentTime < totalTime) {
				UnitProjectiles[projectileId].transform.position =  Vector3.Lerp(projStart, target.transform.position, (float)currentTime/totalTime);
				UnitProjectiles[projectileId].transform.Rotate(Vector3.up, 15.0f);
				
				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			UnitProjectiles[projectileId].SetActive(false);
		}
		
		if(CurrentTarget != null){
			CurrentTarget.PopulateHealthBar(true);
		}
	}
}
