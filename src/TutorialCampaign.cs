using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Drives the campaign tutorial as a small state machine over CurrentStep (1 to 6); each step is
/// rebuilt from scratch by PopulateTutorial, so any step can be entered directly.
/// </summary>
public class TutorialCampaign : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake wins; other scripts reach the tutorial through
    /// this field.
    /// </summary>
    public static TutorialCampaign instance;

    public GameObject BlackOverlay;     // black overlay sprite
    public GameObject DisableUIOverlay; // transperant overlay sprite. block input to UI elements.

    public GameObject Leonadro;         // leonardo on the top layer
    public Image LeonardoBackground;    // leonardo's background
    public Image LeonardoAvatar;        // leonardo's head
    public GameObject LeonardoContinue; // continue button near the leonardo image
    public PulseEffect LeonardoContinuePulse;   // the pulse effect for the continue button
    public TextAnimation LeonardoDescription;   // Leonadro's description

    // on the Campaign page Leonardo references instead of the Leonardo references above
    public UnitItem clubman;            // on the Campaign page I'm using the same leonardo as a male caveman (scale x2) and uses UnitItem script instead of 2 images

    public RectTransform Baloon; // rectantgle container for the baloon (attached to the subRegion button)
    public TextAnimation txtBaloon; // baloon's description text component
    public GameObject btnBaloonContinue; // baloon's continue button
    public RectTransform imgBaloonLeonadro; // baloon's leonadro image container

    public GameObject[] TimeMachineParts;   // UI images fly around like an animation in the beginning of the campaign

    public GameObject btnSkip;              // skip button (destroys the campaign tutorial TimeMachine window)

    public RectTransform TapAnimation; // touch animation

    /// <summary>
    /// Byte counter advanced only by OnContinueClick or by the jumps in PopulateTutorial; values
    /// outside 1..6 make PopulateTutorial do nothing.
    /// </summary>
    public byte CurrentStep = 0; // 0 - initial stage, 1 - ominous walls, 2 - barbarian attack
    private Color transperant = new Color(1, 1, 1, 0); // transperant color
    private Color opaque = new Color(1, 1, 1, 1); // opaque color

    void Awake()
    {
        instance = this;
    }

    // step 1 Initial step: Time Machine is collecting items, Leonardo appears and doesn't go away until the tutorial is completed
    // step 2 [ominous walls]: go directly to the campaign and show Leonardo about ominous walls, that should be destroyed
    // step 3 [ominous walls]: tapped on the subRegion, ominous walls popup on the screen
    // step 4 [barbarian attack]: Leonardo appears and tell about the situation when group of barbarians discovered the walls and attack us
    // step 5 [barbarian attack]: tapped on the subRegion, ominous walls popup on the screen, now you can use attack, pillage, resurce buttons
    // step 6 all is done, tutorial is finished, let's throw a large amount of gold

    // shows a baloon or leonardo with a specific description for the current step
    public void PopulateTutorial(byte step)
    {
        // Storing the step before repopulating lets callers resume the tutorial at any step, for
        // example one restored from saved progress.
        CurrentStep = step;
        PopulateTutorial();
    }

    // shows a baloon or leonardo with a specific description for the current step
    public void PopulateTutorial()
    {
        Debug.Log(CurrentStep);

        // Steps 3 and 5 open the TakeSubRegion window and disable the input blocker, because the
        // player must press attack or buy inside that window to move on.
        switch (CurrentStep)
        {
            case 1: // initial screen that has the Time Machine items flying around
                HeaderManager.instance.HideAll();
                BlackOverlay.SetActive(true);
                Baloon.gameObject.SetActive(false); // hide baloon on first step
                DisableUIOverlay.SetActive(true);
                // The continue button is hidden here and only grown in at the end of
                // InitialAnimation, so the player cannot advance before the parts have flown out.
                StartCoroutine(ShowLeonardo(Translations.Translate("campaign_tutorial_step_1"), 30, 1.0f, 0, false));
                StartCoroutine(InitialAnimation());

                // change camera postion and Orthographic size
                CameraScript.instance.attachedCamera.transform.position = new Vector3(12, -11, -10);
                // Orthographic size 30 frames the whole map, so the region positions read by
                // InitialAnimation match this camera setup; move these lines and the flight
                // targets shift.
                CameraScript.instance.attachedCamera.orthographicSize = 30;
                break;
            case 2:
                // step 2 may be completed before the step 1
                // jump 1:1 to the step 4 (even though in the client we still have step 2), if the ominous walls are already captured
                if (Campaign.instance.Regions[1].SubRegions[0].captured)
                {
                    // Shows region 1 before jumping ahead, since step 4 expects the region view to
                    // be open already.
                    Campaign.instance.clickedRegion = Campaign.instance.Regions[1];
                    StartCoroutine(Campaign.instance.ShowRegion());

                    // Jumps to step 4 when sub-region 0 is already captured, so a player who got
                    // the walls outside the tutorial is not asked to take them again.
                    CurrentStep = 4;
                    PopulateTutorial();
                    return;
                }

                HeaderManager.instance.HideAll();
                BlackOverlay.SetActive(false);
                Baloon.gameObject.SetActive(false); // hide baloon
                DisableUIOverlay.SetActive(true);
                // Assumes TimeMachineParts holds at least 8 entries; fewer throws here and in
                // InitialAnimation.
                for (int i = 0; i < 8; i++) TimeMachineParts[i].SetActive(false); // hide items on second step

                // The 0.4 s fade-out finishes before ShowLeonardo starts after its 1 s wait, so
                // both coroutines never animate the same images at once.
                StartCoroutine(HideLeonardo(0.4f));

                Campaign.instance.clickedRegion = Campaign.instance.Regions[1];
                StartCoroutine(Campaign.instance.ShowRegion());

                StartCoroutine(ShowLeonardo(Translations.Translate("campaign_tutorial_step_2"), 30, 1.0f, 1f, false));
                // show tap animation only if the walls are not captured
                StartCoroutine(ShowTapAnimation(4, 0));
                break;
            case 3:
                HeaderManager.instance.HideAll();
                // clickedSubRegion must be set before OpenWindow so the window is built for
                // sub-region 0.
                Campaign.instance.clickedSubRegion = Campaign.instance.Regions[1].SubRegions[0];
                GuiManager.gui.OpenWindow((int)StaticData.Windows.TakeSubRegion);
                BlackOverlay.SetActive(false);
                Baloon.gameObject.SetActive(false); // hide baloon
                
                DisableUIOverlay.SetActive(false); // let the user to interact with the windows on the 3rd step
                Leonadro.SetActive(false);
                TapAnimation.gameObject.SetActive(false);
                // Delayed 0.5 s so the window exists before ShowBaloon reads currentWindow;
                // subRegionId 0 anchors the balloon to the attack button.
                StartCoroutine(ShowBaloon(Translations.Translate("campaign_tutorial_step_3"), 30, 0, -25, false, 0.5f, 0.5f));
                break;
            case 4:
                // step 2 may be completed before the step 1
                // jump 1:1 to the step 6 (even though in the client we still have step 4), if the ominous walls are already captured
                if (Campaign.instance.Regions[1].SubRegions[1].captured)
                {
                    // Skips straight to the reward when sub-region 1 is already captured.
                    CurrentStep = 6;
                    PopulateTutorial();
                    return;
                }

                // Hides only the header object rather than calling HideAll as the other steps do.
                GuiManager.gui.Header.gameObject.SetActive(false); // do not show the damn header in this mess
                BlackOverlay.SetActive(false);
                Baloon.gameObject.SetActive(false); // hide baloon
                DisableUIOverlay.SetActive(false);

                StartCoroutine(ShowLeonardo(Translations.Translate("campaign_tutorial_step_4"), 30, 0.5f, 3, false));
                // show tap animation only if the walls are not captured
                StartCoroutine(ShowTapAnimation(4, 1));
                break;
            case 5:
                HeaderManager.instance.HideAll();
                Campaign.instance.clickedSubRegion = Campaign.instance.Regions[1].SubRegions[1];
                GuiManager.gui.OpenWindow((int)StaticData.Windows.TakeSubRegion);
                BlackOverlay.SetActive(false);
                Baloon.gameObject.SetActive(false); // hide baloon

                DisableUIOverlay.SetActive(false); // let the user to interact with the windows on the 5th step
                Leonadro.SetActive(false);
                TapAnimation.gameObject.SetActive(false);
                // subRegionId 1 anchors the balloon to the buy button instead of attack.
                StartCoroutine(ShowBaloon(Translations.Translate("campaign_tutorial_step_5"), 30, 1, -25, false, 0.5f, 0.5f));
                break;
            case 6:
                // Step 6 has no screen of its own; it goes straight to the server call that grants
                // the reward.
                FinishTheTutorial();
                break;
        }
    }

    // Initial animation with appearing the Time Machine's parts
    private IEnumerator InitialAnimation()
    {
        yield return new WaitForSeconds(1);

        // vibrate first item
        Vector3[] originalItemsPosition = new Vector3[8];
        Vector3[] destinationItemsPosition = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            originalItemsPosition[i] = TimeMachineParts[i].transform.position;

            if (i > 0)
            {
                // Part i flies to region 3*i, so Regions needs at least 22 entries (7 parts times
                // 3, plus one); part 0 has no target because it only shakes and shrinks.
                GameObject go = Campaign.instance.Regions[3 * i].gameObject;
                // Converted to screen space because the parts are UI elements while the regions
                // live in world space.
                destinationItemsPosition[i] = RectTransformUtility.WorldToScreenPoint(CameraScript.instance.attachedCamera, go.transform.position);
            }
        }

        float totalTime = 1.5f;
        float currentTime = 0.0f;
        while (currentTime < totalTime)
        {
            // Shakes part 0 by up to 2 units around its start point on each frame for 1.5 s.
            TimeMachineParts[0].transform.position = originalItemsPosition[0] + Random.insideUnitSphere * 2.0f;

            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // hide first step with animation
        currentTime = 0.0f;
        totalTime = 0.4f;
        while (currentTime < totalTime)
        {
            TimeMachineParts[0].transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, currentTime / totalTime);

            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        TimeMachineParts[0].SetActive(false);

        // appear items on screen
        for (int i = 1; i < 8; i++)
        {
            TimeMachineParts[i].SetActive(true);
            // Parts 1 to 7 all start at part 0's spot at zero scale, so they look as if they burst
            // out of it.
            TimeMachineParts[i].transform.position = originalItemsPosition[0];
            TimeMachineParts[i].transform.localScale = Vector3.zero;
        }

        // small animation to the playing field
        currentTime = 0.0f;
        totalTime = 0.4f;
        while (currentTime < totalTime)
        {
            for (int i = 1; i < 8; i++)
            {
                TimeMachineParts[i].transform.position = Vector3.Lerp(originalItemsPosition[0], originalItemsPosition[i], currentTime / totalTime);
                TimeMachineParts[i].transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, currentTime / totalTime);
            }

            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // last animation
        yield return new WaitForSeconds(1);

        LeonardoContinue.SetActive(true);
        LeonardoContinue.transform.localScale = new Vector3(0, 1, 1);

        // The parts shrink to one tenth on arrival, so they look absorbed into the map regions.
        Vector3 finalSize = new Vector3(0.1f, 0.1f, 0.1f);

        currentTime = 0f;
        totalTime = 0.5f;
        while (currentTime < totalTime)
        {
            float position = currentTime / totalTime;

            for (int i = 1; i < 8; i++)
            {
                TimeMachineParts[i].transform.position = Vector3.Lerp(originalItemsPosition[i], destinationItemsPosition[i], position);
                TimeMachineParts[i].transform.localScale = Vector3.Lerp(Vector3.one, finalSize, position);
            }

            // Grows the continue button from zero width at the same pace, so it becomes usable
            // right as the flight ends.
            LeonardoContinue.transform.localScale = Vector3.Lerp(new Vector3(0, 1, 1), Vector3.one, position);

            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// fontSize 0 means the TextAnimation's own default size; the text is populated only after the
    /// fade, so typing starts on a fully visible panel.
    /// </summary>
    private IEnumerator ShowLeonardo(string description, int fontSize = 0, float totalTime = 0.5f, float waitTimeout = 0, bool showContinue = true)
    {
        if (waitTimeout > 0) yield return new WaitForSeconds(waitTimeout);

        Leonadro.SetActive(true);
        LeonardoBackground.color = transperant;
        LeonardoAvatar.color = transperant;
        LeonardoContinue.SetActive(showContinue);
        LeonardoContinue.transform.localScale = new Vector3(0, 1, 1);
        LeonardoDescription.textComponent.color = opaque;
        LeonardoDescription.textComponent.text = string.Empty;

        float currentTime = 0f;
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

        // Snaps to the end values because the loop stops before position reaches 1.
        LeonardoBackground.color = opaque;
        LeonardoAvatar.color = opaque;
        LeonardoContinue.transform.localScale = Vector3.one;
        // The pulse is turned on even when showContinue is false; it only shows if the button is
        // active.
        LeonardoContinuePulse.enabled = true;

        if (fontSize == 0)
        {
            LeonardoDescription.Populate(description);
        } else
        {
            LeonardoDescription.Populate(description, fontSize);
        }
    }

    private IEnumerator HideLeonardo(float totalTime = 0.5f, float waitTimeout = 0)
    {
        if (waitTimeout > 0) yield return new WaitForSeconds(waitTimeout);

        // Stops the pulse first so it does not fight the scale tween below.
        LeonardoContinuePulse.enabled = false;

        LeonardoBackground.color = opaque;
        LeonardoAvatar.color = opaque;
        LeonardoContinue.SetActive(true);
        LeonardoContinue.transform.localScale = new Vector3(1, 1, 1);
        

        float currentTime = 0f;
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

        // Stops the text animation only after the fade, so any text still typing fades out with
        // the panel.
        LeonardoDescription.Stop();

        LeonardoBackground.color = transperant;
        LeonardoAvatar.color = transperant;
        LeonardoContinue.transform.localScale = new Vector3(0, 1, 1);

        Leonadro.SetActive(false);
    }

    /// <summary>
    /// Needs the TakeSubRegionWindow as the current window; any other window makes the cast null
    /// and throws when a button is read.
    /// </summary>
    private IEnumerator ShowBaloon(string description, int fontSize, int subRegionId, float imageOffset, bool btnContinue, float totalTime = 0.5f, float waitTimeout = 0)
    {
        if (waitTimeout > 0) yield return new WaitForSeconds(waitTimeout);

        Vector3 ancoredPosition = new Vector3(0,0,0);
        // take the position of the button of the popup: attack or buy
        if (subRegionId == 0) ancoredPosition = ((GuiManager.gui.currentWindow as TakeSubRegionWindow).attackButton).transform.parent.transform.position;
        else ancoredPosition = ((GuiManager.gui.currentWindow as TakeSubRegionWindow).buyButton).transform.parent.transform.position;
        
        // set baloon position
        Baloon.transform.position = ancoredPosition;

        // set leonardo's image offsets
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
            btnBaloonContinue.transform.localScale = new Vector3(0, 0, 1);
        }
        else
        {
            btnBaloonContinue.SetActive(false);
        }

        txtBaloon.textComponent.text = string.Empty;

        float currentTime = 0f;
        while (currentTime < totalTime)
        {
            float position = currentTime / totalTime;
            Color tmpColor = Color.Lerp(transperant, opaque, position);

            baloonBackground.color = tmpColor;

            imgLeonardo.color = tmpColor;

            if (btnContinue)
            {
                btnBaloonContinue.transform.localScale = Vector3.Lerp(new Vector3(0, 0, 1), Vector3.one, position);
            }

            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        baloonBackground.color = opaque;
        imgLeonardo.color = opaque;
        if (btnContinue)
        {
            btnBaloonContinue.transform.localScale = Vector3.one;
            btnBaloonContinue.GetComponent<PulseEffect>().enabled = true;
        }

        if (fontSize == 0) {
            txtBaloon.Populate(description);
        } else {
            txtBaloon.Populate(description, fontSize);
        }
    }

    private IEnumerator HideBaloon(bool enableAtTheEnd = false, float totalTime = 0.5f, float waitTimeout = 0)
    {
        if (waitTimeout > 0) yield return new WaitForSeconds(waitTimeout);

        // Activated first because a fade on a hidden balloon would not be seen.
        Baloon.gameObject.SetActive(true);

        Image baloonBackground = Baloon.GetComponent<Image>();
        baloonBackground.color = opaque;

        Image imgLeonardo = imgBaloonLeonadro.GetComponent<Image>();
        imgLeonardo.color = opaque;

        // Only the button's current state decides whether it is animated, so a hidden button stays
        // hidden.
        bool btnContinue = btnBaloonContinue.activeSelf;
        if (btnContinue)
        {
            btnBaloonContinue.SetActive(true);
            btnBaloonContinue.GetComponent<PulseEffect>().enabled = false;
            btnBaloonContinue.transform.localScale = new Vector3(1, 1, 1);
        }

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
            {
                btnBaloonContinue.transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(0, 0, 1), position);
            }

            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        baloonBackground.color = transperant;
        imgLeonardo.color = transperant;
        if (btnContinue)
        {
            btnBaloonContinue.transform.localScale = Vector3.one;
            btnBaloonContinue.SetActive(false);
        }

        // enableAtTheEnd false hides the balloon fully after the fade.
        Baloon.gameObject.SetActive(enableAtTheEnd);
    }

    private IEnumerator StopTapAnimation(float timeout)
    {
        yield return new WaitForSeconds(timeout);
        TapAnimation.gameObject.SetActive(false);
    }

    // animation just to show the position for tutorial
    private IEnumerator ShowTapAnimation(float waitTimeout, int subRegionId)
    {
        yield return new WaitForSeconds(waitTimeout);

        // Viewport coordinates run 0 to 1, which is why they can be used directly as anchors;
        // anchoredPosition zero then places the pointer exactly on the sub-region.
        Vector3 viewport_position = CameraScript.instance.attachedCamera.WorldToViewportPoint(Campaign.instance.Regions[1].SubRegions[subRegionId].gameObject.transform.position);

        TapAnimation.anchorMin = viewport_position;
        TapAnimation.anchorMax = viewport_position;
        TapAnimation.anchoredPosition = Vector3.zero;

        TapAnimation.gameObject.SetActive(true);
    }

    public void OnTapAnimationClick()
    {
        // only steps 2 and 4 allow to click on the "tap animation"
        // step 2: when you don't have Ominous walls, show region (+ tap on the subRegion), when that subRegion is captured got to step 3
        // step 4: when you have ominous walls, but barbarians took 'em, show region (+ tap on the subRegion), when that subRegion is captured go to step 5
        if (CurrentStep == 2 || CurrentStep == 4) OnContinueClick();
    }

    // continue button is pressed (could be simple ">" or ">>")
    public void OnContinueClick()
    {
        // Logged after the increment, so analytics records the step being entered.
        CurrentStep++;
        Analytics.instance.LogEvent("CampaignTutorial", "NextStep", "NextStep", CurrentStep);
        PopulateTutorial();
    }

    // player buys subRegion (step 3)
    public void OnSubRegionBuy()
    {
        // Ignored outside step 3, so buys made later in the tutorial do not skip steps.
        if (CurrentStep == 3) OnContinueClick();
    }

    // skip button: destroy the tutorial, skip the rest of the tutorial progress
    public void OnSkipClick()
    {
        Analytics.instance.LogEvent("CampaignTutorial", "Skip", "Skip clicked", 0);

        // UI
        Dictionary<string, string> sfsData = new Dictionary<string, string>();

        // call the server
        ApiService.instance.Call("tutorial/campaign_skip.json", sfsData, OnSkipClickedDone, true);

        // Hiding the continue button stops a second press while the request is in flight.
        LeonardoContinue.SetActive(false);
    }

    // all done, complete tutorial
    public void FinishTheTutorial()
    {
        // UI
        Dictionary<string, string> sfsData = new Dictionary<string, string>();

        // call the server
        ApiService.instance.Call("tutorial/campaign_skip.json", sfsData, OnFinishDone, true);

        LeonardoContinue.SetActive(false);
    }

    // on skip button callback
    private void OnSkipClickedDone(string response)
    {
        Dictionary<string, object> json = Json.Deserialize(response) as Dictionary<string, object>;
        // Applying the server data before switching scenes makes the reloaded Campaign scene start
        // without the tutorial.
        StaticData.ParseJsonData(json, true);
        GuiManager.gui.SwitchScene("Campaign");
    }

    // tutorial is done, got the prize, set the header ShowDefaultState, nothing panik, get a hamburger and do your stuff
    private void OnFinishDone(string response)
    {
        Dictionary<string, object> json = Json.Deserialize(response) as Dictionary<string, object>;
        StaticData.ParseJsonData(json, true);

        // Restores the header that the tutorial steps had hidden.
        HeaderManager.instance.ShowDefaultState();
        
        CleanUp();
    }

    public void CleanUp()
    {
        // Destroying this object ends all its running coroutines as well.
        StaticData.reloginThreshold = 60;
        Destroy(gameObject);
    }
}
