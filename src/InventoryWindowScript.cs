/*
 * Drives the inventory window, which has three views: a main screen of category buttons, a
 * horizontally scrolling list of one category's items, and a shield sub-menu. PopulateWindow
 * always resets to the main screen first. It then reads the static flags isHealingUnits,
 * isDiscoveryPoints and isShieldMenu to jump straight into the healing list, the discovery list or
 * the shield menu. Lists are built from StaticData.PlayerInventoryItems by a coroutine that
 * toggles the layout components and the scroller optimizer over several frames and then scales
 * items in one by one. Shield purchases start in ActivateShield and finish in OnShieldActivate,
 * with isWaiting and shieldItemUsed carrying state between the two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InventoryWindowScript : WindowScript
{
    public GameObject mainScreen;
    public ScrollRect mainScroller;
    public GameObject[] prefabTypes;
    public UniversalScrollerOptimizaion scrollerOptimizationScript;
    public HorizontalLayoutGroup scrollerHorizontalGroup;
    public ContentSizeFitter contentSizeFilter;

    public Text title;
    public GameObject backButton;

    public ScaleInScript[] scaleInScripts;
    public Button buildingItemsButton;

    public GameObject footer;
    public GameObject[] footerResources;

    /// <summary>
    /// Entry flags read by PopulateWindow. While either is set, OnBackClicked closes the whole
    /// window instead of returning to the main screen, and CloseInventoryWindow clears both.
    /// </summary>
    public static bool isHealingUnits;
    public static bool isDiscoveryPoints;

    public GameObject shieldsMenu;
    public ScaleInScript[] shieldButtons;
    public GameObject shieldFooterGems;
    /// <summary>
    /// Opens the shield sub-menu from PopulateWindow when neither list flag is set. It is cleared
    /// only by the non-list path of CloseInventoryWindow.
    /// </summary>
    public static bool isShieldMenu;

    /// <summary>
    /// ScaleInScript components of the items made by the latest PopulateItems run, kept in sort
    /// order so StartScaleEffects grows them left to right.
    /// </summary>
    private List<ScaleInScript> scaleItems = new List<ScaleInScript>();

    public static int callbackWindow;
    public static int callbackWonderId;
    public static int callbackCastleId;

    /// <summary>
    /// Shield waiting on a server reply, plus a flag that makes ActivateShield ignore further
    /// requests until OnShieldActivate has run.
    /// </summary>
    ShieldItemScript shieldItemUsed;
    bool isWaiting;

    public override void PopulateWindow()
    {
        title.text = Translations.Translate("inventory_title");

        //set main screen
        mainScreen.SetActive(true);
        mainScroller.gameObject.SetActive(false);
        backButton.SetActive(false);
        footer.SetActive(false);
        shieldsMenu.SetActive(false);
        shieldFooterGems.SetActive(false);

        ManageBuildingsButton();

        // Flags are checked in this order, so if both list flags are set the healing list (index
        // 1) wins over discovery (index 0).
        if (isHealingUnits)
        {
            OnCategoryClicked(1);
        }
        else if (isDiscoveryPoints)
        {
            OnCategoryClicked(0);

        }
        else if (isShieldMenu)
        {
            OpenShieldSubMenu();
        }
        else
        {
            StartCoroutine(ScaleInButtons());
        }
    }

    /// <summary>
    /// Enables the buildings category only if some Buildings item has an amount above zero,
    /// stopping at the first match. An empty inventory, or one where every such amount is zero,
    /// leaves the button disabled and grayscale.
    /// </summary>
    void ManageBuildingsButton()
    {
        foreach (InventoryItem item in StaticData.PlayerInventoryItems.Values)
        {
            if (item.type == InventoryItemTypes.Buildings && item.amount > 0)
            {
                buildingItemsButton.interactable = true;
                GuiManager.gui.RemoveGrayscale(buildingItemsButton.gameObject);                
                return;
            }
        }

        buildingItemsButton.interactable = false;
        GuiManager.gui.SetToGrayscale(buildingItemsButton.gameObject);
    }

    IEnumerator ScaleInButtons()
    {
        SetMainButtonsZeroScale();

        // Buttons are zeroed and the frame is allowed to end before any growth starts, so none
        // appears at full size. Each then starts 0.06 s after the previous one; five buttons have
        // all started after about 0.3 s.
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < scaleInScripts.Length; i++)
        {
            yield return new WaitForSeconds(0.06f);
            scaleInScripts[i].StartScaleIn();
        }
    }

    void SetMainButtonsZeroScale()
    {
        for (int i = 0; i < scaleInScripts.Length; i++)
        {
            scaleInScripts[i].transform.localScale = Vector3.zero;
        }
    }

    /// <summary>
    /// A list opened directly through a flag has no main screen to return to, so back closes the
    /// window; otherwise PopulateWindow rebuilds the main screen.
    /// </summary>
    public void OnBackClicked()
    {
        if (isHealingUnits || isDiscoveryPoints)
        {
            CloseInventoryWindow();
        }
        else
        {
            PopulateWindow();
        }          
    }

    /// <summary>
    /// The two paths close differently. A flag-opened list clears both list flags and calls
    /// CloseWindow. Any other state clears isShieldMenu and asks GuiManager to close the active
    /// window.
    /// </summary>
    public void CloseInventoryWindow()
    {
        if (isHealingUnits || isDiscoveryPoints)
        {
            isHealingUnits = false;
            isDiscoveryPoints = false;

            CloseWindow();
        }
        else
        {
            isShieldMenu = false;
            GuiManager.gui.CloseActiveWindow();
        }
    }

    public void OnCategoryClicked(int index)
    {
        //set the scroll screen
        backButton.SetActive(true);
        mainScreen.SetActive(false);
        mainScroller.gameObject.SetActive(true);
        footer.SetActive(true);

        for (int i = 0; i < footerResources.Length; i++)
        {
            footerResources[i].SetActive(true);
        }

        // index is also cast to InventoryItemTypes for PopulateItems, so these titles, the enum
        // numbering and the order of prefabTypes must match. An index outside 0 to 3 keeps the
        // previous title.
        switch (index)
        {
            case 0:
                title.text = Translations.Translate("inventory_menu_discovery"); 
                break;            
            case 1:
                title.text = Translations.Translate("inventory_menu_healing");
                break;
            case 2:
                title.text = Translations.Translate("inventory_menu_territory");
                break;
            case 3:
                title.text = Translations.Translate("inventory_menu_buildings");
                break;
        }
            

        StartCoroutine(PopulateItems((InventoryItemTypes)index));

    }

    /// <summary>
    /// Collects the category's items, sorts them ascending by bonusValue, and builds their UI
    /// across several frames. The layout group and size fitter are on only while children are added
    /// and sized. They are switched off before the optimizer is told to RePopulateChilds and is
    /// re-enabled. Each WaitForEndOfFrame lets Unity's layout pass run on the state set just before
    /// it.
    /// </summary>
    private IEnumerator PopulateItems(InventoryItemTypes type)
    {
        List<InventoryItem> items = new List<InventoryItem>();

        foreach (InventoryItem item in StaticData.PlayerInventoryItems.Values)
        {
            if (item.type == type)
            {
                items.Add(item);
            }
        }

        items.Sort( delegate(InventoryItem p1, InventoryItem p2)
            {
                return p1.bonusValue.CompareTo(p2.bonusValue);
            }
        );

        // Horizontal scrolling is enabled only past four items: 5 items turn it on, while 4 or
        // fewer leave it off.
        mainScroller.horizontal = items.Count > 4 ;

        scaleItems.Clear();
        scrollerOptimizationScript.ClearAllItems();

        yield return new WaitForEndOfFrame();
        scrollerOptimizationScript.enabled = false;
        scrollerHorizontalGroup.enabled = true;
        contentSizeFilter.enabled = true;


        yield return new WaitForEndOfFrame();
        foreach (InventoryItem currentItem in items)
        {
            // The prefab is picked by the enum's integer value, so prefabTypes needs an entry at
            // every category number used. Items start at zero scale and grow later in
            // StartScaleEffects.
            GameObject itemGO = Instantiate(prefabTypes[(int)type]) as GameObject;
            itemGO.SetActive(true);
            itemGO.transform.SetParent(mainScroller.content);

            itemGO.transform.localScale = Vector3.zero;

            itemGO.GetComponent<InventoryItemScript>().Populate(currentItem);

            scaleItems.Add(itemGO.GetComponent<ScaleInScript>());
        }

        yield return new WaitForEndOfFrame();

        contentSizeFilter.enabled = false;
        scrollerHorizontalGroup.enabled = false;

        scrollerOptimizationScript.RePopulateChilds();

        yield return new WaitForEndOfFrame();

        scrollerOptimizationScript.enabled = true;
        scrollerOptimizationScript.OnScrollValueChange();

        StartCoroutine(StartScaleEffects());
    }

    private IEnumerator StartScaleEffects()
    {     
        for (int i = 0; i < scaleItems.Count; i++)
        {
            scaleItems[i].StartScaleIn();
            // The scroller is pushed back to its left end on every step while items grow in 0.06 s
            // apart, so ten items take about 0.6 s.
            mainScroller.horizontalNormalizedPosition = 0f;

            yield return new WaitForSeconds(0.06f);
        }
    }

    /// <summary>
    /// Hides the main screen and the list, shows the footer with its resource entries hidden, and
    /// fills the fixed set of shield buttons. Shield items are sorted by id ascending and button i
    /// gets the i-th item, so there must be at least as many Shield items as buttons.
    /// </summary>
    void OpenShieldSubMenu()
    {
        title.text = Translations.Translate("shield_menu_title");

        mainScreen.SetActive(false);
        mainScroller.gameObject.SetActive(false);
        backButton.SetActive(false);
        footer.SetActive(true);

        for (int i = 0; i < footerResources.Length; i++)
        {
            footerResources[i].SetActive(false);
        }

        shieldsMenu.SetActive(true);
        shieldFooterGems.SetActive(true);

        List<InventoryItem> items = new List<InventoryItem>();

        foreach (KeyValuePair<int, InventoryItem> keyValueItem in StaticData.PlayerInventoryItems)
        {
            if (keyValueItem.Value.type == InventoryItemTypes.Shield)
            {
                items.Add(keyValueItem.Value);
            }
        }

        items.Sort(delegate (InventoryItem a, InventoryItem b)
        {
            return a.id.CompareTo(b.id);
        });

        for (int i = 0; i < shieldButtons.Length; i++)
        {
            shieldButtons[i].GetComponent<ShieldItemScript>().PopulateItem(items[i]);
        }
        
        StartCoroutine(ScaleInShields());
    }

    IEnumerator ScaleInShields()
    {
        for (int i = 0; i < shieldButtons.Length; i++)
        {
            shieldButtons[i].transform.localScale = Vector3.zero;
        }

        yield return new WaitForEndOfFrame();

        for (int i = 0; i < shieldButtons.Length; i++)
        {
            yield return new WaitForSeconds(0.06f);
            shieldButtons[i].StartScaleIn();
        }
    }

    /// <summary>
    /// Price is checked against credits before the isWaiting guard, so an unaffordable shield opens
    /// the gems store even while a request is pending. For an affordable shield with id 7, the
    /// request goes to inventory/use/7.json with buy set to true.
    /// </summary>
    public void ActivateShield(ShieldItemScript itemUsed)
    {
        if (itemUsed.item.price > StaticData.Player.credits)
        {
            GemsStore.isComingFromSomewhere = true;
            GuiManager.gui.ShowGemsStore();

            return;
        }

        if (isWaiting)
            return;

        isWaiting = true;
        shieldItemUsed = itemUsed;

        Dictionary<string, string> shieldValues = new Dictionary<string, string>();
        shieldValues.Add("buy", "true");

        ApiService.instance.Call(string.Format("inventory/use/{0}.json", itemUsed.item.id), shieldValues, OnShieldActivate, true);
    }

    void OnShieldActivate(string response)
    {
        Dictionary<string, object> deserializedObject = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

        // On an error reply, the pending state is cleared and the button is left as it was.
        if (deserializedObject.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(deserializedObject["error"].ToString());
            shieldItemUsed = null;
            isWaiting = false;
            return;
        }
        

        // On success, the reply is parsed into StaticData and the header is refreshed. The used
        // button then repopulates from the updated inventory entry with the same id, so its price
        // and cooldown reflect the purchase.
        StaticData.ParseJsonData(deserializedObject, true);
        HeaderManager.instance.Populate();

        shieldItemUsed.PopulateItem(StaticData.PlayerInventoryItems[shieldItemUsed.item.id]);
        shieldItemUsed = null;

        isWaiting = false;
    }
}
