// Plays Unity's part: the scene files are missing, so each builder makes a scene's root objects with
// the game's components on them; the engine stand-in then fills the serialized references left null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Scenes
    {
        // Regions on the campaign map (ids 1..n, three an island) and sub-regions in each.
        const int CampaignRegions = 21;
        const int SubRegionsPerRegion = 5;

        static readonly Type[] Ui = { typeof(RectTransform) };

        // Each scene's root objects: name, then the components the object carries.
        static readonly Dictionary<string, (string name, Type[] components)[]> Roots = new Dictionary<string, (string, Type[])[]>
        {
            ["Login"] = new[]
            {
                ("Main Camera", new[] { typeof(Camera) }),
                ("Canvas", new[] { typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GuiManager) }),
                ("Login", new[] { typeof(RectTransform), typeof(Login), typeof(ApiService) }),
            },
            ["Village"] = new[]
            {
                ("Main Camera", new[] { typeof(Camera), typeof(CameraScript) }),
                ("Canvas", new[] { typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GuiManager) }),
                ("Village", new[] { typeof(Village) }),
                ("ApiService", new[] { typeof(ApiService) }),
                ("Analytics", new[] { typeof(Analytics) }),
                ("HeaderManager", new[] { typeof(RectTransform), typeof(HeaderManager) }),
                ("FooterManager", new[] { typeof(RectTransform), typeof(FooterManager) }),
                ("BottomButtonsManager", new[] { typeof(RectTransform), typeof(BottomButtonsManager) }),
                ("RadialOverlay", new[] { typeof(RectTransform), typeof(RadialOverlay) }),
                ("GridManager", new[] { typeof(GridManager) }),
                ("Battles", new[] { typeof(Battles) }),
                ("QuestSystem", new[] { typeof(QuestSystem) }),
                ("Clouds", new[] { typeof(RectTransform), typeof(Animator), typeof(CloudsManager) }),
                ("Sounds", new[] { typeof(VillageSounds), typeof(BuildingsSounds), typeof(UnitsSounds), typeof(WindowsSounds), typeof(BattleSounds) }),
            },
            ["Campaign"] = new[]
            {
                ("Main Camera", new[] { typeof(Camera), typeof(CameraScript) }),
                ("Canvas", new[] { typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GuiManager) }),
                ("Campaign", new[] { typeof(Campaign) }),
                ("ApiService", new[] { typeof(ApiService) }),
                ("Analytics", new[] { typeof(Analytics) }),
                ("HeaderManager", new[] { typeof(RectTransform), typeof(HeaderManager) }),
                ("Clouds", new[] { typeof(RectTransform), typeof(Animator), typeof(CloudsManager) }),
                ("Sounds", new[] { typeof(CampaignSounds), typeof(WindowsSounds) }),
            },
            ["TestAnimations"] = new[]
            {
                ("Main Camera", new[] { typeof(Camera), typeof(TestAnimationScene) }),
            },
        };

        // GuiManager.allWindows, laid out by StaticData.Windows: each window an object under the Canvas.
        static readonly Dictionary<string, Dictionary<StaticData.Windows, Type>> Windows = new Dictionary<string, Dictionary<StaticData.Windows, Type>>
        {
            ["Village"] = new Dictionary<StaticData.Windows, Type>
            {
                [StaticData.Windows.Buildings] = typeof(BuildWindowScript),
                [StaticData.Windows.Science] = typeof(TechnologyWindowScript),
                [StaticData.Windows.Trade] = typeof(TradeWindowScript),
                [StaticData.Windows.Tactics] = typeof(TacticsWindow),
                [StaticData.Windows.Ranking] = typeof(RankingWindow),
                [StaticData.Windows.NeighborCastle] = typeof(SocialInteractionWindow),
                [StaticData.Windows.Messages] = typeof(MessagesWindowScript),
                [StaticData.Windows.BattleWindow] = typeof(BattleWindow),
                [StaticData.Windows.BuyResource] = typeof(BuyResourceWindow),
                [StaticData.Windows.ComingSoon] = typeof(WindowScript),
                [StaticData.Windows.CampInteraction] = typeof(CampInteractionWindow),
                [StaticData.Windows.Wonders] = typeof(WondersWindowScript),
                [StaticData.Windows.Inventory] = typeof(InventoryWindowScript),
                [StaticData.Windows.SocialMenu] = typeof(SocialWindowScript),
                [StaticData.Windows.Settings] = typeof(OptionsWindowScript),
                [StaticData.Windows.Sell] = typeof(SellBuildingWindow),
            },
            ["Campaign"] = new Dictionary<StaticData.Windows, Type>
            {
                [StaticData.Windows.CampaignWindowConquered] = typeof(ChangeBonusWindow),
                [StaticData.Windows.CampaignWindowGeneral] = typeof(VoyageWindow),
                [StaticData.Windows.CampaignWindowTravelingRegion] = typeof(TravellingWindow),
                [StaticData.Windows.CampaignWindowLocked] = typeof(ForbiddenIsland),
                [StaticData.Windows.CampaignWindowOutpost] = typeof(OutpostWindow),
                [StaticData.Windows.CampaignWindowCamp] = typeof(CampWindow),
                [StaticData.Windows.TakeSubRegion] = typeof(TakeSubRegionWindow),
            },
        };

        // Fields the scene file points at another root object: owner type, field, root name.
        static readonly (Type owner, string field, string root)[] Links =
        {
            (typeof(GuiManager), "mainCanvas", "Canvas"),
            (typeof(GuiManager), "Header", "HeaderManager"),
            (typeof(GuiManager), "Footer", "FooterManager"),
            (typeof(GuiManager), "bottomButtons", "BottomButtonsManager"),
            (typeof(RadialOverlay), "MainCanvas", "Canvas"),
            (typeof(QuestSystem), "questCanvas", "QuestSystem"),
        };

        // Objects the scene file gives a field: owner type, [holder/]field, active at start, components (the
        // field's own type is added). Skipped when the scene already holds that type (the filling links it).
        static readonly (Type owner, string field, bool active, Type[] components)[] Parts =
        {
            (typeof(Campaign), "dirigible", true, new[] { typeof(BoxCollider) }),
            (typeof(FooterManager), "shield/shieldTimer", true, Ui),
            (typeof(QuestSystem), "particleCamera", true, new Type[0]),
            (typeof(RadialOverlay), "OverlayWealth", true, new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(Animator) }),
            (typeof(RadialOverlay), "OverlayGoods", true, new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(Animator) }),
            (typeof(RadialOverlay), "OverlayMilitary", true, new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(Animator) }),
            (typeof(RadialOverlay), "OverlayUnits", true, new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(Animator) }),
            (typeof(RadialOverlay), "OverlayWonders", true, new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(Animator) }),
            (typeof(RadialOverlay), "OverlayMachine", true, new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(Animator) }),
            (typeof(RadialOverlay), "OverlayCastle", true, new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(Animator) }),
            (typeof(GuiManager), "ConfirmDialogWindow", false, Ui),
            (typeof(GuiManager), "ErrorDialogWindow", false, Ui),
            (typeof(GuiManager), "LoadingDialogWindow", false, Ui),
            (typeof(GuiManager), "questsWindow", false, Ui),
            (typeof(GuiManager), "socialWindow", false, Ui),
            (typeof(GuiManager), "inventoryWindow", false, Ui),
            (typeof(GuiManager), "gemsStoreWindow", false, Ui),
            (typeof(GuiManager), "missingResourceWindow", false, Ui),
            (typeof(GuiManager), "profileWindow", false, Ui),
            (typeof(GuiManager), "unitPopupWindow", false, Ui),
            (typeof(Village), "ConfirmBuildCanvas", false, Ui),
            (typeof(Village), "ConfirmExpansionCanvas", false, Ui),
            (typeof(Village), "MyOffense", false, new Type[0]),
            (typeof(Village), "Neighbor", false, new Type[0]),
        };

        // Fields that reference a prefab (an asset, not a scene object): owner type, field.
        static readonly (Type owner, string field)[] Prefabs =
        {
            (typeof(GuiManager), "fadeOutText"),
            (typeof(GuiManager), "fadeOutImageText"),
            (typeof(GuiManager), "guildWindow"),
            (typeof(GuiManager), "ritualsWindow"),
            (typeof(GuiManager), "loginRegisterWindow"),
            (typeof(GuiManager), "goodsPopup"),
        };

        // Fields the scene file leaves empty: they hold Unity's null object, which the filling passes by.
        static readonly (Type owner, string field)[] Empty =
        {
            (typeof(GuiManager), "currentWindow"),
        };

        // Array fields the scene file fills: owner type, field, number of elements (each a child object).
        static readonly (Type owner, string field, int count)[] Arrays =
        {
            (typeof(HeaderManager), "Ranking", 1),
            (typeof(HeaderManager), "Culture", 1),
            (typeof(HeaderManager), "Wealth", 1),
            (typeof(HeaderManager), "Workers", 1),
            (typeof(HeaderManager), "Gems", 1),
            (typeof(HeaderManager), "DiscoveryPoints", 1),
            (typeof(HeaderManager), "HealingPoints", 1),
            (typeof(HeaderManager), "WealthProgress", 1),
            (typeof(HeaderManager), "WorkersProgress", 1),
            (typeof(RadialOverlay), "progressResources", 2),
            (typeof(BuildingsSounds), "MillitaryBuildings", 1),
            (typeof(WindowsSounds), "KingdomEvents", 1),
            (typeof(CampaignSounds), "TravelInProgressPopupAmbient", 1),
            (typeof(RegionCanvas), "StarsActive", SubRegionsPerRegion),
            (typeof(RegionCanvas), "StarsInactive", SubRegionsPerRegion),
        };

        public static void Register()
        {
            foreach (string scene in Roots.Keys)
            {
                SceneManager.RegisterBuilder(scene, () => Build(scene));
            }
        }

        static void Build(string scene)
        {
            Dictionary<string, GameObject> roots = new Dictionary<string, GameObject>();
            foreach ((string name, Type[] components) in Roots[scene])
            {
                roots[name] = new GameObject(name, components);
            }
            roots["Main Camera"].tag = "MainCamera";

            foreach (Component c in Made(roots))
            {
                foreach ((Type owner, string field, string root) in Links.Where(l => l.owner.IsInstanceOfType(c) && roots.ContainsKey(l.root)))
                {
                    Field(c, field).SetValue(c, Value(roots[root], Field(c, field).FieldType));
                }
            }

            if (Windows.TryGetValue(scene, out Dictionary<StaticData.Windows, Type> windows))
            {
                GuiManager gui = roots["Canvas"].GetComponent<GuiManager>();
                gui.allWindows = new WindowScript[Enum.GetValues(typeof(StaticData.Windows)).Length];
                foreach (KeyValuePair<StaticData.Windows, Type> w in windows)
                {
                    gui.allWindows[(int)w.Key] = (WindowScript)Make(roots["Canvas"], w.Key.ToString(), w.Value, true, Ui);
                }
            }

            if (scene == "Campaign")
            {
                BuildRegions(roots["Campaign"].GetComponent<Campaign>());
            }

            List<Component> made = Made(roots);
            HashSet<Type> present = new HashSet<Type>(made.Select(c => c.GetType()));
            foreach (Component c in made)
            {
                foreach ((Type owner, string field, int count) in Arrays.Where(a => a.owner.IsInstanceOfType(c)))
                {
                    Type element = Field(c, field).FieldType.GetElementType();
                    Array items = Array.CreateInstance(element, count);
                    for (int i = 0; i < count; i++)
                    {
                        items.SetValue(Make(c.gameObject, count == 1 ? field : field + i, element, true), i);
                    }
                    Field(c, field).SetValue(c, items);
                }
                foreach ((Type owner, string path, bool active, Type[] components) in Parts.Where(p => p.owner.IsInstanceOfType(c)))
                {
                    FieldInfo f = Field(c, path.Substring(path.LastIndexOf('/') + 1));
                    if (!(f.FieldType.Assembly == owner.Assembly && present.Contains(f.FieldType)))
                    {
                        GameObject parent = c.gameObject;
                        foreach (string holder in path.Split('/').SkipLast(1))
                        {
                            parent = parent.transform.Find(holder)?.gameObject ?? Child(parent, holder, Ui);
                        }
                        f.SetValue(c, Make(parent, f.Name, f.FieldType, active, components));
                    }
                }
                foreach ((Type owner, string field) in Prefabs.Where(p => p.owner.IsInstanceOfType(c)))
                {
                    Field(c, field).SetValue(c, Resources.Load(owner.Name + "/" + field, Field(c, field).FieldType));
                }
                foreach ((Type owner, string field) in Empty.Where(e => e.owner.IsInstanceOfType(c)))
                {
                    GameObject gone = new GameObject(field, Field(c, field).FieldType);
                    Field(c, field).SetValue(c, gone.GetComponent(Field(c, field).FieldType));
                    UnityEngine.Object.DestroyImmediate(gone);
                }
                if (c is QuestSystem quests)
                {
                    quests.particleCamera.targetTexture = new RenderTexture(Screen.width, Screen.height, 0);
                }
            }
        }

        // Campaign.Regions is indexed by region id (three regions an island, islands side by side),
        // each region's SubRegions by the sub-region's place; sub-regions show when the region opens.
        static void BuildRegions(Campaign campaign)
        {
            campaign.Regions = new CampaignRegion[CampaignRegions + 1];
            for (int r = 1; r <= CampaignRegions; r++)
            {
                CampaignRegion region = (CampaignRegion)Make(campaign.gameObject, "Region" + r, typeof(CampaignRegion), true, typeof(PolygonCollider2D));
                region.tag = "Region";
                region.transform.position = new Vector3(-18f + (r - 1) / 3 * 12f, -12f + (r - 1) % 3 * 12f, 0f);
                region.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(-5f, -5f), new Vector2(5f, -5f), new Vector2(5f, 5f), new Vector2(-5f, 5f) };
                region.SubRegionsParent = (GameObject)Make(region.gameObject, "SubRegionsParent", typeof(GameObject), false);
                region.RegionCanvasScript = (RegionCanvas)Make(region.gameObject, "RegionCanvasScript", typeof(RegionCanvas), true, Ui);
                region.SubRegions = new CampaignSubRegion[SubRegionsPerRegion];
                for (int s = 0; s < SubRegionsPerRegion; s++)
                {
                    region.SubRegions[s] = (CampaignSubRegion)Make(region.SubRegionsParent, "SubRegion" + (s + 1), typeof(CampaignSubRegion), true, typeof(PolygonCollider2D));
                    region.SubRegions[s].tag = "SubRegion";
                    region.SubRegions[s].transform.localPosition = new Vector3(-4f + 2f * s, 0f, 0f);
                }
                campaign.Regions[r] = region;
            }
        }

        // Every component of the objects built so far.
        static List<Component> Made(Dictionary<string, GameObject> roots)
        {
            return roots.Values.SelectMany(g => g.GetComponentsInChildren<Component>(true)).ToList();
        }

        static FieldInfo Field(Component owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A child object for a field of the given type, carrying that type (when a script) and the extras;
        // returns what the field takes: the object, its transform or the component.
        static object Make(GameObject parent, string name, Type type, bool active, params Type[] extras)
        {
            bool script = typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type);
            GameObject go = Child(parent, name, script ? extras.Append(type).ToArray() : extras);
            go.SetActive(active);
            return Value(go, type);
        }

        static object Value(GameObject go, Type type)
        {
            return type == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(type) ? go.transform : (object)go.GetComponent(type);
        }
    }
}
