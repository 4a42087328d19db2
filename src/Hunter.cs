/*
 * Drives a squad of mounted soldiers, held as paired rider and mount animators, that turns between
 * four facings, plays idle animations and throws straight-line projectiles at the current target.
 * SetSide records a turn in degrees that Update plays out on RotatingPlate, while FixedUpdate
 * turns each rider toward the target about once a second. PopulateHealthBar sets how many of the
 * lowest-index slots are dead, so every random pick of a living soldier draws from DeadUnits up to
 * TotalUnits. An attack waits for the throw, flies a pooled projectile, then asks the target to
 * refresh its health bar with detach set.
 */
using UnityEngine;
using System.Collections;

public class Hunter : UnitsCommon
{
	/// <summary>
	/// Riders and mounts are indexed in parallel: slot i of each array is one soldier, so
	/// MountAnimator needs at least as many entries as UnitAnimator.
	/// </summary>
	public Animator[]	UnitAnimator;
	public Animator[]	MountAnimator;
	public Transform	RotatingPlate;
	/// <summary>
	/// Pool of projectile objects reused in turn; a throw borrows one for its whole flight.
	/// </summary>
	public GameObject[] UnitProjectiles;

	/// <summary>
	/// Next pool slot to hand out; wraps to 0 at the end of UnitProjectiles.
	/// </summary>
	private int			currentProjectileId = 0;
	/// <summary>
	/// Timer shared by the idle and attack branches of Update; it restarts at 0 each time an action
	/// fires.
	/// </summary>
	private float		IdleTimeLeft = 0f;
	private float		IdleTime = 1.5f;
	private float		LookAtTime = 0f;
	private int			TotalUnits = 0;
	/// <summary>
	/// Count of dead slots, always the lowest indices 0 to DeadUnits-1.
	/// </summary>
	private int			DeadUnits = 0;
	private float		RotateSpeed = 1f;
	private bool		RotateTheUnits = false;
	private float		RotateDegrees = 0f;
	/// <summary>
	/// Degrees of the current turn already applied to RotatingPlate.
	/// </summary>
	private float		RotateCurrentDegrees = 0f;

	private void Start()
	{
		// The squad size comes from the rider array only.
		TotalUnits = UnitAnimator.Length;
		DeadUnits = 0;
		
		foreach (var anim in UnitAnimator)
		{
			if (anim != null)
				anim.speed = Random.Range(0.85f, 1.5f);
		}
		foreach (var anim in MountAnimator)
		{
			if (anim != null)
				anim.speed = Random.Range(0.85f, 1.5f);
		}
	}

	public override void SetTarget(UnitsCommon targetUnit)
	{
		// The first aim at a new target is a full snap instead of the gradual turn FixedUpdate
		// does.
		base.SetTarget(targetUnit);
		if (CurrentTarget != null)
			LookAtTarget(true);
	}

