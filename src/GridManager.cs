using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The village grid: one pad per iso square of the building, defense and offense areas, green where
/// Isometric finds the square free and red where it is taken, and the expansion tiles for sale.
/// Offense squares are keyed grid-local, the way offense units are stored.
/// </summary>
public class GridManager : MonoBehaviour
{
    public static GridManager instance;

    public static Color greenPadColor = new Color(0f, 1f, 0f, 0.5f);
    public static Color redPadColor = new Color(1f, 0f, 0f, 0.5f);

    public GameObject OffenseLine;
    public GameObject BattleWave;
    public GameObject TutorialPad;
    public GameObject TutorialLine;

    [HideInInspector]
    public List<GameObject> Expansions = new List<GameObject>();

    private Dictionary<Vector2, SpriteRenderer> buildingsPads = new Dictionary<Vector2, SpriteRenderer>();
    private Dictionary<Vector2, SpriteRenderer> defensePads = new Dictionary<Vector2, SpriteRenderer>();
    private Dictionary<Vector2, SpriteRenderer> offensePads = new Dictionary<Vector2, SpriteRenderer>();
    private GameObject buildingsGrid, defenseGrid, offenseGrid;
    private Sprite padSprite;
    private Vector2 offensePosition;

    void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        padSprite = Resources.Load<Sprite>("Grid/pad");
        buildingsGrid = NewChild("BuildingsGrid", transform);
        defenseGrid = NewChild("DefenseGrid", transform);
        offenseGrid = NewChild("OffenseGrid", transform);

        // The offense area is always 30 by 12 squares; only where it is drawn changes.
        for (int y = 0; y < 12; y++)
        {
            for (int x = 0; x < 30; x++)
            {
                offensePads.Add(new Vector2(x, y), NewPad(offenseGrid.transform));
            }
        }

