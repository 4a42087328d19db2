/*
 * Drives a unit made of one animator. SetState toggles its Walk flag, and Update fires either an
 * Idle trigger every 4.5 s or, in the Hit state, a Hit trigger plus a stamina refresh every
 * second. PopulateHealthBar treats a Health of exactly 1 as death, and with detach on it swaps the
 * unit for a destroyed effect and hides the object.
 */
using UnityEngine;

public class Turtle : UnitsCommon
{
    public Animator     UnitAnimator;

    private float IdleTimeLeft        = 0f;
    private float IdleTime            = 4.5f;
    private float HitTimeLeft            = 0f;
    private float HitTime            = 1f;

    void Start()
    {
        // A random playback speed keeps several of these units from moving in step.
        UnitAnimator.speed = Random.Range(0.85f, 1.25f);
    }

    public override void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false)
    {
        // Only records the side; nothing visible changes.
        Side = newSide;
    }

    public override void SetState(UnitState newState, bool forceChange = false)
    {
        if (State == newState)
        {
            return;
        }

        if (newState == UnitState.Walk)
        {
            if (UnitAnimator != null)
            {
                UnitAnimator.SetBool("Walk", true);
            }
        }
        else if (State == UnitState.Walk)
        {
            if (UnitAnimator != null)
            {
                UnitAnimator.SetBool("Walk", false);
            }
        }

        State = newState;
    }

    public override void PopulateHealthBar(bool detach = false)
    {
        base.PopulateHealthBar(false);

        // These are exact comparisons: only a Health of exactly 1 kills and only exactly 0
        // revives, while any value in between just updates the bar.
        if (Health == 1)
        {
            if (UnitAnimator != null)
            {
                UnitAnimator.SetBool("Walk", false);
                UnitAnimator.SetBool("Dead", true);

                if (detach)
                {
                    // We need to run the destroying effect.
                    GameObject effect = Instantiate(Resources.Load<GameObject>("Units/Effects/BuildingDestroyed"));
                               effect.transform.position = transform.position;
                               effect.transform.SetParent(transform.parent);

                    // With the animator nulled, GiveMeTarget returns null and Despawn skips the
                    // figure from then on.
                    UnitAnimator = null;
                    gameObject.SetActive(false);

                    // The Timer on the effect is set to a 5 second countdown, unpaused, with
                    // DestoryTheGameObject on.
                    Timer timer = effect.AddComponent<Timer>();
                          timer.DestoryTheGameObject = true;
                          timer.CountDown = 5.0f;
                          timer.Pause = false;
                }
            }
        }
        else if (Health == 0)
        {
            UnitAnimator.SetBool("Dead", false);
        }
    }

    public override GameObject GiveMeTarget()
    {
        if (UnitAnimator != null)
        {
            return UnitAnimator.gameObject;
        }

        return null;
    }

    public override void Despawn()
    {
        Vector3 offset = new Vector3(0, 0.275f, -5);
        Vector3 scale  = new Vector3(1.5f, 1.5f, 1.5f);

        if (UnitAnimator != null)
        {
            StartCoroutine(
                DespawnUnit(UnitAnimator.transform, offset, scale)
            );
        }

        StartCoroutine(
            DespawnTheObject(3.0f)
        );
    }

    void Update()
    {
        // Idle and Hit keep separate timers, so each one's cadence is independent of the other.
        if (State == UnitState.Idle)
        {
            IdleTimeLeft += Time.deltaTime;

            if (IdleTimeLeft >= IdleTime)
            {
                IdleTimeLeft = 0;
                UnitAnimator.SetTrigger("Idle");
            }
        }

        if (State == UnitState.Hit)
        {
            HitTimeLeft += Time.deltaTime;

            // Every HitTime seconds the stamina bar is refreshed and a Hit trigger fires.
            if (HitTimeLeft >= HitTime)
            {
                PopulateStaminaBar();

                HitTimeLeft = 0;
                UnitAnimator.SetTrigger("Hit");
            }
        }
    }
}
