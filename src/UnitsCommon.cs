/*
 * Base MonoBehaviour for the unit types. It holds health, stamina, side, state and current target,
 * drives the health and stamina UI bars, and supplies virtual hooks, mostly empty, that the unit
 * types override. Health is a damage fraction from 0 to 1 that subclasses read after calling
 * base.PopulateHealthBar. Despawning uses DespawnUnit for each figure and DespawnTheObject for the
 * whole object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UnitsCommon : MonoBehaviour
{
    public GameObject HealthCanvas;
    public Image HealthProgress;
    public GameObject StaminaCanvas;
    public Image StaminaProgress;

    [HideInInspector]
    public float Health = 0.0f;
    [HideInInspector]
    public float Stamina = 1.0f;
    [HideInInspector]
    public float minRange = 0.0f;
    [HideInInspector]
    public float maxRange = 2.0f;

    public RangePad Range;

    [HideInInspector]
    public UnitSide Side = UnitSide.BackLeft;
    [HideInInspector]
    public UnitState State;

    [HideInInspector]
    public UnitsCommon CurrentTarget;

    public float DeadAnimationTime = 2f;

    public AudioSource[] AudioSelect;
    public AudioSource[] AudioMove;

    public virtual void SetTarget(UnitsCommon targetUnit)
    {
        CurrentTarget = targetUnit;
    }

    public virtual void SetSide(UnitSide newSide, bool withAnimation = true, bool forceChange = false)
    {

    }

    public virtual void SetState(UnitState newState, bool forceChange = false)
    {
        
    }
    
    public void SetHealth(float damage)
    {
        // Only stores the value; nothing is redrawn until PopulateHealthBar is called.
        Health = damage;
    }

    public void SetHealthBarColor(Color32 barColor)
    {
        if (HealthProgress != null)
        {
            HealthProgress.color = barColor;
        }
    }

    public virtual void PopulateHealthBar(bool detach = false)
    {
        if (HealthCanvas == null)
        {
            return;
        }

        if (Health > 0)
        {
            HealthCanvas.SetActive(true);
            // The bar fills with the share that remains, so a Health of 0.25 shows 0.75.
            HealthProgress.fillAmount = 1f - Health;
        }
        else
        {
            HealthCanvas.SetActive(false);
        }
    }

    public virtual void HideHealthBar()
    {
        if (HealthCanvas == null)
        {
            return;
        }

        HealthCanvas.SetActive(false);
    }

    public void SetStamina(float stamina)
    {
        // Values other than zero are only stored here and are shown the next time
        // PopulateStaminaBar runs, such as on a subclass's attack tick.
        Stamina = stamina;
        // Immiedetally update the status bar.
        if (Stamina == 0)
        {
            PopulateStaminaBar();
        }
    }

    public void PopulateStaminaBar()
    {
        if (StaminaCanvas == null)
        {
            return;
        }
        
        if (Stamina < 1)
        {
            StaminaCanvas.SetActive(true);
            StaminaProgress.fillAmount = Stamina;
        }
        else
        {
            StaminaCanvas.SetActive(false);
        }
    }

    public virtual void Despawn()
    {
        gameObject.SetActive(false);
    }

    public IEnumerator DespawnUnit(Transform unit, Vector3 offset, Vector3 scale)
    {
        // A random delay of 0.1 to 0.6 s makes the figures of one unit vanish out of step.
        yield return new WaitForSeconds(Random.Range(0.1f, 0.6f));

        GameObject projectile = Instantiate(Resources.Load<GameObject>("Units/Effects/Despawn"));
                   // The effect is placed beside the figure, not under it, so it doesn't shrink
                   // along with the figure.
                   projectile.transform.SetParent(unit.parent);
                   projectile.transform.position = unit.position + offset;
                   projectile.transform.localScale = scale;

        // The effect plays for 1.2 s before the figure starts to shrink.
        yield return new WaitForSeconds(1.2f);

        float totalTime = 0.4f;
        float currentTime = 0f;

        // The figure shrinks over 0.4 s; the last frame may stop short of zero scale, but the
        // deactivation below hides it anyway.
        while (totalTime > currentTime)
        {
            unit.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, currentTime / totalTime);
            
            currentTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        unit.gameObject.SetActive(false);
    }

    public IEnumerator DespawnTheObject(float timeout)
    {
        // Hides the whole object after the timeout; the unit types use 3 s, which is longer than
        // the slowest figure despawn of about 2.2 s.
        yield return new WaitForSeconds(timeout);
        gameObject.SetActive(false);
    }

    public virtual GameObject GiveMeTarget()
    {
        // By default the whole object is the target; multi-figure units return one living figure
        // instead.
        return gameObject;
    }

    public void PlaySelect()
    {
        if (AudioSelect != null && AudioSelect.Length > 0)
        {
            // Integer Random.Range excludes the upper bound, so any clip index can be picked and
            // none falls outside the array.
            int random = Random.Range(0, AudioSelect.Length);
            AudioSelect[random].Play();
        }
    }

    public void PlayMove()
    {
        if (AudioMove != null && AudioMove.Length > 0)
        {
            int random = Random.Range(0, AudioMove.Length);
            AudioMove[random].Play();
        }
    }

    public void ShowRange(float timeout = 2f)
    {
        if (Range != null)
        {
            // The range pad is shown with minRange and maxRange, which are 0 and 2 unless they are
            // changed.
            Range.Show(minRange, maxRange, timeout);
        }
    }

    public void HideRange()
    {
        if (Range != null)
        {
            Range.Hide();
        }
    }
}