        RebuildGrid();
        BuildExpansions();
        HideAllGrids();
        TutorialPad.SetActive(false);
        TutorialLine.SetActive(false);
        BattleWave.SetActive(false);
    }

    /// <summary>
    /// Rebuilds Isometric's grid from the territory, lays the building and defense pads over it and
    /// puts the offense area three squares past the defense strip.
    /// </summary>
    public void RebuildGrid()
    {
        Isometric.RebuildGrid();
        Vector2 d = Isometric.DefenseGridCoords;

        ClearPads(buildingsPads);
        for (int y = 0; y < d.y; y++)
        {
            for (int x = 0; x < d.x; x++)
            {
                AddPad(buildingsPads, buildingsGrid.transform, new Vector2(x, y));
            }
        }

        // The defense area is Isometric's two 12-square bands, one along each side of the castle.
        ClearPads(defensePads);
        float size = Mathf.Max(d.x, d.y) + 12;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                bool horizontal = y >= d.y && y < d.y + 12 && x < Mathf.Clamp(d.y + 12, 0, 30);
                bool vertical = x >= d.x && x < d.x + 12 && y < Mathf.Clamp(d.x + 12, 0, 30);
                if (horizontal || vertical)
                {
                    AddPad(defensePads, defenseGrid.transform, new Vector2(x, y));
                }
            }
        }

        offensePosition = new Vector2(d.x + 15, d.y + 15);
    }

    public void HideAllGrids()
    {
        buildingsGrid.SetActive(false);
        defenseGrid.SetActive(false);
        offenseGrid.SetActive(false);
        HideOffenseLine();
        HideExpansions();
    }

    public void ShowBuildingsGrid()
    {
        ColorPads(buildingsPads, false, false);
        buildingsGrid.SetActive(true);
    }

    public void ShowDefenseGrid()
    {
        ColorPads(defensePads, true, false);
        defenseGrid.SetActive(true);
    }

    /// <summary>
    /// Left lays the area along the x axis past the castle's y edge; Right mirrors it along the y
    /// axis past the castle's x edge.
    /// </summary>
    public void ShowOffenseGrid(OffenseSide side)
    {
        foreach (KeyValuePair<Vector2, SpriteRenderer> pad in offensePads)
        {
            Vector2 square = side == OffenseSide.Left ? new Vector2(pad.Key.x, pad.Key.y + offensePosition.y) : new Vector2(pad.Key.y + offensePosition.x, pad.Key.x);
            pad.Value.transform.position = Isometric.IsoToScreen(square + new Vector2(0.5f, 0.5f));
        }

        ColorPads(offensePads, false, true);
        offenseGrid.SetActive(true);
    }

    public Vector2 GetOffensePosition()
    {
        return offensePosition;
    }

    public void SetOffensePosition(Vector2 position)
    {
        offensePosition = position;
    }

    /// <summary>
    /// Shows the guide line on the dragged offense unit's row.
    /// </summary>
    public void PositionOffenseLine(Vector2 iso)
    {
        OffenseLine.transform.position = Isometric.IsoToScreen(new Vector2(0, iso.y));
        OffenseLine.SetActive(true);
    }

    public void HideOffenseLine()
    {
        OffenseLine.SetActive(false);
    }

    public void HideBattleWave()
    {
        BattleWave.SetActive(false);
    }

    /// <summary>
    /// One hidden tile per expansion territory (3x3 squares), carrying its territory coordinates,
    /// its image and its selection pad.
    /// </summary>
    public void BuildExpansions()
    {
        foreach (Territory terr in StaticData.MyCastleTerritory.Values)
        {
            if (terr.type != TerritoryType.Expansion)
            {
                continue;
            }

            GameObject expansion = NewChild("Expansion", transform);
            // Village.OnTapOrClick looks for expansions among the taps on the buildings layer.
            expansion.layer = LayerMask.NameToLayer("Buildings");
            expansion.transform.position = Isometric.IsoToScreen(new Vector2(terr.x * 3 + 1.5f, terr.y * 3 + 1.5f));
            expansion.AddComponent<BoxCollider2D>().size = new Vector2(4.5f, 2.25f);
            NewChild("Image", expansion.transform).AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Grid/expansion");

            SpriteRenderer pad = NewPad(expansion.transform);
            pad.transform.localScale = new Vector3(3f, 3f, 1f);
            pad.gameObject.SetActive(false);

            ExpansionOnScreen script = expansion.AddComponent<ExpansionOnScreen>();
            script.SetCoords(terr.x, terr.y);
            script.Pad = pad.gameObject;

            terr.Block = expansion;
            terr.Pad = pad;
            expansion.SetActive(false);
            Expansions.Add(expansion);
        }
    }

    public void ClearExpansions()
    {
        for (int i = 0; i < Expansions.Count; i++)
        {
            Destroy(Expansions[i]);
        }

        Expansions.Clear();
    }

    public void ShowExpansions()
    {
        for (int i = 0; i < Expansions.Count; i++)
        {
            Expansions[i].SetActive(true);
        }
    }

    public void HideExpansions()
    {
        for (int i = 0; i < Expansions.Count; i++)
        {
            Expansions[i].SetActive(false);
        }
    }

    void ColorPads(Dictionary<Vector2, SpriteRenderer> pads, bool isDefense, bool isOffense)
    {
        foreach (KeyValuePair<Vector2, SpriteRenderer> pad in pads)
        {
            pad.Value.color = Isometric.CollisionCheck(pad.Key, 1, 1, isDefense, isOffense) ? redPadColor : greenPadColor;
        }
    }

    void AddPad(Dictionary<Vector2, SpriteRenderer> pads, Transform parent, Vector2 square)
    {
        SpriteRenderer pad = NewPad(parent);
        pad.transform.position = Isometric.IsoToScreen(square + new Vector2(0.5f, 0.5f));
        pads.Add(square, pad);
    }

    void ClearPads(Dictionary<Vector2, SpriteRenderer> pads)
    {
        foreach (SpriteRenderer pad in pads.Values)
        {
            Destroy(pad.gameObject);
        }

        pads.Clear();
    }

    SpriteRenderer NewPad(Transform parent)
    {
        SpriteRenderer pad = NewChild("Pad", parent).AddComponent<SpriteRenderer>();
        pad.sprite = padSprite;
        pad.color = greenPadColor;
        return pad;
    }

    static GameObject NewChild(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }
}
