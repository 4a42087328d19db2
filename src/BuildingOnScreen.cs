/*
 * Shows one castle building on the isometric map and keeps its overlay icon in step with its
 * stored state. db_id indexes StaticData.MyCastleBuildings for position and status, and
 * building_id indexes StaticData.BuildingsInfo for prefab name, offsets and packages, so both must
 * be set before Populate or Start runs. Position comes from tile coordinates plus type offsets
 * passed through Isometric.IsoToScreen, and wall and road drawing go to optional sibling
 * components. The icon is a lazily built background-plus-icon sprite pair that fades in and out
 * through coroutines. During a repair, a countdown in FixedUpdate triggers a server refetch, which
 * updates StaticData, the header and then the icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;


public class BuildingOnScreen : MonoBehaviour
{
    /// <summary>
    /// Key into StaticData.BuildingsInfo, used for the type's offsets, package rewards and unit
    /// data.
    /// </summary>
    public int building_id; //id of the object
    /// <summary>
    /// Key into StaticData.MyCastleBuildings; a negative value makes PopulateIconomicsIcon return
    /// without doing anything.
    /// </summary>
    public int db_id; //DB_ID of the object

    /// <summary>
    /// While true, PopulatePosition leaves the transform where it is instead of snapping it back to
    /// the stored tile.
    /// </summary>
    public bool currently_moving; //if its moving across map

    /// <summary>
    /// Found by child name in Awake; when null, no overlay icon can be placed and
    /// PopulateIconomicsIcon returns early.
    /// </summary>
    public Transform ImageTransform;
    public Transform Animations;

    /// <summary>
    /// The overlay objects are created on the first CreateIcon call and reused afterwards; hiding
    /// deactivates them instead of destroying them.
    /// </summary>
    private GameObject OverlayBackgroundObject;
    private GameObject OverlayIconObject;
    private SpriteRenderer OverlayBackgroundSprite;
    private SpriteRenderer OverlayIconSprite;


    WallOrientation wallScript;
    RoadOrientation roadScript;

    /// <summary>
    /// Seconds left on a repair; only the repair branch of PopulateIconomicsIcon sets it, and
    /// FixedUpdate counts it down to zero.
    /// </summary>
    float inProgress; //if we are constructing, save here how much time is left
    /// <summary>
    /// Handle of the running fade coroutine, kept so a new fade can stop the old one before it
    /// starts.
    /// </summary>
    Coroutine iconAnimation;


    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // FindChild returns null when no child has that name, so both references may be null.
        ImageTransform = transform.FindChild("Image");
        Animations = transform.FindChild("Animation");

        // Either component may be missing; PopulateWall and PopulateRoad then return without
        // drawing.
        wallScript = GetComponent<WallOrientation>();
        roadScript = GetComponent<RoadOrientation>();
    }


    /// <summary>
    /// Start this object.
    /// </summary>
    void Start()
    {
        // Start runs before the first frame update, after the code that created the component has
        // set db_id, so the icon is built from stored state; after UpdateMyAsset this repeats the
        // icon work Populate already did.
        PopulateIconomicsIcon();
    }


    /// <summary>
    /// Updates the building to new one.
    /// </summary>
    /// <param name="newBuildingId">New building's identifier.</param>
    public void UpdateMyAsset(int newBuildingId)
    {
        // The prefab is loaded from Resources/Buildings under the new type's name, so the asset
        // name and the data name must match.
        GameObject g = Instantiate((GameObject)Resources.Load("Buildings/" + StaticData.BuildingsInfo[newBuildingId].name)) as GameObject;

        // Tile position is the stored x,y plus the offset of the type recorded for this db_id; for
        // example x 10 with offset_x 0.5 gives 10.5 before isometric conversion.
        Vector2 localTiledPos = new Vector2();
        localTiledPos.x = (float)StaticData.MyCastleBuildings[db_id].x + (float)StaticData.BuildingsInfo[StaticData.MyCastleBuildings[db_id].building_id].offset_x;
        localTiledPos.y = (float)StaticData.MyCastleBuildings[db_id].y + (float)StaticData.BuildingsInfo[StaticData.MyCastleBuildings[db_id].building_id].offset_y;

        // Sharing the old object's parent keeps the new building in the same container on the map.
        g.transform.SetParent(gameObject.transform.parent);
        g.transform.position = Isometric.IsoToScreen(localTiledPos);

        // Replacing the stored reference makes later lookups through StaticData reach the new
        // object; AddComponent runs the new component's Awake at once, so its child references
        // exist before Populate.
        StaticData.MyCastleBuildings[db_id].BuildingOnScreenScript = g.AddComponent(typeof(BuildingOnScreen)) as BuildingOnScreen;
        StaticData.MyCastleBuildings[db_id].BuildingOnScreenScript.db_id = db_id;
        StaticData.MyCastleBuildings[db_id].BuildingOnScreenScript.building_id = newBuildingId;
        // Populate must come after db_id and building_id are set, because both index StaticData.
        StaticData.MyCastleBuildings[db_id].BuildingOnScreenScript.Populate();

        // Destroy takes effect only at the end of the frame, so deactivating first hides the old
        // building immediately and avoids showing two for a frame.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }


    /// <summary>
    /// Populate this object.
    /// </summary>
    public void Populate()
    {
        PopulateWall();
        PopulateIconomicsIcon();
    }


    /// <summary>
    /// Populates the building's position.
    /// </summary>
    public void PopulatePosition()
    {
        // Returning early here stops a building that is being moved from jumping back to its
        // stored tile.
        if (currently_moving || Village.instance.GameMode == Mode.MoveBuilding)
            return;

        Vector2 localTiledPos = new Vector2();
        localTiledPos.x = (float)StaticData.MyCastleBuildings[db_id].x + (float)StaticData.BuildingsInfo[building_id].offset_x;
        localTiledPos.y = (float)StaticData.MyCastleBuildings[db_id].y + (float)StaticData.BuildingsInfo[building_id].offset_y;

        gameObject.transform.position = Isometric.IsoToScreen(localTiledPos);
    }


    /// <summary>
    /// Populates the wall around the building.
    /// </summary>
    /// <param name="currentX">Current X coordinate. If -1 - not specified. Default is -1.</param>
    /// <param name="currentY">Current Y coordinate. If -1 - not specified. Default is -1.</param>
    public void PopulateWall(int currentX = -1, int currentY = -1)
    {
        // Buildings without a WallOrientation component have no wall to draw.
        if (wallScript == null)
            return;

        // Only the pair -1,-1 falls back to the stored tile; a single -1 with a real value on the
        // other axis is passed on unchanged.
        if (currentX == -1 && currentY == -1)
        {
            currentX = StaticData.MyCastleBuildings[db_id].x;
            currentY = StaticData.MyCastleBuildings[db_id].y;
        }

        wallScript.Populate(db_id, currentX, currentY);
    }


    /// <summary>
    /// Populates the road around the building.
    /// </summary>
    /// <param name="currentX">Current X coordinate. If -1 - not specified. Default is -1.</param>
    /// <param name="currentY">Current Y coordinate. If -1 - not specified. Default is -1.</param>
    public void PopulateRoad(int currentX = -1, int currentY = -1)
    {
        // Buildings without a RoadOrientation component have no road to draw.
        if (roadScript == null)
            return;

        if (currentX == -1 && currentY == -1)
        {
            currentX = StaticData.MyCastleBuildings[db_id].x;
            currentY = StaticData.MyCastleBuildings[db_id].y;
        }

        roadScript.Populate(db_id, currentX, currentY);
    }



    /// <summary>
    /// Populates the iconomics icon.
    /// </summary>
    public void PopulateIconomicsIcon()
    {
        // The overlay is placed relative to the Image child, and db_id must index stored data.
        if (ImageTransform == null || db_id < 0)
            return;

        // The animation is switched off first; only the construction branch (when connected) and
        // the repair branch switch it back on.
        if (Animations != null)
        {
            Animations.gameObject.SetActive(false);
        }

        // In move mode only road connection matters: a missing connection shows the brown warning,
        // and any other state hides the icon.
        if (Village.instance.GameMode == Mode.MoveBuilding)
        {
            if (!StaticData.MyCastleBuildings[db_id].connected) //not connected to the road
            {
                CreateIcon("radial_brown", "not_connected");
            }
            else
            {
                HideIcon();
            }
            return;
        }

        // Branches are tested in order: status, then a collectable package, then connection, then
        // idle production, then repair; the first match decides. Status 0 leaves whatever overlay
        // is currently shown.
        if (StaticData.MyCastleBuildings[db_id].status == 0) //if we are not displaying incominc object some other icon
        {

        }
        //Under construction
        else if (StaticData.MyCastleBuildings[db_id].status == 1)
        {
            if (Animations != null)
            {
                Animations.gameObject.SetActive(StaticData.MyCastleBuildings[db_id].connected);
            }

            // The Timer is optional; construction still sets the icon without it.
            Timer timerScript = GetComponent<Timer>();

            if (!StaticData.MyCastleBuildings[db_id].connected) //not connected to the road
            {
                CreateIcon("radial_brown", "not_connected");

                if (timerScript != null)
                {
                    // Construction is paused while the building has no road connection.
                    timerScript.Pause = true;
                }
            }
            else
            {
                //Removing icon and starting the construction
                HideIcon();
                
                if (timerScript != null)
                {
                    timerScript.Pause = false;
                    // The countdown runs to action_end with one extra second; for example,
                    // action_end 1000 and server time 940 give 61.
                    timerScript.CountDown = StaticData.MyCastleBuildings[db_id].action_end - ServerTime.GetTime() + 1;
                }
            }
        }
        else if (StaticData.MyCastleBuildings[db_id].can_collect && StaticData.MyCastleBuildings[db_id].current_package > 0) //show package icon
        {
            // current_package is a key into this type's package table; a missing or null entry
            // shows nothing and skips the collect button.
            int pack = StaticData.MyCastleBuildings[db_id].current_package;

            if (StaticData.BuildingsInfo[building_id].package.ContainsKey(pack) && StaticData.BuildingsInfo[building_id].package[pack] != null)
            {
                string icon = string.Empty;

                // The icon is chosen in priority order: workers, then wealth, then the first good.
                // With support_active, the workers and wealth icons use their gold variants.
                if (StaticData.BuildingsInfo[building_id].package[pack].reward.Workers > 0)
                {
                    icon = "workers"; //show workers

                    if (StaticData.MyCastleBuildings[db_id].support_active)
                        icon = "workers_gold";
                }
                else if (StaticData.BuildingsInfo[building_id].package[pack].reward.Wealth > 0)
                {
                    icon = "wealth"; //show wealth

                    if (StaticData.MyCastleBuildings[db_id].support_active)
                        icon = "wealth_gold";
                }
                else if (StaticData.BuildingsInfo[building_id].package[pack].reward.Goods != null && StaticData.BuildingsInfo[building_id].package[pack].reward.Goods.Count > 0)
                {
                    // Only the first key that enumeration yields is used, even when the reward
                    // holds several goods.
                    foreach (int goodId in StaticData.BuildingsInfo[building_id].package[pack].reward.Goods.Keys)
                    {
                        icon = StaticData.AllGoods[goodId].name;
                        break; //taking 1st good
                    }
                }
                // If the reward has no workers, wealth or goods, icon stays empty and CreateIcon
                // keeps the previously assigned icon sprite.
                CreateIcon("radial_green", icon);

                BottomButtonsManager.instance.ShowCollect();
            }
        }
        else if (!StaticData.MyCastleBuildings[db_id].connected) //not connected to the road
        {
            CreateIcon("radial_brown", "not_connected");
        }
        else if (StaticData.MyCastleBuildings[db_id].can_produce) //Producing(idle)
        {
            if (Animations != null)
            {
                Animations.gameObject.SetActive(false);
            }

            //if building produce Units - then in the tavern or in the barracks
            if (StaticData.BuildingsInfo[building_id].data.Unit_Id > 0)
            {
                //icon building, military unit in production, check to avoid spamming the barrack spots - more than 3 units
                int totalInBuildings = 0;

                // Counts the units whose building_db_id is this building; for example, with 2
                // units the military icon shows, and with 3 it is hidden.
                foreach (CastleUnit cu in StaticData.MyCastleUnits.Values)
                {
                    if (cu.building_db_id == db_id)
                        totalInBuildings++;
                }

                if (totalInBuildings <= 2) //tavern or barrack queue
                {
                    CreateIcon("radial_brown", "radial_military");
                }
                else //queue is already occupied
                {
                    HideIcon();
                }
            }
            else
            {
                CreateIcon("radial_brown", "radial_idle"); //iddle icon
            }
        }
        //Repairing
        else if (StaticData.MyCastleBuildings[db_id].action_end > ServerTime.GetTime()) //in repair
        {
            if (Animations != null)
            {
                Animations.gameObject.SetActive(true);
            }

            HideIcon();

            // Remaining repair seconds; for example, action_end 1030 at server time 1000 gives 30,
            // and FixedUpdate refetches the building when that reaches zero.
            inProgress = StaticData.MyCastleBuildings[db_id].action_end - ServerTime.GetTime();
        }
        else
        {
            HideIcon();
        }
    }


    /// <summary>
    /// Creates the icon.
    /// </summary>
    /// <param name="background">Background icon.</param>
    /// <param name="resource">Icon.</param>
    private void CreateIcon(string background, string resource)
    {
        //Creating new object with two SpriteRenderer components - one for background, second - for an icon
        if (OverlayBackgroundObject == null)
        {
            // Without a SpriteRenderer on the Image child, no overlay is created and the method
            // returns without drawing.
            SpriteRenderer image = ImageTransform.GetComponent<SpriteRenderer>();

            if (image == null)
                return;

            Rect rect = image.sprite.textureRect;

            OverlayBackgroundObject = new GameObject();
            OverlayBackgroundObject.name = "Overlay";
            OverlayBackgroundObject.layer = LayerMask.NameToLayer("BuildingsOverlay");
            OverlayBackgroundObject.transform.SetParent(transform);
            OverlayBackgroundObject.transform.localScale = Vector3.one;
            // Height is placed from the sprite's pixel height; for example, a 300 px tall sprite
            // gives 300/200 + 0.5 = 2 local units up.
            OverlayBackgroundObject.transform.localPosition = new Vector3(ImageTransform.localPosition.x, rect.height / 200 + 0.5f, 0);
            OverlayBackgroundObject.AddComponent<CircleCollider2D>();
            OverlayBackgroundSprite = OverlayBackgroundObject.AddComponent<SpriteRenderer>();
            // Background at order 0 and icon at order 1 in the same UI sorting layer keep the icon
            // drawn over its background.
            OverlayBackgroundSprite.sortingLayerName = "UI";
            OverlayBackgroundSprite.sortingOrder = 0;
        }
        else
        {
            OverlayBackgroundObject.SetActive(true);
        }

        OverlayBackgroundSprite.sprite = StaticData.getIcon(background);
        
        if (OverlayIconObject == null)
        {
            OverlayIconObject = new GameObject();
            OverlayIconObject.name = "Icon";
            OverlayIconObject.layer = LayerMask.NameToLayer("Buildings");
            // The icon is a child of the background, so deactivating the background in
            // HideOverlayIcon also hides the icon.
            OverlayIconObject.transform.SetParent(OverlayBackgroundObject.transform);
            OverlayIconObject.transform.localScale = Vector3.one;
            OverlayIconObject.transform.localPosition = Vector3.zero;

            OverlayIconSprite = OverlayIconObject.AddComponent<SpriteRenderer>();
            OverlayIconSprite.sortingLayerName = "UI";
            OverlayIconSprite.sortingOrder = 1;
        }

        Vector3 iconScale = Vector3.one;

        // An empty resource keeps the previous icon sprite and scale and only changes the
        // background.
        if (resource != string.Empty)
        {
            OverlayIconSprite.sprite = StaticData.getIcon(resource);

            //make icon smaller
            if (OverlayIconSprite.sprite.textureRect.width > 80)
            {
                iconScale.x = iconScale.x / (OverlayIconSprite.sprite.textureRect.width / 80);
            }
            if (OverlayIconSprite.sprite.textureRect.height > 80)
            {
                iconScale.y = iconScale.y / (OverlayIconSprite.sprite.textureRect.height / 80);
            }

            OverlayIconObject.transform.localScale = iconScale;
        }

        //Creating the "jump" effect of the icon appearing
        if (gameObject.activeInHierarchy)
        {
            if (iconAnimation != null)
            {
                // Stopping a running fade-out here stops it from deactivating the background after
                // this fade-in.
                StopCoroutine(iconAnimation);
            }
            iconAnimation = StartCoroutine(ShowOverlayIcon());
        }
        else //If the object is inactive - show the icon at once
        {
            Color color = new Color(1f, 1f, 1f, 1f);
            OverlayBackgroundSprite.color = color;
            OverlayIconSprite.color = color;
        }
    }


    /// <summary>
    /// Shows the overlay icon with a "jump" in.
    /// </summary>
    /// <returns>Coroutine IEnumerator.</returns>
    IEnumerator ShowOverlayIcon()
    {
        // Fades alpha from 0 to 1 over 0.25 s. Lerp clamps its factor, so the last step cannot go
        // past 1.
        float totalTime = 0.25f;
        double currentTime = 0;

        if (OverlayBackgroundSprite == null || OverlayIconSprite == null)
            yield break;

        Color currentColor = new Color(1f, 1f, 1f, 0f);
        OverlayBackgroundSprite.color = currentColor;
        OverlayIconSprite.color = currentColor;

        while (currentTime < totalTime)
        {
            yield return new WaitForEndOfFrame();

            currentTime += Time.deltaTime;

            currentColor.a = Mathf.Lerp(0, 1, (float)currentTime / totalTime);
            OverlayBackgroundSprite.color = currentColor;
            OverlayIconSprite.color = currentColor;
        }

        // Sets full opacity once the loop ends.
        currentColor.a = 1;
        OverlayBackgroundSprite.color = currentColor;
        OverlayIconSprite.color = currentColor;
    }


    /// <summary>
    /// Hides the icon.
    /// </summary>
    public void HideIcon()
    {
        // Fades only when the overlay exists and is currently shown, so repeated hides start no
        // extra coroutines.
        if (OverlayBackgroundObject != null && OverlayBackgroundObject.activeSelf)
        {
            if (gameObject.activeInHierarchy)
            {
                if (iconAnimation != null)
                {
                    StopCoroutine(iconAnimation);
                }
                iconAnimation = StartCoroutine(HideOverlayIcon());
            }
            else
            {
                // On an inactive object the sprites are made transparent directly, and the
                // background object stays active.
                Color color = new Color(1f, 1f, 1f, 0f);
                OverlayBackgroundSprite.color = color;
                OverlayIconSprite.color = color;
            }
        }
    }


    /// <summary>
    /// Hides the overlay icon.
    /// </summary>
    /// <returns>Coroutine IEnumerator.</returns>
    IEnumerator HideOverlayIcon()
    {
        // Fades alpha from 1 to 0 over 0.2 s and then deactivates the background; CreateIcon
        // reactivates it later.
        float totalTime = 0.2f;
        double currentTime = 0;

        if (OverlayBackgroundSprite == null || OverlayIconSprite == null)
            yield break;

        Color currentColor = new Color(1f, 1f, 1f, 1f);
        OverlayBackgroundSprite.color = currentColor;
        OverlayIconSprite.color = currentColor;

        while (currentTime < totalTime)
        {
            yield return new WaitForEndOfFrame();

            currentTime += Time.deltaTime;

            currentColor.a = 1 - Mathf.Lerp(0, 1, (float)currentTime / totalTime);
            OverlayBackgroundSprite.color = currentColor;
            OverlayIconSprite.color = currentColor;
        }

        OverlayBackgroundObject.SetActive(false);
    }


    /// <summary>
    /// Set updates each frame.
    /// </summary>
    void FixedUpdate()
    {
        // Only a repair sets inProgress above zero, so nothing runs here otherwise.
        if (inProgress > 0f) //checking when to finish
        {
            inProgress -= Time.deltaTime;

            if (inProgress <= 0f)
            {
                // Resetting to exactly zero makes the refetch fire once per repair.
                inProgress = 0f;
                UpdateMyStats();
            }
        }
    }


    /// <summary>
    /// Updates object's stats from the server.
    /// </summary>
    public void UpdateMyStats()
    {
        // The response arrives as a string in OnBuildignGETRequestDone, which parses it and
        // refreshes this building.
        ApiService.instance.Call("buildings/get/" + db_id + ".json", null, OnBuildignGETRequestDone);
    }


    /// <summary>
    /// GET request response callback.
    /// </summary>
    /// <param name="response">Response from the server.</param>
    private void OnBuildignGETRequestDone(string response)
    {
        Dictionary<string, object> dict_response = Json.Deserialize(response) as Dictionary<string, object>;

        // An error response shows a dialog and returns before StaticData or the icon changes.
        if (dict_response.ContainsKey("error"))
        {
            GuiManager.gui.ShowErrorDialogWindow(dict_response["error"].ToString());
            return;
        }

        // StaticData is updated first so the header and the icon below read the new values.
        StaticData.ParseJsonData(dict_response, true);

        HeaderManager.instance.Populate(true);

        PopulateIconomicsIcon();
    }


    /// <summary>
    /// Removes myself recursively.
    /// </summary>
    public void RemoveMe()
    {
        try
        {
            // Destroying the GameObject also removes its components; any exception is only logged.
            Destroy(gameObject);
            Destroy(this);
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
        }

    }
}
