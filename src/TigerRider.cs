/*
 * Drives a group of riders standing on a shared RotatingPlate, with the figures held as Animators
 * in UnitAnimator. Changing side turns the plate by a quarter or half turn, either over several
 * frames in Update or all at once. PopulateHealthBar turns Health into DeadUnits and marks the
 * front of the array dead, and the idle and attack timers pick only among the living figures after
 * them. Attacks are always thrown: in the Hit state Update starts UpdateProjectile, which takes a
 * projectile from a round-robin pool and finally makes CurrentTarget refresh its health bar with
 * detach on. While the plate is turning, Update does nothing else, so those timers pause.
 */
using System.Collections;
using UnityEngine;

public class TigerRider : UnitsCommon
{
    public Animator[]   UnitAnimator;
    
    /// <summary>
    /// Parent transform that is turned around its up axis when the side changes; the figures' own
    /// local rotations are reset to zero instead.
    /// </summary>
    public Transform    RotatingPlate;
    public GameObject[] UnitProjectiles;
    /// <summary>
    /// One launch point per figure, indexed by figure, while UnitProjectiles is indexed by the pool
    /// counter.
    /// </summary>
    public GameObject[] UnitProjectilesStart;

    /// <summary>
    /// Wind-up in seconds, at animator speed 1, before a projectile leaves; it is divided by each
    /// animator's speed.
    /// </summary>
    private const float throwingTiming = 0.82f;
    
    /// <summary>
    /// Recomputed each frame in Update as 1.5 s plus 0.5 s per dead figure.
    /// </summary>
    private float IdleTime        = 1.5f;
    private float IdleTimeLeft    = 0f;
    private float LookAtTime    = 0f;
    
    private int   TotalUnits     = 0;
    private int   DeadUnits        = 0;

    /// <summary>
    /// Stays true while Update is still turning the plate toward RotateDegrees.
    /// </summary>
    private bool  RotateTheUnits = false;

    /// <summary>
    /// Signed total of the current side turn; RotateCurrentDegrees holds how much of it has been
    /// done.
    /// </summary>
    private float RotateDegrees        = 0f;
    /// <summary>
    /// Share of the total turn applied per second, so at 1 a turn of 90 or of 180 degrees takes
    /// about one second.
    /// </summary>
    private float RotateSpeed         = 1f;
    private float RotateCurrentDegrees = 0f;

    void Start()
    {
        TotalUnits = UnitAnimator.Length;
        DeadUnits = 0;

        foreach(Animator anime in UnitAnimator)
        {
            if (anime != null)
            {
                // A random playback speed per figure keeps the group out of step and also scales
                // the throw delay.
                anime.speed = Random.Range(0.85f, 1.5f);
            }
        }
    }

    public override void SetTarget(UnitsCommon targetUnit)
    {
        base.SetTarget(targetUnit);

        if (CurrentTarget != null)
        {
            // Passing true turns each figure by the full angle at once.
            LookAtTarget(true);
        }
    }

