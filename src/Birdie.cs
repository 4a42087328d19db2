/*
 * Drives a flying unit that attacks on a timer while in the Hit state. Each shot's coroutine sends
 * a spinning projectile that follows the target's current position, then refreshes the target's
 * health bar. Its side only records the value, and its state toggles the Dead animation flag.
 */
using UnityEngine;
using System.Collections;

public class Birdie : UnitsCommon {
	public  Animator	UnitAnimator;
	public 	GameObject[]UnitProjectiles;
	public 	Transform	RotatingPlate;
	private int			currentProjectileId;
	private float		HitTime = 1.5f;
	private float		HitTimeLeft;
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
	
	/// <summary>
	/// The side is stored without any rotation or animation.
	/// </summary>
	public override void SetSide (UnitSide newSide, bool withAnimation = true, bool forceChange = false)
	{
		Side = newSide;
	}
	
	public override void SetState (UnitState newState, bool forceChange = false)
	{
		if (State == newState)
		{
			return;
		}
		
		// Leaving Dead clears the death flag and entering Dead sets it, so the animator follows
		// the state both ways.
		if (State == UnitState.Dead && newState != UnitState.Dead)
		{
			UnitAnimator.SetBool ("Dead", false);
		}
		if (newState == UnitState.Dead)
		{
			UnitAnimator.SetBool ("Dead", true);
		}
		if (newState == UnitState.Hit)
		{
			// Starting the timer full makes the first shot fire on the next Update, not after a
			// full interval.
			HitTimeLeft = HitTime;
		}
		State = newState;
	}

	void LookAtTarget (bool newTarget = false)
	{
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
			if (LookAtTime >= 0.5f)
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
		if (State == UnitState.Hit)
		{
			HitTimeLeft += Time.deltaTime;
			if (HitTimeLeft >= HitTime)
			{
				HitTimeLeft = 0;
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
		// The target object is chosen before a short 0.2 s wind-up scaled by animation speed.
		GameObject	target 			= CurrentTarget.GiveMeTarget ();

		yield return new WaitForSeconds (0.2f / UnitAnimator.speed);
		// Unlike the other units, this reserves the slot after the wait.
		int 		projectileId = currentProjectileId;
		currentProjectileId ++;
		if (currentProjectileId >= UnitProjectiles.Length)
		{
			currentProjectileId = 0;
		}
		if (UnitAnimator != null && target != null)
		{
			UnitProjectiles [projectileId].SetActive (true);
			Vector3		projStart 	= UnitAnimator.transform.position;
	
			double		currentTime 	= 0;	
			// Flight time is fixed from the start distance at 0.15 s per unit. The end point is
			// re-read each frame, so the projectile homes in on a moving target.
			float		totalTime = 0.15f * Vector3.Distance (projStart, target.transform.position);
			
			UnitProjectiles [projectileId].transform.LookAt (target.transform);
			UnitProjectiles [projectileId].transform.Rotate (new Vector3(-90, 0, 0));
			
			while (currentTime < totalTime)
			{
				UnitProjectiles [projectileId].transform.position = Vector3.Lerp (projStart, target.transform.position, (float) currentTime / totalTime);
				// Spins the projectile 10 degrees per frame about its up axis while it flies.
				UnitProjectiles [projectileId].transform.Rotate (Vector3.up, 10);
				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame ();
			}
		}
		// The projectile is hidden even when no flight ran, then the target's health bar is
		// refreshed.
		UnitProjectiles [projectileId].SetActive (false);
		if (CurrentTarget != null)
		{
			CurrentTarget.PopulateHealthBar (true);
		}
	}
}
