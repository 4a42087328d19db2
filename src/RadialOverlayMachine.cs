/*
 * Machine sub-overlay with upgrade and create buttons. Both buttons close the overlay, and create
 * first opens the coming-soon window. Its show and hide steps follow the other sub-overlays and
 * report to the parent through SubAnimationDone.
 */
using UnityEngine;

public class RadialOverlayMachine : MonoBehaviour
{
    private RadialOverlay ParentInstance;
    private Animator AnimationControler;

    private void Awake()
    {
        ParentInstance = transform.parent.GetComponent<RadialOverlay>();
        AnimationControler = GetComponent<Animator>();
        AnimationControler.speed = 2.5f;
    }

    public void Populate()
    {
        Show();
    }

    public void Show()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        if (gameObject.activeSelf)
        {
            if (gameObject.activeInHierarchy)
                AnimationControler.SetBool("Visible", false);
            else
                AnimationHideDone();
        }
    }

    public void AnimationHideDone()
    {
        gameObject.SetActive(false);
        ParentInstance.SubAnimationDone();
    }

    /// <summary>
    /// Upgrade only closes the overlay.
    /// </summary>
    public void OnUpgradeClick()
    {
        Hide();
    }

    public void OnCreateClick()
    {
        GuiManager.gui.OpenWindow((int)StaticData.Windows.ComingSoon);
        Hide();
    }

}
