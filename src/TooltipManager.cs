/*
 * Shows one tooltip at a time from the parallel scaleInScripts and scaleOutScripts arrays, which
 * share the same index, and keeps overlayButton active while one is open. Opening the same tooltip
 * again, or any tooltip while the last one is not at full scale, closes everything instead.
 */
using UnityEngine;

public class TooltipManager : MonoBehaviour
{
    public ScaleInScript[] scaleInScripts;
    public ScaleOutScript[] scaleOutScripts;
    public GameObject overlayButton;
    private GameObject lastOpenedTooltip;

    public void OpenTooltip(int index)
    {
        overlayButton.SetActive(true);
        if (lastOpenedTooltip != null)
        {
            // A repeat click on the open tooltip, or a previous tooltip still mid-scale, closes
            // all tooltips rather than switching.
            if (scaleInScripts[index].gameObject == lastOpenedTooltip ||
              lastOpenedTooltip.transform.localScale != Vector3.one)
            {
                CloseTooltips();
                return;
            }
            else
            {
                // ScaleInScript and ScaleOutScript are read from the same object, and the scale-in
                // is stopped before the scale-out starts.
                lastOpenedTooltip.GetComponent<ScaleInScript>().isRunning = false;
                lastOpenedTooltip.GetComponent<ScaleOutScript>().StartScaleOut();
            }
        }
       
        // Any pending scale-out on the target is stopped so it does not fight the scale-in.
        scaleOutScripts[index].isRunning = false;
        scaleInScripts[index].StartScaleIn();
        lastOpenedTooltip = scaleInScripts[index].gameObject;
    }

    public void CloseTooltips()
    {
        if (lastOpenedTooltip != null)
        {
            lastOpenedTooltip.GetComponent<ScaleInScript>().isRunning = false;
            lastOpenedTooltip.GetComponent<ScaleOutScript>().StartScaleOut();
            lastOpenedTooltip = null;
        }
        overlayButton.SetActive(false);
    }
}
