/*
 * Drives a single catapult unit in battle. It turns its model to match the battlefield side and
 * toward its target, and it sets the walk and death animation flags. While in the Hit state it
 * fires arcing projectiles at a fixed interval. Update launches the UpdateProjectile coroutine,
 * which animates the shot and then asks the current target to update its health bar. Once
 * UnitAnimator is cleared on a detached death, firing, aiming and being targeted all stop.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Catapult : UnitsCommon 
{
	public Animator UnitAnimator;
	public Transform RotatingBody;

	/// <summary>
	/// UnitProjectilesSmokes is indexed with the same id as this array, so it must be at least as
	/// long.
	/// </summary>
	public GameObject[] UnitProjectiles;
	public GameObject UnitProjectilesStart;
	public GameObject[] UnitProjectilesSmokes;

	private int currentProjectileId = 0;
	private float IdleTimeLeft;
	private float IdleTime = 2.6f;
	private float LookAtTime;

	// Use this for initialization
	void Start ()
	{
		//something random
		UnitAnimator.speed = Random.Range(0.85f, 1.5f);
	}

	private void RotateSingleUnit(Animator anime, UnitSide side){
		switch(side){
		case UnitSide.FrontLeft: anime.transform.localEulerAngles = new Vector3(300f,180f,45f); break;
		case UnitSide.FrontRight: anime.transform.localEulerAngles = new Vector3(300f,180f,314f); break;
		case UnitSide.BackLeft: anime.transform.localEulerAngles = new Vector3(300f,180f,225f); break;
		case UnitSide.BackRight: anime.transform.localEulerAngles = new Vector3(300f,180f,134f); break;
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

		if(UnitAnimator != null){
			RotateSingleUnit(UnitAnimator, newSide);

		}

		Side = newSide;
	}

	public override void SetState(UnitState newState, bool forceChange = false){
		if(State == newState) return;

		// Only the Walk animator flag is driven here: it is set on entering Walk and cleared on
		// leaving Walk, and other changes just store State.
		if(newState == UnitState.Walk){
			if(UnitAnimator != null){
				UnitAnimator.SetBool("Walk", true);
			}
		}else if(State == UnitState.Walk){
			if(UnitAnimator != null){
				UnitAnimator.SetBool("Walk", false);
			}
		}

		State = newState;
	}

	public override GameObject GiveMeTarget(){
		// Attackers aim at the animated model rather than this root object. After a detached death
		// this returns null, and attackers then skip the flight.
		return UnitAnimator != null ? UnitAnimator.gameObject : null;
	}

	public override void PopulateHealthBar(bool detach = false)
	{
		base.PopulateHealthBar();

		//Kill me
		if(Health == 1.0f){
			if(UnitAnimator != null){
				UnitAnimator.SetBool("Walk", false);
				UnitAnimator.SetBool("Dead", true);

				if(detach){
					GameObject deahAnimation = Instantiate(Resources.Load<GameObject>("Units/Effects/BuildingDestroyed"));
					deahAnimation.transform.position = transform.position;
					deahAnimation.transform.SetParent(transform.parent);
					// With the animator cleared, Update returns early and GiveMeTarget returns
					// null, so the catapult stops acting while the effect runs its 5 second timer.
					UnitAnimator = null;

					gameObject.SetActive(false);
					var timer = deahAnimation.AddComponent<Timer>();
					timer.DestoryTheGameObject = true;
					timer.CountDown = 5.0f;
					timer.Pause = false;
				}
			}
		}else if(Health == 0.0f){
			//I'm alive
			UnitAnimator.SetBool("Dead", false);
		}
		
	}

	private void LookAtTarget(bool newTarget = false){
		if(UnitAnimator != null && RotatingBody != null){
			// Positions are reduced to x and y. The point behind the body, the body and the target
			// go to Isometric.ThreePointAngle, and a fixed 135 degrees is added.
			Vector2 pOne = RotatingBody.position - RotatingBody.forward;
			Vector2 pTwo = RotatingBody.position;
			Vector2 pThree = CurrentTarget.transform.position;

			float targetAngle = Isometric.ThreePointAngle(pOne, pTwo, pThree) + 135.0f;
			// Turns of 3 degrees or less are ignored. Every call shown passes newTarget as true,
			// so z is set to the angle directly.
			if(Mathf.Abs(targetAngle) > 3.0f){
				RotatingBody.localEulerAngles = new Vector3(0, 0, newTarget ? targetAngle : (RotatingBody.localEulerAngles.z - targetAngle) * Time.deltaTime);
			}
		}
	}

	public override void Despawn(){
		Vector3 unitDisplaySumary = new Vector3(0, 0.12f, -4.0f);
		Vector3 unitResize = new Vector3(1.5f, 1.5f, 1.5f);

		if(UnitAnimator != null){
			StartCoroutine(DespawnUnit(UnitAnimator.transform, unitDisplaySumary, unitResize));
		}

		//Destroy parent
		StartCoroutine(DespawnTheObject(3.0f));
	}


	void FixedUpdate(){
		if(CurrentTarget != null){
			// Re-aims once 0.5 seconds of fixed steps have built up; with no target the count
			// stays at zero.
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

		//Attack
		if(State == UnitState.Hit){
			IdleTimeLeft += Time.deltaTime;

			if(IdleTimeLeft >= IdleTime){
				IdleTimeLeft = 0f;
				if(UnitAnimator != null){
					PopulateStaminaBar();
					StartCoroutine(UpdateProjectile());
				}
			}
		}
	}

	IEnumerator UpdateProjectile(){
		GameObject target = CurrentTarget.GiveMeTarget();
		if(target == null) yield break;
		Vector3 targetPosition = target.transform.position;

		BuildingInBattle buildingInfo = target.GetComponent<BuildingInBattle>();
		if(buildingInfo != null){
			targetPosition = buildingInfo.GetBuildingRandomHit();
		}

		UnitAnimator.SetTrigger("Hit");

		// Shots cycle through the pool: with 3 projectiles the ids go 0, 1, 2, 0.
		int projectileId = currentProjectileId;
		currentProjectileId++;
		if(currentProjectileId >= UnitProjectiles.Length){
			currentProjectileId = 0;
		}

		UnitProjectiles[projectileId].transform.LookAt(target.transform);

		//Disable smoke
		UnitProjectilesSmokes[projectileId].SetActive(false);

		// The delay is scaled by the random animator speed, e.g. 0.1 / 1.25 = 0.08 s. The animator
		// is rechecked afterwards because a detached death can clear it.
		yield return new WaitForSeconds(0.1f / UnitAnimator.speed);
		
		if(UnitAnimator != null){
			UnitProjectiles[projectileId].SetActive(true);
			
			Vector3 projStart = UnitAnimator.transform.position;
			UnitProjectiles[projectileId].transform.position = projStart;

			float distance = Vector3.Distance(projStart, targetPosition);

			float gravity = 9.8f;
			float firingAngle = Random.Range(35.0f, 45.0f) * Mathf.Deg2Rad;
			double currentTime = 0;
			
			// The range formula solved for squared launch speed. For distance 10 at 45°, 98 gives
			// a speed ≈ 9.9, Vx ≈ Vy ≈ 7.0 and a flight of 10 / 7.0 ≈ 1.43 s.
			float projectile_Velocity = distance / (Mathf.Sin(2 * firingAngle) / gravity);
			float Vx = Mathf.Sqrt(projectile_Velocity) * Mathf.Cos(firingAngle);
			float Vy = Mathf.Sqrt(projectile_Velocity) * Mathf.Sin(firingAngle);
			
			float totalTime = distance / Vx;
			
			UnitProjectiles[projectileId].transform.rotation = Quaternion.LookRotation(targetPosition - projStart);
			
			while (currentTime < totalTime) {
				// Moves in local space after LookRotation: z goes toward the target at a steady
				// Vx, while y rises at Vy and is slowed by gravity.
				UnitProjectiles[projectileId].transform.Translate(0, (Vy - (gravity * (float)currentTime)) * Time.deltaTime, Vx * Time.deltaTime);
				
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
