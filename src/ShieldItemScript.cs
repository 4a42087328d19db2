/*
 * Shows one shield offer in the shield menu and keeps its state current. PopulateItem fills the
 * duration title, the price in its affordable or unaffordable variant, and the cooldown. While the
 * item's cooldownLeft time is still ahead of server time, it switches to a running timer instead.
 * FixedUpdate counts that timer down once per second and re-enables the button at zero. Clicks go
 * to InventoryWindowScript.ActivateShield, which calls PopulateItem again after a successful
 * purchase.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShieldItemScript : MonoBehaviour
{
    public InventoryWindowScript windowScript;
    public Text title;
    public Text txtCooldown;
    public Image backgroundImage;

    public GameObject priceContainer;
    public GameObject enoughGemsContainer;
    public Text enoughGemsPrice;
    public GameObject notEnoughGemsContainer;
    public Text notEnoughGemsPrice;

    public GameObject cooldownContainer;
    public Text txtTimer;

    public InventoryItem item;
    int cooldownLeft;
    float secondsCounter;

    public void PopulateItem(InventoryItem shieldItem)
    {
        item = shieldItem;

        // bonusValue is in seconds and is divided down to whole days with truncation. 172800 gives
        // 2 and the plural title; 129600 gives 1 and anything under a day gives 0, both using the
        // singular title.
        int days = shieldItem.bonusValue / 60 / 60 / 24;
        if (days > 1)
        {
            title.text = string.Format(Translations.Translate("shield_item_days_title"), days);
        }
        else
        {
            title.text = string.Format(Translations.Translate("shield_item_day_title"), days);
        }
        
        enoughGemsPrice.text = StaticData.NumberFormat(shieldItem.price);
        notEnoughGemsPrice.text = StaticData.NumberFormat(shieldItem.price);

        enoughGemsContainer.SetActive(false);
        notEnoughGemsContainer.SetActive(false);

        // Both price texts are filled, but only one container is shown, chosen by comparing the
        // price with the player's credits.
        if (shieldItem.price > StaticData.Player.credits)
        {
            notEnoughGemsContainer.SetActive(true);
            GuiManager.gui.SetToGrayscale(priceContainer, false);
        }
        else
        {
            enoughGemsContainer.SetActive(true);
            GuiManager.gui.RemoveGrayscale(priceContainer, false);
        }

        int cooldownDays = shieldItem.cooldown / 60 / 60 / 24;
        txtCooldown.text = string.Format(Translations.Translate("shield_item_cooldown"), cooldownDays);

        // item.cooldownLeft is compared with ServerTime.GetTime(), so it is an end time and the
        // difference is the seconds left. For example, an end of 1000 at server time 940 leaves
        // 60.
        if (shieldItem.cooldownLeft - ServerTime.GetTime() > 0)
        {
            txtCooldown.gameObject.SetActive(false);
            priceContainer.SetActive(false);

            cooldownLeft = shieldItem.cooldownLeft - ServerTime.GetTime();

            cooldownContainer.SetActive(true);

            GuiManager.gui.SetToGrayscale(backgroundImage.gameObject, false);
            txtTimer.text = StaticData.SecToTime(cooldownLeft);

            GetComponent<Button>().interactable = false;
        }
        else
        {
            txtCooldown.gameObject.SetActive(true);
        }
    }

    public void UseShield()
    {
        windowScript.ActivateShield(this);
    }

    private void FixedUpdate()
    {
        if (cooldownLeft > 0)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so secondsCounter
            // accumulates elapsed seconds. Resetting it to 0 drops any overshoot, so each shown
            // second can run slightly long.
            secondsCounter += Time.deltaTime;

            if (secondsCounter >= 1f)
            {
                secondsCounter = 0f;

                cooldownLeft--;
                txtTimer.text = StaticData.SecToTime(cooldownLeft);
            }


            // At zero, the timer gives way to the price and cooldown text and the button becomes
            // clickable again.
            if (cooldownLeft == 0)
            {
                txtCooldown.gameObject.SetActive(true);
                priceContainer.SetActive(true);
                cooldownContainer.SetActive(false);

                GuiManager.gui.RemoveGrayscale(backgroundImage.gameObject, false);
                GetComponent<Button>().interactable = true;
            }
        }
    }
}
