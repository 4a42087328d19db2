/*
 * Runs a three-part trading window: browsing other players' offers, creating an offer and listing
 * the player's own offers, each shown by toggling sub-menu objects. Browsing sends the chosen
 * filters, the guild-only flag and a page number to trades.json, turns each returned entry into a
 * Trade, appends it to tradesList and hands that same list to scrollManagerOffers, which calls
 * LoadNextPage when its last row is shown. Creating keeps two goods and two amounts in fields
 * mirrored to input fields, holds the right amount within stock and both amounts within a 1:2
 * ratio of each other, then posts them in a URL. The player's own offers are fetched on open and
 * after a successful creation, and the rebuildMyOffers flag decides whether that reply fills the
 * scroller or only enables the my-offers button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.CustomEnhancedScroller;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;


public class TradeWindowScript : WindowScript
{
    public GameObject MainButtons, subMenuTrade, subMenuMyOffers, subMenuCreateOffer, btnBack;
    public Text Title;
    public Image btnTrade, btnCreateOffer, btnMyOffers;
    public Button myOffersButton;
    public GameObject TradeRowItem;


    public GameObject btnGuildTick;
    public GameObject leftFilterPlaceholder, rightFilterPlaceholder;
    public Image leftFilterIcon, rightFilterIcon;
    public Text leftFilterText, rightFilterText;
    public Button leftFilterbtnClear, rightFilterbtnClear;

    public GameObject leftFilterBuyText, rightFilterSellText;

    public GameObject guildOnlyGO, makeOfferGuildOnlyGO;

    /// <summary>
    /// Good ids used as browse filters; 0 means no filter, and GetOffers then leaves the matching
    /// parameter out of the request.
    /// </summary>
    public int leftFilterGoods, rightFilterGoods;
    /// <summary>
    /// When true, GetOffers adds guild_only=1 to every page request; reset to false each time the
    /// offers sub-menu opens.
    /// </summary>
    private bool TradeGuildOnly = false;


    public GameObject leftCreatePlaceholder, rightCreatePlaceholder;
    public GameObject leftCreateItemHolder, rightCreateItemHolder;

    public GameObject createGuildOnlyTick;
    public InputField leftResourceAmount, rightResourceAmount;
    public Image leftCreateImage, rightCreateImage;
    public Text txtLeftCreateAmount, txtRightCreateAmount;
    public ButtonHoldDownState leftSideLeft, leftSideRight, rightSideLeft, rightSideRight;
    /// <summary>
    /// Sent as the last URL segment of the create call, lowercased to "true" or "false".
    /// </summary>
    private bool CreateGuildOnly = false;

    /// <summary>
    /// Chosen good ids for the create form, 0 while a side is unset; the right side must be a good
    /// the player holds, the left side need not be.
    /// </summary>
    public int leftCreateGoods, rightCreateGoods;
    /// <summary>
    /// Amounts for the create form; the handlers below write them and then rewrite the matching
    /// InputField text, so field and text are meant to stay in step.
    /// </summary>
    private int leftCreateGoodsAmount, rightCreateGoodsAmount;

    [HideInInspector]
    public List<Trade> tradesList = null;

    [HideInInspector]
    public List<Trade> myTradesList = null;

    public TradesScrollManager scrollManagerOffers, scrollManagerMyOffers;

    /// <summary>
    /// Set after an offer is created so that opening my offers refetches, and so the next my-trades
    /// reply fills the scroller instead of only updating the button.
    /// </summary>
    private bool rebuildMyOffers = false;

    /// <summary>
    /// The popup opened by the most recent filter or create click; the right-side choose handlers
    /// use it to keep the popup open when the player lacks the good.
    /// </summary>
    private TradeGoodsPopup goodsPopup;

    public ScaleInScript[] scaleInScripts;

    public GameObject nothingFoundText;

    /// <summary>
    /// Both arrow buttons of a side share one handler, which adds whatever value the button passes,
    /// so direction comes from the sign of that value.
    /// </summary>
    void Awake()
    {
        leftSideLeft.CallbackMethod = OnLeftCreateValueChangeClick;
        leftSideRight.CallbackMethod = OnLeftCreateValueChangeClick;
        rightSideLeft.CallbackMethod = OnRightCreateValueChangeClick;
        rightSideRight.CallbackMethod = OnRightCreateValueChangeClick;
    }

    /// <summary>
    /// The my-trades request is sent here so that its reply, with rebuildMyOffers false, enables or
    /// greys the my-offers button on the main screen.
    /// </summary>
    public override void OnOpenCallback()
    {
        ShowInitialScreen();
        GetMyOffers();
    }

    /// <summary>
    /// Clears both lists and disables both scroll managers so the next opening starts from an empty
    /// state.
    /// </summary>
    public override void OnCloseCallback()
    {
        ResetOffers();
        ResetMyOffers();
        if (WindowsSounds.instance != null)
        {
            WindowsSounds.instance.StopTradeAmbient();
        }
    }

    /// <summary>
    /// scrollManagerOffers.trades is the same list object as tradesList after a reply, so clearing
    /// one empties the other; the page counter goes back to 1 because GetCellView increments it
    /// while scrolling.
    /// </summary>
    private void ResetOffers()
    {
        scrollManagerOffers.ClearScroller();
        scrollManagerOffers.trades.Clear();
        if (tradesList != null)
        {
            tradesList.Clear();
            tradesList = null;
        }

        scrollManagerOffers.currentPage = 1;

        scrollManagerOffers.enabled = false;
    }

    private void ResetMyOffers()
    {
        scrollManagerMyOffers.ClearScroller();
        scrollManagerMyOffers.trades.Clear();
        if (myTradesList != null)
        {
            myTradesList.Clear();
            myTradesList = null;
        }
        scrollManagerMyOffers.enabled = false;
    }

    public override void PopulateWindow()
    {
        StartCoroutine(ScaleInButtons());
        if (WindowsSounds.instance != null)
        {
            WindowsSounds.instance.PlayTradeAmbient();
        }
    }

    /// <summary>
    /// Every button is hidden at once, then after one frame each starts scaling in 0.06 s after the
    /// previous one; with four buttons the last starts about 0.24 s after the frame ends.
    /// </summary>
    IEnumerator ScaleInButtons()
    {
        for (int i = 0; i < scaleInScripts.Length; i++)
        {
            scaleInScripts[i].isRunning = false;
            scaleInScripts[i].transform.localScale = Vector3.zero;
        }

        yield return new WaitForEndOfFrame();

        for (int i = 0; i < scaleInScripts.Length; i++)
        {
            yield return new WaitForSeconds(0.06f);
            scaleInScripts[i].StartScaleIn();
        }
    }

    void ShowInitialScreen()
    {
        MainButtons.SetActive(true);
        subMenuCreateOffer.SetActive(false);
        subMenuMyOffers.SetActive(false);
        subMenuTrade.SetActive(false);
        btnBack.SetActive(false);

        nothingFoundText.SetActive(false);

        Title.text = Translations.Translate("trade_menu_title");

        // Reassigned every time the main screen is shown, so the browse scroller requests further
        // pages through this window's LoadNextPage.
        scrollManagerOffers.loadNextPageAction = LoadNextPage;

        if (tradesList != null)
        {
            tradesList.Clear();
        }

        // Reflects whatever myTradesList holds now; the reply from GetMyOffers refreshes it again
        // when it arrives.
        SetMyOffersButton();
    }

    public void LoadNextPage()
    {
        GetOffers(scrollManagerOffers.currentPage);
    }

    public void OnBackClick()
    {
        ShowInitialScreen();
        StartCoroutine(ScaleInButtons());
    }

    /// <summary>
    /// Every menu id clears all filter and create selections to 0 before branching: 1 opens
    /// browsing and fetches page 1, 2 opens the empty create form, 3 shows own offers; any other id
    /// only hides the main buttons and shows Back.
    /// </summary>
    public void OnSubMenuClick(int menu_id)
    {
        MainButtons.SetActive(false);
        btnBack.SetActive(true);
        leftFilterGoods = 0;
        rightFilterGoods = 0;
        leftCreateGoods = 0;
        rightCreateGoods = 0;
        leftCreateGoodsAmount = 0;
        rightCreateGoodsAmount = 0;
        if (menu_id == 1) //offers
        {
            TradeGuildOnly = false;
            Title.text = Translations.Translate("trade_offers_title");
            subMenuTrade.SetActive(true);
            subMenuCreateOffer.SetActive(false);
            subMenuMyOffers.SetActive(false);

            btnGuildTick.SetActive(TradeGuildOnly);

            leftFilterBuyText.SetActive(false);
            leftFilterIcon.gameObject.SetActive(false);
            leftFilterText.gameObject.SetActive(false);
            leftFilterbtnClear.gameObject.SetActive(false);
            leftFilterPlaceholder.SetActive(true);


            rightFilterSellText.SetActive(false);
            rightFilterIcon.gameObject.SetActive(false);
            rightFilterText.gameObject.SetActive(false);
            rightFilterbtnClear.gameObject.SetActive(false);
            rightFilterPlaceholder.SetActive(true);

            ResetOffers();
            GetOffers(1);

            // The guild-only toggle is offered only when the player belongs to a guild.
            guildOnlyGO.SetActive(StaticData.MyGuild != null);
        }
        else if (menu_id == 2) //create
        {
            scrollManagerMyOffers.ClearScroller();
            Title.text = Translations.Translate("trade_create_title");
            subMenuTrade.SetActive(false);
            subMenuCreateOffer.SetActive(true);
            subMenuMyOffers.SetActive(false);

            leftCreatePlaceholder.SetActive(true);
            rightCreatePlaceholder.SetActive(true);

            leftCreateItemHolder.SetActive(false);
            rightCreateItemHolder.SetActive(false);

            CreateGuildOnly = false;
            // A guildId of 0 hides the guild-only option; otherwise the tick is shown unticked to
            // match CreateGuildOnly.
            if (StaticData.Player.guildId == 0)
            {
                makeOfferGuildOnlyGO.SetActive(false);
            }
            else
            {
                createGuildOnlyTick.SetActive(CreateGuildOnly);
            }
        }
        else if (menu_id == 3) //my offers
        {
            Title.text = Translations.Translate("trade_myoffers_title");
            subMenuTrade.SetActive(false);
            subMenuCreateOffer.SetActive(false);
            subMenuMyOffers.SetActive(true);
            // After a new offer the list is fetched again and the reply fills the scroller;
            // otherwise the list cached from the last fetch is shown directly.
            if (rebuildMyOffers)
            {
                GetMyOffers();                
            }
            else
            {
                scrollManagerMyOffers.enabled = true;
                scrollManagerMyOffers.trades = myTradesList;
                scrollManagerMyOffers.PopulateScroll();
            }
        }
    }

    public void OnStartBlinkEffect(int btn_id)
    {
        StartCoroutine(BlinkingMainMenu(btn_id));
    }

    /// <summary>
    /// Alternates the button alpha between 0.5 and 1 every 0.07 s for max steps, then opens the
    /// sub-menu; id 1 gives 10 steps (about 0.7 s), id 2 gives 4, id 3 opens at once. With an even
    /// step count the last step has odd cnt, so the button ends fully opaque. Any id other than 1
    /// or 2 keeps 10 steps and blinks the my-offers image.
    /// </summary>
    IEnumerator BlinkingMainMenu(int btn_id)
    {
        int max = 10;
        if (btn_id == 2) //create
        {
            max = 4;
        }
        else if (btn_id == 3)
        {
            max = 0;
        }
        int cnt = 0;
        while (cnt < max)
        {
            yield return new WaitForSeconds(0.07f);

            Color tmpColor = new Color(1, 1, 1, cnt % 2 == 0 ? 0.5f : 1f);

            if (btn_id == 1) //offers
            {
                btnTrade.color = tmpColor;
            }
            else if (btn_id == 2) //create
            {
                btnCreateOffer.color = tmpColor;
            }
            else //my offers
            {
                btnMyOffers.color = tmpColor;
            }

            cnt++;
        }
        OnSubMenuClick(btn_id);
    }

    /// <summary>
    /// Builds the request parameters from the current filters; page 1 drops the old list so the
    /// reply builds a fresh one, later pages append. For example, with right filter 4, no left
    /// filter and guild-only on, page 2 sends page=2, need_good_id=4, guild_only=1.
    /// </summary>
    void GetOffers(int page = 1)
    {
        var json = new Dictionary<string, string>();
        json.Add("page", page.ToString());

        if(page == 1)
        {
            tradesList = null;
        }

        // The right (sell) filter is sent as need_good_id and the left (buy) filter as
        // offer_good_id.
        if (rightFilterGoods != 0)
        {
            json.Add("need_good_id", rightFilterGoods.ToString());
        }

        if (leftFilterGoods != 0)
        {
            json.Add("offer_good_id", leftFilterGoods.ToString());
        }

        if (TradeGuildOnly)
        {
            json.Add("guild_only", "1");
        }

        ApiService.instance.Call("trades.json", json, OnOffersRequestDone);
    }

    /// <summary>
    /// An error reply is only logged, leaving the list and scroller as they were. Otherwise the
    /// page count is stored for paging, each trade is appended, and the whole accumulated list is
    /// given back to the scroller and reloaded.
    /// </summary>
    void OnOffersRequestDone(string response)
    {
        Dictionary<string, object> decodedJson = Json.Deserialize(response) as Dictionary<string, object>;

        if (decodedJson.ContainsKey("error"))
        {
            Debug.Log(decodedJson["error"].ToString());
            return;
        }

        if (decodedJson.ContainsKey("total_pages"))
        {
            // int.TryParse writes 0 when the value cannot be parsed, and with totalPages at 0 the
            // scroller requests no further pages.
            int.TryParse(decodedJson["total_pages"].ToString(), out scrollManagerOffers.totalPages);
        }

        if (decodedJson.ContainsKey("trades"))
        {
            // Non-null here means this reply is a later page, so its trades are appended to the
            // earlier ones.
            if(tradesList == null)
                tradesList = new List<Trade>();

            var offers = decodedJson["trades"] as List<object>;
            for (int i = 0; i < offers.Count; i++)
            {
                var offer = offers[i] as Dictionary<string, object>;
                Trade trade = new Trade();
                trade.id = int.Parse(offer["id"].ToString());
                trade.castle_id = int.Parse(offer["castle_id"].ToString());
                trade.guild_only = bool.Parse(offer["guild_only"].ToString());
                trade.guildId = int.Parse(offer["guild"].ToString());
                trade.need_amount = int.Parse(offer["need_amount"].ToString());
                trade.need_good = StaticData.AllGoods[int.Parse(offer["need_good_id"].ToString())];
                trade.offer_amount = int.Parse(offer["offer_amount"].ToString());
                trade.offer_good = StaticData.AllGoods[int.Parse(offer["offer_good_id"].ToString())];
                trade.trader_name = offer["trader_name"].ToString();
                
                // Guild-only trades are kept only when the player's guild id matches the trade's
                // guild, so a player without a guild sees none of them; the skip happens before
                // the icon lookup.
                if (trade.guild_only && (StaticData.MyGuild == null || StaticData.MyGuild.id != trade.guildId)) continue;
                
                trade.offer_good_icon = StaticData.getIcon(trade.offer_good.name.ToLower());
                trade.need_good_icon = StaticData.getIcon(trade.need_good.name.ToLower());

                tradesList.Add(trade);
            }

            scrollManagerOffers.enabled = true;
            scrollManagerOffers.trades = tradesList;
            scrollManagerOffers.PopulateScroll();

            // The empty message is based on the whole accumulated list, so a later page with no
            // usable trades does not show it once earlier pages had some.
            nothingFoundText.SetActive(tradesList.Count == 0);
        }
        else
        {
            nothingFoundText.SetActive(true);
        }
    }

    /// <summary>
    /// Refreshes the stock text under each active filter; a side whose good is unset or not in
    /// MyGoods keeps its previous text.
    /// </summary>
    public void UpdateFilterGoodsAmount()
    {
        if(leftFilterGoods > 0 && StaticData.MyGoods.ContainsKey(leftFilterGoods))
        {
            leftFilterText.text = string.Format("{0}\n{1}", Translations.Translate("trade_available"), StaticData.NumberFormat(StaticData.MyGoods[leftFilterGoods]));
        }
        if (rightFilterGoods > 0 && StaticData.MyGoods.ContainsKey(rightFilterGoods))
        {
            rightFilterText.text = string.Format("{0}\n{1}", Translations.Translate("trade_available"), StaticData.NumberFormat(StaticData.MyGoods[rightFilterGoods]));
        }
    }

    /// <summary>
    /// Right-side callers additionally set isForSell after this call; left-side callers leave it as
    /// this call sets it.
    /// </summary>
    void GetGoodsPopup()
    {
        goodsPopup = GuiManager.gui.OpenGoodsPopup();
        goodsPopup.TradeInstance = this;
        goodsPopup.isTrade = true;
    }

    public void OnLeftFilterClick()
    {
        GetGoodsPopup();
        goodsPopup.ShowPopup(StaticData.MyCastle.age_id, OnLeftGoodsChoosed);
    }

    /// <summary>
    /// The buy filter accepts a good the player does not hold, showing 0 available, then restarts
    /// browsing from page 1 with the new filter.
    /// </summary>
    public void OnLeftGoodsChoosed(int goods_id, Sprite icon)
    {
        int amount = 0;
        if (StaticData.MyGoods.ContainsKey(goods_id))
        {
            amount = StaticData.MyGoods[goods_id];
        }
        leftFilterText.text = string.Format("{0}\n{1}", Translations.Translate("trade_available"), StaticData.NumberFormat(amount));
        leftFilterIcon.sprite = icon;
        leftFilterBuyText.SetActive(true);
        leftFilterIcon.gameObject.SetActive(true);
        leftFilterText.gameObject.SetActive(true);
        leftFilterbtnClear.gameObject.SetActive(true);
        leftFilterPlaceholder.SetActive(false);


        leftFilterGoods = goods_id;

        ResetOffers();
        GetOffers();
    }

    public void OnLeftFilterClear()
    {
        leftFilterBuyText.SetActive(false);
        leftFilterIcon.gameObject.SetActive(false);
        leftFilterText.gameObject.SetActive(false);
        leftFilterbtnClear.gameObject.SetActive(false);
        leftFilterPlaceholder.SetActive(true);

        leftFilterGoods = 0;

        ResetOffers();
        GetOffers();
    }

    public void OnRightFilterClick()
    {
        GetGoodsPopup();
        goodsPopup.isForSell = true;
        goodsPopup.ShowPopup(StaticData.MyCastle.age_id, OnRightGoodsChoosed);
    }

    /// <summary>
    /// The sell filter needs a good in MyGoods; otherwise the popup is kept open, a message shows
    /// and the filter stays as it was.
    /// </summary>
    public void OnRightGoodsChoosed(int goods_id, Sprite icon)
    {
        int amount = 0;
        if (StaticData.MyGoods.ContainsKey(goods_id))
        {
            amount = StaticData.MyGoods[goods_id];
        }
        else
        {
            goodsPopup.shouldHidePopup = false;
            GuiManager.gui.ShowFadeOutText(Translations.Translate("trade_goods_select_missing"), 1.5f, 3f);
            return;
        }

        rightFilterText.text = string.Format("{0}\n{1}", Translations.Translate("trade_available"), StaticData.NumberFormat(amount));
        rightFilterIcon.sprite = icon;
        rightFilterSellText.SetActive(true);
        rightFilterIcon.gameObject.SetActive(true);
        rightFilterText.gameObject.SetActive(true);
        rightFilterbtnClear.gameObject.SetActive(true);
        rightFilterPlaceholder.SetActive(false);


        rightFilterGoods = goods_id;

        ResetOffers();
        GetOffers();
    }
    /// <summary>
    /// Clearing the sell filter sets it back to 0 and refetches from page 1 so results are no
    /// longer limited by it.
    /// </summary>
    public void OnRightFilterClear()
    {
        rightFilterSellText.SetActive(false);
        rightFilterIcon.gameObject.SetActive(false);
        rightFilterText.gameObject.SetActive(false);
        rightFilterbtnClear.gameObject.SetActive(false);
        rightFilterPlaceholder.SetActive(true);

        rightFilterGoods = 0;

        ResetOffers();
        GetOffers();
    }

    /// <summary>
    /// Toggling restarts browsing from page 1 so no previously loaded page mixes with the new
    /// setting.
    /// </summary>
    public void OnGuildOnlyClick()
    {
        TradeGuildOnly = !TradeGuildOnly;
        btnGuildTick.SetActive(TradeGuildOnly);

        ResetOffers();
        GetOffers();
    }

    public void OnLeftCreateTradeClick()
    {
        GetGoodsPopup();
        goodsPopup.ShowPopup(StaticData.MyCastle.age_id, OnLeftCreateGoodsChoosed);
    }

    /// <summary>
    /// The amount starts at the player's stock of that good, raised to 1 when the stock is 0;
    /// CheckOnBuy then replaces it with the right amount if one is already set.
    /// </summary>
    public void OnLeftCreateGoodsChoosed(int goods_id, Sprite icon)
    {
        int amount = 0;
        if (StaticData.MyGoods.ContainsKey(goods_id))
        {
            amount = StaticData.MyGoods[goods_id];
        }
        txtLeftCreateAmount.text = string.Format("{0}\n{1}", Translations.Translate("trade_available"), StaticData.NumberFormat(amount));
        if (amount == 0)
        {
            amount++;
        }
        leftCreateGoods = goods_id;
        leftCreateGoodsAmount = amount;

        leftCreateImage.sprite = icon;
        leftResourceAmount.text = amount.ToString();

        leftCreatePlaceholder.SetActive(false);
        leftCreateItemHolder.SetActive(true);

        CheckOnBuy();
    }

    public void OnRightCreateTradeClick()
    {
        GetGoodsPopup();
        goodsPopup.isForSell = true;
        goodsPopup.ShowPopup(StaticData.MyCastle.age_id, OnRightCreateGoodsChoosed);
    }

    /// <summary>
    /// The sell side needs a good in MyGoods; without it the popup stays open and nothing changes.
    /// The amount starts at the full stock, then CheckOnSell adjusts it.
    /// </summary>
    public void OnRightCreateGoodsChoosed(int goods_id, Sprite icon)
    {
        int amount = 0;
        if (StaticData.MyGoods.ContainsKey(goods_id))
        {
            amount = StaticData.MyGoods[goods_id];
        }
        else
        {
            goodsPopup.shouldHidePopup = false;
            GuiManager.gui.ShowFadeOutText(Translations.Translate("trade_goods_select_missing"), 1.5f, 3f);
            return;
        }

        rightCreateGoods = goods_id;
        rightCreateGoodsAmount = amount;

        txtRightCreateAmount.text = string.Format("{0}\n{1}", Translations.Translate("trade_available"), StaticData.NumberFormat(amount));

        rightResourceAmount.text = amount.ToString();

        rightCreateImage.sprite = icon;

        rightCreatePlaceholder.SetActive(false);
        rightCreateItemHolder.SetActive(true);

        CheckOnSell();
    }

    /// <summary>
    /// Copies the left amount across when one is set, then caps at stock and re-checks the ratio.
    /// For example, left 1000 with 300 in stock: right becomes 1000, is capped to 300, then
    /// LeftGoodsCheckRatio raises it to 500 (half of 1000) and colours it red because 500 exceeds
    /// the stock.
    /// </summary>
    void CheckOnSell()
    {
        if(leftCreateGoodsAmount != 0)
        {
            rightCreateGoodsAmount = leftCreateGoodsAmount;
            rightResourceAmount.text = leftResourceAmount.text;
        }

        // rightCreateGoods is in MyGoods here because the only caller returns early for goods the
        // player does not hold.
        if (rightCreateGoodsAmount > StaticData.MyGoods[rightCreateGoods])
        {
            rightCreateGoodsAmount = StaticData.MyGoods[rightCreateGoods];
            rightResourceAmount.text = StaticData.NumberFormat(rightCreateGoodsAmount);
            LeftGoodsCheckRatio();
        }
    }

    /// <summary>
    /// Copies the right amount and its text unchanged to the left side when a right amount exists;
    /// no ratio check is needed since equal amounts are within 1:2.
    /// </summary>
    void CheckOnBuy()
    {
        if (rightCreateGoodsAmount != 0)
        {
            leftCreateGoodsAmount = rightCreateGoodsAmount;
            leftResourceAmount.text = rightResourceAmount.text;
        }
    }

    public void OnCreateGuildOnlyClick()
    {
        CreateGuildOnly = !CreateGuildOnly;
        createGuildOnlyTick.SetActive(CreateGuildOnly);
    }

    /// <summary>
    /// Left Buy
    /// </summary>
    public void LeftGoodsCheckRatio()
    {

        // Keeps the right amount between half and double the left amount by changing only the
        // right side; with left 7 the right is held to 4..14 (ceiling of 3.5, floor of 14).
        // Afterwards the right text turns red when it exceeds stock, but the amount is not capped;
        // the colour step is skipped while no right good is chosen.
        if(rightCreateGoodsAmount > leftCreateGoodsAmount * 2.0f)
        {
            rightCreateGoodsAmount= Mathf.FloorToInt(leftCreateGoodsAmount * 2.0f);
            rightResourceAmount.text = StaticData.NumberFormat(rightCreateGoodsAmount);
        }

        if (rightCreateGoodsAmount < leftCreateGoodsAmount / 2.0f)       
        {
            rightCreateGoodsAmount = Mathf.CeilToInt(leftCreateGoodsAmount / 2.0f);
            rightResourceAmount.text = StaticData.NumberFormat(rightCreateGoodsAmount);
        }

        if(rightCreateGoods != 0)
        {
            if (rightCreateGoodsAmount > StaticData.MyGoods[rightCreateGoods])
            {
                rightResourceAmount.textComponent.color = Color.red;
            }
            else
            {
                rightResourceAmount.textComponent.color = Color.white;
            }
        }
    }

    /// <summary>
    /// TryParse writes straight into the field, so unparsable text leaves the amount at 0 and
    /// returns. With no left good chosen the parsed value is kept without formatting or ratio
    /// checks; values of 0 or less become 1.
    /// </summary>
    public void OnLeftCreateValueChangedManually(string newValue)
    {
        if (!int.TryParse(newValue, out leftCreateGoodsAmount))
            return;
        if(leftCreateGoods == 0)
            return;

        if (leftCreateGoodsAmount <= 0)
            leftCreateGoodsAmount = 1;

        leftResourceAmount.text = StaticData.NumberFormat(leftCreateGoodsAmount);
        LeftGoodsCheckRatio();
    }

    /// <summary>
    /// Adds the step from a hold-down button and clamps at 1, so 3 with a step of -5 becomes 1; the
    /// right side then follows through the ratio check.
    /// </summary>
    public void OnLeftCreateValueChangeClick(int value)
    {
        if (value == 0)
            return;
        leftCreateGoodsAmount += value;
        if (leftCreateGoodsAmount <= 0)
            leftCreateGoodsAmount = 1;
        leftResourceAmount.text = StaticData.NumberFormat(leftCreateGoodsAmount);
        LeftGoodsCheckRatio();
    }

    /// <summary>
    /// Right-side changes work the other way round: the right amount is coloured red over stock but
    /// kept, then the left amount is pulled within half and double of it. With right 9, a left of
    /// 20 becomes 18 and a left of 3 becomes 5 (ceiling of 4.5).
    /// </summary>
    public void RightGoodsCheckRatio()
    {
        if (rightCreateGoodsAmount > StaticData.MyGoods[rightCreateGoods])
        {
            rightResourceAmount.textComponent.color = Color.red;
        }
        else
        {
            rightResourceAmount.textComponent.color = Color.white;
        }

        rightResourceAmount.text = StaticData.NumberFormat(rightCreateGoodsAmount);

        if (leftCreateGoodsAmount > rightCreateGoodsAmount *2)
        {
            leftCreateGoodsAmount = Mathf.FloorToInt(rightCreateGoodsAmount * 2.0f);
            leftResourceAmount.text = StaticData.NumberFormat(leftCreateGoodsAmount);
        }

        if (leftCreateGoodsAmount < rightCreateGoodsAmount / 2.0f)
        {
            leftCreateGoodsAmount = Mathf.CeilToInt(rightCreateGoodsAmount / 2.0f);
            leftResourceAmount.text = StaticData.NumberFormat(leftCreateGoodsAmount);
        }
    }

    /// <summary>
    /// Same clamping as the left-side step handler, then the left amount is adjusted to the new
    /// right amount.
    /// </summary>
    public void OnRightCreateValueChangeClick(int value)
    {
        if (value == 0)
            return;
        rightCreateGoodsAmount += value;
        if (rightCreateGoodsAmount <= 0)
            rightCreateGoodsAmount = 1;
        RightGoodsCheckRatio();
    }

    /// <summary>
    /// As on the left side, unparsable text leaves the amount at 0 and returns, and an unset right
    /// good skips the checks.
    /// </summary>
    public void OnRightCreateValueChangedManually(string newValue)
    {
        if (!int.TryParse(newValue, out rightCreateGoodsAmount))
            return;
        if (rightCreateGoods == 0)
            return;
        if (rightCreateGoodsAmount <= 0)
            rightCreateGoodsAmount = 1;
        RightGoodsCheckRatio();
    }

    /// <summary>
    /// Checks run in order: both goods chosen, both amounts nonzero, right amount within stock,
    /// then the same 1:2 limits the adjusters keep, so only stock usually fails after normal
    /// editing. The URL lists the right good and amount first; right good 3 × 10 for left good 5 ×
    /// 8 without guild-only gives trades/create/3/10/5/8/false.json.
    /// </summary>
    public void OnCreateOfferClick()
    {
        if (leftCreateGoods == 0 || rightCreateGoods == 0)
        {
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("trade_create_choose_error"), null);
            return;
        }

        if (leftCreateGoodsAmount == 0 || rightCreateGoodsAmount == 0)
        {
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("trade_create_amount_zero_error"), null);
            return;
        }

        if (rightCreateGoodsAmount > StaticData.MyGoods[rightCreateGoods])
        {
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("trade_create_amount_more_error"), null);
            return;
        }

        if (rightCreateGoodsAmount > leftCreateGoodsAmount * 2.0f)
        {
            
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("trade_create_amount_double_error"), null);
            return;
        }

        if (rightCreateGoodsAmount < leftCreateGoodsAmount / 2.0f)
        {

            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("trade_create_buyamount_double_error"), null);
            return;
        }

        string url = "trades/create/" + rightCreateGoods + "/" + rightCreateGoodsAmount + "/" + leftCreateGoods + "/" + leftCreateGoodsAmount + "/" + CreateGuildOnly.ToString().ToLower() + ".json";

        ApiService.instance.Call(url, null, OnCreateRequestDone, true);
    }

    /// <summary>
    /// An error is shown and the form is left as it was; on success the returned data refreshes
    /// static state and the header before the window moves to the player's offers.
    /// </summary>
    void OnCreateRequestDone(string response)
    {
        Dictionary<string, object> decodedJson = Json.Deserialize(response) as Dictionary<string, object>;

        if (decodedJson.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(decodedJson["error"].ToString(), null);
            return;
        }

        StaticData.ParseJsonData(decodedJson);
        HeaderManager.instance.Populate(true);

        GuiManager.gui.ShowFadeOutText(Translations.Translate("trade_create_successful"), 2f, 2f, Screen.height / 2.2f);

        OnOfferCreated();
    }

    /// <summary>
    /// The flag must be set before opening menu 3 so that it refetches; that call also resets all
    /// create selections, clearing the form.
    /// </summary>
    void OnOfferCreated()
    {
        rebuildMyOffers = true;
        OnSubMenuClick(3);
    }

    void GetMyOffers()
    {
        ApiService.instance.Call("trades/my_trades.json", null, OnMyOffersRequestDone);
    }

    /// <summary>
    /// The existing list is reused and cleared, then rebuilt from the reply. With rebuildMyOffers
    /// set the scroller is filled and the flag cleared; otherwise only the main-screen button is
    /// updated.
    /// </summary>
    void OnMyOffersRequestDone(string response)
    {
        Dictionary<string, object> decodedJson = Json.Deserialize(response) as Dictionary<string, object>;

        if (decodedJson.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(decodedJson["error"].ToString(), null);
            return;
        }

        if (decodedJson.ContainsKey("my_trades"))
        {
            var offers = decodedJson["my_trades"] as List<object>;
            if (myTradesList == null)
            {
                myTradesList = new List<Trade>();
            }
            myTradesList.Clear();
            for (int i = 0; i < offers.Count; i++)
            {
                var offer = offers[i] as Dictionary<string, object>;
                Trade newTrade = new Trade();
                newTrade.id = int.Parse(offer["id"].ToString());
                newTrade.castle_id = int.Parse(offer["castle_id"].ToString());
                newTrade.guild_only = bool.Parse(offer["guild_only"].ToString());
                newTrade.guildId = int.Parse(offer["guild"].ToString());
                newTrade.need_amount = int.Parse(offer["need_amount"].ToString());
                newTrade.need_good = StaticData.AllGoods[int.Parse(offer["need_good_id"].ToString())];
                newTrade.offer_amount = int.Parse(offer["offer_amount"].ToString());
                newTrade.offer_good = StaticData.AllGoods[int.Parse(offer["offer_good_id"].ToString())];
                newTrade.trader_name = offer["trader_name"].ToString();

                // Nonzero ids already in the list are skipped, so a trade listed twice shows once;
                // entries with id 0 bypass this check.
                if (newTrade.id != 0)
                {
                    bool exists = myTradesList.Exists(p => p.id == newTrade.id);
                    if (exists)
                    {
                        continue;
                    }
                }

                newTrade.offer_good_icon = StaticData.getIcon(newTrade.offer_good.name.ToLower());
                newTrade.need_good_icon = StaticData.getIcon(newTrade.need_good.name.ToLower());

                if (!myTradesList.Contains(newTrade))
                {
                    myTradesList.Add(newTrade);
                }
            }

            if (rebuildMyOffers)
            {
                rebuildMyOffers = false;
                scrollManagerMyOffers.enabled = true;
                scrollManagerMyOffers.trades = myTradesList;
                scrollManagerMyOffers.PopulateScroll();
            }
            else
            {
                SetMyOffersButton();
            }
        }
        else
        {
            // A reply without my_trades leaves the list, scroller and button unchanged.
            Debug.LogError("NO TRADES");
        }
    }

    void SetMyOffersButton()
    {
        // A null list means no reply has been processed yet, and it is treated like an empty one:
        // the button is disabled and greyed.
        if (myTradesList == null || myTradesList.Count < 1)
        {
            myOffersButton.interactable = false;
            GuiManager.gui.SetToGrayscale(myOffersButton.gameObject);
        }
        else
        {
            myOffersButton.interactable = true;
            GuiManager.gui.RemoveGrayscale(myOffersButton.gameObject);
        }
    }

    /// <summary>
    /// Children are gathered into a list first so that Destroy is called after the enumeration of
    /// the transform has finished.
    /// </summary>
    void ClearAllChild(Transform parent)
    {
        List<GameObject> children = new List<GameObject>();
        foreach (Transform child in parent)
        {
            children.Add(child.gameObject);
        }

        foreach (GameObject child in children)
        {
            GameObject.Destroy(child);
        }
        children = null;
    }
}
