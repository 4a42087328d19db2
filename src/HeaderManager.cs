/*
 * Keeps the game's top header in step with the shared StaticData player and castle values.
 * Populate pushes ranking, culture, wealth, workers, gems and point counters into their
 * rolling-number and fill widgets, then refreshes the quest icon, the avatar and the
 * FooterManager. PopulateNewMenus and HideDefensePopulation show the social and ranking buttons
 * only once certain quest ids appear in PlayerPlayedQuests, and a newly shown button gets a
 * PulseEffect that its click handler destroys. ShowDefaultState, HideAll and the
 * defense-population pair switch whole header groups on and off. The wealth, workers and discovery
 * clicks send API calls whose replies are parsed into StaticData before the header is repopulated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MiniJSON;

public class HeaderManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened header; other code reaches the header through it.
    /// </summary>
    public static HeaderManager instance;

    public GameObject SocialMenu;
    public GameObject QuestMenu;
    public GameObject topRanking;
    public GameObject topCulture;
    public GameObject topWealth;
    public GameObject topWorkers;
    public GameObject topWorkersPlus;
    public GameObject topGems;
    public GameObject topPopulation;
    public GameObject HomeButton;
    public RollingNumberEffect txtPopulation;
    public RollingNumberEffect[] Ranking;
    public RollingNumberEffect[] Culture;
    public RollingNumberEffect[] Wealth;
    public RollingNumberEffect[] Workers;
    public RollingNumberEffect[] Gems;
    public DiscoveryPointsScript[] DiscoveryPoints;
    public HealingPointsScript[] HealingPoints;
    public Image[] WealthProgress;
    public Image[] WorkersProgress;
    public Image CultureGlow;
    public Image CultureHappy;
    public Image CultureSad;
    public Image CultureNeutral;
    public Text playerName;
    public PulseEffect btnQuestsClaim;
    /// <summary>
    /// Pulse components added by PopulateNewMenus when a button becomes visible. The click handlers
    /// destroy them and null the field, so the pulse stops after the first press.
    /// </summary>
    PulseEffect btnRankingPulse;
    PulseEffect btnSocialPulse;
    public Image btnQuestsNew;

    /// <summary>
    /// Link of the last avatar download started, so PopulatePlayerAvatar skips a link it has
    /// already requested.
    /// </summary>
    private string avatarLastUrl = string.Empty;
    public GameObject avatarHolder;
    public RawImage avatarImage;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Passing false keeps the first fill from playing the gem-purchase or quest-finish sounds.
        Populate(false);
        PopulateNewMenus();
    }

    /// <summary>
    /// Redraws every header value from StaticData. When update is true, as after a data change, the
    /// gem counter and quest icon may play sounds if values rise; Start passes false.
    /// </summary>
    public void Populate(bool update = true)
    {
        if(Ranking != null)
        {
            for (int i = 0; i < Ranking.Length; i++)
            {
                Ranking[i].UpdateNumber(StaticData.Player.overall_ranking_position, 1f, string.Empty, string.Empty);
            }
        }

        if (Culture != null)
        {
            // The culture shown is what remains, total minus used, so 300 total with 120 used
            // displays 180.
            int CultureTotal = StaticData.MyCastle.culture_total - StaticData.MyCastle.culture_used;
            for (int i = 0; i < Culture.Length; i++)
            {
                Culture[i].UpdateNumber(CultureTotal, 1f, string.Empty, string.Empty);
            }

            if (CultureGlow != null)
            {
                // Mood thresholds widen by 20 per age. Age 1 gives +50/-50 and age 3 gives
                // +90/-90, so a remaining culture of 100 at age 3 is happy and -60 at age 1 is
                // sad.
                var happyLimit = 50 + (StaticData.MyCastle.age_id - 1) * 20;
                var sadLimit = -50 - (StaticData.MyCastle.age_id - 1) * 20;
                // Exactly one face stays active. The glow is tinted green for happy or red for
                // sad, and it is hidden for neutral.
                if (CultureTotal >= happyLimit)
                {
                    CultureHappy.gameObject.SetActive(true);
                    CultureGlow.gameObject.SetActive(true);
                    CultureGlow.color = new Color(0.13f, 0.83f, 0.00f, 0.5176f);
                    CultureSad.gameObject.SetActive(false);
                    CultureNeutral.gameObject.SetActive(false);
                }
                else if (CultureTotal <= sadLimit)
                {
                    CultureSad.gameObject.SetActive(true);
                    CultureGlow.gameObject.SetActive(true);
                    CultureGlow.color = new Color(0.83f, 0.00f, 0.00f, 0.5176f);
                    CultureHappy.gameObject.SetActive(false);
                    CultureNeutral.gameObject.SetActive(false);
                }
                else
                {
                    CultureHappy.gameObject.SetActive(false);
                    CultureGlow.gameObject.SetActive(false);
                    CultureSad.gameObject.SetActive(false);
                    CultureNeutral.gameObject.SetActive(true);
                }
            }
        }

        if (playerName != null)
        {
            playerName.text = StaticData.Player.name;
        }

        for (int i = 0; i < Wealth.Length; i++)
        {
            Wealth[i].UpdateNumber(StaticData.MyCastle.wealth, 1f, string.Empty, string.Empty);
        }

        for (int i = 0; i < Workers.Length; i++)
        {
            Workers[i].UpdateNumber(StaticData.MyCastle.workers, 1f, string.Empty, string.Empty);
        }

        for (int i = 0; i < Gems.Length; i++)
        {
            // Only the first gem counter compares its displayed number with the new credits, and
            // only during an update while it is active in the hierarchy. A rise plays the purchase
            // sound before the counter rolls to the new value.
            if (i == 0 && update && Gems[i].gameObject.activeInHierarchy)
            {
                if (Gems[i].GetCurrentNumber() < StaticData.Player.credits && WindowsSounds.instance != null)
                    WindowsSounds.instance.Play(WindowsSounds.instance.GemsPurchase);
            }
            Gems[i].UpdateNumber(StaticData.Player.credits, 1f, string.Empty, string.Empty);
        }

        for (int i = 0; i < DiscoveryPoints.Length; i++)
        {
            DiscoveryPoints[i].Populate();
        }

        // A null or empty HealingPoints array skips the loop.
        if ((HealingPoints?.Length ?? 0) > 0)
        {
            for (int i = 0; i < HealingPoints.Length; i++)
            {
                HealingPoints[i].Populate();
            }
        }

        if (WealthProgress != null)
        {
            for (int i = 0; i < WealthProgress.Length; i++)
            {
                // Fill is the stored amount over capacity, clamped to 0..1. So 750 wealth with
                // 1000 storage fills 0.75, and 1200 with 1000 stays at 1.
                WealthProgress[i].fillAmount = Mathf.Clamp01((float)StaticData.MyCastle.wealth / (float)StaticData.MyCastle.storage_wealth);
            }
        }

        if (WorkersProgress != null)
        {
            for (int i = 0; i < WorkersProgress.Length; i++)
            {
                WorkersProgress[i].fillAmount = Mathf.Clamp01((float)StaticData.MyCastle.workers / (float)StaticData.MyCastle.storage_workers);
            }
        }

        // The quest icon, avatar and footer are refreshed after the counters on every Populate
        // call.
        PopulateQuestIcon(update);
        PopulatePlayerAvatar();
        FooterManager.instance.Populate();
    }

    /// <summary>
    /// Scans all quests to set the claim pulse and the new-quest badge. It does nothing when
    /// btnQuestsClaim is not assigned.
    /// </summary>
    public void PopulateQuestIcon(bool update = true)
    {
        if (btnQuestsClaim != null)
        {
            bool new_quests = false;
            bool claim_quests = false;
            foreach (Quest quest in StaticData.Quests.Values)
            {
                // Daily quests are ignored while daily_quests_locked holds a nonzero time later
                // than ServerTime.GetTime(). During the lock they light neither the claim pulse
                // nor the new badge.
                if(quest.is_daily
                    && StaticData.MyCastle.daily_quests_locked != 0
                    && StaticData.MyCastle.daily_quests_locked - ServerTime.GetTime() > 0)
                {
                    continue;
                }

                // Check for quests to claim
                if (!quest.is_reward_claimed && quest.is_completed)
                {
                    claim_quests = true;
                }


                // Check for new quests
                if (!quest.is_shown && !quest.is_completed)
                {
                    new_quests = true;
                }
            }

            // The sound plays only on the change from no claimable quests to some, because the
            // pulse's enabled state still holds the previous result at this point.
            if (!btnQuestsClaim.enabled && claim_quests && update && WindowsSounds.instance != null)
                WindowsSounds.instance.Play(WindowsSounds.instance.QuestFinish);

            btnQuestsClaim.enabled = claim_quests;
            btnQuestsNew.gameObject.SetActive(new_quests);
        }
    }

    public void PopulatePlayerAvatar()
    {
        // Downloads only when an avatar image is assigned and the link is non-empty and differs
        // from the last one requested.
        if (avatarImage != null && !string.IsNullOrEmpty(StaticData.Player.avatarLink) && avatarLastUrl != StaticData.Player.avatarLink) {
            ApiService.instance.DownloadTexture(StaticData.Player.avatarLink, PopulateAvatarImage);
            // The link is recorded as soon as the request starts, so further Populate calls before
            // the texture arrives do not request it again.
            avatarLastUrl = StaticData.Player.avatarLink;
        }
    }

    /// <summary>
    /// Download callback. The message is not used, and a null texture leaves the current picture in
    /// place.
    /// </summary>
    void PopulateAvatarImage(Texture2D tex, string message)
    {
        if (avatarImage != null && tex != null) {
            avatarImage.texture = tex;
        }
    }

    /// <summary>
    /// Shows the social button once quest 33 or 54 is in PlayerPlayedQuests and the ranking button
    /// once quest 59 is; otherwise it hides them.
    /// </summary>
    public void PopulateNewMenus()
    {
        if (SocialMenu != null)
        {
            if (StaticData.PlayerPlayedQuests.Contains(33) || StaticData.PlayerPlayedQuests.Contains(54))
            {
                // A PulseEffect is added only when the menu goes from inactive to active, so
                // repeated calls do not stack pulses on a menu that is already shown.
                if (!SocialMenu.activeSelf)
                {
                    SocialMenu.SetActive(true);
                    btnSocialPulse = SocialMenu.AddComponent<PulseEffect>();
                }
            }
            else
            {
                if (SocialMenu.activeSelf)
                {
                    SocialMenu.SetActive(false);
                }
            }
        }

        if (topRanking != null)
        {
            if (StaticData.PlayerPlayedQuests.Contains(59))
            {
                if (!topRanking.activeSelf)
                {
                    topRanking.SetActive(true);
                    btnRankingPulse = topRanking.AddComponent<PulseEffect>();
                }
            }
            else
            {
                if (topRanking.activeSelf)
                {
                    topRanking.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Turns on the normal header groups, including topWorkersPlus, and hides the population panel.
    /// The social and ranking buttons are left to PopulateNewMenus.
    /// </summary>
    public void ShowDefaultState()
    {
        if (QuestMenu != null)
        {
            QuestMenu.SetActive(true);
        }

        if (topCulture != null)
        {
            topCulture.SetActive(true);
        }

        if (topWealth != null)
        {
            topWealth.SetActive(true);
        }

        if (topWorkers != null)
        {
            topWorkers.SetActive(true);
        }

        if (topWorkersPlus != null)
        {
            topWorkersPlus.SetActive(true);
        }

        if (topGems != null)
        {
            topGems.SetActive(true);
        }

        if (topPopulation != null)
        {
            topPopulation.SetActive(false);
        }

        if (avatarHolder != null)
        {
            avatarHolder.SetActive(true);
        }

        if (HomeButton != null)
        {
            HomeButton.SetActive(true);
        }
    }

    /// <summary>
    /// Deactivates every header group listed here, including the social and ranking buttons, the
    /// avatar and the home button.
    /// </summary>
    public void HideAll()
    {
        if (SocialMenu != null)
        {
            SocialMenu.SetActive(false);
        }

        if (QuestMenu != null)
        {
            QuestMenu.SetActive(false);
        }

        if (topRanking != null)
        {
            topRanking.SetActive(false);
        }

        if (topCulture != null)
        {
            topCulture.SetActive(false);
        }

        if (topWealth != null)
        {
            topWealth.SetActive(false);
        }

        if (topWorkers != null)
        {
            topWorkers.SetActive(false);
        }

        if (topGems != null)
        {
            topGems.SetActive(false);
        }

        if (topPopulation != null)
        {
            topPopulation.SetActive(false);
        }

        if (avatarHolder != null)
        {
            avatarHolder.SetActive(false);
        }

        if (HomeButton != null)
        {
            HomeButton.SetActive(false);
        }
    }

    /// <summary>
    /// Swaps the resource counters for the defense population counter. These fields are used
    /// without null checks, so all of them must be assigned.
    /// </summary>
    public void ShowDefensePopulation()
    {
        SocialMenu.SetActive(false);
        topRanking.SetActive(false);
        topCulture.SetActive(false);
        topWealth.SetActive(false);
        topWorkers.SetActive(false);
        topGems.SetActive(false);

        // Shows the used army slots followed by "/" plus the limit, so 12 used of 40 reads as 12
        // followed by /40.
        txtPopulation.UpdateNumber(StaticData.MyCastle.defense_army_limit_used,
            1,
            "",
            "/" + StaticData.MyCastle.defense_army_limit.ToString());

        topPopulation.SetActive(true);
    }

    /// <summary>
    /// Restores the counters hidden by ShowDefensePopulation, reapplying the quest checks from
    /// PopulateNewMenus but adding no pulses. It does nothing unless the population panel is active
    /// or force is true.
    /// </summary>
    public void HideDefensePopulation(bool force = false)
    {
        if (topPopulation.activeSelf || force)
        {
            SocialMenu.SetActive(StaticData.PlayerPlayedQuests.Contains(33) || StaticData.PlayerPlayedQuests.Contains(54));
            topRanking.SetActive(StaticData.PlayerPlayedQuests.Contains(59));
            topCulture.SetActive(true);
            topWealth.SetActive(true);
            topWorkers.SetActive(true);
            topGems.SetActive(true);
            topPopulation.SetActive(false);
        }
    }

    /// <summary>
    /// Removes the attention pulse on the first press, then opens the ranking window.
    /// </summary>
    public void OnRankingClick()
    {
        if (btnRankingPulse != null)
        {
            Destroy(btnRankingPulse);
            btnRankingPulse = null;
        }
        GuiManager.gui.OpenWindow((int)StaticData.Windows.Ranking);
    }

    public void OnSocialClick()
    {
        if (btnSocialPulse != null)
        {
            Destroy(btnSocialPulse);
            btnSocialPulse = null;
        }

        // If the current window is a SocialInteractionWindow, GuiManager shows the social window
        // instead of opening the social menu window.
        if (GuiManager.gui.currentWindow as SocialInteractionWindow != null)
        {
            GuiManager.gui.ShowSocialWindow();
        }
        else
        {
            GuiManager.gui.OpenWindow((int)StaticData.Windows.SocialMenu);
        }
    }

    public void OnQuestsClick()
    {
        GuiManager.gui.OpenQuestsWindow();
    }

    public void OnWealthClick()
    {
        // Sends the hack/wealth.json call with no parameters, and OnHackRequestDone applies the
        // reply.
        ApiService.instance.Call("hack/wealth.json", null, OnHackRequestDone, true);
    }

    public void OnWorkersClick()
    {
        // Same flow as the wealth click, for the hack/workers.json endpoint.
        ApiService.instance.Call("hack/workers.json", null, OnHackRequestDone, true);
    }

    public void OnGemsClick()
    {
        GuiManager.gui.ShowGemsStore();
    }

    public void OnDiscoveryClick()
    {
        // Same flow, for the hack/discovery_points.json endpoint.
        ApiService.instance.Call("hack/discovery_points.json", null, OnHackRequestDone, true);
    }

    public void OnMyProfileClicked()
    {
        GuiManager.gui.ShowProfileWindow(StaticData.Player.id, false);
    }

    /// <summary>
    /// Shared callback for the wealth, workers and discovery calls. The JSON reply is deserialized
    /// into a dictionary and merged into StaticData, then Populate runs with update true, so a rise
    /// in gems can play the sound.
    /// </summary>
    void OnHackRequestDone(string response)
    {
        Dictionary<string, object> parsedResponse = Json.Deserialize(response) as Dictionary<string, object>;

        StaticData.ParseJsonData(parsedResponse, true);
        Populate();
    }
}
