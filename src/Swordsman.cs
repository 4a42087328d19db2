/*
 * Drives a squad of animated swordsmen as one unit, with each Animator in UnitAnimator being one
 * figure. Damage is shown by marking figures dead from the front of the array. PopulateHealthBar
 * turns the shared Health fraction into DeadUnits, and after that GiveMeTarget, Update and the
 * idle timers pick only among indices from DeadUnits upward. In the Hit state, Update chooses a
 * melee hit or a thrown projectile by distance, and both paths end by making CurrentTarget refresh
 * its own health bar with detach on. FixedUpdate turns the living figures toward CurrentTarget
 * about once per second.
 */
using System.Collections;
using UnityEngine;

public class Swordsman : UnitsCommon
{
    public Animator[]   UnitAnimator;
    public GameObject[] UnitProjectiles;
    public Transform[]  UnitProjectilesStartPosition;
    
    /// <summary>
    /// Delay in seconds, at animator speed 1, between the HitRange trigger and the projectile
    /// launch; it is divided by each animator's speed.
    /// </summary>
    private const float throwingTiming = 0.7f;
    /// <summary>
    /// One timer shared by the Idle and Hit states, reset to zero whenever an action fires.
    /// </summary>
    private float IdleTimeLeft            = 0f;
    /// <summary>
    /// Recomputed every frame in Update from DeadUnits, so this starting value holds only until the
    /// first frame.
    /// </summary>
    private float IdleTime                = 0.5f;
    /// <summary>
    /// Accumulated in FixedUpdate so that LookAtTarget runs about once per second.
    /// </summary>
    private float LookAtTime        = 0f;
    
    /// <summary>
    /// Number of animator slots, fixed at Start; slots nulled by detach stay counted here.
    /// </summary>
    private int   TotalUnits         = 0;
    private int   DeadUnits        = 0;

    public Vector3 Up;
    public Vector3 Down;
    public Vector3 Left;
    public Vector3 Right;

    void Start()
    {
        // Every later index range uses TotalUnits, so it must be taken from the array before any
        // of them run.
        TotalUnits = UnitAnimator.Length;
        DeadUnits = 0;

        foreach(Animator anime in UnitAnimator)
        {
            if (anime != null)
            {
                // A random playback speed per figure keeps the squad out of step; the same speed
                // also scales the throw delay in UpdateProjectile.
                anime.speed = Random.Range(0.85f, 1.5f);
            }
        }
    }

    /// <summary>
    /// Sets a fixed local Euler rotation for each of the four sides; any other side leaves the
    /// rotation as it is.
    /// </summary>
    private void RotateSingleUnit(Animator anime, UnitSide side)
    {
        switch (side)
        {
            case UnitSide.FrontLeft:
                anime.gameObject.transform.localEulerAngles = new Vector3(380, -133, 381);
                break;
            case UnitSide.FrontRight:
                anime.gameObject.transform.localEulerAngles = new Vector3(380, -227, 339);
                break;
            case UnitSide.BackLeft:
                anime.gameObject.transform.localEulerAngles = new Vector3(337, 43, 342);
                break;
            case UnitSide.BackRight:
                anime.gameObject.transform.localEulerAngles = new Vector3(329, -43, 380);
                break;
        }
    }

    public override void SetTarget(UnitsCommon targetUnit)
    {
        base.SetTarget(targetUnit);

        if (CurrentTarget != null)
        {
            // Passing true turns each figure by the full angle at once, instead of the gradual
            // periodic turn.
            LookAtTarget(true);
        }
    }

