using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The time machine's events window, holding what its items call (EventGoodItem, EventGoodsColumn,
/// EventAddonItem): the goods' amount colours, the goods and add-on picked, and the add-on popup. A
/// click on an add-on in the list opens the popup with it; a click there confirms it and closes the
/// popup. Nothing in the game opens the window.
/// </summary>
public class EventsWindow : WindowScript
{
    public Color RequiredGoodsTextEnoughColor = Color.white;
    public Color RequiredGoodsTextNotEnoughColor = Color.red;

    public GameObject popup;
    public EventAddonItem popupAddon;

    [HideInInspector]
    public List<int> selectedGoods = new List<int>();
    [HideInInspector]
    public MachineEventAddon selectedAddon;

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
}
