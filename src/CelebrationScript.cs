/*
 * Drives a reward celebration popup for either a finished research or a wonder upgrade. Show
 * stores the technology window, fills titles and the two reward slots through UpdateData, then
 * starts the scale-in and fires an animator trigger picked by how many unlocks the research has.
 * ShowWonder fills the same slots by copying icons and texts out of a WonderRewards panel. Show
 * and ShowWonder both turn the animator on, and DisableAnimator turns it off again.
 */
using UnityEngine;
using UnityEngine.UI;

public class CelebrationScript : MonoBehaviour
{
    public Text titleText;
    public Text subtitleText;
    public GameObject staticBackground;
    public RectTransform frontRays;
    public RectTransform backRays;
    public TechnologyUnlockItem celebrationItem1;
    public TechnologyUnlockItem celebrationItem2;
    public ScaleInScript scaleInScript;
    public Animator animator;
    TechnologyWindowScript technologyWindow;
    /// <summary>
    /// Trigger names are hashed once per instance, so SetTrigger compares integers instead of
    /// hashing a string on every call.
    /// </summary>
    private readonly int OneRewardAnimationHash = Animator.StringToHash("OneReward");
    private readonly int TwoRewardsAnimationHash = Animator.StringToHash("TwoRewards");


    public void Show(Research research, TechnologyWindowScript windowScript, bool justUnlocked = true)
    {
        // Must be stored before UpdateData runs, because UpdateData calls PopulateUnlockRewards on
        // this window.
        technologyWindow = windowScript;

        UpdateData(research, justUnlocked);

        scaleInScript.StartScaleIn();
        animator.enabled = true;
        
        // Zero unlocks sets no trigger at all, one unlock plays OneReward, and two or more play
        // TwoRewards.
        if (research.unlock.Count > 0)
        {
            if (research.unlock.Count > 1)
            {
                animator.SetTrigger(TwoRewardsAnimationHash);
            }
            else
            {
                animator.SetTrigger(OneRewardAnimationHash);
            }

        }
    }

    private void UpdateData(Research research, bool justUnlocked)
    {
        technologyWindow.PopulateUnlockRewards(celebrationItem1, celebrationItem2);

        // With justUnlocked false the popup is a preview: the title shows the research's own
        // translated name, and the background and both ray layers are hidden.
        if (justUnlocked)
        {
            titleText.text = Translations.Translate("technology_celebration_unlocked_title");
            subtitleText.text = Translations.Translate("technology_celebration_unlocked_subtitle");
            staticBackground.SetActive(true);
            backRays.gameObject.SetActive(true);
            frontRays.gameObject.SetActive(true);
        }
        else
        {
            titleText.text = Translations.Translate(research.name);
            subtitleText.text = Translations.Translate("technology_celebration_preview_subtitle");
            staticBackground.SetActive(false);
            backRays.gameObject.SetActive(false);
            frontRays.gameObject.SetActive(false);
        }
    }

public void ShowWonder(WonderRewards wonderRewards, int wonderId)
{
    titleText.text = Translations.Translate("technology_celebration_unlocked_title");
    subtitleText.text = Translations.Translate("wonders_upgrade_celebration_subtitle");
    staticBackground.SetActive(true);
    backRays.gameObject.SetActive(true);
    frontRays.gameObject.SetActive(true);

    Image icon1 = null;
    Text text1 = null;
    Image icon2 = null;
    Text text2 = null;


    // Wonder 1001 fills the slots with the culture and offense army rewards, and wonder 1002 with
    // defense army and build time.
    if (wonderId == 1001)
    {
        // GetComponentInChildren also checks the object itself, so the icon is the first Image
        // found on the reward object or beneath it.
        icon1 = wonderRewards.culture.GetComponentInChildren<Image>();
        text1 = wonderRewards.txtCulture;

        icon2 = wonderRewards.offenseArmy.GetComponentInChildren<Image>();
        text2 = wonderRewards.txtOffenseArmy;

    }
    else if(wonderId == 1002)
    {
        icon1 = wonderRewards.defenseArmy.GetComponentInChildren<Image>();
        text1 = wonderRewards.txtDefenseArmy;

        icon2 = wonderRewards.buildTime.GetComponentInChildren<Image>();
        text2 = wonderRewards.txtBuildTime;
    }

    // Only the sprite and the text string are copied, so later changes to the wonder panel do not
    // reach these slots.
    celebrationItem1.icon.sprite = icon1.sprite;
    celebrationItem1.txtRewardDescription.text = text1.text;
    celebrationItem2.icon.sprite = icon2.sprite;
    celebrationItem2.txtRewardDescription.text = text2.text;

    scaleInScript.StartScaleIn();
    animator.enabled = true;
    // Both wonder branches fill two slots, so the two-reward animation is always used here.
    animator.SetTrigger(TwoRewardsAnimationHash);
}

    public void SkipAnimation()
    {
        // Replays the current layer-0 state with a zero-length crossfade starting at 99% of
        // normalized time, so the animation lands on its final pose almost at once.
        animator.CrossFade(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0f, 0, 0.99f);
    }

    public void DisableAnimator()
    {
        animator.enabled = false;
    }


}
