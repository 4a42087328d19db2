/*
 * Controls a single ranged unit. It plays its attack animation, waits 1.4 s scaled by its random
 * animator speed, then sends a straight projectile to the target and updates the target's health
 * bar. Hit timing starts full, so the first shot is started on the next frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FlyingSpiral : UnitsCommon 
{
	public Animator UnitAnimator;

	public GameObject[] UnitProjectiles;
	public Transform UnitProjectilesStart;

	private int currentProjectileId = 0;
	private float HitTimeLeft;
	private float HitTime = 1.5f;

	// Use this for initialization
	void Start ()
	{
		//something random
		UnitAnimator.speed = Random.Range(0.85f, 1.5f);
	}

	public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false){
		Side = newSide;
	}

	public override void SetState(UnitState newState, bool forceChange = false){
		if(State == newState) return;

		// The Dead animator flag is cleared when leaving Dead and set when entering it.
		if(State == UnitState.Dead && newState != UnitState.Dead){
			UnitAnimator.SetBool("Dead", false);
		}

		if(newState == UnitState.Dead){
			UnitAnimator.SetBool("Dead", true);
		}

		if(newState == UnitState.Hit){
			// Starting at HitTime makes the first Update in Hit fire at once instead of after 1.5
			// s.
			HitTimeLeft = HitTime;
		}

		State = newState;
	}

	public override void Despawn(){
		Vector3 unitDisplaySumary = new Vector3(0, 1.97f, -4.0f);
		Vector3 unitResize = new Vector3(1.5f, 1.5f, 1.5f);
		
		if(UnitAnimator != null){
			StartCoroutine(DespawnUnit(UnitAnimator.transform, unitDisplaySumary, unitResize));
		}
		
		//Destroy parent
		StartCoroutine(DespawnTheObject(3.0f));
	}

	// Update is called once per frame
	void Update ()
	{
		//Attack
		if(State == UnitState.Hit){
			HitTimeLeft += Time.deltaTime;
			
			if(HitTimeLeft >= HitTime){
				HitTimeLeft = 0f;
				
				if(UnitAnimator != null){
					PopulateStaminaBar();
					StartCoroutine(UpdateProjectile());
				}
			}
		}
	}
	
	IEnumerator UpdateProjectile(){
		GameObject target = CurrentTarget.GiveMeTarget();
		UnitAnimator.SetTrigger("Hit");
		
		int projectileId = currentProjectileId;
		currentProjectileId++;
		if(currentProjectileId >= UnitProjectiles.Length){
			currentProjectileId = 0;
		}

		// At animator speed 1.4, for example, the wait is 1.0 s; the animator and target are
		// checked only after it.
		yield return new WaitForSeconds(1.4f / UnitAnimator.speed);
		
		if(UnitAnimator != null && target != null){
			UnitProjectiles[projectileId].SetActive(true);

			Vector3 projStart = UnitProjectilesStart.position;
			Vector3 targetPosition = target.transform.position;
			targetPosition.z = projStart.z;
			
			UnitProjectiles[projectileId].transform.position = projStart;
			// LookAt uses this object's up vector, then a 90 degree turn about x is added.
			UnitProjectiles[projectileId].transform.LookAt(target.transform, transform.up);
			UnitProjectiles[projectileId].transform.Rotate(new Vector3(90,0,0));
			
			double currentTime = 0;
			// The target is flattened to the launch depth and fixed at launch; flight takes 0.1 s
			// per unit of distance.
			float totalTime = 0.1f * Vector3.Distance(projStart, targetPosition);
			
			while (currentTime < totalTime) {
				UnitProjectiles[projectileId].transform.position =  Vector3.Lerp(projStart, targetPosition, (float)currentTime/totalTime); 
				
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
