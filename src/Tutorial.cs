/*
 * Runs a scripted first-run sequence as a numbered step machine. CurrentStep selects a case in
 * PopulateTutorial, which sets up the overlays, header, footer, camera, grids and tap hint for
 * that step, and starts fade coroutines for the Leonadro panel, the speech balloon and the Tactics
 * panel. Game code reports player actions through the On... handlers, most of which advance only
 * when CurrentStep equals the step they belong to. OnContinueClick is the usual way forward: it
 * increments, logs and repopulates. OnSkipClick jumps to the username step, and step 20 calls
 * FinishTheTutorial, whose server reply tears down the tutorial objects and this GameObject.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using MiniJSON;

public class Tutorial : MonoBehaviour
{

    /// <summary>
    /// Set in Awake, so it holds the most recently awakened Tutorial component; it is not cleared
    /// when OnSkipDone destroys the GameObject.
    /// </summary>
    public static Tutorial instance;

    /// <summary>
    /// Full-screen overlay turned on for the Leonadro panel steps (1, 7, 13, 16, 17, 18) and off
    /// for steps where the player works with the world.
    /// </summary>
    public GameObject BlackOverlay;
    /// <summary>
    /// Overlay active in steps 2, 3, 5 and 19. In step 19 a click on it is expected to reach
    /// OnDisableUIClick, which finishes the tutorial.
    /// </summary>
    public GameObject DisableUIOverlay;

    public GameObject Tactics;
    public GameObject Leonadro;
    public Image LeonardoBackground;
    public Image LeonardoAvatar;
    public GameObject LeonardoContinue;
    public PulseEffect LeonardoContinuePulse;
    /// <summary>
    /// Its textComponent is cleared and recoloured by the Leonadro coroutines, and Populate fills
    /// in the step text once the fade-in ends.
    /// </summary>
    public TextAnimation LeonardoDescription;

    /// <summary>
    /// A unit slot that PopulateUnits fills with unit 1 as an offense unit; in step 3 the tap hint
    /// is parented to it.
    /// </summary>
    public UnitItem clubman;

    /// <summary>
    /// Container for the speech balloon. ShowBaloon moves it with anchoredPosition, and HideBaloon
    /// can leave it active or inactive at the end.
    /// </summary>
    public RectTransform Baloon;
    public TextAnimation txtBaloon;
    public GameObject btnBaloonContinue;
    /// <summary>
    /// Shifted vertically by ShowBaloon's imageOffset argument, through offsetMin and offsetMax.
    /// </summary>
    public RectTransform imgBaloonLeonadro;
    public GameObject btnSkip;

    public GameObject TutorialUserInput;
    public InputField TutorialUsername;

    /// <summary>
    /// Shared tap hint. Steps re-parent it, re-anchor it and toggle it as needed; anchors changed
    /// in steps 14 and 19 stay in place for later steps that set only anchoredPosition.
    /// </summary>
    public RectTransform TapAnimation;
    public PulseEffect AttackPulseEffect;

    /// <summary>
    /// Step number from 1 to 20 that PopulateTutorial switches on. A value with no case makes
    /// PopulateTutorial do nothing.
    /// </summary>
    public byte CurrentStep;

    /// <summary>
    /// White with zero alpha. Lerping between this and opaque changes only the alpha, so faded
    /// images keep their own sprite colours under a white tint.
    /// </summary>
    private Color transperant = new Color(1, 1, 1, 0);
    private Color opaque = new Color(1, 1, 1, 1);

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Uses 300 while the tutorial runs; OnSkipDone lowers this to 60 when the tutorial
        // completes.
        StaticData.reloginThreshold = 300;
        // Plays the intro video full screen in aspect-fit mode with a black background; any input
        // cancels it.
        Handheld.PlayFullScreenMovie("animatic.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
    }

    /// <summary>
    /// Entry point for starting at any step, e.g. PopulateTutorial(2) sets CurrentStep to 2 and
    /// builds that step. For this reason many cases set the header, footer and overlays themselves
    /// instead of relying on the previous step.
    /// </summary>
    public void PopulateTutorial(byte step)
    {
        CurrentStep = step;
        PopulateTutorial();
    }

    public void PopulateTutorial()
    {
        // Each case only starts its fade coroutines and returns; the next step comes from a
        // handler calling OnContinueClick, not from this switch.
        switch (CurrentStep)
        {
            case 1:
                ShowBarbarianNeighbor();
                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                BlackOverlay.SetActive(true);
                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
                Baloon.gameObject.SetActive(false);
                AttackPulseEffect.enabled = false;
                // First Leonadro message with font size 30. It fades in over 1 second with no
                // delay, and the black overlay stays behind it.
                StartCoroutine(ShowLeonardo(Translations.Translate("tutorial_step_1"), 30, 1.0f, 0.0f));
                break;
            case 2:
                // Loads the battlefield only when not already in Neighbor mode. Coming from step 1
                // it is already loaded; starting directly at step 2 it is loaded here.
                if (Village.instance.GameMode != Mode.Neighbor) ShowBarbarianNeighbor();
                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                CameraScript.instance.MoveCamera(new Vector3(53.5f, 45f, -10f), 5f);
                BlackOverlay.SetActive(false);
                DisableUIOverlay.SetActive(true);
                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
                StartCoroutine(HideLeonardo(0.5f, 0f));
                // The balloon waits 0.2 s, then fades in over 0.5 s while the Leonadro panel fades
                // out over 0.5 s. True makes the balloon show its own continue button.
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_2"), 20, new Vector3(267.0f, 183.0f, 0.0f), 0f, true, 0.5f, 0.2f));
                PopulateUnits();
                break;
            case 3:
                if (Village.instance.GameMode != Mode.Neighbor) ShowBarbarianNeighbor();
                Village.instance.setMode(Mode.MoveOffense);
                CameraScript.instance.MoveCamera(new Vector3(46.0f, 39.5f, -10f), 6f);
                GridManager.instance.HideAllGrids();
                GridManager.instance.ShowOffenseGrid(OffenseSide.Left);
                GridManager.instance.TutorialLine.SetActive(true);
                GridManager.instance.TutorialPad.SetActive(false);
                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                // Starts true and becomes false at the first unit whose place is "none". An empty
                // unit collection therefore counts as already placed.
                bool alreadtPlaced = true;
                foreach (CastleUnit u in StaticData.MyCastleUnits.Values)
                {
                    if (u.place == "none")
                    {
                        alreadtPlaced = false;
                        break;
                    }
                }

                if (alreadtPlaced)
                {
                    // Jumps straight to step 5, skipping step 4 and its unit-placement hint.
                    // Because OnContinueClick is bypassed, no analytics event is logged for this
                    // jump.
                    CurrentStep = 5;
                    PopulateTutorial();
                }
                else
                {
                    BlackOverlay.SetActive(false);
                    DisableUIOverlay.SetActive(true);
                    Leonadro.SetActive(false);
                    // Parenting the tap hint to the clubman slot and zeroing its position puts the
                    // hint on top of that slot.
                    TapAnimation.SetParent(clubman.transform);
                    TapAnimation.anchoredPosition = Vector2.zero;
                    TapAnimation.gameObject.SetActive(true);
                    AttackPulseEffect.gameObject.SetActive(false);
                    TutorialUserInput.SetActive(false);
                    StartCoroutine(ShowTactics());
                    // Fades the current balloon out over 0.5 s but keeps it active. The next
                    // ShowBaloon waits 0.5 s so the fade-in starts after this fade-out ends.
                    StartCoroutine(HideBaloon(true, 0.5f, 0));
                    StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_3"), 30, new Vector3(-249.0f, -129f, 0.0f), -25f, false, 0.5f, 0.5f));
                    PopulateUnits();
                }
                break;
            case 4:
                Village.instance.setMode(Mode.MoveOffense);
                CameraScript.instance.MoveCamera(new Vector3(46.0f, 39.5f, -10f), 6f);
                GridManager.instance.HideAllGrids();
                GridManager.instance.ShowOffenseGrid(OffenseSide.Left);
                GridManager.instance.TutorialLine.SetActive(true);
                GridManager.instance.TutorialPad.SetActive(true);
                Vector2 offensePosition = GridManager.instance.GetOffensePosition();
                // Puts the target pad at isometric cell (4, 4 + offense y). For example, an
                // offense position with y = 10 gives cell (4, 14).
                GridManager.instance.TutorialPad.transform.position = Isometric.IsoToScreen(new Vector2(4, 4 + offensePosition.y));
                TapAnimation.SetParent(transform);
                TapAnimation.anchoredPosition = new Vector2(45f, -70f);
                TapAnimation.gameObject.SetActive(true);
                // The tap hint for this step hides itself after 3.33 s.
                StartCoroutine(StopTapAnimation(3.33f));

                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                BlackOverlay.SetActive(false);
                DisableUIOverlay.SetActive(false);
                // Camera lock stays on from here through the building steps. Only
                // FinishTheTutorial sets it back to false.
                CameraScript.instance.lockCamera = true;
                Leonadro.SetActive(false);
                Tactics.SetActive(true);
                TutorialUserInput.SetActive(false);
                StartCoroutine(HideBaloon(true, 0.5f, 0));
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_4"), 30, new Vector3(300.0f, 80f, 0.0f), -25f, false, 0.5f, 0.5f));
                PopulateUnits();
                break;
            case 5:
                GridManager.instance.HideAllGrids();
                GridManager.instance.ShowOffenseGrid(OffenseSide.Left);
                GridManager.instance.TutorialLine.SetActive(false);
                GridManager.instance.TutorialPad.SetActive(false);

                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                Village.instance.deSelectMovingObject();
                BlackOverlay.SetActive(false);
                DisableUIOverlay.SetActive(true);
                TapAnimation.gameObject.SetActive(false);
                Leonadro.SetActive(false);
                Tactics.SetActive(true);
                TutorialUserInput.SetActive(false);
                StartCoroutine(HideBaloon(true, 0.5f, 0));
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_5"), 30, new Vector3(350.0f, 0f, 0.0f), -25f, false, 0.5f, 0.5f));
                // Shows the attack pulse. OnAttackClick is the handler that moves on from this
                // step.
                AttackPulseEffect.gameObject.SetActive(true);
                AttackPulseEffect.enabled = true;
                break;
            case 6:
                BottomButtonsManager.instance.gameObject.SetActive(false);
                BlackOverlay.SetActive(false);
                Leonadro.SetActive(false);
                TutorialUserInput.SetActive(false);
                AttackPulseEffect.enabled = false;
                StartCoroutine(HideTactics());
                // Fades the balloon out and leaves it inactive, since step 6 shows no new message.
                StartCoroutine(HideBaloon(false));
                break;
            case 7:

                Village.instance.SetCameraOverVillage();
                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);

                // Returning to the player's own castle: the battle ends, MyCastle is shown, and
                // TimeMachine (hidden by ShowBarbarianNeighbor) is turned back on.
                Battles.instance.EndBattle();
                Village.instance.ShowMyCastle();
                Village.instance.TimeMachine.SetActive(true);

                BlackOverlay.SetActive(true);
                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);

                // Font size 0 makes ShowLeonardo call Populate without a size.
                StartCoroutine(ShowLeonardo(Translations.Translate("tutorial_step_7"), 0, 0.5f, 0));

                break;
            case 8:
                Village.instance.SetCameraOverVillage();
                GuiManager.gui.Header.gameObject.SetActive(true);
                // Hides all header parts except the workers indicator, and hides that indicator's
                // plus button.
                HeaderManager.instance.HideAll();
                HeaderManager.instance.topWorkers.SetActive(true);
                HeaderManager.instance.topWorkersPlus.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                CameraScript.instance.MoveCamera(new Vector3(55f, 44f, -10f), 4f);
                BlackOverlay.SetActive(false);
                DisableUIOverlay.SetActive(false);
                CameraScript.instance.lockCamera = true;
                TapAnimation.SetParent(transform);
                TapAnimation.anchoredPosition = new Vector2(30f, -30f);
                TapAnimation.gameObject.SetActive(true);

                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
                StartCoroutine(HideLeonardo(0.5f, 0));
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_8"), 25, new Vector3(350.0f, 195f, 0.0f), -25f, false, 0.5f, 0.2f));
                break;
            case 9:
                Village.instance.SetCameraOverVillage();
                BottomButtonsManager.instance.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(true);
                FooterManager.instance.HideAll();
                // Shows only the build menu in the footer. OnFooterBuildClick moves on from this
                // step.
                FooterManager.instance.ShowBuildMenu();
                Leonadro.SetActive(false);
                DisableUIOverlay.SetActive(false);
                CameraScript.instance.lockCamera = true;

                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
                TapAnimation.gameObject.SetActive(false);
                StartCoroutine(HideBaloon(true, 0.5f, 0));
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_9"), 25, new Vector3(-263.0f, -180.0f, 0.0f), -25f, false, 0.5f, 0.5f));
                break;
            case 10:
                // Opens GUI window 0 and hides the balloon at once without a fade.
                // OnBuildCategorieClick moves on from this step.
                GuiManager.gui.OpenWindow(0);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                Leonadro.SetActive(false);
                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
                Baloon.gameObject.SetActive(false);
                break;
            case 11:
                BottomButtonsManager.instance.gameObject.SetActive(false);
                Leonadro.SetActive(false);
                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
                // No HideBaloon runs first because step 10 already deactivated the balloon; this
                // one appears with no delay.
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_10"), 20, new Vector3(315.0f, 257.0f, 0.0f), -25f, false, 0.5f, 0));
                TapAnimation.SetParent(transform);
                TapAnimation.anchoredPosition = new Vector2(0f, 116f);
                TapAnimation.gameObject.SetActive(true);
                // Marks isometric cell (7, 5) with the pad. Step 12 moves the pad to (7, 4).
                GridManager.instance.TutorialPad.transform.position = Isometric.IsoToScreen(new Vector2(7, 5));
                GridManager.instance.TutorialPad.SetActive(true);
                break;
            case 12:
                BottomButtonsManager.instance.gameObject.SetActive(false);
                DisableUIOverlay.SetActive(false);
                CameraScript.instance.lockCamera = true;
                Leonadro.SetActive(false);
                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
				CameraScript.instance.MoveCamera(new Vector3(55f, 44f, -10f), 4.5f);
                TapAnimation.SetParent(transform);
                TapAnimation.anchoredPosition = new Vector2(222f, -127f);
                TapAnimation.gameObject.SetActive(true);
                StartCoroutine(StopTapAnimation(3.33f));
                // The hide takes 0.3 s and the show waits 0.4 s, so the new balloon starts fading
                // in about 0.1 s after the old one is gone.
                StartCoroutine(HideBaloon(true, 0.3f, 0));
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_11"), 20, new Vector3(300.0f, 195f, 0.0f), -25f, false, 0.5f, 0.4f));
                GridManager.instance.TutorialPad.transform.position = Isometric.IsoToScreen(new Vector2(7, 4));
                GridManager.instance.TutorialPad.SetActive(true);
                GridManager.instance.HideExpansions();

                break;
            case 13:
                BlackOverlay.SetActive(true);
                GridManager.instance.TutorialPad.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                TapAnimation.gameObject.SetActive(false);
                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
                // Fades the balloon out and leaves it inactive while the Leonadro panel fades in
                // after a 0.2 s delay.
                StartCoroutine(HideBaloon(false, 0.5f, 0));
                StartCoroutine(ShowLeonardo(Translations.Translate("tutorial_step_12"), 0, 0.5f, 0.2f));
                break;
            case 14:
                GridManager.instance.TutorialPad.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                BlackOverlay.SetActive(false);
                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
                TapAnimation.SetParent(transform);
                TapAnimation.gameObject.SetActive(true);
                Village.instance.RadialMenu.Hide();
                CameraScript.instance.MoveCamera(new Vector3(55f, 44f, -10f), 4.5f);
                Vector3 barrackOnScreenPos = Vector3.zero;
                // Finds a building with building_id 2 that has an on-screen script. If several
                // match, the last one enumerated wins; if none match, the position stays
                // Vector3.zero.
                foreach (CastleBuilding building in StaticData.MyCastleBuildings.Values)
                {
                    if (building.building_id == 2 && building.BuildingOnScreenScript != null)
                    {
                        barrackOnScreenPos = building.BuildingOnScreenScript.transform.position;
                    }
                }
                // Converts the world position to viewport coordinates from 0 to 1. Using them as
                // both anchors and zeroing the offset pins the tap hint over the building at any
                // screen size; the z value is dropped when assigned to the Vector2 anchors.
                Vector3 viewportPos = CameraScript.instance.attachedCamera.WorldToViewportPoint(barrackOnScreenPos);
                TapAnimation.anchorMin = viewportPos;
                TapAnimation.anchorMax = viewportPos;
                TapAnimation.anchoredPosition = Vector3.zero;
                StartCoroutine(HideLeonardo(0.5f, 0));
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_13"), 20, new Vector3(315.0f, 257.0f, 0.0f), -25f, false, 0.5f, 0.2f));
                break;
            case 15:
                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                GridManager.instance.TutorialPad.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                Leonadro.SetActive(false);
                Tactics.SetActive(false);
                TutorialUserInput.SetActive(false);
                TapAnimation.SetParent(transform);
                TapAnimation.anchoredPosition = new Vector2(132f, 86f);
                TapAnimation.gameObject.SetActive(true);
                StartCoroutine(HideBaloon(true, 0.5f, 0));
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_14"), 30, new Vector3(-166.0f, -183.0f, 0.0f), -25f, false, 0.5f, 0.5f));
                break;
            case 16:
                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                GridManager.instance.TutorialPad.SetActive(false);
                BlackOverlay.SetActive(true);
                TapAnimation.gameObject.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                Village.instance.SetCameraOverVillage();
                Tactics.SetActive(false);
                // The balloon is switched off at once. HideBaloon then switches it on for its fade
                // and leaves it inactive at the end.
                Baloon.gameObject.SetActive(false);
                StartCoroutine(HideBaloon(false, 0.5f, 0));
                StartCoroutine(ShowLeonardo(Translations.Translate("tutorial_step_15"), 0, 0.5f, 0.25f));
                break;
            case 17:
                BlackOverlay.SetActive(true);

                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                GridManager.instance.TutorialPad.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                Village.instance.SetCameraOverVillage();
                StartCoroutine(HideLeonardo(0.5f, 0));
                Tactics.SetActive(false);
                Baloon.gameObject.SetActive(false);
                // Skip is hidden from this step on. OnSkipClick lands here, so a player who skips
                // still sees the username prompt.
                btnSkip.SetActive(false);
                // Shows the username form. OnUsernameDone sends the name and, after the server
                // replies, advances to step 18.
                TutorialUserInput.SetActive(true);
                break;
            case 18:
                BlackOverlay.SetActive(true);
                GuiManager.gui.Header.gameObject.SetActive(false);
                GuiManager.gui.Footer.gameObject.SetActive(false);
                GridManager.instance.TutorialPad.SetActive(false);
                BottomButtonsManager.instance.gameObject.SetActive(false);
                Village.instance.SetCameraOverVillage();
                TutorialUserInput.SetActive(false);
                Tactics.SetActive(false);
                Baloon.gameObject.SetActive(false);
                StartCoroutine(ShowLeonardo(Translations.Translate("tutorial_step_16"), 0, 0.5f, 0));
                break;
            case 19:
                BlackOverlay.SetActive(false);
                DisableUIOverlay.SetActive(true);
                Village.instance.ShowMyCastle();
                Village.instance.SetCameraOverVillage();
                // Restores the normal header, footer and bottom buttons while DisableUIOverlay
                // stays on. A click on it reaches OnDisableUIClick, which moves to step 20.
                GuiManager.gui.Header.gameObject.SetActive(true);
                GuiManager.gui.Footer.gameObject.SetActive(true);
                BottomButtonsManager.instance.gameObject.SetActive(true);
                HeaderManager.instance.ShowDefaultState();
                FooterManager.instance.ShowDefaultState();
                FooterManager.instance.Populate();
                GridManager.instance.HideAllGrids();
                Battles.instance.EndBattle();
                TutorialUserInput.SetActive(false);
                Tactics.SetActive(false);
                Baloon.gameObject.SetActive(false);
                TapAnimation.SetParent(transform);
                // Anchors the tap hint to the parent's top-right corner, so (-52, -168) is
                // measured left and down from that corner.
                TapAnimation.anchorMax = Vector2.one;
                TapAnimation.anchorMin = Vector2.one;
                TapAnimation.anchoredPosition = new Vector2(-52f, -168f);
                TapAnimation.gameObject.SetActive(true);
                StartCoroutine(HideLeonardo(0.5f, 0));
                StartCoroutine(ShowBaloon(Translations.Translate("tutorial_step_17"), 30, new Vector3(275.0f, 73f, 0.0f), -25f, false, 0.5f, 0.5f));
                break;
            case 20:
                // Step 20 does not use the switch's usual setup; FinishTheTutorial restores the
                // game UI and asks the server to end the tutorial.
                FinishTheTutorial();
                break;
        }

    }

    /// <summary>
    /// Fades the Leonadro panel in, then types the text. waitTimeout delays the start; totalTime
    /// sets the fade length. Example: totalTime 0.5 at 0.1 s per frame gives fade positions 0, 0.2,
    /// 0.4, 0.6 and 0.8, then a snap to fully opaque. If totalTime is 0 the loop is skipped, so
    /// there is no division by zero.
    /// </summary>
    IEnumerator ShowLeonardo(string description, int fontSize = 0, float totalTime = 0.5f, float waitTimeout = 0f)
    {
        if (waitTimeout > 0)
        {
            yield return new WaitForSeconds(waitTimeout);
        }
        Leonadro.SetActive(true);
        LeonardoBackground.color = transperant;
        LeonardoAvatar.color = transperant;
        LeonardoContinue.SetActive(true);
        // Width scale 0 lets the continue button grow horizontally from nothing to full size
        // during the fade.
        LeonardoContinue.transform.localScale = new Vector3(0, 1, 1);
        // The description text is made opaque but emptied, so only the background and avatar
        // visibly fade. HideLeonardo is the one that fades the text.
        LeonardoDescription.textComponent.color = opaque;
        LeonardoDescription.textComponent.text = string.Empty;
        float currentTime = 0.0f;
        while (currentTime < totalTime)
        {
            float position = currentTime / totalTime;
            Color tmpColor = Color.Lerp(transperant, opaque, position);
            LeonardoBackground.color = tmpColor;
            LeonardoAvatar.color = tmpColor;
            LeonardoContinue.transform.localScale = Vector3.Lerp(new Vector3(0, 1, 1), Vector3.one, position);
            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // Snaps everything to the end state because the last loop step stops short of position 1.
        LeonardoBackground.color = opaque;
        LeonardoAvatar.color = opaque;
        LeonardoContinue.transform.localScale = Vector3.one;
        // The continue button starts pulsing only once it is fully visible.
        LeonardoContinuePulse.enabled = true;
        if (fontSize == 0)
        {
            LeonardoDescription.Populate(description);
        }
        else
        {
            LeonardoDescription.Populate(description, fontSize);
        }

    }

    /// <summary>
    /// Reverses ShowLeonardo: it fades the background, avatar and text to transparent and shrinks
    /// the continue button's width to zero, then stops the text animation and deactivates the
    /// panel.
    /// </summary>
    IEnumerator HideLeonardo(float totalTime = 0.5f, float waitTimeout = 0f)
    {
        if (waitTimeout > 0)
        {
            yield return new WaitForSeconds(waitTimeout);
        }
        // Stops the pulse first so it does not change the button's scale while the loop shrinks
        // it.
        LeonardoContinuePulse.enabled = false;
        LeonardoBackground.color = opaque;
        LeonardoAvatar.color = opaque;
        LeonardoContinue.SetActive(true);
        LeonardoContinue.transform.localScale = new Vector3(1, 1, 1);
        float currentTime = 0.0f;
        while (currentTime < totalTime)
        {
            float position = currentTime / totalTime;
            Color tmpColor = Color.Lerp(opaque, transperant, position);
            LeonardoDescription.textComponent.color = tmpColor;
            LeonardoBackground.color = tmpColor;
            LeonardoAvatar.color = tmpColor;
            LeonardoContinue.transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(0, 1, 1), position);
            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        LeonardoDescription.Stop();
        LeonardoBackground.color = transperant;
        LeonardoAvatar.color = transperant;
        LeonardoContinue.transform.localScale = new Vector3(0, 1, 1);
        Leonadro.SetActive(false);
    }

    /// <summary>
    /// Moves the balloon to ancoredPosition and fades its background and Leonadro image in, then
    /// fills txtBaloon with description. Font size 0 uses Populate's default. When btnContinue is
    /// false, the continue button is hidden for the whole display.
    /// </summary>
    IEnumerator ShowBaloon(string description, int fontSize, Vector3 ancoredPosition, float imageOffset, bool btnContinue, float totalTime = 0.5f, float waitTimeout = 0f)
    {
        if (waitTimeout > 0)
        {
            yield return new WaitForSeconds(waitTimeout);
        }
        Baloon.anchoredPosition = ancoredPosition;
        // Setting offsetMin and offsetMax to the same vertical offset moves the image without
        // resizing it; e.g. -25 shifts it 25 units down.
        imgBaloonLeonadro.offsetMin = new Vector2(0, imageOffset);
        imgBaloonLeonadro.offsetMax = new Vector2(0, imageOffset);
        Baloon.gameObject.SetActive(true);
        Image baloonBackground = Baloon.GetComponent<Image>();
        baloonBackground.color = transperant;
        Image imgLeonardo = imgBaloonLeonadro.GetComponent<Image>();
        imgLeonardo.color = transperant;
        if (btnContinue)
        {
            btnBaloonContinue.SetActive(true);
            btnBaloonContinue.GetComponent<PulseEffect>().enabled = false;
            // Scales from zero on both x and y, unlike the Leonadro button, which grows only in
            // width.
            btnBaloonContinue.transform.localScale = new Vector3(0f, 0f, 1f);
        }
        else
        {
            btnBaloonContinue.SetActive(false);
        }
        // Clears the old text so nothing from the previous message shows during the fade-in.
        txtBaloon.textComponent.text = string.Empty;
        float currentTime = 0.0f;
        while (currentTime < totalTime)
        {
            float position = currentTime / totalTime;
            Color tmpColor = Color.Lerp(transperant, opaque, position);
            baloonBackground.color = tmpColor;
            imgLeonardo.color = tmpColor;
            if (btnContinue)
                btnBaloonContinue.transform.localScale = Vector3.Lerp(new Vector3(0, 0, 1), Vector3.one, position);
            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        baloonBackground.color = opaque;
        imgLeonardo.color = opaque;
        if (btnContinue)
        {
            btnBaloonContinue.transform.localScale = Vector3.one;
            // The pulse starts only after the scale reaches one, so the pulse and the lerp never
            // set the scale at the same time.
            btnBaloonContinue.GetComponent<PulseEffect>().enabled = true;
        }
        if (fontSize == 0)
        {
            txtBaloon.Populate(description);
        }
        else
        {
            txtBaloon.Populate(description, fontSize);
        }

    }

    /// <summary>
    /// Fades the balloon out. enableAtTheEnd decides whether Baloon stays active afterwards; steps
    /// that show a new message right away pass true.
    /// </summary>
    IEnumerator HideBaloon(bool enableAtTheEnd = false, float totalTime = 0.5f, float waitTimeout = 0f)
    {
        if (waitTimeout > 0)
        {
            yield return new WaitForSeconds(waitTimeout);
        }
        // Activated before the fade so the animation is visible even if the balloon was switched
        // off.
        Baloon.gameObject.SetActive(true);
        Image baloonBackground = Baloon.GetComponent<Image>();
        baloonBackground.color = opaque;
        Image imgLeonardo = imgBaloonLeonadro.GetComponent<Image>();
        imgLeonardo.color = opaque;
        // Whether the continue button is animated depends on whether it is currently active.
        bool btnContinue = btnBaloonContinue.activeSelf;
        if (btnContinue)
        {
            btnBaloonContinue.SetActive(true);
            btnBaloonContinue.GetComponent<PulseEffect>().enabled = false;
            btnBaloonContinue.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        // Stops txtBaloon and clears its text before the fade, so the old message disappears at
        // once while the background fades.
        txtBaloon.Stop();
        txtBaloon.textComponent.text = string.Empty;
        float currentTime = 0.0f;
        while (currentTime < totalTime)
        {
            float position = currentTime / totalTime;
            Color tmpColor = Color.Lerp(opaque, transperant, position);
            baloonBackground.color = tmpColor;
            imgLeonardo.color = tmpColor;
            if (btnContinue)
                btnBaloonContinue.transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(0, 0, 1), position);
            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        baloonBackground.color = transperant;
        imgLeonardo.color = transperant;
        if (btnContinue)
        {
            // Resets the scale to one before deactivating, so a later ShowBaloon with the button
            // starts from a known state.
            btnBaloonContinue.transform.localScale = Vector3.one;
            btnBaloonContinue.SetActive(false);
        }
        Baloon.gameObject.SetActive(enableAtTheEnd);
    }

    /// <summary>
    /// Shows the Tactics panel by growing its x scale from 0 to 1 over totalTime, then snaps it to
    /// full size.
    /// </summary>
    IEnumerator ShowTactics(float totalTime = 0.5f, float waitTimeout = 0f)
    {
        if (waitTimeout > 0)
        {
            yield return new WaitForSeconds(waitTimeout);
        }
        Tactics.SetActive(true);
        Tactics.transform.localScale = new Vector3(0f, 1f, 1f);
        float currentTime = 0.0f;
        while (currentTime < totalTime)
        {
            float position = currentTime / totalTime;
            Tactics.transform.localScale = new Vector3(Mathf.Lerp(0, 1, position), 1f, 1f);
            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        Tactics.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Reverse of ShowTactics. The panel is deactivated at the end and its scale reset to one, so
    /// it has normal size when next shown.
    /// </summary>
    IEnumerator HideTactics(float totalTime = 0.5f, float waitTimeout = 0f)
    {
        if (waitTimeout > 0)
        {
            yield return new WaitForSeconds(waitTimeout);
        }
        Tactics.SetActive(true);
        Tactics.transform.localScale = new Vector3(1f, 1f, 1f);
        float currentTime = 0.0f;
        while (currentTime < totalTime)
        {
            float position = currentTime / totalTime;
            Tactics.transform.localScale = new Vector3(Mathf.Lerp(1, 0, position), 1f, 1f);
            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        Tactics.SetActive(false);
        Tactics.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Lets a step show the tap hint for a fixed time. It does not check the step, so a later step
    /// that reuses TapAnimation within the timeout will also have it hidden.
    /// </summary>
    IEnumerator StopTapAnimation(float timeout)
    {
        yield return new WaitForSeconds(timeout);
        TapAnimation.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets up the battle scene by turning Village into Neighbor mode with zero ids, no support
    /// options and this GameObject's name as the neighbor name, then requests the tutorial
    /// battlefield.
    /// </summary>
    void ShowBarbarianNeighbor()
    {
        // Show Barbarian
        Village.instance.neighborId = 0;
        Village.instance.neighborCastleId = 0;
        Village.instance.neighborName = name;
        Village.instance.neighborCategory = 0;
        Village.instance.supportOnTap = false;
        Village.instance.canISupport = false;
        Village.instance.nextSupportAction = 0;

        Village.instance.setMode(Mode.Neighbor);
        // Clears the neighbor view and empties NeighborBuildings before the request, so the
        // battlefield reply fills a clean scene and nothing from an earlier neighbor remains.
        Village.instance.clearTheNeighbor();
        Village.instance.Neighbor.SetActive(true);
        Village.instance.MyCastle.SetActive(false);
        Village.instance.TimeMachine.SetActive(false);

        StaticData.NeighborBuildings = new Dictionary<int, NeighborBuilding>();

        // The response goes to Village.OnNeighborInfoReceived, not to this class.
        ApiService.instance.Call("tutorial/battlefield.json", null, new System.Action<string>(Village.instance.OnNeighborInfoReceived), false);
    }

    void PopulateUnits()
    {
        // The unit id is hard-coded to 1 and set before Populate, which reads these fields.
        clubman.UnitId = 1;
        clubman.isOffense = true;
        clubman.Populate();
    }

    public void PlaceClubman(int UnitId)
    {
        // Always places on the left side, the same side the offense grid shows in steps 3 to 5.
        Village.instance.NewOffenseUnitPlace(UnitId, OffenseSide.Left);
    }

    /// <summary>
    /// Checks unit placement after each placement. Step 3 advances once no unit has place "none",
    /// and step 4 advances when exactly three placed units sit on cells (2,0), (5,0) and (3,3).
    /// </summary>
    public void OnUnitPlace()
    {
        bool alreadtPlaced = false;
        byte unitsOnRightPlace = 0;
        foreach (CastleUnit u in StaticData.MyCastleUnits.Values)
        {
            if (u.place == "none")
            {
                // The name is kept as is: it becomes true when a unit is still unplaced, so step 3
                // advances only when it stays false.
                alreadtPlaced = true;
            }
            else
            {
                // Counts units, not cells. Two units on (2,0) plus one on (3,3) also give 3, and a
                // fourth unit on a target cell gives 4, which does not advance.
                if (u.x == 2 && u.y == 0)
                    unitsOnRightPlace++;
                if (u.x == 5 && u.y == 0)
                    unitsOnRightPlace++;
                if (u.x == 3 && u.y == 3)
                    unitsOnRightPlace++;
            }
        }

        if (!alreadtPlaced && CurrentStep == 3)
            OnContinueClick();
        if (unitsOnRightPlace == 3 && CurrentStep == 4)
            OnContinueClick();
    }

    /// <summary>
    /// Has no step check: it starts the tutorial battle and advances from whatever the current step
    /// is.
    /// </summary>
    public void OnAttackClick()
    {
        Battles.instance.StartTutorialBattle();
        OnContinueClick();
    }

    /// <summary>
    /// This and the following handlers are called on every matching game event, but each one
    /// advances only in its own step; for example a collect during step 12 does nothing.
    /// </summary>
    public void OnCollectClick()
    {
        if (CurrentStep == 8)
        {
            OnContinueClick();
        }
    }

    public void OnFooterBuildClick()
    {
        if (CurrentStep == 9)
        {
            OnContinueClick();
        }
    }

    public void OnBuildCategorieClick()
    {
        if (CurrentStep == 10)
        {
            OnContinueClick();
        }
    }

    public void OnBuildingPlace()
    {
        if (CurrentStep == 11)
        {
            OnContinueClick();
        }
    }

    public void OnBuildBuildingDone()
    {
        if (CurrentStep == 12)
        {
            OnContinueClick();
        }
    }

    public void OnRadialMenuOpen()
    {
        if (CurrentStep == 14)
        {
            OnContinueClick();
        }
    }

    public void OnWealthPurchaseOpen()
    {
        if (CurrentStep == 15)
        {
            OnContinueClick();
        }
    }

    public void OnDisableUIClick()
    {
        if (CurrentStep == 19)
        {
            OnContinueClick();
        }
    }

    public void OnUsernameDone()
    {
        // A null or empty name shows an error dialog and sends no request, so the tutorial stays
        // on step 17.
        if (string.IsNullOrEmpty(TutorialUsername.text))
        {
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("tutorial_empty_username"), null, "error_ok");
            return;
        }

        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("user", TutorialUsername.text);
        // Sends the name under the "user" key. The step advances only in OnUsernameChanged, after
        // the server replies.
        ApiService.instance.Call("players/user/change.json", param, new System.Action<string>(OnUsernameChanged), true);
    }

    void OnUsernameChanged(string response)
    {
        // Parses the reply into a dictionary and hands it to StaticData before moving to step 18.
        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
        StaticData.ParseJsonData(data, true);
        OnContinueClick();
    }

    /// <summary>
    /// Increments, logs the new step number (e.g. going from 8 logs 9) and rebuilds the UI for that
    /// step.
    /// </summary>
    public void OnContinueClick()
    {
        CurrentStep++;
        Analytics.instance.LogEvent("Tutorial", "NextStep", "NextStep", CurrentStep);
        PopulateTutorial();
    }

    /// <summary>
    /// Logs the skip and jumps to step 17, which leaves out the battle and building steps but keeps
    /// the username step.
    /// </summary>
    public void OnSkipClick()
    {
        Analytics.instance.LogEvent("Tutorial", "Skip", "Skip clicked", 0);
        CurrentStep = 17;
        PopulateTutorial();
    }

    /// <summary>
    /// Puts back the normal castle view and UI at once and unlocks the camera, then calls
    /// tutorial/skip.json with an empty parameter set. Teardown waits for OnSkipDone.
    /// </summary>
    public void FinishTheTutorial()
    {
        BlackOverlay.SetActive(true);
        Village.instance.ShowMyCastle();
        Village.instance.SetCameraOverVillage();
        GuiManager.gui.Header.gameObject.SetActive(true);
        GuiManager.gui.Footer.gameObject.SetActive(true);
        BottomButtonsManager.instance.gameObject.SetActive(true);
        HeaderManager.instance.ShowDefaultState();
        FooterManager.instance.ShowDefaultState();
        FooterManager.instance.Populate();
        GridManager.instance.HideAllGrids();
        Battles.instance.EndBattle();
        CameraScript.instance.lockCamera = false;
        Dictionary<string, string> param = new Dictionary<string, string>();
        ApiService.instance.Call("tutorial/skip.json", param, new System.Action<string>(OnSkipDone), true);
    }

    void OnSkipDone(string response)
    {
        Dictionary<string, object> data = Json.Deserialize(response) as Dictionary<string, object>;
        // Passes the raw response to Village.OnBuildingBuyRequestDone first, then the parsed
        // dictionary to StaticData.
        Village.instance.OnBuildingBuyRequestDone(response);
        StaticData.ParseJsonData(data, true);
        HeaderManager.instance.Populate(true);
        // The null checks let this run even if the tutorial line or pad is already gone.
        if (GridManager.instance.TutorialLine != null)
            Destroy(GridManager.instance.TutorialLine);
        if (GridManager.instance.TutorialPad != null)
            Destroy(GridManager.instance.TutorialPad);
        // Collects the children first because detaching them while enumerating MyOffense.transform
        // would change the collection being enumerated.
        List<GameObject> list = new List<GameObject>();
        foreach (Transform item in Village.instance.MyOffense.transform)
        {
            list.Add(item.gameObject);
        }
        foreach (GameObject go in list)
        {
            // Detaching takes each object out of MyOffense right away, since Destroy only takes
            // effect at the end of the frame.
            go.transform.SetParent(null);
            Destroy(go);
        }
        list = null;
        // Returns the relogin threshold from the 300 set in Start to 60.
        StaticData.reloginThreshold = 60;
        // Destroy is deferred, so the quests window call below still runs in this frame.
        Destroy(gameObject);
        GuiManager.gui.OpenQuestsWindow();
    }


}
