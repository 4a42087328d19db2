using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Text;
using System.Collections.Generic;
using System.Linq;

public class RankingWindow : WindowScript
{
    public const int ItemsPerPage = 60;
    public static bool dontResetWindow;
    public GameObject mainScreenParent;
    public GameObject rankingParent;
    public GameObject loadingImage;
    public GameObject playerMenuContainer;
    public RectTransform playerMenu;
    public Text playerMenuNamelbl;
    public Text title;
    public GameObject noFriendsWindow;
    public GameObject facebookButton;
    public GameObject noResultsText;
    public ScrollRect scroller;
    public GameObject rankingFooter;
    public GameObject myRankingButton;
    public Text findMeText;
    public RectTransform playerItemPrefab;
    public RectTransform guildItemPrefab;
    public Button globalSearchButton;
    public Button localSearchButton;
    public InputField searchField;
    public Text overallRankingText;
    public GameObject overallRankingArrowUp;
    public GameObject overallRankingArrowDown;
    public Text militaryRankingText;
    public GameObject militaryRankingArrowUp;
    public GameObject militaryRankingArrowDown;
    public Text economicRankingText;
    public GameObject economicRankingArrowUp;
    public GameObject economicRankingArrowDown;
    public Text guildRankingText;
    public GameObject guildRankingArrowUp;
    public GameObject guildRankingArrowDown;
    public Text friendRankingText;
    public GameObject friendRankingArrowUp;
    public GameObject friendRankingArrowDown;
    public RankingScrollManager scrollManager;
    public Dictionary<string, Texture2D> avatars;
    [HideInInspector]
    public bool shouldJumpToIndex = false;

    public ScaleInScript[] scaleInScripts;

    public GameObject advanceSearchButton;
    public GameObject advancedSearchArea;
    public GameObject advancedSearchArrowUp;
    public GameObject advanceSearchArrowDown;
    public Text acceptMembersToggleText;
    public Toggle acceptMembersToggle;

    public Text currentValueMinKingdomMembersCount;
    public Text currentValueMaxKingdomMembersCount;
    public Text minSliderMaxValue;
    public Text maxSliderMinValue;
    public Slider minMembersCountSlider;
    public Slider maxMembersCountSlider;

    public Image searchEraImage;
    public RawImage searchGuildCountryFlagChoosed;
    public GameObject searchNormalButton;

    public GameObject locationRowPrefab;
    public RectTransform chooseLocationParent;
    public GameObject chooseLocationWindow;
    public RawImage internationalCountryImage;

    public ScrollerSnap scrollerSnap;

    private RectTransform scrollerRect;
    private List<Guild> guilds = new List<Guild>();
    private List<RankingItem> rankingItems;
    private float rankingScrollerSmallSize = 0.595f;
    private float showPlayerMenuStep = 0.15f;
    private Vector3 canvasScale;
    private int clickedPlayerId;
    private string clickedPlayerName;
    private int playerMenuScaleFactor = 1;
    private int currentCategory;
    private bool foundSearchedEntry = true;
    private bool isMyRankingClicked;
    private int myRankingIndex = -1;

    private Country searchGuildCountryChoosed;
    private bool searchGuildAcceptMembers = true;
    private int searchMembersCountMin = 10000;
    private int searchMembersCountMax = 100000;
    private int searchEra = 1;

    private bool isUsingAdvancedsSearch = false;
    private int lastChoosedEra = 0;
    private int currentEraChoosed = 0;

    private bool isLocal = false;

    public override void PopulateWindow()
    {
        if (!dontResetWindow)
        {
            isLocal = false;
            canvasScale = GetComponentInParent<Canvas>().transform.localScale;
            mainScreenParent.SetActive(true);
            if (scrollerRect == null)
            {
                scrollerRect = scroller.GetComponent<RectTransform>();
            }
            OnBackClicked();
            scrollManager.loadNextPageAction = LoadNextPageAction;
            scrollManager.loadPreviousPageAction = LoadPreviousPageAction;
            avatars = new Dictionary<string, Texture2D>();

            advancedSearchArea.SetActive(false);

            scrollerSnap.CallbackMethod = OnEraChoosed;
            scrollerSnap.SetScreen(1);
        }

        dontResetWindow = false;

        PopulateRankingFooter();

        if (PlayerPrefs.HasKey("facebook_logged") && PlayerPrefs.GetInt("facebook_logged") == 1)
        {
            facebookButton.SetActive(false);
        }
        else
        {
            facebookButton.SetActive(true);
        }
    }

    public override void OnOpenFinishedCallback()
    {
        scroller.enabled = true;
    }

