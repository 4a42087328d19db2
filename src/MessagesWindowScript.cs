/*
 * Runs a messages window with four categories: 0 personal conversations, 1 guild chat plus join
 * requests, 2 battle reports and 3 system messages. Each screen asks ApiService for JSON and
 * builds its UI in a callback. The conversation list, battle reports and system messages go to
 * scrollManager, which draws recycled cells and can request more pages. A single personal chat and
 * the guild chat put real message objects into the plain scroller, whose visibility script is
 * paused while the layout group and ContentSizeFitter are switched on, the items change, and
 * frames pass before the layout is frozen again. A personal chat opens on its newest page and
 * loads older pages as the user scrolls up, keeping at most three pages as live objects. isWaiting
 * blocks overlapping page loads and deletes, and CheckForNewMessages runs after most loads to
 * refresh the unread badges and glowing buttons.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic;
using System;
using EnhancedUI;
using EnhancedUI.CustomEnhancedScroller;
using UnityEngine.UI;


public class MessagesWindowScript : WindowScript {
	
	/// <summary>
	/// Holds the open category (0 to 3); it is -1 until a category is opened. OnBackClicked and the
	/// send path branch on it.
	/// </summary>
	[HideInInspector]
	public int currentCategory = -1;

    /// <summary>
    /// Page size sent with each request for the personal conversation list.
    /// </summary>
    const int ConversationItemsPerPage = 60;
    /// <summary>
    /// Page size for messages in one personal chat; AddSingleConversationMessage also uses it to
    /// decide when the newest page is full and a new one starts.
    /// </summary>
    const int MessageItemsPerPage = 20;

    public Text title;
	public GameObject mainContainer;
	public RectTransform footer;
	public GameObject footerConvesations;
	public GameObject footerChat;
	public GameObject backButton;

	public ScrollRect scroller;
	public RectTransform scrollerRect;
    public RectTransform scrollerContent;
    /// <summary>
    /// Shows and hides the items in the plain scroller; it is disabled whenever the layout
    /// components are enabled, and re-enabled only after RePopulateChilds.
    /// </summary>
    public UniversalScrollerOptimizaion scrollerOptimizationScript;
    public VerticalLayoutGroup scrollerVerticalGroup;
    public ContentSizeFitter contentSizeFilter;

    /// <summary>
    /// Recycled list used for the conversation list, battle reports and system messages; its
    /// isConversations, isBattleReports and isSystemMessage flags choose what it draws.
    /// </summary>
    public MessagesScrollManager scrollManager;
    public ScrollRect scrollManagerScroller;

	public GameObject loadingOverlay;
	public GameObject convesationPrefab;
	public GameObject chateItemMePrefab;
	public GameObject chateItemPartnerPrefab;
	public GameObject guilMemberRequest;
	public GameObject battleReportItemPrefab;
    public GameObject systemMessagePrefab;

	public RectTransform playerMenu;
	public Text playerMenuNamelbl;
	public RectTransform scrollBar;
	public Button sendButton;
	public InputField inputField;

	public Button guildMessagesButton;

	public Text unreadMessagesTextMain;
	public Text unreadMessagesTextPersonal;
	public Text unreadBattleReportsText;
	public Text unreadMessagesTextGuild;
    public Text unreadMessagesTextSystem;

	public GameObject battleReportsFilerAttackButton;
	public GameObject battleReportsFilerDefendButton;
	public GameObject battleReportsFooter;

	public Material newMessagesMaterial;
	public RawImage personalMessagesGlowingBackground;
	public RawImage guildMessagesGlowingBackground;
	public RawImage battleReportsGlowingBackground;
    public RawImage systemMessagesGlowingBackground;

	/// <summary>
	/// Static so another window can set a chat partner before this window opens; a non-zero
	/// instantMessagePartnerId makes PopulateWindow go straight into that chat.
	/// </summary>
	public static string instantMessagePartnerName;
	public static int instantMessagePartnerId = 0;


	[HideInInspector]
	public List<int> unreadConversations = new List<int>();
	[HideInInspector]
	public List<int> unreadGuildMessagesId = new List<int>();
	[HideInInspector]
	public List<int> unreadGuildRequestsId = new List<int>();
	[HideInInspector]
	public Texture currentCoversationPartnerAvatar;
	[HideInInspector]
	public bool currentConversationInitialCall = false;
	[HideInInspector]
	public int currentCoversationPartnerId = 0;

	public static Texture instantMessageAvatar;
	public Texture myAvatar;

	public static bool isNeighbour;

	private int currentConversationId = 0;
	private string currentConversationPartnerName;

	/// <summary>
	/// Scale added per frame by ShowPlayerMenu.
	/// </summary>
	private float showPlayerMenuStep = 0.15f;
	private int playerMenuScaleFactor = 1;

	/// <summary>
	/// Player chosen in the player menu, used by the profile and visit buttons.
	/// </summary>
	private int clickedPlayerId;

	/// <summary>
	/// Set by the two guild callbacks; the guild chat is built only once both are true, in
	/// whichever callback arrives second.
	/// </summary>
	private bool clanMessagesRecieved;
	private bool clanRequestsReceived;

	/// <summary>
	/// Last non-empty text typed; SendMessage reads this field and not its argument, so it has to
	/// keep the text until the send coroutine has called SendMessage.
	/// </summary>
	private string inputFieldValue = string.Empty;

	private int unreadMessagesPersonalCount;
	private int unreadGuildMessagesCount;
	private int unreadGuildRequestsCount;
	private int unreadBattleReports;
	private int unreadSystemMessages;

	/// <summary>
	/// Conversation list for category 0, handed by reference to scrollManager.conversations.
	/// </summary>
	private List<Conversation> conversations = new List<Conversation>();
	
	private List<Message> currentClanMessages = new List<Message>();
	private List<BattleReport> battleReports = new List<BattleReport>();
	/// <summary>
	/// Subset of battleReports allowed by currentBattleReportsFilter; this list is what
	/// scrollManager draws.
	/// </summary>
	private List<BattleReport> filteredReports = new List<BattleReport>();
    private List<SystemMessage> sysMessages = new List<SystemMessage>();

    public ScaleInScript[] scaleInScripts;

	private bool hasPersonalMessages;
	private bool hasKingdomMessages;
	private bool hasBattleReportMessages;
	private bool hasSystemMessages;
	/// <summary>
	/// Static, so the chosen battle report filter (0 all, 1 attacks, 2 defends) is kept between
	/// openings of the window.
	/// </summary>
	public static int currentBattleReportsFilter;

	/// <summary>
	/// Guard that stops a second page load or delete from starting while one is in progress.
	/// </summary>
	private bool isWaiting = false;
	private Conversation conversationToDelete;
	private BattleReport reportToDelete;

    private SystemMessage sysMessageToDelete;

    /// <summary>
    /// Page requested by RequestConversation; it is 1 for the first call that only learns the page
    /// count, then the newest page.
    /// </summary>
    private int currentMessagesPage = 1;
    private int messagesPagesCount = 0;
    /// <summary>
    /// firstLoadedPage to lastLoadedPage is the range of chat pages that currently have live
    /// message objects.
    /// </summary>
    private int firstLoadedPage = 0;
    private int lastLoadedPage = 0;
    /// <summary>
    /// Message data per page number; data for pages that scrolled out of the window stays here with
    /// messageObject set to null, so they can be rebuilt without a new request.
    /// </summary>
    private Dictionary<int, List<MessageMessageObject>> loadedMessagesPerPage = new Dictionary<int, List<MessageMessageObject>>();
    /// <summary>
    /// Page number to whether its data is already cached; filled with false for pages 1 to the page
    /// count on the first load.
    /// </summary>
    private Dictionary<int, bool> loadedPages = new Dictionary<int, bool>();

    /// <summary>
    /// Hides both scrollers, sets the guild button from guild membership, and then either opens the
    /// instant chat or asks for the category counts that PopulateCategoryButtons uses.
    /// </summary>
    public override void PopulateWindow()
	{
		scroller.gameObject.SetActive(false);
		scrollManagerScroller.gameObject.SetActive(false);

		//populate kingdom messages availability
		if (StaticData.MyGuild != null)
		{
			hasKingdomMessages = true;
			// A button already glowing with newMessagesMaterial keeps that material; the grayscale
			// is only removed from a button that is not glowing.
			if (guildMessagesGlowingBackground.material != newMessagesMaterial)
			{
				GuiManager.gui.RemoveGrayscale(guildMessagesGlowingBackground.gameObject, true);
			}
		}
		else
		{
			hasKingdomMessages = false;
			GuiManager.gui.SetToGrayscale(guildMessagesGlowingBackground.gameObject, true);
		}

		if (instantMessagePartnerId != 0)
		{
			OnCategoryClicked(0);
		}
		else
		{
			ApiService.instance.Call("api/messages_battle_reports.json", null, PopulateCategoryButtons);
		}
	}

	/// <summary>
	/// Clears the static instant-chat data so the next opening shows the main screen, then closes
	/// the window, or returns to the neighbour castle window in neighbour mode, and refreshes the
	/// unread counters.
	/// </summary>
	public void CloseMessageWindow()
	{
		instantMessagePartnerId = 0;
		instantMessagePartnerName = string.Empty;
		// The avatar texture is destroyed here, so instantMessageAvatar must not be used after the
		// window has closed.
		Destroy(instantMessageAvatar);
		instantMessageAvatar = null;

		if (Village.instance.GameMode != Mode.Neighbor) {
						GuiManager.gui.CloseActiveWindow (false);
				} else {
						GuiManager.gui.OpenWindow ((int)StaticData.Windows.NeighborCastle);
				}


		CheckForNewMessages();
	}

	/// <summary>
	/// footerChat is turned off first so OnBackClicked skips both chat branches and always ends on
	/// the main screen.
	/// </summary>
	public override void OnCloseCallback()
	{
		footerChat.SetActive(false);
		OnBackClicked(false);
	}

    /// <summary>
    /// Goes back one level: an instant chat closes the whole window, a personal chat returns to the
    /// conversation list, and any other screen returns to the main screen and reloads the category
    /// counts.
    /// </summary>
    public void OnBackClicked(bool scaleEffect = true)
	{
        // Runs first so the chat paging state and list data are reset whichever branch follows.
        ClearScrollers();

		if (currentCategory == 2)
		{
			// Leaving the battle reports hides their badge; the next CheckForNewMessages shows it
			// again if the server still reports unread ones.
			unreadBattleReportsText.transform.parent.gameObject.SetActive(false);
		}

		if (instantMessagePartnerId != 0 && footerChat.activeSelf) {
						CloseMessageWindow ();
						return;
				}

		if (currentCategory == 0 && footerChat.activeSelf)
		{
			OnCategoryClicked(0);
			return;
		}
		

		//back to the main screen
		SetMainScreenUI();

		if (scaleEffect)
		{
			StartCoroutine(ScaleInButtons());
		}
			
		ApiService.instance.Call ("api/messages_battle_reports.json", null, PopulateCategoryButtons);
    
	}


    /// <summary>
    /// Clears whichever scroller is showing. The chat branch also resets the page window to its
    /// start values (current page 1, other counters 0), so the next chat begins with an empty
    /// cache.
    /// </summary>
    private void ClearScrollers()
    {
        if (scroller.gameObject.activeSelf)
        {
            scrollerOptimizationScript.ClearAllItems();
            scroller.gameObject.SetActive(false);

            loadedMessagesPerPage.Clear();
            loadedPages.Clear();
            firstLoadedPage = 0;
            lastLoadedPage = 0;
            messagesPagesCount = 0;
            currentMessagesPage = 1;

            scrollManager.ClearScroller();
            scrollManager.currentPage = 1;
            scrollManager.totalPages = 1;
            // Dropping loadNextPageAction means the list no longer asks for more conversation
            // pages.
            scrollManager.loadNextPageAction = null;
            scrollManager.conversations.Clear();
            conversations.Clear();
        }
        else
        {
            scrollManager.ClearScroller();
            scrollManager.currentPage = 1;
            scrollManager.totalPages = 1;
            scrollManager.loadNextPageAction = null;

            scrollManager.conversations.Clear();
            conversations.Clear();

            scrollManager.battleReports.Clear();
            battleReports.Clear();
            filteredReports.Clear();

            scrollManager.systemMessages.Clear();
            sysMessages.Clear();

            scrollManager.isConversations = false;
            scrollManager.isBattleReports = false;
            scrollManager.isSystemMessage = false;
            scrollManagerScroller.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Sets all buttons to zero scale, waits one frame, then starts them 0.06 s apart; with four
	/// buttons the last one starts about 0.24 s after the first.
	/// </summary>
	private IEnumerator ScaleInButtons()
	{
		SetMainButtonsZeroScale();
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

	/// <summary>
	/// The scroll bar is turned off and on in states 1 and 2 so its OnEnable handlers run again
	/// whether or not it was already active.
	/// </summary>
	private void SetFooter(int state)
	{
		//states: 0 - no footer at all, 1 - conversations footer, 2 - chat footer, 3 - battle reports footer
		switch (state)
		{
		case 0:
			footer.gameObject.SetActive(false);
			scrollBar.gameObject.SetActive(false);
			battleReportsFooter.SetActive(false);
			break;
		case 1:
			footer.gameObject.SetActive(true);
			footerConvesations.SetActive(true);
			footerChat.SetActive(false);
			battleReportsFooter.SetActive(false);
			scrollBar.gameObject.SetActive(false);
			scrollBar.gameObject.SetActive(true);
			break;
		case 2:
			footer.gameObject.SetActive(true);
			footerConvesations.SetActive(false);
			footerChat.SetActive(true);
			battleReportsFooter.SetActive(false);
			scrollBar.gameObject.SetActive(false);
			scrollBar.gameObject.SetActive(true);
			//send button must be disabled
			OnMessageBoxValueChange(string.Empty);
			break;
		case 3:
			footer.gameObject.SetActive(true);
			footerConvesations.SetActive(false);
			footerChat.SetActive(false);
			battleReportsFooter.SetActive(true);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Shows the category buttons, hides both scrollers, the back button and the player menu, and
	/// clears the chat items.
	/// </summary>
	private void SetMainScreenUI()
	{
		playerMenu.gameObject.SetActive(false);
		backButton.SetActive(false);
		mainContainer.SetActive(true);
		scroller.gameObject.SetActive(false);
		scrollManagerScroller.gameObject.SetActive(false);
		title.text = Translations.Translate("messages_main");
		SetFooter(0);
        scrollerOptimizationScript.ClearAllItems();
    }

	/// <summary>
	/// Opens a category after checking that it has content; with an instant partner set it opens
	/// that chat instead of the category's list.
	/// </summary>
	public void OnCategoryClicked(int category)
	{
		// Personal chat may still open with no conversations when an instant partner is set,
		// because that chat can be the first one.
		if (category == 0 && !hasPersonalMessages && instantMessagePartnerId == 0)
		{
			GuiManager.gui.ShowFadeOutText(Translations.Translate("messages_nopersonal_text"), 2f, 3f, 0f);
			return;
		}
		
		if (category == 1 && !hasKingdomMessages)
		{
			GuiManager.gui.ShowFadeOutText(Translations.Translate("messages_nokingdom_text"), 2f, 3f, 0f);
			return;
		}

		if (category == 2 && !hasBattleReportMessages)
		{
			return;
		}

		if (category == 3 && !hasSystemMessages)
		{
			return;
		}

		backButton.SetActive(true);
		mainContainer.SetActive(false);

        // Set for every category; only the conversation list uses the scroller's paging, and
        // ClearScrollers sets it back to null.
        scrollManager.loadNextPageAction = GetConversations;
        
		currentCategory = category;

		if (instantMessagePartnerId != 0)
		{
			currentConversationInitialCall = true;
			RequestConversation(instantMessagePartnerId, null, instantMessagePartnerName);
		}
		else
		{
			scrollManager.isConversations = false;
			scrollManager.isBattleReports = false;
			scrollManager.isSystemMessage = false;

			switch (currentCategory)
			{
		    case 0: //personal messages
                scrollManagerScroller.gameObject.SetActive(true);
                // Conversations and system messages use 5 px spacing, while battle reports use -5
                // px, so the layout group must be set on every switch.
                scrollManager.transform.GetChild(0).GetComponent<VerticalLayoutGroup>().spacing = 5f;
                scrollManager.isConversations = true;
                scrollManager.cellViewPrefab = convesationPrefab.GetComponent<CustomEnhancedScrollerCellView>();
                // Called after cellViewPrefab changes so the scroll manager uses the size of the
                // new prefab.
                scrollManager.GetNewPrefabSize();
				title.text = Translations.Translate("messages_personal");
                GetConversations();
				break;
			case 1: //guild messages
				scroller.gameObject.SetActive(true);
				title.text = Translations.Translate("messages_clan") + " " + StaticData.MyGuild.name;
				currentClanMessages.Clear();
				clanMessagesRecieved = false;
				clanRequestsReceived = false;
				loadingOverlay.SetActive(true);

				// Messages and requests are requested together; each callback adds to
				// currentClanMessages, and the second callback builds the chat.
				ApiService.instance.Call(string.Format("guilds/guild_messages/{0}.json", StaticData.MyGuild.id), null, OnClanMessagesReceived);
				ApiService.instance.Call(string.Format("guilds/guild_requests/{0}.json", StaticData.MyGuild.id), null, OnClanRequestsReceived);
				break;
			case 2: //battle reports
                scrollManagerScroller.gameObject.SetActive(true);
                scrollManager.transform.GetChild(0).GetComponent<VerticalLayoutGroup>().spacing = -5f;
                scrollManager.isBattleReports = true;
                scrollManager.cellViewPrefab = battleReportItemPrefab.GetComponent<CustomEnhancedScrollerCellView>();
                scrollManager.GetNewPrefabSize();
				title.text = Translations.Translate("messages_reports");
				ApiService.instance.Call("battle_reports.json", null, OnBattleReportsCallback);
				break;
			case 3: //system messages
                scrollManagerScroller.gameObject.SetActive(true);
                scrollManager.transform.GetChild(0).GetComponent<VerticalLayoutGroup>().spacing = 5f;
                scrollManager.isSystemMessage = true;
                scrollManager.cellViewPrefab = systemMessagePrefab.GetComponent<CustomEnhancedScrollerCellView>();
                scrollManager.GetNewPrefabSize();
                title.text = Translations.Translate("messages_system");
				ApiService.instance.Call("players/system/messages.json", null, OnSystemMessagesCallback);
				break;
			default:
				break;
			}
		}
		
	}




    //PERSONAL CONVERSATIONS
    private void PopulatePersonalConvesations(string response)
    {
        // The response can arrive after the user has gone back, in which case no footer is shown
        // over the main screen.
        if (mainContainer.activeSelf)
        {
            SetFooter(0);
        }
        else
        {
            SetFooter(1);
        }

        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
        
        if (data.ContainsKey("error"))
        {
            Debug.Log("Error on receiving capaign data" + data["error"].ToString());
            return;
        }

        if (!data.ContainsKey("conversations"))
        {
			Debug.Log("No conversation key");
            return;
        }

        var convesationsArray = data["conversations"] as List<object>;
               
        if (conversations.Count == 0)
        {
            // Only sets the starting capacity; the loop below fills the list.
            conversations = new List<Conversation>(convesationsArray.Count);
        }

        string defaultAvatar = "http://dev.game.example/static/default_avatar.png";

        for (int i = 0; i < convesationsArray.Count; ++i)
        {
            var currentConvesation = convesationsArray[i] as Dictionary<string, object>;

            Conversation newConvesation = new Conversation();
            newConvesation.conversationID = int.Parse(currentConvesation["conversation_id"].ToString());
            newConvesation.partnerID = int.Parse(currentConvesation["partner_id"].ToString());
            newConvesation.partnerName = currentConvesation["partner_name"].ToString();
            newConvesation.lastMessageDate = int.Parse(currentConvesation["time"].ToString());
            newConvesation.avatarURL = defaultAvatar;
            conversations.Add(newConvesation);
        }

        //sorting
        conversations.Sort((Conversation a, Conversation b) => { return b.lastMessageDate.CompareTo(a.lastMessageDate); });

        scrollManager.conversations = conversations;
        // Top pivot so the list content starts from the top edge.
        scrollManager.transform.GetChild(0).GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
        scrollManager.scroller.ReloadData();
        scrollManagerScroller.verticalScrollbar.gameObject.SetActive(true);
    }


    /// <summary>
    /// Uses scrollManager.currentPage, so the scroll manager moves the page forward before it calls
    /// this again through loadNextPageAction.
    /// </summary>
    private void GetConversations()
    {
        //load currentPage, ItemsPerPage
        string url = string.Format("players/conversations/{0}/{1}.json", ConversationItemsPerPage, scrollManager.currentPage);
        ApiService.instance.Call(url, null, PopulatePersonalConvesations);
    }



    //LOAD REGULAR CONVERSATION
    private void CheckProfileIgnore()
	{
		ApiService.instance.Call(string.Format("players/{0}/profile.json", currentCoversationPartnerId), null, ProfileCallback);
	}

	private void ProfileCallback(string response)
	{
		var profileContainer = Json.Deserialize(response) as Dictionary<string, object>;
		if (profileContainer.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(profileContainer["error"].ToString(), null, "error_ok");
			return;
		}

		var playerData = new PlayerInfo();
		StaticData.ParsePlayerInfo(profileContainer["player"] as Dictionary<string, object>, playerData);


		// ignored_by locks the button and the field and shows a message in the placeholder;
		// otherwise both are unlocked and the send button follows the current text.
		if (playerData.ignored_by)
		{
			sendButton.interactable = false;
			GuiManager.gui.SetToGrayscale(sendButton.gameObject, true);
			inputField.interactable = false;
			(inputField.placeholder as Text).text = Translations.Translate("messages_ignored");
			inputField.enabled = false;
		}
		else
		{
			sendButton.interactable = true;
			GuiManager.gui.RemoveGrayscale(sendButton.gameObject, true);
			inputField.interactable = true;
			(inputField.placeholder as Text).text = Translations.Translate("messages_typesomething");
			inputField.enabled = true;
			OnMessageBoxValueChange(inputField.text);
		}

	}

	/// <summary>
	/// Shows the chat scroller and requests one page of messages with the partner. While
	/// currentConversationInitialCall is true this request only gives the page count; the old items
	/// are cleared only on that first call, not on the follow-up request.
	/// </summary>
	public void RequestConversation(int partnerId, Texture partnerAvatar, string partnerName)
	{
		loadingOverlay.SetActive(true);
        scroller.gameObject.SetActive(true);
        if (currentConversationInitialCall)
        {
			scrollerOptimizationScript.ClearAllItems();
		}
        currentCoversationPartnerId = partnerId;
		currentCoversationPartnerAvatar = partnerAvatar;
		currentConversationPartnerName = partnerName;
		title.text = string.Format(Translations.Translate("messages_conversation_title"), partnerName);
		scrollManagerScroller.gameObject.SetActive(false);


        string url = string.Format("players/conversations/messages/{0}/{1}/{2}.json", partnerId, MessageItemsPerPage, currentMessagesPage);

		ApiService.instance.Call(url, null, PopulateConversation);
	}

    /// <summary>
    /// Scrolling to the top loads the page before firstLoadedPage, using the cache when it has the
    /// data; page 1 is the oldest, so there is nothing before it.
    /// </summary>
    public void GetPreviousMessagesPage()
    {
        if(firstLoadedPage <= 1)
            return;


        isWaiting = true;
		loadingOverlay.SetActive(true);

		// Both branches lower firstLoadedPage; when the page is not cached, PopulateConversation
		// stores the reply under this new number, and the error path there raises it again.
		if (!loadedPages[firstLoadedPage - 1])
		{
			firstLoadedPage--;
			string url = string.Format("players/conversations/messages/{0}/{1}/{2}.json", currentCoversationPartnerId, MessageItemsPerPage, firstLoadedPage);
			ApiService.instance.Call(url, null, PopulateConversation);
		}
		else
		{
			firstLoadedPage--;
			var pageItems = loadedMessagesPerPage[firstLoadedPage];
			StartCoroutine(PopulateMessages(pageItems));
		}
	}

    /// <summary>
    /// Scrolling to the bottom shows the next newer page. The chat starts on the newest page and
    /// older pages are cached as they are loaded, so any page after lastLoadedPage is already in
    /// loadedMessagesPerPage.
    /// </summary>
    public void LoadNextMessagesPage()
    {
        if(lastLoadedPage == messagesPagesCount)
            return;

        
        isWaiting = true;
        loadingOverlay.SetActive(true);

        lastLoadedPage++;

        StartCoroutine(PopulateNextPage());
    }

    /// <summary>
    /// Appends the page lastLoadedPage to the bottom. If the window now spans four pages (for
    /// example first 2, last 5), the objects of the oldest page are destroyed and the view is moved
    /// back to the last item of the previous page.
    /// </summary>
    private IEnumerator PopulateNextPage()
    {
        RectTransform lastLoadedElement = null;
        if(lastLoadedPage - firstLoadedPage >= 3)
        {
            var firstPageItems = loadedMessagesPerPage[firstLoadedPage];
            for(int i = 0; i < firstPageItems.Count; ++i)
            {
                Destroy(firstPageItems[i].messageObject.gameObject);
                firstPageItems[i].messageObject = null;
            }
            firstLoadedPage++;


            // Waits one frame because Destroy takes effect at the end of the frame, and
            // GetAllChilds has to see the children that are left.
            yield return new WaitForEndOfFrame();

            scrollerOptimizationScript.GetAllChilds();

            var pageItems = loadedMessagesPerPage[lastLoadedPage - 1];
            lastLoadedElement = pageItems[pageItems.Count - 1].messageObject.GetComponent<RectTransform>();

            // Inertia is turned off while the scroll position is set by code and turned back on at
            // the end.
            scroller.inertia = false;
        }
            
        // All items are shown and the optimizer is stopped so the layout group and size fitter
        // measure every child, including hidden ones.
        scrollerOptimizationScript.ShowAllItems();

        scrollerOptimizationScript.enabled = false;

        scrollerVerticalGroup.enabled = true;
        contentSizeFilter.enabled = true;
        
        // One frame for the layout to settle before new children are added.
        yield return new WaitForEndOfFrame();

        var nextPageItems = loadedMessagesPerPage[lastLoadedPage];
        for(int i = 0; i < nextPageItems.Count; ++i)
        {
            var item = nextPageItems[i];
            Message currentMessage = item.messageData;


            GameObject messageItem = null;
			if (currentMessage.authorId == StaticData.Player.id)
			{
				messageItem = Instantiate(chateItemMePrefab);
			}
			else
			{
				messageItem = Instantiate(chateItemPartnerPrefab);
			}
            messageItem.SetActive(true);
            messageItem.transform.SetParent(scrollerContent);
            messageItem.transform.localScale = Vector3.one;


            var uiMessageItem = messageItem.GetComponent<MessageItemScript>();
            uiMessageItem.Populate(currentMessage, this);
            uiMessageItem.PopulateMessageConfirmation();

            item.messageObject = uiMessageItem;
        }


        // Gives the layout a frame to size the new items before it is frozen and RePopulateChilds
        // reads their positions.
        yield return new WaitForEndOfFrame();

        contentSizeFilter.enabled = false;
        scrollerVerticalGroup.enabled = false;

        scrollerOptimizationScript.RePopulateChilds();


        if(lastLoadedElement != null)
        {
            // Finds the bottom edge of the old last item as a share of the scrollable height. For
            // example, with content 3000, viewport 800 (height 2200) and an item at y 660 with
            // height 40 and pivot 0.5, the offset is (660 - 20) / 2200, about 0.29.
            float height = scroller.content.rect.height - scroller.GetComponent<RectTransform>().rect.height;
            float offset = (lastLoadedElement.localPosition.y - (lastLoadedElement.rect.height * lastLoadedElement.pivot.y)) / height;
            scroller.verticalNormalizedPosition = offset;
            lastLoadedElement = null;
        }

        yield return new WaitForEndOfFrame();

        scrollerOptimizationScript.enabled = true;
        // Run once by hand so the optimizer shows and hides items for the new position at once,
        // without waiting for the user to scroll.
        scrollerOptimizationScript.OnScrollValueChange();


        loadingOverlay.SetActive(false);
        isWaiting = false;
        scroller.inertia = true;
    }

    /// <summary>
    /// Handles both chat requests. On the first call it reads the page count, sets up the page
    /// cache and requests the newest page; on later calls it stores the page under firstLoadedPage,
    /// sorts it oldest first and inserts it at the top of the chat.
    /// </summary>
    public void PopulateConversation(string response)
	{
		Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
		
		if (data.ContainsKey("error"))
		{
			Debug.Log("Error on receiving capaign data" + data["error"].ToString());
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			loadingOverlay.SetActive(false);
			// An older page that GetPreviousMessagesPage asked for is asked for again on the next scroll.
			if (isWaiting)
			{
				firstLoadedPage++;
				isWaiting = false;
			}
			return;
		}
		
		if (currentConversationInitialCall)
		{
			CheckProfileIgnore();
			currentConversationInitialCall = false;

            // A conversation with no pages is treated as one page so the page numbers stay at 1 or
            // above. For example, pages 3 gives cache keys 1, 2 and 3, and the chat starts at
            // first = last = current = 3.
            messagesPagesCount = int.Parse(data["pages"].ToString());
            if(messagesPagesCount == 0)
                messagesPagesCount = 1;

            for(int i = 1; i <= messagesPagesCount; ++i)
            {
                loadedPages.Add(i, false);
            }

            // Bottom pivot so the content grows upward when older pages are added above it and
            // stays anchored to the newest messages.
            scrollerContent.pivot = new Vector2(0.5f, 0f);

            currentMessagesPage = messagesPagesCount;
            firstLoadedPage = messagesPagesCount;
            lastLoadedPage = messagesPagesCount;

            // The flag was cleared above, so this second call requests the newest page and comes
            // back through the normal path below.
            RequestConversation(currentCoversationPartnerId, currentCoversationPartnerAvatar, currentConversationPartnerName);

			inputField.text = string.Empty;
			sendButton.interactable = true;
			OnMessageBoxValueChange(string.Empty);
			inputField.interactable = true;

			return;
		}
		
		SetFooter(2);

        loadedPages[firstLoadedPage] = true;
        // Add throws if the page is already in the dictionary, so this path must only run for a
        // page that has not been cached yet, which GetPreviousMessagesPage checks through
        // loadedPages.
        loadedMessagesPerPage.Add(firstLoadedPage, new List<MessageMessageObject>());

		var messages = data["messages"] as List<object>;
		
		for (int i = 0; i < messages.Count; i++)
		{
			var currentMessage = messages[i] as Dictionary<string, object>;
			Message newMessage = new Message();
			newMessage.conversationId = int.Parse(currentMessage["conversation_id"].ToString());
			newMessage.authorId = int.Parse(currentMessage["author_id"].ToString());
			newMessage.authorName = currentMessage["author_name"].ToString();
			newMessage.message = currentMessage["body"].ToString();
			newMessage.time = int.Parse(currentMessage["time"].ToString());
            newMessage.unreadMessage = !bool.Parse(currentMessage["read"].ToString());
            newMessage.requestId = -1;
			// The partner's avatar is the one passed to RequestConversation and can be null.
			Texture currentAuthorAvatar = newMessage.authorId == StaticData.Player.id ? myAvatar : currentCoversationPartnerAvatar;
			newMessage.authorAvatar = currentAuthorAvatar;

            MessageMessageObject messageObject = new MessageMessageObject();
            messageObject.messageData = newMessage;
            messageObject.messageObject = null;
            loadedMessagesPerPage[firstLoadedPage].Add(messageObject);
        }

        // Sorted oldest first so PopulateMessages can insert the page above the existing items in
        // reading order.
        loadedMessagesPerPage[firstLoadedPage].Sort((MessageMessageObject a, MessageMessageObject b) => 
                { return a.messageData.time.CompareTo(b.messageData.time); });

        StartCoroutine(PopulateMessages(loadedMessagesPerPage[firstLoadedPage]));

        CheckForNewMessages();
    }

    /// <summary>
    /// Puts one page above the current chat. If the window now spans four pages, the objects of the
    /// newest page are destroyed, and the view is moved so the item that was at the top stays in
    /// view.
    /// </summary>
    private IEnumerator PopulateMessages(IList<MessageMessageObject> messages)
    {
        RectTransform firstLoadedElement = null;
        if(lastLoadedPage - firstLoadedPage >= 3)
        {
            var lastPageItems = loadedMessagesPerPage[lastLoadedPage];
            for(int i = lastPageItems.Count - 1; i >= 0; --i)
            {
                Destroy(lastPageItems[i].messageObject.gameObject);
                lastPageItems[i].messageObject = null;
            }
            lastLoadedPage--;


            yield return new WaitForEndOfFrame();

            scrollerOptimizationScript.GetAllChilds();

            // The first item of the page below the new one is the item that was at the top before
            // this insert; the scroll position is based on it.
            firstLoadedElement = loadedMessagesPerPage[firstLoadedPage + 1][0].messageObject.GetComponent<RectTransform>();

            scroller.inertia = false;
        }
        
        scrollerOptimizationScript.ShowAllItems();

        scrollerOptimizationScript.enabled = false;

        scrollerVerticalGroup.enabled = true;
        contentSizeFilter.enabled = true;
        
        yield return new WaitForEndOfFrame();

        for(int i = 0; i < messages.Count; ++i)
        {
            var item = messages[i];
            Message currentMessage = item.messageData;


            GameObject messageItem = null;
			if (currentMessage.authorId == StaticData.Player.id)
			{
				messageItem = Instantiate(chateItemMePrefab);
			}
			else
			{
				messageItem = Instantiate(chateItemPartnerPrefab);
			}
            messageItem.SetActive(true);
            messageItem.transform.SetParent(scrollerContent);
            messageItem.transform.localScale = Vector3.one;


            var uiMessageItem = messageItem.GetComponent<MessageItemScript>();
            uiMessageItem.Populate(currentMessage, this);
            uiMessageItem.PopulateMessageConfirmation();

            item.messageObject = uiMessageItem;
        }

        // Each new item was first appended at the bottom; moving them to the front from last to
        // first keeps their order. For example, a, b, c become c first, then b, then a, which
        // gives a, b, c at the top.
        for(int i = messages.Count - 1; i >= 0 ; --i)
        {
            messages[i].messageObject.transform.SetAsFirstSibling();
        }
        
        yield return new WaitForEndOfFrame();

        contentSizeFilter.enabled = false;
        scrollerVerticalGroup.enabled = false;

        scrollerOptimizationScript.RePopulateChilds();


        if(firstLoadedElement != null)
        {
            float height = scroller.content.rect.height - scroller.GetComponent<RectTransform>().rect.height;
            float offset = firstLoadedElement.offsetMax.y / height;
            // offsetMax.y is divided by the scrollable height and added to 1 (the top). For
            // example, -1100 / 2200 gives -0.5, so the position becomes 0.5.
            scroller.verticalNormalizedPosition = 1f + offset;
            firstLoadedElement = null;
        }

        yield return new WaitForEndOfFrame();

        scrollerOptimizationScript.enabled = true;
        scrollerOptimizationScript.OnScrollValueChange();

        // In an instant chat the keyboard focus goes to the input field.
        if (instantMessagePartnerId != 0)
		{
			inputField.ActivateInputField();
		}

        loadingOverlay.SetActive (false);
        isWaiting = false;
        scroller.inertia = true;
    }

   
    /// <summary>
    /// Creates a chat row: the player's own prefab takes priority, a non-negative requestId makes
    /// it a guild request row, and anything else is a partner message.
    /// </summary>
    private MessageItemScript AddMessageItem(Message message)
	{
		GameObject messageItem = null;
		if (message.authorId == StaticData.Player.id)
		{
			messageItem = Instantiate(chateItemMePrefab);
		}
		else if (message.requestId != -1)
		{
			messageItem = Instantiate(guilMemberRequest);
		}
		else
		{
			messageItem = Instantiate(chateItemPartnerPrefab);
		}
			
		messageItem.SetActive(true);
		messageItem.transform.SetParent(scrollerContent);
		messageItem.transform.localScale = Vector3.one;
		
		
		var messageItemScript = messageItem.GetComponent<MessageItemScript>();
		if (message.requestId != -1)
		{
			messageItemScript.PopulateGuildRequest(message, this);
		}
		else
		{
			messageItemScript.Populate(message, this);
		}

		return messageItemScript;
	}
	
	/// <summary>
	/// Builds the whole guild chat in one pass from the merged, sorted list, then sets the input
	/// state and clears the guild unread counters.
	/// </summary>
	private IEnumerator PopulateScrollerContent(IList<Message> messages)
	{
        scrollerOptimizationScript.enabled = false;

        scrollerVerticalGroup.enabled = true;
        contentSizeFilter.enabled = true;

        // Bottom pivot, as in personal chat, so the newest items stay at the bottom edge.
        scrollerContent.pivot = new Vector2(0.5f, 0f);

        yield return new WaitForEndOfFrame();


        if (messages != null)
		{
			for (int i = 0; i < messages.Count; i++)
			{
				var currentMessage = messages[i];

				MessageItemScript messageItem = AddMessageItem(currentMessage);
				messageItem.PopulateMessageConfirmation();
			}
		}

		yield return new WaitForEndOfFrame();

		contentSizeFilter.enabled = false;
        scrollerVerticalGroup.enabled = false;

        scrollerOptimizationScript.RePopulateChilds();

        yield return new WaitForEndOfFrame();

        scrollerOptimizationScript.enabled = true;
        scrollerOptimizationScript.OnScrollValueChange();
        
		inputField.text = string.Empty;

		//disable input field and send button in case we are a rank of member
		if (StaticData.Player.guildRank == 4) //4 is member
		{
			sendButton.interactable = false;
			GuiManager.gui.SetToGrayscale(sendButton.gameObject, true);
			inputField.interactable = false;
			(inputField.placeholder as Text).text = Translations.Translate("messages_guildchat_rank_restriction");
		}
		else //unlock what a partner who ignores us locked
		{
			inputField.interactable = true;
			(inputField.placeholder as Text).text = Translations.Translate("messages_typesomething");
			inputField.enabled = true;
		}
		//reset counters
		unreadGuildMessagesCount = 0;
		// Both guild counters are set to zero because the guild chat has been opened, and the
		// badges are drawn again from what remains.
		unreadGuildRequestsCount = 0;
		PopulateUnreadGuildCounter();

		loadingOverlay.SetActive(false);
	}

    /// <summary>
    /// Adds the player's own message to the personal chat and sends it. When the newest page
    /// already holds MessageItemsPerPage messages, a new page is started. A row is created only if
    /// the newest page is currently shown; otherwise the message is only cached and sent with no
    /// callback.
    /// </summary>
    private IEnumerator AddSingleConversationMessage(string messageBody)
	{
        // Read before any paging change, because lastLoadedPage can move forward below.
        var isAtLastPage = lastLoadedPage == messagesPagesCount;
        // Needs the newest page to be in the cache, which is true once the conversation's first
        // load has finished.
        int lastPageItemsCount = loadedMessagesPerPage[messagesPagesCount].Count;
		if(lastPageItemsCount >= MessageItemsPerPage)
        {
            if(lastLoadedPage == messagesPagesCount)
            {
                // While the newest page is on screen the window moves onto the new page, and if
                // the window then spans four pages, the oldest page's objects are destroyed.
                lastLoadedPage++;

                if(lastLoadedPage - firstLoadedPage >= 3)
                {
                    var firstPageItems = loadedMessagesPerPage[firstLoadedPage];
                    for(int i = 0; i < firstPageItems.Count; ++i)
                    {
                        Destroy(firstPageItems[i].messageObject.gameObject);
                        firstPageItems[i].messageObject = null;
                    }
                    firstLoadedPage++;

                    yield return new WaitForEndOfFrame();

                    scrollerOptimizationScript.GetAllChilds();
                }
            }
            
            messagesPagesCount++;
            // The new page is marked as loaded so scrolling never requests it from the server.
            loadedPages.Add(messagesPagesCount, true);
            loadedMessagesPerPage.Add(messagesPagesCount, new List<MessageMessageObject>());
        }

        if(isAtLastPage)
        {
            scrollerOptimizationScript.ShowAllItems();
            scrollerOptimizationScript.enabled = false;

            yield return new WaitForEndOfFrame();
            scrollerVerticalGroup.enabled = true;
            contentSizeFilter.enabled = true;

            yield return new WaitForEndOfFrame();
        }

        Message newMessage = new Message();
		newMessage.requestId = -1;
		newMessage.authorId = StaticData.Player.id;
		newMessage.authorName = StaticData.Player.name;
		newMessage.time = ServerTime.GetTime();
		newMessage.message = messageBody;
		Texture currentAuthorAvatar = myAvatar;
		newMessage.authorAvatar = currentAuthorAvatar;

        MessageItemScript uiMessageItem = null;
        if(isAtLastPage)
        {
			GameObject messageItem = Instantiate(chateItemMePrefab);
			messageItem.SetActive(true);
			messageItem.transform.SetParent(scrollerContent);
			messageItem.transform.localScale = Vector3.one;
            // Names the row from the page number, for example lastLoadedPage 3 gives (2 * 20) + 1
            // = 41.
            messageItem.name = (((lastLoadedPage-1) * MessageItemsPerPage) + 1).ToString();

            uiMessageItem = messageItem.GetComponent<MessageItemScript>();
            uiMessageItem.Populate(newMessage, this);
            
            
            // SendYourselfDone of the new row is passed as the request's callback.
            SendMessage(uiMessageItem.SendYourselfDone);
        }
        else
        {
            SendMessage(null);
        }

        MessageMessageObject messageObject = new MessageMessageObject();
        messageObject.messageData = newMessage;
        messageObject.messageObject = uiMessageItem;
        loadedMessagesPerPage[messagesPagesCount].Add(messageObject);


        if(isAtLastPage)
        {
            yield return new WaitForEndOfFrame();

            contentSizeFilter.enabled = false;
            scrollerVerticalGroup.enabled = false;

            scrollerOptimizationScript.RePopulateChilds();

            yield return new WaitForEndOfFrame();

            scrollerOptimizationScript.enabled = true;
            scrollerOptimizationScript.OnScrollValueChange();
        }

		inputField.text = string.Empty;
		inputFieldValue = string.Empty;
	}

	/// <summary>
	/// Adds the player's own message to the guild chat at the bottom and sends it; guild chat has
	/// no paging, so the row is always created.
	/// </summary>
	private IEnumerator AddSingleMessage()
	{
        scrollerOptimizationScript.ShowAllItems();

        scrollerOptimizationScript.enabled = false;

        yield return new WaitForEndOfFrame();
        scrollerVerticalGroup.enabled = true;
        contentSizeFilter.enabled = true;

        yield return new WaitForEndOfFrame();


        Message newMessage = new Message();
		newMessage.requestId = -1;
		newMessage.authorId = StaticData.Player.id;
		newMessage.authorName = StaticData.Player.name;
		newMessage.time = ServerTime.GetTime();
		newMessage.message = inputFieldValue;
		Texture currentAuthorAvatar = myAvatar;
		newMessage.authorAvatar = currentAuthorAvatar;


		MessageItemScript messageItem = AddMessageItem(newMessage);


		SendMessage(messageItem.SendYourselfDone);

		yield return new WaitForEndOfFrame();

        contentSizeFilter.enabled = false;
        scrollerVerticalGroup.enabled = false;

        scrollerOptimizationScript.RePopulateChilds();

        yield return new WaitForEndOfFrame();

        scrollerOptimizationScript.enabled = true;
        scrollerOptimizationScript.OnScrollValueChange();
        
		inputField.text = string.Empty;
		inputFieldValue = string.Empty;
	}

	/// <summary>
	/// Called while the chat scroller moves. It closes the player menu and starts a page load near
	/// the top (0.99 or more) or at the bottom (0 or less) when no load is in progress.
	/// </summary>
	public void OnScrollerMoving()
	{
        if(playerMenu != null && playerMenu.gameObject.activeSelf)
        {
			playerMenu.gameObject.SetActive(false);
		}

        if(scroller.verticalNormalizedPosition >= 0.99f && !isWaiting)
        {
            GetPreviousMessagesPage();
        }
        else if(scroller.verticalNormalizedPosition <= 0f && !isWaiting)
        {
            LoadNextMessagesPage();
        }
	}

	/// <summary>
	/// Opens the name menu at a screen position for any player but the current one. Each child's Y
	/// scale is set to scaleFactor, and ShowPlayerMenu grows the menu's Y by the same factor.
	/// </summary>
	public void OnOpenPlayerMenu (Vector2 position, string playerName, int playerId, int scaleFactor)
	{
		if (playerId == StaticData.Player.id)
		{
			return;
		}

		playerMenu.gameObject.SetActive(true);
		playerMenu.transform.position = position;
		playerMenuScaleFactor = scaleFactor;
		foreach (Transform child in playerMenu.transform)
		{
			Vector3 oldScale = child.localScale;
			oldScale.y = playerMenuScaleFactor;
			child.localScale = oldScale;
		}
	
		StartCoroutine(ShowPlayerMenu());
		playerMenuNamelbl.text = playerName;
		clickedPlayerId = playerId;
	}

	/// <summary>
	/// Grows the menu by 0.15 per frame while X is at most 1: after six frames X is 0.9, and the
	/// seventh frame takes it to about 1.05, which ends the loop.
	/// </summary>
	private IEnumerator ShowPlayerMenu()
	{
		playerMenu.localScale = Vector3.zero;
		while (playerMenu.localScale.x <= 1f)
		{
			playerMenu.localScale += new Vector3(showPlayerMenuStep, showPlayerMenuStep * playerMenuScaleFactor, showPlayerMenuStep);
			yield return new WaitForEndOfFrame();
		}
	}

	public void OnPlayerProfileClicked()
	{
		GuiManager.gui.ShowProfileWindow(clickedPlayerId, true);
		playerMenu.gameObject.SetActive(false);
	}

	public void OnPlayerVisitClicked()
	{
		Village.instance.ShowNeighbor (clickedPlayerId, playerMenuNamelbl.text, -1);
		// Opens window 6 after loading the neighbour, by the number passed here.
		GuiManager.gui.OpenWindow (6);
		playerMenu.gameObject.SetActive (false);

	}




    public void DeleteAllConversations()
	{
		GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("messages_delete_all_text"), OnConfirmDeleteAllMessages, null, "confirm_ok", "confirm_cancel");
	}
	
	/// <summary>
	/// The delete-all request is only sent for personal or system messages, based on which list the
	/// scroll manager is showing.
	/// </summary>
	public void OnConfirmDeleteAllMessages()
	{
		if (WindowsSounds.instance != null)
		{
			WindowsSounds.instance.Play(WindowsSounds.instance.MessagesDelete);
		}

		Dictionary<string, string> parameters = new Dictionary<string, string> ();
		parameters.Add ("delete_all", true.ToString().ToLower());


        if(scrollManager.isConversations) //personal messages
        {
		    ApiService.instance.Call("players/conversations/delete.json", parameters, DeleteAllMessagesDone, true);
        }
        else if(scrollManager.isSystemMessage) //system messages
        {
            ApiService.instance.Call("players/system/messages/delete", parameters, DeleteAllMessagesDone, true);
        }
	}

	/// <summary>
	/// On success the server data is parsed again, the header is redrawn and the window returns to
	/// the main screen, which loads new category counts.
	/// </summary>
	private void DeleteAllMessagesDone(string response)
	{
		var container = Json.Deserialize(response) as Dictionary<string, object>;
		
		if (container.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(container["error"].ToString(), null, "error_ok");
			return;
		}
		
		StaticData.ParseJsonData(container, true);
		HeaderManager.instance.Populate(true);

		OnBackClicked(true);
	}

	/// <summary>
	/// Removes one conversation on the server. The item is kept in conversationToDelete until the
	/// reply arrives, and isWaiting drops any other delete clicked before then.
	/// </summary>
	public void DeleteConversation(Conversation conversation)
	{
		if (isWaiting)
		{
			return;
		}

		isWaiting = true;

		conversationToDelete = conversation;

		if (WindowsSounds.instance != null)
		{
			WindowsSounds.instance.Play(WindowsSounds.instance.MessagesDelete);
		}
		
		Dictionary<string, string> parameters = new Dictionary<string, string> ();
		parameters.Add ("delete_all", false.ToString().ToLower());
		parameters.Add ("partners_ids[]", conversation.partnerID.ToString());
		
		ApiService.instance.Call("players/conversations/delete.json", parameters, DeleteConversationDone, true);
	}
	
	private void DeleteConversationDone(string response)
	{
		// Cleared before the error check so another delete can be tried after a failed one.
		isWaiting = false;

		var container = Json.Deserialize(response) as Dictionary<string, object>;
		
		if (container.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(container["error"].ToString(), null, "error_ok");
			return;
		}
		
		StaticData.ParseJsonData(container, true);
		HeaderManager.instance.Populate(true);

		// Removal is by reference, so this must be the same object that is in the conversations
		// list.
		conversations.Remove(conversationToDelete);
		conversationToDelete = null;
		// With conversations left the list reloads in place; when the last one is gone,
		// OnBackClicked returns to the main screen.
		if (conversations.Count > 0)
		{
			scrollManager.conversations = conversations;
			scrollManager.scroller.ReloadData();
			scrollManager.scroller.RefreshActiveCellViews();
		}
		else //go back to main screen because no messages left
		{
			OnBackClicked(true);
		}
	}



	/// <summary>
	/// Same flow as DeleteConversation, for one battle report by its id.
	/// </summary>
	public void DeleteBattleReport(BattleReport report)
	{
		if (isWaiting)
		{
			return;
		}
		
		isWaiting = true;
		
		reportToDelete = report;
		
		if (WindowsSounds.instance != null)
		{
			WindowsSounds.instance.Play(WindowsSounds.instance.MessagesDelete);
		}

		ApiService.instance.Call (string.Format ("battle_reports/{0}/destroy.json", report.id), null, DeleteBattleReportDone, true);
	}
	
	private void DeleteBattleReportDone(string response)
	{
		isWaiting = false;
		
		var container = Json.Deserialize(response) as Dictionary<string, object>;
		
		if (container.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(container["error"].ToString(), null, "error_ok");
			return;
		}
		
		StaticData.ParseJsonData(container, true);
		HeaderManager.instance.Populate(true);
		
		battleReports.Remove(reportToDelete);
		reportToDelete = null;
		if (battleReports.Count > 0)
		{
			// The filtered list is built again from the full list so the deleted report also
			// leaves the list shown on screen.
			FilterReports(currentBattleReportsFilter);
			scrollManager.battleReports = filteredReports;
			scrollManager.scroller.ReloadData();
			scrollManager.scroller.RefreshActiveCellViews();
		}
		else //go back to main screen because no messages left
		{
			OnBackClicked(true);
		}
	}



    /// <summary>
    /// Same flow as DeleteConversation, for one system message sent by id.
    /// </summary>
    public void DeleteSystemMessage(SystemMessage message)
    {
        if (isWaiting)
        {
            return;
        }
        
        isWaiting = true;
        
        sysMessageToDelete = message;
        
        if (WindowsSounds.instance != null)
        {
            WindowsSounds.instance.Play(WindowsSounds.instance.MessagesDelete);
        }

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("delete_all", false.ToString().ToLower());
        parameters.Add ("id", message.id.ToString());

        ApiService.instance.Call ("players/system/messages/delete.json", parameters, DeleteSystemMessageDone, true);
    }
    
    private void DeleteSystemMessageDone(string response)
    {
        isWaiting = false;
        
        var container = Json.Deserialize(response) as Dictionary<string, object>;
        
        if (container.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(container["error"].ToString(), null, "error_ok");
            return;
        }
        
        StaticData.ParseJsonData(container, true);
        HeaderManager.instance.Populate(true);
        
        sysMessages.Remove(sysMessageToDelete);
        sysMessageToDelete = null;
        if (sysMessages.Count > 0)
        {
            scrollManager.systemMessages = sysMessages;
            scrollManager.scroller.ReloadData();
            scrollManager.scroller.RefreshActiveCellViews();
        }
        else //go back to main screen because no messages left
        {
            OnBackClicked(true);
        }
    }



    /// <summary>
    /// Removes a chat row through the same layout rebuild as adding one, so the other rows move up
    /// before the optimizer runs again.
    /// </summary>
    public void RemoveItem(GameObject goToRemove)
	{
        StartCoroutine(RemoveItemCoroutine(goToRemove));
	}
	
	private IEnumerator RemoveItemCoroutine(GameObject goToRemove)
	{
        scrollerOptimizationScript.ShowAllItems();

        scrollerOptimizationScript.enabled = false;

        yield return new WaitForEndOfFrame();
        scrollerVerticalGroup.enabled = true;
        contentSizeFilter.enabled = true;

        yield return new WaitForEndOfFrame();


        // Destroyed while the layout group is active, so the next frame places the remaining rows
        // without it.
        Destroy(goToRemove);

        yield return new WaitForEndOfFrame();

        contentSizeFilter.enabled = false;
        scrollerVerticalGroup.enabled = false;

        scrollerOptimizationScript.RePopulateChilds();

        yield return new WaitForEndOfFrame();

        scrollerOptimizationScript.enabled = true;
        scrollerOptimizationScript.OnScrollValueChange();
    }

	/// <summary>
	/// After a join request is accepted, the server's accept_message is shown as the player's own
	/// message at the bottom of the guild chat, with its confirmation shown.
	/// </summary>
	public void OnAcceptRequestCallback(string response)
	{
		var container = Json.Deserialize(response) as Dictionary<string, object>;
		
		if (container.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(container["error"].ToString(), null, "error_ok");
			return;
		}
		
		StaticData.ParseJsonData(container, true);
		HeaderManager.instance.Populate(true);

		if (container.ContainsKey("accept_message"))
		{
			var acceptMessage = container["accept_message"] as Dictionary<string, object>;
			Message newMessage = new Message();
			newMessage.messageId = int.Parse(acceptMessage["id"].ToString());
			newMessage.guildId = int.Parse(acceptMessage["guild_id"].ToString());
			newMessage.authorId = StaticData.Player.id;
			newMessage.authorAvatar = myAvatar;
			newMessage.authorName = StaticData.Player.name;
			newMessage.time = ServerTime.GetTime();
			newMessage.requestId = -1;
			newMessage.message = acceptMessage["body"].ToString();

			StartCoroutine(AddRequestAcceptedMessage(newMessage));
		}
	}

	private IEnumerator AddRequestAcceptedMessage(Message message)
	{
        scrollerOptimizationScript.ShowAllItems();

        scrollerOptimizationScript.enabled = false;

        yield return new WaitForEndOfFrame();
        scrollerVerticalGroup.enabled = true;
        contentSizeFilter.enabled = true;
		
        yield return new WaitForEndOfFrame();
		
		
        MessageItemScript messageItem = AddMessageItem(message);
		messageItem.messageConfirmationObject.SetActive(true);

        yield return new WaitForEndOfFrame();

        contentSizeFilter.enabled = false;
        scrollerVerticalGroup.enabled = false;

        scrollerOptimizationScript.RePopulateChilds();

        yield return new WaitForEndOfFrame();

        scrollerOptimizationScript.enabled = true;
        scrollerOptimizationScript.OnScrollValueChange();
    }

	/// <summary>
	/// Keeps the send button in step with the text: any non-empty text turns it on and saves the
	/// text, and empty text turns it off. Grayscale changes only when the state changes.
	/// </summary>
	public void OnMessageBoxValueChange(string newValue)
	{
		if (newValue != string.Empty)
		{
			inputFieldValue = newValue;
			if (!sendButton.interactable)
			{
				sendButton.interactable = true;
				GuiManager.gui.RemoveGrayscale(sendButton.gameObject, true);
			}
		}
		else
		{
			if (sendButton.interactable)
			{
				sendButton.interactable = false;
				GuiManager.gui.SetToGrayscale(sendButton.gameObject, true);
			}
		}
	}

	/// <summary>
	/// Ending the edit with text sends it; an empty value does nothing.
	/// </summary>
	public void OnMessageBoxEndEdit(string finalValue)
	{
		if (finalValue == string.Empty)
		{
			return;
		}
		
		inputFieldValue = finalValue;
		inputField.text = inputFieldValue;

		OnButtonSendClicked();
	}

	/// <summary>
	/// Category 0 sends through the paged personal chat and any other category through the guild
	/// chat. Only the visible field is cleared here, so inputFieldValue keeps the text for the
	/// coroutine.
	/// </summary>
	public void OnButtonSendClicked()
	{
		if (WindowsSounds.instance != null)
		{
			WindowsSounds.instance.Play(WindowsSounds.instance.MessagesSend);
		}

		if (currentCategory == 0)
		{
			StartCoroutine (AddSingleConversationMessage (inputFieldValue));
		}
		else
		{
			StartCoroutine (AddSingleMessage ());
		}

		inputField.text = string.Empty;
	}

	/// <summary>
	/// Builds the send request from inputFieldValue and the open category: personal messages go to
	/// the partner, guild messages to the player's guild. Other categories leave the URL empty.
	/// </summary>
	private void SendMessage(Action<string> callbackMethod)
	{
		Dictionary<string, string> parameters = new Dictionary<string,string>();
		string url = string.Empty;

		if (currentCategory == 0)
		{
			parameters.Add("partner_id", currentCoversationPartnerId.ToString());
			parameters.Add("message_body", inputFieldValue);
			url = "players/conversations/messages/add.json";
		}
		else if (currentCategory == 1)
		{
			parameters.Add("body", inputFieldValue);
			url = string.Format("guilds/create_guild_message/{0}.json", StaticData.MyGuild.id);
		}

		ApiService.instance.Call(url, parameters, callbackMethod, true);
	}

	/// <summary>
	/// Enter on either key sends only when the field and button are both interactable and there is
	/// text, so an ignored or rank-locked chat cannot be sent from the keyboard.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			if (inputField.interactable && sendButton.interactable && inputField.text != string.Empty)
			{
				OnButtonSendClicked();
			}
		}
	}

	/// <summary>
	/// Parses the guild chat messages; requestId -1 marks them as ordinary messages. Only the
	/// player's own messages get an avatar texture here; the others keep their avatar link.
	/// </summary>
	private void OnClanMessagesReceived(string response)
	{
		clanMessagesRecieved = true;
		var items = Json.Deserialize(response) as List<object>;
		for (int i = 0; i < items.Count; i++)
		{
			var itemContainer = items[i] as Dictionary<string, object>;
			Message newMessage = new Message();
			newMessage.messageId = int.Parse(itemContainer["id"].ToString());
			newMessage.authorId = int.Parse(itemContainer["player_id"].ToString());
			newMessage.guildId = int.Parse(itemContainer["guild_id"].ToString());
			newMessage.authorName = itemContainer["player_name"].ToString();
			newMessage.avatarLink = itemContainer["player_avatar"].ToString();
			newMessage.time = int.Parse(itemContainer["created_at"].ToString());
			newMessage.message = itemContainer["body"].ToString();
			newMessage.requestId = -1;
			if (newMessage.authorId == StaticData.Player.id)
			{
				newMessage.authorAvatar = myAvatar;
			}
			currentClanMessages.Add(newMessage);
		}

        // Runs only after both guild replies, so messages and requests are merged and sorted
        // oldest first once.
        if (clanMessagesRecieved && clanRequestsReceived)
        {
            currentClanMessages.Sort((Message a, Message b) => { return a.time.CompareTo(b.time); });

            StartCoroutine(PopulateScrollerContent(currentClanMessages));

            if (mainContainer.activeSelf)
            {
                SetFooter(0);
            }
            else
            {
                SetFooter(2);
            }

            CheckForNewMessages();
        }
	}

	/// <summary>
	/// Parses the join requests into Message objects whose requestId is the request id, which makes
	/// AddMessageItem use the request prefab for them.
	/// </summary>
	private void OnClanRequestsReceived(string response)
	{
		clanRequestsReceived = true;
		var items = Json.Deserialize(response) as List<object>;
		for (int i = 0; i < items.Count; i++)
		{
			var itemContainer = items[i] as Dictionary<string, object>;
			Message newMessage = new Message();
			newMessage.requestId = int.Parse(itemContainer["id"].ToString());
			newMessage.authorId = int.Parse(itemContainer["player_id"].ToString());
			newMessage.guildId = int.Parse(itemContainer["guild_id"].ToString());
			newMessage.authorName = itemContainer["player_name"].ToString();
			newMessage.avatarLink = itemContainer["player_avatar"].ToString();
			newMessage.time = int.Parse(itemContainer["created_at"].ToString());
			if (newMessage.authorId == StaticData.Player.id)
			{
				newMessage.authorAvatar = myAvatar;
			}
			currentClanMessages.Add(newMessage);
		}

        if (clanMessagesRecieved && clanRequestsReceived)
        {
            currentClanMessages.Sort((Message a, Message b) => { return a.time.CompareTo(b.time); });

            StartCoroutine(PopulateScrollerContent(currentClanMessages));

            if (mainContainer.activeSelf)
            {
                SetFooter(0);
            }
            else
            {
                SetFooter(2);
            }

            CheckForNewMessages();
        }
	}
	
	/// <summary>
	/// Resets the personal, guild and battle report counters, then asks for the unread data. The
	/// guild id is added to the URL only when the player has a guild and a non-zero guild id.
	/// </summary>
	public void CheckForNewMessages()
	{
		unreadMessagesPersonalCount = 0;
		unreadGuildMessagesCount = 0;
		unreadBattleReports = 0;

		string url = "api/get_updates.json";
		if (StaticData.MyGuild != null && StaticData.Player.guildId != 0)
		{
			url = url + "?guild_id=" + StaticData.Player.guildId;
		}

		ApiService.instance.Call(url, null, OnCheckNewMessagesCallback);
	}

	/// <summary>
	/// Updates the badges from the unread data. Each section runs only when its key is present and
	/// not null, so a missing section keeps its old count and look. A positive count turns on the
	/// glow material and sets the has flag; zero removes the glow but does not clear the flag.
	/// </summary>
	private void OnCheckNewMessagesCallback(string response)
	{
		var container = Json.Deserialize(response) as Dictionary<string, object>;

		//personal unreads
		if (container.ContainsKey ("unread_conversations") && container ["unread_conversations"] != null) {
			var unreadConvesations = container ["unread_conversations"] as List<object>;
			unreadConversations.Clear ();
			for (int i = 0; i < unreadConvesations.Count; i++) {
				var unreadConvesation =	unreadConvesations [i] as Dictionary<string, object>;
				if (unreadConvesation.ContainsKey ("conversation_id"))
				{
					unreadConversations.Add (int.Parse (unreadConvesation ["conversation_id"].ToString ()));
				}
				if (unreadConvesation.ContainsKey ("unread")) {
					// Adds up the unread counts of all conversations; for example, 2 and 3 give a
					// personal badge of 5.
					unreadMessagesPersonalCount += int.Parse (unreadConvesation ["unread"].ToString ());
				}
			}
					unreadMessagesTextPersonal.transform.parent.gameObject.SetActive (unreadMessagesPersonalCount > 0);
					if (unreadMessagesPersonalCount > 0) {
							unreadMessagesTextPersonal.text = unreadMessagesPersonalCount.ToString ();
							// Grayscale is only removed from a button that has a material and is
							// not already glowing.
							if (personalMessagesGlowingBackground.material != null && personalMessagesGlowingBackground.material != newMessagesMaterial) {
									GuiManager.gui.RemoveGrayscale (personalMessagesGlowingBackground.gameObject, true);
							}
					        hasPersonalMessages = true;
							personalMessagesGlowingBackground.material = newMessagesMaterial;
					} else {
							if (personalMessagesGlowingBackground.material == newMessagesMaterial) {
									personalMessagesGlowingBackground.material = null;
							}
					}
		}

		//battle report unreads
		if (container.ContainsKey("battle_reports_unread") && container["battle_reports_unread"] != null)
		{
			unreadBattleReports = int.Parse(container["battle_reports_unread"].ToString());
			unreadBattleReportsText.transform.parent.gameObject.SetActive(unreadBattleReports > 0);
			if (unreadBattleReports > 0)
			{
				unreadBattleReportsText.text = unreadBattleReports.ToString();
				if (battleReportsGlowingBackground.material != null && battleReportsGlowingBackground.material != newMessagesMaterial)
				{
					GuiManager.gui.RemoveGrayscale(battleReportsGlowingBackground.gameObject, true);
				}
				hasBattleReportMessages = true;
				battleReportsGlowingBackground.material = newMessagesMaterial;
			}
			else
			{
				if (battleReportsGlowingBackground.material == newMessagesMaterial)
				{
					battleReportsGlowingBackground.material = null;
				}
			}
		}

        //system message
        if (container.ContainsKey("unread_system_messages") && container["unread_system_messages"] != null)
        {
            unreadSystemMessages = int.Parse(container["unread_system_messages"].ToString());
            unreadMessagesTextSystem.transform.parent.gameObject.SetActive(unreadSystemMessages > 0);
            if (unreadSystemMessages > 0)
            {
                unreadMessagesTextSystem.text = unreadSystemMessages.ToString();
                if (systemMessagesGlowingBackground.material != null && systemMessagesGlowingBackground.material != newMessagesMaterial)
                {
                    GuiManager.gui.RemoveGrayscale(systemMessagesGlowingBackground.gameObject, true);
                }
                hasSystemMessages = true;
                systemMessagesGlowingBackground.material = newMessagesMaterial;
            }
            else
            {
                if (systemMessagesGlowingBackground.material == newMessagesMaterial)
                {
                    systemMessagesGlowingBackground.material = null;
                }
            }
        }

        //guild messages
        if (container.ContainsKey("guild_unread_messages") && container["guild_unread_messages"] != null)
		{
			var guildUnreadMessages = container["guild_unread_messages"] as List<object>;
			// The guild count is the number of entries, not a number sent by the server.
			unreadGuildMessagesCount = guildUnreadMessages.Count;
			unreadGuildMessagesId.Clear();
			for (int i = 0; i < guildUnreadMessages.Count; i++)
			{
				var guildMessageUnread = guildUnreadMessages[i] as Dictionary<string, object>;
				if (guildMessageUnread.ContainsKey("id"))
				{
					unreadGuildMessagesId.Add(int.Parse(guildMessageUnread["id"].ToString()));
				}
			}
		}
		//guild requests
		if (container.ContainsKey("guild_requests") && container["guild_requests"] != null)
		{
			var guildRequests = container["guild_requests"] as List<object>;
			unreadGuildRequestsCount = guildRequests.Count;
			unreadGuildRequestsId.Clear();
			for (int i = 0; i < guildRequests.Count; i++)
			{
				var guildRequest = guildRequests[i] as Dictionary<string, object>;
				if (guildRequest.ContainsKey("id"))
				{
					unreadGuildRequestsId.Add(int.Parse(guildRequest["id"].ToString()));
				}
			}
		}

		if (container.ContainsKey("time")) {
			// The server time is updated from each answer so ServerTime.GetTime gives the time
			// stamps of new local messages.
			ServerTime.SetTime(int.Parse(container["time"].ToString()));
		}

		if (container.Keys.Count > 6) {
			StaticData.ParseJsonData(container, true);
			HeaderManager.instance.Populate(true);
		}
												
		PopulateUnreadGuildCounter();
	}

	/// <summary>
	/// The main badge shows the sum of all five counters, and the guild badge shows messages plus
	/// requests; for example, 2 guild messages and 1 request give 3 on the guild badge.
	/// </summary>
	private void PopulateUnreadGuildCounter()
	{
		int totalUnread = unreadGuildMessagesCount + unreadMessagesPersonalCount + unreadGuildRequestsCount + unreadBattleReports + unreadSystemMessages;
		unreadMessagesTextMain.transform.parent.gameObject.SetActive(totalUnread > 0);
		unreadMessagesTextMain.text = totalUnread.ToString();

		int guildAndRequestsUnread = unreadGuildMessagesCount + unreadGuildRequestsCount;
		unreadMessagesTextGuild.transform.parent.gameObject.SetActive(guildAndRequestsUnread > 0);
		unreadMessagesTextGuild.text = guildAndRequestsUnread.ToString();
		if (guildAndRequestsUnread > 0)
		{
			if (guildMessagesGlowingBackground.material != null && guildMessagesGlowingBackground.material != newMessagesMaterial)
			{
				GuiManager.gui.RemoveGrayscale(guildMessagesGlowingBackground.gameObject, true);
			}
			// Pending guild items also make the guild category clickable.
			hasKingdomMessages = true;
			guildMessagesGlowingBackground.material = newMessagesMaterial;
		}
		else
		{
			if (guildMessagesGlowingBackground.material == newMessagesMaterial)
			{
				guildMessagesGlowingBackground.material = null;
			}
		}
	}

	/// <summary>
	/// Builds the battle report list: it sets the filter buttons' grayscale from the stored filter,
	/// parses each report, sorts newest first, filters, and hands the result to scrollManager.
	/// </summary>
	private void OnBattleReportsCallback(string response)
	{
        if (mainContainer.activeSelf)
        {
            SetFooter(0);
        }
        else
        {
            SetFooter(3);
        }

        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
        
        if (data.ContainsKey("error"))
        {
            Debug.Log("Error on receiving capaign data" + data["error"].ToString());
            return;
        }


		// Filter 0 leaves both buttons in colour; 1 greys the defend button and 2 greys the attack
		// button.
		if (currentBattleReportsFilter == 0)
        {
			GuiManager.gui.RemoveGrayscale(battleReportsFilerAttackButton, false);
			GuiManager.gui.RemoveGrayscale(battleReportsFilerDefendButton, false);
		}
		else if (currentBattleReportsFilter == 1)
        {
			GuiManager.gui.RemoveGrayscale(battleReportsFilerAttackButton, false);
			GuiManager.gui.SetToGrayscale(battleReportsFilerDefendButton, false);
		}
		else if (currentBattleReportsFilter == 2)
        {
			GuiManager.gui.SetToGrayscale(battleReportsFilerAttackButton, false);
			GuiManager.gui.RemoveGrayscale(battleReportsFilerDefendButton, false);
		}


		if (data.ContainsKey("battle_reports"))
        {
			var reports = data["battle_reports"] as List<object>;

			// Cleared so a second load replaces the list instead of adding duplicates.
			battleReports.Clear();
			
			for (int i = 0; i < reports.Count; i++)
			{
				var report = reports[i] as Dictionary<string, object>;
				
				BattleReport newBattleReport = new BattleReport();
				newBattleReport.id = int.Parse(report["id"].ToString());
				newBattleReport.timeStamp = int.Parse(report["created_at"].ToString());
				newBattleReport.isRead = bool.Parse(report["read"].ToString());
				newBattleReport.type = 1;
				newBattleReport.status = int.Parse(report["status"].ToString());

				newBattleReport.is_attack = bool.Parse(report["attack"].ToString());
				newBattleReport.won = bool.Parse(report["won"].ToString());

				newBattleReport.attacker = new BattleReportPlayer();
				newBattleReport.defender = new BattleReportPlayer();
				
				var data2 = report["opponent"] as Dictionary<string, object>;
				
				// The opponent fills the side the player is not on: defender in an attack,
				// attacker in a defence. The other side stays an empty BattleReportPlayer.
				if (newBattleReport.is_attack)
				{
					newBattleReport.defender = StaticData.ParseBattlePlayer(ref data2);
                    // A null opponent_type sets the side's type to -1.
                    if(report["opponent_type"] != null)
                        newBattleReport.defender.type = StaticData.BattleParticipantFromStringToType(report["opponent_type"].ToString());
                    else
                        newBattleReport.defender.type = -1;
                }
				else
				{
					newBattleReport.attacker = StaticData.ParseBattlePlayer(ref data2);
					if(report["opponent_type"] != null)
                        newBattleReport.attacker.type = StaticData.BattleParticipantFromStringToType(report["opponent_type"].ToString());
                    else
                        newBattleReport.attacker.type = -1;
				}

                if (report.ContainsKey("attacker_loot"))
                {
                    var attackerLootData = report["attacker_loot"] as Dictionary<string, object>;
                    if (attackerLootData != null)
                    {
                        newBattleReport.attacker.resources = StaticData.parseAsGameResource(attackerLootData, string.Empty);
                    }
                }

                if (report.ContainsKey("defender_loss"))
                {
                    var defLossData = report["defender_loss"] as Dictionary<string, object>;
                    if (defLossData != null)
                    {
                        newBattleReport.defender.resources = StaticData.parseAsGameResource(defLossData, string.Empty);
                    }
                }
				
				if (report.ContainsKey("stars"))
				{
					var stars = report["stars"] as List<object>;
					if (stars != null && stars.Count > 0)
					{
						newBattleReport.starsNames = new List<string>();
						for (int j = 0; j < stars.Count; j++)
						{
							newBattleReport.starsNames.Add(stars[j].ToString());
						}
					}
				}
				
				battleReports.Add(newBattleReport);
			}
			

			// Newest first: r2 is compared with r1, so a larger timeStamp comes earlier.
			battleReports.Sort((BattleReport r1, BattleReport r2) => { return r2.timeStamp.CompareTo(r1.timeStamp); });

			FilterReports (currentBattleReportsFilter);
			
			scrollManager.battleReports = filteredReports;

			scrollManager.transform.GetChild(0).GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
	
			scrollManager.scroller.ReloadData();
			scrollManagerScroller.verticalScrollbar.gameObject.SetActive(true);
		}


        CheckForNewMessages();
    }

	/// <summary>
	/// Fills filteredReports from battleReports: 1 keeps only attacks, 2 keeps only defences, and
	/// any other value keeps all.
	/// </summary>
	private void FilterReports(int filter)
	{
		filteredReports.Clear();
		for (int i = 0; i < battleReports.Count; i++)
		{
			BattleReport report = battleReports [i];
			
			if (filter == 1 && !report.is_attack)
			{
				continue;
			}
		
			if (filter == 2 && report.is_attack)
			{
				continue;
			}

			filteredReports.Add(report);

		}								
	}
	
	/// <summary>
	/// Each filter button toggles: choosing the active filter again goes back to 0 (all), for
	/// example 1 then attack gives 0. The choice is sent to the server without a callback, and the
	/// list is filtered locally at once.
	/// </summary>
	public void OnFilterBattleReports(int filter)
	{
		switch (filter)
		{
		case 1: //attack reports
				if (currentBattleReportsFilter == 1)
				{
					GuiManager.gui.RemoveGrayscale(battleReportsFilerDefendButton, false);
					currentBattleReportsFilter = 0;
				}
				else
				{
					GuiManager.gui.RemoveGrayscale(battleReportsFilerAttackButton, false);
					GuiManager.gui.SetToGrayscale(battleReportsFilerDefendButton, false);
					currentBattleReportsFilter = 1;
				}
			break;
		case 2: //defend reports
				if (currentBattleReportsFilter == 2)
				{
					GuiManager.gui.RemoveGrayscale(battleReportsFilerAttackButton, false);
					currentBattleReportsFilter = 0;
				}
				else
				{
					GuiManager.gui.SetToGrayscale(battleReportsFilerAttackButton, false);
					GuiManager.gui.RemoveGrayscale(battleReportsFilerDefendButton, false);
					currentBattleReportsFilter = 2;
				}

			break;
		default:
			break;
		}

		Dictionary<string, string> parameters = new Dictionary<string, string> ();
		parameters.Add ("filter_id", currentBattleReportsFilter.ToString());
		ApiService.instance.Call("battle/reports/filter/update.json", parameters, null, true);

		FilterReports (currentBattleReportsFilter);

		scrollManager.battleReports = filteredReports;
		// The scroller is cleared before reloading, since the list size can change.
		scrollManager.ClearScroller();

		scrollManager.scroller.ReloadData();
		scrollManagerScroller.verticalScrollbar.gameObject.SetActive(true);

	}

	public void OnDeleteAllBattleReports()
	{
		 GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("battlereports_delete_all_text"), DeleteAllReportsConfirm, null, "confirm_ok", "confirm_cancel");
	}

	private void DeleteAllReportsConfirm()
	{
		if (WindowsSounds.instance != null)
		{
			WindowsSounds.instance.Play(WindowsSounds.instance.MessagesDelete);
		}
		
		ApiService.instance.Call ("battle_reports/destroy_all.json", null, DeleteAllBattleReportsCallback, true);
	}
	
	/// <summary>
	/// On success the window goes back to the main screen, which reloads the category counts.
	/// </summary>
	private void DeleteAllBattleReportsCallback(string response)
	{
		var container = Json.Deserialize(response) as Dictionary<string, object>;
		
		if (container.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(container["error"].ToString(), null, "error_ok");
			return;
		}
		
		StaticData.ParseJsonData(container, true);
		HeaderManager.instance.Populate(true);

		OnBackClicked(true);
	}

	/// <summary>
	/// Builds the system message list. The fields read from each message's data depend on its type,
	/// and the System type takes its text from body.
	/// </summary>
	private void OnSystemMessagesCallback(string response)
	{
		if (mainContainer.activeSelf)
		{
			SetFooter(0);
		}
		else
		{
			// System messages use the conversations footer.
			SetFooter(1);
		}

		Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
		if (data.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			return;
		}
		
		StaticData.ParseJsonData(data, true);
		HeaderManager.instance.Populate(true);

		if (data.ContainsKey("system_messages"))
		{
			var messages = data["system_messages"] as List<object>;

			// A new list replaces the old one, and scrollManager is given the new reference below.
			sysMessages = new List<SystemMessage>(messages.Count);
		
			for (int i = 0; i < messages.Count; i++)
			{
				var message = messages[i] as Dictionary<string, object>;

				SystemMessage newMessage = new SystemMessage();
                newMessage.id = int.Parse(message["id"].ToString());
                newMessage.type = (SystemMessageType)int.Parse(message["type_id"].ToString());
                newMessage.createdAt = int.Parse(message["created_at"].ToString());
                newMessage.isShown = bool.Parse(message["is_shown"].ToString());

                var data2 = message["data"] as Dictionary<string, object>;
                if (newMessage.type == SystemMessageType.GemsPurchase)
                {
                    newMessage.amount = int.Parse(data2["amount"].ToString());
                }
                else if (newMessage.type == SystemMessageType.WonderContribution)
                {
                    // For this type the data keys 0 and 1 hold the position and the owner's name,
                    // and amount holds the amount.
                    newMessage.contributionPosition = int.Parse(data2["0"].ToString());
                    newMessage.wonderOwnerName = data2["1"].ToString();
                    newMessage.amount = int.Parse(data2["amount"].ToString());
                }
                else if (newMessage.type == SystemMessageType.KingdomKick)
                {
                    newMessage.kingdomName = data2["0"].ToString();
                    newMessage.kickedBy = data2["1"].ToString();
                }
                else if (newMessage.type == SystemMessageType.BlueprintEarned)
                {
                    newMessage.amount = int.Parse(data2["amount"].ToString());
                }
                else if (newMessage.type == SystemMessageType.System)
                {
                    newMessage.body = message["body"].ToString();
                }
                else
                {
                    // Any type not listed above reads only key 0 of the data as kingdomName.
                    newMessage.kingdomName = data2["0"].ToString();
                }

				sysMessages.Add(newMessage);
			}
			
			
			scrollManager.systemMessages = sysMessages;
			scrollManager.transform.GetChild(0).GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
			
			scrollManager.scroller.ReloadData();
			scrollManagerScroller.verticalScrollbar.gameObject.SetActive(true);
		}

        CheckForNewMessages();
    }

	/// <summary>
	/// Sets each category button from the server counts: a count below 1 greys it out and makes it
	/// not clickable, and a positive count makes it clickable and removes grayscale unless it is
	/// already glowing. It ends by showing the main screen.
	/// </summary>
	private void PopulateCategoryButtons(string response)
    {
        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
		
		if (data.ContainsKey("error"))
		{
			Debug.Log("Error on receiving messages data" + data["error"].ToString());
			return;
		}
		
		StaticData.ParseJsonData(data, true);
		HeaderManager.instance.Populate(true);
		
		if (data.ContainsKey("messages"))
		{
			if (int.Parse (data ["messages"].ToString ()) < 1) {
					hasPersonalMessages = false;
					GuiManager.gui.SetToGrayscale (personalMessagesGlowingBackground.gameObject, true);
			} else {
					hasPersonalMessages = true;
					if (personalMessagesGlowingBackground.material != newMessagesMaterial) {
							GuiManager.gui.RemoveGrayscale (personalMessagesGlowingBackground.gameObject, true);
					}
			}
		}

		// The guild button depends only on membership, not on a count.
		if (StaticData.MyGuild == null)
		{
			hasKingdomMessages = false;
			GuiManager.gui.SetToGrayscale(guildMessagesGlowingBackground.gameObject, true);
		}
		else
		{
			hasKingdomMessages = true;
			if (guildMessagesGlowingBackground.material != newMessagesMaterial)
			{
				GuiManager.gui.RemoveGrayscale(guildMessagesGlowingBackground.gameObject, true);
			}
		}


		if (data.ContainsKey("battle_reports"))
		{
			if (int.Parse (data ["battle_reports"].ToString ()) < 1) {
					hasBattleReportMessages = false;
					GuiManager.gui.SetToGrayscale (battleReportsGlowingBackground.gameObject, true);
			} else {
					hasBattleReportMessages = true;

					if (battleReportsGlowingBackground.material != newMessagesMaterial) {
							GuiManager.gui.RemoveGrayscale (battleReportsGlowingBackground.gameObject, true);
					}

			}
		}
               

        if (data.ContainsKey("system_messages"))
        {
            if (int.Parse(data ["system_messages"].ToString()) < 1) {
                hasSystemMessages = false;
                GuiManager.gui.SetToGrayscale(systemMessagesGlowingBackground.gameObject, true);
            } else {
                hasSystemMessages = true;

                if (systemMessagesGlowingBackground.material != newMessagesMaterial) {
                    GuiManager.gui.RemoveGrayscale(systemMessagesGlowingBackground.gameObject, true);
                }
                
            }
        }

        // Run last so the main screen appears only after the button states are set.
        SetMainScreenUI();
    }
}
