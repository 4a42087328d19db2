/*
 * Shows a neighbor's building and its overlay icon. The building's record is read from
 * StaticData.NeighborBuildings by db_id, and its type info from StaticData.BuildingsInfo by
 * building_id. Awake finds the Image and Animation children and the optional wall and road
 * components, and the Populate methods pass the building's grid position on to those components.
 * CreateIcon creates the overlay background and icon objects on first use and reuses them
 * afterwards; HideIcon only deactivates them.
 */
using UnityEngine;

public class NeighborBuildingOnScreen : MonoBehaviour {
    public int building_id;
    public int db_id;
    public bool player_action = false;
    public Transform ImageTransform;
    public Transform Animations;
    private GameObject OverlayBackgroundObject;
    private GameObject OverlayIconObject;

    private SpriteRenderer OverlayBackgroundSprite;
    private SpriteRenderer OverlayIconSprite;

    private WallOrientation wallScript;
    private RoadOrientation roadScript;

    void Awake() {
        // Children are looked up by name. A missing Image stays null, and PopulateCleanIcon then
        // does nothing.
        ImageTransform = transform.FindChild("Image");
        Animations = transform.FindChild("Animation");
        wallScript = GetComponent<WallOrientation>();
        roadScript = GetComponent<RoadOrientation>();
    }

    public void PopulateWall(int currentX = -1, int currentY = -1) {
        if (wallScript == null) {
            return;
        }

        // The pair -1,-1 means use the stored position. If only one coordinate is -1, both values
        // are passed on as given.
        if (currentX == -1 && currentY == -1) {
            currentX = StaticData.NeighborBuildings[db_id].x;
            currentY= StaticData.NeighborBuildings[db_id].y;
        }

        wallScript.Populate(db_id, currentX, currentY, true);
    }

    public void PopulateRoad(int currentX = -1, int currentY = -1) {
        if (roadScript == null) {
            return;
        }
        // Same position rule as PopulateWall.
        if (currentX == -1 && currentY == -1) {
            currentX = StaticData.NeighborBuildings[db_id].x;
            currentY = StaticData.NeighborBuildings[db_id].y;
        }

        roadScript.Populate(db_id, currentX, currentY, true);
    }

    public void PopulateCleanIcon() {
        if (ImageTransform == null) {
            return;
        }

        if (Animations != null) {
            Animations.gameObject.SetActive(true);
        }

        // The icon applies when the status is 2 and the type can be cleaned, or whenever the type
        // can charge. support_active takes precedence and gives a grayscale brown background.
        // Otherwise the blue icon appears only with player_action, and if neither holds the
        // overlay is left as it is.
        if ((StaticData.NeighborBuildings[db_id].status == 2 && StaticData.BuildingsInfo[building_id].can_clean) || StaticData.BuildingsInfo[building_id].can_charge) {
            if (StaticData.NeighborBuildings[db_id].support_active) {
                CreateIcon("radial_brown", "clean");
                GuiManager.gui.SetToGrayscale(OverlayBackgroundObject);
            } else if(player_action){
                CreateIcon("radial_blue", "clean");
            }
        } else {
            HideIcon();
        }
    }

    private void CreateIcon(string background, string resource) {
        if (OverlayBackgroundObject == null) {
            Rect Rect = ImageTransform.GetComponent<SpriteRenderer>().sprite.textureRect;
            OverlayBackgroundObject = new GameObject();
            OverlayBackgroundObject.name = "Overlay";
            OverlayBackgroundObject.layer = LayerMask.NameToLayer("Buildings");
            OverlayBackgroundObject.transform.SetParent(transform);
            OverlayBackgroundObject.transform.localScale = Vector3.one;
            // Places the overlay above the sprite. For example, a 300-pixel-high sprite gives 300
            // / 200 + 0.5 = 2.0.
            OverlayBackgroundObject.transform.localPosition = new Vector3(ImageTransform.localPosition.x, Rect.height / 200f + 0.5f, 0);
            OverlayBackgroundSprite = OverlayBackgroundObject.AddComponent<SpriteRenderer>();
            OverlayBackgroundSprite.sortingLayerName = "UI";
            OverlayBackgroundSprite.sortingOrder = 0;
        } else {
            OverlayBackgroundObject.SetActive(true);
        }

        // The background sprite is replaced on every call, including reuse.
        OverlayBackgroundSprite.sprite = StaticData.getIcon(background);

        if (OverlayIconObject == null) {
            OverlayIconObject = new GameObject();
            OverlayIconObject.name = "Icon";
            OverlayIconObject.layer = LayerMask.NameToLayer("Buildings");
            OverlayIconObject.transform.SetParent(OverlayBackgroundObject.transform);
            OverlayIconObject.transform.localScale = Vector3.one;
            OverlayIconObject.transform.localPosition = Vector3.zero;
            OverlayIconSprite = OverlayIconObject.AddComponent<SpriteRenderer>();
            OverlayIconSprite.sortingLayerName = "UI";
            OverlayIconSprite.sortingOrder = 1;
        }

        Vector3 scale = Vector3.one;
        // An empty resource keeps the previous icon sprite and scale.
        if (resource != string.Empty) {
            OverlayIconSprite.sprite = StaticData.getIcon(resource);
            // Each axis is scaled down separately so it fits 80 pixels. A width of 160 gives x =
            // 0.5, while a height of 60 leaves y at 1, so the aspect ratio can change.
            if (OverlayIconSprite.sprite.textureRect.width > 80) {
                scale.x = scale.x / (OverlayIconSprite.sprite.textureRect.width / 80);
            }
            if (OverlayIconSprite.sprite.textureRect.height > 80) {
                scale.y = scale.y / (OverlayIconSprite.sprite.textureRect.height / 80);
            }
            OverlayIconObject.transform.localScale = scale;
        }
    }

    public void HideIcon() {
        if(OverlayBackgroundObject != null && OverlayBackgroundObject.activeSelf)
            OverlayBackgroundObject.SetActive(false);
    }
}
