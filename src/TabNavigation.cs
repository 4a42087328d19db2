/*
 * Stores EventSystem.current at Start next to inspector references to the login script and window;
 * nothing here uses them further.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabNavigation : MonoBehaviour
{
    private EventSystem system;
    public Login loginSceneScript;
    public LoginRegisterWindow loginRegisterWindow;

    void Start()
    {
        system = EventSystem.current;
    }
}
