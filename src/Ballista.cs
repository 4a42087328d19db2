/*
 * Drives a single ballista unit. It faces one of four fixed orientations per side and swings a
 * rotating plate toward its target every half second. In the Hit state it fires a pooled bolt on a
 * timer; the coroutine for each shot flies the bolt from a launch point and then refreshes the
 * target's health bar. Reaching full loss plays its death and, when detached, replaces it with a
 * timed destruction effect and hides the object.
 */
using UnityEngine;
using System.Collections;

public class Ballista : UnitsCommon {
	public  Animator	UnitAnimator;
	public 	Transform	RotatingPlate;

	public 	GameObject[]UnitProjectiles;
	public 	GameObject	UnitProjectilesStart;

	/// <summary>
	/// Slot in UnitProjectiles for the next bolt, advanced round-robin.
	/// </summary>
	private	int			currentProjectileId;

	/// <summary>
	/// Seconds between shots while in the Hit state.
	/// </summary>
	private float		IdleTime = 2.4f;
	private float		IdleTimeLeft;
	private float		LookAtTime;

	// Use this for initialization
	void Start () 
	{
		UnitAnimator.speed = Random.Range (0.85f, 1.5f);
	}

	public override void SetTarget (UnitsCommon targetUnit)
	{
		base.SetTarget (targetUnit);
		if (CurrentTarget != null)
		{
			LookAtTarget (true);
		}
	}

	public override void SetSide (UnitSide newSide, bool withAnimation = true, bool forceChange = false)
	{
		if (Side == newSide && !forceChange)
		{
			return;
		}
		// Side changes set a fixed orientation at once, so the withAnimation argument has no
		// effect here.
		if (UnitAnimator != null)
		{
			switch (newSide)
			{
			case UnitSide.BackLeft:
				UnitAnimator.transform.localEulerAngles = new Vector3 (300, 180, 225);
				break;
			case UnitSide.BackRight:
				UnitAnimator.transform.localEulerAngles = new Vector3 (300, 180, 135);
				break;
			case UnitSide.FrontLeft:
				UnitAnimator.transform.localEulerAngles = new Vector3 (300, 180, 45);
				break;
			case UnitSide.FrontRight:
				UnitAnimator.transform.localEulerAngles = new Vector3 (300, 180, 315);
				break;
			}
		}
		Side = newSide;
	}

	public override void SetState (UnitState newState, bool forceChange = false)
	{
		if (State == newState)
		{
			return;
		}
		if (newState == UnitState.Walk)
		{
			if (UnitAnimator != null)
			{
				UnitAnimator.SetBool ("Walk", true);
			}
		}
		else
		if (State == UnitState.Walk)
		{
			if (UnitAnimator != null)
			{
				UnitAnimator.SetBool ("Walk", false);
			}
		}
		State = newState;
	}
	public override GameObject GiveMeTarget ()
	{
		if (UnitAnimator != null)
		{
			return (UnitAnimator.gameObject);
		}
		return (null);
	}

	public override void PopulateHealthBar (bool detach = false)
	{
		base.PopulateHealthBar (false);
		// Health is compared with 1 as complete loss, the same sense Archer uses when counting
		// dead riders from it.
		if (Health == 1f)
		{
			if (UnitAnimator)
			{
				UnitAnimator.SetBool ("Walk", false);
				UnitAnimator.SetBool ("Dead", true);

				// With detach, a destruction effect is spawned at this spot. The animator is
				// cleared so Update stops firing, and the object is hidden; the effect's Timer
				// counts down 5 and is set to destroy it.
				if (detach)
				{
					GameObject destroy = Instantiate (Resources.Load<GameObject> ("Units/Effects/BuildingDestroyed")) as GameObject;
					destroy.transform.position = transform.position;
					destroy.transform.SetParent (transform.parent);
					
					UnitAnimator 	= null;
					gameObject.SetActive (false);
					
					Timer			t = destroy.AddComponent<Timer> ();
					t.DestoryTheGameObject = true;
					t.CountDown 	= 5;
					t.Pause 		= false;
				}
			}
		}
		else
		if (Health == 0)		
		{
			UnitAnimator.SetBool ("Dead", false);
		}
	}
	

