/*
 * Renders one system message as a reusable cell in an enhanced scroller. Populate sets the read or
 * unread background and the local creation time, resets every optional section and the padding,
 * then enables the one section matching the message type and fills it from translations and
 * message fields. The cell keeps the message and its MessagesWindowScript, so DeleteMessage can
 * hand the message back. RefreshCellView re-reads the message at dataIndex from the window's
 * scroll manager and repopulates.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using EnhancedUI.CustomEnhancedScroller;

public class SystemMessageScript : CustomEnhancedScrollerCellView
{
	public Sprite newMessageBackground;
	public Sprite readMessageBackground;
	public Image background;
	public VerticalLayoutGroup backgroundGroup;
	public GameObject leftSeparator;
	public GameObject rightSeparator;
	public Text txtMessageDateTime;
	
	public GameObject gemsPurchasedParent;
	public Text txtGemsPurchaseMsg;
	public Text txtGemsAmount;
	
	public GameObject wonderContributorParent;
	public Text txtContributorMsg;
	public Text txtContributorBlueprintAmount;
	
	public Text txtKingdomMsg;
	public Text txtBigSysMessage;
	
	public GameObject blueprintsReceivedParent;
	public Text txtBlueprintMsg;
	public Text txtBlueprintsAmount;
	
	private MessagesWindowScript messagesScript;
	private SystemMessage message;
	
	public void Populate(SystemMessage message, MessagesWindowScript windowScript)
	{
		this.message = message;
		this.messagesScript = windowScript;
		
		if(this.message.isShown == true)
			background.sprite = readMessageBackground;
		else background.sprite = newMessageBackground;
		
		txtMessageDateTime.text = StaticData.ServerUnixToLocalFormatedDateTime(this.message.createdAt);
		
		// Cells are reused, so every section, both separators and the padding are reset here.
		// Without this, a System cell's hidden separators and large padding would carry over to
		// the next message shown in that cell.
		leftSeparator.SetActive(true);
		rightSeparator.SetActive(true);
		
		gemsPurchasedParent.SetActive(false);
		wonderContributorParent.SetActive(false);
		txtKingdomMsg.gameObject.SetActive(false);
		txtBigSysMessage.gameObject.SetActive(false);
		blueprintsReceivedParent.SetActive(false);
		
		backgroundGroup.padding = new RectOffset(0,0,0,0);
		
		if(this.message.type == SystemMessageType.GemsPurchase)
		{
			gemsPurchasedParent.SetActive(true);
			txtGemsPurchaseMsg.text = Translations.Translate("system_message_1");
			txtGemsAmount.text = StaticData.NumberFormat(this.message.amount);
		}
		else if(this.message.type == SystemMessageType.KingdomKick)
		{
			txtKingdomMsg.gameObject.SetActive(true);
			// Names are wrapped in rich-text color tags before going into the translated format.
			// The format string must provide placeholders {0} for the kingdom and {1} for the
			// kicker.
			string kingdomName = "<color=#ffc333>"+this.message.kingdomName+"</color>";
			string kickedBy = "<color=#ffc333>"+this.message.kickedBy+"</color>";
			txtKingdomMsg.text = string.Format(Translations.Translate("system_message_4"), kingdomName, kickedBy);
		}
		else if(this.message.type == SystemMessageType.KingdomLeave)
		{
			txtKingdomMsg.gameObject.SetActive(true);
			string kingdomName = "<color=#ffc333>"+this.message.kingdomName+"</color>";
			txtKingdomMsg.text = string.Format(Translations.Translate("system_message_5"), kingdomName);
		}
		else if(this.message.type == SystemMessageType.WonderContribution)
		{
			wonderContributorParent.SetActive(true);
			string position = "<color=#ffc333>"+this.message.contributionPosition+"</color>";
			string ownerName = "<color=#ffc333>"+this.message.wonderOwnerName+"</color>";
			// The contribution position is inserted as {0} and the wonder owner as {1}.
			txtContributorMsg.text = string.Format(Translations.Translate("system_message_3"), position, ownerName);
			txtContributorBlueprintAmount.text = this.message.amount.ToString();
		}
		else if(this.message.type == SystemMessageType.System)
		{
			leftSeparator.SetActive(false);
			rightSeparator.SetActive(false);
			
			// RectOffset takes left, right, top, bottom, so only System messages get 70, 60, 90
			// and 50 of inner padding around the large body text.
			backgroundGroup.padding = new RectOffset(70,60,90,50);
			
			txtBigSysMessage.gameObject.SetActive(true);
			txtBigSysMessage.text = this.message.body;
		}
		else
		{
			// Every type not matched above, including any added later, is shown as a
			// blueprints-received message.
			blueprintsReceivedParent.SetActive(true);
			txtBlueprintMsg.text = Translations.Translate("system_message_2");
			txtBlueprintsAmount.text = this.message.amount.ToString();
		}
	}
	
	public void DeleteMessage()
	{
		messagesScript.DeleteSystemMessage(message);
	}
	
	public override void RefreshCellView()
	{
		// Relies on Populate having already run, because messagesScript is set only there.
		SystemMessage message = messagesScript.scrollManager.systemMessages[this.dataIndex];
		
		Populate(message, this.messagesScript);
	}
}
