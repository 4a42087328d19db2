/*
 * A confirm popup with an optional cost section and an optional storage-overflow section. Callers
 * assign OnOkClick or OnCancelClick and fill the sections before showing it. Either button hides
 * the shared dark background and the dialog, runs its callback if one is set, and then hides both
 * sections.
 */
using UnityEngine;
using UnityEngine.UI;
public class ConfirmDialog: WindowScript
{
    public Text Message;

    public System.Action OnOkClick;

    public System.Action OnCancelClick;

    public TranslateText okButtonText;
    public TranslateText cancelButtonText;

    public GameObject costSubParent;
    public Image costIcon;
    public Text healingAmountText;

    public GameObject resourcesSubParent;
    public ResourceItem wealthResource, workersResource;

    /// <summary>
    /// Shows the overflow section with rows only for positive amounts; a zero or negative amount
    /// hides its row.
    /// </summary>
    public void PopulateStorageOverflow(int wealthOverflow, int workersOverflow)
    {
        resourcesSubParent.SetActive(true);

        if (wealthOverflow > 0) {
            wealthResource.gameObject.SetActive(true);
            wealthResource.PopulateWealth(StaticData.NumberFormat(wealthOverflow, false));
        } else {
            wealthResource.gameObject.SetActive(false);
        }

        if (workersOverflow > 0) {
            workersResource.gameObject.SetActive(true);
            workersResource.PopulateWorkers(StaticData.NumberFormat(workersOverflow, false));
        } else {
            workersResource.gameObject.SetActive(false);
        }
    }

    public void OKClicked()
    {
        GuiManager.gui.blackBackground.SetActive(false);
        gameObject.SetActive(false);

        if (OnOkClick != null) {
            OnOkClick();
        }

        // The reset runs after the callback, so a callback that fills these sections on this
        // dialog sees them hidden again.
        costSubParent.SetActive(false);
        resourcesSubParent.SetActive(false);
    }

    public void CancelClicked()
    {
        GuiManager.gui.blackBackground.SetActive(false);
        gameObject.SetActive(false);

        if (OnCancelClick != null) {
            OnCancelClick();
        }

        costSubParent.SetActive(false);
        resourcesSubParent.SetActive(false);
    }

    /// <summary>
    /// Shows the cost section with the named icon and the plain integer amount.
    /// </summary>
    public void UpdateCostSubParent(string iconName, int amount)
    {
        costSubParent.SetActive(true);

        costIcon.sprite = StaticData.getIcon(iconName);
        healingAmountText.text = amount.ToString();
    }
}
