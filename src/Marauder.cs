/*
 * Drives a squad of mounted soldiers, held as paired rider and mount animators, that turns between
 * four facings, plays rider idle animations and fires arcing projectiles that leave a smoke effect
 * where they land. SetSide stores a turn that Update plays out on RotatingPlate, and FixedUpdate
 * re-aims riders about once a second. PopulateHealthBar marks the lowest-index slots dead, so
 * living soldiers are always DeadUnits up to TotalUnits. Attacks cycle through living soldiers in
 * order, and each shot waits for the animation, flies a ballistic path to the target or a random
 * building hit point, then has the target refresh its health bar.
 */
using UnityEngine;
using System.Collections;

public class Marauder : UnitsCommon
{
	public Animator[]	UnitAnimator;
	/// <summary>
	/// Riders and mounts are parallel: slot i of each array is one soldier.
	/// </summary>
	public Animator[]	MountAnimator;
	public Transform	RotatingPlate;
	public GameObject[] UnitProjectiles;
	/// <summary>
	/// Smoke objects parallel to UnitProjectiles; each projectile's smoke shares its index.
	/// </summary>
	public GameObject[] UnitProjectilesSmokes;

	private int			currentProjectileId = 0;
	/// <summary>
	/// Next soldier to fire; advances after each shot so living soldiers fire in turn.
	/// </summary>
	private int			currentUnitId = 0;
	private float		IdleTimeLeft = 0f;
	private float		IdleTime = 1.5f;
	private float		LookAtTime = 0f;
	private int			TotalUnits = 0;
	/// <summary>
	/// Count of dead slots, always the lowest indices.
	/// </summary>
	private int			DeadUnits = 0;
	private float		RotateSpeed = 1f;
	private bool		RotateTheUnits = false;
	private float		RotateDegrees = 0f;
	private float		RotateCurrentDegrees = 0f;

	private void Start()
	{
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
		base.SetTarget(targetUnit);
		if (CurrentTarget != null)
			LookAtTarget(true);
	}

