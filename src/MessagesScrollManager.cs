/*
 * Acts as the delegate of a CustomEnhancedScroller, giving it a cell count, cell heights and
 * populated cell views from one of three lists. Which list is used depends on the flags:
 * isConversations is checked first, then isBattleReports, and otherwise systemMessages is used.
 * Only conversations page: building the last conversation cell while pages remain advances
 * currentPage and invokes loadNextPageAction. cellViewPrefab must be set and GetNewPrefabSize
 * called before cells are sized. Scroll speed also toggles pixelPerfect on the main canvas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.CustomEnhancedScroller;

public class MessagesScrollManager : MonoBehaviour, ICustomEnhancedScrollerDelegate {
    public MessagesWindowScript messagesWindow;
    public CustomEnhancedScroller scroller;
    public Action loadNextPageAction;

    [HideInInspector]
    public bool isConversations;
    [HideInInspector]
    public bool isBattleReports;
    [HideInInspector]
    public bool isSystemMessage;
    [HideInInspector]
    public int totalPages;

    [HideInInspector]
    public int currentPage = 1;

    [HideInInspector]
    public CustomEnhancedScrollerCellView cellViewPrefab;

    [HideInInspector]
    public List<Conversation> conversations = new List<Conversation>();

    [HideInInspector]
    public List<BattleReport> battleReports = new List<BattleReport>();

    [HideInInspector]
    public List<SystemMessage> systemMessages = new List<SystemMessage>();

    private ScrollRect scrollRect;
    private float cellSize;
    /// <summary>
    /// This is the conversation count when the last page request was made. It starts at -1, so the
    /// first request is never blocked.
    /// </summary>
    private int pageRequestedAtCount = -1;
    private int requestedPage;

    void Awake() {
        // ScrollRect must sit on this same GameObject, because OnScrollValueChange reads its
        // velocity.
        scrollRect = GetComponent<ScrollRect>();
    }

    void Start() {
        this.scroller.Delegate = this;

        // Update the scroller padding so the first cell isn't right at the top
        transform.GetChild(0).GetComponent<VerticalLayoutGroup>().padding = new RectOffset(0, 0, 10, 10);
    }

    /// <summary>
    /// Every cell except System-type system messages uses this height, and it stays 0 until this
    /// method runs.
    /// </summary>
    public void GetNewPrefabSize() {
        cellSize = cellViewPrefab.GetComponent<RectTransform>().rect.height;
    }

    public void ClearScroller() {
        if (scroller.NumberOfCells != 0) {
            this.scroller.ClearCells();
        }
    }

    public int GetNumberOfCells(CustomEnhancedScroller scroller) {
        if (isConversations) {
            return conversations.Count;
        } else if (isBattleReports) {
            return battleReports.Count;
        } else {
            return systemMessages.Count;
        }
    }

    public float GetCellViewSize(CustomEnhancedScroller scroller, int dataIndex) {
        // The fixed 695 applies only when isSystemMessage is set and the item's type is System.
        if (isSystemMessage && systemMessages[dataIndex].type == SystemMessageType.System) {
            return 695;
        } else {
            return cellSize;
        }
    }

    public CustomEnhancedScrollerCellView GetCellView(CustomEnhancedScroller scroller, int dataIndex, int cellIndex) {
        // Conversations
        if (isConversations) {
            ConvesationItemScript cellView = scroller.GetCellView(cellViewPrefab) as ConvesationItemScript;

            cellView.Populate(conversations[dataIndex], messagesWindow);

            // For example, with totalPages 3, currentPage 1 and 20 conversations, building cell 19
            // sets currentPage to 2 and records 20. If cell 19 is rebuilt before new data arrives,
            // the count is still 20 and currentPage equals requestedPage, so no second request
            // goes out.
            if (currentPage < totalPages && dataIndex == conversations.Count - 1
                && !(conversations.Count == pageRequestedAtCount && currentPage == requestedPage)) {
                // currentPage moves forward before the page's data is loaded.
                currentPage++;
                requestedPage = currentPage;
                pageRequestedAtCount = conversations.Count;
                if (loadNextPageAction != null) {
                    loadNextPageAction();
                }
            }

            return cellView;
        } else if (isBattleReports) {
            BattleReportItemScript cellView = this.scroller.GetCellView(cellViewPrefab) as BattleReportItemScript;

            cellView.Populate(battleReports[dataIndex], messagesWindow);
            return cellView;
        } else { // SystemMessages
            SystemMessageScript cellView = this.scroller.GetCellView(cellViewPrefab) as SystemMessageScript;

            cellView.Populate(systemMessages[dataIndex], messagesWindow);
            return cellView;
        }
    }

    public void JumpToPosition(int dataIndex) {
        scroller.JumpToDataIndex(dataIndex);
    }

    public void OnScrollValueChange() {
        // Pixel-perfect rendering is turned off while the squared velocity is above 2.5 and back
        // on once it slows. The inner checks keep the same value from being assigned again.
        if (scrollRect.velocity.sqrMagnitude > 2.5f) {
            if (GuiManager.gui.mainCanvas.pixelPerfect) {
                GuiManager.gui.mainCanvas.pixelPerfect = false;
            }
        } else {
            if (!GuiManager.gui.mainCanvas.pixelPerfect) {
                GuiManager.gui.mainCanvas.pixelPerfect = true;
            }
        }
    }
}