	public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false)
	{
		if (Side == newSide && !forceChange)
			return;

		// Part of a running turn not yet applied, e.g. 60 of a 180 turn done leaves 120; a new -90
		// turn then becomes 30.
		float remainingDegrees = RotateTheUnits ? RotateDegrees - RotateCurrentDegrees : 0f;
		RotateDegrees = 0f;

		// Turns are quarter or half turns between the four sides, added to the rest of a turn still
		// running; an unlisted pair leaves only that rest.
		switch (Side)
		{
			case UnitSide.BackLeft:
				switch (newSide)
				{
					case UnitSide.BackRight:
						RotateDegrees = -90f;
						break;
					case UnitSide.FrontRight:
						RotateDegrees = 90f;
						break;
					case UnitSide.FrontLeft:
						RotateDegrees = 180f;
						break;
				}
			break;

			case UnitSide.BackRight:
				switch (newSide)
				{
					case UnitSide.BackLeft:
						RotateDegrees = 90f;
						break;
					case UnitSide.FrontRight:
						RotateDegrees = 180f;
						break;
					case UnitSide.FrontLeft:
						RotateDegrees = -90f;
						break;
				}
			break;

			case UnitSide.FrontLeft:
				switch (newSide)
				{
					case UnitSide.BackLeft:
						RotateDegrees = 180f;
						break;
					case UnitSide.BackRight:
						RotateDegrees = 90f;
						break;
					case UnitSide.FrontRight:
						RotateDegrees = -90f;
						break;
				}
			break;

			case UnitSide.FrontRight:
				switch (newSide)
				{
					case UnitSide.BackLeft:
						RotateDegrees = -90f;
						break;
					case UnitSide.BackRight:
						RotateDegrees = 180f;
						break;
					case UnitSide.FrontLeft:
						RotateDegrees = 90f;
						break;
				}
			break;
		}

		// With forceChange on the same side no inner case matches, so only the unfinished rest is
		// replayed.
		RotateDegrees += remainingDegrees;
		RotateCurrentDegrees = 0f;
		if (RotateDegrees != 0f)
		{
			if (withAnimation)
			{
				RotateTheUnits = true;
				RotateCurrentDegrees = 0f;
			}
			else
			{
				// Without animation the plate jumps the whole angle now, the rest of a running turn
				// included.
				RotatingPlate.Rotate(Vector3.up, RotateDegrees);
				RotateTheUnits = false;
			}
		}

		// Side is updated last because the switch above must read the old side.
		Side = newSide;
	}

	public override void SetState(UnitState newState, bool forceChange = false)
	{
		// forceChange is not read here; a repeated state is ignored.
		if (State == newState)
			return;

		// Mount walk flags change only when entering or leaving Walk, not between other states.
		if (newState == UnitState.Walk)
		{
			foreach (var anim in MountAnimator)
			{
				if (anim != null)
					anim.SetBool("Walk", true);
			}
		}
		else if (State == UnitState.Walk)
		{
			foreach (var anim in MountAnimator)
			{
				if (anim != null)
					anim.SetBool("Walk", false);
			}
		}

		State = newState;
	}

	public override GameObject GiveMeTarget()
	{
		if (DeadUnits >= TotalUnits)
			return null;
		// Random.Range with ints excludes the maximum, so this picks among living slots only.
		int UnId = Random.Range(DeadUnits, TotalUnits);
		if (UnitAnimator[UnId] != null)
			return UnitAnimator[UnId].gameObject;

		return null;
	}

	public override void PopulateHealthBar(bool detach = false)
	{
		// The base call always gets false; detach is handled only by this override.
		base.PopulateHealthBar(false);
		// Example: 5 soldiers with Health 0.45 give floor(2.25) = 2, so slots 0 and 1 are shown
		// dead.
		int shouldBeDead = (int)Mathf.Floor(TotalUnits * Health);
		// A count falling back to zero revives every slot still attached.
		if (DeadUnits > 0 && shouldBeDead == 0)
		{
			DeadUnits = 0;
			for (int i = 0; i < TotalUnits; i++)
			{
				if (UnitAnimator[i] != null)
				{
					UnitAnimator[i].SetBool("Dead", false);
					MountAnimator[i].SetBool("Dead", false);
				}
			}
		}
		else
		{
			DeadUnits = shouldBeDead;
			for (int i = 0; i < shouldBeDead; i++)
			{
				if (UnitAnimator[i] != null)
				{
					// Walk is cleared before Dead is set on both animators.
					UnitAnimator[i].SetBool("Walk", false);
					MountAnimator[i].SetBool("Walk", false);
					
					UnitAnimator[i].SetBool("Dead", true);
					MountAnimator[i].SetBool("Dead", true);
					
					// A detached mount stays in the scene under this object's parent at z 0; both
					// slots become null so every later loop skips them.
					if (detach) {
						MountAnimator[i].transform.Rotate(Vector3.up, Random.Range(-90f, 90f));
						MountAnimator[i].transform.SetParent(transform.parent.transform);
						MountAnimator[i].transform.position = new Vector3(MountAnimator[i].transform.position.x, MountAnimator[i].transform.position.y, 0f);
						MountAnimator[i] = null;
						UnitAnimator[i] = null;
					}
				}
			}
		}
	}

	public override void Despawn()
	{
		// Marking all soldiers dead stops the idle and attack branch of Update.
		DeadUnits = TotalUnits;
		Vector3 posOffet = new Vector3(-0.19f, 0.69f, -1f);
		Vector3 rotOffset = new Vector3(1.7f, 1.7f, 1.7f);

		foreach (var anim in MountAnimator)
		{
			if (anim != null)
				StartCoroutine(DespawnUnit(anim.transform, posOffet, rotOffset));
		}

		// The whole object is removed after 3 seconds, giving the mount coroutines time to run.
		StartCoroutine(DespawnTheObject(3f));
	}

	private void LookAtTarget(bool newTarget = false)
	{
		for (int i = 0; i < UnitAnimator.Length; i++)
		{
			if (UnitAnimator[i] != null)
			{
				// Positions are cut to x and y, so the angle is measured on the screen plane.
				Vector2 forw = UnitAnimator[i].transform.position + UnitAnimator[i].transform.forward;
				Vector2 unit = UnitAnimator[i].transform.position;
				Vector2 trgt = CurrentTarget.transform.position;
				float angle = Isometric.ThreePointAngle(forw, unit, trgt);

				// Angles of 3 degrees or less are left alone; later turns apply only angle times
				// the frame time, a small step toward the target.
				if (Mathf.Abs(angle) > 3f)
					UnitAnimator[i].transform.Rotate(Vector3.up, newTarget ? angle : angle * Time.deltaTime);
			}
		}
	}

	private void FixedUpdate() {
		if (CurrentTarget != null)
		{
			// In FixedUpdate Time.deltaTime is the fixed step, so this aims roughly once per
			// second.
			if (LookAtTime >= 1f)
			{
				LookAtTarget();
				LookAtTime = 0f;
			}
			LookAtTime += Time.deltaTime;
		}
		else
		{
			LookAtTime = 0f;
		}
	}

	private void Update()
	{
		if (RotateTheUnits)
		{
			// The step is proportional to the whole turn, so any turn takes about 1/RotateSpeed
			// seconds: 90 degrees at 0.02 s a frame turns 1.8 per frame.
			float shouldRotate = RotateDegrees * (RotateSpeed * Time.deltaTime);
			if (RotateDegrees > 0)
			{
				// The last step is trimmed to what remains so the plate does not pass the target
				// angle.
				if (RotateCurrentDegrees + shouldRotate > RotateDegrees)
					shouldRotate = RotateDegrees - RotateCurrentDegrees;
			}
			else if (RotateCurrentDegrees + shouldRotate < RotateDegrees)
				shouldRotate = RotateDegrees - RotateCurrentDegrees;
			
			RotateCurrentDegrees += shouldRotate;
			RotatingPlate.Rotate(Vector3.up, shouldRotate);
			
			if (RotateCurrentDegrees == RotateDegrees) {
				RotateTheUnits = false;
			}
			
			foreach (var anim in MountAnimator)
			{
				if (anim != null)
				{
					// Mounts walk while the plate turns, then go back to walking only if the state
					// is Walk.
					if (RotateTheUnits)
					{
						if (anim.GetBool("Walk") == false)
							anim.SetBool("Walk", true);
					}
					else
						anim.SetBool("Walk", State == UnitState.Walk);
				}
			}
		}
		else if (DeadUnits != TotalUnits)
		{
			// Each death slows actions by half a second: 2 dead gives 2.5 seconds.
			IdleTime = 1.5f + (DeadUnits * 0.5f);
			if (State == UnitState.Idle)
			{
				IdleTimeLeft += Time.deltaTime;
				if (IdleTimeLeft >= IdleTime)
				{
					IdleTimeLeft = 0f;
					int UnId = Random.Range(DeadUnits, TotalUnits);
					// Values 6 to 9 pass, so the rider plays 4 times in 10 and the mount 6 times.
					if (Random.Range(0, 10) > 5)
					{
						if (UnitAnimator[UnId] != null)
							UnitAnimator[UnId].SetTrigger("Idle");
					}
					else
					{
						if (MountAnimator[UnId] != null)
							MountAnimator[UnId].SetTrigger("Idle");
					}
				}
			}

			if (State == UnitState.Hit)
			{
				IdleTimeLeft += Time.deltaTime;
				if (IdleTimeLeft >= IdleTime)
				{
					IdleTimeLeft = 0f;
					int UnId = Random.Range(DeadUnits, TotalUnits);
					if (UnitAnimator[UnId] != null) {
						PopulateStaminaBar();
						StartCoroutine(UpdateProjectile(UnId));
					}
				}
			}
		}
	}

	IEnumerator UpdateProjectile(int UnitId)
	{
		// The hit point is chosen before the throw animation starts.
		GameObject target = CurrentTarget.GiveMeTarget();
		UnitAnimator[UnitId].SetTrigger("Hit");
		
		int projectileId = currentProjectileId;

		currentProjectileId++;
		if (currentProjectileId >= UnitProjectiles.Length)
			currentProjectileId = 0;

		// Faster animators release sooner: speed 1.25 waits 0.64 seconds.
		yield return new WaitForSeconds(0.8f / UnitAnimator[UnitId].speed);

		if (UnitAnimator[UnitId] != null && target != null) {
			UnitProjectiles[projectileId].SetActive(true);
			
			Vector3 projStart = UnitAnimator[UnitId].transform.position;
			Vector3 targetPosition = target.transform.position;
			// The flight keeps the launch depth so only x and y move.
			targetPosition.z = projStart.z;
			
			UnitProjectiles[projectileId].transform.position = projStart;
			UnitProjectiles[projectileId].transform.LookAt(target.transform);

			double currentTime = 0;
			// Flight time grows with distance: 10 units take 1.9 seconds at constant speed.
			float totalTime = 0.19f * Vector3.Distance(projStart, targetPosition);
			while (currentTime < totalTime)
			{
				UnitProjectiles[projectileId].transform.position = Vector3.Lerp(projStart, targetPosition, (float)currentTime / totalTime);
				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			
			UnitProjectiles[projectileId].SetActive(false);
		}

		// The target refreshes with detach whenever it is still set, even if the soldier or the
		// picked slot was gone.
		if (CurrentTarget != null)
			CurrentTarget.PopulateHealthBar(true);
	}
}
