/*
 * Fills one recycled row of a ranking scroller and routes clicks on it. Populate sets the
 * highlight, top-three frame, labels, avatar and guild banner from a RankingItem and stores the
 * owning RankingWindow. RefreshCellView repopulates from the window's rankingItems by dataIndex,
 * so Populate must have run once to set that window. Avatars are downloaded once and shared
 * through the window's avatars dictionary keyed by link. A click's horizontal position decides
 * whether it opens the player menu or a guild view.
 */
using UnityEngine.EventSystems;
using EnhancedUI.EnhancedScroller;
using EnhancedUI;
using UnityEngine.UI;
using UnityEngine;
using EnhancedUI.CustomEnhancedScroller;

public class UIRankItem : CustomEnhancedScrollerCellView, IPointerClickHandler
{
    public GameObject greenBackground;
    public GameObject blueBackground;

    public GameObject firstPlaceFrame;
    public GameObject secondPlaceFrame;
    public GameObject thirdPlaceFrame;

    public Text rankIndexlbl;

    public RawImage avatarImage;
    public Text playerNamelbl;

    public GameObject guildBannerParent;
    public Text guildNamelbl;

    public Text rankValuelbl;

    public RectTransform showProfileTooltipButton;
    public RectTransform previewGuildButton;

    private RankingWindow rankingWindowScript;
    private int playerId;

    private RankingItem item;
    public void Populate(RankingItem item, int rankIndex, RankingWindow rankingWindowScprit)
    {
        // Green marks the player's own row, blue every other row.
        if (item.playerId == StaticData.Player.id)
        {
            greenBackground.SetActive(true);
            blueBackground.SetActive(false);
        }
        else
        {
            greenBackground.SetActive(false);
            blueBackground.SetActive(true);
        }

        // Only ranks 1 to 3 show a frame; any other value, including 0, hides all three.
        if (rankIndex == 1)
        {
            firstPlaceFrame.SetActive(true);
            secondPlaceFrame.SetActive(false);
            thirdPlaceFrame.SetActive(false);
        }
        else if (rankIndex == 2)
        {
            firstPlaceFrame.SetActive(false);
            secondPlaceFrame.SetActive(true);
            thirdPlaceFrame.SetActive(false);
        }
        else if (rankIndex == 3)
        {
            firstPlaceFrame.SetActive(false);
            secondPlaceFrame.SetActive(false);
            thirdPlaceFrame.SetActive(true);
        }
        else
        {
            firstPlaceFrame.SetActive(false);
            secondPlaceFrame.SetActive(false);
            thirdPlaceFrame.SetActive(false);
        }

        this.item = item;
        // The label uses item.sortIndex, not rankIndex; from RefreshCellView the two are the same
        // value.
        rankIndexlbl.text = item.sortIndex.ToString();
        playerNamelbl.text = item.name;
        rankValuelbl.text = item.rankValue.ToString();
        playerId = item.playerId;
        
        this.rankingWindowScript = rankingWindowScprit;
        
        if (!rankingWindowScript.avatars.ContainsKey(item.playerAvatarLink))
        {
            string link = item.playerAvatarLink;
            // The link is captured so a late download is applied only if this recycled cell still
            // shows that link; otherwise another row's avatar would overwrite it.
            ApiService.instance.DownloadTexture(link, (avatarTx, error) =>
            {
                if (this.item.playerAvatarLink == link)
                {
                    AvatarCallback(avatarTx, error);
                }
            });
        }
        else
        {
            avatarImage.texture = rankingWindowScript.avatars[item.playerAvatarLink];
        }
        
        // Without a guild the banner and preview button are hidden and a translated fallback name
        // is shown.
        if (string.IsNullOrEmpty(item.guildName))
        {
            previewGuildButton.gameObject.SetActive(false);
            guildBannerParent.gameObject.SetActive(false);
            guildNamelbl.text = Translations.Translate("rankingwindow_no_kingdom");
        }
        else
        {
            guildNamelbl.text = item.guildName;
            // The banner is built only when form, symbol and color are all nonzero.
            if (item.flagForm != 0 && item.flagSybmol != 0 && item.flagColor != 0)
            {
                previewGuildButton.gameObject.SetActive(true);
                guildBannerParent.gameObject.SetActive(true);
                KingdomBannerManager.PopulateKingdomBanner(guildBannerParent, item.flagForm, item.flagSybmol,
                    item.flagColor);
            }
        }
    }
    
