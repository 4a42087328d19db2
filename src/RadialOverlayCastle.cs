/*
 * Town hall sub-overlay of the radial menu, with buttons that open the player's profile or the
 * goods popup and then close. Hide plays the Animator's hidden state when the overlay is in the
 * hierarchy, and otherwise finishes at once through AnimationHideDone. AnimationHideDone reports
 * back to the parent's SubAnimationDone.
 */
using UnityEngine;

public class RadialOverlayCastle : MonoBehaviour
{
    private RadialOverlay ParentInstance;
    private Animator AnimationControler;

    private void Awake()
    {
        // Expects to sit directly under the RadialOverlay object.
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

    /// <summary>
    /// An overlay under an inactive parent cannot animate, so it skips the animation and finishes
    /// immediately.
    /// </summary>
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

    public void OnProfileClick()
    {
        GuiManager.gui.ShowProfileWindow(StaticData.Player.id, false);
        Hide();
    }

    public void OnGoodsClick()
    {
        TradeGoodsPopup newWindow = GuiManager.gui.OpenGoodsPopup();
        newWindow.isTrade = false;
        newWindow.ShowPopup(StaticData.MyCastle.age_id, null);
        Hide();
    }

}
