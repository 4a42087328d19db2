/*
 * Drives the campaign world map: it requests campaign data from the server, copies regions,
 * sub-regions, outposts and player progress onto the scene's CampaignRegion objects, and routes
 * taps to the matching window. Each frame Update reads touch and keyboard input, pans or pinches
 * the camera through CameraScript, applies release inertia and clamps the camera to the map
 * bounds, while FixedUpdate counts down the active dirigible journey. Entering and leaving a
 * region run as coroutines that hide the camera snap behind clouds and toggle the back button and
 * dirigible. When a journey ends, the same response handler runs again with dirigibleJustArrived
 * set, so the map is rebuilt without the opening zoom. Selection and journey state such as
 * clickedRegion, clickedSubRegion and travelingRegion is public on the static instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using MiniJSON;

public class Campaign : MonoBehaviour
{
    /// <summary>
    /// Falls back to the ApiService on this GameObject when not assigned in the inspector; the
    /// arrival check in UpdateDirigibleTravel calls ApiService.instance instead.
    /// </summary>
    public ApiService WEB;
    /// <summary>
    /// World-space corners (minimum x/y and maximum x/y) that Update passes to ClampCameraPosition
    /// every frame, after panning and inertia have moved the camera.
    /// </summary>
    Vector2 mapDimentionsMin = new Vector2(-23.2f, -18.5f);
    Vector2 mapDimentionsMax = new Vector2(65.0f, 15f);

    /// <summary>
    /// Set in Awake only when an auth token exists, before the campaign request is sent.
    /// </summary>
    public static Campaign instance;

    /// <summary>
    /// World point under the finger or mouse when the current drag began; OnDragging moves the
    /// camera by the gap between it and the current world point, and it is zeroed by scripted
    /// camera moves.
    /// </summary>
    Vector3 screenDelta;

    public GameObject BackButton;

    /// <summary>
    /// Indexed by the server's region id, not by list order: every lookup below uses Regions[id],
    /// so an id past the array's end throws IndexOutOfRangeException while parsing.
    /// </summary>
    public CampaignRegion[] Regions;

    /// <summary>
    /// Maps a sub-region's database id to its region index and slot within that region's
    /// SubRegions; rebuilt from campaign_sub_regions and needed by ParsePlayerSubRegionsList and
    /// the outpost lookup.
    /// </summary>
    Dictionary<int, SubRegionId> SubRegionPath;

    [HideInInspector]
    public CampaignSubRegion clickedSubRegion;

    [HideInInspector]
    public CampaignRegion clickedRegion;

    [HideInInspector]
    public CampaignRegion travelingRegion;

    /// <summary>
    /// True while zoomed into a region; it blocks map dragging, pinching and scrolling and makes
    /// further region taps do nothing.
    /// </summary>
    bool insideTheRegion = false;

    /// <summary>
    /// Gesture flags reset only when no finger is down: a touch that began over GUI, or a pinch,
    /// keeps single-finger drags and taps ignored until every finger lifts, and hadMoved decides
    /// tap versus drag on release.
    /// </summary>
    bool hadTouchedGUI;
    bool hadMoved;
    bool hadPinching;

    Vector2 touchZeroPrevPos;
    Vector2 touchOnePrevPos;
    Touch touchZero;
    Touch touchOne;


    /// <summary>
    /// inertiaDelta holds the last camera step scaled by inertialMultiplier, replayed and damped
    /// toward zero after release; inertiaDampSpeed is the velocity SmoothDamp carries between
    /// frames.
    /// </summary>
    Vector2 inertiaDelta;
    Vector2 inertiaDampSpeed = Vector2.zero;
    Vector2 cameraPreviousPosition;
    float inertiaTime;
    float inertialMultiplier;
    bool isInertiaActive;

    public GameObject dirigiblePath;
    public Transform dirigible;
    int[] regionsCityPositions;
    Vector3[] pathPoints;
    float lastDirigibleProgress;

    /// <summary>
    /// Highest region id parsed as unlocked; it only grows, and it chooses where the camera zooms
    /// on a normal load and where the dirigible rests.
    /// </summary>
    int lastUnlockedRegionIndex;

    float travelStartIndex;
    float travelEndIndex;
    float currentTravelIndex;

    /// <summary>
    /// Set when a journey completes so the next campaign response keeps the clouds as they are and
    /// skips the opening zoom.
    /// </summary>
    public bool dirigibleJustArrived;

    public Animator dirigiblePathAnimator;

    /// <summary>
    /// Without an auth token the scene leaves for Login before the singleton is set or any request
    /// is made; otherwise all map setup happens later, in the OnCampaignDataRequest callback.
    /// </summary>
    void Awake()
    {
        if (StaticData.API_AuthenticityToken == null)
        {
            SceneManager.LoadScene("Login");
            return;
        }
        instance = this;
        if (WEB == null)
        {
            WEB = GetComponent<ApiService>();
        }

        dirigibleJustArrived = false;
        WEB.Call("campaign.json", null, OnCampaignDataRequest);
    }

    void Start()
    {
        Application.targetFrameRate = 60;
        Application.runInBackground = false;
        CloudsManager.Clouds.Idle();
        // Inertia settles in roughly 0.4 s and starts at three quarters of the last drag step.
        inertiaTime = 0.4f;
        inertialMultiplier = 0.75f;
        CameraScript.instance.Init();
        // When CameraScript finishes an animated move it calls EndCameraMovementAction, which
        // zeroes the drag anchor.
        CameraScript.instance.endCameraMovementAction = EndCameraMovementAction;

        Analytics.instance.LogEvent("Campaign", "Open", "Campaign Open", 0);
        // Loading time in whole milliseconds, rounded up: a gap of 1.2345 s since
        // StaticData.SceneLoadingTime logs 1235.
        Analytics.instance.LogTime("Loading", (int)Mathf.Ceil((Time.realtimeSinceStartup - StaticData.SceneLoadingTime) * 1000), "Campaign Loading", "Campaign ms");
    }

    /// <summary>
    /// Input moves the camera first, inertia adds its step, and the clamp runs last so it applies
    /// to the position both produced.
    /// </summary>
    void Update()
    {
        ManageTouchControls();
        ManageKeyboardControls();
        UpdateCameraInertia();
        CameraScript.instance.ClampCameraPosition(mapDimentionsMin, mapDimentionsMax);
    }

    void UpdateCameraInertia()
    {
        if (!isInertiaActive)
        {
            return;
        }

        // SmoothDamp shrinks the delta toward zero over about inertiaTime; the step is applied
        // once per frame, and inertia ends only when Unity's approximate Vector2 equality reports
        // zero.
        inertiaDelta = Vector2.SmoothDamp(inertiaDelta, Vector2.zero, ref inertiaDampSpeed, inertiaTime);
        CameraScript.instance.attachedCamera.transform.Translate(inertiaDelta);
        if (inertiaDelta == Vector2.zero)
        {
            isInertiaActive = false;
        }

    }

    /// <summary>
    /// The journey countdown runs on the fixed timestep, subtracting Time.fixedDeltaTime per
    /// physics step.
    /// </summary>
    void FixedUpdate()
    {
        UpdateDirigibleTravel();
    }

    void EndCameraMovementAction()
    {
        screenDelta = Vector2.zero;
    }

    /// <summary>
    /// Groups region ids in threes, rounding up: ids 1 to 3 give 1, 4 gives 2, 6 gives 2, 7 gives
    /// 3, and 0 gives 0.
    /// </summary>
    public static int GetIslandFromRegionId(int regionId)
    {
        return Mathf.CeilToInt((float)regionId / 3);
    }

    /// <summary>
    /// Resolves a screen-space tap: a 2D raycast of up to 120 units picks regions and sub-regions
    /// by tag, and only when it hits nothing does a 3D raycast look for the dirigible.
    /// </summary>
    void OnCampaignObjectClicked(Vector2 clickCoordinates)
    {
        Ray ray = Camera.main.ScreenPointToRay(clickCoordinates);
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, 120f);


        if (hit.transform != null)
        {
            if (hit.transform.tag == "Region")
            {
                if (CampaignSounds.instance)
                {
                    CampaignSounds.instance.PlayTap();
                }

                clickedRegion = hit.transform.GetComponent<CampaignRegion>();

                // For a locked region the window depends on travel state: zero remaining time
                // opens the general window, positive time opens the journey window, and a negative
                // value opens nothing while the region is still locked.
                if (clickedRegion.locked)
                {
                    if (clickedRegion.canTravel)
                    {
                        if (clickedRegion.travelRemainingTime.TotalSeconds == 0)
                        {
                            GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowGeneral);
                        }
                        else if (clickedRegion.travelRemainingTime.TotalSeconds > 0)
                        {
                            GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowTravelingRegion);
                        }
                    }
                    else
                    {
                        GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowLocked);
                    }
                }
                else
                {
                    // Unlocked regions are entered only from the world view, so taps while already
                    // inside are ignored.
                    if (!insideTheRegion)
                    {
                        Analytics.instance.LogEvent("Campaign", "Open", "Region Open", clickedRegion.RegionId);

                        StartCoroutine(ShowRegion());
                    }
                }
            }
            else if (hit.transform.tag == "SubRegion")
            {
                if (CampaignSounds.instance)
                {
                    CampaignSounds.instance.PlayTap();
                }

                // The tagged collider sits on a child object, so the component is read from its
                // parent; its RegionId must be a valid index into Regions.
                clickedSubRegion = hit.transform.parent.GetComponent<CampaignSubRegion>();
                clickedRegion = Regions[clickedSubRegion.RegionId];
                Analytics.instance.LogEvent("Campaign", "Open", "SubRegion Open", clickedSubRegion.SubRegionId);
                isInertiaActive = false;
                // Precedence: an outpost opens regardless of lock state; otherwise, in an unlocked
                // region, a camp wins, then a captured city or holy city, then any journey in
                // progress, then an uncaptured sub-region; a captured plain sub-region opens
                // nothing when no journey runs.
                if (clickedSubRegion.outPost != null)
                {
                    GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowOutpost);
                }
                else
                {
                    if (!clickedRegion.locked)
                    {
                        if (clickedSubRegion.hasCamp)
                        {
                            GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowCamp);
                        }
                        else
                        {
                            if ((clickedSubRegion.city || clickedSubRegion.holyCity) && clickedSubRegion.captured)
                            {
                                if (clickedSubRegion.city)
                                {
                                    GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowConquered);
                                }
                                else
                                {
                                    // Holy cities open the rituals window, with the static ritual
                                    // type set to 1 before opening.
                                    RitualsWindow.ritualType = 1;
                                    GuiManager.gui.OpenRitualsWindow();
                                }
                            }
                            else
                            {
                                if (travelingRegion != null)
                                {
                                    GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowTravelingRegion);
                                }
                                else
                                {
                                    if (!clickedSubRegion.captured)
                                    {
                                        GuiManager.gui.OpenWindow((int)StaticData.Windows.TakeSubRegion);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }
        else
        {
            // The dirigible carries a 3D BoxCollider, so only this Physics raycast can find it;
            // the tap opens the journey window only while travelingRegion is set.
            RaycastHit hit2; 
            Physics.Raycast(ray, out hit2);
            if (hit2.transform != null && hit2.transform.tag == "Dirigible" && travelingRegion != null)
            {
                if (CampaignSounds.instance)
                {
                    CampaignSounds.instance.PlayTap();
                }
                GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowTravelingRegion);
            }

        }
    }

    public void OnBackRegionClicked()
    {
        // Leaving works only after a region was entered, because HideRegion clears clickedRegion
        // at its end.
        if (clickedRegion && clickedRegion is CampaignRegion)
        {
            StartCoroutine(HideRegion());
        }
    }

    /// <summary>
    /// Zooms toward the region over 0.6 s while clouds cover the screen, waits 0.65 s so the
    /// animation finishes behind them, builds the sub-regions, then a frame later snaps the camera
    /// to the exact target, frees zoom clamping and swaps the dirigible for the back button. When
    /// StaticData.AttackCampaignSubRegion is set the wait is skipped; that check runs synchronously
    /// inside StartCoroutine, before OnCampaignDataRequest nulls the field.
    /// </summary>
    public IEnumerator ShowRegion()
    {
        CameraScript.instance.ZoomOnPosition(new Vector3(clickedRegion.CameraPosition.x, clickedRegion.CameraPosition.y, -10f), clickedRegion.CameraZoom, CameraScript.instance.attachedCamera.orthographicSize, 0.6f, true);
        CloudsManager.Clouds.Show();
        if (StaticData.AttackCampaignSubRegion == null)
        {
            yield return new WaitForSeconds(0.65f);
        }

        clickedRegion.PopulateSubs();
        yield return new WaitForEndOfFrame();

        CameraScript.instance.attachedCamera.transform.position = new Vector3(clickedRegion.CameraPosition.x, clickedRegion.CameraPosition.y, -10f);
        CameraScript.instance.SetCameraHeight(clickedRegion.CameraZoom);
        CameraScript.instance.clampCameraZoom = false;
        insideTheRegion = true;
        BackButton.SetActive(true);
        dirigiblePath.SetActive(false);
        dirigible.gameObject.SetActive(false);
        CloudsManager.Clouds.Hide();

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Mirrors ShowRegion: zooms back out to the default zoom behind clouds, rebuilds the region's
    /// world-map look with CleanSubs then Populate, restores zoom clamping, the dirigible and its
    /// path, and clears clickedRegion.
    /// </summary>
    public IEnumerator HideRegion()
    {
        CameraScript.instance.ZoomOnPosition(new Vector3(clickedRegion.CameraPosition.x, clickedRegion.CameraPosition.y, -10f), CameraScript.instance.defaultZoom, clickedRegion.CameraZoom, 0.6f, true);
        CloudsManager.Clouds.Show();

        yield return new WaitForSeconds(0.65f);

        clickedRegion.CleanSubs();
        clickedRegion.Populate();
        yield return new WaitForEndOfFrame();

        CameraScript.instance.attachedCamera.transform.position = new Vector3(clickedRegion.CameraPosition.x, clickedRegion.CameraPosition.y, -10f);
        CameraScript.instance.SetCameraHeight(CameraScript.instance.defaultZoom);
        CameraScript.instance.clampCameraZoom = true;
        insideTheRegion = false;
        clickedRegion = null;
        BackButton.SetActive(false);
        dirigiblePath.SetActive(true);
        dirigible.gameObject.SetActive(true);
        CloudsManager.Clouds.Hide();
        yield return new WaitForEndOfFrame();

    }

    /// <summary>
    /// Centres the camera on a region at default zoom and cancels the drag anchor and inertia so
    /// neither adds motion after the move.
    /// </summary>
    private void GoToRegion(int regionIndex)
    {
        CameraScript.instance.MoveCamera(new Vector3(Regions[regionIndex].transform.position.x, Regions[regionIndex].transform.position.y, -10f), CameraScript.instance.defaultZoom);
        screenDelta = Vector2.zero;
        isInertiaActive = false;
    }

    /// <summary>
    /// Handles one-finger drag or tap and two-finger pinch; an open window or GUI hit returns early
    /// and marks the gesture as GUI-owned, so the map ignores the remaining fingers until all lift.
    /// </summary>
    void ManageTouchControls()
    {
        if (GuiManager.IsGUIMatter || GuiManager.gui.currentWindow != null)
        {
            hadTouchedGUI = true;
            return;
        }

        if (Input.touchCount == 0)
        {
            hadMoved = false;
            hadPinching = false;
            hadTouchedGUI = false;
        }
        else if (Input.touchCount == 1)
        {

            if (hadPinching || hadTouchedGUI)
            {
                return;
            }

            touchZero = Input.GetTouch(0);

            if (touchZero.phase == TouchPhase.Began)
            {
                isInertiaActive = false;
                touchZeroPrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position);
                screenDelta = touchZeroPrevPos;
                cameraPreviousPosition = CameraScript.instance.attachedCamera.transform.position;
            }

            if (touchZero.phase == TouchPhase.Moved && !CameraScript.instance.isCameraMoving && !insideTheRegion)
            {
                // Movement counts as a drag once a single frame's finger motion exceeds 0.65% of
                // screen width: 8 px on a 1080-px-wide screen gives 8*100/1080 ≈ 0.74, which
                // qualifies; until then release is treated as a tap.
                if (touchZero.deltaPosition.magnitude * 100 / Screen.width > 0.65f)
                {
                    hadMoved = true;
                }

                OnDragging(CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position));
            }

            // A tap resolves the object under the finger; a drag instead flips inertiaDelta, which
            // OnDragging stored as previous minus current camera position, so the glide continues
            // the camera's motion, and drops the sub-region selection.
            if (touchZero.phase == TouchPhase.Ended || touchZero.phase == TouchPhase.Canceled)
            {
                if (!hadMoved)
                {
                    OnCampaignObjectClicked(touchZero.position);
                }
                else
                {
                    inertiaDelta *= -1;
                    isInertiaActive = true;
                    clickedSubRegion = null;
                }

            }

            touchZeroPrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position);
        }
        else if (Input.touchCount == 2 && !insideTheRegion)
        {
            // Two fingers always cancel inertia and mark a pinch, so the one-finger path ignores
            // the leftover finger; with three or more fingers, or two inside a region, nothing
            // happens.
            isInertiaActive = false;
            hadPinching = true;

            if (hadTouchedGUI)
            {
                return;
            }

            touchZero = Input.GetTouch(0);
            touchOne = Input.GetTouch(1);

            // Previous positions are seeded only when a finger first lands; otherwise they carry
            // over from the resample at the end of this branch.
            if (touchZero.phase == TouchPhase.Began)
            {
                touchZeroPrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position);
            }

            if (touchOne.phase == TouchPhase.Began)
            {
                touchOnePrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchOne.position);
            }

            Vector2 touchZeroCurrentPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position);
            Vector2 touchOneCurrentPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchOne.position);

            // First Zoom

            float previousDragDistance = Vector2.Distance(touchZeroPrevPos, touchOnePrevPos);
            // The shrink in world distance between the fingers is added to orthographicSize:
            // fingers 5 units apart that spread to 6 give -1, zooming in by one unit, and
            // ClampCameraHeight then bounds the size.
            float currentDragDistance = Vector2.Distance(touchZeroCurrentPos, touchOneCurrentPos);

            float dragDistance = previousDragDistance - currentDragDistance;

            // Both finger movements are measured in world coordinates taken before the zoom change
            // and shift the camera by their sum, each divided by 2.44.
            Vector2 deltaZeroZoom = (touchZeroPrevPos - touchZeroCurrentPos) / 2.44f;
            Vector2 deltaOneZoom = (touchOnePrevPos - touchOneCurrentPos) / 2.44f;

            CameraScript.instance.attachedCamera.orthographicSize += dragDistance;
            CameraScript.instance.ClampCameraHeight();
            CameraScript.instance.attachedCamera.transform.position = new Vector3(CameraScript.instance.attachedCamera.transform.position.x - deltaZeroZoom.x - deltaOneZoom.x, CameraScript.instance.attachedCamera.transform.position.y - deltaZeroZoom.y - deltaOneZoom.y, CameraScript.instance.attachedCamera.transform.position.z);


            // Resampled after the zoom and pan so the next frame compares against world points
            // under the updated camera.
            touchZeroPrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position);
            touchOnePrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchOne.position);
        }

    }

    /// <summary>
    /// Mouse counterpart of the touch path: a left-button drag pans through OnDragging, the scroll
    /// wheel changes orthographicSize by twice the axis value, and a release without movement
    /// counts as a click.
    /// </summary>
    void ManageMouseControls()
    {
        if (GuiManager.IsGUIMatter || GuiManager.gui.currentWindow != null)
        {
            return;
        }

        // hadMoved is cleared only when the button is fully idle, so any frame with it pressed,
        // held or released keeps the value.
        if (!Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonUp(0))
        {
            hadMoved = false;
        }

        if (Input.GetMouseButtonDown(0))
        {
            isInertiaActive = false;
            screenDelta = CameraScript.instance.attachedCamera.ScreenToWorldPoint(Input.mousePosition);
            touchZeroPrevPos = Input.mousePosition;
            cameraPreviousPosition = CameraScript.instance.attachedCamera.transform.position;
        }

        if (Input.GetMouseButton(0) && !CameraScript.instance.isCameraMoving && !insideTheRegion)
        {
            OnDragging(CameraScript.instance.attachedCamera.ScreenToWorldPoint(Input.mousePosition));
            if (!hadMoved)
            {
                // The mouse threshold is far lower than the touch one and measured from the
                // previous frame's screen position: 0.06% of width, about 1.2 px on a 1920-px-wide
                // screen.
                if ((touchZeroPrevPos - (Vector2)Input.mousePosition).magnitude * 100 / Screen.width > 0.06f)
                {
                    hadMoved = true;
                }

            }
            touchZeroPrevPos = Input.mousePosition;
        }

        if (Input.GetAxis("Mouse ScrollWheel") != 0 && !insideTheRegion)
        {
            CameraScript.instance.attachedCamera.orthographicSize -= Input.GetAxis("Mouse ScrollWheel") * 2f;
            CameraScript.instance.ClampCameraHeight();
        }

        if (Input.GetMouseButtonUp(0))
        {

            // We had a small enough magnitude to capture the object
            if (!hadMoved)
            {
                OnCampaignObjectClicked(Input.mousePosition);
            }
            else
            {
                inertiaDelta *= -1;
                isInertiaActive = true;
                clickedSubRegion = null;
            }
        }

    }

    /// <summary>
    /// Escape, which Unity also raises for the Android back button, closes in priority order: the
    /// active window, then an open error dialog, then a confirm dialog, and only with none of these
    /// asks whether to quit.
    /// </summary>
    void ManageKeyboardControls()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (GuiManager.gui.currentWindow != null)
            {
                GuiManager.gui.CloseActiveWindow();
            }
            else if (GuiManager.gui.ErrorDialogWindow.gameObject.activeSelf)
            {
                GuiManager.gui.ErrorDialogWindow.OKClicked();
            }
            else if (GuiManager.gui.ConfirmDialogWindow.gameObject.activeSelf)
            {
                GuiManager.gui.ConfirmDialogWindow.CancelClicked();
            }
            else
            {
                GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("global_quit_confirmation"), delegate {Application.Quit(); }, null);
            }
        }


    }

    /// <summary>
    /// Keeps the world point grabbed at drag start under the pointer: screenCoords is read through
    /// the camera before it moves, so shifting the camera by screenDelta minus screenCoords puts
    /// that point back under the pointer. It then stores the camera's step, scaled by
    /// inertialMultiplier, for inertia; a zero step leaves the previous value.
    /// </summary>
    void OnDragging(Vector3 screenCoords)
    {
        if (CameraScript.instance.isCameraMoving)
        {
            return;
        }

        CameraScript.instance.attachedCamera.transform.position = new Vector3(CameraScript.instance.attachedCamera.transform.position.x + (screenDelta.x - screenCoords.x), CameraScript.instance.attachedCamera.transform.position.y + (screenDelta.y - screenCoords.y), CameraScript.instance.attachedCamera.transform.position.z);

        Vector2 cameraCurrentPosition = cameraPreviousPosition - (Vector2)CameraScript.instance.attachedCamera.transform.position;

        if (cameraCurrentPosition != Vector2.zero)
        {
            inertiaDelta = cameraCurrentPosition * inertialMultiplier;
        }
        cameraPreviousPosition = CameraScript.instance.attachedCamera.transform.position;
    }

    /// <summary>
    /// Applies a campaign response in a fixed order: region and sub-region definitions first, since
    /// SubRegionPath must exist before player sub-regions and outposts are looked up in it, then
    /// bonus goods, player regions (which also place the dirigible), player sub-regions, outposts,
    /// and finally the tutorial or the map. An error key shows a dialog and stops before anything
    /// changes.
    /// </summary>
    private void OnCampaignDataRequest(string response)
    {
        if (!dirigibleJustArrived)
        {
            CloudsManager.Clouds.Hide();
        }

        var responseData = Json.Deserialize(response) as Dictionary<string, System.Object>;

        if (responseData.ContainsKey("error"))
        {
            Debug.Log("Error on receiving capaign data" + responseData["error"].ToString());
            GuiManager.gui.ShowErrorDialogWindow(responseData["error"].ToString());
            return;
        }

        int length = 0;

        List<System.Object> playerRegionsData = null;
        List<System.Object> playerSubRegionsData = null;

        List<System.Object> campaignRegions = null;
        List<System.Object> campaignSubRegions = null;


        if (responseData.ContainsKey("campaign_regions"))
        {
            campaignRegions = responseData["campaign_regions"] as List<System.Object>;
            length = campaignRegions.Count;

            for (int i = 0; i < length; ++i)
            {
                Dictionary<string, System.Object> itemData = campaignRegions[i] as Dictionary<string, System.Object>;

                // Region definitions set only the id and observe price; an id outside Regions
                // throws, and a null slot is skipped.
                int regionId = int.Parse(itemData["id"].ToString());
                if (Regions[regionId] != null)
                {
                    Regions[regionId].RegionId = regionId;
                    Regions[regionId].price = StaticData.parseAsGameResource(itemData["observe_price"], string.Empty);
                }
            }
        }

        if (responseData.ContainsKey("campaign_sub_regions"))
        {
            campaignSubRegions = responseData["campaign_sub_regions"] as List<System.Object>;
            // Rebuilt on every response that carries sub-region definitions; Add throws
            // ArgumentException if the list repeats an id.
            SubRegionPath = new Dictionary<int, SubRegionId>();
            length = campaignSubRegions.Count;


            for (int i = 0; i < length; ++i)
            {
                Dictionary<string, System.Object> itemData = campaignSubRegions[i] as Dictionary<string, System.Object>;

                // The slot inside the region comes from the name, not the id: for a name shaped
                // like x_y-3 the part after '_' is split on '-' and the 3 becomes index 2; a name
                // lacking either separator throws IndexOutOfRangeException.
                string[] subRegionPosition = itemData["name"].ToString().Split('_');
                int subRegionId = int.Parse(subRegionPosition[1].Split('-')[1]) - 1;

                int subregion_db_id = int.Parse(itemData["id"].ToString());
                int regionId = int.Parse(itemData["campaign_region_id"].ToString());

                SubRegionPath.Add(subregion_db_id, new SubRegionId { region_id = regionId, subregion_id = subRegionId });

                if (Regions[regionId] != null)
                {
                    Regions[regionId].SubRegions[subRegionId].RegionId = regionId;
                    Regions[regionId].SubRegions[subRegionId].SubRegionId = subregion_db_id;
                    Regions[regionId].SubRegions[subRegionId].Name = itemData["name"].ToString();
                    Regions[regionId].SubRegions[subRegionId].reward = StaticData.parseAsGameResource(itemData["data"], string.Empty);
                    Regions[regionId].SubRegions[subRegionId].price = StaticData.parseAsGameResource(itemData["price"], string.Empty);
                }

            }
        }

        if (responseData.ContainsKey("goods_with_bonus"))
        {
            // Replaced whenever the key is present, so an empty or non-list value leaves it empty
            // rather than keeping old entries.
            StaticData.GoodsWithBonus = new List<int>();
            List<System.Object> playerGoodsWithBonusDataList = responseData["goods_with_bonus"] as List<System.Object>;

            if (playerGoodsWithBonusDataList != null && playerGoodsWithBonusDataList.Count > 0)
            {
                for (int i = 0; i < playerGoodsWithBonusDataList.Count; i++)
                {
                    StaticData.GoodsWithBonus.Add(int.Parse(playerGoodsWithBonusDataList[i].ToString()));
                }
            }
        }

        /****** Set campaign region progress ******/

        if (responseData.ContainsKey("player_campaign_regions"))
        {
            playerRegionsData = responseData["player_campaign_regions"] as List<System.Object>;

            // Passing true also places the dirigible at the furthest unlocked region.
            ParsePlayerRegionsList(playerRegionsData, true);

        }

        /****** Set player progress for each region ******/

        if (responseData.ContainsKey("player_campaign_sub_regions"))
        {
            playerSubRegionsData = responseData["player_campaign_sub_regions"] as List<System.Object>;

            ParsePlayerSubRegionsList(playerSubRegionsData);

        }


        if (responseData.ContainsKey("player_campaign_outposts"))
        {
            List<System.Object> campaignOutpostList = responseData["player_campaign_outposts"] as List<System.Object>;


            if (campaignOutpostList != null && campaignOutpostList.Count > 0)
            {

                for (int i = 0; i < campaignOutpostList.Count; i++)
                {
                    Dictionary<string, System.Object> outpostData = campaignOutpostList[i] as Dictionary<string, System.Object>;
                    int subregion_db_id = int.Parse(outpostData["player_campaign_sub_region_id"].ToString());

                    CampaignSubRegion cSubRegion = null;

                    // Outposts are matched against the subregion_db_id field of SubRegionPath's
                    // values by a linear search; an outpost with no match is ignored.
                    foreach (SubRegionId subRegion in SubRegionPath.Values)
                    {
                        
                        if (subRegion.subregion_db_id == subregion_db_id)
                        {
                            cSubRegion = Regions[subRegion.region_id].SubRegions[subRegion.subregion_id];
                            break;
                        }
                    }

                    if (cSubRegion != null)
                    {
                        cSubRegion.outPost = new Outpost();
                        cSubRegion.outPost.outPostId = int.Parse(outpostData["id"].ToString());
                        cSubRegion.outPost.hadSendSOS = bool.Parse(outpostData["ask_for_help"].ToString().ToLower());
                        cSubRegion.outPost.returnPrice = StaticData.parseAsGameResource(outpostData["price"], string.Empty);
                        cSubRegion.outPost.timeInvasion = int.Parse(outpostData["invade_end"].ToString());
                        cSubRegion.outPost.timeCreated = int.Parse(outpostData["invade_start"].ToString());
                        cSubRegion.outPost.isInvaded = bool.Parse(outpostData["invader"].ToString().ToLower());
                        // Every outpost loaded here starts with canSOS set to true.
                        cSubRegion.outPost.canSOS = true;
                    }
                }
            }
        }

        // Any positive tutorial step restarts the campaign tutorial at step 1 instead of
        // populating the map; the clouds are moved after the new tutorial in the canvas order so
        // they draw above it.
        if (StaticData.MyCastle.tutorial_campaign_step > 0)
        {
            StaticData.MyCastle.tutorial_campaign_step = 1;
            GameObject newTutorial = Instantiate(Resources.Load<GameObject>("Common/CampaignTutorial")) as GameObject;
            newTutorial.transform.SetParent(GuiManager.gui.mainCanvas.transform, false);
            newTutorial.transform.SetAsLastSibling();
            CloudsManager.Clouds.transform.SetAsLastSibling();

            TutorialCampaign tcScript = newTutorial.GetComponent<TutorialCampaign>();
            tcScript.PopulateTutorial(StaticData.MyCastle.tutorial_campaign_step);
        }
        else
        {
            PopulateMap();

            // Returning with an attack target: the sub-region with the stored buyId, searched only
            // in the stored RegionId's region, is selected, its conquered or rituals window
            // opened, and its region entered.
            if (StaticData.AttackCampaignSubRegion != null)
            {
                foreach (CampaignSubRegion sr in Regions[StaticData.AttackCampaignSubRegion.RegionId].SubRegions)
                {
                    if (sr.buyId == StaticData.AttackCampaignSubRegion.buyId)
                    {
                        clickedSubRegion = sr;
                        if (clickedSubRegion.city)
                        {
                            GuiManager.gui.OpenWindow((int)StaticData.Windows.CampaignWindowConquered);
                        }
                        else if (clickedSubRegion.holyCity)
                        {
                            RitualsWindow.ritualType = 1;
                            GuiManager.gui.OpenRitualsWindow();
                        }
                        break;
                    }
                }
                if (clickedSubRegion != null)
                {
                    clickedRegion = Regions[clickedSubRegion.RegionId];
                    StartCoroutine(ShowRegion());
                }
            }
            else
            {
                if (!dirigibleJustArrived)
                {
                    // A normal load zooms from minZoom to defaultZoom onto the furthest unlocked
                    // region over one second.
                    CameraScript.instance.ZoomOnPosition(new Vector3(Regions[lastUnlockedRegionIndex].transform.position.x, Regions[lastUnlockedRegionIndex].transform.position.y, -10f), CameraScript.instance.defaultZoom, CameraScript.instance.minZoom, 1.0f);
                }
            }
            // Cleared after use so the next response is a normal load; ShowRegion has already read
            // it synchronously.
            StaticData.AttackCampaignSubRegion = null;
        }

    }

    /// <summary>
    /// Copies each player region's lock, travel times, journey id and travel permission onto
    /// Regions. A negative remaining time marks a finished journey and unlocks the region, region 1
    /// is always unlocked and travelable, and a time that fails to parse becomes a zero-length
    /// span.
    /// </summary>
    public void ParsePlayerRegionsList(List<System.Object> playerRegionList, bool setDirigible = false)
    {
        for (int i = 0; i < playerRegionList.Count; ++i)
        {
            Dictionary<string, System.Object> itemData = playerRegionList[i] as Dictionary<string, System.Object>;

            int playerRegionId = int.Parse(itemData["campaign_region_id"].ToString());

            Regions[playerRegionId].locked = bool.Parse(itemData["locked"].ToString());

            float rt;
            float.TryParse(itemData["remaining_time"].ToString(), out rt);
            Regions[playerRegionId].travelRemainingTime = TimeSpan.FromSeconds(rt);

            rt = 0;
            float.TryParse(itemData["observe_time"].ToString(), out rt);
            Regions[playerRegionId].travelTime = TimeSpan.FromSeconds(rt);

            // TravelId is later sent in the check_arrive request when this region's journey ends.
            Regions[playerRegionId].TravelId = int.Parse(itemData["id"].ToString());

            Regions[playerRegionId].canTravel = bool.Parse(itemData["can_observe"].ToString());

            if (Regions[playerRegionId].travelRemainingTime < TimeSpan.Zero)
            {
                Regions[playerRegionId].locked = false;
            }

            if (playerRegionId == 1)
            {
                Regions[playerRegionId].canTravel = true;
                Regions[playerRegionId].locked = false;
            }

            if (Regions[playerRegionId].locked == false)
            {
                if (playerRegionId > lastUnlockedRegionIndex)
                {
                    lastUnlockedRegionIndex = playerRegionId;
                }
            }
        }
        if (setDirigible)
        {
            PositionDirigible(lastUnlockedRegionIndex, 0);
        }
    }

    /// <summary>
    /// Looks each entry up in SubRegionPath, so it must run after the sub-region definitions; an id
    /// missing there throws KeyNotFoundException. Entries without campaign_sub_region_id are logged
    /// and skipped, and only keys present overwrite fields, so absent ones keep earlier values.
    /// </summary>
    public void ParsePlayerSubRegionsList(List<System.Object> playerSubRegionList)
    {

        for (int i = 0; i < playerSubRegionList.Count; ++i)
        {
            Dictionary<string, System.Object> itemData = playerSubRegionList[i] as Dictionary<string, System.Object>;

            if (!itemData.ContainsKey("campaign_sub_region_id"))
            {
                Debug.Log("No generated id in the dictionary");
                continue;
            }

            int sudRegionDbId = int.Parse(itemData["campaign_sub_region_id"].ToString());

            SubRegionId sRegionId = SubRegionPath[sudRegionDbId];

            CampaignSubRegion cSubRegion = Regions[sRegionId.region_id].SubRegions[sRegionId.subregion_id];

            if (itemData.ContainsKey("id"))
            {
                cSubRegion.buyId = int.Parse(itemData["id"].ToString());
            }
            if (itemData.ContainsKey("captured"))
            {
                cSubRegion.captured = bool.Parse(itemData["captured"].ToString());
            }
            if (itemData.ContainsKey("city"))
            {
                cSubRegion.city = bool.Parse(itemData["city"].ToString());
            }
            if (itemData.ContainsKey("holy_city"))
            {
                cSubRegion.holyCity = bool.Parse(itemData["holy_city"].ToString());
            }
            if (itemData.ContainsKey("province"))
            {
                cSubRegion.province = bool.Parse(itemData["province"].ToString());
            }
            if (itemData.ContainsKey("ritual_count"))
            {
                cSubRegion.ritualCount = int.Parse(itemData["ritual_count"].ToString());
            }
            if (itemData.ContainsKey("has_camp"))
            {
                cSubRegion.hasCamp = bool.Parse(itemData["has_camp"].ToString());
            }
            if (itemData.ContainsKey("bonus_good_id"))
            {
                cSubRegion.bonusGoodId = int.Parse(itemData["bonus_good_id"].ToString());
            }
            sRegionId.subregion_db_id = cSubRegion.buyId;
        }
    }


    /// <summary>
    /// Redraws every region and starts a journey for each unlocked or travelable region with time
    /// left; the dirigible collider is disabled first so it stays unclickable when none qualifies.
    /// If several qualify, the last in array order becomes travelingRegion.
    /// </summary>
    private void PopulateMap()
    {
        dirigible.GetComponent<BoxCollider>().enabled = false;

        for (int i = 0, length = Regions.Length; i < length; ++i)
        {
            CampaignRegion region = Regions[i];
            if (region != null)
            {
                region.Populate();

                if ((region.locked == true && region.canTravel == true) || region.locked == false)
                {
                    if (region.travelRemainingTime > TimeSpan.Zero)
                    {
                        StartDirigibleJourney(region);
                    }
                }
            }

        }

    }

    /// <summary>
    /// Seeks the animator to normalized time progress (0 to 1) in the state named with the target
    /// number, then freezes it with speed 0. Target 0 returns early, so a journey to region 1,
    /// passed as RegionId - 1 = 0, never moves the dirigible.
    /// </summary>
    private void PositionDirigible (int targetRegion, float progress)
    {
        if (targetRegion == 0)
        {
            return;
        }
        if (!dirigiblePathAnimator.enabled)
        {
            dirigiblePathAnimator.enabled = true;
        }
  
        dirigiblePathAnimator.Play("DirigiblePathState_" + targetRegion, 0, progress);
        dirigiblePathAnimator.speed = 0;
    }

    /// <summary>
    /// Moves the dirigible when progress changes: 1 minus the remaining fraction truncated to four
    /// decimals, so 30 s left of 120 s gives 0.25 and progress 0.75, and changes under 0.0001 are
    /// skipped. At zero it marks the region arrived with -1 s, unlocks it, parks the dirigible at
    /// 0.999 and asks the server to confirm, whose reply rebuilds the map with dirigibleJustArrived
    /// set.
    /// </summary>
    void UpdateDirigibleTravel()
    {
        if (travelingRegion != null)
        {
            if (travelingRegion.travelRemainingTime.TotalSeconds > 0)
            {
                travelingRegion.travelRemainingTime = travelingRegion.travelRemainingTime.Subtract(TimeSpan.FromSeconds(Time.fixedDeltaTime));
                float progress = 1f - (float)Math.Truncate((travelingRegion.travelRemainingTime.TotalSeconds / travelingRegion.travelTime.TotalSeconds) * 10000) / 10000f;
                if (lastDirigibleProgress != progress)
                {
                    lastDirigibleProgress = progress;
                    PositionDirigible(travelingRegion.RegionId - 1, progress);
                }

            }
            else
            {
                travelingRegion.travelRemainingTime = TimeSpan.FromSeconds(-1);
                travelingRegion.locked = false;
                travelingRegion.UnlockRegion();

                PositionDirigible(travelingRegion.RegionId - 1, 0.999f);
                dirigibleJustArrived = true;
                string reqString = string.Format("campaign/check_arrive/{0}.json", travelingRegion.TravelId);
                ApiService.instance.Call(reqString, null, OnCampaignDataRequest);
                // Clearing travelingRegion here means the arrival request is sent once per
                // journey.
                travelingRegion = null;
                dirigible.GetComponent<BoxCollider>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Makes the dirigible clickable and starts the countdown; lastDirigibleProgress starts at 2,
    /// outside the 0 to 1 range, so the first fixed step always positions the dirigible.
    /// </summary>
    public void StartDirigibleJourney(CampaignRegion destinationRegion)
    {
        dirigible.GetComponent<BoxCollider>().enabled = true;
        travelingRegion = destinationRegion;
        lastDirigibleProgress = 2.0f;

        if (!dirigiblePathAnimator.enabled)
        {
            dirigiblePathAnimator.enabled = true;
        }

    }

    public void GetUpdatedCastleBuildings()
    {
    }

    /// <summary>
    /// Handles a castle data response: an error key shows a dialog and stops; otherwise StaticData
    /// is refreshed from the response and the header redrawn.
    /// </summary>
    private void UpdateCastleBuildings(string response)
    {
        var responseData = Json.Deserialize(response) as Dictionary<string, System.Object>;

        if (responseData.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(responseData["error"].ToString());
            return;
        }
        StaticData.ParseJsonData(responseData, true);
        HeaderManager.instance.Populate(true);

    }

    /// <summary>
    /// Records the time on pause and, on resume, sends the player to Login when the gap reaches
    /// StaticData.reloginThreshold in the units ToUnixTime returns, zeroing lastSleepTime before
    /// switching.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            StaticData.lastSleepTime = StaticData.ToUnixTime(System.DateTime.Now);
        }
        else
        {
            if (StaticData.ToUnixTime(System.DateTime.Now) - StaticData.lastSleepTime >= StaticData.reloginThreshold)
            {
                StaticData.lastSleepTime = 0;
                GuiManager.gui.SwitchScene("Login");
                
            } 

        }
    }

} // end class
