// Plays Unity's part: the scene files are missing, so each builder makes a scene's root objects with
// the game's components on them; the engine stand-in then fills the serialized references left null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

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
                ("Canvas", new[] { typeof(RectTransform), typeof(Canvas), typeof(GuiManager) }),
                ("Login", new[] { typeof(RectTransform), typeof(Login), typeof(ApiService) }),
            },
            ["Village"] = new[]
            {
                ("Main Camera", new[] { typeof(Camera), typeof(CameraScript) }),
                ("Canvas", new[] { typeof(RectTransform), typeof(Canvas), typeof(GuiManager) }),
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
                ("Canvas", new[] { typeof(RectTransform), typeof(Canvas), typeof(GuiManager) }),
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
        };

        // Fields whose object carries more than the field's own component: owner type, field, components.
        static readonly (Type owner, string field, Type[] components)[] Parts =
        {
            (typeof(Campaign), "dirigible", new[] { typeof(BoxCollider) }),
            (typeof(RadialOverlay), "OverlayWealth", new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(RadialOverlayWealth) }),
            (typeof(RadialOverlay), "OverlayGoods", new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(RadialOverlayGoods) }),
            (typeof(RadialOverlay), "OverlayMilitary", new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(RadialOverlayMilitary) }),
            (typeof(RadialOverlay), "OverlayUnits", new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(RadialOverlayUnits) }),
            (typeof(RadialOverlay), "OverlayWonders", new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(RadialOverlayWonders) }),
            (typeof(RadialOverlay), "OverlayMachine", new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(RadialOverlayMachine) }),
            (typeof(RadialOverlay), "OverlayCastle", new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(RadialOverlayCastle) }),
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

            List<Component> all = roots.Values.SelectMany(g => g.GetComponents<Component>()).ToList();
            foreach ((Type owner, string field, string root) in Links)
            {
                Component c = all.FirstOrDefault(owner.IsInstanceOfType);
                if (c != null && roots.ContainsKey(root))
                {
                    Set(c, field, roots[root]);
                }
            }
            foreach ((Type owner, string field, Type[] components) in Parts)
            {
                Component c = all.FirstOrDefault(owner.IsInstanceOfType);
                if (c != null)
                {
                    Set(c, field, Child(c.gameObject, field, components));
                }
            }

            foreach ((Type owner, string field, int count) in Arrays)
            {
                Component c = all.FirstOrDefault(owner.IsInstanceOfType);
                if (c != null)
                {
                    FieldInfo f = owner.GetField(field);
                    Type element = f.FieldType.GetElementType();
                    Array items = Array.CreateInstance(element, count);
                    for (int i = 0; i < count; i++)
                    {
                        items.SetValue(Child(c.gameObject, count == 1 ? field : field + i, element).GetComponent(element), i);
                    }
                    f.SetValue(c, items);
                }
            }

            if (Windows.TryGetValue(scene, out Dictionary<StaticData.Windows, Type> windows))
            {
                GuiManager gui = roots["Canvas"].GetComponent<GuiManager>();
                gui.allWindows = new WindowScript[Enum.GetValues(typeof(StaticData.Windows)).Length];
                foreach (KeyValuePair<StaticData.Windows, Type> w in windows)
                {
                    gui.allWindows[(int)w.Key] = (WindowScript)Child(roots["Canvas"], w.Key.ToString(), typeof(RectTransform), w.Value).GetComponent(w.Value);
                }
            }

            if (scene == "Campaign")
            {
                BuildRegions(roots["Campaign"].GetComponent<Campaign>());
            }
        }

        // Campaign.Regions is indexed by region id, each region's SubRegions by the sub-region's place.
        static void BuildRegions(Campaign campaign)
        {
            campaign.Regions = new CampaignRegion[CampaignRegions + 1];
            for (int r = 1; r <= CampaignRegions; r++)
            {
                GameObject region = Child(campaign.gameObject, "Region" + r, typeof(PolygonCollider2D), typeof(CampaignRegion));
                region.tag = "Region";
                CampaignRegion cr = region.GetComponent<CampaignRegion>();
                cr.SubRegions = new CampaignSubRegion[SubRegionsPerRegion];
                for (int s = 0; s < SubRegionsPerRegion; s++)
                {
                    GameObject sub = Child(region, "SubRegion" + (s + 1), typeof(PolygonCollider2D), typeof(CampaignSubRegion));
                    sub.tag = "SubRegion";
                    cr.SubRegions[s] = sub.GetComponent<CampaignSubRegion>();
                }
                campaign.Regions[r] = cr;
            }
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // Sets a field to the object, its transform or its component, as the field's type asks.
        static void Set(Component owner, string field, GameObject value)
        {
            FieldInfo f = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object v = f.FieldType == typeof(GameObject) ? value
                : typeof(Transform).IsAssignableFrom(f.FieldType) ? value.transform
                : (object)value.GetComponent(f.FieldType);
            f.SetValue(owner, v);
        }
    }
}
