/*
 * A window that only exposes a Text field for a loading message.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingDialog : WindowScript {

    ///------------------------------------------------------------------------------------------- Vars

    #region Vars

    public Text Message;

    #endregion // Vars
}
