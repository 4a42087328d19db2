/*
 * Runs the quests window. It fetches the quest list from the server and draws badges on six
 * category buttons. From there the player can open a category, page through its quests, and claim,
 * skip or dismiss them. Each server reply is merged with StaticData.ParseJsonData, and the window
 * then reads quests from StaticData.Quests. SelectedCategory, SelectedQuestId and
 * CurrentCategoryQuests carry the current selection from button handlers into the request
 * callbacks. Category 5 opens a daily view with an economy row and a military row of four quests
 * each, plus three chest quests with ids 1 to 3 whose claims play chained animations. FixedUpdate
 * drives both the quest timer and the daily bar fill.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class QuestsWindow : WindowScript
{
    /// <summary>
    /// Trigger ids are hashed once so SetTrigger can use them. "Play" starts a chest animation and
    /// "Exit" ends one when the player skips.
    /// </summary>
    public readonly int RewardAnimationPlayHash = Animator.StringToHash("Play");
    public readonly int RewardAnimationExitHash = Animator.StringToHash("Exit");
    public UnityEngine.UI.Text txtTitle;
    public GameObject MainButtons;
    public GameObject QuestInfo;
    public GameObject dailyQuests;
    public GameObject BackButton;
    public GameObject ClaimButton;
    public GameObject DismissButton;
    public GameObject SkipButton;
    public GameObject ShowMeButton;
    public GameObject FacebookButton;
    public GameObject TopBtnHolder;
    public GameObject BottomBtnHolder;
    /// <summary>
    /// PopulateQuestNumbers moves category buttons into these rows: the first three visible buttons
    /// go to RowOne and the rest to RowTwo.
    /// </summary>
    public RectTransform RowOne;
    public RectTransform RowTwo;
    public TextAnimation longDescriptionAnim;
    public UnityEngine.UI.Text txtTimer;
    public UnityEngine.UI.Image imgTimer;
    public GameObject Timer; 
    public GameObject leftButton;
    public GameObject rightButton;
    public GameObject newQuestImage;

    /// <summary>
    /// Fixed pool of requirement rows. PopulateQuest fills one row per requirement and hides the
    /// rest, so a quest with more requirements than rows shows only the first ones.
    /// </summary>
    public List<QuestRequirementsItem> Requirements = null;
    /// <summary>
    /// The category arrays below are indexed by category minus one. PopulateQuestNumbers reads six
    /// entries from each, so each array needs at least six.
    /// </summary>
    public UnityEngine.UI.Text[] CategoriesNumbers = null;
    public UnityEngine.UI.Image[] CategoriesNew = null;
    public UnityEngine.UI.RawImage[] CategoriesGlows = null;
    public Material[] NewQuestMaterials = null;
    public PulseEffect[] CategoriesPulse = null;
    /// <summary>
    /// Channels are written on the 0 to 255 scale and divided by 255 to get the 0 to 1 range Unity
    /// colors use.
    /// </summary>
    private Color questTimerNormalColor = new Color(0xF4, 0xBD, 0x59, 0xFF) / 255f;
   
    /// <summary>
    /// Category number starting at 1. The value 5 selects the daily quests view.
    /// </summary>
    private int SelectedCategory = 0;
    /// <summary>
    /// Zero means no quest is chosen. Claim, skip and show-me handlers read this value, and so do
    /// the callbacks that run after their requests return.
    /// </summary>
    private int SelectedQuestId = 0;
    /// <summary>
    /// When true, OnQuestsRequestDone reopens SelectedCategory after refreshing the list instead of
    /// staying on the category buttons.
    /// </summary>
    private bool ReloadCategory = false;
    /// <summary>
    /// Quests of the open category. For normal categories they are in StaticData.Quests enumeration
    /// order; for the daily view they are sorted by id. Paging and daily claims index into this
    /// list.
    /// </summary>
    private List<Quest> CurrentCategoryQuests;

    /// <summary>
    /// Seconds left on the shown time-limited quest. FixedUpdate counts it down, and TotalTime is
    /// the quest's full lifetime used as the bar's denominator.
    /// </summary>
    private float CountDown = 0;
    private float TotalTime = 0;

    public Transform rewardsParent;
    public RectTransform leftHolder;
    public RectTransform rightHolder;
    public ResourceItem rewardItemPrefab = null;

    public List<DailyQuestItem> dailyQuestsItems;
    public Button economyRewardButton;
    public Button militaryRewardButton;
    public Button overallRewardButton;
    public Text economyDailyRewardText;
    public Text militaryDailyRewardText;
    public Image economyOverallProgressBar;
    public Image militaryOverallProgressBar;
    public Text timeLeftDailyQuest;
    /// <summary>
    /// Number of claimed quests in each daily row, from 0 to 4. This count indexes
    /// overallProgressBarValues.
    /// </summary>
    [HideInInspector] public int economyDailyOverallBarProgress;
    [HideInInspector] public int militaryDailyOverallBarProgress;
    /// <summary>
    /// Fill added to a daily bar on each FixedUpdate step. At 0.01, moving from 0 to 0.25 takes 25
    /// steps.
    /// </summary>
    private float fillSpeed = 0.01f;
    /// <summary>
    /// Bar stops for 0 to 4 claimed row quests, created on the first PopulateDailyQuests call.
    /// </summary>
    private float[] overallProgressBarValues;
    /// <summary>
    /// Target fills the daily bars grow toward in UpdateDailyQuestsBarFill.
    /// </summary>
    private float currentEconomyFillBarDestination;
    private float currentMilitaryFillBarDestination;
    public Transform rewardAnimationsParent;

    public ScaleInScript[] scaleInScripts;
    public ScaleInScript rewardsPopupScaleScript;

    public Transform rewardsPopupLayout;
    public Text popupTitle;

    /// <summary>
    /// Kept so a new page request can stop a running flip. Otherwise two coroutines would write the
    /// holders' scale at once.
    /// </summary>
    private Coroutine changeQuestsCoroutine;
    /// <summary>
    /// Shown while a chest claim animation runs and hidden again by the animation's end or by
    /// SkipDailyAnimations.
    /// </summary>
    public GameObject dailyQuestsOverlayBtn;
    /// <summary>
    /// Handle of the running chest animation, stopped by SkipDailyAnimations.
    /// </summary>
    private Coroutine dailyQuestsCoroutine;

    /// <summary>
    /// Resets to a loading state with every panel hidden and requests the normal quest list.
    /// OnQuestsRequestDone fills the window when the reply arrives. Back, skip and closing the
    /// rewards popup all return through here.
    /// </summary>
    public override void PopulateWindow()
    {
        txtTitle.text = Translations.Translate("global_loading");

        MainButtons.SetActive(false);
        QuestInfo.SetActive(false);
        dailyQuests.SetActive(false);
        BackButton.SetActive(false);

        Dictionary<string, string> p = new Dictionary<string, string>();
        ApiService.instance.Call("players/quests/list/normal.json", p, OnQuestsRequestDone, false);
        // Zeroing the countdown stops FixedUpdate from ticking the timer of a quest that is no
        // longer shown.
        CountDown = 0;
        rewardsParent.GetComponent<HorizontalLayoutGroup>().enabled = true;
    }

    /// <summary>
    /// Resizes the camera once the open animation ends. CloseQuests restores the original size.
    /// </summary>
    public override void OnOpenFinishedCallback()
    {
        CameraScript.instance.SetCameraSize();
    }

    /// <summary>
    /// First collapses every category button to zero scale and marks it not running. After the end
    /// of the frame it scales in the active buttons one after another. Inactive buttons are skipped
    /// with no delay, so with four active buttons the last starts about 0.24 s in.
    /// </summary>
    IEnumerator ScaleInButtons()
    {
        for (int i = 0; i < scaleInScripts.Length; i++)
        {
            scaleInScripts[i].transform.localScale = Vector3.zero;
            scaleInScripts[i].isRunning = false;
        }

        yield return new WaitForEndOfFrame();

        for (int i = 0; i < scaleInScripts.Length; i++)
        {
            if (scaleInScripts[i].gameObject.activeSelf)
            {
                yield return new WaitForSeconds(0.06f);
                scaleInScripts[i].StartScaleIn();
            }
        }
    }
	
	/// <summary>
	/// Restores the title and shows the category buttons. If the reply has an "error" key, an error
	/// dialog is shown and StaticData is left unchanged.
	/// </summary>
	public void OnQuestsRequestDone(string response)
    {
        txtTitle.text = Translations.Translate("questsmenu_title");
        popupTitle.text = Translations.Translate("questsmenu_win");
        MainButtons.SetActive(true);
        QuestInfo.SetActive(false);
        BackButton.SetActive(false);
		
		Dictionary<string, object> questResponse = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		if (questResponse.ContainsKey("error"))
		{
            GuiManager.gui.ShowErrorDialogWindow(questResponse["error"].ToString(), null, "error_ok");
			return;
		}

        // Merges the reply into StaticData, which PopulateQuestNumbers and the quest views read.
        StaticData.ParseJsonData(questResponse, true);
        HeaderManager.instance.Populate(update: true);

        PopulateQuestNumbers();

        if (ReloadCategory)
        {
            ChooseCategory(SelectedCategory);
            ReloadCategory = false;
        }
    }

    /// <summary>
    /// Tallies all quests into six slots indexed by category minus one, then sets each button's
    /// count, new badge, pulse, glow, gray state and row. Every daily quest is tallied in slot 4
    /// (category 5), whatever its own category.
    /// </summary>
    private void PopulateQuestNumbers()
    {
        QuestsCategories[] questsCategoryInfoList = new QuestsCategories[6];

        for(int i = 0; i < 6; ++i)
        {
            questsCategoryInfoList[i] = new QuestsCategories();
        }

        foreach(Quest quest in StaticData.Quests.Values)
        {
            if (quest.is_daily)
            {
                // The daily count leaves out chest quests 1 to 3 and completed daily quests. For
                // example, eight row quests with three completed show 5.
                if(quest.quest_id != 1 && quest.quest_id != 2 && quest.quest_id != 3 && !quest.is_completed)
                {
                    ++questsCategoryInfoList[4].total_quests;
                }
                
            }
            else
            {
                // A non-daily quest's category must be 1 to 6 or this index falls outside the
                // array.
                ++questsCategoryInfoList[quest.category - 1].total_quests;
            }
            
            // A quest counts as new only when it has not been shown and is not completed. A
            // completed but unclaimed quest makes its button pulse instead.
            if(!quest.is_shown && !quest.is_completed)
            {
                if (quest.is_daily)
                {
                    questsCategoryInfoList[4].new_quests = true;
                }
                else
                {
                    questsCategoryInfoList[quest.category - 1].new_quests = true;
                }
            }

            if(quest.is_completed && !quest.is_reward_claimed)
            {
                if (quest.is_daily)
                {
                    questsCategoryInfoList[4].collect_quests = true;
                }
                else
                {
                    questsCategoryInfoList[quest.category - 1].collect_quests = true;
                }
            }
        }

        // Counts the buttons placed so far, including the current one, to choose its row.
        int visibleCounter = 0;

        for(int i = 0; i < 6; ++i)
        {
            // The count label sits inside a badge object that is hidden when the count is zero. A
            // button with a zero count is also not clickable.
            CategoriesNumbers[i].transform.parent.gameObject.SetActive(questsCategoryInfoList[i].total_quests > 0);
            CategoriesNumbers[i].text = questsCategoryInfoList[i].total_quests.ToString();

            CategoriesNew[i].gameObject.SetActive(questsCategoryInfoList[i].new_quests);
            CategoriesPulse[i].startTimeOut = 0.4f;
            CategoriesPulse[i].enabled = questsCategoryInfoList[i].collect_quests;
            CategoriesNew[i].transform.parent.GetComponent<Button>().interactable = questsCategoryInfoList[i].total_quests > 0;

            // Four cases follow. A category with quests is unlocked for good and glows, with the
            // new-quest material when it has new quests. The daily slot with no open quests is
            // gray once all three chests are claimed; otherwise it stays clickable. A category
            // unlocked earlier stays visible but gray. Any other category is hidden.
            if (questsCategoryInfoList[i].total_quests > 0)
            {
                // PlayerUnlockedQuestCategories is keyed by category number 1 to 6, so slot i maps
                // to key i + 1.
                StaticData.PlayerUnlockedQuestCategories[i + 1] = true;
                visibleCounter++;

                CategoriesGlows[i].gameObject.SetActive(true);

                GuiManager.gui.RemoveGrayscale(CategoriesGlows[i].gameObject, true);

                if (questsCategoryInfoList[i].new_quests)
                {
                    CategoriesGlows[i].material = NewQuestMaterials[i];
                }
                else
                {
                    CategoriesGlows[i].material = null;
                }
            }
            else if (i == 4) // Daily Quests
            {
                // Reads quests 1, 2 and 3 directly, so all three must be in StaticData.Quests
                // whenever the daily slot has no open quests. This branch does not add to
                // visibleCounter.
                if (StaticData.Quests[1].is_reward_claimed && StaticData.Quests[2].is_reward_claimed && StaticData.Quests[3].is_reward_claimed)
                {
                    GuiManager.gui.SetToGrayscale(CategoriesGlows[i].gameObject, true);
                }
                else
                {
                    GuiManager.gui.RemoveGrayscale(CategoriesGlows[i].gameObject, true);
                    CategoriesNew[i].transform.parent.GetComponent<Button>().interactable = true;
                }
            }
            else if(StaticData.PlayerUnlockedQuestCategories[i + 1])
            {
                GuiManager.gui.SetToGrayscale(CategoriesGlows[i].gameObject, true);
                visibleCounter++;
            }
            else
            {
                CategoriesGlows[i].gameObject.SetActive(false);
            }

            // The daily button's visibility is then overridden: a nonzero daily_quests_locked time
            // that is still in the future hides it, and otherwise it is shown.
            if(i == 4)
            {
                if (StaticData.MyCastle.daily_quests_locked != 0 && StaticData.MyCastle.daily_quests_locked - ServerTime.GetTime() > 0)
                {
                    CategoriesGlows[i].gameObject.SetActive(false);
                }
                else
                {
                    CategoriesGlows[i].gameObject.SetActive(true);
                }
            }

            // The counter already includes this button. So the first three visible buttons
            // (counter 1 to 3) go to RowOne and the fourth goes to RowTwo.
            if (CategoriesGlows[i].gameObject.activeSelf)
            {
                if (visibleCounter <= 3)
                {
                    CategoriesGlows[i].transform.SetParent(RowOne);
                }
                else
                {
                    CategoriesGlows[i].transform.SetParent(RowTwo);
                }
            }
        }

        StartCoroutine(ScaleInButtons());
    }

    public void OnBackClick()
    {
        PopulateWindow();
    }
	
	/// <summary>
	/// Category 5 opens the daily view. Any other category collects its non-daily quests and picks
	/// one to show. The pick is the last completed but unclaimed quest in enumeration order, else
	/// the last not-yet-shown quest, else the first quest in the list. Example: quests 10
	/// (claimed), 11 (completed, unclaimed) and 12 (not shown) give 11. With no quests,
	/// SelectedQuestId stays 0 and the category buttons remain.
	/// </summary>
	public void ChooseCategory(int category)
    {
        SelectedCategory = category;
        SelectedQuestId = 0;

        if (SelectedCategory == 5)
        {
            PopulateDailyQuests();
            return;
        }

        CurrentCategoryQuests = new List<Quest>();
        int completedQuest = 0;
        int notShownQuest = 0;

        foreach(Quest quest in StaticData.Quests.Values)
        {
            if(quest.category == SelectedCategory && !quest.is_daily)
            {
                CurrentCategoryQuests.Add(quest);
                if (quest.is_completed && !quest.is_reward_claimed)
                {
                    completedQuest = quest.quest_id;
                }
                if (!quest.is_shown)
                    notShownQuest = quest.quest_id;

                if(SelectedQuestId == 0)
                {
                    SelectedQuestId = quest.quest_id;
                }
            }
        }

        if(completedQuest != 0)
        {
            SelectedQuestId = completedQuest;
        }
        else if(notShownQuest != 0)
        {
            SelectedQuestId = notShownQuest;
        }

        if(SelectedQuestId != 0)
        {
            PopulateQuest(SelectedQuestId);
            MainButtons.SetActive(false);
            QuestInfo.SetActive(true);
            BackButton.SetActive(true);
        }
    }

    /// <summary>
    /// The index is an offset from the current quest's position in CurrentCategoryQuests.
    /// </summary>
    public void ShowNextQuest(int index)
    {
        if (changeQuestsCoroutine != null)
        {
            StopCoroutine(changeQuestsCoroutine);
        }

        changeQuestsCoroutine = StartCoroutine(AnimateShowNextQuest(index));
    }

    /// <summary>
    /// Squeezes both holders horizontally to zero over 0.3 s, swaps in the next quest at the
    /// midpoint, then widens them back. Stepping past the end lands on the first quest, and
    /// stepping before the start lands on the last. With five quests, +1 from position 4 gives
    /// position 0, and -1 from position 0 gives position 4.
    /// </summary>
    private IEnumerator AnimateShowNextQuest(int nextQuestIndex)
    {
        float totalTime = 0.3f;
        float currentTime = 0f;

        leftHolder.localScale = Vector3.one;
        rightHolder.localScale = Vector3.one;

        Vector3 scale = Vector3.one;

        while (currentTime < totalTime)
        {
            var x = Mathf.Lerp(1, 0, currentTime / totalTime);
            scale.x = x;

            leftHolder.localScale = scale;
            rightHolder.localScale = scale;

            currentTime += Time.deltaTime;
            // One step per frame. The ratio uses the time summed before this frame, so the last
            // step stops short of zero scale.
            yield return new WaitForEndOfFrame();
        }

        // SelectedQuestId must still be in StaticData.Quests here; a quest removed while the flip
        // runs would fail this lookup.
        var indexID = CurrentCategoryQuests.IndexOf(StaticData.Quests[SelectedQuestId]);
        if (indexID + nextQuestIndex >= CurrentCategoryQuests.Count)
            PopulateQuest(CurrentCategoryQuests[0].quest_id);
        else if (indexID + nextQuestIndex < 0)
            PopulateQuest(CurrentCategoryQuests[CurrentCategoryQuests.Count - 1].quest_id);
        else
            PopulateQuest(CurrentCategoryQuests[indexID + nextQuestIndex].quest_id);

        currentTime = 0f;

        while (currentTime < totalTime)
        {
            var x = Mathf.Lerp(0, 1, currentTime / totalTime);
            scale.x = x;

            leftHolder.localScale = scale;
            rightHolder.localScale = scale;

            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Sets full scale exactly, because the loop ends before its ratio reaches 1.
        leftHolder.localScale = Vector3.one;
        rightHolder.localScale = Vector3.one;
    }

    /// <summary>
    /// Builds the detail view for one quest. It records and logs the view, then fills the title,
    /// description, timer and requirement rows. Each reward is built twice: once in the visible row
    /// and once in the hidden rewards popup. Finally the claim, skip, dismiss and show-me buttons
    /// are set from the quest's state. Later callbacks read the SelectedQuestId set here.
    /// </summary>
    public void PopulateQuest(int questId)
    {
        // Each id is added to PlayerPlayedQuests at most once.
        if (!StaticData.PlayerPlayedQuests.Contains(questId))
        {
            StaticData.PlayerPlayedQuests.Add(questId);
        }
        Analytics.instance.LogEvent("Quests", "View", "View quest", questId);

        rewardsParent.localScale = Vector3.one;

        SelectedQuestId = questId;
        Quest q = StaticData.Quests[questId];

        // The flag is changed only in local data. The category's new badge updates the next time
        // PopulateQuestNumbers runs.
        if (!q.is_completed && !q.is_shown)
        {
			// This quest is not yet completed, but shown for the first time
            q.is_shown = true;
            newQuestImage.SetActive(true);
            HeaderManager.instance.PopulateQuestIcon(update: true);
        }
		else
			newQuestImage.SetActive(false);

        int i;

        // With more than one quest the title shows the position, such as "Title (2/5)". The
        // position comes from CurrentCategoryQuests, so q is expected to be in that list.
        if (CurrentCategoryQuests.Count > 1)
        {
            leftButton.SetActive(true);
            rightButton.SetActive(true);
            txtTitle.text = q.title + " (" + (CurrentCategoryQuests.IndexOf(q) + 1) + "/" + CurrentCategoryQuests.Count + ")";
        }
        else
        {
            leftButton.SetActive(false);
            rightButton.SetActive(false);
            txtTitle.text = q.title;
        }

        longDescriptionAnim.Populate(q.description);

        // CountDown is the time until elapses_at, and TotalTime is the span from created_at to
        // elapses_at. A quest that has already run out shows a red timer and the dismiss button
        // instead of the top buttons.
        if (q.is_normal_time_limited)
        {
            Timer.SetActive(true);
            CountDown = q.elapses_at - ServerTime.GetTime();
            TotalTime = q.elapses_at - q.created_at;
            if (CountDown <= 0)
            {
                CountDown = 0;
                txtTimer.color = Color.red;
                DismissButton.SetActive(true);
                TopBtnHolder.SetActive(false);
            }
            else
            {
                txtTimer.color = questTimerNormalColor;
                DismissButton.SetActive(false);
                TopBtnHolder.SetActive(true);
            }

            // The bar shows the share of time left. For example, 3600 seconds total with 900
            // left gives 0.25.
            imgTimer.fillAmount = Mathf.Clamp01(CountDown / TotalTime);
            txtTimer.text = StaticData.SecToTime((int)Mathf.Round(CountDown));
        }
        else
        {
            Timer.SetActive(false);
            DismissButton.SetActive(false);
            CountDown = 0;
            TotalTime = 0;
        }

        // Progress is current over total clamped to 0 to 1. For example, 3 of 4 gives 0.75 with
        // the label "3/4".
        for (i = 0; i < Requirements.Count; i++)
        {
            if (q.requirements.Count > i)
            {
                Requirements[i].gameObject.SetActive(true);
                
                Requirements[i].Populate(q.requirements[i].text, Mathf.Clamp01((float)q.requirements[i].current / (float)q.requirements[i].total), q.requirements[i].current + "/" + q.requirements[i].total);
                StartCoroutine(Requirements[i].ShowProgress());
            }
            else
            {
                Requirements[i].gameObject.SetActive(false);
            }
        }

        // Clears the previous quest's rewards but keeps the row's child named "rewards". The popup
        // layout is cleared completely.
        foreach (Transform child in rewardsParent)
        {
            if (child.name != "rewards")
                GameObject.Destroy(child.gameObject);
        }

        foreach (Transform child in rewardsPopupLayout)
        {
            GameObject.Destroy(child.gameObject);
        }

        // Each reward yields a full-size item in the row and a zero-scale copy in the popup. The
        // copy carries a ScaleInScript and a RollingNumberEffect so AnimateRewards can grow it and
        // roll its number. Goods and Items give one pair per dictionary entry; any other reward
        // gives one pair.
        for (i = 0; i < q.rewards.Count; i++)
        {
            var reward = q.rewards[i];

            if (reward.Goods != null && reward.Goods.Count > 0)
            {
                foreach (KeyValuePair<int, int> pair in reward.Goods)
                {
                    ResourceItem ri = GameObject.Instantiate(rewardItemPrefab);
                    ri.PopulateGoods(pair.Key, pair.Value.ToString());
                    ri.transform.SetParent(rewardsParent);
                    ri.transform.localScale = Vector3.one;

                    // RITES REWARDS
                    ri = GameObject.Instantiate(rewardItemPrefab);
                    ri.PopulateGoods(pair.Key, pair.Value.ToString());
                    ri.transform.SetParent(rewardsPopupLayout);
                    ri.transform.localScale = Vector3.zero;

                    var script = ri.gameObject.AddComponent<ScaleInScript>();
                    script.endScale = Vector3.one;
                    ri.ResourceText.gameObject.AddComponent<RollingNumberEffect>();
                }
            }
            else if (reward.Items != null && reward.Items.Count > 0)
            {
                foreach (KeyValuePair<InventoryItemTypes, int> pair in reward.Items)
                {
                    ResourceItem ri = GameObject.Instantiate(rewardItemPrefab);
                    ri.transform.SetParent(rewardsParent);
                    ri.transform.localScale = Vector3.one;

                    // RITES REWARDS
                    var r = GameObject.Instantiate(rewardItemPrefab);

                    // For healing time the value is a key into PlayerInventoryItems, and its
                    // bonusValue is shown in whole minutes. For example, 5400 becomes 90.
                    if (pair.Key == InventoryItemTypes.HealingTime)
                    {
                        int healingTimeMinutes = StaticData.PlayerInventoryItems[pair.Value].bonusValue / 60;
                        ri.PopulateItem(pair.Key, healingTimeMinutes.ToString());
                        r.PopulateItem(pair.Key, healingTimeMinutes.ToString());
                    }
                    else
                    {
                        ri.PopulateItem(pair.Key, pair.Value.ToString());
                        r.PopulateItem(pair.Key, pair.Value.ToString());
                    }

                    r.transform.SetParent(rewardsPopupLayout);
                    r.transform.localScale = Vector3.zero;

                    var script = r.gameObject.AddComponent<ScaleInScript>();
                    script.endScale = Vector3.one;
                    r.ResourceText.gameObject.AddComponent<RollingNumberEffect>();
                }
            }
            else
            {
                ResourceItem ri = GameObject.Instantiate(rewardItemPrefab);
                ri.Populate(reward);
                ri.transform.SetParent(rewardsParent);
                ri.transform.localScale = Vector3.one;

                // RITES REWARDS
                ResourceItem r = GameObject.Instantiate(rewardItemPrefab);
                r.transform.SetParent(rewardsPopupLayout);
                r.transform.localScale = Vector3.zero;

                // The popup copy shows only the part that fits in storage, while the row shows the
                // full reward. With wealth 900, storage 1000 and a reward of 300, the remainder is
                // 200 and the popup shows 100. Storage that is already full shows 0. Wealth is
                // checked before workers, so a reward carrying both shows only wealth in the
                // popup.
                if (reward.Wealth > 0)
                {
                    if (StaticData.MyCastle.wealth < StaticData.MyCastle.storage_wealth)
                    {
                        int remainder = StaticData.MyCastle.wealth + reward.Wealth - StaticData.MyCastle.storage_wealth;

                        if (remainder > 0)
                        {
                            int difference = reward.Wealth - remainder;
                            r.PopulateWealth(difference.ToString());
                        }
                        else
                        {
                            r.PopulateWealth(reward.Wealth.ToString());
                        }
                    }
                    else
                    {
                        r.PopulateWealth("0");
                    }
                }
                else if (reward.Workers > 0)
                {
                    if (StaticData.MyCastle.workers < StaticData.MyCastle.storage_workers)
                    {
                        int remainder = StaticData.MyCastle.workers + reward.Workers - StaticData.MyCastle.storage_workers;

                        if (remainder > 0)
                        {
                            int difference = reward.Workers - remainder;
                            r.PopulateWorkers(difference.ToString());
                        }
                        else
                        {
                            r.PopulateWorkers(reward.Workers.ToString());
                        }
                    }
                    else
                    {
                        r.PopulateWorkers("0");
                    }
                }
                else
                    r.Populate(reward);

                var script = r.gameObject.AddComponent<ScaleInScript>();
                script.endScale = Vector3.one;
                r.ResourceText.gameObject.AddComponent<RollingNumberEffect>();
            }
        }

        // Turns the action buttons back on, since the claim, skip and dismiss requests turn them
        // off while pending.
        ClaimButton.GetComponent<Button>().interactable = true;
        DismissButton.GetComponent<Button>().interactable = true;
        SkipButton.GetComponent<Button>().interactable = true;

        // Completed but unclaimed shows Claim in the bottom holder. Skippable shows Skip in the
        // top holder. Otherwise both are hidden.
        if (q.is_completed && !q.is_reward_claimed)
        {
            TopBtnHolder.SetActive(false);
            BottomBtnHolder.SetActive(true);
            ClaimButton.SetActive(true);
            SkipButton.SetActive(false);
        }
        else if (q.is_skippable)
        {
            TopBtnHolder.SetActive(true);
            BottomBtnHolder.SetActive(false);
            ClaimButton.SetActive(false);
            SkipButton.SetActive(true);
        }
        else
        {
            ClaimButton.SetActive(false);
            SkipButton.SetActive(false);
            BottomBtnHolder.SetActive(false);
        }

        if (questId == 25 && !q.is_completed)
        {
            FacebookButton.SetActive(true);
        }
        else
        {
            FacebookButton.SetActive(false);
        }

        // For an open quest the show-me check can turn the top holder on but never off. Its result
        // also sets the show-me button.
        if (!q.is_completed)
        {
            bool showCheck = QuestSystem.instance.CheckForShowMe(SelectedQuestId);

            if (!TopBtnHolder.activeSelf)
                TopBtnHolder.SetActive(showCheck);

            ShowMeButton.SetActive(showCheck);
        }

        // The bottom holder ends up shown only when Dismiss or Claim is active, overriding the
        // earlier settings.
        if (!DismissButton.activeSelf && !ClaimButton.activeSelf)
        {
            BottomBtnHolder.SetActive(false);
        }
        else
        {
            BottomBtnHolder.SetActive(true);
        }
    }

    /// <summary>
    /// Counts the leading requirements that are already met, so the guide starts at the first unmet
    /// one. For example, 3/3, 1/5, 0/2 gives 1. A quest with a single requirement always uses 0.
    /// </summary>
    public void OnShowMeClicked()
    {
        int index = 0;

        if (StaticData.Quests[SelectedQuestId].requirements.Count > 1)
        {
            for (int i = 0; i < StaticData.Quests[SelectedQuestId].requirements.Count; ++i)
            {
                if (StaticData.Quests[SelectedQuestId].requirements[i].current == StaticData.Quests[SelectedQuestId].requirements[i].total)
                {
                    index++;
                }
                else
                    break;
            }
        }

        QuestSystem.instance.StartForQuest(SelectedQuestId, index);
    }
    /// <summary>
    /// One handler serves claim, skip and dismiss, chosen by the quest's state in that order. For a
    /// claim, Wealth and Workers are summed over all rewards and compared with storage. If either
    /// would overflow, a confirm dialog is shown and the claim is sent only on confirm.
    /// </summary>
    public void OnActionClicked()
    {
        Quest q = StaticData.Quests[SelectedQuestId];
        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("quest_id", SelectedQuestId.ToString());
		
		if (q.is_completed && !q.is_reward_claimed)
		{
			if (!q.is_reward_claimed)
            {
                int wealth = 0;
                int workers = 0;

                for (int i = 0; i < q.rewards.Count; ++i)
                {
                    var reward = q.rewards[i];
                    if (reward.Wealth > 0)
                    {
                        wealth += reward.Wealth;
                    }

                    if (reward.Workers > 0)
                    {
                        workers += reward.Workers;
                    }
                }

                // The remainder is what would exceed storage. With wealth 900, storage 1000 and a
                // reward of 300, it is 200.
                int wealthRemainder = StaticData.MyCastle.wealth + wealth - StaticData.MyCastle.storage_wealth;
                int workersRemainder = StaticData.MyCastle.workers + workers - StaticData.MyCastle.storage_workers;

                if(wealth > 0 && wealthRemainder > 0 || workers > 0 && workersRemainder > 0)
                {
                    // If stock is already above storage, that excess is taken out so the dialog
                    // shows only the reward's lost part. With wealth 1200, storage 1000 and a
                    // reward of 300, the remainder goes from 500 to 300.
                    if (StaticData.MyCastle.wealth > StaticData.MyCastle.storage_wealth)
                    {
                        wealthRemainder -= StaticData.MyCastle.wealth - StaticData.MyCastle.storage_wealth;
                    }

                    if (StaticData.MyCastle.workers > StaticData.MyCastle.storage_workers)
                    {
                        workersRemainder -= StaticData.MyCastle.workers - StaticData.MyCastle.storage_workers;
                    }

                    GuiManager.gui.ShowConfirmDialogWindow(  Translations.Translate("claim_reward_storage_overflow"), OnClaimRewardConfirm, null, "confirm_ok", "confirm_cancel");
                    GuiManager.gui.ConfirmDialogWindow.PopulateStorageOverflow(wealthRemainder, workersRemainder);
                    return;    
                }

                
			}

            OnClaimRewardConfirm();
            
		}
		else if (q.is_skippable)
        {
            GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("questsmenu_skip_confirm_text"), OnSkipQuestConfirm, null, "confirm_yes", "confirm_cancel");
        }
        // This is a time limited quest that has expired
        else if (q.is_normal_time_limited && q.elapses_at < ServerTime.GetTime())
		{
            // The button stays disabled until OnSkipRequestDone turns it back on.
            DismissButton.GetComponent<Button>().interactable = false;
            ApiService.instance.Call("players/quests/dismiss.json", p, OnSkipRequestDone, true);
		}
    }

    /// <summary>
    /// Runs only after the player confirms the skip dialog. The skip button stays disabled until
    /// OnSkipRequestDone.
    /// </summary>
    private void OnSkipQuestConfirm()
    {
        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("quest_id", SelectedQuestId.ToString());
        ApiService.instance.Call("players/quests/skip.json", p, OnSkipRequestDone, true);
        SkipButton.GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// Sends the claim for the selected quest. The claim button is disabled only while it is
    /// visible, and OnClaimRequestDone turns it back on.
    /// </summary>
    private void OnClaimRewardConfirm()
    {
        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("quest_id", SelectedQuestId.ToString());
        ApiService.instance.Call("players/quests/rewards/claim.json", p, OnClaimRequestDone, true);
        Analytics.instance.LogEvent("Quests", "Claim", "Claim quest", SelectedQuestId);
        if (ClaimButton.activeInHierarchy)
            ClaimButton.GetComponent<Button>().interactable = false;
    }
    /// <summary>
    /// Opens an external page and reports it to the server. The reply redraws the selected quest
    /// through OnFacebookRequestDone.
    /// </summary>
    public void OnFacebookClicked()
    {
        Application.OpenURL("https://www.facebook.com/examplegame/");
        ApiService.instance.Call("players/quests/facebook/like/update", null, OnFacebookRequestDone, true);
    }
	
	/// <summary>
	/// Merges the reply into StaticData and redraws the current quest, or shows an error dialog and
	/// stops.
	/// </summary>
	void OnFacebookRequestDone(string response)
    {
		Dictionary<string, object> questResponse = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		if (questResponse.ContainsKey("error"))
		{
            GuiManager.gui.ShowErrorDialogWindow(questResponse["error"].ToString(), null, "error_ok");
			return;
		}

        StaticData.ParseJsonData(questResponse, true);
        HeaderManager.instance.Populate(update: true);

        PopulateQuest(SelectedQuestId);
    }
	
	/// <summary>
	/// Handles claim replies for both normal and daily quests. The claim button is turned back on
	/// first, so it works again even after an error.
	/// </summary>
	void OnClaimRequestDone(string response)
    {

        ClaimButton.GetComponent<Button>().interactable = true;
		
		Dictionary<string, object> questResponse = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
        if (questResponse.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(questResponse["error"].ToString(), null, "error_ok");
            return;
        }

        StaticData.ParseJsonData(questResponse, true);
        HeaderManager.instance.Populate(update: true);
        
        // The claimed flag is set after the merge, so the merge does not overwrite it.
        if (questResponse.ContainsKey("quest_id"))
        {
            int id = int.Parse(questResponse["quest_id"].ToString());
            StaticData.Quests[id].is_reward_claimed = true;
        }

        // Outside the daily view the claimed quest is removed from StaticData.Quests. Daily quests
        // are kept in the dictionary.
        if(!dailyQuests.activeSelf && StaticData.Quests.ContainsKey(SelectedQuestId))
        {
            StaticData.Quests.Remove(SelectedQuestId);
        }

        if (WindowsSounds.instance != null)
        {
            WindowsSounds.instance.Play(WindowsSounds.instance.QuestClaim);
        }

        // Only normal categories get the rewards popup, built earlier by PopulateQuest.
        // CloseRewardsPopup then returns to the category list.
        if (SelectedCategory != 5)
        {
            rewardsPopupScaleScript.StartScaleIn();
            StartCoroutine(AnimateRewards());
            
            BottomBtnHolder.SetActive(false);
            ClaimButton.SetActive(false);
        }
    }

    /// <summary>
    /// After 0.15 s, each popup item scales in 0.06 s apart and its number rolls up to its value
    /// over 1 s. The item's text is parsed with float.Parse, so it must be a plain number.
    /// </summary>
    private IEnumerator AnimateRewards()
    {
        yield return new WaitForSeconds(0.15f);

        for (int i = 0; i < rewardsPopupLayout.childCount; i++)
        {
            yield return new WaitForSeconds(0.06f);
            var scaleScript = rewardsPopupLayout.GetChild(i).GetComponent<ScaleInScript>();
            scaleScript.StartScaleIn();

            float rewardValue = float.Parse(scaleScript.GetComponent<ResourceItem>().ResourceText.text);
            scaleScript.GetComponentInChildren<RollingNumberEffect>().UpdateNumber(rewardValue, 1f, string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// Plays the popup's scale-out and reloads the list behind it.
    /// </summary>
    public void CloseRewardsPopup()
    {
        // close popup
        rewardsPopupScaleScript.GetComponent<ScaleOutScript>().StartScaleOut();

        PopulateWindow();
    }
	
	/// <summary>
	/// Handles both skip and dismiss replies. On success the quest is removed from
	/// StaticData.Quests and the window returns to the category buttons, because ReloadCategory is
	/// cleared.
	/// </summary>
	void OnSkipRequestDone(string response)
    {
        DismissButton.GetComponent<Button>().interactable = true;
        SkipButton.GetComponent<Button>().interactable = true;
		
		Dictionary<string, object> questResponse = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		if (questResponse.ContainsKey("error"))
		{
            GuiManager.gui.ShowErrorDialogWindow(questResponse["error"].ToString(), null, "error_ok");
			return;
		}
        
        StaticData.ParseJsonData(questResponse, true);
        HeaderManager.instance.Populate(update: true);

        if (StaticData.Quests.ContainsKey(SelectedQuestId))
            StaticData.Quests.Remove(SelectedQuestId);

        ReloadCategory = false;
        PopulateWindow();
    }
    /// <summary>
    /// Time.deltaTime in FixedUpdate is the fixed step, so the timer runs in real seconds. The
    /// daily bar steps also follow that rate: with a 0.02 s step and fillSpeed 0.01, a bar fills
    /// 0.5 per second.
    /// </summary>
    void FixedUpdate()
    {
        if (CountDown > 0)
        {
            CountDown -= Time.deltaTime;
            imgTimer.fillAmount = Mathf.Clamp01 (CountDown / TotalTime);
            txtTimer.text = StaticData.SecToTime((int)Mathf.Round(CountDown));
        }
        else if(CountDown < 0)
        {
            CountDown = 0;
            imgTimer.fillAmount = 0;
            txtTimer.text = StaticData.SecToTime(0);
            if (!DismissButton.activeSelf)
            {
                DismissButton.SetActive(true);
                BottomBtnHolder.SetActive(true);
                TopBtnHolder.SetActive(false);
                txtTimer.color = Color.red;
            }
        }
        UpdateDailyQuestsBarFill();
    }
	
	/// <summary>
	/// Builds the daily view from every daily quest, sorted by id. Category 1 quests fill the
	/// economy row (items 0 to 3), category 3 quests fill the military row (items 4 to 7), and all
	/// other daily quests are chests. The view needs exactly four per row and three chests;
	/// otherwise it logs and returns with only part of the view set.
	/// </summary>
	public void PopulateDailyQuests()
    {
        txtTitle.text = Translations.Translate("daily_quests_title");
        fillSpeed = 0.01f;

        // Indexed by claimed count, so for example two claimed quests gives 0.5.
        if (overallProgressBarValues == null)
        {
            overallProgressBarValues = new float[5];
            overallProgressBarValues[0] = 0;
            overallProgressBarValues[1] = 0.25f;
            overallProgressBarValues[2] = 0.5f;
            overallProgressBarValues[3] = 0.74f;
            overallProgressBarValues[4] = 1f;
        }

        dailyQuests.SetActive(true);
        MainButtons.SetActive(false);        
        BackButton.SetActive(true);

        foreach (Transform i in rewardAnimationsParent)
        {
            i.gameObject.SetActive(false);
        }

        CurrentCategoryQuests = new List<Quest>();
        var militaryQuests = new List<Quest>();
        var economyQuests = new List<Quest>();
        var rewardQuests = new List<Quest>();

        foreach (Quest quest in StaticData.Quests.Values)
        {
            if (quest.is_daily)
                CurrentCategoryQuests.Add(quest);
        }

        // The sort places the lowest daily ids first. OnDailyQuestClaim and
        // OnDailyQuestClaimConfirm rely on this when they read CurrentCategoryQuests[id - 1] for
        // ids 1 to 3.
        CurrentCategoryQuests.Sort((Quest q1, Quest q2) => q1.quest_id.CompareTo(q2.quest_id));

        foreach (Quest quest in CurrentCategoryQuests)
        {
            if(quest.category == 1)
            {
                economyQuests.Add(quest);
            }
            else if (quest.category == 3)
            {
                militaryQuests.Add(quest);
            }
            else
            {
                rewardQuests.Add(quest);
            }
        }

        militaryQuests.Sort((Quest p1, Quest p2) => p1.quest_id.CompareTo(p2.quest_id));
        economyQuests.Sort((Quest p1, Quest p2) => p1.quest_id.CompareTo(p2.quest_id));
        rewardQuests.Sort((Quest p1, Quest p2) => p1.quest_id.CompareTo(p2.quest_id));

        if (militaryQuests.Count != 4 || economyQuests.Count != 4)
        {
            Debug.Log("something is wrong with daily quests");
            return;
        }

        for (int i = 0; i < 8; i++)
        {
            if(i < 4)
            {
                dailyQuestsItems[i].Populate(economyQuests[i], this);
            }
            else
            {
                dailyQuestsItems[i].Populate(militaryQuests[i - 4], this);
            }
        }

        if (rewardQuests.Count != 3)
        {
            Debug.Log("something is wrong with daily quests");
            return;
        }

        // Counts claimed quests, not merely completed ones, to set the economy bar target.
        int totalEocnomyCompleted = 0;

        for (int i = 0; i < economyQuests.Count; i++)
        {
            if (economyQuests[i].is_reward_claimed)
            {
                totalEocnomyCompleted++;
            }
        }
        
        // The highest chest id is the economy chest, matching quest 3 in
        // ClaimDailyQuestsAnimation. Child 0 with the animator shows while unclaimed, and child 1
        // once claimed. The label shows the gems of the first reward.
        Quest q = rewardQuests[2];
        economyRewardButton.interactable = true;
        if (!q.is_completed || !q.is_reward_claimed)
        {
            economyRewardButton.transform.GetChild(0).gameObject.SetActive(true);
            economyRewardButton.transform.GetChild(1).gameObject.SetActive(false);
            economyRewardButton.GetComponent<Animator>().enabled = true;
        }
        else
        {
            economyRewardButton.GetComponent<Animator>().enabled = false;
            economyRewardButton.transform.GetChild(0).gameObject.SetActive(false);
            economyRewardButton.transform.GetChild(1).gameObject.SetActive(true);
        }

        if(q.rewards != null && q.rewards.Count > 0)
        {
            economyDailyRewardText.text = StaticData.NumberFormat(q.rewards[0].Gems);
        }
        // Only the target is set here. The bar is not reset, so reopening the view grows it from
        // its current fill.
        currentEconomyFillBarDestination = overallProgressBarValues[totalEocnomyCompleted];
        economyDailyOverallBarProgress = totalEocnomyCompleted;

        if (q.is_completed)
        {
            GuiManager.gui.RemoveGrayscale(economyRewardButton.gameObject, true);
        }
        else
        {
            GuiManager.gui.SetToGrayscale(economyRewardButton.gameObject, true);
        }

        int totalMilitaryCompleted = 0;

        for (int i = 0; i < militaryQuests.Count; i++)
        {
            if (militaryQuests[i].is_reward_claimed)
            {
                totalMilitaryCompleted++;
            }
        }

        // The middle chest id is the military chest, quest 2 in the claim code.
        q = rewardQuests[1];
        militaryRewardButton.interactable = true;
        if (!q.is_completed || !q.is_reward_claimed)
        {
            militaryRewardButton.transform.GetChild(0).gameObject.SetActive(true);
            militaryRewardButton.transform.GetChild(1).gameObject.SetActive(false);
            militaryRewardButton.GetComponent<Animator>().enabled = true;
        }
        else
        {
            militaryRewardButton.GetComponent<Animator>().enabled = false;
            militaryRewardButton.transform.GetChild(0).gameObject.SetActive(false);
            militaryRewardButton.transform.GetChild(1).gameObject.SetActive(true);
        }

        if (q.rewards != null && q.rewards.Count > 0)
        {
            militaryDailyRewardText.text = StaticData.NumberFormat(q.rewards[0].Gems);
        }

        currentMilitaryFillBarDestination = overallProgressBarValues[totalMilitaryCompleted];
        militaryDailyOverallBarProgress = totalMilitaryCompleted;

        if (q.is_completed)
        {
            GuiManager.gui.RemoveGrayscale(militaryRewardButton.gameObject, true);
        }
        else
        {
            GuiManager.gui.SetToGrayscale(militaryRewardButton.gameObject, true);
        }

        // The lowest chest id is the overall chest, quest 1. Its child 1 marks it as claimed.
        q = rewardQuests[0];

        overallRewardButton.interactable = true;
        overallRewardButton.transform.GetChild(1).gameObject.SetActive(q.is_completed && q.is_reward_claimed);
        if (q.is_completed)
        {
            GuiManager.gui.RemoveGrayscale(overallRewardButton.gameObject, true);
        }
        else
        {
            GuiManager.gui.SetToGrayscale(overallRewardButton.gameObject, true);
        }
    }

    /// <summary>
    /// Ids 1 to 3 are chests; any other id is a single row quest and is claimed without checks. A
    /// chest that is not completed shows a message instead. A chest claim also collects the wealth
    /// and workers of the row quests it will auto-claim: quest 3 covers economy, quest 2 covers
    /// military, and quest 1 covers each row whose chest is still unclaimed. The same storage
    /// overflow dialog as OnActionClicked guards the claim.
    /// </summary>
    public void OnDailyQuestClaim(int questId)
    {
        SelectedQuestId = questId;
        if (questId <= 3 && !CurrentCategoryQuests[questId - 1].is_completed)
        {
            GuiManager.gui.ShowFadeOutText(Translations.Translate("daily_quests_not_completed"), 2f, 3f, 0f);
            return;
        }

        if (questId <= 3)
        {
            GameResources totalRewards = new GameResources();

            if (questId == 3)
            {
                CalculateTotalRewards(1, totalRewards);
            }
            else if (questId == 2)
            {
                CalculateTotalRewards(3, totalRewards);
            }
            else
            {
                if (!StaticData.Quests[3].is_reward_claimed)
                {
                    CalculateTotalRewards(1, totalRewards);
                }

                if (!StaticData.Quests[2].is_reward_claimed)
                {
                    CalculateTotalRewards(3, totalRewards);
                }
            }

            int wealthRemainder = StaticData.MyCastle.wealth + totalRewards.Wealth - StaticData.MyCastle.storage_wealth;
            int workersRemainder = StaticData.MyCastle.workers + totalRewards.Workers - StaticData.MyCastle.storage_workers;

            if (totalRewards.Wealth > 0 && wealthRemainder > 0 || totalRewards.Workers > 0 && workersRemainder > 0)
            {
                if (StaticData.MyCastle.wealth > StaticData.MyCastle.storage_wealth)
                {
                    wealthRemainder -= StaticData.MyCastle.wealth - StaticData.MyCastle.storage_wealth;
                }

                if (StaticData.MyCastle.workers > StaticData.MyCastle.storage_workers)
                {
                    workersRemainder -= StaticData.MyCastle.workers - StaticData.MyCastle.storage_workers;
                }

                GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("claim_reward_storage_overflow"), OnDailyQuestClaimConfirm, null, "confirm_ok", "confirm_cancel");
                GuiManager.gui.ConfirmDialogWindow.PopulateStorageOverflow(wealthRemainder, workersRemainder);
                return;
            }
        }

        OnDailyQuestClaimConfirm();
    }

    /// <summary>
    /// Adds only the first reward entry of each completed, unclaimed quest in the category, and
    /// only its positive Wealth and Workers. Each such quest must have at least one reward.
    /// </summary>
    private void CalculateTotalRewards(int category, GameResources totalRewards)
    {
        for(int i = 0; i < CurrentCategoryQuests.Count; ++i)
        {
            var quest = CurrentCategoryQuests[i];
            if(quest.category == category && quest.is_completed && !quest.is_reward_claimed)
            {
                GameResources reward = quest.rewards[0];

                if (reward.Wealth > 0)
                {
                    totalRewards.Wealth += reward.Wealth;
                }

                if (reward.Workers > 0)
                {
                    totalRewards.Workers += reward.Workers;
                }
            }
        }
    }

    /// <summary>
    /// Returns at once if the selected quest is already claimed. A row quest or chest 2 or 3 sends
    /// one claim. For chest 1 this method sends claims only for chests 2 and 3, each when it is
    /// completed and unclaimed; CurrentCategoryQuests[1] and [2] are those chests after the id
    /// sort.
    /// </summary>
    private void OnDailyQuestClaimConfirm()
    {
        if (CurrentCategoryQuests[SelectedQuestId - 1].is_reward_claimed)
            return;

        if (WindowsSounds.instance != null)
        {
            WindowsSounds.instance.Play(WindowsSounds.instance.QuestClaim);
        }

        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("quest_id", SelectedQuestId.ToString());

        if (SelectedQuestId != 1)
        {
            ApiService.instance.Call("players/quests/rewards/claim.json", p, OnClaimRequestDone, true);
            GuiManager.gui.ShowFadeOutText(Translations.Translate("daily_quests_claimed"), 2f, 2f, UnityEngine.Screen.height / 3.5f);
        }
         else
         {
            if(CurrentCategoryQuests[1].is_completed && !CurrentCategoryQuests[1].is_reward_claimed)
            {
                p["quest_id"] = "2";
                ApiService.instance.Call("players/quests/rewards/claim.json", p, OnClaimRequestDone, true);
            }

            if(CurrentCategoryQuests[2].is_completed && !CurrentCategoryQuests[2].is_reward_claimed)
            {
                p["quest_id"] = "3";
                ApiService.instance.Call("players/quests/rewards/claim.json", p, OnClaimRequestDone, true);
            }   
         }

        // Chest 1 with both bars full and still unclaimed goes straight to the rituals window.
        // Other chest claims run the claim animation behind the overlay. A row quest adds one to
        // its row's claimed count, which must stay within 0 to 4 to index
        // overallProgressBarValues.
        if (SelectedQuestId <= 3)
        {
            if (SelectedQuestId == 1 && economyOverallProgressBar.fillAmount == 1 && militaryOverallProgressBar.fillAmount == 1 && !CurrentCategoryQuests[SelectedQuestId -1].is_reward_claimed)
            {
                GuiManager.gui.ShowFadeOutText(Translations.Translate("daily_quests_claim"), 2.5f, 2f, UnityEngine.Screen.height / 3.5f);
                RitualsWindow.ritualType = 3;
                GuiManager.gui.OpenRitualsWindow();
            }
            else
            {
                dailyQuestsOverlayBtn.SetActive(true);
                dailyQuestsCoroutine = StartCoroutine(ClaimDailyQuestsAnimation(SelectedQuestId));
            }
        }
        else
        {
            fillSpeed = 0.01f;
            if (StaticData.Quests[SelectedQuestId].category == 1)
            {
                economyDailyOverallBarProgress += 1;
                currentEconomyFillBarDestination = overallProgressBarValues[economyDailyOverallBarProgress];
            }
            else
            {
                militaryDailyOverallBarProgress += 1;
                currentMilitaryFillBarDestination = overallProgressBarValues[militaryDailyOverallBarProgress];
            }
        }        
    }

    /// <summary>
    /// Bars only grow toward their targets and never shrink. A bar can pass its target by less than
    /// fillSpeed on the last step.
    /// </summary>
    private void UpdateDailyQuestsBarFill()
    {
        if (dailyQuests.activeSelf)
        {
            if (economyOverallProgressBar.fillAmount < currentEconomyFillBarDestination)
            {
                economyOverallProgressBar.fillAmount += fillSpeed;
            }

            if(militaryOverallProgressBar.fillAmount < currentMilitaryFillBarDestination)
            {
                militaryOverallProgressBar.fillAmount += fillSpeed;
            }
        }
    }

    /// <summary>
    /// Disables the chest buttons involved, then walks the two rows in step. Chest 2 skips the
    /// economy row, chest 3 skips the military row, and chest 1 does both. A row quest is
    /// auto-claimed only when it is completed, unclaimed, not already marked claimed and not in
    /// flight. Each step waits 0.4 s if it claimed anything. The claimed counts stop at 4.
    /// </summary>
    private IEnumerator ClaimDailyQuestsAnimation(int questId)
    {
        if(questId == 2)
        {
            militaryRewardButton.interactable = false;
        }
        else if(questId == 3)
        {
            economyRewardButton.interactable = false;
        }
        else
        {
            militaryRewardButton.interactable = false;
            economyRewardButton.interactable = false;
            overallRewardButton.interactable = false;
        }

        bool includeSectionRewards = questId == 1;

        DailyQuestItem questItem = null;
        for (int i = 0; i < 4; i++)
        {
            bool waitAnimation = false;
            questItem = dailyQuestsItems[i];
            if (questId != 2 && questItem.quest.is_completed && !questItem.quest.is_reward_claimed 
                && !questItem.claimedQuestGO.activeSelf && !questItem.animatedBackground.isFlying)
            {
                waitAnimation = true;
                questItem.autoClaimed = true;
                if(economyDailyOverallBarProgress < overallProgressBarValues.Length - 1)
                {
                    economyDailyOverallBarProgress += 1;
                    currentEconomyFillBarDestination = overallProgressBarValues[economyDailyOverallBarProgress];
                }
                
                questItem.OnClaimReward();
            }
            
            questItem = dailyQuestsItems[i + 4];
            if (questId != 3 && questItem.quest.is_completed && !questItem.quest.is_reward_claimed && !questItem.claimedQuestGO.activeSelf
                && !questItem.animatedBackground.isFlying)
            {
                waitAnimation = true;
                questItem.autoClaimed = true;
                if(militaryDailyOverallBarProgress < overallProgressBarValues.Length - 1)
                {
                    militaryDailyOverallBarProgress += 1;
                    currentMilitaryFillBarDestination = overallProgressBarValues[militaryDailyOverallBarProgress];
                }
                
                questItem.OnClaimReward();
            }

            if (waitAnimation)
            {
                yield return new WaitForSeconds(0.4f);
            }
        }

        // Chest 1 plays the animation of each section chest not yet claimed, waits 1.2 s if any
        // played, then opens the rituals window. A single chest plays its own animation and waits
        // 1 s.
        if (includeSectionRewards)
        {
            // Show animation for economy chest and military chest
            bool hasToWait = false;

            if(!StaticData.Quests[3].is_reward_claimed)
            {
                hasToWait = true;
                economyRewardButton.GetComponent<Animator>().enabled = true;
                economyRewardButton.GetComponent<Animator>().SetTrigger(RewardAnimationPlayHash);
            }

            if(!StaticData.Quests[2].is_reward_claimed)
            {
                hasToWait = true;
                militaryRewardButton.GetComponent<Animator>().enabled = true;
                militaryRewardButton.GetComponent<Animator>().SetTrigger(RewardAnimationPlayHash);
            }

            if (hasToWait)
            {
                yield return new WaitForSeconds(1.2f);
            }

            dailyQuestsOverlayBtn.SetActive(false);
            GuiManager.gui.ShowFadeOutText(Translations.Translate("daily_quests_claim"), 2.5f, 2f, UnityEngine.Screen.height / 3.5f);
            RitualsWindow.ritualType = 3;
            GuiManager.gui.OpenRitualsWindow();
        }
        else
        {
            if (questId == 2)
            {
                militaryRewardButton.GetComponent<Animator>().enabled = true;
                militaryRewardButton.GetComponent<Animator>().SetTrigger(RewardAnimationPlayHash);
            }
            else
            {
                economyRewardButton.GetComponent<Animator>().enabled = true;
                economyRewardButton.GetComponent<Animator>().SetTrigger(RewardAnimationPlayHash);
            }
            yield return new WaitForSeconds(1f);
            dailyQuestsOverlayBtn.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the overlay and jumps to the end of the running chest animation. Chest 3 resets the
    /// economy row, fills its bar and finishes its chest. Chest 2 does the same for the military
    /// row. Chest 1 opens the rituals window. For any other SelectedQuestId only the overlay is
    /// hidden.
    /// </summary>
    public void SkipDailyAnimations()
    {
        dailyQuestsOverlayBtn.SetActive(false);
        if (SelectedQuestId == 3)
        {
            StopCoroutine(dailyQuestsCoroutine);

            for (int i = 0; i < 4; i++)
            {
                var questItem = dailyQuestsItems[i];
                questItem.EndOfAnimation();
                questItem.rewardAnimator.SetTrigger(RewardAnimationExitHash);
                // Stops the flying backgrounds, returns them to their start positions and hides
                // them, so a later claim starts them from the start again.
                questItem.animatedBackground.isFlying = false;
                questItem.animatedBackground.transform.position = questItem.animatedBackground.startPos;
                questItem.animatedBackground.gameObject.SetActive(false);
            }

            economyOverallProgressBar.fillAmount = 1;
            economyRewardButton.GetComponent<Animator>().SetTrigger(RewardAnimationExitHash);
            economyRewardButton.GetComponent<SectionRewardAnimationEnd>().OnAnimationFinish();
        }
        else if (SelectedQuestId == 2)
        {
            StopCoroutine(dailyQuestsCoroutine);

            for (int i = 0; i < 4; i++)
            {
                var questItem = dailyQuestsItems[i + 4];
                questItem.EndOfAnimation();
                questItem.rewardAnimator.SetTrigger(RewardAnimationExitHash);
                questItem.animatedBackground.isFlying = false;
                questItem.animatedBackground.transform.position = questItem.animatedBackground.startPos;
                questItem.animatedBackground.gameObject.SetActive(false);
            }

            militaryOverallProgressBar.fillAmount = 1;
            militaryRewardButton.GetComponent<Animator>().SetTrigger(RewardAnimationExitHash);
            militaryRewardButton.GetComponent<SectionRewardAnimationEnd>().OnAnimationFinish();
        }
        else if (SelectedQuestId == 1)
        {
            StopCoroutine(dailyQuestsCoroutine);
            GuiManager.gui.ShowFadeOutText(Translations.Translate("daily_quests_claim"), 2.5f, 2f, UnityEngine.Screen.height / 3.5f);
            RitualsWindow.ritualType = 3;
            GuiManager.gui.OpenRitualsWindow();
        }
    }

    /// <summary>
    /// Restores the camera size set in OnOpenFinishedCallback before closing.
    /// </summary>
    public void CloseQuests()
    {
        CameraScript.instance.ReturnCameraSizeToOriginal();
        OnCloseClick();
    }

    /// <summary>
    /// Refreshes the header and footer menus, then refetches the quest list so StaticData stays
    /// current after the window closes.
    /// </summary>
    public override void OnCloseCallback()
    {
        HeaderManager.instance.PopulateNewMenus();
        FooterManager.instance.PopulateNewMenus();

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        ApiService.instance.Call("players/quests/list/normal.json", parameters, OnCloseWindowQuestResponse, false);
    }

    /// <summary>
    /// Merges the reply and refreshes the header only, since the window is closed. Errors still
    /// show a dialog.
    /// </summary>
    void OnCloseWindowQuestResponse(string response)
    {
        Dictionary<string, object> questResponse = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
        if (questResponse.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(questResponse["error"].ToString(), null, "error_ok");
            return;
        }

        StaticData.ParseJsonData(questResponse, true);
        HeaderManager.instance.Populate(update: true);
    }
}
