/*
 * Runs the village scene. At start it spawns the player's buildings, units, walls and roads from
 * StaticData. Each frame it turns touch input into camera panning with inertia, two-finger pinch
 * zoom, taps, and the dragging of buildings and units, and it sends the resulting moves,
 * purchases, collections, sales, expansions, unit placements, heals and neighbor visits to the
 * server through ApiService. A drag runs OnDragStart, then OnDragging, then OnDragEnd, with
 * OnTapOrClick after a release that did not move, and all of them share GameMode, MovingObject and
 * the worldDelta anchor. A new, unconfirmed building sits in StaticData.MyCastleBuildings under
 * key 0 until it is confirmed or cancelled, and most server callbacks deserialize JSON, show any
 * "error" entry, then hand the data to StaticData.ParseJsonData and refresh the header.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

/*
 * ####################
 * 
 *  MOVING OBJECTS
 * 
 * ####################
 * 
 * Castle objects are put in separate layers: Buildings, BuildingsOverlay, Units
 * To move an object, we need a custom way of detecting dragging start (OnDragStart)
 * This function detects what object we are trying to drag.
 * When an object is being dragged, we just change its transform, so it follows the mouse/stylus
 * If the object ends up on an incorrect location, it snaps back to where it started
 */

public class Village : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts reach this component as Village.instance; it stays null until
    /// that runs, and Start relies on it through callbacks such as OnScaffoldTimerDone.
    /// </summary>
    public static Village instance = null;
    /// <summary>
    /// The four containers below are the roots that get shown or hidden as a group; their active
    /// flags are saved and restored around GUI windows by SaveLastState and OnGuiWindowClose.
    /// </summary>
    public GameObject TimeMachine;
    /// <summary>
    /// Parent of the player's own buildings and defense units, both in Start and when scaffolds
    /// finish.
    /// </summary>
    public GameObject MyCastle;
    /// <summary>
    /// Parent of offense units; it is switched on in MoveOffense mode and off again in View mode.
    /// </summary>
    public GameObject MyOffense;
    /// <summary>
    /// Parent of everything spawned for a visited player or campaign battlefield; clearTheNeighbor
    /// empties it before each visit.
    /// </summary>
    public GameObject Neighbor;

    /// <summary>
    /// World point under the finger or mouse when the drag began; camera panning moves the camera
    /// by the gap between this point and the current one, so the point grabbed stays under the
    /// finger.
    /// </summary>
    private Vector3 worldDelta;
    /// <summary>
    /// Screen position at drag start; EndCameraMovementAction resets it to zero once a scripted
    /// camera move ends.
    /// </summary>
    private Vector3 screenDelta;
    /// <summary>
    /// True when the current touch began over a UI element; OnDragging and OnDragEnd then do
    /// nothing, so a press on a button never pans the map or drops a building.
    /// </summary>
    private bool isGuiMatterOnStart = false;

    /// <summary>
    /// Latest samples of the first and second finger, refreshed from Input.GetTouch every frame in
    /// ManageTouchControls.
    /// </summary>
    private Touch touchZero;
    private Touch touchOne;

    // scroll/zoom related for touch devices
    private Vector2 touchZeroPrevPos;
    /// <summary>
    /// World positions of both fingers in the previous frame; the pinch code compares them with the
    /// current ones to get the zoom and pan amounts.
    /// </summary>
    private Vector2 touchOnePrevPos;
    /// <summary>
    /// Camera velocity in world units per second, smoothed while panning and then replayed, with
    /// its sign flipped, as coasting after release.
    /// </summary>
    private Vector2 inertiaDelta;
    /// <summary>
    /// Set on release after a drag; UpdateCameraInertia clears it once both velocity components
    /// have decayed to zero.
    /// </summary>
    bool isInertiaActive = false;
    /// <summary>
    /// Stays true from the moment two fingers touch until no finger is down, so the single finger
    /// left after a pinch neither pans nor taps.
    /// </summary>
    bool hadPinching = false;
    /// <summary>
    /// True once the finger has moved past the tap threshold (or the touch began on UI); a release
    /// with this still false is treated as a tap.
    /// </summary>
    bool hadMoved = false;

    /// <summary>
    /// When true, offense units are laid out on the right-hand offense grid, and saved offense x
    /// rather than y is made relative to the offense origin.
    /// </summary>
    [HideInInspector]
    public bool isOffenseMirrored = false;

    /// <summary>
    /// Multiplier on pinch and scroll zoom: a pinch that closes the fingers by 1 world unit grows
    /// orthographicSize by 1 at the value 1.
    /// </summary>
    private float scrollerZoomSpeed = 1f;
    /// <summary>
    /// Lower and upper corners passed to ClampCameraPosition every frame, after panning and inertia
    /// have moved the camera, so neither can leave this box.
    /// </summary>
    private Vector2 mapDimentionsMin = new Vector2(0f,0f);
    private Vector2 mapDimentionsMax = new Vector2(76f,51.2f);

    // Per second multiplier, so that inertia doesnt go on and on
    private float decelerationRate = 0.025f;

    /// <summary>
    /// Parented under the building being placed by NewBuildingPlace and detached again on confirm
    /// or cancel; its being active is how deSelectEverything and OnMoveBuildingsClick tell that an
    /// unconfirmed building exists.
    /// </summary>
    public GameObject ConfirmBuildCanvas; //Canavs which is visible only when the user is moving buldings
    /// <summary>
    /// Parented under the selected expansion by SelectExpansion and detached by deSelectExpansion.
    /// </summary>
    public GameObject ConfirmExpansionCanvas; //Canavs which is visible only when the user is moving expansions
    /// <summary>
    /// Prefab cloned for each floating number shown by SpawnFadeoutNumberThreaded.
    /// </summary>
    public GameObject FadingNumbers;
    /// <summary>
    /// Prefab cloned for the icon sparkle burst that goes with a positive floating number.
    /// </summary>
    public GameObject ResourceParticles;
    public RadialOverlay RadialMenu;

    /// <summary>
    /// The current interaction mode; change it through setMode so the grids, containers and
    /// selected object stay in step, except where ShowMyCastle writes it directly.
    /// </summary>
    [HideInInspector]
    public Mode GameMode = Mode.View;
    /// <summary>
    /// The building or unit being dragged, or null; it carries the start and current iso positions,
    /// footprint, offsets and pad sprite that the drag handlers read and write.
    /// </summary>
    private ObjectInMove MovingObject = null;
	/// <summary>
	/// Last building hit by a tap; the sell, finish-now and single-collect handlers act on it, so
	/// it must be set before they run.
	/// </summary>
	[HideInInspector]
    public BuildingOnScreen LastTappedBuilding;
    /// <summary>
    /// Last unit and last expansion hit by a tap; the expansion is the one the expansion confirm
    /// and use calls send to the server.
    /// </summary>
    private UnitOnScreen LastTappedUnit;
    private ExpansionOnScreen LastTappedExpansion;
    /// <summary>
    /// Active flags of the four containers captured by SaveLastState and put back by
    /// OnGuiWindowClose.
    /// </summary>
    private bool LastStateTimeMachine;
    private bool LastStateMyCastle;
    private bool LastStateNeighbor;
    private bool LastStateMyOffense;
	/// <summary>
	/// Identity of the player being visited, reset by ShowCamp and ShowNeighbor; neighborCastleId
	/// is filled in from the visit response and used when donating to a wonder.
	/// </summary>
	[HideInInspector]
	public int neighborId = 0;
	[HideInInspector]
	public int neighborCastleId = 0;
	[HideInInspector]
    public string neighborName = string.Empty;
	[HideInInspector]
    public int neighborCategory = 0;
	/// <summary>
	/// Filled from the "player" object of the visit response by StaticData.ParsePlayerInfo.
	/// </summary>
	[HideInInspector]
	public PlayerInfo neighborInfo;
	/// <summary>
	/// Tapping a neighbor building sends a support request only when both supportOnTap and
	/// canISupport are true; canISupport comes from "player_action" in the visit response and is
	/// cleared after one successful support.
	/// </summary>
	[HideInInspector]
	public bool supportOnTap = false;
	[HideInInspector]
	public bool canISupport = false;
	/// <summary>
	/// Taken from "can_attack" in the visit response; it is reset to false before each ShowNeighbor
	/// visit.
	/// </summary>
	[HideInInspector]
	public bool canIAttack = false;
	/// <summary>
	/// Time at which the player may support again, from "next_action", or the server time plus
	/// 86400 seconds after a successful support.
	/// </summary>
	[HideInInspector]
	public int nextSupportAction = 0;
	/// <summary>
	/// Castle lock time read from "locked_until" in the visit response.
	/// </summary>
	[HideInInspector]
	public int lockedUntil = 0;
	/// <summary>
	/// Guards SupportNeighborBuilding so only one support request is in flight; the response
	/// handler clears it first thing.
	/// </summary>
	private bool waitForSupport = false;

    /// <summary>
    /// Publishes the singleton before any other script's Start can ask for it, and sends the player
    /// to the Login scene when no API token is stored.
    /// </summary>
    private void Awake()
    {
        // Assigned before the login check, so even a scene that is about to be left has a valid
        // instance during this frame.
        instance = this;

        if (StaticData.API_AuthenticityToken == null)
        {
            Debug.Log("You are not logged in ... redirecting to Login");
            SceneManager.LoadScene("Login");
        }
    }

    /// <summary>
    /// Builds the scene in a set order: camera and grid first, then buildings, units, wall and road
    /// links, the tutorial, the campaign, and finally the saved container states.
    /// </summary>
    void Start()
    {
        //Set FPS and don't keep the game running in background
        Application.targetFrameRate = 60;
        // With runInBackground off, the app pauses when it loses focus, which is what drives
        // OnApplicationPause.
        Application.runInBackground = false;

        // Hides the cloud cover; ShowNeighbourAnimation hides the clouds again after a visit
        // loads.
        CloudsManager.Clouds.Hide();
        Resources.UnloadUnusedAssets();
        // The camera must be initialised before SetCameraOverVillage moves it and before the
        // end-of-move callback is attached.
        CameraScript.instance.Init();
        SetCameraOverVillage();
        CameraScript.instance.endCameraMovementAction = EndCameraMovementAction;
        // Initialised before units are spawned, because offense units are offset by
        // GridManager.instance.GetOffensePosition.
        GridManager.instance.Init();

        PaymentsManager.Init();

        //If castle has buildings build them and put them on proper location
        if (StaticData.MyCastleBuildings != null && StaticData.MyCastleBuildings.Count > 0)
        {
            // Units and the wall and road linking below sit inside this check, so they are spawned
            // only when the castle has at least one building.
            GameObject go;

            //CREATING ALL BUILDINGS
            foreach (int DbId in StaticData.MyCastleBuildings.Keys)
            {
                // Each building is created in its own try block, so a missing prefab or missing
                // info entry is logged and skipped without stopping the rest of the village.
                try
                {
                    // Status 1 marks a building still under construction; it is drawn as a
                    // scaffold prefab picked by the footprint width and height instead of its own
                    // prefab.
                    if (StaticData.MyCastleBuildings[DbId].status == 1)
                    {
                        //Create scaffold
                        go = Instantiate(Resources.Load<GameObject>("Buildings/" + StaticData.Scaffold(StaticData.BuildingsInfo[StaticData.MyCastleBuildings[DbId].building_id].width, StaticData.BuildingsInfo[StaticData.MyCastleBuildings[DbId].building_id].height)));
                    }
                    else
                    {
                        // A finished building loads the prefab named after its BuildingsInfo entry
                        // from Resources/Buildings.
                        go = Instantiate(Resources.Load<GameObject>("Buildings/" + StaticData.BuildingsInfo[StaticData.MyCastleBuildings[DbId].building_id].name));
                    }

                    // Stored x and y are the footprint origin; the per-type offset turns it into
                    // the tile the sprite is anchored on. For example, a building at (10,5) with
                    // offsets (1,1) is drawn at iso (11,6).
                    Vector2 v = new Vector2();
                    v.x = StaticData.MyCastleBuildings[DbId].x + StaticData.BuildingsInfo[StaticData.MyCastleBuildings[DbId].building_id].offset_x;
                    v.y = StaticData.MyCastleBuildings[DbId].y + StaticData.BuildingsInfo[StaticData.MyCastleBuildings[DbId].building_id].offset_y;

                    // Parented under MyCastle so hiding that container hides the building too.
                    go.transform.SetParent(MyCastle.transform);
                    go.transform.position = Isometric.IsoToScreen(v, true, false);

                    // The on-screen script is stored back on the data record, which is how later
                    // code finds the GameObject for a database id.
                    StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript = (BuildingOnScreen)go.AddComponent(typeof(BuildingOnScreen));
                    StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.db_id = DbId;
                    StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.building_id = StaticData.MyCastleBuildings[DbId].building_id;
        
                    // A scaffold gets a Timer that destroys it and calls OnScaffoldTimerDone with
                    // the database id, and that callback spawns the finished building.
                    if (StaticData.MyCastleBuildings[DbId].status == 1)
                    {
                        //Define timer for buiding
                        Timer t = go.AddComponent<Timer>();
                        // Seconds left until action_end, plus one as a margin. For example,
                        // action_end 1000 with a server time of 940 gives 61.
                        t.CountDown = StaticData.MyCastleBuildings[DbId].action_end - ServerTime.GetTime() + 1;
                        t.DestoryTheGameObject = true;
                        t.Callback = OnScaffoldTimerDone;
                        t.CallbackParam = DbId;
                    }
                }
                catch (System.Exception e)
                {
                    Debug.Log("Buildings/" + StaticData.BuildingsInfo[StaticData.MyCastleBuildings[DbId].building_id].name);
                    Debug.Log(e.Message);
                }
            }

            //CREATING ALL UNITS
            foreach (int DbId in StaticData.MyCastleUnits.Keys)
            {
                // Each unit is created in its own try block, so a missing unit prefab or entry is
                // logged and skipped.
                try
                {
                    // Only "offense" and "defense" units are drawn; units with any other place,
                    // such as those in barracks, get no GameObject.
                    if (StaticData.MyCastleUnits[DbId].place == "offense")
                    {
                        // Offense units go under MyOffense and are shifted down the iso y axis by
                        // the offense grid origin, so their stored y is relative to that grid.
                        GameObject goOffense = Instantiate(Resources.Load<GameObject>("Units/" + StaticData.Units[StaticData.MyCastleUnits[DbId].unit_id].name));

                        Vector2 vOffense = new Vector2();
                        vOffense.x = StaticData.MyCastleUnits[DbId].x + StaticData.Units[StaticData.MyCastleUnits[DbId].unit_id].offset_x;
                        vOffense.y = StaticData.MyCastleUnits[DbId].y + StaticData.Units[StaticData.MyCastleUnits[DbId].unit_id].offset_y;
                        Vector2 gridOffset = GridManager.instance.GetOffensePosition();
                        goOffense.transform.SetParent(MyOffense.transform);
                        // Only the y of the offense origin is added, so a stored (2,3) with no
                        // unit offset and an origin y of 40 is drawn at iso (2,43).
                        goOffense.transform.position = Isometric.IsoToScreen(vOffense + new Vector2(0, gridOffset.y), true, false);

                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript = goOffense.AddComponent<UnitOnScreen>();
                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript.db_id = DbId;
                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript.unit_id = StaticData.MyCastleUnits[DbId].unit_id;
                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript.isOffense = true;
                        // Offense units face back-left and defense units front-left.
                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript.SetSide(UnitSide.BackLeft);
                    }
                    else if (StaticData.MyCastleUnits[DbId].place == "defense")
                    {
                        // Defense units share MyCastle with the buildings and use their stored
                        // position directly, with no grid offset.
                        GameObject goDefense = Instantiate(Resources.Load<GameObject>("Units/" + StaticData.Units[StaticData.MyCastleUnits[DbId].unit_id].name));

                        Vector2 vDefense = new Vector2();
                        vDefense.x = StaticData.MyCastleUnits[DbId].x + StaticData.Units[StaticData.MyCastleUnits[DbId].unit_id].offset_x;
                        vDefense.y = StaticData.MyCastleUnits[DbId].y + StaticData.Units[StaticData.MyCastleUnits[DbId].unit_id].offset_y;
                        goDefense.transform.SetParent(MyCastle.transform);
                        goDefense.transform.position = Isometric.IsoToScreen(vDefense, true, false);

                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript = goDefense.AddComponent<UnitOnScreen>();
                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript.db_id = DbId;
                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript.unit_id = StaticData.MyCastleUnits[DbId].unit_id;
                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript.isOffense = false;
                        // Defense units are marked isOffense = false, which later picks the
                        // defense branches in setMovingObject and OnDragEnd.
                        StaticData.MyCastleUnits[DbId].UnitOnScreenScript.SetSide(UnitSide.FrontLeft);
                    }
                } catch(System.Exception e) {
                    Debug.Log("Units/" + StaticData.Units[StaticData.MyCastleUnits[DbId].unit_id].name);
                    Debug.Log(e.Message);
                }
            }

            //CONNECT WALLS AND ROADS TOGETHER
            if (StaticData.WallBuildingDbIds.Count > 0)
            {
                // Linking runs only after every building exists, so each wall piece is populated
                // while all its pieces are present; -1,-1 means no piece is being dragged.
                foreach (int DbId in StaticData.WallBuildingDbIds) {
                    StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.PopulateWall(-1, -1);
                }
            }

            // Roads are linked the same way as walls, from the list of road database ids.
            if (StaticData.RoadBuildingDbIds.Count > 0)
            {
                // Each road is repopulated with -1,-1, meaning no piece is being dragged.
                foreach (int DbId in StaticData.RoadBuildingDbIds) {
                    StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.PopulateRoad(-1, -1);
                }
            }

        }

        //Tutorial
        if (StaticData.MyCastle.tutorial_step > 0)
        {
            // Any tutorial in progress restarts at step 1 when the scene loads, whatever step was
            // stored.
            StaticData.MyCastle.tutorial_step = 1;
            GameObject go = Instantiate(Resources.Load<GameObject>("Common/Tutorial"));
            go.transform.SetParent(GuiManager.gui.mainCanvas.transform, false);
            go.transform.SetAsLastSibling();

            // The clouds are moved above the freshly added tutorial so they still cover it while
            // the scene is revealed.
            CloudsManager.Clouds.transform.SetAsLastSibling();

            go.GetComponent<Tutorial>().PopulateTutorial(StaticData.MyCastle.tutorial_step);
        }

        //Campaign
        if (StaticData.AttackCampaignSubRegion != null)
        {
            // A campaign target chosen before the scene loaded starts either the tutorial battle
            // or the battlefield visit through ShowCamp.
            if (StaticData.AttackCampaignSubRegion.isTutorial)
            {
                Battles.instance.StartCampaignTutorialBattle();
            }
            else
            {
                // ShowCamp switches to Neighbor mode and requests the battlefield, so it runs
                // after the player's own castle has been built.
                ShowCamp();
            }
        }

        //Save initial states of Village
        SaveLastState();
        // The radial menu starts hidden.
        RadialMenu.Hide();

        // logging Time
        Analytics.instance.LogTime("Loading", (int)Mathf.Ceil((Time.realtimeSinceStartup - StaticData.SceneLoadingTime) * 1000), "Village Loading", "Village ms");
    }

    /// <summary>
    /// Records which of the four containers are active, for OnGuiWindowClose to restore.
    /// </summary>
    public void SaveLastState()
    {
        LastStateTimeMachine = TimeMachine.activeSelf;
        LastStateMyCastle = MyCastle.activeSelf;
        LastStateNeighbor = Neighbor.activeSelf;
        LastStateMyOffense = MyOffense.activeSelf;
    }

    /// <summary>
    /// Call this pair around a full-screen GUI window: open saves and hides all containers, close
    /// puts back exactly what was saved.
    /// </summary>
    public void OnGuiWindowOpen()
    {
        SaveLastState();
        HideAllContainers();
    }

    /// <summary>
    /// Restores the flags from the last SaveLastState call; if nothing saved in between, the
    /// startup states are used.
    /// </summary>
    public void OnGuiWindowClose()
    {
        TimeMachine.SetActive(LastStateTimeMachine);
        MyCastle.SetActive(LastStateMyCastle);
        Neighbor.SetActive(LastStateNeighbor);
        MyOffense.SetActive(LastStateMyOffense);
    }

    /// <summary>
    /// Turns off the four containers without saving their state; callers that need them back must
    /// call SaveLastState first.
    /// </summary>
    public void HideAllContainers()
    {
        TimeMachine.SetActive(false);
        MyCastle.SetActive(false);
        Neighbor.SetActive(false);
        MyOffense.SetActive(false);
    }

    /// <summary>
    /// On pause the wall-clock time is stored and the local notifications are scheduled; on resume
    /// they are cancelled, and a sleep at least reloginThreshold seconds long sends the player back
    /// to Login.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        // Pausing stores the wall-clock time in Unix seconds and lets NotificationManager schedule
        // its building and player notifications.
        if (isPaused)
        {
            StaticData.lastSleepTime = StaticData.ToUnixTime(System.DateTime.Now);
            NotificationManager.CheckBuildings();
            NotificationManager.CheckPlayer();
        }
        else
        {
            // Notifications scheduled at pause are cleared as soon as the app is back in front.
            NotificationManager.ClearAllNotifications();
            // For example, with a threshold of 600 seconds, a pause lasting 601 seconds forces a
            // new login, while a pause of 599 seconds resumes in place.
            if (StaticData.ToUnixTime(System.DateTime.Now) - StaticData.lastSleepTime >= StaticData.reloginThreshold)
            {
                // Zeroed before leaving for Login, so the stored sleep time does not carry over.
                StaticData.lastSleepTime = 0;
                GuiManager.gui.SwitchScene("Login");
            }
        }
    }

    /// <summary>
    /// Fixed camera target for the village view, with z at -10 so the camera sits in front of the
    /// sprites.
    /// </summary>
    public Vector3 CameraOverVillagePosition()
    {
        return new Vector3(51, 42, -10); 
    }

    /// <summary>
    /// Centres the camera on the village at the camera's default zoom.
    /// </summary>
    public void SetCameraOverVillage()
    {
        CameraScript.instance.MoveCamera(CameraOverVillagePosition(), CameraScript.instance.defaultZoom);
    }

    /// <summary>
    /// Moves the camera to the left offense area at the given zoom.
    /// </summary>
    public void SetCameraOverOffense(OffenseSide Side, bool middlePoint = false, float targetZoom = 10)
    {
        if (Side == OffenseSide.Left)
        {
            // Starts from the offense grid origin and pins x to 10 before converting to a screen
            // point, so only the origin's y affects where the camera goes.
            Vector2 iso = GridManager.instance.GetOffensePosition();
            iso.x = 10f;
            Vector2 c = Isometric.IsoToScreen(iso, false, false);
            CameraScript.instance.MoveCamera(c, targetZoom);
        }
    }

    /// <summary>
    /// Moves the camera to a fixed point over the defense area at the camera's minimum zoom.
    /// </summary>
    public void SetCameraOverDefense(bool middlePoint = false)
    {
        CameraScript.instance.MoveCamera(new Vector3(43, 31, -10), CameraScript.instance.minZoom); 
    }

    /// <summary>
    /// Registered as the camera's end-of-move callback in Start; it zeroes screenDelta.
    /// </summary>
    void EndCameraMovementAction()
    {
        screenDelta = Vector2.zero;
    }

    /// <summary>
    /// Touch handling runs only while a finger is down; the keyboard, inertia and the final camera
    /// clamp run every frame, and the clamp comes last so nothing moved this frame stays out of
    /// bounds.
    /// </summary>
    private void Update()
    {
        // With no finger down the gesture flags reset, so the next touch starts as a possible tap
        // with no pinch in progress.
        if (Input.touchCount > 0) {
            ManageTouchControls();
        } else {
            if (hadPinching) {
                hadPinching = false;
            }
            hadMoved = false;
        }
        
        ManageKeyboardControls();
        UpdateCameraInertia();
        CameraScript.instance.ClampCameraPosition(mapDimentionsMin, mapDimentionsMax);
    }

    /// <summary>
    /// Lets the camera coast after a pan and fades the speed out using real time, so a changed
    /// Time.timeScale does not alter the glide.
    /// </summary>
    private void UpdateCameraInertia() {
        // Does nothing until a drag release turns it on.
        if (!isInertiaActive)
            return;

        // Unscaled time keeps the deceleration the same when the game is slowed or paused.
        float dt = Time.unscaledDeltaTime;
        // The decay factor is 0.025 raised to dt, so speed falls to 2.5% per second whatever the
        // frame rate; at 60 fps each frame keeps about 94% of it.
        inertiaDelta.x *= Mathf.Pow(decelerationRate, dt);

        // Below 1 world unit per second a component snaps to zero, so the glide ends in finite
        // time instead of shrinking forever.
        if (Mathf.Abs(inertiaDelta.x) < 1f)
            inertiaDelta.x = 0f;

        inertiaDelta.y *= Mathf.Pow(decelerationRate, dt);

        if (Mathf.Abs(inertiaDelta.y) < 1f)
            inertiaDelta.y = 0f;
        
        // inertiaDelta was negated on release, so translating by it times -dt keeps the camera
        // moving the way it was moving during the drag.
        CameraScript.instance.attachedCamera.transform.Translate(inertiaDelta * (dt * -1));

        // Inertia turns off only once both components have reached zero.
        if (inertiaDelta == Vector2.zero)
            isInertiaActive = false;
    }

    /// <summary>
    /// One finger drives drag start, dragging, drag end and taps, with positions converted to world
    /// space first; two fingers drive pinch zoom plus panning unless the camera is locked; three or
    /// more do nothing.
    /// </summary>
    private void ManageTouchControls()
    {
        // single touch: detect object movement
        if (Input.touchCount == 1) {
            // if a zoom is in progress, dont do anything
            if (hadPinching)
                return;

            // Every single-finger phase works in world coordinates through the attached camera.
            touchZero = Input.GetTouch(0);
            Vector3 currWorld = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position);

            // A touch that begins over UI marks the gesture as a GUI gesture and also sets
            // hadMoved, so its release can never count as a tap on the map.
            if (touchZero.phase == TouchPhase.Began) {
                // The finger id is passed so the check applies to this touch rather than to the
                // mouse pointer.
                if (EventSystem.current.IsPointerOverGameObject(touchZero.fingerId)) {
                    //GUI Touched
                    isGuiMatterOnStart = true;
                    // Setting hadMoved here is what stops the release of a button press from
                    // falling through to OnTapOrClick.
                    hadMoved = true;
                    return;
                }

                // The screen and world anchors are taken before OnDragStart runs, and any leftover
                // coasting is stopped so it cannot fight the new drag.
                screenDelta = new Vector3(touchZero.position.x, touchZero.position.y, 0);
                // Camera panning in OnDragging measures from this anchor.
                worldDelta = currWorld;
                // Resets the previous-position sample at the start of the touch.
                touchZeroPrevPos = currWorld;
                // Stops any camera coasting from the previous gesture.
                isInertiaActive = false;

                // Receives the world point, which OnDragStart uses for its raycast.
                OnDragStart(worldDelta);
            }
            else if (touchZero.phase == TouchPhase.Moved) {
                // to deternimine if user wants to move the camera around, rather than tap on something
                // we need to keep track of the finger movement, check if its significant enough

                if ((touchZero.deltaPosition.magnitude * 100) / Screen.width > 0.65f) {
                    // The threshold is a share of screen width per frame: on a 1080 pixel wide
                    // screen the finger must move more than about 7 pixels in one frame for the
                    // gesture to stop counting as a tap.
                    hadMoved = true;
                }

                // Called on every Moved frame, including small moves that still leave the gesture
                // counted as a tap.
                OnDragging(currWorld);
            }
            // "ended" covers when user entered the holding still state without releasing the finger
            // "canceled" covers when the user released the fingher
            else if (touchZero.phase == TouchPhase.Canceled || touchZero.phase == TouchPhase.Ended) {
                // The drop logic always runs on release; only then does the code decide between a
                // tap and a fling.
                OnDragEnd();

                // if it was a tap, act on that
                if (!hadMoved) {
                    // A release without significant movement is handled as a tap at the release
                    // point.
                    OnTapOrClick(currWorld);
                }
                else {
                    // The fling velocity is negated here and negated again in UpdateCameraInertia,
                    // so the camera keeps its direction.
                    inertiaDelta *= -1f;
                    // Coasting starts on the next Update, in UpdateCameraInertia.
                    isInertiaActive = true;
                }
            }

            // Stored every frame so the pinch branch starts from a recent position for finger
            // zero.
            touchZeroPrevPos = currWorld;
        }
        // multi touch: detect pinch scroll
        else if (Input.touchCount == 2 && !CameraScript.instance.lockCamera)
        {
            // Setting the flag blocks single-finger handling until all fingers lift, so lifting
            // one finger after a pinch does not start a drag or a tap.
            if (!hadPinching) {
                hadPinching = true;
            }

            // Any coasting stops as soon as a second finger lands.
            isInertiaActive = false;

            // Both fingers are re-read from Input.GetTouch every frame.
            touchZero = Input.GetTouch(0);
            touchOne = Input.GetTouch(1);

            // On a finger's Began frame its previous position is reset, so the first delta is zero
            // instead of a jump from an old position.
            if (touchZero.phase == TouchPhase.Began) {
                // Whichever finger began last decides whether the pinch is ignored as a GUI
                // gesture.
                isGuiMatterOnStart = EventSystem.current.IsPointerOverGameObject(touchZero.fingerId);
                touchZeroPrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position);
            }
            
            // The second finger gets the same Began handling as the first.
            if (touchOne.phase == TouchPhase.Began) {
                isGuiMatterOnStart = EventSystem.current.IsPointerOverGameObject(touchOne.fingerId);
                touchOnePrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchOne.position);
            }

            // Zoom and pan are skipped for the whole pinch if its latest finger landed on UI.
            if (isGuiMatterOnStart)
                return;

            // Both fingers are converted to world points before any camera change this frame.
            Vector2 touchZeroCurrentPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position);
            Vector2 touchOneCurrentPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchOne.position);

            // Distance between the fingers last frame and this frame, both in world units.
            float prevTouchDeltaMag = Vector2.Distance(touchZeroPrevPos, touchOnePrevPos);
            float touchDeltaMag = Vector2.Distance(touchZeroCurrentPos, touchOneCurrentPos);

            // Positive when the fingers close: for example, fingers 6 units apart last frame and 5
            // now give +1, which with a speed of 1 adds 1 to orthographicSize and zooms out.
            float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

            // this is a tough one to explain:
            // the subtracted value is the zoom tramsposed relative to the screen:
            // the constant 2.44 keeps the pinch scroll great
            Vector2 zero = (touchZeroPrevPos - touchZeroCurrentPos) / 2.44f;
            // Each finger's world movement is divided by 2.44 and both are applied, so the pan is
            // about 0.82 times the average movement of the two fingers.
            Vector2 one = (touchOnePrevPos - touchOneCurrentPos) / 2.44f;

            // Zoom is applied first and then clamped, so the pan below works at the clamped size.
            CameraScript.instance.attachedCamera.orthographicSize += deltaMagnitudeDiff * scrollerZoomSpeed;
            // ClampCameraHeight keeps orthographicSize inside the camera's zoom range.
            CameraScript.instance.ClampCameraHeight();

            // Both scaled finger deltas are subtracted from the camera position, and z is left
            // unchanged.
            CameraScript.instance.attachedCamera.transform.position = new Vector3(
                CameraScript.instance.attachedCamera.transform.position.x - zero.x - one.x,
                CameraScript.instance.attachedCamera.transform.position.y - zero.y - one.y,
                CameraScript.instance.attachedCamera.transform.position.z);

            // Re-sampled after the camera has moved and zoomed, so the next frame's deltas contain
            // only new finger motion and not this frame's camera change.
            touchZeroPrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchZero.position);
            touchOnePrevPos = CameraScript.instance.attachedCamera.ScreenToWorldPoint(touchOne.position);
        }
    }

    private void ManageMouseControls()
    {
        Vector3 currWorld = CameraScript.instance.attachedCamera.ScreenToWorldPoint(Input.mousePosition);

        // start: detect object
        if (Input.GetMouseButtonDown(0))
        {
            isInertiaActive = false;

            screenDelta = Input.mousePosition;
            worldDelta = currWorld;
            OnDragStart(worldDelta);
        }

        // dragging: detect movement
        if (Input.GetMouseButton(0))
        {
            OnDragging(currWorld);
        }

        // end: reset screen vector magnitude and react to taps
        if (Input.GetMouseButtonUp(0))
        {
            OnDragEnd();

            // if it was a tap, act on that
            if (screenDelta - Input.mousePosition == Vector3.zero)
            {
                OnTapOrClick(currWorld);
            }
            else {
                inertiaDelta *= -1f;
                isInertiaActive = true;
            }
        }

        // detect scroll for camera zoom
        if (Input.GetAxis("Mouse ScrollWheel") != 0 && !CameraScript.instance.lockCamera)
        {
            CameraScript.instance.attachedCamera.orthographicSize -= Input.GetAxis("Mouse ScrollWheel") * scrollerZoomSpeed * 2.5f;
            CameraScript.instance.ClampCameraHeight();
        }
    }

    /// <summary>
    /// Manages the keyboard controls.
    /// </summary>
    private void ManageKeyboardControls()
    {
        //If we press ESC button
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            //Close active window first (if any)
            if (GuiManager.gui.currentWindow != null)
            {
                // Escape works down a priority list: first the open GUI window, then an error
                // dialog, then a confirm dialog, and only when none is showing does it offer to
                // quit.
                GuiManager.gui.CloseActiveWindow(false);
            }
            //If some error dialog window is opened, just close it
            else if (GuiManager.gui.ErrorDialogWindow.gameObject.activeSelf)
            {
                // An open error dialog is dismissed as if OK were pressed.
                GuiManager.gui.ErrorDialogWindow.OKClicked();
            }
            //Confirmation window asking user if he is sure to quit the game
            else if (GuiManager.gui.ConfirmDialogWindow.gameObject.activeSelf)
            {
                // An open confirm dialog, including the quit prompt itself, is cancelled, so a
                // second Escape backs out of quitting.
                GuiManager.gui.ConfirmDialogWindow.CancelClicked();
            }
            //Show confirmation window with OK and Cancel buttons
            else
            {
                // The OK delegate quits the application; Cancel has no callback and only closes
                // the dialog.
                GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("global_quit_confirmation"),
                    delegate
                    {
                        Application.Quit();
                    },
                    null,
                    "confirm_ok",
                    "confirm_cancel"
                );
            }
        }
    }

    /// <summary>
    /// Configures the scene when the user begins an input drag.
    /// </summary>
    /// <param name="screenCoords">Pointer position.</param>
    private void OnDragStart(Vector3 screenCoords)
    {
        // Each drag starts as a map gesture; the touch code sets the GUI flag afterwards only when
        // a press lands on UI.
        isGuiMatterOnStart = false;
        // Starting any drag closes the radial menu.
        RadialMenu.Hide();

        // In the three move modes with an object selected, the drag carries that object only if
        // the press lands on it; otherwise the object is deactivated and the drag pans the camera.
        if (GameMode == Mode.MoveBuilding || GameMode == Mode.MoveOffense || GameMode == Mode.MoveDefense)
        {
            if (MovingObject != null)
            { // currently moving an object, you change the target, if the target isn't correct, it will snap back
                // A zero-length 2D raycast at the world point acts as a hit test of whatever
                // collider lies under the pointer.
                var r = Physics2D.Raycast(screenCoords, Vector2.zero);
                // Only a hit on the selected object's own GameObject counts as grabbing it.
                if (r.collider != null && r.collider.gameObject == MovingObject.movingObject) {
                    // While active is true, OnDragging moves the object instead of the camera.
                    MovingObject.active = true;
                } else {
                    // The object stays selected but stops following the pointer until the press
                    // lands on it again.
                    MovingObject.active = false;
                }
                
                // eh, fix to allow confirmation of buildings, clearly not trying enough but deadline ><
                if (MovingObject.ObjectDBId == 0)
                {
                    // Database id 0 is the unconfirmed new building; its confirm canvas hides
                    // while a drag is in progress, and OnDragEnd shows it again.
                    ConfirmBuildCanvas.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Each frame of a drag either moves the active object to the tile under the pointer and
    /// colours its pad, or pans the camera.
    /// </summary>
    private void OnDragging(Vector3 screenCoords)
    {
        // Ignored for gestures that began on UI.
        if (isGuiMatterOnStart)
            return;

        // The object follows the pointer only in a move mode, only when one is selected, and only
        // when OnDragStart found the press on it.
        if ((GameMode == Mode.MoveBuilding || GameMode == Mode.MoveOffense || GameMode == Mode.MoveDefense) && MovingObject != null && MovingObject.active)
        {
            // The bottom buttons hide during the drag; OnDragEnd shows the right set again.
            BottomButtonsManager.instance.HideAll();

            // The pointer's world point becomes an iso tile position.
            Vector2 iso = Isometric.ScreenToIso(screenCoords);

            // Walls, the "defense_1" prefab, write their new tile into StaticData during the drag,
            // so every other wall piece that repopulates sees the moved piece in its new place.
            if (MovingObject.name.Equals("defense_1"))
            {
                //Move the wall
                StaticData.MyCastleBuildings[MovingObject.ObjectDBId].x = (int)iso.x;
                // The float tile is truncated to int before it is stored.
                StaticData.MyCastleBuildings[MovingObject.ObjectDBId].y = (int)iso.y;

                // The dragged piece is populated with the pointer tile and every other piece with
                // -1,-1.
                foreach (int Id in StaticData.WallBuildingDbIds)
                {
                    // Only the dragged piece receives the pointer tile.
                    if (Id == MovingObject.ObjectDBId)
                    {
                        // The dragged piece is told the tile it is being dragged to.
                        MovingObject.buildingOnScreenScript.PopulateWall((int)iso.x, (int)iso.y);
                    }
                    else
                    {
                        // Every other wall piece is repopulated with -1,-1.
                        StaticData.MyCastleBuildings[Id].BuildingOnScreenScript.PopulateWall(-1, -1);
                    }
                }
            }
            else if (MovingObject.is_building && StaticData.BuildingsInfo[StaticData.MyCastleBuildings[MovingObject.ObjectDBId].building_id].type == "Road")
            {
                //Move the road
                StaticData.MyCastleBuildings[MovingObject.ObjectDBId].x = (int)iso.x;
                // Roads use the same live update as walls, taking part when the building type is
                // "Road".
                StaticData.MyCastleBuildings[MovingObject.ObjectDBId].y = (int)iso.y;

                // The dragged road is populated with the pointer tile and every other road with
                // -1,-1.
                foreach (int Id in StaticData.RoadBuildingDbIds)
                {
                    if (Id == MovingObject.ObjectDBId)
                    {
                        // Only the dragged road receives the pointer tile.
                        MovingObject.buildingOnScreenScript.PopulateRoad((int)iso.x, (int)iso.y);
                    }
                    else
                    {
                        // Every other road is repopulated with -1,-1.
                        StaticData.MyCastleBuildings[Id].BuildingOnScreenScript.PopulateRoad(-1, -1);
                    }
                }
            }

            // The collision check and pad colour are redone only when the pointer has reached a
            // different tile.
            if (MovingObject.currentISO != iso)
            {
                // The pointer tile is the anchor tile, so the offsets are subtracted to get the
                // footprint origin that CollisionCheck expects.
                Vector2 v = new Vector2(iso.x - MovingObject.offset_x, iso.y - MovingObject.offset_y);
                // Offense units also move the offense line and are then checked in offense-grid
                // coordinates.
                if (MovingObject.is_offense)
                {
                    // The offense line is positioned from the footprint origin before that origin
                    // is made relative.
                    GridManager.instance.PositionOffenseLine(v);
                    // Subtracting the grid origin's y makes the position relative to the offense
                    // grid; for example, with the grid at y 40, an origin tile y of 43 is checked
                    // as 3.
                    v.y -= GridManager.instance.GetOffensePosition().y;
                }

                // The object's own database id is passed along with its footprint and side, and
                // the check reports true when the footprint overlaps something or lies outside the
                // allowed area.
                if (Isometric.CollisionCheck(v, MovingObject.width, MovingObject.height, MovingObject.is_defense, MovingObject.is_offense, MovingObject.ObjectDBId))
                {
                    //Place is taken, pad becomes red
                    MovingObject.padSprite.color = GridManager.redPadColor;
                    // is_pad_green is what OnDragEnd reads to decide between keeping the drop and
                    // snapping back.
                    MovingObject.is_pad_green = false;
                }
                else
                {
                    //Place is free, pad becomes green
                    MovingObject.padSprite.color = GridManager.greenPadColor;
                    // A free place keeps the pad green and marks the drop as allowed.
                    MovingObject.is_pad_green = true;
                }
            }

            // The current tile is stored every frame, even when unchanged, so OnDragEnd drops the
            // object where the pointer last was.
            MovingObject.currentISO = iso;
            // The true flags passed to IsoToScreen here differ from the true,false used when the
            // object is set down in OnDragEnd.
            MovingObject.movingObject.transform.position = Isometric.IsoToScreen(iso, true, true);
        }
        else if (!CameraScript.instance.lockCamera)
        {
            //Move camera
            Vector2 previousPos = CameraScript.instance.attachedCamera.transform.position;
            // The camera moves by the gap between the drag anchor and the current world point; for
            // example, an anchor at x 10 with the finger now at x 9 moves the camera +1, bringing
            // x 10 back under the finger.
            CameraScript.instance.attachedCamera.transform.position = new Vector3(CameraScript.instance.attachedCamera.transform.position.x + (worldDelta.x - screenCoords.x),
                                                                                     CameraScript.instance.attachedCamera.transform.position.y + (worldDelta.y - screenCoords.y),
                                                                                     CameraScript.instance.attachedCamera.transform.position.z);

            // The camera position after the move, used with the position before it for the
            // velocity.
            Vector2 currentPos = CameraScript.instance.attachedCamera.transform.position;
            // Per-second camera velocity, eased toward the latest value with a weight of dt times
            // 10 (about 0.17 at 60 fps), so one jerky frame does not dominate the fling.
            inertiaDelta = Vector2.Lerp(inertiaDelta, (currentPos - previousPos) / Time.unscaledDeltaTime, Time.unscaledDeltaTime * 10f);
        }
    }

    /// <summary>
    /// Shows control buttons after user draggs and drops building, unit or unit in defense or offense
    /// </summary>
    private void OnDragEnd()
    {
        // A drag that began on UI drops nothing.
        if (isGuiMatterOnStart)
            return;

        // Drop handling applies only in the three move modes and only with a selected object.
        if (GameMode == Mode.MoveBuilding || GameMode == Mode.MoveOffense || GameMode == Mode.MoveDefense)
        {
            // Nothing is dropped when no object is selected.
            if (MovingObject != null)
            {
                // Buildings bring back the move-mode buttons; units bring back the unit menu
                // outside the tutorial.
                if (GameMode == Mode.MoveBuilding)
                {
                    // The move-mode buttons come back for buildings.
                    BottomButtonsManager.instance.ShowMoveMode();
                }
                else
                {
                    // if this is a tutorial then don't allow the screen here
                    if (StaticData.MyCastle.tutorial_step == 0)
                    {
                        // The unit menu is shown for the selected object, outside the tutorial
                        // only.
                        BottomButtonsManager.instance.ShowUnitsMenu(MovingObject.ObjectDBId, MovingObject.is_building);
                    }
                }

                // The offense line shown while dragging offense units is hidden on release.
                GridManager.instance.HideOffenseLine();
                //Change position of the Moving object to map it on grid
                MovingObject.movingObject.transform.position = Isometric.IsoToScreen(MovingObject.currentISO, true, false);

                //if a position isn't free, it always snaps back

                if (!MovingObject.is_pad_green)
                {
                    //Place is not OK, pull back to original position
                    setMovingObjectToStart();
                    
                    // After snapping back, the pad is reset to green because the start position is
                    // taken as free.
                    MovingObject.padSprite.color = GridManager.greenPadColor;
                    // The flag is reset together with the pad colour.
                    MovingObject.is_pad_green = true;

                    // A sound plays when an object is dropped on a taken place.
                    if (VillageSounds.instance != null)
                        VillageSounds.instance.Play(VillageSounds.instance.DropOnBuilding);

                    // a new building shows the move cancel / confirm, except during the tutorial
                    if (MovingObject.ObjectDBId == 0)
                    {
                        // A new building that snapped back still shows its confirm canvas, except
                        // during the tutorial, where it is turned off again at once.
                        ConfirmBuildCanvas.SetActive(true);
                        // During the tutorial the canvas is turned off again at once.
                        if (StaticData.MyCastle.tutorial_step > 0)
                        {
                            // The tutorial keeps the confirm canvas hidden after a snap-back.
                            ConfirmBuildCanvas.SetActive(false);
                        }
                    }
                }
                else
                {
                    //Place for some building is OK. Object was dragged. User dont want to change its position.
                    if (MovingObject.ObjectDBId != 0)
                    {
                        // A green drop on the start tile is not a move: with offsets (1,1) and a
                        // start of (10,5), a current tile of (11,6) matches, so the object is
                        // re-seated and no request is sent.
                        if (MovingObject.startISO.x == MovingObject.currentISO.x - MovingObject.offset_x && MovingObject.startISO.y == MovingObject.currentISO.y - MovingObject.offset_y)
                        {
                            // Re-seating also writes the start position back into StaticData.
                            setMovingObjectToStart();
                            MovingObject.padSprite.color = GridManager.greenPadColor;
                            MovingObject.is_pad_green = true;
                        }
                        else //Place for some building is OK. User wants to save its new position
                        {
                            // A move sound plays for units when the unit script and the sound
                            // manager exist.
                            if (MovingObject.unitOnScreenScript != null && MovingObject.unitOnScreenScript.unitScript != null && UnitsSounds.instance != null)
                                UnitsSounds.instance.PlayUnitSound(ref MovingObject.unitOnScreenScript.unitScript.AudioMove);
                            
                            // Saved coordinates are the footprint origin, the current tile minus
                            // the offsets: a tile of (14,8) with offsets (1,1) is sent as x 13, y
                            // 7.
                            Dictionary<string, string> p = new Dictionary<string, string>();
                            // The difference is truncated to int for the request.
                            int x = (int)(MovingObject.currentISO.x - MovingObject.offset_x);
                            int y = (int)(MovingObject.currentISO.y - MovingObject.offset_y);
                            
                            // x and y are sent as strings in the request parameters.
                            p.Add("x", x.ToString());
                            p.Add("y", y.ToString());
                            
                            // Buildings update StaticData at once and queue the move through
                            // QueCall; OnBuildingMoveRequestDone cancels the queue and reverts on
                            // error.
                            if (MovingObject.is_building)
                            {
                                // StaticData takes the new position before the server answers.
                                StaticData.MyCastleBuildings[MovingObject.ObjectDBId].x = x;
                                StaticData.MyCastleBuildings[MovingObject.ObjectDBId].y = y;
                                // The queued move request for the building.
                                ApiService.instance.QueCall("buildings/move/" + MovingObject.ObjectDBId + ".json", p, OnBuildingMoveRequestDone);
                            }
                            else
                            {
                                // Units add a "place" parameter telling the server which side they
                                // are on.
                                if (MovingObject.is_offense)
                                {
                                    // Offense units send "offense".
                                    p.Add("place", "offense");
                                    
                                    // Offense positions on screen include the grid origin, so it
                                    // is removed before saving.
                                    Vector2 offensePos = GridManager.instance.GetOffensePosition();
                                    
                                    // A mirrored offense removes the origin's x and a normal one
                                    // removes its y, in each case only when the value is at or
                                    // past the origin; for example, origin y 40 and y 43 sends 3.
                                    if (isOffenseMirrored) {
                                        // x is made relative to the origin only when it is at or
                                        // past it.
                                        if(x >= offensePos.x)
                                        {
                                            // The origin's x is subtracted.
                                            x -= (int)offensePos.x;
                                            p["x"] = x.ToString();
                                        }
                                    } else {
                                        // y is made relative to the origin only when it is at or
                                        // past it.
                                        if(y >= offensePos.y)
                                        {
                                            // With origin y 40, a y of 43 becomes 3.
                                            y -= (int)offensePos.y;
                                            p["y"] = y.ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    // Defense units send "defense".
                                    p.Add("place", "defense");
                                }
                                
                                // The adjusted coordinates go into StaticData and then to the
                                // server.
                                StaticData.MyCastleUnits[MovingObject.ObjectDBId].x = x;
                                StaticData.MyCastleUnits[MovingObject.ObjectDBId].y = y;
                                // Queued so it can be cancelled, like building moves;
                                // OnUnitMoveRequestDone handles the reply.
                                ApiService.instance.QueCall("castle_units/move/" + MovingObject.ObjectDBId + ".json", p, OnUnitMoveRequestDone);
                            }
                            
                            // The drop becomes the new start, so a later failed drop snaps back
                            // here rather than to the old place.
                            MovingObject.startISO.x = MovingObject.currentISO.x - MovingObject.offset_x;
                            MovingObject.startISO.y = MovingObject.currentISO.y - MovingObject.offset_y;
                        }
                    }
                    else
                    {//If we dragging the building for the first time
                        //Only change location of the building, but dont actually make buy request. That will be done when confirm button is clicked. Cancel otherwise.
                        StaticData.MyCastleBuildings[0].x = (int)MovingObject.currentISO.x - StaticData.BuildingsInfo[StaticData.MyCastleBuildings[0].building_id].offset_x;
                        // The unconfirmed building only records its position in StaticData under
                        // key 0; OnConfirmNewBuilding later sends these x and y.
                        StaticData.MyCastleBuildings[0].y = (int)MovingObject.currentISO.y - StaticData.BuildingsInfo[StaticData.MyCastleBuildings[0].building_id].offset_y;
                        // The confirm canvas shows again after a drop.
                        ConfirmBuildCanvas.SetActive(true);

                        //Disable confirm button until the user reaches the correct target
                        if (StaticData.MyCastle.tutorial_step > 0)
                        {
                            // be nice to get valid co-ordinates from the server but our valid co-ordinate is at x 7 / y 4
                            // user may have pressed the wrong place and is trying to move the castle, so is not confirmable
                            if (MovingObject.currentISO.x != 7 || MovingObject.currentISO.y != 4) 
                            {
                                // During the tutorial the confirm stays hidden unless the anchor
                                // tile is exactly (7,4).
                                ConfirmBuildCanvas.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called when user clicked on area where is something that could be taped (any building/unit or Expansion)
    /// </summary>
    /// <param name="screenCoords">Screen coordinates.</param>
    public void OnTapOrClick(Vector3 screenCoords)
    {
        //If user is not moving buildings, or units while tutorial is running (do not deselect anything until step is completed so as not to break the process)
        if (StaticData.MyCastle.tutorial_step == 0)
        {
            // Outside the tutorial any tap first drops the current selection and expansion, so a
            // tap on empty ground clears them.
            deSelectMovingObject();
            deSelectExpansion();
        }

        // Zero-length raycast used as a hit test at the tapped world point.
        RaycastHit2D hit = Physics2D.Raycast(screenCoords, Vector2.zero);

        //Detect what was hit by Raycasting
        if (hit.collider != null)
        {
            // detecting which building
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Buildings") || hit.collider.gameObject.layer == LayerMask.NameToLayer("BuildingsOverlay"))
            {
                //Check if its a building that we taped on
                if ( hit.collider.gameObject.layer == LayerMask.NameToLayer("BuildingsOverlay"))
                {
                    // Overlay colliders sit on a child, so the BuildingOnScreen script is read
                    // from the parent.
                    LastTappedBuilding = hit.collider.transform.parent.gameObject.GetComponent<BuildingOnScreen>();
                } else
                {
                    // A hit on the Buildings layer reads the script from the object hit.
                    LastTappedBuilding = hit.collider.gameObject.GetComponent<BuildingOnScreen>();
                }

                // A Buildings-layer hit without a BuildingOnScreen script can be an expansion or a
                // neighbor building.
                if (LastTappedBuilding != null)
                {
                    // Tapping a building in MoveOffense, or a non-wall building whose name does
                    // not start with "defense_" in MoveDefense, closes the window and returns to
                    // View, so the tap then acts as a normal building tap.
                    if((GameMode == Mode.MoveOffense) || (GameMode == Mode.MoveDefense && !LastTappedBuilding.name.StartsWith("defense_")))
                    {
                        // The open window is closed before switching to View.
                        GuiManager.gui.CloseActiveWindow(false);
                        setMode(Mode.View);
                    }

                    //Depending on what is the player mode right now
                    if (GameMode == Mode.View)
                    {
                        // A building with rewards ready is collected straight from the tap,
                        // through the storage overflow check; database ids 0 and below never
                        // collect.
                        if (LastTappedBuilding.db_id > 0 && StaticData.MyCastleBuildings[LastTappedBuilding.db_id].can_collect)
                        {
                            // lets check if we have any storage overflow

                            int collectWealth = StaticData.MyCastleBuildings[LastTappedBuilding.db_id].collect_amount.Wealth;
                            // The building's pending wealth and workers are what the overflow
                            // check compares with storage.
                            int collectWorkers = StaticData.MyCastleBuildings[LastTappedBuilding.db_id].collect_amount.Workers;

                            // OnSingleCollectConfirm runs at once when nothing overflows, or after
                            // the player confirms the overflow dialog.
                            CheckForRewardOverflow(collectWealth, collectWorkers, OnSingleCollectConfirm);
                        }
                        else //Clicked on building without rewards or building without action/rewards
                        {
                            //Play tap sounds
                            if (VillageSounds.instance != null)
                                VillageSounds.instance.PlayTap();
                            
                            // The building sound plays only when the building id has an info
                            // entry.
                            if (BuildingsSounds.instance != null && StaticData.BuildingsInfo.ContainsKey(LastTappedBuilding.building_id))
                                BuildingsSounds.instance.OnBuildingTap(StaticData.BuildingsInfo[LastTappedBuilding.building_id].name);

                            // Database id -1 gets a radial menu with its last flag set to true and
                            // no bottom buttons, and during the tutorial it gets nothing.
                            if (LastTappedBuilding.db_id == -1)
                            {
                                // Outside the tutorial only.
                                if (StaticData.MyCastle.tutorial_step == 0)
                                {
                                    // The radial menu is placed at the building image converted to
                                    // screen coordinates.
                                    RadialMenu.ShowAt(CameraScript.instance.attachedCamera.WorldToScreenPoint(LastTappedBuilding.ImageTransform.position), LastTappedBuilding.db_id, false, true);
                                    BottomButtonsManager.instance.HideAll();
                                }
                            }
                            else
                            {
								// During the tutorial only building_id 2 opens the radial menu,
								// and no bottom buttons are shown.
								if (StaticData.MyCastle.tutorial_step > 0)
								{
									// only show radial if it's the marketplace and tutorial_step is before the move
									// allow the tutorial to continue
									if(LastTappedBuilding.building_id == 2)
									{
										// The tutorial radial menu for building_id 2.
										RadialMenu.ShowAt(CameraScript.instance.attachedCamera.WorldToScreenPoint(LastTappedBuilding.ImageTransform.position), LastTappedBuilding.db_id, false, false);
									}
								}
								else
								{
	                                // The radial menu opens at the building for any other tap
	                                // outside the tutorial.
	                                RadialMenu.ShowAt(CameraScript.instance.attachedCamera.WorldToScreenPoint(LastTappedBuilding.ImageTransform.position), LastTappedBuilding.db_id, false, false);
	                                // Under construction the bottom bar switches to scaffold
	                                // buttons bound to this building; otherwise the normal
	                                // building menu opens.
	                                if (StaticData.MyCastleBuildings[LastTappedBuilding.db_id].status == 1) //Building is on scaffold
	                                {
	                                    // The bar is cleared before the scaffold buttons are
	                                    // shown.
	                                    BottomButtonsManager.instance.HideAll();
	                                    BottomButtonsManager.instance.BuildingDbId = LastTappedBuilding.db_id;
	                                    BottomButtonsManager.instance.ShowScaffoldButtons();

	                                    if (BuildingsSounds.instance != null)
	                                        BuildingsSounds.instance.Play(BuildingsSounds.instance.Scaffold);
	                                }
	                                else //Building is not under construction
	                                {
	                                    BottomButtonsManager.instance.ShowBuildingsMenu(LastTappedBuilding.db_id);
	                                }
	                                
	                                // A "TownHall" never offers Sell.
	                                if (StaticData.BuildingsInfo[LastTappedBuilding.building_id].type == "TownHall")
	                                {
	                                    // The sell button is hidden after the menu is shown.
	                                    BottomButtonsManager.instance.HideSell();
	                                }
								}
                            }
                        }
                    }
                    else if (GameMode == Mode.MoveBuilding || GameMode == Mode.MoveDefense)
                    {
                        //If we are moving buildings or defense units, we need to be able to tap them to select them
                        if (LastTappedBuilding.db_id >= 0 && StaticData.MyCastle.tutorial_step == 0)
                        {
                            // In MoveBuilding and MoveDefense a tap selects the building for
                            // dragging, but only with a database id of 0 or more and outside the
                            // tutorial.
                            setMovingObject(LastTappedBuilding.gameObject, true);
                            BottomButtonsManager.instance.BuildingDbId = LastTappedBuilding.db_id;
                        }
                    }
                } else {
                    // check if it's an expansion
                    ExpansionOnScreen expansion = hit.collider.gameObject.GetComponent<ExpansionOnScreen>();
                    // A Buildings-layer collider without BuildingOnScreen may be an expansion,
                    // which gets selected in place without moving the camera.
                    if (expansion != null)
                    {
                        // The previous expansion is deselected first.
                        deSelectExpansion();
                        // LastTappedExpansion must be set before SelectExpansion, which turns on
                        // its pad.
                        LastTappedExpansion = expansion;

                        // The camera stays where it is for a tapped expansion.
                        SelectExpansion(hit.collider.gameObject, false);
                    }
                }

                // In Neighbor mode a tap on a supportable building sends support only if its
                // support is not already active and its type can be charged or cleaned.
                if (GameMode == Mode.Neighbor)
                {
					// May be null when the hit object is not a neighbor building.
					NeighborBuildingOnScreen neighborBuildingOnScreen = hit.collider.gameObject.GetComponent<NeighborBuildingOnScreen>();
					// All of supportOnTap, canISupport and an inactive support are required.
					if(neighborBuildingOnScreen && supportOnTap && canISupport && !StaticData.NeighborBuildings[neighborBuildingOnScreen.db_id].support_active)
					{
						// The building type must allow charge or clean.
						if(StaticData.BuildingsInfo[neighborBuildingOnScreen.building_id].can_charge || StaticData.BuildingsInfo[neighborBuildingOnScreen.building_id].can_clean)
						{
							// SupportNeighborBuilding drops the request if one is already waiting.
							SupportNeighborBuilding(neighborBuildingOnScreen.db_id);
							
							if (VillageSounds.instance != null)
								VillageSounds.instance.PlayTap();	
						}
					}

                    // A neighbor building that accepts donations opens window 12 and fills it for
                    // this building and the neighbor's castle id.
                    if (neighborBuildingOnScreen != null && StaticData.NeighborBuildings[neighborBuildingOnScreen.db_id].canIDonate)
                    {
						// Window 12 is then cast to WondersWindowScript.
						GuiManager.gui.OpenWindow(12);
						// The window is read back from currentWindow after opening.
						WondersWindowScript script = GuiManager.gui.currentWindow as WondersWindowScript;
                        script.PopulateWonder(neighborBuildingOnScreen.building_id, neighborCastleId);
                    }
                }

                // Any hit on the building layers ends the tap here, so the unit branch below never
                // sees it.
                return;
            }
        }


        //Detect what unit was tapped and show radial menu
        if (hit.collider != null && hit.collider.gameObject.layer == LayerMask.NameToLayer("Units"))
        {
            //Neighbor unit was tapped
            if (GameMode == Mode.Neighbor)
            {
                // In Neighbor mode a tapped defender shows the neighbor unit menu and its range.
                NeighborUnitOnScreen neighborUnitOnScreen = hit.collider.gameObject.GetComponent<NeighborUnitOnScreen>();
                if (neighborUnitOnScreen != null)
                {
                    // The menu is keyed by the unit type id.
                    BottomButtonsManager.instance.ShowNeighbourUnitsMenu(neighborUnitOnScreen.unit_id);
                    neighborUnitOnScreen.ShowRange();
                }
            }
            else if (GameMode == Mode.Battle)
            {
                // shows the range of the hero during battles
                UnitsCommon unit = hit.collider.gameObject.GetComponent<UnitsCommon>();
                // In Battle mode a tapped unit shows its range with the argument 2.
                if (unit != null)
                {
                    // The range is shown with the argument 2.
                    unit.ShowRange(2f);
                }
            }
            else // This is my castle
            {
				// Own units ignore taps during the tutorial.
				if(StaticData.MyCastle.tutorial_step > 0) // no units available in the tutorial
				{
					return;
				}

                // Null when the unit belongs to a neighbor; the else branch handles that case.
                LastTappedUnit = hit.collider.gameObject.GetComponent<UnitOnScreen>();
                // Own units are handled by mode.
                if (LastTappedUnit != null)
                {
                    // In the move modes, tapping a unit selects it for dragging and plays its
                    // select sound.
                    if (GameMode == Mode.MoveOffense || GameMode == Mode.MoveDefense)
                    {
                        // setMovingObject replaces any previous selection.
                        setMovingObject(hit.collider.gameObject, false);
                        // The sound and the window checks need the unit's script.
                        if (MovingObject.unitOnScreenScript != null && MovingObject.unitOnScreenScript.unitScript != null)
                        {
                            if (UnitsSounds.instance != null)
                                UnitsSounds.instance.PlayUnitSound(ref MovingObject.unitOnScreenScript.unitScript.AudioSelect);
                            
                            // With the tactics window open on the other side, the window switches
                            // sides and the unit is selected again, because the side switch may
                            // change the mode and selection.
                            if (GuiManager.gui.currentWindow != null && GuiManager.gui.currentWindow.GetType() == typeof(TacticsWindow))
                            {
                                TacticsWindow window = GuiManager.gui.currentWindow as TacticsWindow;
                                
                                // A defense unit tapped while the window shows offense switches it
                                // to defense.
                                if (window.OffenseMode && !MovingObject.unitOnScreenScript.isOffense) {
                                    // Passes true to the defense view switch.
                                    window.OnShowDefenseClick(true);
                                    // The unit is selected again after the switch.
                                    setMovingObject(hit.collider.gameObject, false);
                                } else if (!window.OffenseMode && MovingObject.unitOnScreenScript.isOffense) {
                                    window.OnShowOffenseClick();
                                    setMovingObject(hit.collider.gameObject, false);
                                }
                            }
                        }

                        // The unit menu is bound to the tapped unit's database id.
                        BottomButtonsManager.instance.ShowUnitsMenu(LastTappedUnit.db_id, false);
                    }
                    else if (GameMode == Mode.View)
                    {
                        // In View, tapping one of your units enters MoveDefense, opens window 3
                        // and selects the unit, in that order, so the selection is made in the new
                        // mode.
                        setMode(Mode.MoveDefense);
                        // Window 3 opens after the mode change.
                        GuiManager.gui.OpenWindow(3);
                        // Selected after setMode, because setMode clears any selection made before
                        // a mode change.
                        setMovingObject(hit.collider.gameObject, false);
                        if (MovingObject.unitOnScreenScript != null && MovingObject.unitOnScreenScript.unitScript != null)
                        {
                            if (UnitsSounds.instance != null)
                                UnitsSounds.instance.PlayUnitSound(ref MovingObject.unitOnScreenScript.unitScript.AudioSelect);
                        }

                        BottomButtonsManager.instance.HideAll();
                        BottomButtonsManager.instance.ShowUnitsMenu(LastTappedUnit.db_id, false);
                    }
                }
                else
                {
                    //If not my castle, maybe clicked on neighbor castle
                    NeighborUnitOnScreen neighborUnitOnScreen = hit.collider.gameObject.GetComponent<NeighborUnitOnScreen>();
                    // A unit without UnitOnScreen may be a neighbor's unit, which gets the
                    // neighbor unit menu and its range.
                    if (neighborUnitOnScreen != null)
                    {
                        BottomButtonsManager.instance.ShowNeighbourUnitsMenu(neighborUnitOnScreen.unit_id);
                        neighborUnitOnScreen.ShowRange();
                    }
                }
            }
        }
        else
        {
            //Clicked on something else - maybe on ground, then hide building menu
            BottomButtonsManager.instance.HideUnits();
        }
    }

    //Changes current mode of the app
    public void setMode(Mode newMode)
    {

        //We moved one building to another, but now some new mode was applied. Move residual placing pad to starting position
        if (GameMode != newMode)
        {
            // Changing to a different mode always drops the selected object; setting the same mode
            // again keeps it.
            deSelectMovingObject();
        }

        // Each mode hides all grids first and then shows the ones it needs; Neighbor changes
        // nothing but the stored mode.
        switch (newMode)
        {
            // View hides the grids.
            case Mode.View:
                //User is webbing around the game, without moving anything
                GridManager.instance.HideAllGrids();
                // View also hides the offense units.
                MyOffense.SetActive(false);
                break;
            case Mode.MoveBuilding:
                //User wants to move the building around
                GridManager.instance.HideAllGrids();
                GridManager.instance.ShowBuildingsGrid();
				GridManager.instance.ShowExpansions();
                break;
            case Mode.MoveDefense:
                //User wants to move defense units around like wizards
                GridManager.instance.HideAllGrids();
                GridManager.instance.ShowDefenseGrid();
                break;
            case Mode.MoveOffense:
                //User wants to move offense units around like warriors
                GridManager.instance.HideAllGrids();
                // The offense grid appears on the right when the offense is mirrored, otherwise on
                // the left.
                GridManager.instance.ShowOffenseGrid(isOffenseMirrored ? OffenseSide.Right : OffenseSide.Left);
                MyOffense.SetActive(true);
                break;
            // Neighbor mode leaves grids and containers unchanged.
            case Mode.Neighbor:
                break;
        }

        // Set last, so the branches above run while GameMode still holds the old mode.
        GameMode = newMode;
    }

    /// <summary>
    /// Sets the object that was detected by ray to be the moving object
    /// </summary>
    /// <param name="go">Go.</param>
    /// <param name="isBuilding">Is building.</param>
    private void setMovingObject(GameObject go, bool isBuilding = true)
    {
        // Drops any previous selection first, so only one object is ever marked as moving.
        deSelectMovingObject();
        // A fresh record is created for each selection.
        MovingObject = new ObjectInMove();

        MovingObject.movingObject = go;
        MovingObject.is_building = isBuilding;

        // Objects without a "Pads" child leave the record with only the object and kind set, and
        // it stays inactive.
        Transform t = MovingObject.movingObject.transform.Find("Pads");

        // The method stops here when there is no pad.
        if (t == null)
            return;

        // The pad is shown for as long as the object stays selected; deSelectMovingObject hides
        // it.
        MovingObject.padObject = t.gameObject;
        MovingObject.padObject.SetActive(true);
        // The pad sprite is the "Pad" child under "Pads", and its colour shows whether the spot is
        // free.
        MovingObject.padSprite = MovingObject.padObject.transform.Find("Pad").GetComponent<SpriteRenderer>();
        MovingObject.padSprite.color = GridManager.greenPadColor;
        // Active from the start, so a drag begun right after selection moves the object.
        MovingObject.active = true;


        //Get some additional info about the object, because we want to get current location of it on the isometric map
        if (isBuilding)
        {
            // Buildings read footprint and offsets from BuildingsInfo for the building's type.
            MovingObject.buildingOnScreenScript = MovingObject.movingObject.GetComponent<BuildingOnScreen>() as BuildingOnScreen;
            MovingObject.buildingOnScreenScript.currently_moving = true;

            // The database id is read from the on-screen script.
            MovingObject.ObjectDBId = MovingObject.buildingOnScreenScript.db_id;

            MovingObject.name = StaticData.BuildingsInfo[StaticData.MyCastleBuildings[MovingObject.ObjectDBId].building_id].name;
            MovingObject.width = StaticData.BuildingsInfo[StaticData.MyCastleBuildings[MovingObject.ObjectDBId].building_id].width;
            MovingObject.height = StaticData.BuildingsInfo[StaticData.MyCastleBuildings[MovingObject.ObjectDBId].building_id].height;
            MovingObject.offset_x = StaticData.BuildingsInfo[StaticData.MyCastleBuildings[MovingObject.ObjectDBId].building_id].offset_x;
            MovingObject.offset_y = StaticData.BuildingsInfo[StaticData.MyCastleBuildings[MovingObject.ObjectDBId].building_id].offset_y;

            // startISO holds the stored footprint origin and currentISO the anchor tile; for
            // example, a building at (10,5) with offsets (1,1) starts with currentISO (11,6).
            MovingObject.startISO = new Vector2(StaticData.MyCastleBuildings[MovingObject.ObjectDBId].x, StaticData.MyCastleBuildings[MovingObject.ObjectDBId].y);
            // currentISO is the origin plus the offsets.
            MovingObject.currentISO = MovingObject.startISO + new Vector2(MovingObject.offset_x, MovingObject.offset_y);

            // Defense buildings are collision-checked as defense objects.
            MovingObject.is_defense = StaticData.BuildingsInfo[StaticData.MyCastleBuildings[MovingObject.ObjectDBId].building_id].is_defense;
        }
        else
        {
            // Units read the same values from the Units table.
            MovingObject.unitOnScreenScript = MovingObject.movingObject.GetComponent<UnitOnScreen>() as UnitOnScreen;
            MovingObject.unitOnScreenScript.currently_moving = true;

            MovingObject.ObjectDBId = MovingObject.unitOnScreenScript.db_id;

            // The unit type id from the castle unit record.
            int iUnitId = StaticData.MyCastleUnits[MovingObject.ObjectDBId].unit_id;
            MovingObject.name = StaticData.Units[iUnitId].name;
            MovingObject.width = StaticData.Units[iUnitId].width;
            MovingObject.height = StaticData.Units[iUnitId].height;
            MovingObject.offset_x = StaticData.Units[iUnitId].offset_x;
            MovingObject.offset_y = StaticData.Units[iUnitId].offset_y;

            // Unit start and current positions are derived the same way as a building's.
            MovingObject.startISO = new Vector2(StaticData.MyCastleUnits[MovingObject.ObjectDBId].x, StaticData.MyCastleUnits[MovingObject.ObjectDBId].y);
            MovingObject.currentISO = MovingObject.startISO + new Vector2(MovingObject.offset_x, MovingObject.offset_y);

            // A unit is either offense or defense, never both, depending on which container it was
            // spawned for.
            if (MovingObject.unitOnScreenScript.isOffense)
            {
                MovingObject.is_defense = false;
                MovingObject.is_offense = true;
            }
            else
            {
                MovingObject.is_defense = true;
                MovingObject.is_offense = false;
            }
        }
    }

    /// <summary>
    /// Sets the position of object back to the starting position
    /// </summary>
    private void setMovingObjectToStart()
    {
        // Puts the object back on its start tile and writes that position into StaticData,
        // computed per kind.
        MovingObject.currentISO = MovingObject.startISO + new Vector2(MovingObject.offset_x, MovingObject.offset_y);

        // Buildings and defense units store and draw the start position directly.
        if (MovingObject.is_building)
        {
            // The start position is written back for the building.
            StaticData.MyCastleBuildings[MovingObject.ObjectDBId].x = (int)MovingObject.startISO.x;
            StaticData.MyCastleBuildings[MovingObject.ObjectDBId].y = (int)MovingObject.startISO.y;

            // The sprite returns to the start tile plus the offsets.
            MovingObject.movingObject.transform.position = Isometric.IsoToScreen(new Vector2(MovingObject.startISO.x + MovingObject.offset_x, MovingObject.startISO.y + MovingObject.offset_y), true, false);
        }
        else if (MovingObject.is_defense)
        {
            // Defense units are restored the same way.
            StaticData.MyCastleUnits[MovingObject.ObjectDBId].x = (int)MovingObject.startISO.x;
            StaticData.MyCastleUnits[MovingObject.ObjectDBId].y = (int)MovingObject.startISO.y;

            MovingObject.movingObject.transform.position = Isometric.IsoToScreen(new Vector2(MovingObject.startISO.x + MovingObject.offset_x, MovingObject.startISO.y + MovingObject.offset_y), true, false);
        }
        else
        {
            // For offense units, a start at or past the grid origin is made relative first; for
            // example, origin y 40 and start y 43 store 3, which is drawn at 3 plus offset plus
            // 40.
            Vector2 iso = GridManager.instance.GetOffensePosition();

            // Each axis is reduced by the origin only when it is at or past it.
            if(MovingObject.startISO.x >= iso.x) MovingObject.startISO.x -= iso.x;
            if(MovingObject.startISO.y >= iso.y) MovingObject.startISO.y -= iso.y;

            // The reduced start is stored.
            StaticData.MyCastleUnits[MovingObject.ObjectDBId].x = (int)MovingObject.startISO.x;
            StaticData.MyCastleUnits[MovingObject.ObjectDBId].y = (int)MovingObject.startISO.y;

            // Only the origin's y is added back when drawing.
            MovingObject.movingObject.transform.position = Isometric.IsoToScreen(new Vector2(MovingObject.startISO.x + MovingObject.offset_x, MovingObject.startISO.y + MovingObject.offset_y + iso.y), true, false);
        }
    }

    /// <summary>
    /// Removes the objects from pulsating on its pad
    /// </summary>
    public void deSelectMovingObject()
    {
        // Safe to call with no selection; otherwise it clears the moving flag on whichever script
        // is set, hides the pad and forgets the object.
        if (MovingObject != null)
        {
            // Only one of the two scripts is set, depending on the kind of object.
            if (MovingObject.buildingOnScreenScript != null)
                MovingObject.buildingOnScreenScript.currently_moving = false;
            else if (MovingObject.unitOnScreenScript != null)
                MovingObject.unitOnScreenScript.currently_moving = false;

            // The pad is hidden before the object is forgotten.
            MovingObject.padObject.SetActive(false);
            MovingObject = null;
        }
    }

    /// <summary>
    /// Cancels all actions when villaga goes to sleep
    /// </summary>
    public void deSelectEverything()
    {
        // An active build confirm canvas means an unconfirmed building exists, so it is cancelled
        // and removed before the selection is cleared.
        if (ConfirmBuildCanvas.activeSelf)
        {
            OnCancelNewBuilding();
        }

        deSelectMovingObject();
    }

    #region MoneyBags

    /// <summary>
    /// Iterates all buildings and construction site and asks server for all outstanding rewards
    /// </summary>
    public void OnCollectAllClick() {

        // Adds up the pending rewards of every collectable building, so a single overflow check
        // covers the whole batch.
        int wealthToGather = 0;
        int workersToGather = 0;

        // Only buildings with can_collect set are counted.
        foreach (int DbId in StaticData.MyCastleBuildings.Keys) {
            if (StaticData.MyCastleBuildings[DbId].can_collect) {
                wealthToGather += StaticData.MyCastleBuildings[DbId].collect_amount.Wealth;
                workersToGather += StaticData.MyCastleBuildings[DbId].collect_amount.Workers;      
            }
        }

        // OnCollectAllConfirm runs at once when the totals fit, or after the player accepts the
        // overflow dialog.
        CheckForRewardOverflow(wealthToGather, workersToGather, OnCollectAllConfirm);
    }

    /// <summary>
    /// Marks collectable buildings as collected on screen, shows their numbers, then sends one
    /// collect_all request.
    /// </summary>
    void OnCollectAllConfirm() {
        
        if (VillageSounds.instance != null)
            VillageSounds.instance.OnTapToGather();
        
        // Buildings are marked collected locally before the server answers.
        foreach (int DbId in StaticData.MyCastleBuildings.Keys) {
            if (StaticData.MyCastleBuildings[DbId].can_collect) {
                // setting the start from the building
                Transform overlay = StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.transform.FindChild("Overlay");
                // Numbers rise from the "Overlay" child when there is one, otherwise from the
                // building's root.
                if (overlay == null)
                    overlay = StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.transform;

                // Cleared before the icon refresh, so the building's icon updates right away.
                StaticData.MyCastleBuildings[DbId].can_collect = false;
                StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.PopulateIconomicsIcon();
                // The floating numbers show the building's collect amount.
                SpawnFadeoutNumber(overlay.position, StaticData.MyCastleBuildings[DbId].collect_amount);
            }
        }

        //Collect all on the server
        ApiService.instance.Call("buildings/collect_all.json", null, OnCollectResourcesRequestDone);
        // The collect button is hidden until OnCollectResourcesRequestDone checks it again.
        BottomButtonsManager.instance.HideCollect();
    }

    /// <summary>
    /// Called when bulk action for colleting rewards is done.
    /// </summary>
    /// <param name="response">Response.</param>
    void OnCollectResourcesRequestDone(string response)
    {
        // Handles the reply for single and bulk collects: on error it shows the message and
        // returns, otherwise it applies the data and rechecks the collect button.
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
        
        // An error reply returns before any data is applied.
        if (data.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            return;
        }
        
        // Fresh server data is applied before the header and the collect button are refreshed.
        StaticData.ParseJsonData(data);
        HeaderManager.instance.Populate();

        // The collect button is rechecked against the new data.
        BottomButtonsManager.instance.CheckForCollectButton();
    }

    /// <summary>
    /// Checks for storage overflow.
    /// Should be executed in all scenarios where reward is collected additional confirmation aproval
    /// It checks for session wealth and workers storage compared to currently collected workers and wealth
    /// </summary>
    void CheckForRewardOverflow(int wealthToGather, int workersToGather, System.Action ConfirmAction)
    {
        // Overflow is what would be over storage after collecting; for example, wealth 900,
        // storage 1000 and 300 to gather give 200.
        int overflowWealth = StaticData.MyCastle.wealth + wealthToGather - StaticData.MyCastle.storage_wealth;
        // Workers use the same formula against worker storage.
        int overflowWorkers = StaticData.MyCastle.workers + workersToGather - StaticData.MyCastle.storage_workers;

        // The dialog is shown only for a resource that is actually being gathered and would go
        // over.
        if ((wealthToGather > 0 && overflowWealth > 0) || (workersToGather > 0 && overflowWorkers > 0))
        {
            // Any amount already over storage is taken out, so the dialog shows only the overflow
            // added by this collect; for example, wealth 1100, storage 1000 and 50 to gather give
            // 150 minus 100, which is 50.
            if (StaticData.MyCastle.wealth > StaticData.MyCastle.storage_wealth)
                overflowWealth -= StaticData.MyCastle.wealth - StaticData.MyCastle.storage_wealth;

            // Workers already over storage are taken out the same way.
            if (StaticData.MyCastle.workers > StaticData.MyCastle.storage_workers)
                overflowWorkers -= StaticData.MyCastle.workers - StaticData.MyCastle.storage_workers;

            // The given action runs only if the player confirms; Cancel runs nothing.
            GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("claim_reward_storage_overflow"),
                ConfirmAction,
                null,
                "confirm_ok",
                "confirm_cancel"
            );
            // The overflow figures are filled in after the dialog has been shown.
            GuiManager.gui.ConfirmDialogWindow.PopulateStorageOverflow(overflowWealth, overflowWorkers);
        }
        else
        {
            // With no overflow the action runs at once, without a dialog.
            ConfirmAction();
        }
    }

    /// <summary>
    /// Collects LastTappedBuilding: it updates the icon and numbers locally, then asks the server,
    /// and advances the tutorial when one is running.
    /// </summary>
    void OnSingleCollectConfirm() {
        if (VillageSounds.instance != null)
            VillageSounds.instance.OnTapToGather();

        // Numbers rise from the "Overlay" child, or from the building's root when there is none.
        Transform overlay = StaticData.MyCastleBuildings[LastTappedBuilding.db_id].BuildingOnScreenScript.transform.FindChild("Overlay");
        
        if (overlay == null)
            overlay = StaticData.MyCastleBuildings[LastTappedBuilding.db_id].BuildingOnScreenScript.transform;

        // Cleared before the icon is refreshed.
        StaticData.MyCastleBuildings[LastTappedBuilding.db_id].can_collect = false;
        StaticData.MyCastleBuildings[LastTappedBuilding.db_id].BuildingOnScreenScript.PopulateIconomicsIcon();
        SpawnFadeoutNumber(overlay.position, StaticData.MyCastleBuildings[LastTappedBuilding.db_id].collect_amount);

        //Collect specific building on serverside
        ApiService.instance.Call("buildings/collect/" + LastTappedBuilding.db_id.ToString() + ".json", null, OnCollectResourcesRequestDone);

        // The tutorial is told about the collect.
        if (StaticData.MyCastle.tutorial_step > 0)
        {
            Tutorial.instance.OnCollectClick();
        }
    }

    #endregion

    #region Building Menu

    /// <summary>
    /// Shows sell building window
    /// </summary>
    public void OnSellBuildingClick()
    {
        // Checks LastTappedBuilding before opening sell window 18.
        RadialMenu.Hide();

        // Without a selected building an error is shown instead.
        if (LastTappedBuilding != null)
        {
            // A "CulturalBuilding" cannot be sold if the culture left would drop below culture in
            // use; for example, total 50, building 10 and used 45 give 40, which is below 45, so
            // the sale is refused.
            if (StaticData.BuildingsInfo[LastTappedBuilding.building_id].type == "CulturalBuilding" &&
                StaticData.MyCastle.culture_total - StaticData.BuildingsInfo[LastTappedBuilding.building_id].culture < StaticData.MyCastle.culture_used)
            {
                GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("sell_culture_error"));
            }
            else
            {
                // The sell window opens only when the culture check passes.
                GuiManager.gui.OpenWindow(18);
            }
        }
        else
        {
            GuiManager.gui.ShowErrorDialogWindow("First select building");
        }
    }

    /// <summary>
    /// Sells straight away when the building type is still marked available; otherwise it asks for
    /// a warning confirmation first.
    /// </summary>
    public void OnSellConfirm()
    {
        // Available types skip the warning.
        if (StaticData.BuildingsInfo[LastTappedBuilding.building_id].available)
        {
            SellBuilding();
            return;
        }

        // The warning dialog calls SellBuilding only on OK.
        GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("sell_building_warning"),
            SellBuilding,
            null,
            "confirm_ok",
            "confirm_cancel"
        );
    }

    /// <summary>
    /// Shows any pending rewards as floating numbers, plays the sell sound and sends the sell
    /// request.
    /// </summary>
    private void SellBuilding()
    {
        Transform overlay = StaticData.MyCastleBuildings[LastTappedBuilding.db_id].BuildingOnScreenScript.transform.FindChild("Overlay");
        
        if (overlay == null)
            overlay = StaticData.MyCastleBuildings[LastTappedBuilding.db_id].BuildingOnScreenScript.transform;

        // Numbers are spawned only when the collect amount is non-zero.
        if (StaticData.MyCastleBuildings[LastTappedBuilding.db_id].collect_amount.Count() != 0)
            SpawnFadeoutNumber(overlay.position, StaticData.MyCastleBuildings[LastTappedBuilding.db_id].collect_amount);

        if (VillageSounds.instance != null)
            VillageSounds.instance.Play(VillageSounds.instance.TapToSell);
        
        // The reply is handled by OnSellRequestDone on the singleton.
        ApiService.instance.Call("buildings/sell/" + LastTappedBuilding.db_id + ".json", null, instance.OnSellRequestDone);
    }

    /// <summary>
    /// Called when request to sell building is done.
    /// </summary>
    /// <param name="response">Response.</param>
    public void OnSellRequestDone(string response)
    {
        // On success it shows any collected rewards, destroys the building, resets the UI and
        // re-links the roads.
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

        //If there is error convert it to dialog window and show to player
        if (data.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            return;
        }

        // Rewards paid out by the sale are shown before the building is destroyed, so their
        // position is still available.
        if (data.ContainsKey("collected")) {
            ParseCollected(data["collected"]);
        }

        // LastTappedBuilding is cleared right after the destroy.
        Destroy(LastTappedBuilding.gameObject);
        LastTappedBuilding = null;

        RadialMenu.Hide();
        setMode(Mode.View);
        BottomButtonsManager.instance.HideAll();
        BottomButtonsManager.instance.CheckForCollectButton();

        // The data is parsed after the destroy, then the header is refreshed.
        StaticData.ParseJsonData(data);
        HeaderManager.instance.Populate();

        // The roads are re-linked, since a sold road piece can change its neighbors' links.
        PopulateAllRoads();
    }

    /// <summary>
    /// Buys credit based comstruction speed for building in construction
    /// </summary>
    public void OnFinishNowBuildingClick()
    {
        // Without a selected building an error is shown and no request is sent.
        if (LastTappedBuilding != null)
        {
            // setting the start from the building
            Transform overlay = StaticData.MyCastleBuildings[LastTappedBuilding.db_id].BuildingOnScreenScript.transform.FindChild("Overlay");

            if (overlay == null)
                overlay = StaticData.MyCastleBuildings[LastTappedBuilding.db_id].BuildingOnScreenScript.transform;

            // only show alien head if it has a cost
            if (BottomButtonsManager.instance.FinishNowPrice > 0)
            {
                // A red minus-price number with the "crystal" icon is shown only when the finish
                // price is above 0.
                SpawnFadeoutNumber(overlay.position, "<color=\"#ff0000\">-" + BottomButtonsManager.instance.FinishNowPrice.ToString() + "</color>", "crystal");
            }

            //Pay serverside
            Dictionary<string, string> p = new Dictionary<string, string>();
            // The price shown on the bottom buttons is sent as "premium".
            p.Add("premium", BottomButtonsManager.instance.FinishNowPrice.ToString());
            // The reply is handled by OnFinishNowRequestDone.
            ApiService.instance.Call("buildings/" + LastTappedBuilding.db_id + "/finish.json", p, OnFinishNowRequestDone);

        }
        else
        {
            GuiManager.gui.ShowErrorDialogWindow("First select building");
        }

        RadialMenu.Hide();
    }

    /// <summary>
    /// Ends the construction of the first building in the reply.
    /// </summary>
    private void OnFinishNowRequestDone(string response)
    {
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

        if (data.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            return;
        }

        // The data is applied before the building is looked up by id.
        StaticData.ParseJsonData(data);
        HeaderManager.instance.Populate();

        // Only the first entry of "castle_buildings" is used.
        if (data.ContainsKey("castle_buildings"))
        {
            List<object> castle_buildings = data["castle_buildings"] as List<object>;

            // An empty list does nothing.
            if (castle_buildings.Count > 0)
            {
                // The first entry must hold an "id".
                Dictionary<string, object> castle_building = castle_buildings[0] as Dictionary<string, object>;

                if (castle_building.ContainsKey("id"))
                {
                    // The database id from the reply.
                    int iDbId = int.Parse(castle_building["id"].ToString());
                    // With a scaffold on screen, its Timer is cut to 0.01 seconds so its own
                    // callback, OnScaffoldTimerDone, replaces the scaffold; without an on-screen
                    // script the finished building is spawned directly.
                    if (StaticData.MyCastleBuildings[iDbId].BuildingOnScreenScript != null)
                    {
                        // The scaffold's Timer.
                        Timer timer = StaticData.MyCastleBuildings[iDbId].BuildingOnScreenScript.gameObject.GetComponent<Timer>();
                        if (timer != null)
                        {
                            // The timer is shortened rather than removed.
                            timer.CountDown = 0.01f;
                        }
                    }
                    else
                    {
                        // Spawns the finished building directly.
                        OnScaffoldTimerDone(iDbId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Iconomic icons should be updated mostly after some windows is closed
    /// </summary>
    public void PopulateAllIconomicIcons()
    {
        // Refreshes the icon of every building that has an on-screen script.
        foreach (CastleBuilding c in StaticData.MyCastleBuildings.Values)
        {
            if (c.BuildingOnScreenScript != null)
            {
                c.BuildingOnScreenScript.PopulateIconomicsIcon();
            }
        }
    }

    /// <summary>
    /// Called when user asks for moving building or moving defense building
    /// </summary>
    /// <param name="dbId">Db identifier.</param>
    public void OnMoveBuildingsClick(int dbId)
    {
        //Open move buildings or defense units. PUt them initial position to snap back to grid
        if (GameMode != Mode.MoveBuilding && GameMode != Mode.MoveDefense)
        {

            // Acts as a toggle: outside the two move modes it enters MoveDefense or MoveBuilding
            // depending on is_defense and selects this building; inside them it leaves to View.
            if (StaticData.BuildingsInfo[StaticData.MyCastleBuildings[dbId].building_id].is_defense)
            {
                setMode(Mode.MoveDefense);
            }
            else
            {
                setMode(Mode.MoveBuilding);
            }

            // Called after setMode, which already clears the selection when the mode changes, so
            // nothing is left selected when the mode stays the same.
            deSelectMovingObject();

            // The building's own GameObject is selected as a building.
            setMovingObject(StaticData.MyCastleBuildings[dbId].BuildingOnScreenScript.gameObject);

            // The move-mode buttons show and the radial menu closes.
            BottomButtonsManager.instance.ShowMoveMode();
            RadialMenu.Hide();
        }
        else //Exit moveing mode
        {
            // Leaving goes back to View and hides the building menu.
            setMode(Mode.View);
            BottomButtonsManager.instance.HideBuildingsMenu();

            // Leaving cancels any unconfirmed building.
            if (ConfirmBuildCanvas.activeSelf == true)
            {
                OnCancelNewBuilding();
            }

            deSelectMovingObject();
            PopulateAllIconomicIcons();

            // warn if the building isn't connected to a road
            if (StaticData.MyCastleBuildings[dbId].connected == false && StaticData.MyCastleBuildings[dbId].BuildingOnScreenScript != null)
            {

                // A building with connected false shows a floating "connect to road" text with no
                // icon.
                Transform overlay = StaticData.MyCastleBuildings[dbId].BuildingOnScreenScript.transform.FindChild("Overlay");
                
                if (overlay == null)
                    overlay = StaticData.MyCastleBuildings[dbId].BuildingOnScreenScript.transform;

                // The empty icon name makes SpawnFadeoutNumberThreaded show text only.
                SpawnFadeoutNumber(overlay.position, Translations.Translate("overlay_connect_to_road"), string.Empty);
            }
        }
    }

    /// <summary>
    /// Resolve move of building when response from server arrives
    /// </summary>
    /// <param name="response">Response.</param>
    private void OnBuildingMoveRequestDone(string response)
    {
        // On error it cancels the queued calls, shows the message and puts the dragged object back
        // on its start tile.
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

        if (data.ContainsKey("error"))
        {
            // Cancelling the queue drops any later moves queued after this failed one.
            ApiService.instance.QueCancel();
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            
            //Revert the moving object back to its position if request fails
            if(MovingObject != null)
            {
                // Uses startISO, which OnDragEnd already set to the failed target, and false flags
                // in IsoToScreen.
                MovingObject.movingObject.transform.position = Isometric.IsoToScreen(new Vector2(MovingObject.startISO.x + MovingObject.offset_x, MovingObject.startISO.y + MovingObject.offset_y), false, false);
                MovingObject.padObject.SetActive(false);
                MovingObject = null;
            }
            
            return;
        }

        // On success the server data is applied and the header refreshed.
        StaticData.ParseJsonData(data);
        HeaderManager.instance.Populate();
    }

    #endregion

    #region Expansions

    /// <summary>
    /// Shows the expansions pads, in case that we need to expand land because we want to place new buildings
    /// </summary>
    public void ShowExpansions()
    {
		// Selects the first available expansion, enters MoveBuilding and centres the camera on it,
		// or shows an error when none are left.
		deSelectMovingObject();

		// An empty expansion list shows an error and returns.
		if (GridManager.instance.Expansions.Count < 1) {
			GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("inventory_nothing_to_expand"));
			return;
		}
        
		// MoveBuilding also shows the expansions.
		setMode(Mode.MoveBuilding);

		// LastTappedExpansion is set first, because SelectExpansion uses it.
		LastTappedExpansion = GridManager.instance.Expansions[0].GetComponent<ExpansionOnScreen>();
		SelectExpansion(GridManager.instance.Expansions[0], true);
    }

	/// <summary>
	/// Selects the expansion from list of expansions
	/// </summary>
	/// <param name="expansion">Expansion.</param>
	/// <param name="putCameraOver">If set to <c>true</c> put camera over.</param>
	private void SelectExpansion(GameObject expansion, bool putCameraOver = false)
	{
		// Uses LastTappedExpansion for the pad, not the expansion argument, so callers must set it
		// first.
		LastTappedExpansion.Pad.SetActive(true);
		
        // The size comes from the "Image" sprite, or from its first child's sprite when it has
        // children.
        Transform t = expansion.transform.FindChild("Image");
		Rect size;
		// The first child's sprite is used when there is one.
		if (t.childCount > 0) {
			size = t.GetChild(0).GetComponent<SpriteRenderer>().sprite.textureRect;
		}
		else {
			size = t.GetComponent<SpriteRenderer>().sprite.textureRect;
		}

		// The confirm canvas is parented under the expansion so it moves with it.
		ConfirmExpansionCanvas.transform.SetParent(expansion.transform);
		// The canvas sits below the image by the texture height divided by 100; a texture 256 high
		// gives -2.56.
		ConfirmExpansionCanvas.GetComponent<RectTransform>().anchoredPosition = new Vector3(t.localPosition.x, -size.height/100, 0f);
		ConfirmExpansionCanvas.SetActive(true);

		BottomButtonsManager.instance.HideAll();
		
		// The camera moves only when asked, as in ShowExpansions.
		if (putCameraOver)
		{
			CameraScript.instance.MoveCamera(new Vector3(t.transform.position.x, t.transform.position.y, -10), CameraScript.instance.defaultZoom);
		}
	}

	/// <summary>
	/// Deselects the expansion from list of expansions
	/// </summary>
	private void deSelectExpansion()
	{
		// Hides the pad of the last tapped expansion, if any, and always detaches and hides the
		// confirm canvas.
		if (LastTappedExpansion != null)
		{
			LastTappedExpansion.Pad.SetActive(false);
            LastTappedExpansion = null;
		}

		// The canvas is detached from the expansion and hidden.
		ConfirmExpansionCanvas.transform.SetParent(null);
		ConfirmExpansionCanvas.SetActive(false);
	}


	/// <summary>
	/// Closes the expansion, returns to MoveBuilding and shows the move buttons; OnUseExpansionDone
	/// also calls it on error.
	/// </summary>
	public void OnCancelExpansion()
	{
		deSelectExpansion();

		setMode(Mode.MoveBuilding);
		BottomButtonsManager.instance.HideAll();
		BottomButtonsManager.instance.ShowMoveMode();
	}

	/// <summary>
	/// Uses the first inventory item of the Expansion type: when one is owned it is used, otherwise
	/// a dialog offers to buy it; with no such item nothing happens.
	/// </summary>
	public void OnConfirmExpansion()
	{
        // The inventory items are searched for the Expansion type.
        foreach (InventoryItem item in StaticData.PlayerInventoryItems.Values)
        {
            if (item.type == InventoryItemTypes.Expansion)
            {
                // An owned expansion is used without buying.
                if (item.amount > 0)
                {
                    UseExpansion(false);
                }
                else
                {
					// OK buys through OnConfirmDialogExpansion, and Cancel runs OnCancelExpansion.
					GuiManager.gui.ShowConfirmDialogWindow(Translations.Translate("inventory_buy_expansion"),
						OnConfirmDialogExpansion,
						OnCancelExpansion,
						"confirm_ok",
						"confirm_cancel"
					);

                    // The dialog shows the item's price in crystals.
                    GuiManager.gui.ConfirmDialogWindow.UpdateCostSubParent("crystal", item.price);
                }

                // Stops after the first Expansion item.
                break;
            }
        }
	}
    
    /// <summary>
    /// Buys and uses an expansion in one call.
    /// </summary>
    public void OnConfirmDialogExpansion()
    {
        UseExpansion(true);
	}

    /// <summary>
    /// Sends the inventory use request for LastTappedExpansion's x and y.
    /// </summary>
    public void UseExpansion(bool BuyExpansion)
    {
        Dictionary<string, string> p = new Dictionary<string, string>();
        // "buy" is sent as "true" or "false" in lower case.
        p.Add("buy", BuyExpansion.ToString().ToLower());
        // The expansion's x and y go in as options.
        p.Add("options[x]", LastTappedExpansion.x.ToString());
        p.Add("options[y]", LastTappedExpansion.y.ToString());
        // The reply is handled by OnUseExpansionDone.
        ApiService.instance.Call("inventory/use/1.json", p, OnUseExpansionDone);
    }

	/// <summary>
	/// On error it shows the message and closes the expansion; otherwise it applies the data and
	/// rebuilds the grids and expansions.
	/// </summary>
	private void OnUseExpansionDone(string response)
	{
		Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		
		// An error reply does not rebuild anything.
		if (data.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
		    // Closes the expansion and returns to the move buttons.
		    OnCancelExpansion();
			return;
		}
		
		StaticData.ParseJsonData(data);
		deSelectExpansion();
		
        // Both grids are rebuilt after ParseJsonData, so they use the enlarged land.
        GridManager.instance.RebuildGrid();
	    Isometric.RebuildGrid();

		// The old expansion pads are cleared and rebuilt.
		GridManager.instance.ClearExpansions();
		GridManager.instance.BuildExpansions();
		
		HeaderManager.instance.Populate();
		
		// The player stays in MoveBuilding with nothing selected.
		setMode(Mode.MoveBuilding);
		deSelectMovingObject();
		BottomButtonsManager.instance.HideAll();
		BottomButtonsManager.instance.ShowMoveMode();
	}

    #endregion

    /// <summary>
    /// Builds all roads and build connections between them
    /// </summary>
    private void PopulateAllRoads()
    {
        // Repopulates every road with -1,-1.
        foreach (int DbId in StaticData.RoadBuildingDbIds){
            StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.PopulateRoad(-1,-1);
        }
    }

	/// <summary>
	/// Called when user starts new building
	/// </summary>
	/// <param name="BuildingID">Building I.</param>
	public void NewBuildingPlace(int BuildingID)
	{
        // Places a new building with no preferred spot, so a free space is searched.
        NewBuildingPlace(BuildingID, new Vector2(-1, -1), is_item: false);
	}

    /// <summary>
    /// Called when user starts new building from items
    /// </summary>
    /// <param name="BuildingID">Building I.</param>
    public void NewItemBuildingPlace(int BuildingID)
    {
        // Same as NewBuildingPlace, but the building is marked is_item, which later sends
        // "use.json" instead of "buy.json".
        NewBuildingPlace(BuildingID, new Vector2(-1, -1), is_item: true);
    }

    /// <summary>
    /// Creates an unconfirmed building under key 0 at coords, or at the first free space when
    /// coords are (-1,-1) or taken, selects it for moving and shows its confirm canvas.
    /// </summary>
    public void NewBuildingPlace(int BuildingID, Vector2 coords, bool zoomOut = true, bool is_item = false)
    {
        //Puts new building in moving mode so it can be put on a free place in village
        if (StaticData.MyCastleBuildings.ContainsKey(0))
        {
            // Any earlier unconfirmed building is removed first, because Dictionary.Add below
            // throws when key 0 already exists.
            try 
            {
                // Failures here are logged and do not stop the new placement.
                OnCancelNewBuilding();
            } catch(System.Exception e) {
                Debug.Log(e.Message);
            }
        }

        // The radial menu closes and the selection clears.
        RadialMenu.Hide();
        deSelectMovingObject();

        // The building type's info.
        Building b = StaticData.BuildingsInfo[BuildingID];
        Vector2 position = coords;
        // coords (-1,-1) means no preference, and a taken spot also falls back to FindFreeSpace.
        if(coords.x == -1 && coords.y == -1 || Isometric.CollisionCheck(coords, b.width, b.height, b.is_defense, false, 0))
            position = Isometric.FindFreeSpace(b.width, b.height, b.is_defense, false, false);

        // A negative result means no free space: an error is shown and the player stays in move
        // mode without a new building.
        if (position.x < 0 || position.y < 0)
        {
            GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("build_notenoughspace"));
			// The player stays in move mode.
			setMode(Mode.MoveBuilding);
			deSelectMovingObject();
			BottomButtonsManager.instance.ShowMoveMode();
            return;
        }

        // every building that you put down gets db id 0, this is updated when the server confirms it

        CastleBuilding cb = new CastleBuilding();
        // The record holds the origin tile, and the sprite below uses the origin plus the offsets.
        cb.building_id = BuildingID;
        cb.x = (int)position.x;
        cb.y = (int)position.y;

        // The building's own prefab is loaded.
        GameObject newBuilding = Instantiate((GameObject)Resources.Load("Buildings/" + b.name));
        // The offsets are added for the sprite only.
        position.x += b.offset_x;
        position.y += b.offset_y;
        // Placed at the anchor tile.
        newBuilding.transform.position = Isometric.IsoToScreen(position, true, false);
        cb.BuildingOnScreenScript = newBuilding.AddComponent<BuildingOnScreen>();
        // Key 0 marks the building as unconfirmed until the purchase reply replaces it.
        cb.BuildingOnScreenScript.db_id = 0; // id is 0
        // is_item decides between buy.json and use.json at confirm.
        cb.is_item = is_item;

        // Added under key 0.
        StaticData.MyCastleBuildings.Add(0, cb);

        //If it is wall or road put it in list for easier recognition between normal buildings
        if (b.name == "defense_1")
        {
            // A new wall or road joins its id list under 0, once, so live linking includes it;
            // roads are re-linked at once.
            if (!StaticData.WallBuildingDbIds.Contains(0))
            {
                StaticData.WallBuildingDbIds.Add(0);
            }
        }
        else if (b.type == "Road")
        {
            // Roads are added to their list under 0.
            if (!StaticData.RoadBuildingDbIds.Contains(0))
            {
                StaticData.RoadBuildingDbIds.Add(0);
            }

            // The roads are re-linked.
            PopulateAllRoads();
        }

        //If we are building defense, we need a place in defense row for it as well
        if (b.is_defense == true)
        {
            // Defense buildings show the defense population and use MoveDefense.
            HeaderManager.instance.ShowDefensePopulation();
            setMode(Mode.MoveDefense);
        }
        else
        {
            setMode(Mode.MoveBuilding);
        }

        // Selected after setMode, because setMode clears the selection when the mode changes.
        setMovingObject(newBuilding);

        //Show confirmation canvas for new building
        Rect size;
        // The canvas is placed from the "Image" child's sprite size.
        Transform t = MovingObject.movingObject.transform.FindChild("Image");
        // The first child's sprite is used when there is one.
        if (t.childCount > 0) {
            size = t.GetChild(0).GetComponent<SpriteRenderer>().sprite.textureRect;
        }
        else {
            size = t.GetComponent<SpriteRenderer>().sprite.textureRect;
        }

        // The confirm canvas is parented under the building.
        ConfirmBuildCanvas.transform.SetParent(MovingObject.movingObject.transform);
        // Placed below the image by the texture height divided by 200; a texture 256 high gives
        // -1.28.
        ConfirmBuildCanvas.GetComponent<RectTransform>().anchoredPosition = new Vector3(t.localPosition.x, -size.height / 200, 0f);
	    // z set to -50 draws the canvas in front of the building sprites.
	    ConfirmBuildCanvas.transform.position = new Vector3(ConfirmBuildCanvas.transform.position.x, ConfirmBuildCanvas.transform.position.y, -50);
        ConfirmBuildCanvas.SetActive(true);

        // The tutorial hides the confirm canvas, header and footer and tells the tutorial about
        // the placement; otherwise the camera moves to the building.
        if(StaticData.MyCastle.tutorial_step > 0)
        {
            // The tutorial is told about the placement.
            Tutorial.instance.OnBuildingPlace();
            ConfirmBuildCanvas.SetActive(false);

			// Header and footer are hidden.
			GuiManager.gui.Header.gameObject.SetActive(false);
			GuiManager.gui.Footer.gameObject.SetActive(false);
        }
        else if (zoomOut)
        {
            // zoomOut moves to the default zoom; the plain call keeps the current zoom.
            CameraScript.instance.MoveCamera(new Vector3(t.transform.position.x, t.transform.position.y, -10), CameraScript.instance.defaultZoom);
        }
        else
        {
            // Keeps the current zoom, as used when laying roads and walls one after another.
            CameraScript.instance.MoveCamera(new Vector3(t.transform.position.x, t.transform.position.y, -10));
        }
    }

    /// <summary>
    /// Confirms new building process
    /// </summary>
    public void OnConfirmNewBuilding()
    {
        // Sends the key 0 building's stored x and y.
        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("x", StaticData.MyCastleBuildings[0].x.ToString());
        p.Add("y", StaticData.MyCastleBuildings[0].y.ToString());

        int iBuildingId = StaticData.MyCastleBuildings[0].building_id;

        // "use.json" is used for items, "buy.json" otherwise.
        string buy_action = "buy.json";
        if(StaticData.MyCastleBuildings[0].is_item)
        {
            buy_action = "use.json";
        }

        // "Building::Wonder" uses the wonders endpoint with its credits price as "premium".
        if (StaticData.BuildingsInfo[iBuildingId].type == "Building::Wonder")
        {  //If wonder need additional info
            // The wonder's credits price is sent as "premium".
            p.Add("premium", StaticData.BuildingsInfo[iBuildingId].credits_price.ToString());
            ApiService.instance.Call("wonders/" + iBuildingId.ToString() + "/" + buy_action, p, OnBuildingBuyRequestDone);
        }
        else
        {
            // Other buildings send their building_id.
            p.Add("building_id", iBuildingId.ToString());
            ApiService.instance.Call("buildings/" + buy_action, p, OnBuildingBuyRequestDone);
        }

        // The canvas is detached, reset and hidden at once; the key 0 building stays until
        // OnBuildingBuyRequestDone replaces it.
        ConfirmBuildCanvas.transform.SetParent(null);
        ConfirmBuildCanvas.transform.position = Vector3.zero;
        ConfirmBuildCanvas.SetActive(false);

        // The defense population is hidden.
        HeaderManager.instance.HideDefensePopulation();

        // Returns to View.
        setMode(Mode.View);
    }

    /// <summary>
    /// Removes the unconfirmed building and its id-list entries, re-links the roads, and returns to
    /// View.
    /// </summary>
    public void OnCancelNewBuilding()
    {
        // The canvas is detached, reset and hidden.
        ConfirmBuildCanvas.transform.SetParent(null);
        ConfirmBuildCanvas.transform.position = Vector3.zero;
        ConfirmBuildCanvas.SetActive(false);

        // The selection is cleared first.
        deSelectMovingObject();
        HeaderManager.instance.HideDefensePopulation();

        // The key 0 building is destroyed and removed.
        if (StaticData.MyCastleBuildings.ContainsKey(0))
        {
            Destroy(StaticData.MyCastleBuildings[0].BuildingOnScreenScript.gameObject);
            StaticData.MyCastleBuildings.Remove(0);
        }

        // 0 is removed from the wall list.
        if (StaticData.WallBuildingDbIds.Contains(0))
        {
            StaticData.WallBuildingDbIds.Remove(0);
        }

        // Roads are re-linked after their 0 entry goes.
        if (StaticData.RoadBuildingDbIds.Contains(0))
        {
            StaticData.RoadBuildingDbIds.Remove(0);
            PopulateAllRoads();
        }

        // Returns to View.
        setMode(Mode.View);
    }

    /// <summary>
    /// On success it replaces the key 0 building with the real one from the reply, starting a
    /// scaffold for regular buildings, and for roads and walls it starts placing the next piece.
    /// </summary>
    public void OnBuildingBuyRequestDone(string response)
    {
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;

        // On error the key 0 building is destroyed and the player returns to View.
        if (data.ContainsKey("error"))
        {
            Debug.Log(data["error"].ToString()); 
            GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
            // The selection is cleared before the building is destroyed.
            deSelectMovingObject();
            //Remove new building since there was error of purchasing it
            if (StaticData.MyCastleBuildings.ContainsKey(0))
            {
                Destroy(StaticData.MyCastleBuildings[0].BuildingOnScreenScript.gameObject);
                StaticData.MyCastleBuildings.Remove(0);
            }

            // Returns to View.
            setMode(Mode.View);
            return;
        }

        // On success the key 0 building is also removed; its replacement comes from the reply.
        if (StaticData.MyCastleBuildings.ContainsKey(0))
        {
            Destroy(StaticData.MyCastleBuildings[0].BuildingOnScreenScript.gameObject);
            StaticData.MyCastleBuildings.Remove(0);
        }

        // 0 is removed from the wall list.
        if (StaticData.WallBuildingDbIds.Contains(0))
        {
            StaticData.WallBuildingDbIds.Remove(0);
        }

        // 0 is removed from the road list.
        if (StaticData.RoadBuildingDbIds.Contains(0))
        {
            StaticData.RoadBuildingDbIds.Remove(0);
        }

        //Instantiate new building on a grid with its database parameters, due to new building remains on scaffold for some time
        int iRoadBuildingToConnect = 0;
        // The values below stay 0, zero or null when the reply contains no new building.
        int iWallBuildingToConnect = 0;
        Vector2 vBuildPosition = Vector2.zero;
        int newBuildingDbId = 0;
        BuildingOnScreen newBuildingOnScreenScript = null;


        // The new building is the reply entry whose id is not yet in MyCastleBuildings; this has
        // to run before ParseJsonData adds it.
        if (data.ContainsKey("castle_buildings"))
        {

            // The list of castle buildings from the reply.
            List<object> list = data ["castle_buildings"] as List<object>;
            foreach (object obj in list)
            {
				Dictionary<string, object> item = obj as Dictionary<string, object>;

				// The id of each entry.
				int id = int.Parse(item ["id"].ToString());
                // Only ids not yet known are treated as new.
                if (!StaticData.MyCastleBuildings.ContainsKey(id))
                {
                    //created building was not in layered, so lets build a new one
                    newBuildingDbId = id;

                    //Do some things before spawn
                    int iBuildingID = int.Parse(item ["building_id"].ToString());
                    // Roads and walls only note their type and position here; they get no
                    // scaffold.
                    if (StaticData.BuildingsInfo[iBuildingID].type == "Road")
                    {
                        // The road type is noted.
                        iRoadBuildingToConnect = iBuildingID;
                        // The road's tile is noted.
                        vBuildPosition = new Vector2(int.Parse(item ["x"].ToString()),int.Parse(item ["y"].ToString()) );

                        //No further instantiation is needed because roads are in buildings dictionary after ParseJsonData()
                        
                    }
                    else if (StaticData.BuildingsInfo[iBuildingID].name.ToLower() == "defense_1")
                    {
                        // Walls are noted the same way.
                        iWallBuildingToConnect = iBuildingID;
                        vBuildPosition = new Vector2(int.Parse(item ["x"].ToString()), int.Parse(item ["y"].ToString()));

                        //No further instantiation is needed because walls are in buildings dictionary after ParseJsonData()                       
                    }
                    else
                    {
                        //Create scaffold for regular building
                        GameObject go = Instantiate((GameObject)Resources.Load("Buildings/" + StaticData.Scaffold(StaticData.BuildingsInfo[iBuildingID].width, StaticData.BuildingsInfo[iBuildingID].height)));
                        
                        // The scaffold is placed at the origin plus the offsets.
                        Vector2 v = new Vector2();
                        v.x = int.Parse(item ["x"].ToString()) + StaticData.BuildingsInfo[iBuildingID].offset_x;
                        v.y = int.Parse(item ["y"].ToString()) + StaticData.BuildingsInfo[iBuildingID].offset_y;

                        go.transform.SetParent(MyCastle.transform);
                        go.transform.position = Isometric.IsoToScreen(v, true, false);

                        //Define time for this buiding
                        Timer t = go.AddComponent<Timer>();
                        // Seconds until action_end plus one; for example, 1000 minus 940 plus 1
                        // gives 61.
                        t.CountDown = int.Parse(item ["action_end"].ToString()) - ServerTime.GetTime() + 1;
                        t.DestoryTheGameObject = true;
                        t.Callback = OnScaffoldTimerDone;
                        // The raw id object is stored; OnScaffoldTimerDone parses it through
                        // ToString.
                        t.CallbackParam = item ["id"];

                        //Define this gameobject as on screen building
                        newBuildingOnScreenScript = (BuildingOnScreen)go.AddComponent(typeof(BuildingOnScreen));
                        // The scaffold's script takes the new database id.
                        newBuildingOnScreenScript.db_id = id;
                        newBuildingOnScreenScript.building_id = iBuildingID;

                        // The price rises from "Overlay" when there is one, otherwise from the
                        // scaffold itself.
                        Transform overlay = go.transform.FindChild("Overlay");
                        if (overlay == null)
                            overlay = go.transform;


                        // The price is shown in red with a minus sign.
                        SpawnFadeoutNumber(overlay.position, StaticData.BuildingsInfo[iBuildingID].price, true);

                        //Play sound of building the construction site
                        if (BuildingsSounds.instance != null)
                            BuildingsSounds.instance.Play(BuildingsSounds.instance.Scaffold);
                    }

                
                }
            }
        }

        // The selection is cleared after the loop.
        deSelectMovingObject();

        // The data is applied before the script is reattached below.
        StaticData.ParseJsonData(data);
        HeaderManager.instance.Populate();


        //Now add new building to castle buildings - in last step because in ParseJsonData() all castle buildings are erased and refreshed new from server
        if (newBuildingOnScreenScript != null)
        {
            // The new record gets the scaffold's script.
            StaticData.MyCastleBuildings[newBuildingDbId].BuildingOnScreenScript = newBuildingOnScreenScript;
        }


        //In the tutorial the new building is finished right away
        if (StaticData.MyCastle.tutorial_step > 0)
        {
            // The tutorial finishes the new building right away through the finish-now path.
            LastTappedBuilding = newBuildingOnScreenScript;
            // LastTappedBuilding is set first, because OnFinishNowBuildingClick uses it.
            OnFinishNowBuildingClick();
            Tutorial.instance.OnBuildBuildingDone();
        }

        // A new road or wall starts placing another piece one step further in the same direction.
        if (iRoadBuildingToConnect > 0 || iWallBuildingToConnect > 0)
        {
            // Defaults to the new piece's own tile.
            Vector2 v = vBuildPosition;
            // The previous piece is the second-to-last id in the list.
            if (iRoadBuildingToConnect > 0 && StaticData.RoadBuildingDbIds.Count > 1)
            {
                // Count minus 2 is the second-to-last index.
                int prevDbId = StaticData.RoadBuildingDbIds.Count - 2;
                if(prevDbId < 0)
                    prevDbId = 0;
                
                // The previous piece's position.
                int prevX = StaticData.MyCastleBuildings[StaticData.RoadBuildingDbIds[prevDbId]].x;
                int prevY = StaticData.MyCastleBuildings[StaticData.RoadBuildingDbIds[prevDbId]].y;
                // Each axis steps one tile away from the previous piece, and stays put if equal,
                // clamped to the grid; for example, a previous piece at (5,5) and a new one at
                // (6,5) give (7,5).
                v.x = Mathf.Clamp(prevX > vBuildPosition.x ? vBuildPosition.x - 1 : prevX < vBuildPosition.x ? vBuildPosition.x + 1 : vBuildPosition.x, 0, Isometric.GridWidth);
                v.y = Mathf.Clamp(prevY > vBuildPosition.y ? vBuildPosition.y - 1 : prevY < vBuildPosition.y ? vBuildPosition.y + 1 : vBuildPosition.y, 0, Isometric.GridHeight);
            }
            else if (iWallBuildingToConnect > 0 && StaticData.WallBuildingDbIds.Count > 1)
            {
                // Walls use the same step with the wall list.
                int prevDbId = StaticData.WallBuildingDbIds.Count - 2;
                if(prevDbId < 0)
                    prevDbId = 0;

                int prevX = StaticData.MyCastleBuildings[StaticData.WallBuildingDbIds[prevDbId]].x;
                int prevY = StaticData.MyCastleBuildings[StaticData.WallBuildingDbIds[prevDbId]].y;
                // The same stepping and clamping as roads.
                v.x = Mathf.Clamp(prevX > vBuildPosition.x ? vBuildPosition.x - 1 : prevX < vBuildPosition.x ? vBuildPosition.x + 1 : vBuildPosition.x, 0, Isometric.GridWidth);
                v.y = Mathf.Clamp(prevY > vBuildPosition.y ? vBuildPosition.y - 1 : prevY < vBuildPosition.y ? vBuildPosition.y + 1 : vBuildPosition.y, 0, Isometric.GridHeight);
            }
            // The nearest free spot to the target, with the flag set for walls.
            v = Isometric.FindNearestSpace(v, iWallBuildingToConnect > 0);

            //Wanting to build a road show all roads and build connections between them
            StaticData.MyCastleBuildings[newBuildingDbId].status = 2;
            // Marked finished and spawned at once, so the new piece is drawn and linked.
            OnScaffoldTimerDone(newBuildingDbId);
            // The next piece goes at v without zooming out.
            NewBuildingPlace(iRoadBuildingToConnect > 0 ? iRoadBuildingToConnect : iWallBuildingToConnect, v, false);
        }
    }

    /// <summary>
    /// Runs when a scaffold Timer ends or a finish is forced: it spawns the finished building from
    /// StaticData and links it when it is a wall or road.
    /// </summary>
    void OnScaffoldTimerDone(object CallbackParam)
    {
        // The id arrives as int or JSON object, so it is parsed from its text.
        int iDatabaseId = int.Parse(CallbackParam.ToString());
        // The building's own prefab replaces the scaffold.
        GameObject go = Instantiate((GameObject)Resources.Load("Buildings/" + StaticData.BuildingsInfo[StaticData.MyCastleBuildings[iDatabaseId].building_id].name));
        Vector2 v = new Vector2();
        v.x = StaticData.MyCastleBuildings[iDatabaseId].x + StaticData.BuildingsInfo[StaticData.MyCastleBuildings[iDatabaseId].building_id].offset_x;
        v.y = StaticData.MyCastleBuildings[iDatabaseId].y + StaticData.BuildingsInfo[StaticData.MyCastleBuildings[iDatabaseId].building_id].offset_y;
        go.transform.SetParent(MyCastle.transform);
        go.transform.position = Isometric.IsoToScreen(v, true, false);
        // The record gets the new on-screen script.
        StaticData.MyCastleBuildings[iDatabaseId].BuildingOnScreenScript = (BuildingOnScreen)go.AddComponent(typeof(BuildingOnScreen));
        StaticData.MyCastleBuildings[iDatabaseId].BuildingOnScreenScript.db_id = iDatabaseId;
        StaticData.MyCastleBuildings[iDatabaseId].BuildingOnScreenScript.building_id = StaticData.MyCastleBuildings[iDatabaseId].building_id;
        // The building's stats are updated.
        StaticData.MyCastleBuildings[iDatabaseId].BuildingOnScreenScript.UpdateMyStats();

        // A wall or road joins its list, once, and then every piece is re-linked.
        if (StaticData.BuildingsInfo[StaticData.MyCastleBuildings[iDatabaseId].building_id].name == "defense_1")
        {
            // The wall id is added only when missing.
            if (!StaticData.WallBuildingDbIds.Contains(iDatabaseId))
            {
                StaticData.WallBuildingDbIds.Add(iDatabaseId);
            }
            
            // Every wall piece is repopulated.
            foreach (int DbId in StaticData.WallBuildingDbIds) {
                StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.PopulateWall(-1, -1);
            }
        }
        else if (StaticData.BuildingsInfo[StaticData.MyCastleBuildings[iDatabaseId].building_id].type == "Road")
        {
            // The road id is added only when missing.
            if (!StaticData.RoadBuildingDbIds.Contains(iDatabaseId))
            {
                StaticData.RoadBuildingDbIds.Add(iDatabaseId);
            }

            // Every road is repopulated.
            foreach (int DbId in StaticData.RoadBuildingDbIds) {
                StaticData.MyCastleBuildings[DbId].BuildingOnScreenScript.PopulateRoad(-1, -1);
            }
        }
    }

    /// <summary>
    /// Parses the collected buildings payload
    /// </summary>
    /// <param name="data">Data.</param>
    public void ParseCollected(object data) {
        // For each reward entry whose building is on screen, shows the reward as floating numbers;
        // unknown or undrawn buildings are skipped.
        List<object> collected = data as List<object>;

        foreach (object enry in collected)
        {
            Dictionary<string, object> item = enry as Dictionary<string, object>;
            
            int iCastleBuildingId = int.Parse(item["castle_building_id"].ToString());
            
            // The building must be known and on screen.
            if (StaticData.MyCastleBuildings.ContainsKey(iCastleBuildingId) && StaticData.MyCastleBuildings[iCastleBuildingId].BuildingOnScreenScript != null)
            {
                Transform overlay = StaticData.MyCastleBuildings[iCastleBuildingId].BuildingOnScreenScript.transform.FindChild("Overlay");
                if (overlay == null)
                    overlay = StaticData.MyCastleBuildings[iCastleBuildingId].BuildingOnScreenScript.transform;


                // Parses the reward.
                GameResources res = StaticData.parseAsGameResource(item["reward"]);
                
                SpawnFadeoutNumber(overlay.position, res);
                
            }
        }
    }

    /// <summary>
    /// Spawns the fadeout number when claiming rewards from buildings in GameResources format
    /// </summary>
    /// <param name="position">Position.</param>
    /// <param name="res">Res.</param>
    public void SpawnFadeoutNumber(Vector3 position, GameResources res, bool negativeSign = false) {
        // Shows each non-zero resource as its own number, stacked one unit higher each time, in
        // the order workers, wealth, culture, goods; for example, 5 workers and 20 wealth put
        // wealth 1 unit above workers.
        Vector3 spawn = new Vector3(0f, 0f, 0f);

        string num = string.Empty;
        // Only positive amounts are shown.
        if (res.Workers > 0)
        {
            num = StaticData.NumberFormat(res.Workers, true);
            if (negativeSign)
            {
                num = "<color=\"#ff0000\">-" + num + "</color>";
            }
            // negativeSign draws the text in red with a minus sign and stops the sparkles.
            SpawnFadeoutNumber(position + spawn, num, "workers", negativeSign);
            // The next number goes 1 unit higher.
            spawn += new Vector3(0f, 1f, 0f);
        }
        
        if (res.Wealth > 0)
        {
            num = StaticData.NumberFormat(res.Wealth, true);
            if (negativeSign)
            {
                num = "<color=\"#ff0000\">-" + num + "</color>";
            }
            SpawnFadeoutNumber(position + spawn, num, "wealth", negativeSign);
            spawn += new Vector3(0f, 1f, 0f);
        }
        
        if (res.Culture > 0)
        {
            num = StaticData.NumberFormat(res.Culture, true);
            if (negativeSign)
            {
                num = "<color=\"#ff0000\">-" + num + "</color>";
			}
            SpawnFadeoutNumber(position + spawn, num, "culture", negativeSign);
            spawn += new Vector3(0f, 1f, 0f);
        }
        
        // A null or empty goods table shows nothing.
        if (res.Goods != null && res.Goods.Count > 0)
        {
            foreach (int id in res.Goods.Keys)
            {
                num = StaticData.NumberFormat(res.Goods[id], true);
                if (negativeSign)
                {
					num ="<color=\"#ff0000\">-" + num + "</color>";
				}
                // Each good uses its name as the icon.
                SpawnFadeoutNumber(position + spawn, num, StaticData.AllGoods[id].name, negativeSign);
                spawn += new Vector3(0f, 1f, 0f);
            }
        }
    }

    public void SpawnFadeoutNumber(Vector3 position, string text, string icon, bool negativeSign = false)
    {
		// Runs as a coroutine, so the number appears at the end of the frame.
		StartCoroutine(SpawnFadeoutNumberThreaded(position, text, icon, negativeSign));
    }

	private IEnumerator SpawnFadeoutNumberThreaded(Vector3 position, string text, string icon, bool negativeSign)
	{
		// Waits until the end of the frame before spawning.
		yield return new WaitForEndOfFrame();

		GameObject go = Instantiate(FadingNumbers);
		go.transform.position = position;

		// An empty icon shows text only.
		if (icon == string.Empty)
		{
			// Text-only number.
			go.GetComponent<FadeOutResources>().PopulateTextOnly(text);
		}
		else
		{
			go.GetComponent<FadeOutResources>().PopulateTextImage(text, icon);

			// produce sparkles if it's a positive number
			if (!negativeSign)
			{
                // Sparkles appear only for positive numbers with an icon, 1.5 units below the
                // number.
                GameObject particles = Instantiate(ResourceParticles);
				particles.transform.position = new Vector3(position.x, position.y - 1.5f, position.z);

				// The particle manager.
				ParticlesManager manager = particles.GetComponent<ParticlesManager>();

				// particle material needs to be set for each instance as these are unique materials
				manager.particleMaterial = Instantiate(manager.particleMaterial);

				// load icon into particle material
				manager.materialImage = StaticData.getIcon(icon);

				// If the text does not parse as an int, value stays 0 and the smallest burst is
				// used.
				int value = 0;
				// The parse result is not checked.
				int.TryParse(text, out value);

				// Up to 3 gives Burst(1,2).
				if (value <= 3)
				{
					manager.Burst(1, 2);
				} else if (value <= 10)
				{
					// 4 to 10 gives Burst(2,8), for example "7".
					manager.Burst(2, 8);
				} else
				{
					// Above 10 gives Burst(3,21).
					manager.Burst(3, 21);
				}
			}
		}
	}

	/// <summary>
	/// Adds new unit on a screen and places it on a coords
	/// </summary>
	/// <param name="CastleUnitId">Castle unit identifier.</param>
	/// <param name="Side">Offense Side</param>
	public void NewOffenseUnitPlace(int CastleUnitId, OffenseSide Side)
	{
		// Places a castle unit on the offense grid at the first free space, spawns it and sends
		// the place request.
		CastleUnit cu = StaticData.MyCastleUnits[CastleUnitId];
		Unit u = StaticData.Units[cu.unit_id];

		// The last flag is true during the tutorial.
		Vector2 position = Isometric.FindFreeSpace(u.width, u.height, false, true, (StaticData.MyCastle.tutorial_step > 0));
		// No free space shows an error and plays the limit sound.
		if (position.x < 0 || position.y < 0)
		{
			GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("build_notenoughspace"));
            
			if (UnitsSounds.instance != null)
				UnitsSounds.instance.Play(UnitsSounds.instance.MaxLimit);

			return;
		}

        // The offense container is shown.
        MyOffense.SetActive(true);

        // The offense grid origin.
        Vector2 gridOffset = GridManager.instance.GetOffensePosition();

		// The record takes the relative origin and the "offense" place.
		cu.x = (int)position.x;
		cu.y = (int)position.y;
		cu.place = "offense";

		GameObject newUnit = Instantiate((GameObject)Resources.Load("Units/" + u.name));
		position.x += u.offset_x;
		position.y += u.offset_y;
        newUnit.transform.SetParent(MyOffense.transform);
        // Drawn with the grid's y added.
        newUnit.transform.position = Isometric.IsoToScreen(position + new Vector2 (0, gridOffset.y), true, false);
        cu.UnitOnScreenScript = newUnit.AddComponent<UnitOnScreen>();
		cu.UnitOnScreenScript.db_id = CastleUnitId;
		cu.UnitOnScreenScript.unit_id = StaticData.MyCastleUnits[CastleUnitId].unit_id;
		cu.UnitOnScreenScript.isOffense = true;
        // Faces back-left.
        cu.UnitOnScreenScript.SetSide(UnitSide.BackLeft);

        //instantiate an effect
        AddUnitEffect("UnitRecallSmoke", newUnit.transform.position);

		// Mode comes before selection, because setMode clears the selection on a change.
		setMode(Mode.MoveOffense);
		// Selected as a unit.
		setMovingObject(newUnit, false);
        // OnUnitPlaced reads MovingObject, so it must run after setMovingObject.
        OnUnitPlaced();

		BottomButtonsManager.instance.ShowUnitsMenu(CastleUnitId, false);

        // The tutorial zooms to 5, otherwise the default zoom.
        if (StaticData.MyCastle.tutorial_step > 0)
        {
            CameraScript.instance.MoveCamera(new Vector3(MovingObject.movingObject.transform.position.x, MovingObject.movingObject.transform.position.y, -10), 5);
        }
        else
        {
            CameraScript.instance.MoveCamera(new Vector3(MovingObject.movingObject.transform.position.x, MovingObject.movingObject.transform.position.y, -10), CameraScript.instance.defaultZoom);
        }
	}
    
	/// <summary>
	/// Adds new unit on a screen and places it on a coords
	/// </summary>
	/// <param name="CastleUnitId">Castle unit identifier.</param>
	public void NewDefenseUnitPlace(int CastleUnitId)
	{
		CastleUnit cu = StaticData.MyCastleUnits[CastleUnitId];
		Unit u = StaticData.Units[cu.unit_id];

		// Places a defense unit at the first free space, like the offense version but without grid
		// offsets.
		Vector2 position = Isometric.FindFreeSpace(u.width, u.height, true, false, false);
		if (position.x < 0 || position.y < 0)
		{
			GuiManager.gui.ShowErrorDialogWindow(Translations.Translate("build_notenoughspace"));

			if (UnitsSounds.instance != null)
				UnitsSounds.instance.Play(UnitsSounds.instance.MaxLimit);

			return;
		}

		cu.x = (int)position.x;
		cu.y = (int)position.y;
		cu.place = "defense";

		GameObject newUnit = Instantiate((GameObject)Resources.Load("Units/" + u.name));
		position.x += u.offset_x;
		position.y += u.offset_y;
		newUnit.transform.SetParent(MyCastle.transform);
		// Placed without any grid offset.
		newUnit.transform.position = Isometric.IsoToScreen(position, true, false);
		cu.UnitOnScreenScript = newUnit.AddComponent<UnitOnScreen>();
		cu.UnitOnScreenScript.db_id = CastleUnitId;
		cu.UnitOnScreenScript.unit_id = StaticData.MyCastleUnits[CastleUnitId].unit_id;
		cu.UnitOnScreenScript.isOffense = false;
		cu.UnitOnScreenScript.SetSide(UnitSide.FrontLeft);

        //instantiate an effect
        AddUnitEffect("UnitRecallSmoke", newUnit.transform.position);

		// Mode comes before selection.
		setMode(Mode.MoveDefense);
		setMovingObject(newUnit, false);
        OnUnitPlaced();

		BottomButtonsManager.instance.ShowUnitsMenu(CastleUnitId, false);
        
        CameraScript.instance.MoveCamera(new Vector3(MovingObject.movingObject.transform.position.x, MovingObject.movingObject.transform.position.y, -10), CameraScript.instance.defaultZoom);
	}

    /// <summary>
    /// Sends the place request for the selected unit, with its side and origin tile.
    /// </summary>
    public void OnUnitPlaced() {
        // play sounds for selecting a unit
        if (MovingObject.unitOnScreenScript != null && MovingObject.unitOnScreenScript.unitScript != null && UnitsSounds.instance != null)
            UnitsSounds.instance.PlayUnitSound(ref MovingObject.unitOnScreenScript.unitScript.AudioMove);

        // "place" is "offense" or "defense".
        Dictionary<string, string> p = new Dictionary<string, string>();
        p.Add("place", MovingObject.unitOnScreenScript.isOffense ? "offense" : "defense");
        
        // The origin is the current tile minus the unit's offsets.
        int x = (int)MovingObject.currentISO.x - StaticData.Units[MovingObject.unitOnScreenScript.unit_id].offset_x;
        int y = (int)MovingObject.currentISO.y - StaticData.Units[MovingObject.unitOnScreenScript.unit_id].offset_y;
        p.Add("x",  x.ToString());
        p.Add("y",  y.ToString());
        
        // The reply is handled by OnUnitPlaceRequestDone.
        ApiService.instance.Call("castle_units/place/" + MovingObject.unitOnScreenScript.db_id + ".json", p, OnUnitPlaceRequestDone);
    }

	/// <summary>
	/// Recall unit back to the barracks
	/// </summary>
	/// <param name="unitDbId">Unit db identifier.</param>
	public void RecallUnit(int unitDbId)
	{
        // Unknown ids return without doing anything.
        if (!StaticData.MyCastleUnits.ContainsKey(unitDbId))
            return;
		
		// Sends "place" "none" with x and y 0.
		Dictionary<string, string> p = new Dictionary<string, string>();
		p.Add("place", "none");
		p.Add("x", "0");
		p.Add("y", "0");
		ApiService.instance.Call("castle_units/place/" + unitDbId + ".json", p, OnUnitPlaceRequestDone);

        if (UnitsSounds.instance != null)
            UnitsSounds.instance.Play(UnitsSounds.instance.MilitaryTap);
		
		// The selection is cleared first.
		deSelectMovingObject();

        // The smoke effect plays and the unit is destroyed when it is on screen.
        if (StaticData.MyCastleUnits[unitDbId].UnitOnScreenScript != null)
        {
            AddUnitEffect("UnitRecallSmoke", StaticData.MyCastleUnits[unitDbId].UnitOnScreenScript.transform.position);

            Destroy(StaticData.MyCastleUnits[unitDbId].UnitOnScreenScript.gameObject);
        }
		BottomButtonsManager.instance.HideAll();
	}
    
    /// <summary>
    /// Loads an effect from Units/Effects by name.
    /// </summary>
    public void AddUnitEffect(string effectName, Vector3 position)
    {
        GameObject newEffect = Instantiate((GameObject)Resources.Load("Units/Effects/" + effectName));
        // z minus 10 draws the effect in front.
        position.z -= 10;
        newEffect.transform.position = position;
        
        // Destroyed after 3 seconds.
        Timer timer = newEffect.AddComponent<Timer>();
        timer.CountDown = 3;
        timer.DestoryTheGameObject = true;
    }

	/// <summary>
	/// Updates the heal button/text for healing all units based on the type
	/// </summary>
	/// <param name="type">"offense" or "defense"</param>
	public void UpdateHealAllConfirmWindow(string type)
	{
		// NB: This is counting the number of healing points required.
		// When we click heal all castle_units, server will do as much
		// healing as it can. So this might not be accurate,
		// if we don't have enough healing points
		int totalHealingRequired = 0;
		// Sums healPointsReq of the units whose place matches type.
		foreach (CastleUnit unit in StaticData.MyCastleUnits.Values) {
			if (unit.place == type)
			{	
                totalHealingRequired += unit.healPointsReq;
            }
		}
		// The total is shown as the "healing" cost.
		GuiManager.gui.ConfirmDialogWindow.UpdateCostSubParent("healing", totalHealingRequired);
	}

	/// <summary>
	/// Opens the inventory healing window
	/// </summary>
	/// <param name="callbackWindow">Callback window.</param>
	public void OpenInventoryHealing(int callbackWindow)
	{
		// Sets the healing flag and opens the inventory.
		InventoryWindowScript.isHealingUnits = true;
		GuiManager.gui.ShowInventoryWindow();
	}

	/// <summary>
	/// Heals all units based on the type
	/// </summary>
	/// <param name="type">"offense" or "defense"</param>
	public void HealAllUnits(string type)
	{
		// Heals all units of the type.
		ApiService.instance.Call("castle_units/heal_all/" + type + ".json", null, OnUnitHealRequestDone);
	}
	
	/// <summary>
	/// Heals an individual unit
	/// </summary>
	/// <param name="unitDbId">Unit db identifier.</param>
	public void HealUnit(int unitDbId)
	{
		
		// With healing points above 0 it sends the heal request; otherwise it opens the inventory
		// for healing.
		if (StaticData.MyCastle.healing_points > 0) {
			if (UnitsSounds.instance != null)
				UnitsSounds.instance.Play(UnitsSounds.instance.MilitaryTap);
			Dictionary<string, string> p = new Dictionary<string, string>();
			ApiService.instance.Call("castle_units/heal/" + unitDbId + ".json", p, OnUnitHealRequestDone);
		} else {
			// Sets the healing flag and opens the inventory.
			InventoryWindowScript.isHealingUnits = true;
			GuiManager.gui.ShowInventoryWindow();
		}
		
	}

    /// <summary>
    /// Changes the position of all OffenseUnits on the screen to what their new position is.
    /// </summary>
    public void RepositionOffense()
    {
        // Redraws each offense unit at its stored tile plus the grid's y, for example after the
        // grid moves in OnNeighborInfoReceived.
        Vector2 offsetPos = GridManager.instance.GetOffensePosition();

        // Every castle unit is checked.
        foreach (int DbId in StaticData.MyCastleUnits.Keys)
        {
            if (StaticData.MyCastleUnits[DbId].place == "offense")
            {
                // The stored tile plus the offsets.
                Vector2 offensePosition = new Vector2();
                offensePosition.x = StaticData.MyCastleUnits[DbId].x + StaticData.Units[StaticData.MyCastleUnits[DbId].unit_id].offset_x;
                offensePosition.y = StaticData.MyCastleUnits[DbId].y + StaticData.Units[StaticData.MyCastleUnits[DbId].unit_id].offset_y;

                // Only units on screen are moved.
                if (StaticData.MyCastleUnits[DbId].UnitOnScreenScript != null)
                    StaticData.MyCastleUnits[DbId].UnitOnScreenScript.transform.position = Isometric.IsoToScreen(offensePosition + new Vector2(0, offsetPos.y), true, false);
            }
        }
    }

	/// <summary>
	/// Called when unit heal request is done.
	/// </summary>
	/// <param name="response">Response.</param>
	public void OnUnitHealRequestDone(string response)
	{
		Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		
		// On error it shows the message and returns.
		if (data.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
			return;
		}

        // Shows healing numbers for each healed unit on screen.
        if (data.ContainsKey("castle_units"))
        { // iterate all of the castle-units that were healed
	        List<object> castle_units = data["castle_units"] as List<object>;
            foreach(object obj in castle_units)
            {
                Dictionary<string, object> item = obj as Dictionary<string, object>;
                int id = int.Parse(item["id"].ToString());

                // The unit must be known and on screen.
                if (StaticData.MyCastleUnits.ContainsKey(id) && StaticData.MyCastleUnits[id].UnitOnScreenScript != null)
                {
                    CastleUnit unit = StaticData.MyCastleUnits[id];
                    Transform unitTransform = unit.UnitOnScreenScript.transform;
                    
                    
                    // Read before ParseJsonData, so it shows the points needed before the heal.
                    string pointsText = unit.healPointsReq.ToString();
                    Vector3 position = unitTransform.position;
                    // z -90 draws the number in front.
                    position.z = -90;

                    SpawnFadeoutNumber(position, pointsText, "healing");
                }
            }
		
        }

        // The heal button is hidden.
        BottomButtonsManager.instance.HideHeal();

        // The data is applied and the header refreshed.
        StaticData.ParseJsonData(data);
        HeaderManager.instance.Populate();

        // update the text in tactics, social, and camp window
        if (GuiManager.gui.currentWindow != null)
        {
            // Refreshes the open tactics, social or camp window.
            if (GuiManager.gui.currentWindow.GetType() == typeof(TacticsWindow))
            {
                TacticsWindow window = GuiManager.gui.currentWindow as TacticsWindow;
                window.PopulateScreen();
                window.PopulateHeader();
            }
        	else if ( GuiManager.gui.currentWindow.GetType() == typeof(SocialInteractionWindow) )
        	{
                SocialInteractionWindow window = GuiManager.gui.currentWindow as SocialInteractionWindow;
                window.PopulateHeader();
                window.PopulateFooter();
        	}
            else if (GuiManager.gui.currentWindow.GetType() == typeof(CampInteractionWindow) )
            {
                CampInteractionWindow window = GuiManager.gui.currentWindow as CampInteractionWindow;
                window.PopulateScreen();
            }

        }

	}

	/// <summary>
	/// Called when HTTP requestion is done for new unit place
	/// </summary>
	/// <param name="response">Response.</param>
	public void OnUnitPlaceRequestDone(string response)
	{
		// On error it shows the message and undoes the placement, then still applies the data and
		// refreshes windows.
		Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		
		// Error handling does not return.
		if (data.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());

			//Revert the moving object back to its position if request fails
			if(MovingObject != null)
			{				
				// A unit still on its start tile is taken as newly placed: its place becomes
				// "none" and it is destroyed; otherwise it returns to its start.
				if (MovingObject.startISO == (MovingObject.currentISO - new Vector2(MovingObject.offset_x, MovingObject.offset_y))){
					// The place is reset to "none".
					StaticData.MyCastleUnits[MovingObject.ObjectDBId].place = "none";
					Destroy(MovingObject.movingObject);
					deSelectMovingObject();
				}
				else {
					// The unit is put back on its start tile.
					MovingObject.movingObject.transform.position = Isometric.IsoToScreen(new Vector2(MovingObject.startISO.x + MovingObject.offset_x, MovingObject.startISO.y + MovingObject.offset_y), false, false);
					MovingObject.padObject.SetActive(false);
				}
				// Forgotten in both cases.
				MovingObject = null;
			}
		}

		// Runs after errors too.
		StaticData.ParseJsonData(data);
		
		HeaderManager.instance.Populate();

        // update the text in tactics, social, and camp window

        if (GuiManager.gui.currentWindow != null)
        {
            // Refreshes the open tactics, social or camp window.
            if (GuiManager.gui.currentWindow.GetType() == typeof(TacticsWindow))
            {
                TacticsWindow window = GuiManager.gui.currentWindow as TacticsWindow;
                window.PopulateScreen();
            }
            else if ( GuiManager.gui.currentWindow.GetType() == typeof(SocialInteractionWindow) )
            {
                SocialInteractionWindow window = GuiManager.gui.currentWindow as SocialInteractionWindow;
                window.PopulateHeader();
                window.PopulateFooter();
            }
            else if (GuiManager.gui.currentWindow.GetType() == typeof(CampInteractionWindow) )
            {
                CampInteractionWindow window = GuiManager.gui.currentWindow as CampInteractionWindow;
                window.PopulateScreen();
            }
        }

        // celebrate the first time they spend points on their castle
        if (StaticData.MyCastle.tutorial_step > 0)
        {
            // The tutorial is told about the unit placement.
            Tutorial.instance.OnUnitPlace();
        }
	}

	/// <summary>
	/// Called when HTTP request for moving unit from defense to offense or from offense to defense is done
	/// </summary>
	/// <param name="response">Response.</param>
	public void OnUnitMoveRequestDone(string response)
	{
		// On error it cancels the queue, shows the message and reverts.
		Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		
		if (data.ContainsKey("error"))
		{
			// Later queued moves are dropped too.
			ApiService.instance.QueCancel();
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
			
			//Revert the moving object back to its position if request fails
			if(MovingObject != null)
			{
				// startISO was already set to the failed target in OnDragEnd.
				MovingObject.movingObject.transform.position = Isometric.IsoToScreen(new Vector2(MovingObject.startISO.x + MovingObject.offset_x, MovingObject.startISO.y + MovingObject.offset_y), false, false);
				MovingObject.padObject.SetActive(false);
				MovingObject = null;
			}
			
			return;
		}
		
		// On success the data is applied.
		StaticData.ParseJsonData(data);
		
		HeaderManager.instance.Populate();

        // celebrate the first time they spend points on their castle
        if (StaticData.MyCastle.tutorial_step > 0)
        {
            Tutorial.instance.OnUnitPlace();
        }
	}
    #region Neighbors

	/// <summary>
	/// Shows player's own playing field (overots Neighbor and Time Machine fields)
	/// </summary>
	public void ShowMyCastle()
	{
		// Sets GameMode directly, so the selection and grids are left as they are; it clears the
		// neighbor and shows MyCastle and TimeMachine.
		GameMode = Mode.View;
		// The neighbor's objects are removed.
		clearTheNeighbor();
		MyOffense.SetActive(false);
		Neighbor.SetActive(false);
		MyCastle.SetActive(true);
		TimeMachine.SetActive(true);
	}

	public void ShowCamp()
	{
		// Resets the neighbor fields, enters Neighbor mode, clears the neighbor, shows only
		// Neighbor, saves the state, then requests the battlefield.
		neighborId = 0;
		neighborCastleId = 0;
		neighborName = string.Empty;
		supportOnTap = false;
		canISupport = false;
		nextSupportAction = 0;
		
		// The mode changes first.
		setMode(Mode.Neighbor);
		clearTheNeighbor();
		Neighbor.SetActive(true);
		MyCastle.SetActive(false);
		TimeMachine.SetActive(false);
		// Saved so GUI windows restore the neighbor view.
		SaveLastState();
        // The neighbor buildings are emptied.
        StaticData.NeighborBuildings = new Dictionary<int, NeighborBuilding>();

        //Get neighbors info
        GuiManager.gui.OpenWindow(11);

		// The SOS flag picks the SOS endpoint.
		if (StaticData.isSOSCampaignAttack) 
		{
			ApiService.instance.Call("campaign/sos/battlefield/" + StaticData.AttackCampaignSubRegion.buyId.ToString() + ".json", null, OnNeighborInfoReceived, false);
		}
		else 
		{
			ApiService.instance.Call("campaign/battlefield/" + StaticData.AttackCampaignSubRegion.buyId.ToString() + ".json", null, OnNeighborInfoReceived, false);
		}
	}

	/// <summary>
	/// Shows some other player's castle
	/// </summary>
	/// <param name="playerId">Player identifier.</param>
	/// <param name="name">Name.</param>
	public void ShowNeighbor(int playerId, string name, int category = -1)
	{
		// Resets the fields for playerId, then does the same container switch as ShowCamp and
		// requests visit.json.
		neighborId = playerId;
		neighborCastleId = 0;
		neighborName = name;
        neighborCategory = category;
        // A new PlayerInfo is created for this visit.
        neighborInfo = new PlayerInfo();
		supportOnTap = false;
		canISupport = false;
        canIAttack = false;
        nextSupportAction = 0;
		
		// The mode changes first.
		setMode(Mode.Neighbor);
		clearTheNeighbor();
		Neighbor.SetActive(true);
		MyCastle.SetActive(false);
		TimeMachine.SetActive(false);
		// Saved so GUI windows restore the neighbor view.
		SaveLastState();
        // The neighbor buildings are emptied.
        StaticData.NeighborBuildings = new Dictionary<int, NeighborBuilding>();
		//Get neighbors info
		ApiService.instance.Call("players/" + neighborId.ToString() + "/visit.json", null, OnNeighborInfoReceived, false);
	}

	/// <summary>
	/// Clears the neighbor's object from village
	/// </summary>
	public void clearTheNeighbor()
	{
		// Children are gathered into a list first and destroyed in a second pass.
		List<GameObject> list = new List<GameObject>();
        foreach (Transform child in Neighbor.transform)
		{
            list.Add(child.gameObject);
		}

		// Each gathered child is destroyed.
		foreach (GameObject go in list)
		{
            Destroy(go);
		}

		list = null;
	}

	/// <summary>
	/// Called when response about some neighbor data is received
	/// </summary>
	/// <param name="response">Response.</param>
	public void OnNeighborInfoReceived(string response)
	{
        // Builds the neighbor view from the reply: flags, castle, buildings, linking, defenders,
        // player info, offense grid position, then window refresh and clouds.
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		if (data.ContainsKey("error"))
		{
			GuiManager.gui.ShowErrorDialogWindow(data["error"].ToString());
			
			//Revert the moving object back to its position if request fails
			if (MovingObject != null)
			{
				MovingObject.movingObject.transform.position = Isometric.IsoToScreen(new Vector2(MovingObject.startISO.x + MovingObject.offset_x, MovingObject.startISO.y + MovingObject.offset_y), false, false);
				MovingObject.padObject.SetActive(false);
				MovingObject = null;
			}
			return;
		}

        // Tracks the largest x+width and y+height seen.
        Vector2 maxXY = Vector2.zero;

		if (data.ContainsKey("player_action"))
		{
			// Sets canISupport.
			canISupport = bool.Parse(data["player_action"].ToString());
		}
		
		if (data.ContainsKey("next_action"))
		{
			// The next support time.
			nextSupportAction = int.Parse(data["next_action"].ToString());
		}

        if (data.ContainsKey("can_attack"))
        {
            canIAttack = bool.Parse(data["can_attack"].ToString());
        }

		if (data.ContainsKey("castle"))
		{
			Dictionary<string, object> castle = data["castle"] as Dictionary<string, object>;
			if (castle.ContainsKey("id"))
			{
				// A bad value leaves 0.
				int.TryParse(castle["id"].ToString(), out neighborCastleId);
			}

			if (castle.ContainsKey("locked_until"))
			{
				// The lock time.
				lockedUntil = int.Parse(castle["locked_until"].ToString());
			}
		}

        //NEIGHBOR BUILDINGS
        StaticData.NeighborBuildings = new Dictionary<int, NeighborBuilding>();
        // Walls and roads are linked after all buildings exist.
        List<int> RoadDbIds = new List<int>();
        List<int> WallDbIds = new List<int>();

        if (data.ContainsKey("castle_buildings"))
        { // castle buildings
            // The buildings list.
            List<object> castle_buildings = data["castle_buildings"] as List<object>;

            foreach (object obj in castle_buildings)
            {
				Dictionary<string, object> item = obj as Dictionary<string, object>;

				// A record for each building.
				NeighborBuilding nb = new NeighborBuilding();
				int iDbId = int.Parse(item["id"].ToString());
                nb.building_id = int.Parse(item["building_id"].ToString());
				
				// Optional fields are set only when present.
				if (item.ContainsKey("status"))
				{
					nb.status = int.Parse(item["status"].ToString());
				}
				if (item.ContainsKey("support_active"))
				{
					nb.support_active = bool.Parse(item["support_active"].ToString());

				}
				if (item.ContainsKey("can_donate"))
				{
					nb.canIDonate = bool.Parse(item["can_donate"].ToString());
				}

				nb.x = int.Parse(item["x"].ToString());
				nb.y = int.Parse(item["y"].ToString());
                // For example, x 20 with width 4 gives 24.
                if (maxXY.x < nb.x + StaticData.BuildingsInfo[nb.building_id].width) maxXY.x = nb.x + StaticData.BuildingsInfo[nb.building_id].width;
                if (maxXY.y < nb.y + StaticData.BuildingsInfo[nb.building_id].height) maxXY.y = nb.y + StaticData.BuildingsInfo[nb.building_id].height;

                // A spawn failure is logged, but the record is still added.
                try {
    				GameObject go = Instantiate((GameObject)Resources.Load("Buildings/" + StaticData.BuildingsInfo[nb.building_id].name));
    				Vector2 v = new Vector2();
    				v.x = nb.x + StaticData.BuildingsInfo[nb.building_id].offset_x;
    				v.y = nb.y + StaticData.BuildingsInfo[nb.building_id].offset_y;
    				go.transform.SetParent(Neighbor.transform);
    				go.transform.position = Isometric.IsoToScreen(v, true, false);
    				nb.NeighborBuildingOnScreenScript = (NeighborBuildingOnScreen)go.AddComponent(typeof(NeighborBuildingOnScreen));
    				nb.NeighborBuildingOnScreenScript.db_id = iDbId;
    				nb.NeighborBuildingOnScreenScript.building_id = nb.building_id;
					// The support flag.
					nb.NeighborBuildingOnScreenScript.player_action = canISupport;
                } catch( System.Exception e) {
                    Debug.Log("Buildings/" + StaticData.BuildingsInfo[nb.building_id].name);
                    Debug.Log(e.Message);
                }

				// Added under its database id.
				StaticData.NeighborBuildings.Add(iDbId, nb);
                // Walls and roads are noted for linking.
                if (StaticData.BuildingsInfo[nb.building_id].name == "defense_1")
                {
                    WallDbIds.Add(iDbId);
                }

                if (StaticData.BuildingsInfo[nb.building_id].type == "Road")
                {
                    RoadDbIds.Add(iDbId);
                }
			}
		}

        // Roads are populated.
        if (RoadDbIds.Count > 0)
        {
            foreach (int Id in RoadDbIds)
            {
                StaticData.NeighborBuildings[Id].NeighborBuildingOnScreenScript.PopulateRoad(-1, -1);
            }
            RoadDbIds = null;
        }
        // Walls are populated.
        if (WallDbIds.Count > 0)
        {
            foreach (int Id in WallDbIds)
            {
                StaticData.NeighborBuildings[Id].NeighborBuildingOnScreenScript.PopulateWall(-1, -1);
            }
            WallDbIds = null;
        }

        //MY UNITS ON NEIGHBOR'S CASTLE
        StaticData.NeighborUnits = new Dictionary<int, NeighborUnit>();
        // Only defenders are drawn; entries without "place" count as defense.
        if (data.ContainsKey("castle_units"))
        { // castle units
            List<object> castle_units = data["castle_units"] as List<object>;
            
            foreach (object obj in castle_units) {
                Dictionary<string, object> item = obj as Dictionary<string, object>;

                NeighborUnit nu = new NeighborUnit();
                // A missing "place" means "defense".
                if (item.ContainsKey("place"))
                {
                    nu.place = item["place"].ToString();
                }
                else {
                    nu.place = "defense";
                }

                // Others are skipped.
                if (nu.place != "defense") { //Only draw the defenders of neighbors, not the offense
                    continue;
                } 
                        
                nu.damage = float.Parse(item["damage"].ToString());
                nu.unit_id = int.Parse(item["unit_id"].ToString());
                nu.db_id = int.Parse(item["id"].ToString());
                nu.x = int.Parse(item["x"].ToString());
                nu.y = int.Parse(item["y"].ToString());
                // The extent is updated from units too.
                if (maxXY.x < nu.x + StaticData.Units[nu.unit_id].width) maxXY.x = nu.x + StaticData.Units[nu.unit_id].width;
                if (maxXY.y < nu.y + StaticData.Units[nu.unit_id].height) maxXY.y = nu.y + StaticData.Units[nu.unit_id].height;
                // Optional building id.
                if (item.ContainsKey("castle_building_id") ) nu.building_db_id = int.Parse(item["castle_building_id"].ToString());

                try {
                    // A spawn failure is logged.
                    GameObject go = Instantiate((GameObject)Resources.Load("Units/" + StaticData.Units[nu.unit_id].name));
                    Vector2 v = new Vector2();
                    v.x = nu.x + StaticData.Units[nu.unit_id].offset_x;
                    v.y = nu.y + StaticData.Units[nu.unit_id].offset_y;
                    go.transform.SetParent(Neighbor.transform);
                    go.transform.position = Isometric.IsoToScreen(v, true, false);
                    nu.NeighborUnitOnScreenScript = go.AddComponent<NeighborUnitOnScreen>();
                    nu.NeighborUnitOnScreenScript.db_id = nu.db_id;
                    nu.NeighborUnitOnScreenScript.unit_id = nu.unit_id;
                    nu.NeighborUnitOnScreenScript.isOffense = false;
                    nu.NeighborUnitOnScreenScript.SetSide(UnitSide.FrontLeft);
                } catch(System.Exception e) {
                    Debug.Log("Units/" + StaticData.Units[nu.unit_id].name);
                    Debug.Log(e.Message);
                }
                // The unit is still added.
                StaticData.NeighborUnits.Add(nu.db_id, nu);
            }
        }

		//MY NEIGHBOR INFO
		if (data.ContainsKey("player")) {
			// Parsed into neighborInfo.
			Dictionary<string, object> item = data["player"] as Dictionary<string, object>;
            StaticData.ParsePlayerInfo( item, neighborInfo );
		}

        // if we have atleast (0,0) then use those above calculations
        //   otherwise use the default that the server gives us
        if(maxXY != Vector2.zero)
        {
            // Adds 3 as margin; for example, 24 becomes 27, and the offense grid is moved there.
            maxXY.x += 3;
            maxXY.y += 3;
            // The grid is moved.
            GridManager.instance.SetOffensePosition(maxXY);
            // Offense units follow the grid.
            RepositionOffense();
        }

        // The sound plays outside the tutorial only.
        if (UnitsSounds.instance != null && StaticData.MyCastle.tutorial_step == 0)
            UnitsSounds.instance.Play(UnitsSounds.instance.BadAct);
        
        // Refreshes the social or camp window.
        if (GuiManager.gui.currentWindow != null &&
        	GuiManager.gui.currentWindow.GetType() == typeof(SocialInteractionWindow) )
        {
        	SocialInteractionWindow window = GuiManager.gui.currentWindow as SocialInteractionWindow;
        	window.PopulateHeader();
        	window.PopulateFooter();
            // The social window runs its good-act action.
            window.OnGoodActClick();
        }
        else if (GuiManager.gui.currentWindow != null &&
                 GuiManager.gui.currentWindow.GetType() == typeof(CampInteractionWindow)) 
        {
            CampInteractionWindow window = GuiManager.gui.currentWindow as CampInteractionWindow;
            window.PopulateWindow();
            window.PopulateScreen();
        }

        // cloud just stopped because it could fade out too quickly
        StartCoroutine(ShowNeighbourAnimation());
    }

    /// <summary>
    /// Hides the clouds after a short wait, then zooms onto the village.
    /// </summary>
    IEnumerator ShowNeighbourAnimation()
    {
        // waiting for fade out of cloud
        yield return new WaitForEndOfFrame();
        // Waits 0.3 seconds.
        yield return new WaitForSeconds(0.3f);

        // The clouds are hidden.
        CloudsManager.Clouds.Hide();
        // Zooms from the default zoom to the minimum zoom over 0.6 seconds.
        CameraScript.instance.ZoomOnPosition(CameraOverVillagePosition(), CameraScript.instance.defaultZoom, CameraScript.instance.minZoom, 0.6f, true);
    }

	/// <summary>
	/// Makes support request for building on neighbor castle
	/// </summary>
	/// <param name="dbId">Db identifier.</param>
	private void SupportNeighborBuilding(int dbId)
	{
		// Drops the request while a support request is waiting.
		if (waitForSupport)
			return;

		// Set before the call.
		waitForSupport = true;
        Dictionary<string, string> p = new Dictionary<string, string>();
		// Sent with empty parameters.
		ApiService.instance.Call("buildings/support/" + dbId + ".json", p, OnSupportNeighbotBuilding, false);
	}
	
	/// <summary>
	/// Called when support response about neighbor building arrives
	/// </summary>
	/// <param name="response">Response.</param>
	private void OnSupportNeighbotBuilding(string response)
	{
		// Cleared before parsing, so an error also allows a retry.
		waitForSupport = false;
		Dictionary<string, object> data = MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		
        if (data.ContainsKey("error"))
        {
            // The error is only logged.
            Debug.Log(data["error"].ToString());
            
			//Revert the moving object back to its position if request fails
			if (MovingObject != null)
			{
				MovingObject.movingObject.transform.position = Isometric.IsoToScreen(new Vector2(MovingObject.startISO.x + MovingObject.offset_x, MovingObject.startISO.y + MovingObject.offset_y), false, false);
				MovingObject.padObject.SetActive(false);
				MovingObject = null;
			}
            return;
        }

        // Stays 0 when "id" is missing.
        int iDbId = 0;
		if (data.ContainsKey("id"))
		{
			iDbId = int.Parse(data["id"].ToString());
		}
		
		// When "support_active" is present it updates the building, hides the icons, and blocks
		// support for 24 hours.
		if (data.ContainsKey("support_active"))
		{
			// The building's support state.
			StaticData.NeighborBuildings[iDbId].support_active = bool.Parse(data["support_active"].ToString());

			// The building icons are hidden.
			if (GuiManager.gui.currentWindow as SocialInteractionWindow != null)
			{
				SocialInteractionWindow window = GuiManager.gui.currentWindow as SocialInteractionWindow;
				window.HideBuildingIcons();
			}
			
			//Update Clean icon 
			StaticData.NeighborBuildings[iDbId].NeighborBuildingOnScreenScript.PopulateCleanIcon();

			//set next support action to 24 hrs from now and set user where they can't support again 
			nextSupportAction = ServerTime.GetTime() + 60*60*24;

			// The neighbor list entry is updated.
			if (StaticData.Neighbors.ContainsKey(neighborId))
			{
				StaticData.Neighbors[neighborId].nextAction = nextSupportAction;
			}
			
			// All buildings are marked unsupportable.
			canISupport = false;
			// Each building's flag is updated.
			foreach (NeighborBuilding nb in StaticData.NeighborBuildings.Values)
			{
				nb.NeighborBuildingOnScreenScript.player_action = canISupport;
			}
		}
		
		if (data.ContainsKey("reward"))
		{
			// The reward.
			Dictionary<string, object> reward =  data ["reward"] as Dictionary<string, object>;
			// Null or empty is skipped.
			if(reward != null && reward.Count > 0)
			{
				// Parsed.
				GameResources res = StaticData.parseAsGameResource(reward);

				// Numbers rise from the building's root.
				Transform overlay = StaticData.NeighborBuildings[iDbId].NeighborBuildingOnScreenScript.transform;
				
				SpawnFadeoutNumber(overlay.position, res);

				//Increase the session wealth if its in allowed boundaries
				if(StaticData.MyCastle.wealth + res.Wealth <= StaticData.MyCastle.storage_wealth)
				{
					// Wealth is added only when it fits storage; otherwise it is not added
					// locally.
					StaticData.MyCastle.wealth += res.Wealth;
				}

				// Workers use the same rule.
				if(StaticData.MyCastle.workers + res.Workers <= StaticData.MyCastle.storage_workers)
				{
					StaticData.MyCastle.workers += res.Workers;
				}

				// With no blueprint a fade text is shown.
				if (res.Blueprints == null && res.RandomBlueprint == 0)
				{
                    Sprite blueprint_icon = StaticData.getIcon("blueprint");

                    // Shown at screen height divided by 2.2.
                    GuiManager.gui.ShowFadeOutImageText(Translations.Translate("social_support_no_blueprint"), blueprint_icon, string.Empty, 2.5f, 2.5f, Screen.height/2.2f);
				}
				else
				{
					Debug.Log("blueprint found");
				}
			}
		}
		
		// The data is applied afterwards.
		StaticData.ParseJsonData(data);
		HeaderManager.instance.Populate();
		
		// The social window is refreshed.
		if (GuiManager.gui.currentWindow != null && GuiManager.gui.currentWindow.GetType() == typeof(SocialInteractionWindow) )
		{
			SocialInteractionWindow window = GuiManager.gui.currentWindow as SocialInteractionWindow;
			window.PopulateHeader();
			window.PopulateFooter();
		}
    }
    #endregion
}
