/*
 * Drives a squad of mounted archers as one unit. Rider and mount animators are indexed in
 * parallel, and a rotating plate turns the whole group when its side changes. Update either plays
 * that turn or, between turns, runs a timer that plays idle animations or fires arrows from the
 * living riders in turn. Each shot runs as a coroutine that flies a pooled projectile and then
 * asks the target to refresh its health bar. Losses are kept as a count of dead riders taken from
 * the lowest indexes, so the living riders are the indexes from DeadUnits upward.
 */
using UnityEngine;
using System.Collections;

public class Archer : UnitsCommon {
	public  Animator[] 		UnitAnimator;
	public 	Animator[] 		MountAnimator;
	public 	Transform		RotatingPlate;
	public 	GameObject[]	UnitProjectiles;
	/// <summary>
	/// Slot in UnitProjectiles for the next shot, advanced round-robin by each shot.
	/// </summary>
	private int				currentProjectileId;
	/// <summary>
	/// Seconds gathered toward the next idle animation or shot; the idle timer and the hit timer
	/// share it.
	/// </summary>
	private float			IdleTimeLeft;
	/// <summary>
	/// Update overwrites this every frame with 2 s plus 1 s per dead rider, so the starting value
	/// is never used there.
	/// </summary>
	private float			IdleTime = 1.5f;
	private float			LookAtTime;
	private int				TotalUnits;
	/// <summary>
	/// Riders 0 to DeadUnits-1 are the fallen ones; every random or sequential pick starts at this
	/// index.
	/// </summary>
	private int				DeadUnits;
	private bool			RotateTheUnits;
	/// <summary>
	/// Total signed turn, in degrees, that the running animated rotation must reach.
	/// </summary>
	private float			RotateDegrees;
	private float			RotateSpeed = 1f;
	/// <summary>
	/// Degrees already turned in the running rotation; Update stops the turn when this equals
	/// RotateDegrees.
	/// </summary>
	private float			RotateCurrentDegrees;
	/// <summary>
	/// Rider that fires the next shot while in the Hit state; it wraps back to the first living
	/// rider.
	/// </summary>
	private int				currentUnitId;


