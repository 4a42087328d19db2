using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The time machine's events window: the time left on the machine's event, the goods of the
/// castle's age to put in (5 of each, two to a column) and the event's add-ons. A click on an add-on
/// in the list opens the popup with it; a click there confirms it and closes the popup.
/// </summary>
public class EventsWindow : WindowScript
{
    public Color RequiredGoodsTextEnoughColor = Color.white;
    public Color RequiredGoodsTextNotEnoughColor = Color.red;

    public Text eventTimeText;
    public Transform goodsParent;
    public EventGoodsColumn goodsColumnPrefab;
    public Transform addonsParent;
    public EventAddonItem addonItemPrefab;
    public GameObject popup;
    public EventAddonItem popupAddon;

    [HideInInspector]
    public List<int> selectedGoods = new List<int>();
    [HideInInspector]
    public MachineEventAddon selectedAddon;

    private List<EventAddonItem> addonItems = new List<EventAddonItem>();

    public override void PopulateWindow()
    {
        popup.SetActive(false);
        selectedGoods.Clear();
        selectedAddon = null;
        addonItems.Clear();
        ClearChildren(goodsParent);
        ClearChildren(addonsParent);

        List<int> goods = new List<int>();
        foreach (KeyValuePair<int, Goods> good in StaticData.AllGoods)
        {
            if (good.Value.age_id == StaticData.MyCastle.age_id)
            {
                goods.Add(good.Key);
            }
        }

        for (int i = 0; i < goods.Count; i += 2)
        {
            bool showSecond = i + 1 < goods.Count;
            EventGoodsColumn column = Instantiate(goodsColumnPrefab);
            column.transform.SetParent(goodsParent, false);
            column.Populate(this, showSecond);
            column.First.Populate(goods[i]);
            if (showSecond)
            {
                column.Second.Populate(goods[i + 1]);
            }
        }

        if (StaticData.MyEventMachine != null && StaticData.MyEventMachine.MachineEvent != null)
        {
            MachineEvent machineEvent = StaticData.MyEventMachine.MachineEvent;
            eventTimeText.text = StaticData.SecToTime(Mathf.Max(0, machineEvent.eventTime - ServerTime.GetTime()));
            foreach (MachineEventAddon addon in machineEvent.eventAddons.Values)
            {
                EventAddonItem item = Instantiate(addonItemPrefab);
                item.transform.SetParent(addonsParent, false);
                item.Populate(addon, this);
                item.MarkAsSelected(false);
                addonItems.Add(item);
            }
        }
    }

    public void OpenPopup()
    {
        popup.SetActive(true);
    }

    public void OnGoodSelected(int goodId, bool isSelected)
    {
        if (!isSelected)
        {
            selectedGoods.Remove(goodId);
        }
        else if (!selectedGoods.Contains(goodId))
        {
            selectedGoods.Add(goodId);
        }
    }

    public void OnAddonSelected(EventAddonItem item)
    {
        selectedAddon = item.addon;
        for (int i = 0; i < addonItems.Count; i++)
        {
            addonItems[i].MarkAsSelected(addonItems[i].addon == selectedAddon);
        }

        if (item.isInPopup)
        {
            popup.SetActive(false);
        }
        else
        {
            popupAddon.Populate(item.addon, this, true);
            popupAddon.MarkAsSelected(true);
        }
    }

    void ClearChildren(Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }
}
