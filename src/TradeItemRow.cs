/*
 * Shows one trade as a cell in a scroller: two goods with signed amounts, a trader label and one
 * action button, and sends that action to the server. The left side always holds what the local
 * player gains: the needed good for their own offers, the offered good for anyone else's. A click
 * cancels an own offer, accepts a player trade, or runs an NPC trade when the id is 0. On success
 * the response goes into StaticData, the trade leaves the window's list, and the row shrinks away
 * before its scroller is rebuilt. RefreshCellView repopulates from the window's list at dataIndex,
 * so an earlier Populate must have set tradeInstance and isMyOffer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.CustomEnhancedScroller;
using MiniJSON;

public class TradeItemRow : CustomEnhancedScrollerCellView
{
	private const int DiscoveryPointsCost = 1;

	public Image leftResourceImage;
	public Image rightResourceImage;

	public Text leftResourceText;
	public Text rightResourceText;

	public GameObject iconGuildOnly;
	public Text txtPlayerName;
	public Text txtOtherName;
	public Text txtButtonLabel;
	
	public GameObject otherPlayerContainer;

	/// <summary>
	/// The trade shown; the success handlers remove this same reference from the window's lists.
	/// </summary>
	public Trade TradeItem;
	
	private TradeWindowScript tradeInstance;
	private bool isMyOffer;
	/// <summary>
	/// Scale removed per frame: from scale 1 it takes 15 frames to reach x &lt;= 0 (1 - 15*0.07 =
	/// -0.05).
	/// </summary>
	private float removeItemStep = 0.07f;
    
	/// <summary>
	/// Set only for other players' trades; OnRowClick checks it only on that path.
	/// </summary>
	private bool isPurchasable = true;


	public void Populate(Trade tradeItem, bool isMyOffer, TradeWindowScript tradeWindow)
	{
		TradeItem = tradeItem;
		tradeInstance = tradeWindow;
		this.isMyOffer = isMyOffer;

		var needResource = Translations.Translate($"good_{TradeItem.need_good.good_id}");
		var offerResource = Translations.Translate($"good_{TradeItem.offer_good.good_id}");


		if (this.isMyOffer)
		{
			leftResourceImage.sprite = TradeItem.need_good_icon;
			rightResourceImage.sprite = TradeItem.offer_good_icon;

			leftResourceText.text =
				$"+{StaticData.NumberFormat(TradeItem.need_amount)} {needResource}";
			rightResourceText.text =
				$"-{StaticData.NumberFormat(TradeItem.offer_amount)} {offerResource}";
			
			//Only display 'Cancel' button
			txtButtonLabel.text = Translations.Translate("trade_menu_my_offers_btn_cancel");
		}
		else
		{
			leftResourceImage.sprite = TradeItem.offer_good_icon;
			rightResourceImage.sprite = TradeItem.need_good_icon;

			leftResourceText.text =
				$"+{StaticData.NumberFormat(TradeItem.offer_amount)} {offerResource}";
			rightResourceText.text =
				$"-{StaticData.NumberFormat(TradeItem.need_amount)} {needResource}";
			
			//We disable the Button if the players has not enough goods for this trade.
			// We check if the player has at least the goods he needs to accetp this trade.
			if (!StaticData.MyGoods.ContainsKey(TradeItem.need_good.good_id) ||
			    TradeItem.need_amount > StaticData.MyGoods[TradeItem.need_good.good_id])
			{
				GuiManager.gui.SetToGrayscale(txtButtonLabel.transform.parent.gameObject, true);
				
				// Set to Grayscale only the need_good's Icon
				GuiManager.gui.SetToGrayscale(rightResourceImage.gameObject, false);
				
				// Rich text is switched on only while the red colour tag is shown, and switched
				// off on the other path, because recycled cells keep their old setting.
				rightResourceText.supportRichText = true;
				rightResourceText.text =
					$"<color=red>-{StaticData.NumberFormat(TradeItem.need_amount)}</color> {needResource}";

				isPurchasable = false;
			}
			else
			{
				GuiManager.gui.RemoveGrayscale(txtButtonLabel.transform.parent.gameObject, true);
				
				// Remove Grayscale only the need_good's Icon
				GuiManager.gui.RemoveGrayscale(rightResourceImage.gameObject, false);

				rightResourceText.supportRichText = false;

				isPurchasable = true;
			}

			//Only display 'Accept' button
			txtButtonLabel.text = Translations.Translate("trade_menu_trade_btn_accept");
		}

		
		// Every name element is hidden first because cells are reused, then the branches below
		// turn on exactly one.
		otherPlayerContainer.SetActive(false);
		iconGuildOnly.gameObject.SetActive(false);
		txtOtherName.gameObject.SetActive(false);


		// A guild-only trade from the player's own guild shows the guild icon and trader name,
		// whether or not the offer is the player's own.
		if (TradeItem.guild_only && StaticData.MyGuild != null && StaticData.MyGuild.id == TradeItem.guildId)

		{
			otherPlayerContainer.SetActive(true);

			iconGuildOnly.SetActive(true);

			txtPlayerName.text = TradeItem.trader_name;
		}

		else if (TradeItem.id != 0 && !this.isMyOffer)
		{
			// Check if this trade is from another guildmember and show the name of this member
			if (StaticData.MyGuild != null && StaticData.MyGuild.id == TradeItem.guildId)
			{
				otherPlayerContainer.SetActive(true);

				iconGuildOnly.SetActive(true);

				txtPlayerName.text = TradeItem.trader_name;
			}

			else
			{
				txtOtherName.gameObject.SetActive(true);

				txtOtherName.text = TradeItem.trader_name;
			}
		}
		else
		{
			//Player does not want to know his own name or the name of NPCs
			txtOtherName.gameObject.SetActive(true);

			if (!this.isMyOffer)
			{
				// NPC names come from a translation key built from the needed good's id.
				txtOtherName.text = Translations.Translate($"good_{TradeItem.need_good.good_id}_npc");
			}
			else
			{
				txtOtherName.text = TradeItem.trader_name;
			}
		} 
	}

	public void OnRowClick()
	{
		if (isMyOffer)
		{
			ApiService.instance.Call("trades/cancel/" + TradeItem.id + ".json", null, OnCancelRequestDone);
		}
		else
		{
			//If the trade is not purchasable we don't do anything on click
			if (!isPurchasable)
				return;
			//It is a existing player trade, otherwise a NPC trade 
			if (TradeItem.id != 0)
			{
				ApiService.instance.Call("trades/accept/" + TradeItem.id + ".json", null, OnAcceptRequestDone);
			}
			else
			{
				// The NPC trade path gives the needed good's id first and then the offered good's
				// id.
				ApiService.instance.Call(string.Format("trades/npc_trade/{0}/{1}.json", TradeItem.need_good.good_id, TradeItem.offer_good.good_id), null, OnAcceptRequestDone, false);
			}
		}
	}
	
	private void OnCancelRequestDone(string response)
	{
		// The response must be a JSON object; an error key shows a dialog and leaves the row and
		// lists unchanged.
		Dictionary<string, object> data = Json.Deserialize (response) as Dictionary<string, object>;

		if (data.ContainsKey ("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			return;
		}
        
		StaticData.ParseJsonData(data, true);

		//Update all goods in header
		HeaderManager.instance.Populate(true);

		// The list is reassigned to the scroll manager so that PopulateScroll in RemoveTrade
		// rebuilds without this trade.
		tradeInstance.myTradesList.Remove(TradeItem);
		tradeInstance.scrollManagerMyOffers.trades = tradeInstance.myTradesList;
        
		StartCoroutine(RemoveTrade());
        
		GuiManager.gui.ShowFadeOutText(Translations.Translate("trade_cancel"), 2f, 2f, transform.position.y);
	}

	private void OnAcceptRequestDone(string response)
	{
		Dictionary<string, object> data = Json.Deserialize (response) as Dictionary<string, object>;

		if (data.ContainsKey ("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString(), null, "error_ok");
			return;
		}
        
		StaticData.ParseJsonData(data, true);

		//Update all goods in header
		HeaderManager.instance.Populate(true);
		
		// Accepting changes the player's goods, so the window's filter amounts are recounted
		// before the row goes away.
		tradeInstance.UpdateFilterGoodsAmount();
		tradeInstance.tradesList.Remove(TradeItem);
		tradeInstance.scrollManagerOffers.trades = tradeInstance.tradesList;
        
        
		StartCoroutine(RemoveTrade());
		
		GuiManager.gui.ShowFadeOutText(Translations.Translate("trade_successful"), 2f, 2f, transform.position.y);
	}

	private IEnumerator RemoveTrade()
	{
		// The scale is restored after the shrink because PopulateScroll reuses this cell view for
		// another trade.
		Vector3 originalScale = transform.localScale;
		while(transform.localScale.x > 0)
		{
			transform.localScale -= new Vector3(removeItemStep, removeItemStep, removeItemStep);
			yield return new WaitForEndOfFrame();
		}
		transform.localScale = originalScale;
        
		if(isMyOffer)
		{
			tradeInstance.scrollManagerMyOffers.PopulateScroll();
			tradeInstance.scrollManagerMyOffers.scroller.RefreshActiveCellViews();
		}
		else
		{
			tradeInstance.scrollManagerOffers.PopulateScroll();
			tradeInstance.scrollManagerOffers.scroller.RefreshActiveCellViews();
		}
	}

	public override void RefreshCellView()
	{
		if(isMyOffer)
		{
			// dataIndex indexes the list of the scroller this row belongs to, as chosen by
			// isMyOffer.
			Trade item = tradeInstance.scrollManagerMyOffers.trades[dataIndex];
			Populate(item, true, tradeInstance);
		}
		else
		{
			Trade item = tradeInstance.scrollManagerOffers.trades[dataIndex];
			Populate(item, false, tradeInstance);
		}
	}
}