	public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false)
	{
		if (Side == newSide && !forceChange)
			return;

		// Unfinished part of a running turn, carried into the new one: 60 of 180 done plus a new
		// -90 gives 30.
		float remainingDegrees = RotateTheUnits ? RotateDegrees - RotateCurrentDegrees : 0f;
		RotateDegrees = 0f;

		// The switch reads the old Side; Side is only updated at the end.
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

		// With forceChange on the same side, only the carried rest is replayed.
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
				// Without animation the plate turns the whole angle at once.
				RotatingPlate.Rotate(Vector3.up, RotateDegrees);
				RotateTheUnits = false;
			}
		}

		Side = newSide;
	}

	public override void SetState(UnitState newState, bool forceChange = false)
	{
		// forceChange is ignored; a repeated state does nothing.
		if (State == newState)
			return;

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
		// With every soldier dead, Range(n, n) returns n, which the bound check turns into null.
		int UnId = Random.Range(DeadUnits, TotalUnits);
		if (UnId < TotalUnits && UnitAnimator[UnId] != null)
			return UnitAnimator[UnId].gameObject;

		return null;
	}

	public override void PopulateHealthBar(bool detach = false)
	{
		base.PopulateHealthBar(false);
		// Example: 4 soldiers with Health 0.6 give floor(2.4) = 2 dead slots.
		int shouldBeDead = (int)Mathf.Floor(TotalUnits * Health);
		// Dropping back to zero revives every slot still attached.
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
					MountAnimator[i].SetBool("Walk", false);
					
					UnitAnimator[i].SetBool("Dead", true);
					MountAnimator[i].SetBool("Dead", true);
					
					// Detached mounts move under this object's parent at z 0, and both slots
					// become null so later loops skip them.
					if (detach) {
						UnitAnimator[i].transform.Rotate(Vector3.up, Random.Range(-90f, 90f));
						MountAnimator[i].transform.SetParent(transform.parent.transform);
						MountAnimator[i].transform.position = new Vector3(MountAnimator[i].transform.position.x, MountAnimator[i].transform.position.y, 0f);
						MountAnimator[i] = null;
						UnitAnimator[i] = null;
					}
				}
			}
		}
	}

	private void LookAtTarget(bool newTarget = false)
	{
		for (int i = 0; i < UnitAnimator.Length; i++)
		{
			if (UnitAnimator[i] != null)
			{
				Vector2 forw = UnitAnimator[i].transform.position + UnitAnimator[i].transform.forward;
				Vector2 unit = UnitAnimator[i].transform.position;
				Vector2 trgt = CurrentTarget.transform.position;
				// Angle from the forward point, through the unit, to the target on the x and y
				// plane.
				float angle = Isometric.ThreePointAngle(forw, unit, trgt);

				// Small angles are ignored; non-snap turns rotate only angle times frame time.
				if (Mathf.Abs(angle) > 3f)
					UnitAnimator[i].transform.Rotate(Vector3.up, newTarget ? angle : angle * Time.deltaTime);
			}
		}
	}

	public override void Despawn()
	{
		// All marked dead so Update stops idling and attacking.
		DeadUnits = TotalUnits;
		Vector3 posOffet = new Vector3(-0.19f, 0.69f, -1f);
		Vector3 rotOffset = new Vector3(1.7f, 1.7f, 1.7f);

		foreach (var anim in MountAnimator)
		{
			if (anim != null)
				StartCoroutine(DespawnUnit(anim.transform, posOffet, rotOffset));
		}

		// The object itself goes after 3 seconds while the mounts play out.
		StartCoroutine(DespawnTheObject(3f));
	}

	private void FixedUpdate() {
		if (CurrentTarget != null)
		{
			// Time.deltaTime here is the fixed step, so riders re-aim about once per second.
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
			// The step scales with the whole turn, so every turn takes about 1/RotateSpeed
			// seconds.
			float shouldRotate = RotateDegrees * (RotateSpeed * Time.deltaTime);
			if (RotateDegrees > 0)
			{
				// The final step is trimmed so the plate stops on the target angle.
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
					// Mounts walk during a turn and afterwards follow the Walk state.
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
			// Each death adds a second: 3 dead wait 5 seconds.
			IdleTime = 2f + (DeadUnits * 1f);
			if (State == UnitState.Idle)
			{
				IdleTimeLeft += Time.deltaTime;
				if (IdleTimeLeft >= IdleTime)
				{
					IdleTimeLeft = 0f;
					int UnId = Random.Range(DeadUnits, TotalUnits);
					if (UnitAnimator[UnId] != null)
						UnitAnimator[UnId].SetTrigger("Idle");
				}
			}

			if (State == UnitState.Hit)
			{
				IdleTimeLeft += Time.deltaTime;
				if (IdleTimeLeft >= IdleTime)
				{
					IdleTimeLeft = 0f;
					// Resets when past the end or below the living range after deaths; with 4
					// soldiers and 1 dead, shots go 1, 2, 3, 1.
					if (currentUnitId < DeadUnits || currentUnitId >= TotalUnits)
						currentUnitId = DeadUnits;
					
					if (UnitAnimator[currentUnitId] != null) {
						PopulateStaminaBar();
						StartCoroutine(UpdateProjectile(currentUnitId));
					}
					currentUnitId++;
				}
			}
		}
	}

	IEnumerator UpdateProjectile(int UnitId)
	{
		GameObject target = CurrentTarget.GiveMeTarget();
		// No target means no throw, no animation and no health refresh.
		if (target == null)
			yield break;
		Vector3 targetPosition = target.transform.position;
		BuildingInBattle buildingInfo = target.GetComponent<BuildingInBattle>();
		// A building is hit at a random point it supplies instead of its own position.
		if (buildingInfo != null)
			targetPosition = buildingInfo.GetBuildingRandomHit();

		UnitAnimator[UnitId].SetTrigger("Hit");
		
		int projectileId = currentProjectileId;

		currentProjectileId++;
		if (currentProjectileId >= UnitProjectiles.Length)
			currentProjectileId = 0;
		
		// The projectile is aimed and its old smoke hidden during the wind-up.
		UnitProjectiles[projectileId].transform.LookAt(target.transform);
		UnitProjectilesSmokes[projectileId].SetActive(false);

		// Faster animators release sooner: speed 1.5 waits about 1.22 seconds.
		yield return new WaitForSeconds(1.83f / UnitAnimator[UnitId].speed);

		if (UnitAnimator[UnitId] != null) {
			UnitProjectiles[projectileId].SetActive(true);
			
			Vector3 projStart = UnitAnimator[UnitId].transform.position;
			// The projectile starts at the soldier's own depth; only the path values below are
			// flattened to z 0.
			UnitProjectiles[projectileId].transform.position = projStart;

			projStart.z = 0f;
			targetPosition.z = 0f;

			float distance = Vector3.Distance(projStart, targetPosition);
			float gravity = 9.8f;
			float firingAngle = Random.Range(35f, 45f) * Mathf.Deg2Rad;
			double currentTime = 0;

   			// Despite its name this holds the squared launch speed from range = v²·sin(2θ)/g; at
   			// 45 degrees and distance 10 it is 98.
   			float projectile_Velocity = distance / (Mathf.Sin(2*firingAngle) / gravity);
    		// The root is the launch speed: 9.9 at 45 degrees gives Vx and Vy near 7.0.
    		float Vx = Mathf.Sqrt(projectile_Velocity) * Mathf.Cos(firingAngle);
    		float Vy = Mathf.Sqrt(projectile_Velocity) * Mathf.Sin(firingAngle);

    		// Horizontal time of flight: 10 / 7.0 is about 1.43 seconds.
    		float totalTime = distance / Vx;
    		
    		// Facing the landing point makes local forward the horizontal direction, so Translate
    		// in local space moves Vx forward and the falling vertical speed up.
    		UnitProjectiles[projectileId].transform.rotation = Quaternion.LookRotation(targetPosition - projStart);
    		while (currentTime < totalTime)
			{
				UnitProjectiles[projectileId].transform.Translate(0, (Vy - (gravity * (float)currentTime)) * Time.deltaTime, Vx * Time.deltaTime);

				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			// Smoke appears at the flattened landing point, not at the projectile's last position.
			UnitProjectilesSmokes[projectileId].transform.position = targetPosition;
			UnitProjectilesSmokes[projectileId].SetActive(true);
		}
		
		// The projectile is hidden even when the soldier died during the wind-up.
		UnitProjectiles[projectileId].SetActive(false);

		if (CurrentTarget != null)
			CurrentTarget.PopulateHealthBar(true);
	}
}
