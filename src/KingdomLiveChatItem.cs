/*
 * One entry in the guild chat list, filled by ChatScript with a message or a troop request and
 * keeping a reference back to it. A click on the avatar or the donate button computes an anchor
 * from this item's screen position. ChatScript then opens the player menu or the unit chooser
 * there, flipped vertically when the item sits near the bottom.
 */
using UnityEngine;
using UnityEngine.UI;

public class KingdomLiveChatItem : MonoBehaviour
{
    public Sprite messageIcon, initWarIcon, lostWarIcon, winWarIcon, drawWarIcon, joinIcon, leaveIcon, kickIcon;

    public RectTransform rectTransform;

    public Image icon;
    public Text rank;
    public Text timeStamp;
    public Text playerName;
    public Text message;

    public Image amountSliderImage;
    public GameObject donateBtn;

    public Text eventMessage;

    ChatScript chatScript;
    string authorName;
    int authorId;

    public void PopulateSingleMessage(string message, string playerName, int timeStamp, ChatScript chatScript)
    {
        icon.sprite = messageIcon;

        this.playerName.text = playerName;
        this.message.text = message;
        this.timeStamp.text = StaticData.ServerUnixToLocalFormatedDateTime(timeStamp);
        this.chatScript = chatScript;
        authorName = playerName;
    }

    public void PopulateTroopsRequest(string message, string playerName, ChatScript chatScript)
    {
        icon.sprite = messageIcon;

        this.playerName.text = playerName;
        this.message.text = message;
        this.chatScript = chatScript;
    }

    public void OnAvatarClicked()
    {
        Vector2 position = rectTransform.position;
        // The anchor moves right by half the item width.
        position.x += rectTransform.rect.width / 2;

        int scaleFactor = 1;
        // Below 1.2 menu heights from the bottom the factor becomes -1 so ChatScript mirrors the
        // menu; a 200-high menu flips for items below y = 240.
        if (position.y < chatScript.playerMenu.rect.height * 1.2f) {
            scaleFactor = -1;
        }

        // In both cases the anchor drops by a seventh of the menu height.
        position.y -= chatScript.playerMenu.rect.height / 7;

        authorId = 0;        
        chatScript.OnOpenPlayerMenu(position, authorName, authorId, scaleFactor);
    }

    public void OnDonateTroopsClicked()
    {
        Vector2 position = rectTransform.position;

        int scaleFactor = 1;
        // Uses the same 1.2 threshold against the chooser height. A flipped chooser is moved down
        // by 0.7 of its height, otherwise by 0.31; a 100-high chooser for an item at y = 500 opens
        // at y = 469.
        if (position.y < chatScript.chooseUnitParent.rect.height * 1.2f) {
            scaleFactor = -1;
            position.y -= chatScript.chooseUnitParent.rect.height * 0.7f;
        } else {
            position.y -= chatScript.chooseUnitParent.rect.height * 0.31f;
        }

        chatScript.OnDonateTroopsClicked(position.y, scaleFactor);
    }
}