    public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false)
    {
        // The same side with no force does nothing; otherwise every figure snaps at once to that
        // side's rotation, whatever withAnimation says.
        if (Side == newSide && !forceChange)
        {
            return;
        }

        foreach(Animator anime in UnitAnimator)
        {
            if (anime != null)
            {
                RotateSingleUnit(anime, newSide);
            }
        }

        Side = newSide;
    }

    public override void SetState(UnitState newState, bool forceChange = false)
    {
        // A repeat of the current state is ignored, and only entering or leaving Walk touches the
        // animators; other changes are just recorded.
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
        // With every figure dead there is no living index, and the Random.Range below would have
        // an empty span.
        if (DeadUnits >= TotalUnits)
        {
            return null;
        }
        // Integer Random.Range excludes the upper bound, so with 5 figures and 2 dead this picks
        // index 2, 3 or 4, which are the living ones.
        int index = Random.Range(DeadUnits, TotalUnits);
        if (UnitAnimator[index] != null)
        {
            return UnitAnimator[index].gameObject;
        }
        // A detached slot yields null, which UpdateProjectile treats as no target and so skips the
        // flight.
        return null;
    }

    public override void PopulateHealthBar(bool detach = false)
    {
        // The base bar is always refreshed without detach; detaching is done per figure below.
        base.PopulateHealthBar(false);

        // Health is the damage fraction, so 5 figures at Health 0.45 give floor(2.25) = 2 dead
        // figures, indices 0 and 1.
        int Count = (int)Mathf.Floor((float)TotalUnits * Health);

        // Dead figures with a count that has fallen to zero means the unit was restored, so every
        // figure is revived and turned back to Side, which undoes the random turn it got at death.
        if (DeadUnits > 0 && Count == 0)
        {
            // Healing
            DeadUnits = 0;

            for (int b = 0; b < TotalUnits; b++)
            {
                if (UnitAnimator[b] != null)
                {
                    UnitAnimator[b].SetBool("Dead", false);
                    RotateSingleUnit(UnitAnimator[b], Side);
                }
            }
        }
        else
        {
            // Figures below Count are marked dead again on each call; slots already detached are
            // null and skipped.
            DeadUnits = Count;

            for (int b = 0; b < Count; b++)
            {
                if (UnitAnimator[b] != null)
                {
                    UnitAnimator[b].SetBool("Walk", false);
                    UnitAnimator[b].SetBool("Dead", true);
                    // A random yaw keeps fallen figures from all lying the same way.
                    UnitAnimator[b].transform.Rotate(Vector3.up * Random.Range(0f, 359f));

                    if (detach)
                    {
                        // Unit detach
                        UnitAnimator[b].transform.SetParent(UnitAnimator[b].transform.parent.transform.parent.transform);
                        UnitAnimator[b].transform.position = new Vector3(UnitAnimator[b].transform.position.x, UnitAnimator[b].transform.position.y, UnitAnimator[b].transform.position.z);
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

                // Angles of 3 or less are left alone so that figures don't jitter around the
                // target direction.
                if (Mathf.Abs(angle) > 3.0f)
                {
                    // A new target turns the figure fully; the periodic calls from FixedUpdate
                    // scale the angle by Time.deltaTime, which there is the fixed step, so each
                    // call makes only part of the turn.
                    UnitAnimator[b].transform.Rotate(Vector3.up, (newTarget ? angle : angle * Time.deltaTime));
                }
            }
        }
    }

    public override void Despawn()
    {
        // Marking every figure dead stops Update's idle and attack logic while the despawn runs.
        DeadUnits = TotalUnits;
        Vector3 offset = new Vector3(0, 0.32f, -1);

        foreach(Animator anime in UnitAnimator)
        {
            if (anime != null)
            {
                // Each figure shrinks in its own coroutine, while the whole object is deactivated
                // after 3 seconds.
                StartCoroutine(
                    DespawnUnit(anime.transform, offset, Vector3.one)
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
            if (LookAtTime >= 1.0f)
            {
                LookAtTarget();

                LookAtTime = 0;
            }

            LookAtTime += Time.deltaTime;
        }
        else
        {
            // Resetting with no target makes the next target wait a full second before its first
            // periodic turn.
            LookAtTime = 0f;
        }
    }
    void Update()
    {
        // With every figure dead there is no living index to pick, so the unit stops acting.
        if (DeadUnits == TotalUnits)
        {
            return;
        }

        // Fewer survivors act less often: 0 dead gives 0.5 s between actions and 2 dead gives 1.5
        // s.
        IdleTime = 0.5f + (DeadUnits * 0.5f);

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

        // This branch relies on CurrentTarget being set whenever the state is Hit.
        if (State == UnitState.Hit)
        {
            IdleTimeLeft += Time.deltaTime;

            if (IdleTimeLeft >= IdleTime)
            {
                IdleTimeLeft = 0;

                int index = Random.Range(DeadUnits, TotalUnits);

                if (UnitAnimator[index] != null)
                {
                    PopulateStaminaBar();

                    // A target 3 or more away gets a thrown projectile; a closer one gets a melee
                    // Hit, and its effect on the target is shown 1.5 s later.
                    if (Vector2.Distance(UnitAnimator[index].transform.position, CurrentTarget.transform.position) >= 3f)
                    {
                        StartCoroutine(
                            UpdateProjectile(index)
                        );
                    }
                    else
                    {
                        UnitAnimator[index].SetTrigger("Hit");
                        StartCoroutine(
                            UpdateTargetHealth(1.5f)
                        );
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Waits out the swing, then has the target refresh its bar and drop its dead figures; the
    /// target is checked again because it may have been cleared during the wait.
    /// </summary>
    private IEnumerator UpdateTargetHealth(float Timeout)
    {
        yield return new WaitForSeconds(Timeout);

        if (CurrentTarget != null)
        {
            CurrentTarget.PopulateHealthBar(true);
        }
    }

    private IEnumerator UpdateProjectile(int unit)
    {
        // The victim figure is picked before the wind-up, so the throw goes to that figure even if
        // others die in the meantime.
        GameObject target = CurrentTarget.GiveMeTarget();

        UnitAnimator[unit].SetTrigger("HitRange");

        // For example, an animator at speed 1.4 waits 0.7 / 1.4 = 0.5 s, which keeps the release
        // in step with its faster animation.
        yield return new WaitForSeconds(throwingTiming / UnitAnimator[unit].speed);
        
        // The thrower may have been detached during the wait, or the target may have had no living
        // figure; in either case no flight happens.
        if (UnitAnimator[unit] != null && target != null)
        {
            UnitProjectiles[unit].SetActive(true);

            UnitProjectiles[unit].transform.LookAt(target.transform);

            Vector3 projStart    = UnitProjectilesStartPosition[unit].transform.position;
            double currentTime  = 0;
            // Flight time grows with distance at 0.19 s per unit, so a victim 5 units away takes
            // 0.95 s.
            float totalTime     = 0.19f * Vector3.Distance(projStart, target.transform.position);

            while (currentTime < totalTime)
            {
                // The end point is read again each frame so the projectile follows a moving
                // victim, and it spins 10 degrees per frame.
                UnitProjectiles[unit].transform.position = Vector3.Lerp(projStart, target.transform.position, (float)currentTime / totalTime);
                UnitProjectiles[unit].transform.Rotate(Vector3.forward, -10);

                currentTime += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }
        }
        
        // The projectile is hidden in every case, including when the flight was skipped.
        UnitProjectiles[unit].SetActive(false);

        if (CurrentTarget != null)
        {
            CurrentTarget.PopulateHealthBar(true);
        }
    }
}