    private void AvatarCallback(Texture2D avatarTx, string error)
    {
        // A null texture leaves the image as it was.
        if (avatarTx != null)
        {
            if (avatarImage != null)
            {
                // Several rows with the same link can each finish a download; the check keeps Add
                // from throwing on a duplicate key.
                if (!rankingWindowScript.avatars.ContainsKey(item.playerAvatarLink))
                {
                    rankingWindowScript.avatars.Add(item.playerAvatarLink, avatarTx);
                }

                avatarImage.texture = avatarTx;
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks before the first Populate are ignored.
        if (rankingWindowScript == null)
        {
            return;
        }
        
        // The profile test runs first, so where the two spans overlap the player menu wins; the
        // guild branch also needs a guild name.
        if (IsInProfileHalfClicked(eventData.position))
        {
            int pivotPoint = 1;
            // Example: menu height 200 gives a threshold of 240, so a row at y 150 gets pivot -1
            // and the menu opens the other way.
            if (greenBackground.transform.position.y < rankingWindowScript.playerMenu.rect.height * 1.2f)
            {
                pivotPoint = -1;
            }
            
            rankingWindowScript.OnOpenPlayerMenu(new Vector2(eventData.position.x, greenBackground.transform.position.y), playerNamelbl.text, playerId, pivotPoint);
        }
        else if (!string.IsNullOrEmpty(item.guildName) && IsInKingdomHalfClicked(eventData.position))
        {
            // Guild navigation happens only when research id 57 is in the played list; otherwise
            // the click does nothing.
            if (StaticData.PlayerPlayedResearches.Contains(57))
            {
                RankingWindow currentWindowScript = GuiManager.gui.currentWindow as RankingWindow;
                // The return flags are set only when the current window is a RankingWindow.
                if (currentWindowScript != null)
                {
                    RankingWindow.dontResetWindow = true;
                    GuildWindowScript.windowNumItCameFrom = 4;
                }

                // The player's own guild opens the kingdoms window; any other guild is previewed
                // by id.
                if (StaticData.MyGuild != null && this.item.guildId == StaticData.MyGuild.id)
                {
                    GuiManager.gui.OpenKingdomsWindow();
                }
                else
                {
                    GuildWindowScript.PreviewGuild(this.item.guildId);
                }
            }
        }
    }

    private bool IsInProfileHalfClicked(Vector3 clickPos)
    {
        // Only the x coordinate is tested against the button's local rect, so a click anywhere in
        // that horizontal span counts, whatever its height.
        Vector3 normalizedPoint = showProfileTooltipButton.InverseTransformPoint(clickPos);
        Rect r = showProfileTooltipButton.rect;
        if (normalizedPoint.x >= r.xMin && normalizedPoint.x <= r.xMax)
        {
            return true;
        }

        return false;
    }

    private bool IsInKingdomHalfClicked(Vector3 clickPos)
    {
        // Same horizontal-only test, against the guild preview button.
        Vector3 normalizedPoint = previewGuildButton.InverseTransformPoint(clickPos);
        Rect r = previewGuildButton.rect;
        if (normalizedPoint.x >= r.xMin && normalizedPoint.x <= r.xMax)
        {
            return true;
        }

        return false;
    }

    public override void RefreshCellView()
    {
        // Needs rankingWindowScript set by an earlier Populate; rank frames follow the item's
        // sortIndex.
        RankingItem item = rankingWindowScript.scrollManager.rankingItems[this.dataIndex];
        Populate(item, item.sortIndex, rankingWindowScript);
    }
}
