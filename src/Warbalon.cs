/*
 * Drives a unit's animation and ranged attack. SetState toggles the Dead animator flag and arms a
 * hit timer. Update then fires UpdateProjectile every HitTime seconds while the state stays Hit.
 * The coroutine flies the projectile to the current target, shows smoke there and refreshes the
 * target's health bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Warbalon : UnitsCommon
{
	public Animator UnitAnimator;

	public GameObject UnitProjectiles;
	public GameObject UnitProjectileSmoke;
	public Transform UnitProjectilesStartPosition;

	private float HitTimeLeft = 0;
	private float HitTime = 1.5f;

	void Start ()
	{
		// Each instance gets its own animation playback speed, somewhere between 0.85 and 1.5.
		UnitAnimator.speed = Random.Range (.85f, 1.5f);
	}

	/// <summary>
	/// Only records the side; withAnimation and forceChange have no effect here.
	/// </summary>
	public override void SetSide (UnitSide newSide, bool withAnimation = true, bool forceChange = false)
	{
		Side = newSide;
	}

	public override void SetState (UnitState newState, bool forceChange = false)
	{
		// The early return means a repeated Hit does not restart the timer.
		if (State == newState)
			return;

		if (State == UnitState.Dead && newState != UnitState.Dead)
		{
			UnitAnimator.SetBool("Dead", false);
		}
			
		if (newState == UnitState.Dead)
		{
			UnitAnimator.SetBool("Dead", true);
		}

		if (newState == UnitState.Hit)
		{
			HitTimeLeft = HitTime;
		}

		State = newState;

	}

	public override void Despawn ()
	{
		Vector3 targetForScale = new Vector3 (0.14f, 2.19f, -5f);
		Vector3 elevatedScale = new Vector3 (1.5f, 1.5f, 1.5f);
		if (UnitAnimator != null)
		{
			StartCoroutine(DespawnUnit(UnitAnimator.transform, targetForScale, elevatedScale));
		}

		StartCoroutine (DespawnTheObject (3f));
	}

	void Update()
	{
		if (State == UnitState.Hit)
		{
			// The timer counts up despite its name. Because SetState starts it at HitTime, the
			// first Update in Hit fires at once, and after the reset to zero a shot follows every
			// 1.5 seconds.
			HitTimeLeft += Time.deltaTime;
			if (HitTimeLeft >= HitTime)
			{
				HitTimeLeft = 0;
				if (UnitAnimator != null)
				{
					StartCoroutine(UpdateProjectile());
				}

			}
		}
	}

	IEnumerator UpdateProjectile()
	{
		var target = CurrentTarget.GiveMeTarget ();
		if (UnitAnimator != null && target != null)
		{
			UnitProjectiles.SetActive(true);
			Vector3 projStart = UnitProjectilesStartPosition.position;
			double currentTime = 0;
			// Flight lasts 0.15 seconds per unit of distance, so 10 units takes 1.5 seconds. The
			// lerp re-reads the target's position each frame, so the projectile follows a moving
			// target.
			float totalTime = .15f * Vector3.Distance(projStart, target.transform.position);
			while(currentTime < totalTime)
			{
				UnitProjectiles.transform.position = Vector3.Lerp(projStart, target.transform.position, (float)currentTime/totalTime);
				switch (Random.Range(0, 2))
				{
					case 0:
						UnitProjectiles.transform.Rotate(Vector3.up, 20);
						break;
					case 1:
						UnitProjectiles.transform.Rotate(Vector3.forward, 20);
						break;
					default:
						UnitProjectiles.transform.Rotate(Vector3.left, 20);
						break;
				}
				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			UnitProjectileSmoke.transform.position = target.transform.position;
			UnitProjectileSmoke.SetActive(true);
		}
		UnitProjectiles.SetActive(false);
		if (CurrentTarget != null)
		{
			CurrentTarget.PopulateHealthBar(true);
		}
	}
}
