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
    /// <summary>
    /// The tables below are keyed by an owner type and matched with IsInstanceOfType, so an entry
    /// also applies to every subclass of its owner. Register hooks one builder per Roots key plus
    /// the two prefab callbacks; Build then fills a scene in passes (roots, links between roots,
    /// the window array, campaign regions, parts made per component, and last Dress on every
    /// component), and AddParts repeats the part and Dress steps for a prefab's own script.
    /// </summary>
    public static class Scenes
    {
        // Regions on the campaign map: ids 1..21, seven islands of three (TutorialCampaign flies a part to region 21);
        // five sub-regions each (places 1-5 in the names campaign.json gives them).
        const int CampaignRegions = 21;
        /// <summary>
        /// Also sizes each region's SubRegions array and the RegionCanvas star arrays (StarsActive,
        /// StarsInactive), so stars and sub-regions stay in step; the sub-region objects are named
        /// SubRegion1 to SubRegion5 while their array slots run from 0 to 4.
        /// </summary>
        const int SubRegionsPerRegion = 5;
        // The build window's category buttons (BuildWindowScript.CategoryNameToNumber 0..6; wonders have their own).
        const int BuildCategories = 7;
        // The game's ages (the technology header and the era strips), and the kingdom banner's forms, symbols and colours
        // (KingdomBannerManager).
        const int Eras = 4;
        /// <summary>
        /// Each count becomes the Screens of one banner strip in the Strips table; Eras also sizes
        /// TechnologyWindowScript.headerAgeImages, so the era strips and the header's age images
        /// have the same number of entries.
        /// </summary>
        const int BannerForms = 7, BannerSymbols = 10, BannerColors = 5;
        // A snap strip's screen: its width and the spacing between two.
        const int StripScreenWidth = 200;
        /// <summary>
        /// Every strip gets the same width and spacing whatever its screen count; Dress writes them
        /// together with Screens in one tuple assignment.
        /// </summary>
        const float StripSpacing = 20f;
        // The tactics window's unit pads (UnitItem.UnitId): the first age's unit types.
        static readonly int[] TacticsUnits = { 1, 2 };

        /// <summary>
        /// The component list for a plain UI object; Holder falls back to it for any holder the
        /// Holders table does not name, and Make adds the field's own script on top when the
        /// field's type is one.
        /// </summary>
        static readonly Type[] Ui = { typeof(RectTransform) };
        /// <summary>
        /// The radial overlays carry a CanvasGroup and an Animator besides their RectTransform;
        /// their Parts entries make them inactive at start.
        /// </summary>
        static readonly Type[] Overlay = { typeof(RectTransform), typeof(CanvasGroup), typeof(Animator) };

        // Each scene's root objects: name, then the components the object carries.
        static readonly Dictionary<string, (string name, Type[] components)[]> Roots = new Dictionary<string, (string, Type[])[]>
        {
            // Every scene here has a root named "Main Camera", which Build tags without checking;
            // only Village and Campaign have the "Canvas" root that the window and campaign steps
            // read by name.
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
                ("FacebookLogin", new[] { typeof(FacebookLoginScript) }),
                ("ServerPush", new[] { typeof(ServerPush) }),
                ("Clouds", new[] { typeof(RectTransform), typeof(Animator), typeof(CloudsManager) }),
                ("KingdomChat", new[] { typeof(RectTransform), typeof(ChatScript) }),
                ("DailyQuestTimer", new[] { typeof(DailyQuestTimer) }),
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
                ("CampaignCloud", new[] { typeof(CampaignCloudScript) }),
                ("DailyQuestTimer", new[] { typeof(DailyQuestTimer) }),
                ("Sounds", new[] { typeof(CampaignSounds), typeof(WindowsSounds) }),
            },
            ["TestAnimations"] = new[]
            {
                ("Main Camera", new[] { typeof(Camera), typeof(TestAnimationScene) }),
            },
            ["Movie"] = new[]
            {
                ("Main Camera", new[] { typeof(Camera) }),
                ("Movie", new[] { typeof(MovieScript) }),
            },
            ["MovieTutorial"] = new[]
            {
                ("Main Camera", new[] { typeof(Camera) }),
                ("MovieTutorial", new[] { typeof(MovieTutorialScript) }),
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
            (typeof(QuestSystem), "particleCamera", true, Type.EmptyTypes),
            (typeof(RadialOverlay), "OverlayWealth", false, Overlay),
            (typeof(RadialOverlay), "OverlayGoods", false, Overlay),
            (typeof(RadialOverlay), "OverlayMilitary", false, Overlay),
            (typeof(RadialOverlay), "OverlayUnits", false, Overlay),
            (typeof(RadialOverlay), "OverlayWonders", false, Overlay),
            (typeof(RadialOverlay), "OverlayMachine", false, Overlay),
            (typeof(RadialOverlay), "OverlayCastle", false, Overlay),
            (typeof(Village), "TimeMachine", true, new[] { typeof(TimeMachine) }),
            (typeof(TechnologyWindowScript), "ScrollContent", true, new[] { typeof(RectTransform), typeof(ScrollerOptimization) }),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/spendPointsHolder/spendPointsButtonsHolder/btn1/btnText1", true, Ui),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/spendPointsHolder/spendPointsButtonsHolder/btn2/btnText2", true, Ui),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/spendPointsHolder/spendPointsButtonsHolder/btn3/btnText3", true, Ui),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/btnUnlock", true, Ui),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/btnUnlock/txtUnlockBtn", true, Ui),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/btnGemsUnlock", true, Ui),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/btnGemsUnlock/txtGemsUnlockBtn", true, Ui),
            (typeof(TradeWindowScript), "subMenuTrade/scrollManagerOffers", true, new[] { typeof(RectTransform), typeof(EnhancedUI.CustomEnhancedScroller.CustomEnhancedScroller) }),
            (typeof(TradeWindowScript), "subMenuMyOffers/scrollManagerMyOffers", true, new[] { typeof(RectTransform), typeof(EnhancedUI.CustomEnhancedScroller.CustomEnhancedScroller) }),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/UnlockItem1", true, Ui),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/UnlockItem2", true, Ui),
            (typeof(TechnologyWindowScript), "CelebrationScreen", false, new[] { typeof(RectTransform), typeof(ScaleInScript), typeof(Animator) }),
            (typeof(BuildWindowScript), "wonderCelebrationScreen", false, new[] { typeof(RectTransform), typeof(ScaleInScript), typeof(Animator) }),
            (typeof(CelebrationScript), "celebrationItem1", true, Ui),
            (typeof(CelebrationScript), "celebrationItem2", true, Ui),
            (typeof(InventoryWindowScript), "mainScroller", true, Ui),
            (typeof(InventoryWindowScript), "mainScroller/scrollerOptimizationScript", true, new[] { typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter) }),
            (typeof(BattleWindow), "Middle/reportAttackerInfoGroup", true, new[] { typeof(RectTransform), typeof(AnimateAlphaScript) }),
            (typeof(BattleWindow), "Middle/reportDefenderInfoGroup", true, new[] { typeof(RectTransform), typeof(AnimateAlphaScript) }),
            (typeof(BattleWindow), "Middle/reportProgressGroup", true, new[] { typeof(RectTransform), typeof(AnimateAlphaScript) }),
            (typeof(BattleWindow), "starNameAlphaTween", true, new[] { typeof(RectTransform), typeof(CanvasGroup) }),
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
            (typeof(Village), "MyOffense", false, Type.EmptyTypes),
            (typeof(Village), "Neighbor", false, Type.EmptyTypes),
            (typeof(TacticsWindow), "UnitsHolder", true, Ui),
            (typeof(CampInteractionWindow), "UnitsHolder", true, Ui),
            (typeof(Login), "resetPassParent", false, new[] { typeof(RectTransform), typeof(ScaleOutScript) }),
            (typeof(RankingWindow), "scrollManager", true, new[] { typeof(RectTransform), typeof(ScrollRect), typeof(EnhancedUI.CustomEnhancedScroller.CustomEnhancedScroller) }),
            (typeof(RankingWindow), "playerItemPrefab", false, new[] { typeof(RectTransform), typeof(UIRankItem) }),
            (typeof(RankingWindow), "guildItemPrefab", false, new[] { typeof(RectTransform), typeof(GuildItemScript) }),
            (typeof(MessagesWindowScript), "mainBadge/unreadMessagesTextMain", true, Ui),
            (typeof(MessagesWindowScript), "personalBadge/unreadMessagesTextPersonal", true, Ui),
            (typeof(MessagesWindowScript), "reportsBadge/unreadBattleReportsText", true, Ui),
            (typeof(MessagesWindowScript), "guildBadge/unreadMessagesTextGuild", true, Ui),
            (typeof(MessagesWindowScript), "systemBadge/unreadMessagesTextSystem", true, Ui),
            (typeof(MessagesWindowScript), "scroller", true, Ui),
            (typeof(MessagesWindowScript), "scroller/scrollerContent", true, new[] { typeof(RectTransform), typeof(UniversalScrollerOptimizaion), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter) }),
            (typeof(SocialWindowScript), "scrollManager", true, new[] { typeof(RectTransform), typeof(ScrollRect), typeof(EnhancedUI.CustomEnhancedScroller.CustomEnhancedScroller) }),
            (typeof(SocialInteractionWindow), "footerTimer/timeHolder", true, Ui),
            (typeof(PlayerProfileWindow), "guildRanking/guildRankingText", true, Ui),
            (typeof(PlayerProfileWindow), "guildRanking/guildRankingArrowUp", true, Ui),
            (typeof(PlayerProfileWindow), "playerNameInput", false, Ui),
            (typeof(PlayerProfileWindow), "avatarScroll/scrollerContent", true, Ui),
            (typeof(OptionsWindowScript), "changePassScaleIn", false, new[] { typeof(RectTransform), typeof(ScaleOutScript) }),
            (typeof(OptionsWindowScript), "changeLanguageScaleIn", false, new[] { typeof(RectTransform), typeof(ScaleOutScript) }),
            (typeof(MessagesWindowScript), "scrollManager", true, new[] { typeof(RectTransform), typeof(ScrollRect), typeof(EnhancedUI.CustomEnhancedScroller.CustomEnhancedScroller) }),
            (typeof(MessagesWindowScript), "convesationPrefab", false, new[] { typeof(RectTransform), typeof(ConvesationItemScript) }),
            (typeof(MessagesWindowScript), "battleReportItemPrefab", false, new[] { typeof(RectTransform), typeof(BattleReportItemScript) }),
            (typeof(MessagesWindowScript), "systemMessagePrefab", false, new[] { typeof(RectTransform), typeof(SystemMessageScript) }),
            (typeof(TakeSubRegionWindow), "negotiate/negotiateButton", true, Ui),
            (typeof(TakeSubRegionWindow), "buy/buyButton", true, Ui),
            (typeof(TakeSubRegionWindow), "buy/buyButton/buyButtonText", true, Ui),
            (typeof(TakeSubRegionWindow), "attack/attackButton", true, Ui),
            (typeof(OutpostWindow), "sos/sosButton", true, Ui),
            (typeof(QuestsWindow), "dailyQuests", false, Ui),
            (typeof(QuestsWindow), "dailyQuests/timeLeftDailyQuest", true, Ui),
            (typeof(QuestsWindow), "dailyQuests/economyDailyRewardText", true, Ui),
            (typeof(QuestsWindow), "dailyQuests/militaryDailyRewardText", true, Ui),
            (typeof(QuestsWindow), "economyRewardButton", true, new[] { typeof(RectTransform), typeof(Animator), typeof(SectionRewardAnimationEnd) }),
            (typeof(QuestsWindow), "militaryRewardButton", true, new[] { typeof(RectTransform), typeof(Animator), typeof(SectionRewardAnimationEnd) }),
            (typeof(QuestsWindow), "overallRewardButton", true, Ui),
            (typeof(QuestsWindow), "rewardsPopupScaleScript", false, new[] { typeof(RectTransform), typeof(ScaleOutScript) }),
            (typeof(QuestsWindow), "rewardsPopupScaleScript/popupTitle", true, Ui),
            (typeof(QuestsWindow), "rewardsPopupScaleScript/rewardsPopupLayout", true, Ui),
            (typeof(BuyResourceWindow), "workersParent", true, Ui),
            (typeof(BuyResourceWindow), "wealthParent", true, Ui),
            (typeof(RadialOverlay), "InProgressHolder", true, Ui),
            (typeof(RadialOverlay), "InProgressHolder/txtTimesLeft", true, Ui),
            (typeof(BottomButtonsManager), "btnFinishNow", true, Ui),
            (typeof(BottomButtonsManager), "btnFinishNow/txtFinishNowPrice", true, Ui),
            (typeof(BottomButtonsManager), "btnHealUnit", true, Ui),
            (typeof(BottomButtonsManager), "btnHealUnit/txtHeallPrice", true, Ui),
            (typeof(HeaderManager), "topPopulation", true, Ui),
            (typeof(HeaderManager), "topPopulation/txtPopulation", true, Ui),
            (typeof(SocialInteractionWindow), "footerTimer/timeHolder/txtTimeLeft", true, Ui),
            (typeof(SocialInteractionWindow), "shieldImage", true, Ui),
            (typeof(SocialInteractionWindow), "shieldImage/txtShieldTimer", true, Ui),
            (typeof(Login), "resetPassParent/resetPassInput", true, Ui),
        };

        // Screens and sub-panels that hold a window's parts, so that the parts show and hide with them: owner type,
        // [holder/]panel field, active at start, the parts under it (a name that is no field is a child the code finds by name).
        static readonly (Type owner, string panel, bool active, string[] parts)[] Panels =
        {
            (typeof(Login), "loadingScreen", true, new[] { "progressFill", "loadingFooterText" }),
            (typeof(Login), "mainView", false, new[] { "formsParent", "loginForm", "registerForm", "txtEmail", "txtPassword", "txtEmailRegister", "txtPasswordRegister",
                "txtConfirmPasswordRegister", "btnRegister", "btnLogin", "loginFacebookContainer", "registerFacebookContainer", "footer", "registrationAdvice" }),
            (typeof(TradeWindowScript), "subMenuTrade", false, new[] { "btnGuildTick", "guildOnlyGO", "leftFilterPlaceholder", "rightFilterPlaceholder", "leftFilterIcon",
                "rightFilterIcon", "leftFilterText", "rightFilterText", "leftFilterbtnClear", "rightFilterbtnClear", "leftFilterBuyText", "rightFilterSellText", "nothingFoundText" }),
            (typeof(TradeWindowScript), "subMenuCreateOffer", false, new[] { "leftCreatePlaceholder", "rightCreatePlaceholder", "leftCreateItemHolder", "rightCreateItemHolder",
                "createGuildOnlyTick", "makeOfferGuildOnlyGO", "leftResourceAmount", "rightResourceAmount", "leftCreateImage", "rightCreateImage", "txtLeftCreateAmount", "txtRightCreateAmount" }),
            (typeof(TradeWindowScript), "subMenuMyOffers", false, new string[0]),
            (typeof(TechnologyWindowScript), "DiscoveryPopup", false, new[] { "PopupTitle", "UnlockPopupTitle", "UnlockPopupResourcesHolder", "DiscoveryPointsText",
                "DiscoveryPointsProgress", "unlockCostHolder", "unlockDoneHolder", "UnlockDoneTextDiscovery", "UnlockDoneTextUnlock" }),
            (typeof(BattleWindow), "Middle", false, new[] { "StatusText", "txtRibon", "reportHeaderAttackTxt", "reportHeaderDefenderTxt", "AttackerUsername", "DefenderUsername",
                "AttackerGuildName", "DefenderGuildName", "AttackerProgressText", "DefenderProgressText" }),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/spendPointsHolder", true, new[] { "resourcesHolder", "spendPointsButtonsHolder", "txtSpendPointsLoading" }),
            (typeof(BuildWindowScript), "Slider", true, new[] { "SliderGroup" }),
            (typeof(BuildWindowScript), "WonderScreen", false, new[] { "WonderPointsText", "WonderPremiumPrice", "WonderRewardsScreen" }),
            (typeof(BuildWindowScript), "UpgradeScreen", false, new[] { "UpgradePointsText", "UpgradeCurrentLevel", "UpgradeBlueprintPrice", "UpgradeGoodsPrice", "UpgradeRewardsScreen" }),
            (typeof(TradeItemRow), "otherPlayerContainer", false, new[] { "iconGuildOnly", "txtPlayerName" }),
            (typeof(PlayerProfileWindow), "otherProfileParent", false, new[] { "playerIgnoredTick", "playerIgnoredText", "playerFriendsTick", "playerFriendsText", "sendMessageButton", "visitButton" }),
            (typeof(OutpostWindow), "SOSParent", false, new[] { "timerSOSParentText" }),
            (typeof(OutpostWindow), "noSOSParent", false, new[] { "timerNoSOSParentText" }),
            (typeof(GuildWindowScript), "searchKingdoms", false, new[] { "advancedSearchArea", "advancedSearchArrowUp", "advanceSearchArrowDown", "loadingImage", "acceptMembersToggleText",
                "acceptMembersToggle", "currentValueMinKingdomMembersCount", "currentValueMaxKingdomMembersCount", "minSliderMaxValue", "maxSliderMinValue", "minMembersCountSlider",
                "maxMembersCountSlider", "searchField", "nothingFoundText", "searchEraImage", "searchGuildCountryFlagChoosed", "searchGuildButton" }),
            (typeof(GuildWindowScript), "joinGuildScreen", false, new[] { "btnBack", "btnClose", "joinGuildScreenTitleText", "joinGuildScreenNameText", "joinGuildScreenDescriptionText",
                "joinGuildLocationImageDownloader", "joinGuildEraImage", "joinGuildScreenRankingText", "joinGuildAcceptableText", "joinGuildJoinButton", "joinGuildMembersButton" }),
            (typeof(GuildWindowScript), "myGuildScreen", false, new[] { "myGuildScreenTitleText", "myGuildScreenDetailsBtnText", "myGuildScreenNameText", "myGuildScreenDescriptionText",
                "myGuildScreenRankingText", "myGuildEraImage", "myGuildFlagDownloader" }),
            (typeof(GuildWindowScript), "myGuildScreen/normalUserParent", false, new string[0]),
            (typeof(GuildWindowScript), "myGuildScreen/superUserParent", false, new[] { "editNameInputField", "editDescriptionInputField", "superUserRankingText", "saveGuildButton",
                "editEraSmallImage", "editGuildCountryFlagChoosed", "editGuildFlagInfo", "editGuildFlagDownloader", "editGuildAcceptMemeberTick" }),
            (typeof(GuildWindowScript), "createGuildScreen", false, new[] { "createGuildButton", "createGuildWithGemsButton", "createGuildGemsText", "inputFieldCreateGuildName",
                "inputFieldCreateGuildDescription", "createGuildCountryFlagChoosed", "createEraSmallImage", "createGuildPriceWealthText", "createGuildPriceWorkersText", "createGuildAcceptMembersTick" }),
        };

        // Panels as Parts: the panel first, then each of its parts under it.
        static readonly (Type owner, string field, bool active, Type[] components)[] PanelParts =
            Panels.SelectMany(p => p.parts.Select(part => (p.owner, p.panel + "/" + part, true, Ui)).Prepend((p.owner, p.panel, p.active, Ui))).ToArray();

        // The snap strips (a ScrollerSnap on a scroll view whose content it snaps to whole screens): owner type, field, screens.
        static readonly (Type owner, string field, int screens)[] Strips =
        {
            (typeof(ChooseBannerWindowScript), "scrollerSnapForm", BannerForms),
            (typeof(ChooseBannerWindowScript), "scrollerSnapSybmol", BannerSymbols),
            (typeof(ChooseBannerWindowScript), "scrollerSnapColor", BannerColors),
            (typeof(GuildWindowScript), "scrollerSnap", Eras),
            (typeof(RankingWindow), "scrollerSnap", Eras),
        };

        // Strips as Parts.
        static readonly (Type owner, string field, bool active, Type[] components)[] StripParts =
            Strips.Select(s => (s.owner, s.field, true, new[] { typeof(RectTransform), typeof(ScrollRect) })).ToArray();

        // Objects the scene file has between an owner and its parts (a button holding its label): owner type, path, components.
        static readonly (Type owner, string path, Type[] components)[] Holders =
        {
            (typeof(TechnologyWindowScript), "DiscoveryPopup/spendPointsHolder/spendPointsButtonsHolder/btn1", new[] { typeof(RectTransform), typeof(Button) }),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/spendPointsHolder/spendPointsButtonsHolder/btn2", new[] { typeof(RectTransform), typeof(Button) }),
            (typeof(TechnologyWindowScript), "DiscoveryPopup/spendPointsHolder/spendPointsButtonsHolder/btn3", new[] { typeof(RectTransform), typeof(Button) }),
            (typeof(PlayerProfileWindow), "avatarScroll", new[] { typeof(RectTransform), typeof(ScrollRect) }),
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
            (typeof(ChatScript), "singleMessagePrefab"),
            (typeof(SocialScrollManager), "cellViewPrefab"),
            (typeof(GuildsScrollManager), "cellViewPrefab"),
            (typeof(GuildMembersScrollManager), "cellViewPrefab"),
            (typeof(TradesScrollManager), "cellViewPrefab"),
        };

        // Fields the scene file leaves empty: they hold Unity's null object, which the filling passes by.
        static readonly (Type owner, string field)[] Empty =
        {
            (typeof(GuiManager), "currentWindow"),
            (typeof(Battles), "WindowInstace"),
        };

        // Fields the scene file points at a component on another field's object ("" = the owner's own, ".." = its nearest parent's): owner type, field, holder field.
        static readonly (Type owner, string field, string holder)[] Shared =
        {
            (typeof(MessagesScrollManager), "scroller", ""),
            (typeof(RankingScrollManager), "scroller", ""),
            (typeof(QuestsWindow), "rectTransform", ""),
            (typeof(RankingWindow), "scroller", "scrollManager"),
            (typeof(UniversalScrollerOptimizaion), "scrollerRect", ".."),
            (typeof(TradesScrollManager), "scroller", ""),
            (typeof(MessagesWindowScript), "scrollManagerScroller", "scrollManager"),
            (typeof(SocialScrollManager), "scroller", ""),
            (typeof(GuildsScrollManager), "scroller", ""),
            (typeof(GuildsScrollManager), "guildWindow", ".."),
            (typeof(ChooseBannerWindowScript), "guildWindow", ".."),
            (typeof(GuildMembersScrollManager), "scroller", ""),
            (typeof(GuildMembersScrollManager), "guildWindow", ".."),
            (typeof(AnimateAlphaScript), "canvasGroup", ""),
            (typeof(SocialWindowScript), "scroller", "scrollManager"),
            (typeof(OptionsWindowScript), "changePassScaleOut", "changePassScaleIn"),
            (typeof(OptionsWindowScript), "changeLanguageScaleOut", "changeLanguageScaleIn"),
            (typeof(MessagesWindowScript), "scrollerRect", "scroller"),
            (typeof(MessagesWindowScript), "scrollerOptimizationScript", "scrollerContent"),
            (typeof(MessagesWindowScript), "scrollerVerticalGroup", "scrollerContent"),
            (typeof(MessagesWindowScript), "contentSizeFilter", "scrollerContent"),
            (typeof(InventoryWindowScript), "scrollerHorizontalGroup", "scrollerOptimizationScript"),
            (typeof(InventoryWindowScript), "contentSizeFilter", "scrollerOptimizationScript"),
            (typeof(CelebrationScript), "scaleInScript", ""),
            (typeof(CelebrationScript), "animator", ""),
            (typeof(UnitInfoWindow), "rectTransform", ""),
        };

        // Values the scene file sets on a part: owner type, field, the part's field, value.
        static readonly (Type owner, string field, string member, object value)[] Values =
        {
            (typeof(TradeWindowScript), "scrollManagerMyOffers", "isMyOffer", true),
        };

        // Tiles the scene file lays under a holder field (set by Parts): owner type, field, tile type, its id field, ids.
        static readonly (Type owner, string field, Type item, string idField, int[] ids)[] Tiles =
        {
            (typeof(TechnologyWindowScript), "ScrollContent", typeof(ResearchItem), "ResearchId", new[] { 57, 58, 59, 60 }),
        };

        // Objects the scene file gives a field, holding children that carry a component: owner type, field, child type, count.
        static readonly (Type owner, string field, Type child, int count)[] Children =
        {
            (typeof(BattleReportItemScript), "kingdomBanner", typeof(Image), 3),
            (typeof(UIRankItem), "guildBannerParent", typeof(Image), 3),
            (typeof(GuildItemScript), "guildBannerParent", typeof(Image), 3),
            (typeof(BattleWindow), "attackerBanner", typeof(Image), 3),
            (typeof(BattleWindow), "defenderBanner", typeof(Image), 3),
            (typeof(QuestsWindow), "economyRewardButton", typeof(Image), 2),
            (typeof(QuestsWindow), "militaryRewardButton", typeof(Image), 2),
            (typeof(QuestsWindow), "overallRewardButton", typeof(Image), 2),
            (typeof(GuildWindowScript), "joinGuildBannerParent", typeof(Image), 3),
            (typeof(PlayerProfileWindow), "kingdomFlag", typeof(Image), 3),
            (typeof(GuildWindowScript), "createGuildFlagParent", typeof(Image), 3),
            (typeof(GuildWindowScript), "editGuildFlagParent", typeof(Image), 3),
        };

        // Array (or list) fields the scene file fills: owner type, [holder/]field, number of elements (each a child object).
        static readonly (Type owner, string field, int count)[] Arrays =
        {
            (typeof(HeaderManager), "Ranking", 1),
            (typeof(MessagesWindowScript), "scaleInScripts", 4),
            (typeof(RankingWindow), "scaleInScripts", 6),
            (typeof(SocialWindowScript), "scaleInScripts", 3),
            (typeof(BattleReportItemScript), "goodsStolen", 3),
            (typeof(TechnologyWindowScript), "headerAgeImages", Eras),
            (typeof(TradeWindowScript), "scaleInScripts", 3),
            (typeof(BuyResourceWindow), "workersParent/buyButtonsWorkers", 4),
            (typeof(BuyResourceWindow), "wealthParent/buyButtonsWealth", 4),
            (typeof(BuyResourceWindow), "workersParent/workersAmountTexts", 4),
            (typeof(BuyResourceWindow), "wealthParent/wealthAmountTexts", 4),
            (typeof(BuyResourceWindow), "workersParent/workersPricesTexts", 4),
            (typeof(BuyResourceWindow), "wealthParent/wealthPricesTexts", 4),
            (typeof(BuyResourceWindow), "workersParent/workersDescriptions", 4),
            (typeof(BuyResourceWindow), "wealthParent/wealthDescriptions", 4),
            (typeof(MissingResourcesWindow), "resourceItems", 5),
            (typeof(GemsStore), "scaleItems", 7),
            (typeof(InventoryWindowScript), "prefabTypes", 4),
            (typeof(InventoryWindowScript), "scaleInScripts", 4),
            (typeof(InventoryWindowScript), "footerResources", 2),
            (typeof(InventoryWindowScript), "shieldButtons", 3),
            (typeof(TradeGoodsPopup), "bonusFrames", 5),
            (typeof(TradeGoodsPopup), "GoodsImages", 5),
            (typeof(TradeGoodsPopup), "GoodsName", 5),
            (typeof(TradeGoodsPopup), "GoodsAmount", 5),
            (typeof(ResearchItem), "myPath", 1),
            (typeof(TechnologyUnlockItem), "ResItems", 2),
            (typeof(HeaderManager), "Culture", 1),
            (typeof(HeaderManager), "Wealth", 1),
            (typeof(HeaderManager), "Workers", 1),
            (typeof(HeaderManager), "Gems", 1),
            (typeof(HeaderManager), "DiscoveryPoints", 1),
            (typeof(HeaderManager), "HealingPoints", 1),
            (typeof(HeaderManager), "WealthProgress", 1),
            (typeof(HeaderManager), "WorkersProgress", 1),
            (typeof(RadialOverlay), "InProgressHolder/progressResources", 2),
            (typeof(BuildWindowScript), "scaleInScripts", BuildCategories),
            (typeof(BuildWindowScript), "categoriesGlows", BuildCategories),
            (typeof(BuildWindowScript), "CategoriesImages", BuildCategories),
            (typeof(BuildWindowScript), "CategoriesTextImages", BuildCategories),
            (typeof(BuildWindowScript), "Ribons", BuildCategories),
            (typeof(UnitInfoWindow), "TypeIcons", 4),
            (typeof(BuildWindowScript), "WonderScreen/WonderScreenPicture", 9),
            (typeof(BuildWindowScript), "UpgradeScreen/UpdateScreenPicture", 9),
            (typeof(BuildWindowScript), "WonderScreen/WonderScreenResources", 3),
            (typeof(BuildWindowScript), "UpgradeScreen/UpdateScreenResources", 3),
            (typeof(BuildingsSounds), "MillitaryBuildings", 1),
            (typeof(WindowsSounds), "KingdomEvents", 1),
            (typeof(CampaignSounds), "TravelInProgressPopupAmbient", 1),
            (typeof(BattleWindow), "stars", 5),
            (typeof(BattleWindow), "Middle/resItems", 4),
            (typeof(BattleWindow), "Middle/resItemsText", 4),
            (typeof(BattleWindow), "Middle/resItemsScale", 4),
            (typeof(Clubman), "UnitAnimator", 3),
            (typeof(Clubman), "UnitProjectiles", 3),
            (typeof(Hunter), "UnitAnimator", 2),
            (typeof(Hunter), "MountAnimator", 2),
            (typeof(Hunter), "UnitProjectiles", 2),
            (typeof(RegionCanvas), "StarsActive", SubRegionsPerRegion),
            (typeof(RegionCanvas), "StarsInactive", SubRegionsPerRegion),
            (typeof(CampWindow), "scaleInScripts", 3),
            (typeof(ChangeBonusWindow), "goodsIcons", 5),
            (typeof(ChangeBonusWindow), "goodsNames", 5),
            (typeof(ChangeBonusWindow), "goodsToggles", 5),
            (typeof(ChangeBonusWindow), "goodsBonusAmountText", 5),
            (typeof(TutorialCampaign), "TimeMachineParts", 8),
            (typeof(TimeMachine), "LevelObject", 3),
            (typeof(GuildWindowScript), "featuresButtons", 4),
            (typeof(QuestsWindow), "scaleInScripts", 6),
            (typeof(QuestsWindow), "CategoriesNumbers", 6),
            (typeof(QuestsWindow), "CategoriesNew", 6),
            (typeof(QuestsWindow), "CategoriesGlows", 6),
            (typeof(QuestsWindow), "CategoriesPulse", 6),
            (typeof(QuestsWindow), "NewQuestMaterials", 6),
            (typeof(QuestsWindow), "Requirements", 3),
            (typeof(QuestsWindow), "dailyQuests/dailyQuestsItems", 8),
            (typeof(SkillsWindowScript), "skillsItemsParents", 3),
            (typeof(SkillsWindowScript), "skillsInfoParents", 3),
            (typeof(SkillsWindowScript), "maxLevelNotReachedParents", 3),
            (typeof(SkillsWindowScript), "levelTexts", 3),
            (typeof(SkillsWindowScript), "skillImages", 3),
            (typeof(EventsWindowScript), "eventItemsParents", 6),
            (typeof(EventsWindowScript), "eventInfoParents", 6),
            (typeof(EventsWindowScript), "eventImages", 6),
            (typeof(TreasuryScript), "playerSelection", 3),
            (typeof(RadialOverlayMilitary), "resources", 5),
            (typeof(RadialOverlayMilitary), "iconDone", 5),
        };

        // The campaign windows' cost and reward slots: resource items that scale in (owner type, field, count, the panel
        // field holding them or "").
        static readonly (Type owner, string field, int count, string panel)[] CampaignItems =
        {
            (typeof(VoyageWindow), "resourceItems", 4, ""),
            (typeof(TakeSubRegionWindow), "rewardResourceItems", 6, ""),
            (typeof(TakeSubRegionWindow), "costResourceItems", 6, ""),
            (typeof(OutpostWindow), "rewardsItems", 3, ""),
            (typeof(OutpostWindow), "costResourceItems", 5, "occupiedParent"),
        };

        // What the elements of an Arrays field carry besides their own type (a template starts inactive): owner type, field, active, components.
        static readonly (Type owner, string field, bool active, Type[] components)[] ArrayCarries =
        {
            (typeof(InventoryWindowScript), "prefabTypes", false, new[] { typeof(RectTransform), typeof(InventoryItemScript), typeof(ScaleInScript) }),
            (typeof(BattleWindow), "stars", false, new[] { typeof(RectTransform), typeof(Animator) }),
            (typeof(TimeMachine), "LevelObject", true, new[] { typeof(Animator) }),
            (typeof(BattleWindow), "resItemsText", true, new[] { typeof(RectTransform), typeof(Text) }),
            (typeof(InventoryWindowScript), "shieldButtons", true, new[] { typeof(RectTransform), typeof(ShieldItemScript), typeof(Button) }),
            (typeof(ResearchItem), "myPath", true, new[] { typeof(RectTransform), typeof(Image) }),
        };

        // Arrays whose elements each sit in a holder of their own (a badge the code hides, a button): owner type, field, the holder's components.
        static readonly (Type owner, string field, Type[] components)[] ArrayHolders =
        {
            (typeof(QuestsWindow), "CategoriesNumbers", Ui),
            (typeof(QuestsWindow), "CategoriesNew", new[] { typeof(RectTransform), typeof(Button) }),
        };

        // Array fields whose elements (tabs) each hold children the code shows and hides by index: owner type, field, children.
        static readonly (Type owner, string field, int children)[] ArrayChildren =
        {
            (typeof(SkillsWindowScript), "skillsItemsParents", 4),
            (typeof(EventsWindowScript), "eventItemsParents", 4),
        };

        // Objects a prefab's script (PrefabCarries) has for a field, as Parts (a prefab's number fields are its own, never the
        // scene's the filling would link): owner type, [holder/]field, active at start, components.
        static readonly (Type owner, string field, bool active, Type[] components)[] PrefabParts =
        {
            (typeof(GuildWindowScript), "treasuryScreen", false, new[] { typeof(RectTransform), typeof(TreasuryScript) }),
            (typeof(GuildWindowScript), "skillsScreen", false, new[] { typeof(RectTransform), typeof(SkillsWindowScript) }),
            (typeof(GuildWindowScript), "eventsScreen", false, new[] { typeof(RectTransform), typeof(EventsWindowScript) }),
            (typeof(GuildWindowScript), "bannerWindow", false, Ui),
            (typeof(EventsWindowScript), "costs/cost/costWorkers", true, Ui),
            (typeof(TreasuryScript), "guildWorkersText", true, Ui),
            (typeof(SkillsWindowScript), "guildWorkersText", true, Ui),
            (typeof(EventsWindowScript), "guildWorkersText", true, Ui),
            (typeof(TreasuryScript), "guildWealthText", true, Ui),
            (typeof(SkillsWindowScript), "guildWealthText", true, Ui),
            (typeof(EventsWindowScript), "guildWealthText", true, Ui),
            (typeof(TutorialCampaign), "Leonadro", true, Ui),
            (typeof(TutorialCampaign), "Leonadro/LeonardoDescription", true, Ui),
            (typeof(TutorialCampaign), "Leonadro/LeonardoContinuePulse", true, Ui),
            (typeof(TutorialCampaign), "Baloon", true, new[] { typeof(RectTransform), typeof(Image) }),
            (typeof(TutorialCampaign), "Baloon/txtBaloon", true, Ui),
            (typeof(GuildWindowScript), "searchKingdoms/guildsScrollManager", true, new[] { typeof(RectTransform), typeof(ScrollRect), typeof(EnhancedUI.CustomEnhancedScroller.CustomEnhancedScroller) }),
            (typeof(GuildWindowScript), "membersScreen", false, Ui),
            (typeof(GuildWindowScript), "membersScreen/membersScrollManager", true, new[] { typeof(RectTransform), typeof(ScrollRect), typeof(EnhancedUI.CustomEnhancedScroller.CustomEnhancedScroller) }),
        };

        // Missing prefabs (path) that carry a script of their own (the Prefabs table's fields find it there).
        static readonly (string path, Type carries)[] PrefabCarries =
        {
            ("GuiManager/goodsPopup", typeof(TradeGoodsPopup)),
            ("GuiManager/guildWindow", typeof(GuildWindowScript)),
            ("GuildsScrollManager/cellViewPrefab", typeof(GuildItemScript)),
            ("GuildMembersScrollManager/cellViewPrefab", typeof(GuildPlayerItemScript)),
            ("TradesScrollManager/cellViewPrefab", typeof(TradeItemRow)),
            ("Common/CampaignTutorial", typeof(TutorialCampaign)),
            ("Units/1_clubman", typeof(Clubman)),
            ("Units/2_hunter", typeof(Hunter)),
            ("Units/d1_wall", typeof(DefenseWall)),
        };

        // Where the canvas lays out the bars GuiManager slides in and out: the header at the top edge, the footer at the
        // bottom (centres; each 100 px tall).
        static readonly (string root, float y)[] Edges = { ("HeaderManager", Screen.height - 50f), ("FooterManager", 50f) };

        // What the missing prefabs of a Resources folder carry: their layer, a tap collider about the anchor (within one
        // iso square) and the children the scripts find by name; "Pads" starts inactive.
        static readonly (string folder, string[] children)[] PrefabContents =
        {
            ("Buildings", new[] { "Image", "Animation", "Pads/Pad" }),
            ("Units", new[] { "Pads/Pad" }),
        };

        /// <summary>
        /// Must run before any scene loads, since the builders it registers are what make each
        /// scene's objects; Session.Start calls it just before loading the first scene.
        /// </summary>
        public static void Register()
        {
            // What the project's settings and the missing art give: Analytics starts before the scene's other scripts
            // (script execution order); the radial panels' hide clips end with their AnimationHideDone event; the
            // building prefabs carry no BuildingOnScreen (Village adds it to the castle's own buildings).
            Frames.ExecutionOrder[typeof(Analytics)] = -100;
            // The key pairs a bool parameter name with the value being set, so setting "Visible"
            // to false on a radial panel's Animator raises AnimationHideDone; setting it to true
            // raises nothing through this entry.
            Animator.BoolClipEvents[("Visible", false)] = "AnimationHideDone";
            Resources.AddedByGame.Add(typeof(BuildingOnScreen));
            Resources.Contents = Contents;
            // The plain assignment above drops any callbacks set before, and the campaign callback
            // is chained after Contents, so each prefab path is offered to Contents first and then
            // to CampaignContents; each checks the path and leaves alone the ones it does not
            // handle.
            Resources.Contents += CampaignContents;
            foreach (string scene in Roots.Keys)
            {
                // A foreach variable is fresh on each pass, so each lambda keeps its own scene
                // name and the builder registered for "Village" builds Village rather than the
                // last key.
                SceneManager.RegisterBuilder(scene, () => Build(scene));
            }
        }

        /// <summary>
        /// The passes run in a fixed order because each reads what the earlier ones made: Links
        /// need the roots, the campaign items need GuiManager.allWindows, the parts pass needs
        /// links and windows in place (Made is called again at its start), and Dress comes last so
        /// Shared, Strips and Arrays find objects made as parts, e.g. RankingWindow.scroller taken
        /// from the scrollManager part.
        /// </summary>
        static void Build(string scene)
        {
            // Root objects by name, for the steps below that reach a root by name ("Main Camera",
            // "Canvas", "Campaign") and for the Links table's third column.
            Dictionary<string, GameObject> roots = new Dictionary<string, GameObject>();
            foreach ((string name, Type[] components) in Roots[scene])
            {
                // new GameObject(name, components) adds the listed components in order, so a root
                // such as Sounds carries all five sound scripts on one object.
                roots[name] = new GameObject(name, components);
            }
            // MainCamera is the tag Camera.main looks for, so the world-to-screen step of the show
            // command finds this camera.
            roots["Main Camera"].tag = "MainCamera";
            // Only roots this scene has are placed: Village has both bars, Campaign only the
            // header, Login neither. Each bar is centred at Screen.width / 2; on a 1080-high
            // screen the header's centre sits at y = 1030 and the footer's at 50.
            foreach ((string root, float y) in Edges.Where(e => roots.ContainsKey(e.root)))
            {
                roots[root].transform.position = new Vector3(Screen.width / 2f, y, 0f);
            }

            // Made lists the components of every root and its whole subtree, inactive ones too, so
            // a Links entry applies wherever its owner type sits; an entry whose target root this
            // scene lacks is passed over.
            foreach (Component c in Made(roots))
            {
                foreach ((Type owner, string field, string root) in Links.Where(l => l.owner.IsInstanceOfType(c) && roots.ContainsKey(l.root)))
                {
                    // Value hands the field what its type asks for: the root object for a
                    // GameObject field, its transform for a Transform field, otherwise the root's
                    // component of that type, which is null when the root lacks it.
                    Field(c, field).SetValue(c, Value(roots[root], Field(c, field).FieldType));
                }
            }

            // Only Village and Campaign have window maps, so other scenes get no allWindows array
            // here.
            if (Windows.TryGetValue(scene, out Dictionary<StaticData.Windows, Type> windows))
            {
                GuiManager gui = roots["Canvas"].GetComponent<GuiManager>();
                // The array is as long as the enum has members and each window goes to the slot of
                // its enum value's number, so every mapped value must be below that length; slots
                // a scene does not map stay null, e.g. all campaign windows in Village.
                gui.allWindows = new WindowScript[Enum.GetValues(typeof(StaticData.Windows)).Length];
                foreach (KeyValuePair<StaticData.Windows, Type> w in windows)
                {
                    // Each window is an active child of the Canvas named after its enum member
                    // (e.g. "Buildings"), carrying a RectTransform and its script; ComingSoon gets
                    // the plain WindowScript.
                    gui.allWindows[(int)w.Key] = (WindowScript)Make(roots["Canvas"], w.Key.ToString(), w.Value, true, Ui);
                }
            }

            if (scene == "Campaign")
            {
                // Regions are built before the parts pass, so their RegionCanvas and sub-region
                // components are among those it and Dress visit.
                BuildRegions(roots["Campaign"].GetComponent<Campaign>());
                GuiManager gui = roots["Canvas"].GetComponent<GuiManager>();
                foreach ((Type owner, string field, int count, string panel) in CampaignItems)
                {
                    // First takes the one window of that type; null slots are passed over since
                    // IsInstanceOfType(null) is false, and a table owner with no window in this
                    // map would throw here.
                    Component w = gui.allWindows.First(owner.IsInstanceOfType);
                    // With an empty panel the items sit straight on the window; otherwise the
                    // panel is made first, inactive, and set into its field when the window has
                    // one, so OutpostWindow's costResourceItems show only while occupiedParent is
                    // shown.
                    GameObject parent = panel == "" ? w.gameObject : MakePart(w, panel, false, Ui);
                    // The slots are named by field and index, e.g. resourceItems0 to
                    // resourceItems3 for VoyageWindow, each active with a RectTransform, a
                    // ScaleInScript and a ResourceItem, and stored as a ResourceItem array.
                    Field(w, field).SetValue(w, Enumerable.Range(0, count).Select(i => (ResourceItem)Make(parent, field + i, typeof(ResourceItem), true, typeof(RectTransform), typeof(ScaleInScript))).ToArray());
                }
                // The buy buttons carry their price label.
                foreach (WindowScript w in gui.allWindows.Where(x => x is OutpostWindow || x is ChangeBonusWindow))
                {
                    // The field receives the button's object itself, with a Text on that same
                    // object as its label, rather than a component.
                    Field(w, "buyButton").SetValue(w, Child(w.gameObject, "buyButton", typeof(RectTransform), typeof(Text)));
                }
                // The attack window's conditions title and separator, which the campaign tutorial hides by name.
                Child(gui.allWindows[(int)StaticData.Windows.TakeSubRegion].gameObject, "ConditionsTitlelbl", Ui);
                Child(gui.allWindows[(int)StaticData.Windows.TakeSubRegion].gameObject, "Separator_2", Ui);
            }

            // The list grows while it is walked (the loop reads made.Count on each turn), so
            // components of parts made for one component are visited later in the same pass; e.g.
            // the TimeMachine made as a Village part is reached afterwards and gets its building
            // below.
            List<Component> made = Made(roots);
            // A snapshot of the component types present before any part is made; it is not
            // updated, so a type made only as a part in this pass does not count as present for a
            // later entry.
            HashSet<Type> present = new HashSet<Type>(made.Select(c => c.GetType()));
            for (int i = 0; i < made.Count; i++)
            {
                Component c = made[i];
                // Panels come first, then strips, then Parts, so a panel exists before the Parts
                // entries that use it as a holder: "DiscoveryPopup" and
                // "DiscoveryPopup/spendPointsHolder" are made before the btn1 to btn3 labels, and
                // Holder then reuses them by name instead of making second copies.
                foreach ((Type owner, string path, bool active, Type[] components) in PanelParts.Concat(StripParts).Concat(Parts).Where(p => p.owner.IsInstanceOfType(c)))
                {
                    // Only the last segment names the field, and it is looked up on the owner
                    // component itself, not on its holder; for "shield/shieldTimer" the field is
                    // FooterManager.shieldTimer.
                    FieldInfo f = Field(c, path.Substring(path.LastIndexOf('/') + 1));
                    // A part is made when the name is no field at all (it becomes a plain child)
                    // or when the field's type is not one of the owner's assembly's types already
                    // present; a field typed, say, HeaderManager would be left alone in Village
                    // because that root exists there.
                    if (f == null || !(f.FieldType.Assembly == owner.Assembly && present.Contains(f.FieldType)))
                    {
                        // All components of the new object, its transform included, are appended
                        // so this loop reaches them in turn.
                        made.AddRange(MakePart(c, path, active, components).GetComponents<Component>());
                    }
                }
                foreach ((Type owner, string field) in Empty.Where(e => e.owner.IsInstanceOfType(c)))
                {
                    // The component is made on a temporary object, stored, and the object
                    // destroyed at once, so the field holds a non-null reference to a destroyed
                    // component rather than a plain null; BuildRegions fills Campaign.Regions[0]
                    // the same way.
                    GameObject gone = new GameObject(field, Field(c, field).FieldType);
                    Field(c, field).SetValue(c, gone.GetComponent(Field(c, field).FieldType));
                    UnityEngine.Object.DestroyImmediate(gone);
                }
                foreach ((Type owner, string field, string member, object value) in Values.Where(v => v.owner.IsInstanceOfType(c)))
                {
                    object part = Field(c, field).GetValue(c);
                    // GetField without binding flags finds public instance fields only; the part
                    // must already be in its field, which the parts loop above may have set
                    // earlier in this same iteration, as for
                    // TradeWindowScript.scrollManagerMyOffers.
                    part.GetType().GetField(member).SetValue(part, value);
                }
                foreach ((Type owner, string field, Type item, string idField, int[] ids) in Tiles.Where(t => t.owner.IsInstanceOfType(c)))
                {
                    foreach (int id in ids)
                    {
                        // The holder field must hold a GameObject; tiles are named by type and id
                        // (ResearchItem57 to ResearchItem60), each active with a RectTransform,
                        // and each gets its id written into its ResearchId field below.
                        Component tile = (Component)Make((GameObject)Field(c, field).GetValue(c), item.Name + id, item, true, Ui);
                        Field(tile, idField).SetValue(tile, id);
                    }
                }
                // The tactics and camp windows hold a unit pad for each unit type.
                if (c is TacticsWindow || c is CampInteractionWindow)
                {
                    // UnitsHolder must already hold a Transform, which the two UnitsHolder Parts
                    // entries give it earlier in this iteration; the pads come out as UnitItem1
                    // and UnitItem2 with UnitId 1 and 2.
                    foreach (int id in TacticsUnits)
                    {
                        ((UnitItem)Make(((Transform)Field(c, "UnitsHolder").GetValue(c)).gameObject, "UnitItem" + id, typeof(UnitItem), true, Ui)).UnitId = id;
                    }
                }
                // The scene gives the quest guide's camera a render texture, which QuestSystem.Awake releases.
                // The time machine stands beside the castle; a tap on it is a tap on a building of db id -1.
                if (c is TimeMachine)
                {
                    // The prefab is loaded from Resources and instantiated as a child of the
                    // TimeMachine; its folder matches the Buildings entry of PrefabContents, the
                    // one that lists Image, Animation and Pads children.
                    GameObject machine = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Buildings/time_machine"), c.transform);
                    // The iso point (14, 0) is turned into a position through
                    // Isometric.IsoToScreen and set as the world position, overriding the parent's
                    // origin.
                    machine.transform.position = Isometric.IsoToScreen(new Vector2(14f, 0f), true);
                    machine.AddComponent<BuildingOnScreen>().db_id = -1;
                }
                if (c is QuestSystem quests)
                {
                    // The camera was made by QuestSystem's particleCamera Parts entry earlier in
                    // this iteration; the texture matches the screen size and has no depth buffer
                    // (depth 0).
                    quests.particleCamera.targetTexture = new RenderTexture(Screen.width, Screen.height, 0);
                }
                // The inventory's scroll view holds its items in the content its optimization script sits on.
                if (c is InventoryWindowScript inventory)
                {
                    // Parts makes mainScroller before "mainScroller/scrollerOptimizationScript",
                    // so the second is a child of the first, found by name through Holder; its
                    // transform is a RectTransform because its Parts entry lists one.
                    inventory.mainScroller.content = (RectTransform)inventory.scrollerOptimizationScript.transform;
                }
                // The campaign's cloud drifts across the map and starts over at its left edge.
                if (c is CampaignCloudScript cloud)
                {
                    (cloud.startPosition_X, cloud.endPosition_X, cloud.speed) = (-25f, 50f, 0.5f);
                }
                // The social list scrolls across (SocialScrollManager lays its columns out in a row).
                if (c is SocialWindowScript social)
                {
                    // The scroller component comes from the scrollManager Parts entry, which lists
                    // CustomEnhancedScroller among its components.
                    social.scrollManager.GetComponent<EnhancedUI.CustomEnhancedScroller.CustomEnhancedScroller>().scrollDirection = EnhancedUI.CustomEnhancedScroller.CustomEnhancedScroller.ScrollDirectionEnum.Horizontal;
                }
            }
            // Dress runs on a fresh list of every component, including those the parts pass made
            // and the tiles and pads added above.
            foreach (Component c in Made(roots))
            {
                Dress(c);
            }
        }

        // What the tables give a component once the objects are made: its prefabs with their scripts, arrays, children, strips, shared parts.
        static void Dress(Component c)
        {
            // The prefab path is the table owner's type name and the field, e.g.
            // "GuiManager/guildWindow", loaded as the field's type; PrefabCarries is keyed by the
            // same path form, which is how the guild window prefab gets its GuildWindowScript.
            foreach ((Type owner, string field) in Prefabs.Where(p => p.owner.IsInstanceOfType(c)))
            {
                Field(c, field).SetValue(c, Resources.Load(owner.Name + "/" + field, Field(c, field).FieldType));
            }
            // Arrays first, then the counted children of the Children table; both read holders
            // that the parts pass has already made, such as workersParent.
            FillArrays(c);
            FillChildren(c);
            foreach ((Type owner, string field, int screens) in Strips.Where(s => s.owner.IsInstanceOfType(c)))
            {
                // The StripParts entry made this object with a ScrollRect and, since the field's
                // type is a script, the ScrollerSnap too; the snap's MainScrollRect is the
                // ScrollRect's content object, not the ScrollRect.
                ScrollerSnap strip = (ScrollerSnap)Field(c, field).GetValue(c);
                (strip.Screens, strip.ScreenWidth, strip.GridSpacing) = (screens, StripScreenWidth, StripSpacing);
                strip.MainScrollRect = strip.GetComponent<ScrollRect>().content.gameObject;
            }
            foreach ((Type owner, string field, string holder) in Shared.Where(h => h.owner.IsInstanceOfType(c)))
            {
                Type type = Field(c, field).FieldType;
                // "" takes the component from the owner's own object, ".." the first one of that
                // type on the owner's parent or any object above it (GetComponentsInParent starts
                // at the object it is called on), and any other name the component on the object
                // of that holder field, which must hold a component; e.g.
                // MessagesWindowScript.scrollerRect comes from the object in its scroller field.
                // The result is null when nothing matches.
                Field(c, field).SetValue(c, holder == ".." ? c.transform.parent.gameObject.GetComponentsInParent<Component>().FirstOrDefault(type.IsInstanceOfType)
                    : (holder == "" ? c.gameObject : ((Component)Field(c, holder).GetValue(c)).gameObject).GetComponent(type));
            }
        }

        /// <summary>
        /// For each Arrays entry the elements are made under the path's holder and the field is set
        /// to a new array or list holding them, in index order.
        /// </summary>
        static void FillArrays(Component c)
        {
            foreach ((Type owner, string path, int count) in Arrays.Where(a => a.owner.IsInstanceOfType(c)))
            {
                string field = path.Substring(path.LastIndexOf('/') + 1);
                // Holder reuses holders already made by name, e.g. workersParent from its Parts
                // entry for "workersParent/buyButtonsWorkers", and makes any it does not find.
                GameObject parent = Holder(c, path);
                (Type, string, bool active, Type[] components) carries = ArrayCarries.FirstOrDefault(a => a.owner.IsInstanceOfType(c) && a.field == field);
                Type type = Field(c, field).FieldType;
                // A list field's element type is its first generic argument, so a List of Text
                // gets Text elements just as a Text array would.
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                // An array is filled by index and a list by Add, which is why the loop below
                // branches on the same test.
                System.Collections.IList items = type.IsArray ? Array.CreateInstance(element, count) : (System.Collections.IList)Activator.CreateInstance(type);
                // carries is the default tuple when no ArrayCarries entry names this field, so
                // elements are then active and carry only their own type; with an entry, e.g.
                // BattleWindow.stars, the five stars start inactive with a RectTransform and an
                // Animator. The entry is matched by field name alone, so the path
                // "Middle/resItemsText" matches resItemsText.
                for (int i = 0; i < count; i++)
                {
                    // A single element takes the field's own name (HeaderManager's Culture object
                    // is "Culture"); more take the index, e.g. stars0 to stars4. An element that
                    // is neither a component nor a GameObject is loaded from Resources at
                    // owner/name, e.g. QuestsWindow/NewQuestMaterials0.
                    string name = count == 1 ? field : field + i;
                    // With no ArrayHolders entry the default tuple leaves components null and the
                    // element sits straight under the holder; with one, each element gets its own
                    // holder named after it, e.g. CategoriesNew0Holder carrying a Button.
                    Type[] holder = ArrayHolders.FirstOrDefault(a => a.owner.IsInstanceOfType(c) && a.field == field).components;
                    // An asset element (a Material) is a blank asset, not a scene object.
                    object item = !typeof(Component).IsAssignableFrom(element) && element != typeof(GameObject) ? Resources.Load(owner.Name + "/" + name, element)
                        : Make(holder == null ? parent : Child(parent, name + "Holder", holder), name, element, carries.components == null || carries.active, carries.components ?? Type.EmptyTypes);
                    // With no ArrayChildren entry the default count is 0 and no children are made;
                    // SkillsWindowScript's three skillsItemsParents get four each, named
                    // skillsItemsParents0_0 to skillsItemsParents2_3.
                    for (int k = 0; k < ArrayChildren.FirstOrDefault(a => a.owner.IsInstanceOfType(c) && a.field == field).children; k++)
                    {
                        Child(((Component)item).gameObject, field + i + "_" + k, Ui);
                    }
                    if (type.IsArray) items[i] = item; else items.Add(item);
                }
                Field(c, field).SetValue(c, items);
            }
        }

        // A prefab's script gets its PrefabParts ([holder/]field), theirs in turn, then Dress.
        static void AddParts(Component c)
        {
            // Unlike the parts pass in Build there is no check for types already present, so every
            // matching entry is made; the recursion gives each new component its own parts and
            // dresses it before its owner, e.g. TreasuryScript gets guildWorkersText and
            // guildWealthText and is dressed before GuildWindowScript is.
            foreach ((Type owner, string path, bool active, Type[] components) in PanelParts.Concat(StripParts).Concat(PrefabParts).Where(p => p.owner.IsInstanceOfType(c)))
            {
                // ForEach visits every component of the new object, its transform included;
                // components no table names only pass through an empty Dress.
                Array.ForEach(MakePart(c, path, active, components).GetComponents<Component>(), AddParts);
            }
            Dress(c);
        }

        // The object for a "[holder/]field" path under a component, set in that field (a name that is no field is a plain child).
        static GameObject MakePart(Component c, string path, bool active, Type[] components)
        {
            GameObject parent = Holder(c, path);
            string name = path.Substring(path.LastIndexOf('/') + 1);
            FieldInfo f = Field(c, name);
            // Make returns the object, its transform or the component, whichever the field's type
            // takes; a name with no field becomes a plain GameObject child and nothing is set.
            object part = Make(parent, name, f?.FieldType ?? typeof(GameObject), active, components);
            f?.SetValue(c, part);
            // A Transform field's value is a Component, so its gameObject is returned the same way
            // as a script's.
            return part as GameObject ?? ((Component)part).gameObject;
        }

        // The holder of a "[holder/]field" path under a component's object, made where it is missing (with what Holders gives it).
        static GameObject Holder(Component c, string path)
        {
            GameObject parent = c.gameObject;
            // Every segment but the last is a holder; "a/b/field" walks a, then b, and returns b.
            string[] holders = path.Split('/').SkipLast(1).ToArray();
            for (int i = 0; i < holders.Length; i++)
            {
                string at = string.Join("/", holders.Take(i + 1));
                // Each level reuses a direct child of that name when one exists, so entries
                // sharing a prefix share holders; otherwise it makes one with the Holders
                // components for the path so far, or a plain UI object. For
                // ".../spendPointsButtonsHolder/btn1/btnText1" the level whose path ends in "btn1"
                // gets a RectTransform and a Button.
                parent = parent.transform.Find(holders[i])?.gameObject
                    ?? Child(parent, holders[i], Holders.FirstOrDefault(h => h.owner.IsInstanceOfType(c) && h.path == at).components ?? Ui);
            }
            return parent;
        }

        static void FillChildren(Component c)
        {
            foreach ((Type owner, string field, Type child, int count) in Children.Where(h => h.owner.IsInstanceOfType(c)))
            {
                // The holder is reused when an object of that name already sits under the owner,
                // as QuestsWindow's economyRewardButton does from its Parts entry; otherwise a
                // plain UI child is made.
                GameObject holder = c.transform.Find(field)?.gameObject ?? Child(c.gameObject, field, Ui);
                for (int i = 0; i < count; i++)
                {
                    // Children are named by field and index, e.g. attackerBanner0 to
                    // attackerBanner2, each with a RectTransform and the table's component.
                    Child(holder, field + i, typeof(RectTransform), child);
                }
                // The field then takes the holder in whatever form its type needs: object,
                // transform or component.
                Field(c, field).SetValue(c, Value(holder, Field(c, field).FieldType));
            }
        }

        /// <summary>
        /// Each prefab path is checked against every case, so one path can match more than one:
        /// "Buildings/HealthBar" gets its progress child here and, its folder being Buildings, also
        /// the layer, collider and children of the folder step below.
        /// </summary>
        static void Contents(string path, GameObject prefab)
        {
            // A social column holds two entries; each keeps its cooldown bars in holders it shows and hides.
            if (path == "SocialScrollManager/cellViewPrefab")
            {
                SocialItemsColumn column = prefab.AddComponent<SocialItemsColumn>();
                // Each entry is a SocialItemScript on its own child of the column, built with its
                // cooldown holders by SocialEntry.
                column.First = SocialEntry(prefab, "First");
                column.Second = SocialEntry(prefab, "Second");
            }
            // The rituals window shows and hides the badge holding the reward amount.
            if (path == "GuiManager/ritualsWindow")
            {
                // The rewardBadge holder is kept in no field; only rewardAmountText under it is
                // set.
                prefab.AddComponent<RitualsWindow>().rewardAmountText = (Text)Make(Child(prefab, "rewardBadge", Ui), "rewardAmountText", typeof(Text), true, Ui);
            }
            // The tutorial: each text and the clubman card in the panel the steps show and hide; its own pulses.
            if (path == "Common/Tutorial")
            {
                Tutorial tutorial = prefab.AddComponent<Tutorial>();
                tutorial.Leonadro = Child(prefab, "Leonadro", Ui);
                // Texts and pulses are TextAnimation and PulseEffect scripts on UI children; the
                // description sits under the Leonadro panel and the balloon text under Baloon, so
                // showing or hiding a panel carries its text with it.
                tutorial.LeonardoDescription = (TextAnimation)Make(tutorial.Leonadro, "LeonardoDescription", typeof(TextAnimation), true, Ui);
                tutorial.Baloon = (RectTransform)Child(prefab, "Baloon", typeof(RectTransform), typeof(Image)).transform;
                tutorial.txtBaloon = (TextAnimation)Make(tutorial.Baloon.gameObject, "txtBaloon", typeof(TextAnimation), true, Ui);
                tutorial.Tactics = Child(prefab, "Tactics", Ui);
                // The clubman card is a UnitItem under the Tactics panel, and the username field
                // an InputField under TutorialUserInput.
                tutorial.clubman = (UnitItem)Make(tutorial.Tactics, "clubman", typeof(UnitItem), true, Ui);
                tutorial.TutorialUserInput = Child(prefab, "TutorialUserInput", Ui);
                tutorial.TutorialUsername = (InputField)Make(tutorial.TutorialUserInput, "TutorialUsername", typeof(InputField), true, Ui);
                tutorial.LeonardoContinuePulse = (PulseEffect)Make(prefab, "LeonardoContinuePulse", typeof(PulseEffect), true, Ui);
                tutorial.AttackPulseEffect = (PulseEffect)Make(prefab, "AttackPulseEffect", typeof(PulseEffect), true, Ui);
            }
            // A building's health bar in battle: Battles finds its fill by name.
            if (path == "Buildings/HealthBar")
            {
                // The fill is named "progress" and carries an Image; no field is set.
                Child(prefab, "progress", typeof(RectTransform), typeof(Image));
            }
            // Scripts from PrefabCarries are added before the folder step, so a unit's script,
            // e.g. Clubman on "Units/1_clubman", is dressed with its UnitAnimator and
            // UnitProjectiles arrays of three before the Pads child is added.
            foreach ((string prefabPath, Type carries) in PrefabCarries.Where(p => p.path == path))
            {
                AddParts(prefab.AddComponent(carries));
            }
            // The folder is the path up to and including its last slash, so "Units/2_hunter"
            // matches Units, while a path with no slash gives "" and a deeper one such as
            // "Units/a/b" gives "Units/a/", neither matching.
            foreach ((string folder, string[] children) in PrefabContents.Where(p => path.Substring(0, path.LastIndexOf('/') + 1) == p.folder + "/"))
            {
                // The layer is the one named like the folder.
                prefab.layer = LayerMask.NameToLayer(folder);
                // The collider is 1 wide and 0.5 high about the prefab's origin.
                prefab.AddComponent<BoxCollider2D>().size = new Vector2(1f, 0.5f);
                foreach (string child in children)
                {
                    GameObject parent = prefab;
                    foreach (string name in child.Split('/'))
                    {
                        // A segment is reused when a child of that name exists, else made with a
                        // SpriteRenderer; every segment, the intermediate Pads included, then
                        // shows the sprite loaded from the prefab's own path, so all of a prefab's
                        // children show the same sprite.
                        parent = parent.transform.Find(name)?.gameObject ?? Child(parent, name, typeof(SpriteRenderer));
                        parent.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(path);
                    }
                }
                // Every PrefabContents entry lists "Pads/Pad", so Pads exists here; it is hidden
                // only after its Pad child has been made and given its sprite.
                prefab.transform.Find("Pads").gameObject.SetActive(false);
            }
        }

        // What the campaign's missing prefabs carry: a sub-region's icon is what a tap hits (its tag and collider) and
        // glows; a fort shows its title and timer.
        static void CampaignContents(string path, GameObject prefab)
        {
            // Any path starting with "Campaign/Island" matches, whatever follows.
            if (path.StartsWith("Campaign/Island"))
            {
                prefab.tag = "SubRegion";
                prefab.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
                // The Glow child carries nothing but its transform.
                Child(prefab, "Glow");
            }
            else if (path == "Campaign/Fort")
            {
                // Title and TimerText carry a Text; the background is a plain UI object.
                Child(prefab, "Title", typeof(RectTransform), typeof(Text));
                Child(prefab, "TimerBackground", Ui);
                Child(prefab, "TimerText", typeof(RectTransform), typeof(Text));
            }
        }

        static SocialItemScript SocialEntry(GameObject column, string name)
        {
            SocialItemScript entry = (SocialItemScript)Make(column, name, typeof(SocialItemScript), true, Ui);
            // The two cooldown holders are kept in no field; each holds its bar Image and its
            // label, so hiding a holder hides both.
            GameObject action = Child(entry.gameObject, "actionCooldown", Ui), attack = Child(entry.gameObject, "attackCooldown", Ui);
            entry.actionCooldownProgress = (Image)Make(action, "actionCooldownProgress", typeof(Image), true, Ui);
            entry.txtCooldownLabel = (Text)Make(action, "txtCooldownLabel", typeof(Text), true, Ui);
            entry.attackCooldownProgress = (Image)Make(attack, "attackCooldownProgress", typeof(Image), true, Ui);
            entry.txtAttackCooldown = (Text)Make(attack, "txtAttackCooldown", typeof(Text), true, Ui);
            return entry;
        }

        // Campaign.Regions is indexed by region id (in a row, three an island),
        // each region's SubRegions by the sub-region's place; sub-regions show when the region opens.
        static void BuildRegions(Campaign campaign)
        {
            // The length is 22, so ids 1 to 21 index directly and slot 0 takes the placeholder
            // below.
            campaign.Regions = new CampaignRegion[CampaignRegions + 1];
            // Element 0 is left empty in the scene file: Unity's null object, which the filling passes by.
            GameObject none = new GameObject("Region0", typeof(CampaignRegion));
            campaign.Regions[0] = none.GetComponent<CampaignRegion>();
            UnityEngine.Object.DestroyImmediate(none);
            for (int r = 1; r <= CampaignRegions; r++)
            {
                // Each region is an active child of the Campaign object carrying a CampaignRegion
                // and a PolygonCollider2D, tagged "Region".
                CampaignRegion region = (CampaignRegion)Make(campaign.gameObject, "Region" + r, typeof(CampaignRegion), true, typeof(PolygonCollider2D));
                region.tag = "Region";
                // Regions sit in one row 3.4 apart at y = -1: region 1 at x = -21.8, region 2 at
                // -18.4, region 21 at -21.8 + 20 × 3.4 = 46.2.
                region.transform.position = new Vector3(-21.8f + (r - 1) * 3.4f, -1f, 0f);
                // The camera goes to the region's own centre at zoom 2.
                region.CameraPosition = region.transform.position;
                region.CameraZoom = 2f;
                // A square collider 3.2 wide about the centre, so neighbouring regions, 3.4 apart,
                // leave a 0.2 gap between their colliders.
                region.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(-1.6f, -1.6f), new Vector2(1.6f, -1.6f), new Vector2(1.6f, 1.6f), new Vector2(-1.6f, 1.6f) };
                // A plain object made inactive; the sub-regions under it are active themselves but
                // hidden with it.
                region.SubRegionsParent = (GameObject)Make(region.gameObject, "SubRegionsParent", typeof(GameObject), false);
                // The RegionCanvas gets its StarsActive and StarsInactive arrays of five later, in
                // Dress.
                region.RegionCanvasScript = (RegionCanvas)Make(region.gameObject, "RegionCanvasScript", typeof(RegionCanvas), true, Ui);
                region.SubRegions = new CampaignSubRegion[SubRegionsPerRegion];
                for (int s = 0; s < SubRegionsPerRegion; s++)
                {
                    // Sub-regions carry only their CampaignSubRegion; slot s is named SubRegion(s
                    // + 1).
                    region.SubRegions[s] = (CampaignSubRegion)Make(region.SubRegionsParent, "SubRegion" + (s + 1), typeof(CampaignSubRegion), true);
                    // They lie along the region's x axis at -1.4, -0.7, 0, 0.7 and 1.4, inside the
                    // collider's ±1.6.
                    region.SubRegions[s].transform.localPosition = new Vector3(-1.4f + 0.7f * s, 0f, 0f);
                }
                campaign.Regions[r] = region;
            }
        }

        // Every component of the objects built so far.
        static List<Component> Made(Dictionary<string, GameObject> roots)
        {
            // GetComponentsInChildren(true) includes components on inactive objects, so parts
            // under hidden panels are found; each call walks the hierarchy anew and includes
            // objects made since the last.
            return roots.Values.SelectMany(g => g.GetComponentsInChildren<Component>(true)).ToList();
        }

        static FieldInfo Field(Component owner, string name)
        {
            // Without DeclaredOnly the lookup sees public fields of base classes but not their
            // private ones; it returns null when the name matches no field, which MakePart and the
            // parts pass treat as "no field", while the other callers expect the field to exist.
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            // worldPositionStays false keeps the child's local position at zero, so it sits at its
            // parent's origin.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A child object for a field of the given type, carrying that type (when a script) and the extras;
        // returns what the field takes: the object, its transform or the component.
        static object Make(GameObject parent, string name, Type type, bool active, params Type[] extras)
        {
            // A script is any component except a Transform: a field typed RectTransform or
            // Transform adds nothing beyond the extras, and a GameObject field adds nothing at
            // all.
            bool script = typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type);
            // The extras come first, so a UI object's RectTransform is on it before its script,
            // e.g. RectTransform, then ScaleInScript, then ResourceItem for a campaign slot.
            GameObject go = Child(parent, name, script ? extras.Append(type).ToArray() : extras);
            // active is applied after all components are on.
            go.SetActive(active);
            return Value(go, type);
        }

        /// <summary>
        /// A Transform-typed field gets go.transform; any other type goes through GetComponent,
        /// which yields null when the object lacks that component.
        /// </summary>
        static object Value(GameObject go, Type type)
        {
            return type == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(type) ? go.transform : (object)go.GetComponent(type);
        }
    }
}