    IEnumerator ScaleInButtons()
    {
        for (int i = 0; i < scaleInScripts.Length; ++i)
        {
            scaleInScripts[i].isRunning = false;
            scaleInScripts[i].transform.localScale = Vector3.zero;
        }
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < scaleInScripts.Length; ++i)
        {
            yield return new WaitForSeconds(0.06f);
            scaleInScripts[i].StartScaleIn();
        }
    }

    private void PopulateRankingFooter()
    {
        if (PlayerPrefs.HasKey("Player_ID"))
        {
            if (PlayerPrefs.GetInt("Player_ID") != StaticData.Player.id)
            {
                PlayerPrefs.DeleteKey("OverallRanking");
                PlayerPrefs.DeleteKey("MilitaryRanking");
                PlayerPrefs.DeleteKey("EconomicRanking");
            }
        }
        else
        {
            PlayerPrefs.SetInt("Player_ID", StaticData.Player.id);
        }

        overallRankingText.text = FormatRankingPosition(StaticData.Player.overall_ranking_position);
        if (!PlayerPrefs.HasKey("OverallRanking"))
        {
            PlayerPrefs.SetInt("OverallRanking", StaticData.Player.overall_ranking_position);
            overallRankingArrowUp.SetActive(false);
            overallRankingArrowDown.SetActive(false);
        }
        else
        {
            int oldRank = PlayerPrefs.GetInt("OverallRanking");
            overallRankingArrowUp.SetActive(oldRank > StaticData.Player.overall_ranking_position);
            overallRankingArrowDown.SetActive(oldRank < StaticData.Player.overall_ranking_position);
        }

        militaryRankingText.text = FormatRankingPosition(StaticData.Player.military_ranking_position);
        if (!PlayerPrefs.HasKey("MilitaryRanking"))
        {
            PlayerPrefs.SetInt("MilitaryRanking", StaticData.Player.military_ranking_position);
            militaryRankingArrowUp.SetActive(false);
            militaryRankingArrowDown.SetActive(false);
        }
        else
        {
            int oldRank = PlayerPrefs.GetInt("MilitaryRanking");
            militaryRankingArrowUp.SetActive(oldRank > StaticData.Player.military_ranking_position);
            militaryRankingArrowDown.SetActive(oldRank < StaticData.Player.military_ranking_position);
        }

        economicRankingText.text = FormatRankingPosition(StaticData.Player.economy_ranking_position);
        if (!PlayerPrefs.HasKey("EconomicRanking"))
        {
            PlayerPrefs.SetInt("EconomicRanking", StaticData.Player.economy_ranking_position);
            economicRankingArrowUp.SetActive(false);
            economicRankingArrowDown.SetActive(false);
        }
        else
        {
            int oldRank = PlayerPrefs.GetInt("EconomicRanking");
            economicRankingArrowUp.SetActive(oldRank > StaticData.Player.economy_ranking_position);
            economicRankingArrowDown.SetActive(oldRank < StaticData.Player.economy_ranking_position);
        }

        if (StaticData.MyGuild != null)
        {
            GuiManager.gui.RemoveGrayscale(guildRankingArrowUp.transform.parent.gameObject);

            guildRankingText.text = FormatRankingPosition(StaticData.Player.my_guild_ranking_position);
            if (!PlayerPrefs.HasKey("GuildRanking"))
            {
                PlayerPrefs.SetInt("GuildRanking", StaticData.Player.my_guild_ranking_position);
                guildRankingArrowUp.SetActive(false);
                guildRankingArrowDown.SetActive(false);
            }
            else
            {
                int oldRank = PlayerPrefs.GetInt("GuildRanking");
                guildRankingArrowUp.SetActive(oldRank > StaticData.Player.my_guild_ranking_position);
                guildRankingArrowDown.SetActive(oldRank < StaticData.Player.my_guild_ranking_position);
            }
        }
        else
        {
            guildRankingText.transform.parent.gameObject.SetActive(false);
        }

        if (StaticData.Player.friends_ranking_position == 0)
        {
            friendRankingText.text = "N/A";
            GuiManager.gui.SetToGrayscale(friendRankingArrowUp.transform.parent.gameObject);
        }
        else
        {
            friendRankingText.text = FormatRankingPosition(StaticData.Player.friends_ranking_position);
            if (!PlayerPrefs.HasKey("FriendsRanking"))
            {
                PlayerPrefs.SetInt("FriendsRanking", StaticData.Player.friends_ranking_position);
                friendRankingArrowUp.SetActive(false);
                friendRankingArrowDown.SetActive(false);
            }
            else
            {
                int oldRank = PlayerPrefs.GetInt("FriendsRanking");
                friendRankingArrowUp.SetActive(oldRank > StaticData.Player.friends_ranking_position);
                friendRankingArrowDown.SetActive(oldRank < StaticData.Player.friends_ranking_position);
            }
        }
    }

    public static string FormatRankingPosition(int position)
    {
        if (position > 100000)
        {
            return "100k+";
        }
        else if (position > 1000)
        {
            return "1k+";
        }
        return position.ToString();
    }

    #region SCROLLER

    public void OnCategoryClicked(int category)
    {
        mainScreenParent.SetActive(false);
        rankingParent.SetActive(true);
        rankingFooter.SetActive(true);

        searchNormalButton.SetActive(true);

        loadingImage.SetActive(true);
        noResultsText.SetActive(false);

        searchField.text = string.Empty;

        currentCategory = category;

        float newHeight = (Screen.height * rankingScrollerSmallSize) / canvasScale.y;

        ResetScroller();
        RequestRanking(category, scrollManager.currentPage);

        scrollManager.isNormalRanking = true;

        myRankingButton.SetActive(true);

        advanceSearchButton.SetActive(false);

        globalSearchButton.gameObject.SetActive(true);
        localSearchButton.gameObject.SetActive(true);


        switch (category)
        {
            case 0:
                scrollManager.cellPrefab = playerItemPrefab;
                title.text = Translations.Translate("rankingwindow_title_general");
                findMeText.text = Translations.Translate("rankingwindow_myranking");
                break;
            case 1:
                scrollManager.cellPrefab = playerItemPrefab;
                title.text = Translations.Translate("rankingwindow_title_military");
                findMeText.text = Translations.Translate("rankingwindow_myranking");
                break;
            case 2:
                scrollManager.cellPrefab = playerItemPrefab;
                title.text = Translations.Translate("rankingwindow_title_economic");
                findMeText.text = Translations.Translate("rankingwindow_myranking");
                break;
            case 3:
                scrollManager.isNormalRanking = false;
                scrollManager.cellPrefab = guildItemPrefab;
                title.text = Translations.Translate("rankingwindow_title_guilds");
                findMeText.text = Translations.Translate("rankingwindow_myguild");

                if (StaticData.MyGuild != null)
                {
                    myRankingButton.gameObject.SetActive(true);
                    advanceSearchButton.SetActive(false);
                }
                else
                {
                    myRankingButton.gameObject.SetActive(false);
                    advanceSearchButton.SetActive(true);
                }
                break;
            case 4:
                scrollManager.cellPrefab = playerItemPrefab;
                title.text = Translations.Translate("rankingwindow_title_friends");
                findMeText.text = Translations.Translate("rankingwindow_myranking");

                if (!StaticData.Player.hasFriends)
                {
                    noFriendsWindow.SetActive(true);
                    rankingFooter.SetActive(false);
                }
                break;
            case 5:
                title.text = Translations.Translate("rankingwindow_title_tournament");
                findMeText.text = Translations.Translate("rankingwindow_myranking");
                break;
            default:
                break;
        }

        scrollerRect.offsetMin = new Vector2(0, -1 * newHeight);
    }

    void RequestRanking(int category, int page)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("page", page.ToString());
        searchField.text = searchField.text.Trim();

        if (searchField.text != string.Empty)
        {
            Debug.Log("ranking request search");
            parameters.Add("username", searchField.text);
        }

        switch (category)
        {
            case 0:
                parameters.Add("local", isLocal.ToString().ToLower());
                ApiService.instance.Call("players_ranking/overall_ranking.json", parameters, OnRankingReceived);
                break;
            case 1:
                parameters.Add("local", isLocal.ToString().ToLower());
                ApiService.instance.Call("players_ranking/military_ranking.json", parameters, OnRankingReceived);
                break;
            case 2:
                parameters.Add("local", isLocal.ToString().ToLower());
                ApiService.instance.Call("players_ranking/economy_ranking.json", parameters, OnRankingReceived);
                break;
            case 3:
                RequestGuilds(searchField.text, page);
                break;
            case 4:
                ApiService.instance.Call("players_ranking/friends_ranking.json", parameters, OnRankingReceived);
                break;
            case 5:
                break;
            default:
                break;
        }
    }

    void RequestGuilds(string nameSearch, int page = 1)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("search", nameSearch);
        parameters.Add("page", page.ToString());
        ApiService.instance.Call("guilds.json", parameters, RequestGuildsCallback);
    }

    void RequestGuildsCallback(string response)
    {
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
        if (data.ContainsKey("total_pages"))
        {
            int.TryParse(data["total_pages"].ToString(), out scrollManager.totalPages);
        }
        if (data.ContainsKey("guilds"))
        {
            List<object> guildList = data["guilds"] as List<object>;
            if (guildList == null || guildList.Count < 1)
            {
                loadingImage.SetActive(false);
                noResultsText.SetActive(true);

                return;
            }
            for (int i = 0; i < guildList.Count; ++i)
            {
                Dictionary<string, object> item = guildList[i] as Dictionary<string, object>;
                Guild guild = StaticData.parseGuildData(item);
                if (item.ContainsKey("sort_order"))
                {
                    guild.sortIndex = int.Parse(item["sort_order"].ToString());
                    guild.sortIndex += ItemsPerPage * (scrollManager.currentPage - 1);
                }
                if (!guilds.Contains(guild))
                {
                    guilds.Add(guild);
                }

                if (StaticData.MyGuild != null && guild.id == StaticData.MyGuild.id)
                {
                    myRankingIndex = guild.sortIndex - 1;
                    if (isMyRankingClicked)
                    {
                        foundSearchedEntry = true;
                    }
                }
            }

            if (!foundSearchedEntry)
            {
                if (scrollManager.currentPage < scrollManager.totalPages)
                {
                    scrollManager.loadedPages[scrollManager.currentPage - 1] = true;
                    scrollManager.currentPage++;
                    RequestGuilds(searchField.text, scrollManager.currentPage);
                }
            }
            else
            {
                guilds.Sort(delegate(Guild a, Guild b)
                {
                    int result = a.rankPosition.CompareTo(b.rankPosition);
                    if (result != 0)
                    {
                        return result;
                    }
                    return a.sortIndex.CompareTo(b.sortIndex);
                });
                scrollManager.enabled = true;
                scrollManager.guilds = guilds;
                scrollManager.PopulateScroll();
                if (isMyRankingClicked)
                {
                    if (myRankingIndex > guilds.Count)
                    {
                        int index = GetGuildIndex(guilds, myRankingIndex);
                        scrollManager.JumpToPosition(index + 1);
                    }
                    else
                    {
                        scrollManager.JumpToPosition(myRankingIndex);
                    }
                    isMyRankingClicked = false;
                }
                else if (shouldJumpToIndex)
                {
                    int targetIndex = 1;
                    int sortIndex = 0;

                    if (guilds[0].sortIndex > 1)
                    {
                        targetIndex = guilds[0].sortIndex + RankingWindow.ItemsPerPage;
                        sortIndex = GetGuildIndex(guilds, targetIndex);
                    }
                    else
                    {
                        sortIndex = guilds[RankingWindow.ItemsPerPage].sortIndex;
                    }

                    scrollManager.JumpToPosition(sortIndex);
                    shouldJumpToIndex = false;
                }

                loadingImage.SetActive(false);
            }
        }
    }

    #endregion

    #region PlayerMenu

    public void OnOpenPlayerMenu(Vector2 position, string playerName, int playerId, int scaller)
    {
        if (playerId == StaticData.Player.id)
        {
            return;
        }
        playerMenuContainer.SetActive(true);
        playerMenu.position = position;
        playerMenuScaleFactor = scaller;
        foreach (RectTransform button in playerMenu.transform)
        {
            Vector3 newScale = button.localScale;
            newScale.y = playerMenuScaleFactor;
            button.localScale = newScale;
        }

        StartCoroutine(ShowPlayerMenu());

        playerMenuNamelbl.text = playerName;
        clickedPlayerId = playerId;
        clickedPlayerName = playerName;
    }

    IEnumerator ShowPlayerMenu()
    {
        playerMenu.localScale = Vector3.zero;

        while (playerMenu.localScale.x <= 1)
        {
            playerMenu.localScale += new Vector3(showPlayerMenuStep, showPlayerMenuStep * playerMenuScaleFactor, showPlayerMenuStep);
            yield return new WaitForEndOfFrame();
        }
    }

    public void ClosePlayerMenu()
    {
        StartCoroutine(HidePlayerMenu());
    }

    IEnumerator HidePlayerMenu()
    {
        while (playerMenu.localScale.x > 0)
        {
            playerMenu.localScale -= new Vector3(showPlayerMenuStep, showPlayerMenuStep * playerMenuScaleFactor, showPlayerMenuStep);
            yield return new WaitForEndOfFrame();
        }
        playerMenuContainer.SetActive(false);
    }

    public void OnPlayerProfileClicked()
    {
        GuiManager.gui.ShowProfileWindow(clickedPlayerId);
        playerMenuContainer.SetActive(false);
    }

    public void OnPlayerVisitClicked()
    {
        StartCoroutine(PlayerVisitClick());
    }

    IEnumerator PlayerVisitClick()
    {
        CloudsManager.Clouds.Show();
        CameraScript.instance.ZoomOnPosition(CameraScript.instance.attachedCamera.transform.position, CameraScript.instance.minZoom, CameraScript.instance.attachedCamera.orthographicSize, 0.6f);
        yield return new WaitForSeconds(0.6f);
        Village.instance.ShowNeighbor(clickedPlayerId, clickedPlayerName);
        GuiManager.gui.OpenWindow(6);
    }

    #endregion

    private void OnRankingReceived(string response)
    {
        if (mainScreenParent.activeSelf)
        {
            return;
        }
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
        if (data.ContainsKey("error"))
        {
            Debug.Log("Error on receiving capaign data" + data["error"].ToString());
            return;
        }

        if (rankingItems == null)
        {
            rankingItems = new List<RankingItem>();
        }

        if (data.ContainsKey("total_pages"))
        {
            int.TryParse(data["total_pages"].ToString(), out scrollManager.totalPages);
        }

        if (data.ContainsKey("players_ranking"))
        {
            List<object> rankingList = data["players_ranking"] as List<object>;
            if (rankingList == null || rankingList.Count < 1)
            {
                loadingImage.SetActive(false);
                noResultsText.SetActive(true);
                return;
            }
            if (currentCategory == 4 && noFriendsWindow.activeSelf)
            {
                return;
            }
            for (int i = 0; i < rankingList.Count; ++i)
            {
                Dictionary<string, object> item = rankingList[i] as Dictionary<string, object>;
                RankingItem rank = new RankingItem();
                if (item.ContainsKey("overall_ranking") && (currentCategory == 0 || currentCategory == 4))
                {
                    rank.rankValue = int.Parse(item["overall_ranking"].ToString());
                }
                else if (item.ContainsKey("military_ranking") && currentCategory == 1)
                {
                    rank.rankValue = int.Parse(item["military_ranking"].ToString());
                }
                else if (item.ContainsKey("economy_ranking") && currentCategory == 2)
                {
                    rank.rankValue = int.Parse(item["economy_ranking"].ToString());
                }
                if (item.ContainsKey("id"))
                {
                    rank.playerId = int.Parse(item["id"].ToString());
                }
                if (item.ContainsKey("user"))
                {
                    rank.name = item["user"].ToString();
                }
                if (item.ContainsKey("avatar"))
                {
                    rank.playerAvatarLink = item["avatar"].ToString();
                }
                if (item.ContainsKey("my_guild"))
                {
                    rank.guildId = int.Parse(item["my_guild"].ToString());
                }
                if (item.ContainsKey("guild_name"))
                {
                    rank.guildName = item["guild_name"].ToString();
                }
                if (item.ContainsKey("guild_flag"))
                {
                    Dictionary<string, object> flag = item["guild_flag"] as Dictionary<string, object>;
                    if (flag.ContainsKey("flag_form"))
                    {
                        rank.flagForm = int.Parse(flag["flag_form"].ToString());
                    }
                    if (flag.ContainsKey("flag_symbol"))
                    {
                        rank.flagSybmol = int.Parse(flag["flag_symbol"].ToString());
                    }
                    if (flag.ContainsKey("flag_color"))
                    {
                        rank.flagColor = int.Parse(flag["flag_color"].ToString());
                    }
                }
                if (item.ContainsKey("ranking_position"))
                {
                    rank.position = int.Parse(item["ranking_position"].ToString());
                }

                if (item.ContainsKey("sort_order"))
                {
                    rank.sortIndex = int.Parse(item["sort_order"].ToString());
                    rank.sortIndex += ItemsPerPage * (scrollManager.currentPage - 1);
                }
                if (!rankingItems.Contains(rank))
                {
                    rankingItems.Add(rank);
                }

                if (rank.playerId == StaticData.Player.id)
                {
                    myRankingIndex = rank.sortIndex - 1;
                    if (isMyRankingClicked)
                    {
                        foundSearchedEntry = true;
                    }
                }
            }

            if (!foundSearchedEntry)
            {
                if (scrollManager.currentPage < scrollManager.totalPages)
                {
                    scrollManager.loadedPages[scrollManager.currentPage - 1] = true;
                    scrollManager.currentPage++;
                    RequestRanking(currentCategory, scrollManager.currentPage);
                }
            }
            else
            {
                rankingItems.Sort(delegate(RankingItem a, RankingItem b)
                {
                    int result = a.position.CompareTo(b.position);
                    if (result != 0)
                    {
                        return result;
                    }
                    return a.sortIndex.CompareTo(b.sortIndex);
                });
                scrollManager.enabled = true;
                scrollManager.rankingItems = rankingItems;
                scrollManager.PopulateScroll();
                if (isMyRankingClicked)
                {
                    if (myRankingIndex > rankingItems.Count)
                    {
                        int index = GetRankingItemIndex(rankingItems, myRankingIndex);
                        scrollManager.JumpToPosition(index + 1);
                    }
                    else
                    {
                        scrollManager.JumpToPosition(myRankingIndex);
                    }
                    isMyRankingClicked = false;
                }
                else if (shouldJumpToIndex)
                {
                    int targetIndex = 1;
                    int sortIndex = 0;

                    if (rankingItems[0].sortIndex > 1)
                    {
                        targetIndex = rankingItems[0].sortIndex + RankingWindow.ItemsPerPage;
                        sortIndex = GetRankingItemIndex(rankingItems, targetIndex);
                    }
                    else
                    {
                        sortIndex = rankingItems[RankingWindow.ItemsPerPage].sortIndex;
                    }

                    scrollManager.JumpToPosition(sortIndex);
                    shouldJumpToIndex = false;
                }

                loadingImage.SetActive(false);
            }
        }

        if (isLocal)
        {
            localSearchButton.interactable = false;
            GuiManager.gui.SetToGrayscale(localSearchButton.gameObject);

            globalSearchButton.interactable = true;
            GuiManager.gui.RemoveGrayscale(globalSearchButton.gameObject);
        }
        else
        {
            localSearchButton.interactable = true;
            GuiManager.gui.RemoveGrayscale(localSearchButton.gameObject);

            globalSearchButton.interactable = false;
            GuiManager.gui.SetToGrayscale(globalSearchButton.gameObject);
        }
    }

    public void OnLocalClicked()
    {
        isLocal = true;

        ResetScroller();

        OnCategoryClicked(currentCategory);
    }

    public void OnGlobalClicked()
    {
        isLocal = false;

        ResetScroller();

        OnCategoryClicked(currentCategory);
    }

    private void LoadNextPageAction()
    {
        loadingImage.SetActive(true);
        RequestRanking(currentCategory, scrollManager.currentPage);
    }

    private void LoadPreviousPageAction()
    {
        loadingImage.SetActive(true);
        RequestRanking(currentCategory, scrollManager.currentPage);
    }

    public void OnBackClicked()
    {
        title.text = Translations.Translate("rankingwindow_title_main");

        mainScreenParent.SetActive(true);
        rankingParent.SetActive(false);
        loadingImage.SetActive(false);
        noResultsText.SetActive(false);
        playerMenuContainer.SetActive(false);
        noFriendsWindow.SetActive(false);

        ResetScroller();
        StartCoroutine(ScaleInButtons());
    }

    public override void OnCloseCallback()
    {
        if (dontResetWindow)
        {
            scroller.enabled = false;
            return;
        }

        ResetScroller();
        foreach (var item in avatars)
        {
            if (item.Value != ApiService.defaultAvatarTexture)
            {
                Destroy(item.Value);
            }
        }
    }

    void ResetScroller()
    {
        foundSearchedEntry = true;
        isMyRankingClicked = false;
        myRankingIndex = -1;
        scrollManager.ClearScroller();
        scrollManager.rankingItems.Clear();
        scrollManager.guilds.Clear();
        if (rankingItems != null)
        {
            rankingItems.Clear();
        }
        guilds.Clear();
        scrollManager.currentPage = 1;
        scrollManager.isInitialized = false;
        scrollManager.enabled = false;
    }

    #region SEARCH

    public void OnMyRankingClicked()
    {
        int page = 1;
        if (currentCategory == 0)
        {
            page = Mathf.CeilToInt((float)StaticData.Player.overall_ranking_position / ItemsPerPage);
        }
        else if (currentCategory == 1)
        {
            page = Mathf.CeilToInt((float)StaticData.Player.military_ranking_position / ItemsPerPage);
        }
        else if (currentCategory == 2)
        {
            page = Mathf.CeilToInt((float)StaticData.Player.economy_ranking_position / ItemsPerPage);
        }
        else if (currentCategory == 3)
        {
            page = Mathf.CeilToInt((float)StaticData.Player.my_guild_ranking_position / ItemsPerPage);
        }

        if (myRankingIndex > -1)
        {
            int index = 0;
            if (currentCategory != 3)
            {
                index = GetRankingItemIndex(rankingItems, myRankingIndex);
            }
            else
            {
                index = GetGuildIndex(guilds, myRankingIndex);
            }
            index = index == 0 ? index : index + 1;
            scrollManager.JumpToPosition(index);
        }
        else
        {
            isMyRankingClicked = true;
            foundSearchedEntry = false;
            if (rankingItems != null)
            {
                rankingItems.Clear();
            }
            if (guilds.Count != 0)
            {
                guilds.Clear();
            }

            scrollManager.loadedPages = new bool[scrollManager.totalPages];
            scrollManager.currentPage = page;
            
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("page", page.ToString());
            parameters.Add("local", isLocal.ToString().ToLower());
            if (currentCategory == 0)
            {
                ApiService.instance.Call("players_ranking/overall_ranking.json", parameters, OnRankingReceived);
            }
            else if (currentCategory == 1)
            {
                ApiService.instance.Call("players_ranking/military_ranking.json", parameters, OnRankingReceived);
            }
            else if (currentCategory == 2)
            {
                ApiService.instance.Call("players_ranking/economy_ranking.json", parameters, OnRankingReceived);
            }
            else if (currentCategory == 3)
            {
                RequestGuilds(searchField.text, page);
            }
        }
    }

    public void OnSearchRankingClicked()
    {
        noResultsText.SetActive(false);

        string text = searchField.text.Trim();

        if (currentCategory != 3)
        {
            if (text.Length > 0 && text.Length < 3)
            {
                GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("rankingwindow_search_min_char"), null, "error_ok");
            }
            else if (text.Length == 0)
            {
                OnCategoryClicked(currentCategory);
            }
            else
            {
                ResetScroller();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("local", isLocal.ToString().ToLower());
                parameters.Add("username", text);

                string path = "players_ranking/overall_ranking.json";
                switch (currentCategory)
                {
                    case 1:
                        path = "players_ranking/military_ranking.json";
                        break;
                    case 2:
                        path = "players_ranking/economy_ranking.json";
                        break;
                    case 4:
                        path = "players_ranking/friends_ranking.json";
                        break;
                    default:
                        break;
                }

                ApiService.instance.Call(path, parameters, OnRankingReceived);
            }
        }
        else if (currentCategory == 3)
        {
            if (isUsingAdvancedsSearch == true)
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("country_id", searchGuildCountryChoosed.id.ToString());
                parameters.Add("accept_new_members", searchGuildAcceptMembers.ToString().ToLower());
                parameters.Add("new_member_age_req", searchEra.ToString());
                parameters.Add("min_members", searchMembersCountMin.ToString());
                parameters.Add("max_members", searchMembersCountMax.ToString());

                ResetScroller();
                ApiService.instance.Call("guilds/search.json", parameters, RequestGuildsCallback);

                OnAdvancedSearchClicked();
            }
            else
            {
                if (text.Length > 0 && text.Length < 3)
                {
                    GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("rankingwindow_search_min_char"), null, "error_ok");
                }
                else if (text.Length == 0)
                {
                    OnCategoryClicked(currentCategory);
                }
                else
                {
                    ResetScroller();
                    RequestGuilds(text);
                }
            }
        }
    }

    public void OnAdvancedSearchClicked()
    {
        advancedSearchArea.SetActive(!advancedSearchArea.activeSelf);
        advancedSearchArrowUp.SetActive(advancedSearchArea.activeSelf);
        advanceSearchArrowDown.SetActive(!advancedSearchArea.activeSelf);
        scrollManager.gameObject.SetActive(!advancedSearchArea.activeSelf);
        searchField.interactable = !advancedSearchArea.activeSelf;

        searchNormalButton.SetActive(!advancedSearchArea.activeSelf);

        searchField.interactable = !advancedSearchArea.activeSelf;

        isUsingAdvancedsSearch = !isUsingAdvancedsSearch;

        minMembersCountSlider.minValue = 1;
        minMembersCountSlider.maxValue = 50;

        maxMembersCountSlider.minValue = 1;
        maxMembersCountSlider.maxValue = 50;

        minMembersCountSlider.value = 1;
        maxMembersCountSlider.value = 50;

        if (searchGuildCountryChoosed == null)
        {
            searchGuildCountryChoosed = StaticData.Countries.Find(c => c.code.ToLower() == "int");
        }

        globalSearchButton.gameObject.SetActive(!advancedSearchArea.activeSelf);
        localSearchButton.gameObject.SetActive(!advancedSearchArea.activeSelf);
    }

    public void OnKingdomMinMembersCountSliderValueChange(float newValue)
    {
        searchMembersCountMin = (int)newValue;
        currentValueMinKingdomMembersCount.text = newValue.ToString();
        maxSliderMinValue.text = ((int)newValue).ToString();
        maxMembersCountSlider.minValue = (int)newValue;
    }

    public void OnKingdomMaxMembersCountSliderValueChange(float newValue)
    {
        searchMembersCountMax = (int)newValue;
        currentValueMaxKingdomMembersCount.text = newValue.ToString();
        minSliderMaxValue.text = ((int)newValue).ToString();
        minMembersCountSlider.maxValue = (int)newValue;
    }

    public void OnAcceptMembersValueChange(bool newValue)
    {
        searchGuildAcceptMembers = !(acceptMembersToggle.isOn);
        acceptMembersToggleText.text = Translations.Translate(searchGuildAcceptMembers ? "guild_search_acceptmembers_yes" : "guild_search_acceptmembers_no");
    }

    public void OnEraChoosed(int eraIndex)
    {
        currentEraChoosed = eraIndex;
    }

    public void OnConfirmChoosedEra()
    {
        lastChoosedEra = currentEraChoosed;
        searchEra = lastChoosedEra;
        searchEraImage.sprite = EraImages.GetSmallAge(lastChoosedEra);
    }

    public void OnOpenChooseEraWindow()
    {
        if (lastChoosedEra == 0)
        {
            lastChoosedEra = StaticData.Player.ageId;
        }
        scrollerSnap.SetScreen(lastChoosedEra);
    }

    public void OnDefaultCountryChoosed()
    {
        if (StaticData.Countries != null)
        {
            Country country = StaticData.Countries.Find(c => c.code.ToLower() == "int");
            if (country != null)
            {
                OnCountryChoosed(internationalCountryImage.texture, country);
            }
        }
    }

    public void OnGuildChooseLocationClicked()
    {
        chooseLocationWindow.SetActive(true);

        if (chooseLocationParent.childCount > 0)
        {
            return;
        }

        if (StaticData.Countries == null)
        {
            Debug.Log("Countries are null");
            return;
        }

        int instantiatedCount = Mathf.CeilToInt(StaticData.Countries.Count / 6f);
        for (int i = 0; i < instantiatedCount; ++i)
        {
            GameObject obj = Instantiate(locationRowPrefab);
            obj.transform.SetParent(chooseLocationParent);
            obj.transform.localScale = Vector3.one;
        }

        CountryItemScript[] locations = chooseLocationParent.GetComponentsInChildren<CountryItemScript>();
        if (locations.Length < StaticData.Countries.Count)
        {
            Debug.Log("instantiated items are less than all countries");
            return;
        }

        for (int i = 0; i < locations.Length; ++i)
        {
            if (i >= StaticData.Countries.Count || StaticData.Countries[i].code.ToLower() == "int")
            {
                locations[i].transform.parent.gameObject.SetActive(false);
            }
            else
            {
                locations[i].Populate(StaticData.Countries[i], OnCountryChoosed);
            }
        }
    }

    public void OnCountryChoosed(Texture flag, Country country)
    {
        chooseLocationWindow.SetActive(false);

        searchGuildCountryFlagChoosed.texture = flag;
        searchGuildCountryChoosed = country;
    }

    #endregion
    #region BINARY_SEARCH

    int GetRankingItemIndex(List<RankingItem> list, int value)
    {
        int startIndex = 0;
        int maxIndex = list.Count - 1;
        int currentIndex = 0;

        while (maxIndex >= startIndex)
        {
            currentIndex = startIndex + (maxIndex - startIndex) / 2;

            if (list[currentIndex].sortIndex == value)
            {
                return currentIndex;
            }
            else if (list[currentIndex].sortIndex < value)
            {
                startIndex = currentIndex + 1;
            }
            else if (list[currentIndex].sortIndex > value)
            {
                maxIndex = currentIndex - 1;
            }
        }

        return 0;
    }

    int GetGuildIndex(List<Guild> list, int value)
    {
        int startIndex = 0;
        int maxIndex = list.Count - 1;
        if (list[startIndex].sortIndex == value)
        {
            return startIndex;
        }
        if (list[maxIndex].sortIndex == value)
        {
            return maxIndex;
        }
        int currentIndex = 0;

        while (maxIndex >= startIndex)
        {
            currentIndex = startIndex + (maxIndex - startIndex) / 2;

            if (list[currentIndex].sortIndex == value)
            {
                return currentIndex;
            }
            else if (list[currentIndex].sortIndex < value)
            {
                startIndex = currentIndex + 1;
            }
            else if (list[currentIndex].sortIndex > value)
            {
                maxIndex = currentIndex - 1;
            }
        }

        return 0;
    }

    #endregion
}