	void LookAtTarget (bool newTarget = false)
	{
		if (UnitAnimator != null)
		{
			// Unlike Archer, this measures from the plate's backward direction and adds a fixed
			// 120-degree offset to line the model up.
			Vector2		p1 = RotatingPlate.position			- RotatingPlate.forward;
			Vector2		p2 = RotatingPlate.position;
			Vector2		p3 = CurrentTarget.transform.position;
			
			float		angle = Isometric.ThreePointAngle (p1, p2, p3) + 120;

			if (Mathf.Abs (angle) > 3)
			{
				// FixedUpdate always passes true, so in practice the plate snaps to the new angle
				// every half second.
				RotatingPlate.localEulerAngles = new Vector3 (0, 0, newTarget ? angle : (RotatingPlate.localEulerAngles.z - angle) * Time.deltaTime);
			}
		}
	}
	public override void Despawn ()
	{
		Vector3		shadowPosition 	= new Vector3 (0f, 0.12f, -4f);
		Vector3		shadowScale 		= new Vector3 (1.5f, 1.5f, 1.5f);
		
		if (UnitAnimator != null)
		{
			StartCoroutine (DespawnUnit (UnitAnimator.transform, shadowPosition, shadowScale));
		}
		StartCoroutine (DespawnTheObject (3));
	}
	
// -------------------------------------------------------------------
	void FixedUpdate () 
	{
		if (CurrentTarget != null)
		{
			// Re-aims every half second of fixed steps while a target exists.
			if (LookAtTime >= 0.5f)
			{
				LookAtTarget (true);
				LookAtTime = 0;
			}
			LookAtTime += Time.deltaTime;
		}
		else
		{
			LookAtTime = 0;
		}
	}
	
// -------------------------------------------------------------------
	void Update () 
	{
		// A cleared animator, after a detached death, stops all firing.
		if (UnitAnimator == null)
		{
			return;
		}
		if (State == UnitState.Hit)
		{
			IdleTimeLeft += Time.deltaTime;
			if (IdleTimeLeft >= IdleTime)
			{
				IdleTimeLeft = 0;
				if (UnitAnimator != null)
				{
					PopulateStaminaBar ();
					StartCoroutine (UpdateProjectile());
				}
			}
		}
	}

	IEnumerator UpdateProjectile ()
	{
		// The target object is chosen before the wind-up, so the bolt flies to where that object
		// is after the wait.
		GameObject	target 			= CurrentTarget.GiveMeTarget ();
        UnitAnimator.SetTrigger("Hit");

		// The slot is reserved before the wait, so overlapping shots use different projectiles.
		int 		projectileId = currentProjectileId;
		currentProjectileId ++;
		
		if (currentProjectileId >= UnitProjectiles.Length)
		{
			currentProjectileId = 0;
		}
		// The wind-up of 1.4 s scales with this unit's animation speed.
		yield return new WaitForSeconds (1.4f / UnitAnimator.speed);
		if (UnitAnimator != null && target != null)
		{
			UnitProjectiles [projectileId].SetActive (true);
			// Bolts leave from a separate launch point rather than from the animator's position,
			// and travel at 0.1 s per unit of distance.
			Vector3		projStart 	= UnitProjectilesStart.transform.position;
			Vector3 	targetPosition = target.transform.position;

			targetPosition.z = projStart.z;
			UnitProjectiles [projectileId].transform.position = projStart;
			float distance = Vector3.Distance (projStart, targetPosition);
			double		currentTime 	= 0;	

			float		totalTime = 0.1f * distance;
			while (currentTime < totalTime)
			{
				UnitProjectiles [projectileId].transform.position = Vector3.Lerp (projStart, targetPosition, (float) currentTime / totalTime);
				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame ();
			}
			UnitProjectiles [projectileId].SetActive (false);
	    }
        if (CurrentTarget != null)
        {
	        CurrentTarget.PopulateHealthBar (true);
	    }
    }
}
