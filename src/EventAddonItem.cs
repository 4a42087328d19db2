/*
 * List entry for an event addon that reports clicks to its EventsWindow. Outside the popup, a
 * click first opens the popup. In both cases the window is then told which item was chosen, and it
 * can switch backgrounds through MarkAsSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventAddonItem : MonoBehaviour
{
    public GameObject backgroundDefault, backgroundSelected;
    public Text description;
    public GameObject lineSeparator;
    public GameObject bonusOne, bonusTwo;

    [HideInInspector]
    public bool isInPopup = false;
    public MachineEventAddon addon;

    EventsWindow eventsWindowScript;

    /// <summary>
    /// inPopup defaults to false, so items created without it open the popup when clicked.
    /// </summary>
    public void Populate(MachineEventAddon addon, EventsWindow windowScript, bool inPopup = false)
    {
        this.eventsWindowScript = windowScript;
        this.addon = addon;
        this.isInPopup = inPopup;
        description.text = addon.name;
    }

    public void OnItemClicked()
    {
        if (!isInPopup) {
            eventsWindowScript.OpenPopup();
        }

        eventsWindowScript.OnAddonSelected(this);
    }

    public void MarkAsSelected(bool isSelected)
    {
        backgroundDefault.SetActive(!isSelected);
        backgroundSelected.SetActive(isSelected);
    }
}
