/*
 * Social window with a main screen of category buttons and a horizontal scroller listing players.
 * OnCategoryClicked builds socialItems from local neighbor data for category 0, or requests
 * guildmates (1) or friends (2) from the server. The response callbacks also fill
 * socialInteractionWindow.socialNeighbours before EnableScroller passes the list to scrollManager.
 * OnBackClicked and OnCloseCallback empty both lists through ResetScroller. Each time the main
 * screen shows, its buttons scale in one after another through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class SocialWindowScript : WindowScript
{
    
    public RectTransform scrollerContent;
    public ScrollRect scroller;
    public Text title;
    public GameObject mainScreen;
    public GameObject backButton;
    public GameObject socialItemPrefab;
    [HideInInspector]
    private List<SocialItem> socialItems;

    /// <summary>
    /// Copied into every SocialItem as itemCategory. It is set before the async requests start, so
    /// their callbacks tag items with the category that was clicked.
    /// </summary>
    private int currentCategory;
    public GameObject noFriendsScreen;
    public GameObject facebookButton;

    public GameObject oneMemberText;

    public SocialInteractionWindow socialInteractionWindow;

    public override void OnCloseCallback()
    {
        ResetScroller();
    }

    public SocialScrollManager scrollManager;
    //assigned from editor
    public ScaleInScript[] scaleInScripts;

    public override void PopulateWindow()
    {
        // Every populate returns to the main screen with the scroller hidden, whatever screen was
        // open when the window last closed.
        if (!mainScreen.activeSelf)
        {
            mainScreen.SetActive(true);
            
        }

        if (scroller.gameObject.activeSelf)
        {
            scroller.gameObject.SetActive(false);
        }

        title.text = Translations.Translate("socialwindow_title_main");

        noFriendsScreen.SetActive(false);
        oneMemberText.SetActive(false);

        StartCoroutine(ScaleInButtons());
        
        // The Facebook button is hidden only when the key exists and equals 1. A missing key or
        // any other value shows it.
        if (PlayerPrefs.HasKey("facebook_logged") && PlayerPrefs.GetInt("facebook_logged") == 1)
        {
            facebookButton.SetActive(false);
        }
        else
        {
            facebookButton.SetActive(true);
        }
    }

    /// <summary>
    /// With four scale-in scripts, the last one starts about 0.24 s after the end of the first
    /// frame, since each waits 0.06 s.
    /// </summary>
    IEnumerator ScaleInButtons()
    {
        SetMainButtonsZeroScale();
                // Waiting one frame lets the zero scale take effect on screen before any button
                // begins to grow.
                yield return new WaitForEndOfFrame();
                for (int i = 0; i < scaleInScripts.Length; i++)
                {
                    yield return new WaitForSeconds(0.06f);
                    scaleInScripts[i].StartScaleIn();
                }
    }

    private void SetMainButtonsZeroScale()
    {
        for (int i = 0; i < scaleInScripts.Length; i++)
        {
            scaleInScripts[i].transform.localScale = Vector3.zero;
        }
    }

    public void OnBackClicked()
    {
        mainScreen.SetActive(true);
        scroller.gameObject.SetActive(false);
        backButton.SetActive(false);
        noFriendsScreen.SetActive(false);
        oneMemberText.SetActive(false);
        ResetScroller();
        // Stops leftover scroll inertia so the list does not keep drifting after it is hidden and
        // cleared.
        scroller.StopMovement();
        title.text = Translations.Translate("socialwindow_title_main");
        StartCoroutine(ScaleInButtons());
    }
    
    /// <summary>
    /// Category 0 fills the scroller right away. Categories 1 and 2 show the scroller and back
    /// button at once but fill them only when the server replies.
    /// </summary>
    public void OnCategoryClicked(int category)
    {
        mainScreen.SetActive(false);
        scroller.gameObject.SetActive(true);
        backButton.SetActive(true);
        oneMemberText.SetActive(false);
        currentCategory = category;
        switch (category)
        {
            //Neighbours
            case 0:
                title.text = Translations.Translate("socialwindow_title_neighbours");
                socialItems = new List<SocialItem>(StaticData.Neighbors.Values.Count);
                foreach (Neighbor n in StaticData.Neighbors.Values)
                {
                    var si = new SocialItem()
                    {
                        itemCategory = currentCategory,
                        playerAvatarURL = n.avatarLink,
                        playerId = n.id,
                        playerName = n.user,
                        age = n.age,
                        nextActionCooldown = n.nextAction,
                        lockedUntil = n.lockedUntil
                    };
                    socialItems.Add(si);
                }

                EnableScroller();
                break;
            //Guildmates
            case 1:

                // A player with no guild is sent to the kingdoms window, although the scroller and
                // back button have already been switched on above.
                if (StaticData.MyGuild != null)
                {
                    // Emptied before the request so the callback rebuilds the lookup only from
                    // this guild's members.
                    socialInteractionWindow.socialNeighbours.Clear();
                    title.text = Translations.Translate("socialwindow_title_guildmates");
                    ApiService.instance.Call(
                        string.Format("guilds/guild_members/{0}.json", StaticData.MyGuild.id),
                        null,
                        OnMembersRequestedCallback,
                        false);
                }
                else
                {
                    GuiManager.gui.OpenKingdomsWindow();
                }

                break;
            //FB Friends
            case 2:
                socialInteractionWindow.socialNeighbours.Clear();
                title.text = Translations.Translate("socialwindow_title_friends");
            
                 // Only the first page of the friends ranking is requested.
                 var request = new Dictionary<string, string>();
                 request.Add("page", "1");
                 
                 ApiService.instance.Call("players_ranking/friends_ranking.json", request, OnFriendsReceived, false);
                break;
            default:
                break;
        }


    }

    /// <summary>
    /// Returns early on an "error" key or on a missing or empty ranking list. A list with exactly
    /// one entry shows the no-friends screen instead of the scroller.
    /// </summary>
    private void OnFriendsReceived(string response)
    {
        var results = Json.Deserialize(response) as Dictionary<string, object>;
                    
        if (results.ContainsKey("error"))
        {
            Debug.Log("Error on receiving capaign data" + results["error"].ToString());
            return;
        }
                    
        // get Ranking Data
        if (results.ContainsKey("players_ranking"))
        {
            var rankingData = results["players_ranking"] as List<object>;
            
            if (rankingData == null || rankingData.Count < 1)
            {
                Debug.Log("Unable to cast ranking data list");
                return;
            }
            if (rankingData.Count == 1)
            {
                noFriendsScreen.SetActive(true);
                return;
            }
            socialItems = new List<SocialItem>(rankingData.Count);
            for (int i = 0; i < rankingData.Count; i++)
            {
                var playerDict = rankingData[i] as Dictionary<string, object>;
                
                // int.Parse throws if the id is not numeric, which stops the rest of the list.
                int id = int.Parse(playerDict["id"].ToString());
                var si = new SocialItem()
                {
                    itemCategory = currentCategory,
                    playerAvatarURL = playerDict["avatar"].ToString(),
                    playerId = id,
                    playerName = playerDict["user"].ToString(),
                    age = int.Parse(playerDict["age"].ToString())
                };
                
                // The player's own entry is built but skipped, so it reaches neither the lookup
                // nor the list.
                if (si.playerId == StaticData.Player.id) //don't add yourself to the list of friends to be displayed
                {
                    continue;
                }

                // Checking first means a repeated id leaves the first entry in the lookup and does
                // not fail, while the list still gets the duplicate.
                if (!socialInteractionWindow.socialNeighbours.ContainsKey(id))
                {
                    socialInteractionWindow.socialNeighbours.Add(id, si);
                }
                
                socialItems.Add(si);
                
            }
            
            // Resets the scroll to its left edge so a new list starts at the first entry.
            scroller.horizontalNormalizedPosition = 0f;
            EnableScroller();
        }
    }

    /// <summary>
    /// Expects a JSON array of members. A single member shows only the one-member text, and no list
    /// is built.
    /// </summary>
    public void OnMembersRequestedCallback(string response)
    {
        List<object> r = Json.Deserialize(response) as List<object>;
        if (r.Count == 1)
        {
            oneMemberText.SetActive(true);
        }
        else
        {
            // found members for this guild 
            socialItems = new List<SocialItem>(r.Count);
            for (int i = 0; i < r.Count; i++)
            {
                var guildmate = new PlayerInfo();
                Dictionary<string, object> gmInfo = r[i] as Dictionary<string, object>;
                // ParsePlayerInfo fills the new PlayerInfo from the raw member dictionary, and the
                // item is then built from those parsed fields.
                StaticData.ParsePlayerInfo(gmInfo, guildmate);
                var si = new SocialItem()
                {
                    itemCategory = currentCategory,
                    playerAvatarURL = guildmate.avatarLink,
                    playerId = guildmate.id,
                    playerName = guildmate.name,
                    age = guildmate.ageId,
                    nextActionCooldown = guildmate.nextAction
                };

                // The sub-region id is optional and stays at its default when the key is absent.
                if (gmInfo.ContainsKey("sos_sub_region_id"))
                {
                    si.sosSubRegionId = int.Parse(gmInfo["sos_sub_region_id"].ToString());
                }

                // Other members are listed. The player's own entry is not shown, but it is used to
                // bring StaticData.Player.guildRank up to date.
                if (guildmate.id != StaticData.Player.id)
                {
                    if (!socialInteractionWindow.socialNeighbours.ContainsKey(guildmate.id))
                    {
                        socialInteractionWindow.socialNeighbours.Add(guildmate.id, si);
                    }

                    socialItems.Add(si);
                }

                else
                {
                    if (guildmate.guildRank != StaticData.Player.guildRank)
                    {
                        StaticData.Player.guildRank = guildmate.guildRank;
                    }
                }

            }

            scroller.horizontalNormalizedPosition = 0f;
            EnableScroller();
        }
    }

    /// <summary>
    /// scrollManager receives the same list object, not a copy, so later changes such as
    /// RemoveFriend are seen by both.
    /// </summary>
    private void EnableScroller()
    {
        scrollManager.enabled = true;
        scrollManager.socialItems = socialItems;
        scrollManager.PopulateScroll();
    }

    /// <summary>
    /// Clearing scrollManager.socialItems after EnableScroller empties the shared list. The local
    /// reference is then set to null so the next category builds a fresh one.
    /// </summary>
    private void ResetScroller()
    {
        scrollManager.ClearScroller();
        scrollManager.socialItems.Clear();
        if (socialItems != null)
        {
            socialItems.Clear();
            socialItems = null;
        }

        scrollManager.enabled = false;
    }

    /// <summary>
    /// Removes the entry from the shared list and rebuilds the scroll from it.
    /// </summary>
    public void RemoveFriend(SocialItem item)
    {
        socialItems.Remove(item);
        EnableScroller();
    }
    
    /// <summary>
    /// When this is the active window, GuiManager closes it. Otherwise it is closed directly and
    /// OnCloseCallback is run by hand, so the scroller is still reset.
    /// </summary>
    public void Close()
    {
        if (GuiManager.gui.currentWindow == this)
            GuiManager.gui.CloseActiveWindow(false);
        else
        {
            GuiManager.gui.blackOverlay.SetActive(false);
            CloseWindow();
            OnCloseCallback();
        }
    }
}
