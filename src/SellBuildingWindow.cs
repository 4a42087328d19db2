/*
 * Builds the sell prompt for the building last tapped in the village, choosing its message and
 * price display from that building's static info, and hands the player's confirmation to Village.
 * If no building was tapped, the window closes itself at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class SellBuildingWindow : WindowScript
{
    /// <summary>
    /// Taken from Village when the window is populated; read only inside PopulateWindow.
    /// </summary>
    private BuildingOnScreen clickedBuilding;
    public Text mainText;
    public Text wealthText;
    public Text workersText;
    public GameObject wealthIcon;
    public GameObject workersIcon;
    public GameObject sellPriceParent;

    public override void PopulateWindow()
    {
        clickedBuilding = Village.instance.LastTappedBuilding;
        
        if (clickedBuilding == null)
        {
            Debug.Log("tapped building is null");
            GuiManager.gui.CloseActiveWindow();
            return;
        }

        GameResources requirements = StaticData.BuildingsInfo[clickedBuilding.building_id].sell_price;

        // Wonders get their own message and no price row.
        if (StaticData.BuildingsInfo[clickedBuilding.building_id].type == "Building::Wonder")
        {
            sellPriceParent.SetActive(false);
            mainText.text = string.Format(Translations.Translate("sell_wonder"),
                Translations.Translate(StaticData.BuildingsInfo[clickedBuilding.building_id].name));
        }
        else
        {
            mainText.text = string.Format(Translations.Translate("sell_building"),
                Translations.Translate(StaticData.BuildingsInfo[clickedBuilding.building_id].name));

            sellPriceParent.SetActive(true);
            
            // Each resource's icon and label appear only for a positive amount; zero or negative
            // hides both.
            if (requirements.Wealth > 0)
            {
                wealthText.gameObject.SetActive(true);
                this.wealthIcon.SetActive(true);
                this.wealthText.text = StaticData.NumberFormat(requirements.Wealth, true);
            }
            else
            {
                wealthText.gameObject.SetActive(false);
                this.wealthIcon.SetActive(false);
            }

            if (requirements.Workers > 0)
            {
                workersText.gameObject.SetActive(true);
                workersText.text = StaticData.NumberFormat(requirements.Workers, true);
                this.workersIcon.SetActive(true);
            }
            else
            {
                workersText.gameObject.SetActive(false);
                this.workersIcon.SetActive(false);
            }

            // Relies on the icon states set just above. Example: Wealth 0 and Workers 0 hide both
            // icons, so the sell_building_1 text is used; any positive amount keeps sell_building.
            if (this.wealthIcon.activeSelf || this.workersIcon.activeSelf)
            {
                mainText.text = string.Format(Translations.Translate("sell_building"),
                    Translations.Translate(StaticData.BuildingsInfo[clickedBuilding.building_id].name));
            }
            else
            {
                mainText.text = string.Format(Translations.Translate("sell_building_1"),
                    Translations.Translate(StaticData.BuildingsInfo[clickedBuilding.building_id].name));
            }
        }
    }

    public void OnConfirmClicked()
    {
        // No building is passed; Village acts on its own state.
        Village.instance.OnSellConfirm();
    }
}
