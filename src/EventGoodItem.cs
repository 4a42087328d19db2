/*
 * Toggleable good tile in the events window. Populate shows the icon and a fixed requirement of 5
 * against the player's stock, coloured by whether the stock reaches it. Toggling reports the good
 * id and state back to eventsWindow.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventGoodItem : MonoBehaviour
{
    public Image goodIcon;
    public Text goodAmount;
    public GameObject checkIcon;
    public Toggle toggle;
    public EventsWindow eventsWindow;

    int goodId;

    public void Populate(int goodId)
    {
        this.goodId = goodId;
        goodIcon.sprite = StaticData.getIcon(StaticData.AllGoods[goodId].name);
        if (StaticData.MyGoods.ContainsKey(goodId)) {
            // Shows required over owned; holding 3 gives "5/3" in the not-enough colour. A good
            // missing from MyGoods counts as 0, and eventsWindow must be set before Populate
            // because the colours come from it.
            goodAmount.text = (5 + "/" + StaticData.MyGoods[goodId]);

            if (StaticData.MyGoods[goodId] < 5) {
                goodAmount.color = eventsWindow.RequiredGoodsTextNotEnoughColor;
            }
            else { 
                goodAmount.color = eventsWindow.RequiredGoodsTextEnoughColor;
            }
        } else {
            goodAmount.text = (5 + "/" + 0);
            goodAmount.color = eventsWindow.RequiredGoodsTextNotEnoughColor;
        }
    }

    public void OnItemSelected()
    {
        checkIcon.SetActive(toggle.isOn);
        eventsWindow.OnGoodSelected(goodId, toggle.isOn);
    }
}
