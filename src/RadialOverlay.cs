/*
 * Shows a radial menu over a tapped building, unit or machine, fills one of seven sub-overlays
 * plus a middle panel, and runs a timer for a building action in progress. ShowAt turns screen
 * coordinates into canvas position, deactivates every sub-overlay, and picks a Populate method by
 * the kind of target. It then scales the menu up with a coroutine hosted on Village.instance. Hide
 * asks the active sub-overlays to animate out, and each one reports back through SubAnimationDone,
 * which scales the menu down and deactivates it. Package and cancel buttons call the server, and
 * the response handlers refresh StaticData and then repopulate or hide the menu. CountDown links
 * the Populate methods, Hide and FixedUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RadialOverlay : MonoBehaviour
{
    public GameObject MainCanvas;
    /// <summary>
    /// Assigned in Awake to this component, so other scripts can reach the menu without a scene
    /// lookup.
    /// </summary>
    public static RadialOverlay instance;
    public RadialOverlayWealth OverlayWealth;
    public RadialOverlayGoods OverlayGoods;
    public RadialOverlayMilitary OverlayMilitary;
    public RadialOverlayUnits OverlayUnits;
    public RadialOverlayWonders OverlayWonders;
    public RadialOverlayMachine OverlayMachine;
    public RadialOverlayCastle OverlayCastle;

    /// <summary>
    /// Hidden by Populate and by the goods branch of PopulateInProgress, and shown by
    /// RadialOverlayGoods when the building has a package bonus.
    /// </summary>
    public GameObject bonusBackground;
    public Text buildingName;
    public Image progressImage;
    public Image icon;
    public GameObject theMiddleRadial;

    public GameObject InProgressHolder;
    public GameObject InProgressTimer;
    public GameObject InProgressCancel;
    public Text txtTimesLeft;
    /// <summary>
    /// PopulateInProgress fills these slots with a running index, in the order wealth, workers,
    /// first good. Every view that uses the in-progress panel resets slots 0 and 1 first.
    /// </summary>
    public ResourceItem[] progressResources;

    /// <summary>
    /// Index order matches the sub-overlay fields: wealth, goods, military, units, wonders,
    /// machine, castle. StartScaleAnimation ties each group's alpha to the middle radial's scale.
    /// </summary>
    private CanvasGroup[] OverlayCanvasGroups = new CanvasGroup[7];
    private RectTransform myRect;
    /// <summary>
    /// Cached in Start, so ShowAt depends on Start having run.
    /// </summary>
    private Vector3 MainCanvasScale;

    /// <summary>
    /// RadialOverlayGoods uses YellowText for prices the player can pay and RedText for prices they
    /// cannot pay.
    /// </summary>
    [HideInInspector]
    public Color YellowText = new Color(0.952f, 0.788f, 0.466f, 1f);
    [HideInInspector]
    public Color BlueText = new Color(0.466f, 0.894f, 0.952f, 1f);
    [HideInInspector]
    public Color RedText = new Color(1, 0, 0);

    public int buildingDbId;
    public int buildingId;
    public int unitDbId;
    /// <summary>
    /// Seconds left on the current building action. FixedUpdate only acts while this is above zero,
    /// so zero means no timer, which keeps the wonder level text and culture views static.
    /// </summary>
    private float CountDown;
    /// <summary>
    /// Full action length in seconds (action_end minus action_start), used as the denominator of
    /// the progress fill.
    /// </summary>
    private int TotalTime;
    /// <summary>
    /// Set when the building is not connected. FixedUpdate then freezes CountDown and blinks the
    /// paused text instead.
    /// </summary>
    private bool NotConnectedCountDown;
    /// <summary>
    /// Handle to the running scale coroutine. It is hosted by Village.instance, so stopping it must
    /// also go through Village.instance.
    /// </summary>
    private Coroutine animationCoroutine;

    private string PausedTranslation = string.Empty;

    private void Awake()
    {
        // Each sub-overlay must carry a CanvasGroup, because StartScaleAnimation reads every slot
        // without a null check.
        OverlayCanvasGroups[0] = OverlayWealth.GetComponent<CanvasGroup>();
        OverlayCanvasGroups[1] = OverlayGoods.GetComponent<CanvasGroup>();
        OverlayCanvasGroups[2] = OverlayMilitary.GetComponent<CanvasGroup>();
        OverlayCanvasGroups[3] = OverlayUnits.GetComponent<CanvasGroup>();
        OverlayCanvasGroups[4] = OverlayWonders.GetComponent<CanvasGroup>();
        OverlayCanvasGroups[5] = OverlayMachine.GetComponent<CanvasGroup>();
        OverlayCanvasGroups[6] = OverlayCastle.GetComponent<CanvasGroup>();
        instance = this;
    }

    private void Start()
    {
        myRect = GetComponent<RectTransform>();
        MainCanvasScale = MainCanvas.transform.localScale;
        // Translated once here so FixedUpdate can reuse it every blink without translating again.
        PausedTranslation = Translations.Translate("radial_menu_paused");
    }

    public void ShowAt(Vector3 screenCoordinates, int DbId, bool isUnit = false, bool isMachine = false)
    {
        // Dividing by the canvas scale turns screen pixels into unscaled canvas units. For
        // example, a screen x of 300 on a canvas scaled 0.5 gives an anchored x of 600.
        myRect.anchoredPosition = new Vector2((screenCoordinates.x) / MainCanvasScale.x, (screenCoordinates.y) / MainCanvasScale.y);

        // These are deactivated directly instead of through Hide, so no hide animation plays and
        // SubAnimationDone is not triggered. Only the overlay that the Populate call below
        // re-enables stays visible.
        OverlayWealth.gameObject.SetActive(false);
        OverlayGoods.gameObject.SetActive(false);
        OverlayMilitary.gameObject.SetActive(false);
        OverlayUnits.gameObject.SetActive(false);
        OverlayWonders.gameObject.SetActive(false);
        OverlayMachine.gameObject.SetActive(false);
        OverlayCastle.gameObject.SetActive(false);

        // Clears the timer. Only PopulateInProgress sets it above zero again.
        CountDown = 0;
        if (isMachine)
        {
            // During the tutorial the machine menu does not open. The return comes before
            // activation, so the sub-overlays stay off and no scale-up starts.
            if (StaticData.MyCastle.tutorial_step > 0)
            {
                return;
            }
            PopulateMachine();
        }
        else if (!isUnit)
        {
            // Buildings are checked in this order: defence first, then road, then wonder, then all
            // others. The type strings must match the server data exactly.
            buildingDbId = DbId;
            buildingId = StaticData.MyCastleBuildings[buildingDbId].building_id;
            if (StaticData.BuildingsInfo[buildingId].is_defense)
            {
                PopulateDefence();
            }
            else if (StaticData.BuildingsInfo[buildingId].type == "Road")
            {
                PopulateRoad();
            }
            else if (StaticData.BuildingsInfo[buildingId].type == "Building::Wonder")
            {
                PopulateWonders();
            }
            else
            {
                Populate();
            }
        }
        else
        {
            unitDbId = DbId;
            PopulateUnit();
        }

        gameObject.SetActive(true);

        // Stops an unfinished scale, such as a scale-down from an earlier Hide, which would
        // otherwise deactivate the menu that was just opened.
        if (animationCoroutine != null)
        {
            Village.instance.StopCoroutine(animationCoroutine);
        }
        animationCoroutine = Village.instance.StartCoroutine(StartScaleAnimation(true));

        // Hides every on-screen building icon while the menu is open. SubAnimationDone restores
        // them through PopulateAllIconomicIcons.
        foreach (CastleBuilding tempCastBuilding in StaticData.MyCastleBuildings.Values)
        {
            if (tempCastBuilding.BuildingOnScreenScript != null)
            {
                tempCastBuilding.BuildingOnScreenScript.HideIcon();
            }
        }
    }

    /// <summary>
    /// Does nothing during the tutorial. When no sub-overlay is active there is no hide animation
    /// to wait for, so the scale-down starts at once. Otherwise each active overlay animates out,
    /// and calling Hide on an inactive overlay has no effect.
    /// </summary>
    public void Hide()
    {
        if (StaticData.MyCastle.tutorial_step > 0)
        {
            return;
        }
        // If several sub-overlays are active, each finished animation calls SubAnimationDone, and
        // each call restarts the scale-down from full size.
        if (!OverlayWealth.gameObject.activeSelf && !OverlayGoods.gameObject.activeSelf && !OverlayUnits.gameObject.activeSelf && !OverlayMilitary.gameObject.activeSelf && !OverlayWonders.gameObject.activeSelf && !OverlayMachine.gameObject.activeSelf && !OverlayCastle.gameObject.activeSelf)
        {
            SubAnimationDone();
        }
        else
        {
            OverlayWealth.Hide();
            OverlayGoods.Hide();
            OverlayUnits.Hide();
            OverlayMilitary.Hide();
            OverlayWonders.Hide();
            OverlayMachine.Hide();
            OverlayCastle.Hide();
        }
        CountDown = 0;
    }

    /// <summary>
    /// Runs only while the menu is active. It restores the building icons, replaces any running
    /// scale with the scale-down (which ends by deactivating this object), and in View mode
    /// refreshes the bottom buttons. OnPackageClick also calls it directly during the tutorial.
    /// </summary>
    public void SubAnimationDone()
    {
        if (gameObject.activeSelf)
        {
            Village.instance.PopulateAllIconomicIcons();
			if (animationCoroutine != null)
			{
				Village.instance.StopCoroutine(animationCoroutine);
			}
            animationCoroutine = Village.instance.StartCoroutine(StartScaleAnimation(false));
            if (Village.instance.GameMode == Mode.View)
            {
                BottomButtonsManager.instance.HideAll();
                BottomButtonsManager.instance.CheckForCollectButton();
            }
        }
    }

    /// <summary>
    /// Shows the in-progress panel when an action is still running (action_end later than server
    /// time), for the TownHall, or for any building with culture. Otherwise it shows the production
    /// choices. OnPackageStartRequest calls this again to switch the view after a package starts.
    /// </summary>
    private void Populate()
    {
        bonusBackground.SetActive(false);
        buildingName.text = Translations.Translate(StaticData.BuildingsInfo[buildingId].name);

        if (StaticData.MyCastleBuildings[buildingDbId].action_end > ServerTime.GetTime() || StaticData.BuildingsInfo[buildingId].type == "TownHall")
        {
            PopulateInProgress();
        }
        else if (StaticData.BuildingsInfo[buildingId].culture > 0)
        {
            PopulateInProgress();
        }
        else
        {
            PopulateProduction();
        }
    }

    /// <summary>
    /// Progress example: action_start 1000, action_end 1600 and server time 1150 give TotalTime
    /// 600, elapsed 150, CountDown 450 and a fill of 0.25. With TotalTime of 0 or less, the fill is
    /// 0 and CountDown stays 0, so FixedUpdate leaves the panel alone.
    /// </summary>
    private void PopulateInProgress()
    {
        icon.gameObject.SetActive(false);
        InProgressHolder.SetActive(true);

        CastleBuilding tempCB = StaticData.MyCastleBuildings[buildingDbId];
        NotConnectedCountDown = !tempCB.connected;

        TotalTime = tempCB.action_end - tempCB.action_start;
        if (TotalTime > 0)
        {
            int currentTime = ServerTime.GetTime() - tempCB.action_start;
            CountDown = TotalTime - currentTime;
            progressImage.fillAmount = Mathf.Clamp01((float)currentTime / TotalTime);
            InProgressTimer.SetActive(true);
        }
        else
        {
            progressImage.fillAmount = 0;
        }

        progressResources[0].gameObject.SetActive(false);
        progressResources[1].gameObject.SetActive(false);

        // With status 1, the cancel button and reward slots stay hidden. Only the middle icon is
        // set, from package 1's reward, checking wealth, then workers, then the first good, then a
        // unit.
        if (tempCB.status == 1)
        {
            InProgressCancel.SetActive(false);
            if (StaticData.BuildingsInfo[buildingId].package != null && StaticData.BuildingsInfo[buildingId].package.ContainsKey(1))
            {
                Packages tempPack = StaticData.BuildingsInfo[buildingId].package[1];
                if (tempPack.reward.Wealth > 0)
                {
                    icon.gameObject.SetActive(true);
                    icon.sprite = StaticData.getIcon("wealth");
                }
                else if (tempPack.reward.Workers > 0)
                {
                    icon.gameObject.SetActive(true);
                    icon.sprite = StaticData.getIcon("workers");
                }
                else if (tempPack.reward.Goods != null && tempPack.reward.Goods.Count > 0)
                {
                    // The break means only the first key of the goods dictionary is used.
                    foreach (int goodId in tempPack.reward.Goods.Keys)
                    {
                        icon.gameObject.SetActive(true);
                        icon.sprite = StaticData.getIcon(StaticData.AllGoods[goodId].name);
                        break;
                    }
                }
                else if (tempPack.reward.Unit_Id > 0)
                {
                    Sprite tempSprite = Resources.Load<Sprite>("TacticsUnitsIcons/" + StaticData.Units[tempPack.reward.Unit_Id].name);
                    icon.gameObject.SetActive(true);
                    icon.sprite = tempSprite;
                }
            }
        }
        else if (StaticData.BuildingsInfo[buildingId].package != null && StaticData.BuildingsInfo[buildingId].package.Count > 0)
        {
            // Cancel is offered only when the building has more than one package.
            if (StaticData.BuildingsInfo[buildingId].package.Count == 1)
            {
                InProgressCancel.SetActive(false);
            }
            else
            {
                InProgressCancel.SetActive(true);
            }

            // Both the reward and the bonus are looked up under the building's current_package
            // key.
            Packages tempPack = StaticData.BuildingsInfo[buildingId].package[tempCB.current_package];

            // One bonus figure, taken by GetBonusAmount, is added to every reward line. For
            // example, a wealth reward of 100 with a wealth bonus of 20 shows "+" followed by 120
            // formatted. The TownHall never gets a bonus.
            int BonusAmount = 0;
            if (tempCB.packageBonus != null && tempCB.packageBonus.Count > 0 && StaticData.BuildingsInfo[buildingId].type != "TownHall")
            {
                BonusAmount = GetBonusAmount(tempCB.packageBonus[tempCB.current_package]);
            }

            // Index of the next free reward slot. It advances once per reward kind that is shown.
            int i = 0;
            if (tempPack.reward.Wealth > 0)
            {
                progressResources[i].gameObject.SetActive(true);
                progressResources[i].PopulateWealth("+" + StaticData.NumberFormat(tempPack.reward.Wealth + BonusAmount, false));
                i++;
            }

            if (tempPack.reward.Workers > 0)
            {
                progressResources[i].gameObject.SetActive(true);
                progressResources[i].PopulateWorkers("+" + StaticData.NumberFormat(tempPack.reward.Workers + BonusAmount, false));
                i++;
            }

            if (tempPack.reward.Goods != null && tempPack.reward.Goods.Count > 0)
            {
                foreach (int goodId in tempPack.reward.Goods.Keys)
                {
                    progressResources[i].gameObject.SetActive(true);
                    progressResources[i].PopulateGoods(goodId, "+" + StaticData.NumberFormat(tempPack.reward.Goods[goodId] + BonusAmount, false));
                    i++;
                    break;
                }
                bonusBackground.SetActive(false);
            }
        }
        else
        {
            // With no packages, the panel shows the building's culture value with no timer and no
            // cancel button.
            progressResources[0].gameObject.SetActive(true);
            progressResources[0].PopulateCulture("+" + StaticData.NumberFormat(StaticData.BuildingsInfo[buildingId].culture, false));
            InProgressCancel.SetActive(false);
            InProgressTimer.SetActive(false);
        }

        // Only the TownHall keeps the castle overlay. All other overlays animate out, and Hide
        // skips those already inactive.
        if (StaticData.BuildingsInfo[buildingId].type == "TownHall")
        {
            OverlayCastle.Populate();
        }
        else
        {
            OverlayCastle.Hide();
        }

        OverlayWealth.Hide();
        OverlayGoods.Hide();
        OverlayUnits.Hide();
        OverlayMilitary.Hide();
        OverlayWonders.Hide();
        OverlayMachine.Hide();
    }

    /// <summary>
    /// Returns the first positive value among wealth and workers. Failing those, it returns the
    /// value of the first goods key, and 0 if there are no goods. For example, wealth 0, workers 5
    /// and goods {3: 40} return 5.
    /// </summary>
    private int GetBonusAmount(GameResources resources)
    {
        if (resources.Wealth > 0)
        {
            return resources.Wealth;
        }
        else if (resources.Workers > 0)
        {
            return resources.Workers;
        }
        else if (resources.Goods != null && resources.Goods.Count > 0)
        {
            foreach (int goodId in resources.Goods.Keys)
            {
                return resources.Goods[goodId];
            }
        }
        return 0;
    }

    /// <summary>
    /// Populates one sub-overlay chosen by what the building produces: goods first, then wealth,
    /// then a unit. If none applies, only the middle icon is shown.
    /// </summary>
    private void PopulateProduction()
    {
        PopulateMiddleIcon();
        progressImage.fillAmount = 0;
        InProgressHolder.SetActive(false);

        if (StaticData.BuildingsInfo[buildingId].data.Goods != null && StaticData.BuildingsInfo[buildingId].data.Goods.Count > 0)
        {
            OverlayWealth.Hide();
            OverlayGoods.Populate(buildingDbId);
            OverlayUnits.Hide();
            OverlayMilitary.Hide();
            OverlayWonders.Hide();
            OverlayMachine.Hide();
            OverlayCastle.Hide();
        }
        else if (StaticData.BuildingsInfo[buildingId].data.Wealth > 0)
        {
            OverlayWealth.Populate(buildingDbId);
            OverlayGoods.Hide();
            OverlayUnits.Hide();
            OverlayMilitary.Hide();
            OverlayWonders.Hide();
            OverlayMachine.Hide();
            OverlayCastle.Hide();
        }
        else if (StaticData.BuildingsInfo[buildingId].data.Unit_Id > 0)
        {
            OverlayWealth.Hide();
            OverlayGoods.Hide();
            OverlayUnits.Hide();
            OverlayMilitary.Populate(buildingDbId);
            // The military overlay replaces the middle icon that PopulateMiddleIcon just enabled.
            icon.gameObject.SetActive(false);
            OverlayWonders.Hide();
            OverlayMachine.Hide();
            OverlayCastle.Hide();
        }
    }

    /// <summary>
    /// The sprite is chosen in the order first good, wealth, workers, culture. When none applies,
    /// the icon stays enabled with its current sprite.
    /// </summary>
    private void PopulateMiddleIcon()
    {
        icon.gameObject.SetActive(true);
        if (StaticData.BuildingsInfo[buildingId].data.Goods != null && StaticData.BuildingsInfo[buildingId].data.Goods.Count > 0)
        {
            foreach (int goodId in StaticData.BuildingsInfo[buildingId].data.Goods.Keys)
            {
                icon.sprite = StaticData.getIcon(StaticData.AllGoods[goodId].name);
                icon.gameObject.SetActive(true);
                break;
            }
        }
        else if (StaticData.BuildingsInfo[buildingId].data.Wealth > 0)
        {
            icon.sprite = StaticData.getIcon("wealth");
            icon.gameObject.SetActive(true);
        }
        else if (StaticData.BuildingsInfo[buildingId].data.Workers > 0)
        {
            icon.sprite = StaticData.getIcon("workers");
            icon.gameObject.SetActive(true);
        }
        else if (StaticData.BuildingsInfo[buildingId].culture > 0)
        {
            icon.sprite = StaticData.getIcon("culture");
            icon.gameObject.SetActive(true);
        }
    }

    private void PopulateUnit()
    {
        OverlayWealth.Hide();
        OverlayGoods.Hide();
        OverlayMilitary.Hide();
        // The unit overlay takes the unit's DbId, not a building id.
        OverlayUnits.Populate(unitDbId);
        OverlayWonders.Hide();
        OverlayMachine.Hide();
        OverlayCastle.Hide();

        icon.gameObject.SetActive(false);
        InProgressHolder.SetActive(false);
        progressImage.fillAmount = 0;
    }

    /// <summary>
    /// Reuses the in-progress panel to show the wonder level instead of a timer. CountDown stays 0
    /// from ShowAt, so FixedUpdate never overwrites the level text.
    /// </summary>
    private void PopulateWonders()
    {
        buildingName.text = Translations.Translate(StaticData.BuildingsInfo[buildingId].name);

        icon.gameObject.SetActive(false);
        InProgressHolder.SetActive(false);
        progressImage.fillAmount = 0;

        InProgressHolder.SetActive(true);
        InProgressTimer.SetActive(true);
        progressImage.fillAmount = 0;


        InProgressCancel.SetActive(false);
        progressResources[0].gameObject.SetActive(false);
        progressResources[1].gameObject.SetActive(false);


        // The level is read from StaticData.Wonders, which is keyed by building id, not by DbId.
        txtTimesLeft.text = string.Format(Translations.Translate("radial_menu_wonders_level"), StaticData.Wonders[buildingId].level);

        OverlayWonders.Populate();
    }

    /// <summary>
    /// A defence building with a running action gets the normal in-progress view. Otherwise slot 0
    /// shows the defense ap of the building's unit with a minus sign. The coroutine started here is
    /// not stored in animationCoroutine, so ShowAt cannot stop it.
    /// </summary>
    private void PopulateDefence()
    {
        buildingName.text = Translations.Translate(StaticData.BuildingsInfo[buildingId].name);
        if (StaticData.MyCastleBuildings[buildingDbId].action_end > ServerTime.GetTime())
        {
            PopulateInProgress();
        }
        else
        {
            Village.instance.StartCoroutine(StartScaleAnimation(true));
            icon.gameObject.SetActive(false);
            progressImage.fillAmount = 0;

            InProgressHolder.SetActive(true);
            progressResources[0].gameObject.SetActive(true);
            progressResources[0].Populate(Resources.Load<Sprite>("TacticsUnitsIcons/defense_limit"), "-" + StaticData.NumberFormat(StaticData.Units[StaticData.BuildingsInfo[buildingId].data.Unit_Id].defense.ap, false));
            progressResources[1].gameObject.SetActive(false);

            InProgressCancel.SetActive(false);
            InProgressTimer.SetActive(false);
        }
    }

    /// <summary>
    /// A road shows only its name over an empty panel, with every slot, the timer and the cancel
    /// button off.
    /// </summary>
    private void PopulateRoad()
    {
        buildingName.text = Translations.Translate(StaticData.BuildingsInfo[buildingId].name);
        Village.instance.StartCoroutine(StartScaleAnimation(true));
        icon.gameObject.SetActive(false);
        progressImage.fillAmount = 0;

        InProgressHolder.SetActive(true);
        progressResources[0].gameObject.SetActive(false);
        progressResources[1].gameObject.SetActive(false);

        InProgressCancel.SetActive(false);
        InProgressTimer.SetActive(false);
    }

    /// <summary>
    /// Shows a coming-soon label. The machine sub-overlay itself stays as ShowAt left it.
    /// </summary>
    private void PopulateMachine()
    {
        OverlayWealth.Hide();
        OverlayGoods.Hide();
        OverlayMilitary.Hide();
        OverlayUnits.Hide();
        OverlayWonders.Hide();
        OverlayCastle.Hide();


        buildingName.text = Translations.Translate("global_coming_soon");
        Village.instance.StartCoroutine(StartScaleAnimation(true));
        icon.gameObject.SetActive(false);
        progressImage.fillAmount = 0;

        InProgressHolder.SetActive(true);
        progressResources[0].gameObject.SetActive(false);
        progressResources[1].gameObject.SetActive(false);

        InProgressCancel.SetActive(false);
        InProgressTimer.SetActive(false);
    }

    /// <summary>
    /// Runs for 0.1 s of frame time. Scale goes from 0 to 1 when showing and from 1 to 0 when
    /// hiding, and each active overlay's alpha follows the scale. For example, at 0.05 s the
    /// progress is 0.5, so scale and alpha are 0.5.
    /// </summary>
    private IEnumerator StartScaleAnimation(bool up)
    {
        float animation_time = 0.1f;
        double time_count = 0;

        int totalOverlays = OverlayCanvasGroups.Length;

        while (time_count < animation_time)
        {
            float progress = (float)time_count / animation_time;
            if (up)
            {
                theMiddleRadial.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, progress);
            }
            else
            {
                theMiddleRadial.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, progress);
            }

            for (int i = 0; i < totalOverlays; ++i)
            {
                if (OverlayCanvasGroups[i].gameObject.activeSelf)
                {
                    OverlayCanvasGroups[i].alpha = theMiddleRadial.transform.localScale.x;
                }
            }

            time_count += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The last frame can stop short of 1, so showing snaps to full scale and sets every
        // group's alpha to 1, including inactive groups, so they are opaque when next enabled.
        // Hiding ends by deactivating the whole menu.
        if (up)
        {
            theMiddleRadial.transform.localScale = Vector3.one;
            for (int i = 0; i < totalOverlays; ++i)
            {
                OverlayCanvasGroups[i].alpha = 1;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
        // Clears the handle so ShowAt and SubAnimationDone do not try to stop a coroutine that has
        // finished.
        animationCoroutine = null;
    }

    public void OnCancelProgress()
    {
        // Cancels the action of the building last shown. The response goes to
        // OnCancelProgressRequest.
        ApiService.instance.Call("buildings/cancel/" + buildingDbId + ".json", null, OnCancelProgressRequest, true);
    }

    /// <summary>
    /// On an error key, shows the message and leaves the menu as it is. Otherwise it merges the
    /// data into StaticData, refreshes the header, applies any collected resources, then clears the
    /// timer and hides the menu.
    /// </summary>
    private void OnCancelProgressRequest(string response)
    {
        Dictionary<string, object> json = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
        if (json.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(json["error"].ToString(), null, "error_ok");
            return;
        }

        StaticData.ParseJsonData(json, true);
        HeaderManager.instance.Populate(true);

        if (json.ContainsKey("collected"))
        {
            Village.instance.ParseCollected(json["collected"]);
        }

        CountDown = 0;
        Hide();
    }

    /// <summary>
    /// Runs only while CountDown is above zero. For an unconnected building the count is frozen,
    /// and the text alternates each whole second between the paused label (even seconds) and empty
    /// (odd seconds).
    /// </summary>
    private void FixedUpdate()
    {
        if (CountDown > 0)
        {
            if (NotConnectedCountDown)
            {
                if ((int)Time.time % 2 == 0)
                {
                    txtTimesLeft.text = PausedTranslation;
                }
                else
                {
                    txtTimesLeft.text = string.Empty;
                }
            }
            else
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step. For example, with 150
                // of 600 seconds left the fill is 0.75, and reaching zero hides the menu.
                CountDown -= Time.deltaTime;
                progressImage.fillAmount = 1 - Mathf.Clamp01(CountDown / TotalTime);
                txtTimesLeft.text = StaticData.SecToTime((int)CountDown, false);
                if (CountDown <= 0)
                {
                    Hide();
                }
            }
        }

    }

    /// <summary>
    /// The package's price is compared with the player's resources. With no price, the start
    /// request goes out at once. If the player can pay, a fade-out number spawns at the building's
    /// "Overlay" child, or at the building itself when that child is missing, and then the request
    /// is sent. If not, the first shortfall found (wealth, workers, gems) opens the matching
    /// purchase screen, and a generic error is shown when none of them matches.
    /// </summary>
    public void OnPackageClick(int package_id)
    {
        GameResources reward = StaticData.BuildingsInfo[buildingId].package[package_id].price;
        if (reward != null)
        {
            if (StaticData.canBuy(reward))
            {
                Transform spawnPos = StaticData.MyCastleBuildings[buildingDbId].BuildingOnScreenScript.transform.FindChild("Overlay");
                if (spawnPos == null)
                {
                    spawnPos = StaticData.MyCastleBuildings[buildingDbId].BuildingOnScreenScript.transform;
                }
                Village.instance.SpawnFadeoutNumber(spawnPos.position, reward, true);
                ApiService.instance.Call("buildings/" + buildingDbId + "/start/" + package_id + ".json", null, OnPackageStartRequest, true);
            }
            else
            {
                if (reward.Wealth > 0 && StaticData.MyCastle.wealth < reward.Wealth)
                {
                    GuiManager.gui.OpenWindow((int)StaticData.Windows.BuyResource);
                    BuyResourceWindow tempWindow = GuiManager.gui.currentWindow as BuyResourceWindow;
                    tempWindow.PopulateWealth();
                }
                else if (reward.Workers > 0 && StaticData.MyCastle.workers < reward.Workers)
                {
                    GuiManager.gui.OpenWindow((int)StaticData.Windows.BuyResource);
                    BuyResourceWindow tempWindow = GuiManager.gui.currentWindow as BuyResourceWindow;
                    tempWindow.PopulateWorkers();
                }
                else if (reward.Gems > 0 && StaticData.Player.credits < reward.Gems)
                {
                    HeaderManager.instance.OnGemsClick();
                }
                else
                {
                    GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("radial_menu_not_enough_resources"), null, "error_ok");
                }
            }
            
        }
        else
        {
            ApiService.instance.Call("buildings/" + buildingDbId + "/start/" + package_id + ".json", null, OnPackageStartRequest, true);
        }

        // The menu stays open while the military overlay is active. Otherwise it hides.
        if (!OverlayMilitary.gameObject.activeSelf)
        {
            Hide();
        }
        // Hide does nothing during the tutorial, so the tutorial is notified and the scale-down is
        // started here directly.
        if (StaticData.MyCastle.tutorial_step > 0)
        {
            Tutorial.instance.OnWealthPurchaseOpen();
            SubAnimationDone();
        }
    }

    /// <summary>
    /// Uses whatever buildingDbId holds when the response arrives. On success it refreshes the
    /// building's icon and the header, then repopulates so the menu switches to the in-progress
    /// view.
    /// </summary>
    private void OnPackageStartRequest(string response)
    {
        Dictionary<string, object> json = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
        if (json.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(json["error"].ToString(), null, "error_ok");
            return;
        }

        StaticData.ParseJsonData(json, true);

        StaticData.MyCastleBuildings[buildingDbId].BuildingOnScreenScript.PopulateIconomicsIcon();
        HeaderManager.instance.Populate(true);
        Populate();
    }
}