	// Use this for initialization
	void Start () 
	{
		int	i;

		TotalUnits 	= UnitAnimator.Length;
		DeadUnits	= 0;
		for (i = 0; i < UnitAnimator.Length; i++)
		{
			if (UnitAnimator [i] != null)
			{
				// Each animator gets its own playback speed, so the riders do not move in
				// lockstep. The shot delay in UpdateProjectile divides by this speed.
				UnitAnimator [i].speed = Random.Range (0.85f, 1.5f);
			}
		}
		for (i = 0; i < MountAnimator.Length; i++)
		{
			if (MountAnimator [i] != null)
			{
				MountAnimator [i].speed = Random.Range (0.85f, 1.5f);
			}
		}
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
		// Opposite sides give 180 and neighbouring sides give plus or minus 90. If no case
		// matches, only the rest of a running turn is kept.
		float	remainingDegrees = RotateTheUnits ? RotateDegrees - RotateCurrentDegrees : 0;
		RotateDegrees = 0;
		switch (Side)
        {
		case UnitSide.BackLeft:
            switch (newSide)
            {
			case UnitSide.BackRight:  	RotateDegrees = -90;	break;
			case UnitSide.FrontRight: 	RotateDegrees = +90; 	break;
			case UnitSide.FrontLeft:  	RotateDegrees = 180; 	break;
			}
			break;
		case UnitSide.BackRight:
            switch (newSide)
            {
            case UnitSide.BackLeft:   	RotateDegrees = +90; 	break;
            case UnitSide.FrontRight: 	RotateDegrees = 180; 	break;
            case UnitSide.FrontLeft:  	RotateDegrees = -90; 	break;
			}
			break;
		case UnitSide.FrontLeft:
            switch (newSide)
            {
            case UnitSide.BackLeft:   	RotateDegrees = 180; 	break;
			case UnitSide.BackRight:  	RotateDegrees = +90; 	break;
			case UnitSide.FrontRight: 	RotateDegrees = -90; 	break;
			}
			break;
		case UnitSide.FrontRight:
            switch (newSide)
            {
			case UnitSide.BackLeft:   	RotateDegrees = -90; 	break;
			case UnitSide.BackRight:  	RotateDegrees = 180; 	break;
			case UnitSide.FrontLeft:  	RotateDegrees = +90; 	break;
			}
			break;
		}
		// Adding what was left of an unfinished turn keeps the heading correct. For example, a 180
		// turn cut off after 60 leaves 120, so a following +90 becomes a 210 turn.
		RotateDegrees 		+= remainingDegrees;
		RotateCurrentDegrees = 0;
		if (RotateDegrees != 0)
		{
			if (withAnimation)
			{
				RotateTheUnits 		= true;
				RotateCurrentDegrees= 0;
			}
			else
			{
				// Without animation the plate jumps the whole amount at once, including any
				// carried remainder, and any running turn ends.
				RotatingPlate.Rotate (Vector3.up, RotateDegrees);
				RotateTheUnits = false;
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
		// Only the mounts get the Walk flag here; the riders' animators are not touched.
		if (newState == UnitState.Walk)
		{
			for (int i = 0; i < MountAnimator.Length; i++)
			{
				if (MountAnimator [i] != null)
				{
					MountAnimator [i].SetBool ("Walk", true);
				}
			}
		}
		else if (State == UnitState.Walk)
		{
			for (int i = 0; i < MountAnimator.Length; i++)
			{
				if (MountAnimator [i] != null)
				{
					MountAnimator [i].SetBool ("Walk", false);
				}
			}
		}
		State = newState;
	}

	public override GameObject GiveMeTarget ()
	{
		// The upper bound is exclusive, so only living riders can be picked. When all are dead
		// both bounds equal TotalUnits, which fails the check below and returns null.
		int		unitId = Random.Range (DeadUnits, TotalUnits);
		
		if (unitId < TotalUnits && UnitAnimator [unitId] != null)
		{
			return (UnitAnimator [unitId].gameObject);
		}
		return (null);
	}

	public override void PopulateHealthBar (bool detach = false)
	{
		base.PopulateHealthBar (false);
		// The dead count is derived from Health, which the code treats as the lost fraction. For
		// example, 4 riders at Health 0.6 give floor(2.4) = 2, so riders 0 and 1 are marked dead.
		int		b = (int) Mathf.Floor (TotalUnits * Health);
		
		// A drop back to zero losses revives every rider and clears the dead count.
		if (DeadUnits > 0 && b == 0)
		{
			DeadUnits	= 0;
			for (int i = 0; i < TotalUnits; i ++)
			{
				// MountAnimator is read at the same index, so it must have at least as many
				// entries as UnitAnimator.
				if (UnitAnimator [i])
				{
					UnitAnimator 	[i].SetBool ("Dead", false);
					MountAnimator 	[i].SetBool ("Dead", false);
				}
			}
		}
		else
		{
			DeadUnits = b;
			
			for (int i = 0; i < b; i ++)
			{
				if (UnitAnimator [i])
				{
					MountAnimator 	[i].SetBool ("Walk", false);
					
					UnitAnimator 	[i].SetBool ("Dead", true);
					MountAnimator 	[i].SetBool ("Dead", true);
					if (detach)
					{
						// With detach, the fallen rider turns by a random amount. The mount moves
						// to the parent at z 0 so its body stays on the field.
						UnitAnimator [i].transform.Rotate (Vector3.up, Random.Range (-90f, 90f));
						MountAnimator 			[i].transform.SetParent (transform.parent.transform);
						MountAnimator 			[i].transform.position = new Vector3 (MountAnimator [i].transform.position.x,
																					MountAnimator [i].transform.position.y, 0);
						// Clearing both slots makes every later loop skip this rider and keeps it
						// from being detached twice.
						MountAnimator 	[i] = null;
						UnitAnimator 	[i] = null;
					}
				}
			}
		}
	}
	

	void LookAtTarget (bool newTarget = false)
	{
		for (int i = 0; i < UnitAnimator.Length; i ++)
		{
			if (UnitAnimator [i] != null)
			{
				// Converting to Vector2 drops z, so the angle is measured in the screen plane
				// between the rider's facing and the target.
				Vector2		p1 = UnitAnimator[i].transform.position 		+ UnitAnimator[i].transform.forward;
				Vector2		p2 = UnitAnimator[i].transform.position;
				Vector2		p3 = CurrentTarget.transform.position;
				
				float		angle = Isometric.ThreePointAngle (p1, p2, p3);
				
				// Errors within 3 degrees are ignored. A new target snaps straight on, while
				// periodic calls turn only angle times deltaTime, a small step toward the target.
				if (Mathf.Abs (angle) > 3)
				{
					UnitAnimator [i].transform.Rotate (Vector3.up, newTarget ? angle : angle * Time.deltaTime);
				}
			}
		}
	}

	public override void Despawn ()
	{
		// Marking every rider dead makes Update return early, so no idle animations or shots start
		// during despawn.
		DeadUnits = TotalUnits;
		
		Vector3		shadowPosition 	= new Vector3 (-0.19f, 0.69f, -1f);
		Vector3		shadowScale 		= new Vector3 ( 1.7f,	1.7f,  1.7f);
		
		for (int i = 0; i < MountAnimator.Length; i ++)
		{
			if (MountAnimator [i] != null)
			{
				StartCoroutine (DespawnUnit (MountAnimator [i].transform, shadowPosition, shadowScale));
			}
		}
		StartCoroutine (DespawnTheObject (3));
	}
	
// -------------------------------------------------------------------
	void FixedUpdate () 
	{
        if (CurrentTarget != null)
        {
	        // Re-aims about once a second while a target exists; inside FixedUpdate, deltaTime is
	        // the fixed step.
	        if (LookAtTime >= 1)
	        {
				LookAtTarget ();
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
		if (RotateTheUnits)
		{
			// The step is proportional to the whole turn, so any turn takes 1/RotateSpeed seconds.
			// For example, 90 degrees at deltaTime 0.02 moves 1.8 degrees per frame.
			float	rotateAmount = RotateDegrees * (RotateSpeed * Time.deltaTime);
			if (RotateDegrees > 0)
			{
				// The last step is clamped to land exactly on RotateDegrees, which the equality
				// check below needs in order to end the turn.
				if (RotateCurrentDegrees + rotateAmount > RotateDegrees)
				{
					rotateAmount = RotateDegrees - RotateCurrentDegrees;
				}
			}
			else
			if (RotateCurrentDegrees + rotateAmount < RotateDegrees)
			{
				rotateAmount = RotateDegrees - RotateCurrentDegrees;
			}
			RotateCurrentDegrees += rotateAmount;
			RotatingPlate.Rotate (Vector3.up, rotateAmount);
			
			if (RotateCurrentDegrees == RotateDegrees)
			{
				RotateTheUnits = false;
			}
			for (int i = 0; i < MountAnimator.Length; i++)
			{
				if (MountAnimator [i] != null)
				{
					if (RotateTheUnits)
					{
						// Mounts walk while the plate turns; when the turn ends, each goes back to
						// walking only if the unit's state is Walk.
						if (!MountAnimator [i].GetBool ("Walk"))
						{
							MountAnimator [i].SetBool ("Walk", true);
						}
					}
					else
					{
						MountAnimator [i].SetBool ("Walk", State == UnitState.Walk);
					}
				}
			}
		}
		else
		{
			if (DeadUnits == TotalUnits)
			{
				return;
			}
			// More losses mean slower volleys: with 2 dead riders, shots come every 4 s.
			IdleTime 			= 2f + (float) DeadUnits * 1f;
			if (State == UnitState.Idle)
			{
				IdleTimeLeft += Time.deltaTime;
				if (IdleTimeLeft >= IdleTime)
				{
					IdleTimeLeft = 0;
					// The pick comes only from living riders, so fallen ones never play the idle
					// animation.
					int		unitId = Random.Range (DeadUnits, TotalUnits);
					if (UnitAnimator [unitId] != null)
					{
						UnitAnimator [unitId].SetTrigger ("Idle");
					}
				}
			}
			else
			if (State == UnitState.Hit)
			{
				IdleTimeLeft += Time.deltaTime;
				if (IdleTimeLeft >= IdleTime)
				{
					IdleTimeLeft = 0;
					// Shots cycle through the living riders in order. Once the index passes the
					// last rider, or falls among the dead after new losses, it restarts at the
					// first living one.
					if (currentUnitId < DeadUnits || currentUnitId >= TotalUnits)
					{
						currentUnitId = DeadUnits;
					}
					if (UnitAnimator [currentUnitId] != null)
					{
						PopulateStaminaBar ();
						StartCoroutine (UpdateProjectile(currentUnitId));
					}
					currentUnitId++;
				}
			}
		}
	}

	IEnumerator UpdateProjectile (int UnitId)
	{
		// The target unit picks which of its objects is aimed at; with nothing to pick, no arrow
		// is fired.
		GameObject	target 			= CurrentTarget.GiveMeTarget ();
		if (target == null)
		{
			yield break;
		}
		Vector3		targetPosition 	= target.transform.position;
		BuildingInBattle buildingInfo 	= target.GetComponent<BuildingInBattle> ();
		
		if (buildingInfo != null)
		{
			// Buildings are aimed at a random point near them instead of their centre.
			targetPosition = buildingInfo.GetBuildingRandomHit ();
		}

        UnitAnimator[UnitId].SetTrigger("Hit");

		// The slot is reserved before the wait, so shots that overlap in time use different
		// projectiles.
		int 		projectileId = currentProjectileId;
		currentProjectileId ++;
		
		if (currentProjectileId >= UnitProjectiles.Length)
		{
			currentProjectileId = 0;
		}
		// Dividing by the animator speed fits the release to how fast this rider's animation
		// plays.
		yield return new WaitForSeconds (1.7f / UnitAnimator [UnitId].speed);
		// A rider detached during the wait fires nothing, but the target's health bar is still
		// refreshed below.
		if (UnitAnimator [UnitId] != null)
		{
			UnitProjectiles [projectileId].SetActive (true);
			Vector3		projStart 	= UnitAnimator [UnitId].transform.position;

			// The end point takes the start's depth, so the arrow flies in one z plane.
			targetPosition.z = projStart.z;
			double		currentTime 	= 0;	
			// Flight time grows with distance at 0.1 s per unit: a 20-unit shot takes 2 s.
			float		totalTime = 0.1f * Vector3.Distance (projStart, targetPosition);
			
			UnitProjectiles [projectileId].transform.position = projStart;
			UnitProjectiles [projectileId].transform.LookAt (target.transform);
			UnitProjectiles [projectileId].transform.Rotate (Vector3.left, 90);
			
			while (currentTime < totalTime)
			{
				UnitProjectiles [projectileId].transform.position = Vector3.Lerp (projStart, targetPosition, (float) currentTime / totalTime);
				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame ();
			}

			UnitProjectiles [projectileId].SetActive (false);
	    }
        // The target's health bar is refreshed with detach set once the arrow arrives, or right
        // away if the rider was gone.
        if (CurrentTarget != null)
        {
	        CurrentTarget.PopulateHealthBar (true);
	    }
    }
}
