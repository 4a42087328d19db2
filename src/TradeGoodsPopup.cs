/*
 * Shows a goods-picker panel that slides down from above the screen. It fills one slot for each
 * good belonging to the chosen age and reports the picked good through a callback. ShowPopup
 * stores the callback, starts the slide-in and starts the filling coroutine. The scroller's screen
 * change calls OnScreenSelect, which restarts that coroutine for another age. Update moves the
 * panel with SmoothDamp each frame, and arriving anywhere but the screen centre hides the panel
 * and destroys the whole object. In trade mode a picked slot passes its good id and sprite to the
 * callback, which can clear shouldHidePopup to keep the popup open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TradeGoodsPopup: MonoBehaviour
{
    /// <summary>
    /// bonusFrames, GoodsImages, GoodsName and GoodsAmount are indexed together by slot, and each
    /// image's parent carries the Button, ButtonStateManager and ScaleInScript used per slot. All
    /// four need at least as many entries as the largest age has goods, or the fill throws an index
    /// error.
    /// </summary>
    public GameObject[] bonusFrames;

    public Image[] GoodsImages;
    public Text[] GoodsName;
    public Text[] GoodsAmount;
    public GameObject PopupScreen;
    public GameObject PopupScroller;
    public GameObject BlackOverlay;

    /// <summary>
    /// Read only when isTrade is true, for its left and right create and filter good ids.
    /// </summary>
    [HideInInspector] public TradeWindowScript TradeInstance;
    [HideInInspector] public bool shouldHidePopup = true;
    [HideInInspector] public bool isTrade;
    /// <summary>
    /// Chooses which side's ids disable a slot and greys out goods the player owns none of;
    /// HidePopup resets it to false.
    /// </summary>
    [HideInInspector] public bool isForSell;

    private ScrollerSnap SnapComponent;
    private RectTransform rectangleTransform;
    
    private Action<int, Sprite> CallbackMethod;
    /// <summary>
    /// Maps slot index to good id for OnChooseGoods, and is rebuilt on every fill.
    /// </summary>
    private List<int> GoodsButtonsId;
    /// <summary>
    /// Kept so that a new fill stops the running one first; two fills at once would write the same
    /// slots.
    /// </summary>
    private Coroutine fillGoodsRoutine;
    
    private bool StartMooving = false;
    private Vector2 destinationCoordinates;
    /// <summary>
    /// SmoothDamp's velocity, carried between frames through the ref argument.
    /// </summary>
    private Vector2 transitionSpeed = Vector2.zero;
    private float windowTranstitionTime = 0.2f;

    private Vector2 windowOnScreenCoordinates;
    private Vector2 windowAboveScreenCoordinates;
    
    void Awake()
    {
        SnapComponent = PopupScroller.GetComponent<ScrollerSnap>();
        SnapComponent.CallbackMethod = OnScreenSelect;
        
        rectangleTransform = PopupScreen.GetComponent<RectTransform>();
        // Screen pixels taken at Awake with integer division: a 1080x1920 screen gives a centre of
        // (540,960) and a start above the screen of (540,2880).
        windowOnScreenCoordinates = new Vector2(Screen.width/2, Screen.height/2);
        windowAboveScreenCoordinates = new Vector2(Screen.width/2, Screen.height + (Screen.height/2));
    }

    // Update is called once per frame
    void Update()
    {
        if (StartMooving)
        {
            // SmoothDamp only approaches its target, so the panel snaps to the destination once it
            // is within 1 unit.
            if (Vector2.Distance(rectangleTransform.position, destinationCoordinates) < 1f)
            {
                StartMooving = false;
                rectangleTransform.position = destinationCoordinates;
                // A destination other than the centre means a slide-out, so arriving destroys this
                // object and the popup cannot be shown again.
                if (destinationCoordinates != windowOnScreenCoordinates)
                {
                    PopupScreen.SetActive(false);

                    Destroy(gameObject);
                }
            }
            else
            {
                rectangleTransform.position = Vector2.SmoothDamp(rectangleTransform.position, destinationCoordinates, ref transitionSpeed, windowTranstitionTime);
            }
        }
    }

    public void ShowPopup(int age_id, Action<int, Sprite> callback)
    {
        CallbackMethod = callback;
        
        BlackOverlay.SetActive(true);
        PopupScreen.SetActive(true);
        
        // The panel is placed above the screen before the destination is set, so every show slides
        // in from the top.
        rectangleTransform.position = windowAboveScreenCoordinates;
        destinationCoordinates = windowOnScreenCoordinates;
        
        StartMooving = true;
        
        SnapComponent.SetScreen(age_id);
        if (fillGoodsRoutine != null) StopCoroutine(fillGoodsRoutine);
        fillGoodsRoutine = StartCoroutine(ShowGoodsFromAgeEnum(age_id));
    }

    public void HidePopup()
    {
        BlackOverlay.SetActive(false);
        
        destinationCoordinates = windowAboveScreenCoordinates;
        isForSell = false;
        StartMooving = true;
        
    }
    
    private IEnumerator ShowGoodsFromAgeEnum(int age_id)
    {
        // A fresh list, so during the staggered fill OnChooseGoods only finds ids for the slots
        // filled so far.
        GoodsButtonsId = new List<int>();
        
        int goodCount = 0;
        // The order of StaticData.AllGoods sets the slot order; slots past this age's count keep
        // whatever they showed before.
        foreach (var goodsItem in StaticData.AllGoods)
        {
            if (goodsItem.Value.age_id == age_id)
            {
                int goodId = goodsItem.Key;
                Goods good = goodsItem.Value;
                GoodsImages[goodCount].sprite = StaticData.getIcon(good.name.ToLower());
                GoodsName[goodCount].text = Translations.Translate($"good_{goodId}");
                bonusFrames[goodCount].SetActive(false);
                // A good missing from MyGoods counts as 0.
                var amount = 0;
                if (StaticData.MyGoods.ContainsKey(goodId))
                {
                    amount = StaticData.MyGoods[goodId];
                    
                }
                GoodsAmount[goodCount].text = StaticData.NumberFormat(amount);
                GoodsButtonsId.Add(goodId);

                if (isTrade)
                {
                    // Disable buttons with 'for sell'
                    if (isForSell && amount == 0)
                    {
                        GuiManager.gui.SetToGrayscale(GoodsImages[goodCount].transform.parent.gameObject, true);
                    }
                    else if ((isForSell && TradeInstance.leftCreateGoods == good.good_id)
                             || (!isForSell && TradeInstance.rightCreateGoods == good.good_id)
                             || (isForSell && TradeInstance.leftFilterGoods == good.good_id)
                             || (!isForSell && TradeInstance.rightFilterGoods == good.good_id))
                    {
                        GoodsImages[goodCount].transform.parent.GetComponent<Button>().interactable = false;
                        GuiManager.gui.SetToGrayscale(GoodsImages[goodCount].transform.parent.gameObject, true);
                    }
                    else
                    {
                        GoodsImages[goodCount].transform.parent.GetComponent<Button>().interactable = true;
                        GuiManager.gui.RemoveGrayscale(GoodsImages[goodCount].transform.parent.gameObject, true);
                    }
                    
                    GuiManager.gui.RemoveGrayscale(bonusFrames[goodCount], false);
                }
                else
                {
                    // Outside trade mode the slot's button-state behaviour is switched off, and
                    // OnChooseGoods ignores clicks.
                    GoodsImages[goodCount].transform.parent.GetComponent<ButtonStateManager>().enabled = false;
                }
                
                if (StaticData.GoodsWithBonus.Contains(goodId))
                {
                    bonusFrames[goodCount].SetActive(true);
                }
                
                GoodsImages[goodCount].transform.parent.GetComponent<ScaleInScript>().StartScaleIn();
                
                goodCount += 1;
                // Each slot waits 0.05 s, so an age with 10 goods takes about half a second to
                // appear.
                yield return new WaitForSeconds(0.05f);
            }
        }
        
    }

    /// <summary>
    /// Registered with ScrollerSnap in Awake and called when the scroller changes age.
    /// </summary>
    public void OnScreenSelect(int age_id)
    {
        if (fillGoodsRoutine != null) StopCoroutine(fillGoodsRoutine);
        fillGoodsRoutine = StartCoroutine(ShowGoodsFromAgeEnum(age_id));
    }

    public void OnChooseGoods(int btn_id)
    {
        if (!isTrade)
        {
            return;
        }
        
        // Reset before the callback so the callback can set it to false and keep the popup open.
        shouldHidePopup = true;
        
        if (CallbackMethod != null)
            CallbackMethod(GoodsButtonsId[btn_id], GoodsImages[btn_id].sprite);
        
        if (shouldHidePopup)
            HidePopup();
    }
}
