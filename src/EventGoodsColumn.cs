/*
 * Holds two good tiles; the first is always shown, the second only when asked, and both get the
 * same EventsWindow.
 */
using UnityEngine;

public class EventGoodsColumn : MonoBehaviour
{
    public EventGoodItem First, Second;
    public void Populate(EventsWindow eventsWindow, bool showSecond = true)
    {
        First.gameObject.SetActive(true);
        First.eventsWindow = eventsWindow;
        Second.gameObject.SetActive(showSecond);
        Second.eventsWindow = eventsWindow;
    }
}
