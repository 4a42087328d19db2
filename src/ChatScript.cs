/*
 * Drives a sliding guild chat panel. Update moves the panel open or shut with damped motion. Sent
 * messages and troop requests become new items at the top of the scroller. A small player menu and
 * a unit chooser grow in from zero scale through coroutines. Chat items created here call back
 * into this component with a screen position and a vertical flip factor. The static instance is
 * set on every level load, and HideChat uses it to close the panel from other code.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ChatScript : MonoBehaviour
{
    /// <summary>
    /// Set in OnLevelWasLoaded even when the object is then deactivated, which is why HideChat
    /// checks both null and activity.
    /// </summary>
    public static ChatScript instance;

    public RectTransform chatRectTransform;
    public Transform openButtonArrow;
    public Text kingdomName;

    public GameObject singleMessagePrefab;
    public GameObject reinforcementItemPrefab;
    public Transform scrollerContent;
    public InputField singleMessageInputField;

    public RectTransform playerMenu;
    public Text playerMenuNamelbl;
    /// <summary>
    /// Id stored by OnOpenPlayerMenu; the profile and visit handlers act on it.
    /// </summary>
    int clickedPlayerId;

    // Slide
    bool isInTransition;
    /// <summary>
    /// True while the panel is slid out; OnSlideMenuClicked picks the destination from its old
    /// value before flipping it.
    /// </summary>
    bool isChatOpen;
    Vector2 slideDestination;
    /// <summary>
    /// Velocity that SmoothDamp carries from frame to frame; it has to live in a field for the
    /// damping to accumulate.
    /// </summary>
    Vector2 refSpeed = Vector2.zero;
    float dampTime = 0.15f;

    /// <summary>
    /// Copy of the input text kept by OnInputFieldValueChange; the emptiness checks read this copy
    /// rather than the field.
    /// </summary>
    string inputFieldValue;

    float showPlayerMenuStep = 0.15f;
    /// <summary>
    /// Callers pass 1 or -1; -1 mirrors the menu's grow animation vertically while its children are
    /// counter-flipped.
    /// </summary>
    int playerMenuScaleFactor = 1;
    
    // Choose unit 
    public RectTransform chooseUnitParent;

    public VerticalLayoutGroup chooseUnitParentVG;
    public ContentSizeFitter chooseUnitParentCSF;
    public HorizontalLayoutGroup scrollerChooseUnitVG;
    public ContentSizeFitter scrollerChooseUnitCSF;

    public Transform chooseUnitScrollerContent;
    public GameObject chooseUnitItem;
    public GameObject fakeButton;

    /// <summary>
    /// Closes the panel only when it exists, is active and is open, reusing the same toggle as the
    /// slide button.
    /// </summary>
    public static void HideChat()
    {
        if (instance != null && instance.gameObject.activeSelf) {
            if (instance.isChatOpen) {
                instance.OnSlideMenuClicked();
            }
        }
    }

    void OnLevelWasLoaded(int level)
    {
        // Chat is shown only when the player has a guild, and the guild name is read only after
        // that check, so a null guild is never dereferenced.
        gameObject.SetActive(StaticData.MyGuild != null);
        if (gameObject.activeSelf) {
            kingdomName.text = StaticData.MyGuild.name;
        }
        
        instance = this;
    }

    void Update()
    {
        if (isInTransition) {
            // Eases toward the destination with a 0.15 s damp time; within 2 units the position
            // snaps and the transition ends, so Update stops moving it.
            chatRectTransform.anchoredPosition = Vector2.SmoothDamp(chatRectTransform.anchoredPosition, slideDestination, ref refSpeed, dampTime);
            if (Vector2.Distance(chatRectTransform.anchoredPosition, slideDestination) < 2) {
                isInTransition = false;
                chatRectTransform.anchoredPosition = slideDestination;
            }
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (!string.IsNullOrEmpty(inputFieldValue))
                OnSendMessageClicked();
        }
    }

    public void OnSlideMenuClicked()
    {
        RadialOverlay.instance.Hide();

        // Opening shifts the panel by its width minus 4 and closing returns it to the origin; a
        // 300-wide panel opens to x = 296.
        slideDestination = isChatOpen ? Vector2.zero : new Vector2(chatRectTransform.rect.width - 4, 0);
        isChatOpen = !isChatOpen;
        // Mirrors the arrow horizontally while open so it points the other way.
        openButtonArrow.localScale = new Vector3(isChatOpen ? -1 : 1, 1, 1);

        isInTransition = true;
    }

    public void OnInputFieldValueChange(string newValue)
    {
        inputFieldValue = newValue;
    }

    public void OnSendMessageClicked()
    {
        if (string.IsNullOrEmpty(inputFieldValue)) {
            return;
        }
        
        // Placing the item first among its siblings puts the newest entry at the top; scale is
        // reset after reparenting.
        GameObject textObj = (GameObject)Instantiate(singleMessagePrefab);
        textObj.transform.SetParent(scrollerContent);
        textObj.transform.SetAsFirstSibling();
        textObj.transform.localScale = Vector3.one;
        // Text is read from the field itself while emptiness was checked on inputFieldValue;
        // clearing both afterwards keeps the Return key from sending again.
        textObj.GetComponent<KingdomLiveChatItem>().PopulateSingleMessage(singleMessageInputField.text, StaticData.Player.name, ServerTime.GetTime(), this);

        singleMessageInputField.text = string.Empty;
        inputFieldValue = string.Empty;
    }

    public void OnRequestTroopsClicked()
    {
        if (string.IsNullOrEmpty(inputFieldValue))
            return;

        GameObject textObj = (GameObject)Instantiate(reinforcementItemPrefab);
        textObj.transform.SetParent(scrollerContent);
        textObj.transform.SetAsFirstSibling();
        textObj.transform.localScale = Vector3.one;
        KingdomLiveChatItem item = textObj.GetComponent<KingdomLiveChatItem>();
        item.PopulateTroopsRequest(singleMessageInputField.text, StaticData.Player.name, this);
        // Follows the send path but uses the reinforcement prefab, passes no timestamp and hides
        // the donate button on this locally created item.
        item.donateBtn.SetActive(false);

        singleMessageInputField.text = string.Empty;
        inputFieldValue = string.Empty;
    }

    public void OnOpenPlayerMenu(Vector2 position, string playerName, int playerId, int scaleFactor)
    {
        // No menu opens for the local player's own id.
        if(playerId == StaticData.Player.id)
            return;

        fakeButton.SetActive(true);
        playerMenu.gameObject.SetActive(true);
        playerMenu.position = position;

        playerMenuScaleFactor = scaleFactor;
        // Each child's y scale is set to the factor, so with -1 the contents are flipped back
        // upright while ShowPlayerMenu drives the parent's y scale negative.
        foreach (Transform child in playerMenu.transform) {
            Vector3 scale = child.localScale;
            scale.y = playerMenuScaleFactor;
            child.localScale = scale;
        }

        // The name and id are set in the same frame the coroutine starts, before the menu is
        // drawn.
        StartCoroutine(ShowPlayerMenu());

        playerMenuNamelbl.text = playerName;
        clickedPlayerId = playerId;
    }

    IEnumerator ShowPlayerMenu()
    {
        playerMenu.localScale = Vector3.zero;
        // Grows by 0.15 per frame until x passes 1; from 0 it takes seven steps and stops at about
        // 1.05, with y at about 1.05 times the factor.
        while (playerMenu.localScale.x <= 1) {
            playerMenu.localScale += new Vector3(showPlayerMenuStep, showPlayerMenuStep * playerMenuScaleFactor, showPlayerMenuStep);
            yield return new WaitForEndOfFrame();
        }
    }

    public void OnPlayerProfileClicked()
    {
        // Both menu actions use the id stored when the menu opened and then hide the menu.
        GuiManager.gui.ShowProfileWindow(clickedPlayerId, true);
        playerMenu.gameObject.SetActive(false);
    }

    public void OnPlayerVisitClicked()
    {
        Village.instance.ShowNeighbor(clickedPlayerId, playerMenuNamelbl.text, -1);
        GuiManager.gui.OpenWindow((int)StaticData.Windows.NeighborCastle);
        playerMenu.gameObject.SetActive(false);
    }

    public void OnDonateTroopsClicked(float positionY, int scaleFactor)
    {
        StartCoroutine(ShowChooseUnit(positionY, scaleFactor));
    }

    IEnumerator ShowChooseUnit(float positionY, int scaleFactor)
    {
        // Redraw
        chooseUnitParentVG.enabled = true;
        chooseUnitParentCSF.enabled = true;
        scrollerChooseUnitVG.enabled = true;
        scrollerChooseUnitCSF.enabled = true;

        // Layout components are switched on first so the rebuilt list is laid out, and the
        // previous items are destroyed.
        foreach (Transform child in chooseUnitScrollerContent) {
            Destroy(child.gameObject);
        }

        // The chooser is activated at zero scale so its layout can be worked out while it is
        // invisible.
        chooseUnitParent.gameObject.SetActive(true);
        chooseUnitParent.localScale = Vector3.zero;

        yield return new WaitForEndOfFrame();

        // Add max allowed possible items - 15
        for (int i = 0; i < 15; i++) {
            // Once five items exist, one frame is allowed for layout and then all four layout
            // components are disabled, so the remaining items are added without automatic layout.
            if (i > 4 && chooseUnitParentCSF.enabled) {
                yield return new WaitForEndOfFrame();
                chooseUnitParentCSF.enabled = false;
                chooseUnitParentVG.enabled = false;
                scrollerChooseUnitCSF.enabled = false;
                scrollerChooseUnitVG.enabled = false;
            }
            
            GameObject unitItem = (GameObject)Instantiate(chooseUnitItem);

            unitItem.transform.SetParent(chooseUnitScrollerContent);
            unitItem.transform.localScale = Vector3.one;
        }

        yield return new WaitForEndOfFrame();

        chooseUnitParentCSF.enabled = false;
        chooseUnitParentVG.enabled = false;
        scrollerChooseUnitCSF.enabled = false;
        scrollerChooseUnitVG.enabled = false;

        yield return new WaitForEndOfFrame();

        fakeButton.SetActive(true);

        // Shares playerMenuScaleFactor with the player menu and counter-flips the children the
        // same way OnOpenPlayerMenu does.
        playerMenuScaleFactor = scaleFactor;
        foreach (Transform child in chooseUnitParent) {
            Vector3 scale = child.localScale;
            scale.y = scaleFactor;
            child.localScale = scale;
        }

        // Only y comes from the caller; x and z keep the chooser's current world position.
        chooseUnitParent.position = new Vector3(chooseUnitParent.position.x, positionY, chooseUnitParent.position.z);

        // Same grow-in as ShowPlayerMenu: 0.15 per frame until x passes 1.
        while (chooseUnitParent.localScale.x <= 1) {
            chooseUnitParent.localScale += new Vector3(showPlayerMenuStep, showPlayerMenuStep * playerMenuScaleFactor, showPlayerMenuStep);
            yield return new WaitForEndOfFrame();
        }
    }
}
