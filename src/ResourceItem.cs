/*
 * A Unity UI component that shows one resource as an icon and a text label, and can widen a
 * background behind the text to fit it. The general Populate takes a GameResources, picks the
 * first non-empty kind in a fixed order and passes it to a kind-specific method. Those methods set
 * the sprite from StaticData icons, Resources assets or building prefab art, set the text, and
 * then resize the background. Awake must run first to find the "TextCover" child, because resizing
 * only happens once that reference is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceItem : MonoBehaviour {

    public Image ResourceImage;
    public Text ResourceText;
    public bool hasTextBackground = false;
    /// <summary>
    /// Set only in Awake and only when hasTextBackground is true; every resize call is skipped
    /// while it is still null.
    /// </summary>
    private RectTransform textBackground;

    private void Awake() {
        if(hasTextBackground) {
            if(textBackground == null)
                textBackground = transform.FindChild("TextCover").GetComponent<RectTransform>();
        }
    }

    public void SetTextColor(Color txtColor) {
        ResourceText.color = txtColor;
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Populate(GameResources resource) {
        Populate(resource, null);
    }

    /// <summary>
    /// Kinds are tested in order and only the first match is shown, so Culture 5 with Wealth 10
    /// shows the culture icon and "5". A non-null txt replaces the default amount text, but the
    /// Unit, Items, RandomBlueprint and RandomGood branches ignore it.
    /// </summary>
    public void Populate(GameResources resource, string txt) {
        if(resource.Culture > 0) {
            if(txt == null)
                txt = resource.Culture.ToString();
            PopulateCulture(txt);
        } else if(resource.Workers > 0) {
            if(txt == null)
                txt = resource.Workers.ToString();
            PopulateWorkers(txt);
        } else if(resource.Wealth > 0) {
            if(txt == null)
                txt = resource.Wealth.ToString();
            PopulateWealth(txt);
        } else if(resource.DiscoveryPoints > 0) {
            if(txt == null)
                txt = resource.DiscoveryPoints.ToString();
            PopulateDiscoveryPoints(txt);
        } else if(resource.Goods != null && resource.Goods.Count > 0) {
            // Only the first key that the Goods dictionary enumerates is shown, and break stops
            // the loop.
            foreach(int goodsId in resource.Goods.Keys) {
                if(txt == null)
                    txt = resource.Goods[goodsId].ToString();
                PopulateGoods(goodsId, txt);
                break;
            }
        } else if(resource.Blueprints != null && resource.Blueprints.Count > 0) {
            int pack_type = 0;
            // Blueprint amounts are summed across all entries, so values 2 and 3 give "x5".
            foreach(var ammountBlueprint in resource.Blueprints.Values) {
                pack_type += ammountBlueprint;
            }
            if(txt == null)
                txt = "x" + pack_type.ToString();
            PopulateBlueprints(txt);
        } else if(resource.Unit_Id > 0) {
            PopulateUnit(resource.Unit_Id, Translations.Translate(StaticData.Units[resource.Unit_Id].name));
        } else if(resource.Gems > 0) {
            if(txt == null)
                txt = resource.Gems.ToString();
            PopulateGems(txt);
        } else if(resource.Items != null && resource.Items.Count > 0) {
            // Each entry writes to the same image and text, so the last key enumerated is what
            // stays on screen.
            foreach(var key in resource.Items.Keys) {
                // The dictionary value is the item id, and the label shows that item's bonusValue
                // rather than a count.
                var Item = StaticData.PlayerInventoryItems[resource.Items[key]];
                int bonusValue = Item.bonusValue;
                if(key == InventoryItemTypes.HealingTime) {
                    // HealingTime is divided by 60 using integer division, so 300 gives 5 and 90
                    // gives 1.
                    bonusValue = bonusValue / 60;
                }
                PopulateItem(key, StaticData.NumberFormat(bonusValue, false));
            }
        } else if(resource.RandomBlueprint > 0) {
            PopulateBlueprints(resource.RandomBlueprint.ToString());
        } else if(resource.RandomGood > 0) {
            // Uses the "spices" icon through Populate(string, string), which never resizes the
            // text background.
            Populate("spices", resource.RandomGood.ToString());
        } else if(resource.Buildings != null && resource.Buildings.Count > 0) {
            int quantity = 0;
            int type = 0;
            // quantity sums every building count, while type keeps only the last key enumerated,
            // and that key picks the image.
            foreach(var kv in resource.Buildings) {
                type = kv.Key;
                quantity += resource.Buildings[kv.Key];
            }
            if(txt == null)
                txt = "x" + quantity.ToString();
            PopulateBuildings(txt, type);
        }
    }


    /// <summary>
    /// Sets only the sprite and the text, with no background resize.
    /// </summary>
    public void Populate(Sprite img, string txt) {
        ResourceImage.sprite = img;
        ResourceText.text = txt;
    }

    public void Populate(string iconName, string txt) {
        ResourceImage.sprite = StaticData.getIcon(iconName);
        ResourceText.text = txt;
    }

    public void PopulateGoods(GameResources resource) {
        PopulateGoods(resource, null);
    }

    /// <summary>
    /// Goods must not be null. If it is empty, the item is left unchanged.
    /// </summary>
    public void PopulateGoods(GameResources resource, string txt) {
        foreach(int goodsId in resource.Goods.Keys) {
            if(txt == null)
                txt = resource.Goods[goodsId].ToString();
            PopulateGoods(goodsId, txt);
            break;
        }
    }

    public void PopulateGoods(int goodsId, string txt) {
        ResourceImage.sprite = StaticData.getIcon(StaticData.AllGoods[goodsId].name);
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    public void PopulateRandomGood(string txt) {
        ResourceImage.sprite = StaticData.getIcon("random_good");
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    public void PopulateBlueprints(string txt) {
        ResourceImage.sprite = StaticData.getIcon("blueprint");
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    public void PopulateBuildings(string txt, int building_id) {

        // The building prefab is instantiated only to read its sprite and is destroyed right
        // after.
        GameObject building = (GameObject)GameObject.Instantiate(Resources.Load("Buildings/" + StaticData.BuildingsInfo[building_id].name));

        Transform ts = building.transform.FindChild("Image");

        // The sprite comes from the first child of "Image" when that child exists, otherwise from
        // "Image" itself.
        if(ts.childCount > 0) {
            ResourceImage.sprite = GameObject.Instantiate(ts.GetChild(0).GetComponent<SpriteRenderer>().sprite);
        } else {
            ResourceImage.sprite = GameObject.Instantiate(ts.GetComponent<SpriteRenderer>().sprite);
        }

        GameObject.Destroy(building);

        // The 1.5 scale is never reset, so it carries over to later Populate calls on this item.
        ResourceImage.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    public void PopulateCulture(string txt) {
        ResourceImage.sprite = StaticData.getIcon("culture");
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    public void PopulateWorkers(string txt) {
        ResourceImage.sprite = StaticData.getIcon("workers");
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    public void PopulateWealth(string txt) {
        ResourceImage.sprite = StaticData.getIcon("wealth");
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    public void PopulateDiscoveryPoints(string txt) {
        ResourceImage.sprite = StaticData.getIcon("discovery_points");
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }
    public void PopulateGems(string txt) {
        ResourceImage.sprite = StaticData.getIcon("crystal");
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    public void PopulateUnit(int unit_id, string txt) {
        // Loaded by unit name from a UnitsIcons Resources folder, not through StaticData.getIcon.
        ResourceImage.sprite = Resources.Load<Sprite>("UnitsIcons/" + StaticData.Units[unit_id].name);
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    public void PopulateItem(InventoryItemTypes type, string txt) {
        ResourceImage.sprite = StaticData.getItemIcon(type);
        ResourceText.text = txt;
        if(hasTextBackground && textBackground != null) {
            ResizeTextBackground(txt.Length);
        }
    }

    /// <summary>
    /// Widens the background evenly on both sides by half the length times a per-character width.
    /// Three characters use 20 each, giving offsets of ±30, and four characters use 14 each, giving
    /// ±28. Because the per-character width drops at four characters, a four-character label gets a
    /// slightly narrower background than a three-character one.
    /// </summary>
    private void ResizeTextBackground(int lenght) {
        float constantOffset = lenght < 4 ? 20f : 14f;
        textBackground.offsetMin = new Vector2(-(lenght / 2f) * constantOffset, 0);
        textBackground.offsetMax = new Vector2((lenght / 2f) * constantOffset, 0);
    }
}