    public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false)
    {
        if (Side == newSide && !forceChange)
        {
            return;
        }

        // A turn still running is completed at once so the new turn starts from its final heading.
        if (RotateTheUnits)
        {
            RotatingPlate.Rotate(Vector3.up, RotateDegrees - RotateCurrentDegrees);
            RotateTheUnits = false;

            // The walk flags are set back to match State, as Update would have done at the end of
            // the turn.
            foreach(Animator anime in UnitAnimator)
            {
                if (anime != null)
                {
                    anime.SetBool("Walk", (State == UnitState.Walk));
                }
            }
        }

        // If the pair of sides isn't in the table below, this stays zero and the plate is not
        // turned.
        RotateDegrees = 0f;

        // Turn from the current Side to newSide: BackLeft to FrontLeft is 180, BackLeft to
        // BackRight is -90, and each quarter-turn pair has opposite signs in its two directions.
        switch(Side)
        {
            case UnitSide.BackLeft:
                if (newSide == UnitSide.BackRight)
                {
                    RotateDegrees = -90f;
                }
                else if (newSide == UnitSide.FrontRight)
                {
                    RotateDegrees = 90f;
                }
                else if (newSide == UnitSide.FrontLeft)
                {
                    RotateDegrees = 180f;
                }
                break;
            case UnitSide.BackRight:
                if (newSide == UnitSide.BackLeft)
                {
                    RotateDegrees = 90f;
                }
                else if (newSide == UnitSide.FrontRight)
                {
                    RotateDegrees = 180f;
                }
                else if (newSide == UnitSide.FrontLeft)
                {
                    RotateDegrees = -90f;
                }
                break;
            case UnitSide.FrontLeft:
                if (newSide == UnitSide.BackLeft)
                {
                    RotateDegrees = 180f;
                }
                else if (newSide == UnitSide.BackRight)
                {
                    RotateDegrees = 90f;
                }
                else if (newSide == UnitSide.FrontRight)
                {
                    RotateDegrees = -90f;
                }
                break;
            case UnitSide.FrontRight:
                if (newSide == UnitSide.BackLeft)
                {
                    RotateDegrees = -90f;
                }
                else if (newSide == UnitSide.BackRight)
                {
                    RotateDegrees = 180f;
                }
                else if (newSide == UnitSide.FrontLeft)
                {
                    RotateDegrees = 90f;
                }
                break;
        }

        for(int a = 0; a < UnitAnimator.Length; a++)
        {
            if (UnitAnimator[a] != null)
            {
                // Clearing each figure's own rotation undoes turns made by LookAtTarget, so the
                // figures face wherever the plate faces.
                UnitAnimator[a].transform.localEulerAngles = new Vector3(0f, 0f, 0f);
            }
        }

        if (RotateDegrees != 0f)
        {
            // With animation, Update makes the turn starting from zero progress; without it, the
            // plate jumps to the new heading in a single call.
            if (withAnimation)
            {
                RotateTheUnits = true;
                RotateCurrentDegrees = 0f;
            }
            else
            {
                RotatingPlate.Rotate(Vector3.up, RotateDegrees);
                RotateTheUnits = false;
            }
        }

        // Side changes at once, even while the plate is still turning toward it.
        Side = newSide;
    }

    public override void SetState(UnitState newState, bool forceChange = false)
    {
        // A repeat of the current state is ignored; only entering or leaving Walk changes the
        // animators' Walk flag.
        if (State == newState)
        {
            return;
        }

        if (newState == UnitState.Walk)
        {
            foreach(Animator anime in UnitAnimator)
            {
                if (anime != null)
                {
                    anime.SetBool("Walk", true);
                }
            }
        }
        else if (State == UnitState.Walk)
        {
            foreach(Animator anime in UnitAnimator)
            {
                if (anime != null)
                {
                    anime.SetBool("Walk", false);
                }
            }
        }

        State = newState;
    }

    public override GameObject GiveMeTarget()
    {
        // With every figure dead there is no living index to pick from.
        if (DeadUnits >= TotalUnits)
        {
            return null;
        }

        // Integer Random.Range excludes the upper bound, so only indices from DeadUnits to
        // TotalUnits - 1, the living figures, can be chosen.
        int index = Random.Range(DeadUnits, TotalUnits);
        if (UnitAnimator[index] != null)
        {
            return UnitAnimator[index].gameObject;
        }
        // A detached slot yields null, and UpdateProjectile then skips the flight.
        return null;
    }

    public override void PopulateHealthBar(bool detach = false)
    {
        base.PopulateHealthBar(false);

        // Health is the damage fraction; for example, 4 figures at Health 0.6 give floor(2.4) = 2
        // dead, indices 0 and 1.
        int Count = (int)Mathf.Floor((float)TotalUnits * Health);

        // A count that has fallen to zero after deaths means the unit was restored; every figure
        // is revived, and unlike the dead branch its rotation is left as it is.
        if (DeadUnits > 0 && Count == 0)
        {
            // Healing
            DeadUnits = 0;

            for (int b = 0; b < TotalUnits; b++)
            {
                if (UnitAnimator[b] != null)
                {
                    UnitAnimator[b].SetBool("Dead", false);
                }
            }
        }
        else
        {
            DeadUnits = Count;

            for (int b = 0; b < Count; b++)
            {
                if (UnitAnimator[b] != null)
                {
                    UnitAnimator[b].SetBool("Walk", false);
                    UnitAnimator[b].SetBool("Dead", true);

                    // The pool projectile at index b is hidden along with figure b.
                    if (UnitProjectiles[b] != null)
                    {
                        UnitProjectiles[b].SetActive(false);
                    }

                    if (detach)
                    {
                        // Unit detach
                        UnitAnimator[b].transform.Rotate(Vector3.up, Random.Range(-90f, 90f));
                        // The body gets a random turn of up to 90 degrees either way, moves under
                        // this object's parent with z set to 0, and has its slot nulled so that
                        // every later loop skips it.
                        UnitAnimator[b].transform.SetParent(transform.parent.transform);
                        UnitAnimator[b].transform.position = new Vector3(UnitAnimator[b].transform.position.x, UnitAnimator[b].transform.position.y, 0);
                        UnitAnimator[b] = null;
                    }
                }
            }
        }
    }

    private void LookAtTarget(bool newTarget = false)
    {
        for (int b = 0; b < UnitAnimator.Length; b++)
        {
            if (UnitAnimator[b] != null)
            {
                // Positions are cut to Vector2, so only x and y count; point A lies one unit along
                // the figure's forward.
                Vector2 pointA = UnitAnimator[b].transform.position + UnitAnimator[b].transform.forward;
                Vector2 pointB = UnitAnimator[b].transform.position;
                Vector2 pointC = CurrentTarget.transform.position;
                float angle   = Isometric.ThreePointAngle(pointA, pointB, pointC);

                // Angles of 3 or less are ignored to avoid jitter; periodic calls turn by only
                // angle times the fixed step.
                if (Mathf.Abs(angle) > 3.0f)
                {
                    UnitAnimator[b].transform.Rotate(Vector3.up, (newTarget ? angle : angle * Time.deltaTime));
                }
            }
        }
    }

    public override void Despawn()
    {
        // Marking every figure dead stops the idle and attack logic in Update during the despawn.
        DeadUnits = TotalUnits;
        // The offset and scale place and size the despawn effect that DespawnUnit spawns next to
        // each figure.
        Vector3 offset = new Vector3(-0.27f, 0.47f, -1);
        Vector3 scale  = new Vector3(1.4f, 1.4f, 1.4f);

        foreach(Animator anime in UnitAnimator)
        {
            if (anime != null)
            {
                StartCoroutine(
                    DespawnUnit(anime.transform, offset, scale)
                );
            }
        }

        StartCoroutine(
            DespawnTheObject(3.0f)
        );
    }

    void FixedUpdate()
    {
        if (CurrentTarget != null)
        {
            // About once per second, living figures turn part of the way toward the target.
            if (LookAtTime >= 1.0f)
            {
                LookAtTarget();

                LookAtTime = 0;
            }

            LookAtTime += Time.deltaTime;
        }
        else
        {
            // With no target the timer resets, so a new target waits a full second before its
            // first periodic turn.
            LookAtTime = 0;
        }
    }

    void Update()
    {
        // Turning the plate comes first: this branch returns early, so the idle and attack timers
        // stop until the turn ends.
        if (RotateTheUnits)
        {
            // For example, a 90 degree turn at 0.02 s per frame moves 1.8 degrees in that frame.
            float angle = RotateDegrees * (RotateSpeed * Time.deltaTime);

            if (RotateDegrees > 0)
            {
                // Positive degrees
                if ((RotateCurrentDegrees + angle) > RotateDegrees)
                {
                    // The last step is cut to the remainder so the total lands exactly on
                    // RotateDegrees, which the equality check below relies on.
                    angle = RotateDegrees - RotateCurrentDegrees;
                }
            }
            else
            {
                // Negative degrees
                if ((RotateCurrentDegrees + angle) < RotateDegrees)
                {
                    // The same clamp for negative turns, so a -90 turn stops at exactly -90.
                    angle = RotateDegrees - RotateCurrentDegrees;
                }
            }

            RotateCurrentDegrees += angle;

            RotatingPlate.Rotate(Vector3.up, angle);

            // The clamp makes the progress equal the target exactly, which ends the turn.
            if (RotateCurrentDegrees == RotateDegrees)
            {
                RotateTheUnits = false;
            }

            foreach(Animator anime in UnitAnimator)
            {
                if (anime != null)
                {
                    if (RotateTheUnits)
                    {
                        // When we rotating the rider, always in "Walk" state
                        if (!anime.GetBool("Walk"))
                        {
                            anime.SetBool("Walk", true);
                        }
                    }
                    else
                    {
                        // When we finish to rotate the rider, set the previous state walk or idle
                        anime.SetBool("Walk", (State == UnitState.Walk));
                    }
                }
            }

            return;
        }

        // With every figure dead there is no living index, so the unit stops acting.
        if (DeadUnits == TotalUnits)
        {
            return;
        }

        // For example, 2 dead figures make the unit act every 2.5 s instead of every 1.5 s.
        IdleTime = 1.5f + (DeadUnits * 0.5f);

        if (State == UnitState.Idle)
        {
            IdleTimeLeft += Time.deltaTime;

            if (IdleTimeLeft >= IdleTime)
            {
                IdleTimeLeft = 0;

                int index = Random.Range(DeadUnits, TotalUnits);

                if (UnitAnimator[index] != null)
                {
                    UnitAnimator[index].SetTrigger("Idle");
                }
            }
        }

        if (State == UnitState.Hit)
        {
            IdleTimeLeft += Time.deltaTime;

            if (IdleTimeLeft >= IdleTime)
            {
                IdleTimeLeft = 0;
                // The stamina bar is refreshed on each attack tick, before a figure is picked and
                // even if its slot is empty.
                PopulateStaminaBar();

                // Only living indices can be picked, since the dead fill the front of the array.
                int index = Random.Range(DeadUnits, TotalUnits);

                if (UnitAnimator[index] != null)
                {
                    StartCoroutine(
                        UpdateProjectile(index)
                    );
                }
            }
        }
    }

    /// <summary>
    /// Next slot in the projectile pool; all figures share it, and it wraps to 0 at the pool size.
    /// </summary>
    int currentProjectileId = 0;
    private IEnumerator UpdateProjectile(int unit)
    {
        GameObject target = CurrentTarget.GiveMeTarget();
        
        UnitAnimator[unit].SetTrigger("HitRange");

        // For example, with 3 projectiles, successive throws use ids 0, 1, 2 and then 0 again.
        int projectileId    = currentProjectileId++;

        if (currentProjectileId >= UnitProjectiles.Length)
        {
            currentProjectileId = 0;
        }

        // Dividing by the animator's speed keeps the release in step with that figure's animation.
        yield return new WaitForSeconds(throwingTiming / UnitAnimator[unit].speed);

        // If the thrower was detached during the wait, or the target had no living figure, no
        // flight happens.
        if (UnitAnimator[unit] != null && target != null)
        {
            UnitProjectiles[projectileId].SetActive(true);

            Vector3 projStart   = UnitProjectilesStart[unit].transform.position;
            Vector3 targetPosition = target.transform.position;
                    // The end point is taken once, at launch, and set to the start's depth, so the
                    // projectile flies to where the victim stood.
                    targetPosition.z = projStart.z;

            double currentTime  = 0;
            // Flight time is 0.19 s per unit of distance, so 4 units take 0.76 s.
            float totalTime     = 0.19f * Vector3.Distance(projStart, targetPosition);

            while (currentTime < totalTime)
            {
                UnitProjectiles[projectileId].transform.position = Vector3.Lerp(projStart, targetPosition, (float)currentTime / totalTime);
                // The projectile spins 20 degrees per frame about its up axis while it flies.
                UnitProjectiles[projectileId].transform.Rotate(Vector3.up, 20);

                currentTime += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }
        }
        
        // The projectile is hidden in every case, including when the flight was skipped.
        UnitProjectiles[projectileId].SetActive(false);

        if (CurrentTarget != null)
        {
            // The target refreshes its bar and, with detach on, drops its dead figures.
            CurrentTarget.PopulateHealthBar(true);
        }
    }
}
