/*
 * Goods production sub-overlay that fills up to four rows, one per building package, with the
 * reward amount, good icon, price and duration. It shows the parent's bonus background when the
 * building has package bonuses. Hide and AnimationHideDone report to the parent in the same way as
 * the other sub-overlays.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RadialOverlayGoods : MonoBehaviour
{
    private RadialOverlay ParentInstance;
    private Animator AnimationControler;

    public Text[] txtAmount = new Text[4];
    public Text[] txtPrice = new Text[4];
    public Text[] txtTime = new Text[4];
    public Image[] imgResource = new Image[4];


    private void Awake()
    {
        // Populate can run before Awake, so either path initializes on first use.
        if (ParentInstance == null)
        {
            Init();
        }
    }

    private void Init()
    {
        ParentInstance = transform.parent.GetComponent<RadialOverlay>();
        AnimationControler = GetComponent<Animator>();
        AnimationControler.speed = 2.5f;
    }

    public void Populate(int buildingDbId)
    {
        if (ParentInstance == null)
        {
            Init();
        }

        CastleBuilding tempCastB = StaticData.MyCastleBuildings[buildingDbId];
        int buildingId = tempCastB.building_id;

        int i = 0;
        bool BonusActive = false;
        ParentInstance.bonusBackground.SetActive(false);
        // Row i follows the dictionary's iteration order over packages. Every text and image array
        // must hold as many entries as the building has packages.
        foreach (KeyValuePair<int, Packages> package in StaticData.BuildingsInfo[buildingId].package)
        {
            Packages tempPack = package.Value;
            if (tempPack.reward != null)
            {
                // The break keeps only the first good of each reward.
                foreach (int goodId in tempPack.reward.Goods.Keys)
                {
                    txtAmount[i].text = "+" + StaticData.NumberFormat(tempPack.reward.Goods[goodId], false);
                    imgResource[i].sprite = StaticData.getIcon(StaticData.AllGoods[goodId].name);

                    // When any bonus exists, the bonus for this package and good is appended in
                    // green. For example, a reward of 50 with a bonus of 10 reads "+50 (+10)".
                    if (tempCastB.packageBonus != null && tempCastB.packageBonus.Count > 0)
                    {
                        BonusActive = true;
                        txtAmount[i].text += " <color=\"#00F033FF\">(+" + tempCastB.packageBonus[package.Key].Goods[goodId] + ")</color>";
                    }

                    break;
                }
            }

            if (tempPack.price != null)
            {
                // Only the wealth part of the price is shown. The color is set by canBuy, which
                // checks the whole price.
                txtPrice[i].text = StaticData.NumberFormat(tempPack.price.Wealth, false);
                if (StaticData.canBuy(tempPack.price))
                {
                    txtPrice[i].color = ParentInstance.YellowText;
                }
                else
                {
                    txtPrice[i].color = ParentInstance.RedText;
                }
            }
            txtTime[i].text = StaticData.SecToTime(tempPack.period, true);

            i++;
        }

        if (BonusActive)
        {
            ParentInstance.bonusBackground.SetActive(true);
        }

        Show();
    }

    public void Show()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        if (gameObject.activeSelf)
        {
            if (gameObject.activeInHierarchy)
                AnimationControler.SetBool("Visible", false);
            else
                AnimationHideDone();
        }
    }

    public void AnimationHideDone()
    {
        gameObject.SetActive(false);
        ParentInstance.SubAnimationDone();
    }
}
