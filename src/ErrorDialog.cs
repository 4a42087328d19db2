/*
 * Error popup whose OK button hides the shared dark background and the popup, then runs OnOkClick
 * when one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorDialog: WindowScript
{
    public Text Message;
    public System.Action OnOkClick;
    public TranslateText okButtonText;

    public void OKClicked()
    {
        GuiManager.gui.blackBackground.SetActive(false);
        gameObject.SetActive(false);

        if (OnOkClick != null) {
            OnOkClick();
        }
    }
}
