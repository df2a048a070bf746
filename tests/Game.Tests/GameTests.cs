/*
 * The game's own jobs at class level (G3 to G19): mode progress, screens, skip, end-of-game
 * display, the skin shop and its popups, no-ads purchase, achievements, race and ghosts, themes,
 * analytics, Game Center, quick actions, the debug console, data patches and the coin burst. Each
 * test loads the game scene as it holds the game's objects (camera and borders, the managers, the
 * canvases, the shop pages, the popups), built here with placeholder art, and drives it by the
 * calls a button, key or command makes, with the game server stand-in behind the SDK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.GameTools.PatternSpawner;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Achievements.Model;
using Com.LuisPedroFonseca.ProCamera2D;
using MobileConsole;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;
using Mode = LevelsManager.GameMode;

namespace Game.Tests
{
    public class GameTests : ServerTest
    {
        static readonly string[] SkinIds = { "basic", "panda", "bunny", "alien", "ninja", "robot", "astronaut", "knight", "pirate", "cowboy", "wizard", "viking", "samurai", "pharaoh", "king", "queen" };
        readonly List<string> log = new List<string>();

        /// <summary>Each test starts logged out, with no achievements in memory (both are static and outlive a test).</summary>
        public GameTests()
        {
            EngineLoop.LogSink = log.Add;
            Account.Logout();
            Await(AchievementsCatalogue.Get(false, forceReset: true));
        }

        public override void Dispose()
        {
            EngineLoop.LogSink = null;
            base.Dispose();
        }

        #region Scene
        /// <summary>Loads the game scene (a restart rebuilds it the same way) and runs frames until the shop has its skins and cells.</summary>
        GameManager LoadGame(Action<GameManager> setup = null)
        {
            EngineLoop.RegisterScene("Game", () => BuildScene(setup));
            SceneManager.LoadScene("Game");
            RunUntil(() => GameManager.Instance.shopManager.skins != null);
            EngineLoop.Run(2);
            return GameManager.Instance;
        }

        /// <summary>What quitting and launching again does: a new world, PlayerPrefs read back from their file, nothing in memory.</summary>
        GameManager Relaunch(Action<GameManager> setup = null)
        {
            EngineLoop.Reset();
            PlayerPrefs.Reload();
            foreach (string field in new[] { "_entries", "_savedTexts" })
                ((IDictionary)typeof(DataCache).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Await(AchievementsCatalogue.Get(false, forceReset: true));
            return LoadGame(setup);
        }

        static void BuildScene(Action<GameManager> setup)
        {
            var cam = new GameObject("Main Camera").AddComponent<Camera>();
            foreach (Type t in new[] { typeof(ProCamera2D), typeof(ProCamera2DNumericBoundaries), typeof(ProCamera2DForwardFocus) }) cam.gameObject.AddComponent(t);
            foreach (string border in new[] { "CameraLimitsBottom", "CameraLimitsLeft", "CameraLimitsRight" })
                Child(cam, border).AddComponent<SpriteRenderer>().gameObject.AddComponent<BoxCollider2D>();
            PlayerController.camera = cam;

            var go = new GameObject("GameManager");
            var gm = go.AddComponent<GameManager>();
            gm.camera = cam;
            gm.modeManager = go.AddComponent<ModeManager>();
            gm.modeManager.unlockModes = new Dictionary<Mode, ModeEnabler>
            {
                [Mode.Normal] = Enabler(go, Mode.Normal, 0, 60), [Mode.Challenge] = Enabler(go, Mode.Challenge, 10, 3), [Mode.Race] = Enabler(go, Mode.Race, 20, 2),
            };
            gm.levelManager = go.AddComponent<LevelsManager>();
            go.AddComponent<CameraBoundariesSetter>();
            UIManager ui = gm.uiManager = Fill(go.AddComponent<UIManager>());
            ui.shopCanvas.SetActive(false);
            gm.analyticsManager = go.AddComponent<AnalyticsManager>();
            gm.colorChanger = Fill(go.AddComponent<ColorChanger>());
            gm.colorChanger.cameraBackground = cam;
            for (int i = 0; i < 5; i++) gm.colorChanger.levelColors.Add(new LevelColors { CameraBackgroundColor = new Color(i / 10f, 0, 0) });
            gm.colorChanger.challengeLevelColor.CameraBackgroundColor = new Color(0, 0, 1);
            gm.adsManager = go.AddComponent<AdsManager>();
            gm.adsManager.displays = new[] { DisplayType.None, DisplayType.PopupRate, DisplayType.Interstitial };
            gm.achievementManager = go.AddComponent<AchievementManager>();
            gm.patcher = go.AddComponent<Patcher>();

            // The race: ghost saves, two podium rows, the medal coins.
            var race = go.AddComponent<RaceGhostsManager>();
            race.saver = ScriptableObject.CreateInstance<GhostSaver>();
            race.saver.saves = new Dictionary<int, Dictionary<GhostDifficulty, List<GhostSave>>>();
            race.medalsEarned = new[] { 10, 5 };
            race.difficultiesWeightList = new List<Dictionary<GhostDifficulty, int>> { new Dictionary<GhostDifficulty, int> { [GhostDifficulty.Beginner] = 1 } };
            GameObject[] rows = { Child(ui.raceEndGameHolder, "Row0"), Child(ui.raceEndGameHolder, "Row1") };
            T[] Row<T>(string name) where T : Component => rows.Select(r => Child(r, name).AddComponent<T>()).ToArray();
            Row<Image>("BGBorder");
            ui.RaceEndGameRankNames = Row<TextMeshProUGUI>("Name");
            ui.RaceEndGameRankNbMedalsTexts = Row<TextMeshProUGUI>("Medals");
            ui.RaceEndGameRankNbMedalsImages = Row<Image>("Medal");
            ui.RaceEndGameFinishDances = Row<Animator>("Dance");
            ui.delayBetweenLinesAnimations = new[] { 0f, 0.2f };
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            CollectedMoneyAnimator coins = ui.collectedMoneyAnimator = Child(ui.raceEndGameHolder, "Coins").AddComponent<CollectedMoneyAnimator>();
            coins.prefab = Child(prefabs, "Coin").AddComponent<Image>().gameObject.AddComponent<EasingTransition>();
            coins.totalDuration = 1f;
            coins.radiusDuration = coins.moveDuration = 0.5f;

            // The shop: a scriptable per skin (asset name = product id), the cell prefab, one page per kind.
            ShopManager shop = gm.shopManager = Fill(go.AddComponent<ShopManager>());
            foreach (string id in SkinIds)
            {
                var s = ScriptableObject.CreateInstance<PlayerSkinScriptable>();
                ((UnityEngine.Object)s).name = id;
                s.name = char.ToUpper(id[0]) + id.Substring(1);
                s.danceAnimatorController = new RuntimeAnimatorController();
                shop.skinScriptables.Add(s);
            }
            shop.cellPrefab = Fill(Child(prefabs, "PlayerCell").AddComponent<PlayerCell>());
            shop.shopScrollView = Child(ui.shopCanvas, "ScrollView").AddComponent<PagedScrollView>();
            shop.shopScrollView.content = Child(shop.shopScrollView, "Content").transform;
            for (int i = 0; i < 5; i++) Child(shop.shopScrollView.content, ((SkinType)i).ToString());
            Child(ui.mainMenuCanvas, "LevelText").AddComponent<LevelNumberTextInit>();

            var ads = new GameObject("Ads").AddComponent<MoPubProvider>();
            foreach (string platform in new[] { "androidPhone", "androidTablet" })
            {
                object ids = typeof(MoPubProvider).GetField(platform, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ads);
                ids.GetType().GetField("isActive", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ids, true);
            }
            new GameObject("GameCenter").AddComponent<GameCenterManager>();
            var popups = new GameObject("Popups");
            foreach (Type t in new[] { typeof(SkinPopupManager), typeof(RewardedSkinPopupManager), typeof(NoAdsPopupManager) }) Fill(popups.AddComponent(t));
            setup?.Invoke(gm);
        }

        /// <summary>A mode's entry, gated by Normal progress, with a pattern spawner holding that many level definitions.</summary>
        static ModeEnabler Enabler(GameObject go, Mode mode, int levelToUnlock, int levels)
        {
            var spawner = Child(go, mode + "Patterns").AddComponent<PatternSpawnerManager>();
            var law = new StageLaw();
            FieldInfo defs = typeof(StageLaw).GetField("LevelDefinitions", BindingFlags.Instance | BindingFlags.NonPublic);
            var list = (IList)Activator.CreateInstance(defs.FieldType);
            for (int i = 0; i < levels; i++) list.Add(Activator.CreateInstance(defs.FieldType.GetGenericArguments()[0], true));
            defs.SetValue(law, list);
            typeof(PatternSpawnerManager).GetField("secondLaw", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(spawner, law);
            return new ModeEnabler { mode = mode, inMode = Mode.Normal, levelToUnlock = levelToUnlock, patternSpawner = spawner };
        }

        static GameObject Child(Component parent, string name) => Child(parent.gameObject, name);

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>Gives every empty public field of a scene type (object, text, image, animator, material) its own child object, as the scene does.</summary>
        static T Fill<T>(T c) where T : Component
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object v = f.GetValue(c);
                if (v is UnityEngine.Object o ? o != null : v != null) continue;
                Type t = f.FieldType;
                if (t == typeof(GameObject)) f.SetValue(c, Child(c, f.Name));
                else if (t == typeof(Material)) f.SetValue(c, new Material((Shader)null));
                else if (t == typeof(Text) || t == typeof(TextMeshProUGUI) || t == typeof(Image) || t == typeof(Animator)) f.SetValue(c, Child(c, f.Name).AddComponent(t));
            }
            return c;
        }

        static Skin SkinOf(GameManager gm, string id) => gm.shopManager.GetSkinWithId(id);

        static Dictionary<Mode, ModeEnabler> Modes(GameManager gm) => gm.modeManager.unlockModes;

        static void Escape()
        {
            Input.SetKey(KeyCode.Escape, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.Escape, false);
            EngineLoop.Step();
        }

        /// <summary>Plays the rewarded ad stand-in through the shop for the skin, once it has one loaded.</summary>
        static bool WatchRewarded(GameManager gm, Skin skin)
        {
            RunUntil(() => AdsCenter.Instance.IsRewardedReady);
            bool? watched = null;
            gm.shopManager.WatchRewarded(skin, b => watched = b);
            RunUntil(() => watched != null);
            return watched.Value;
        }
        #endregion

        #region G3 Modes
        [Fact]
        public void ModesUnlockAfterTheirNormalLevelsAndKeepProgressAcrossARelaunch()
        {
            GameManager gm = LoadGame();
            UIManager ui = gm.uiManager;
            ui.UpdateChallengeUI();
            ui.UpdateRaceUI();
            Assert.True(ui.ChallengeModeLocked.activeSelf && ui.RaceModeLocked.activeSelf);
            Assert.Equal("LEVEL 10", ui.ChallengeLockedLevelText.text);

            Modes(gm)[Mode.Normal].SetCurrentLevel(10);
            Assert.False(Modes(gm)[Mode.Challenge].isUnlocked());
            Modes(gm)[Mode.Normal].IncrementCurrentLevel();
            ui.UpdateChallengeUI();
            ui.UpdateRaceUI();
            Assert.False(ui.ChallengeModeLocked.activeSelf);
            Assert.True(ui.ChallengeModeNewImg.activeSelf && ui.RaceModeLocked.activeSelf);

            Modes(gm)[Mode.Challenge].SetCurrentLevel(4);
            ui.UpdateChallengeUI();
            Assert.True(ui.ChallengeModeFinished.activeSelf);
            Assert.Equal("3 / 3", ui.ChallengeFinishedLevelText.text);

            gm = Relaunch();
            Assert.Equal(11, Modes(gm)[Mode.Normal].GetCurrentLevel());
            Assert.True(Modes(gm)[Mode.Challenge].isUnlocked() && Modes(gm)[Mode.Challenge].isFinished());
            Assert.False(Modes(gm)[Mode.Race].isUnlocked());
        }
        #endregion

        #region G4 Screens
        [Fact]
        public void EscapeAndButtonsSwitchScreensAndTimeScale()
        {
            GameManager gm = LoadGame();
            UIManager ui = gm.uiManager;
            ui.inGameCanvas.SetActive(true);
            Escape();
            Assert.True(ui.pauseCanvas.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Escape();
            Assert.False(ui.pauseCanvas.activeSelf);
            Assert.Equal(1f, Time.timeScale);

            ui.GoToShop();
            EngineLoop.Step();
            Assert.True(ui.shopCanvas.activeSelf && !ui.inGameCanvas.activeSelf);
            Assert.Equal((int)SkinType.Levels, gm.shopManager.shopScrollView.CurrentPage());
            Escape();
            Assert.True(ui.mainMenuCanvas.activeSelf && !ui.shopCanvas.activeSelf);

            ui.endGameCanvas.SetActive(true);
            ui.GoToHome();
            Assert.True(ui.mainMenuCanvas.activeSelf && !ui.endGameCanvas.activeSelf);
        }
        #endregion

        #region G5 Skip
        [Fact]
        public void SkipLevelPlaysTheRewardedAdThenEndsTheLevel()
        {
            GameManager gm = LoadGame();
            RunUntil(() => AdsCenter.Instance.IsRewardedReady);
            gm.uiManager.inGameCanvas.SetActive(true);
            gm.SkipLevel();
            Assert.Equal(0f, Time.timeScale);
            RunUntil(() => gm.uiManager.endGameCanvas.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("Level 1 / 10", gm.uiManager.endText.text);
            Assert.Equal(2, (int)DataCache.GetValue("NormalCurrentLevel"));
            Assert.Contains(log, l => l.Contains("Rewarded") && l.Contains("Skip"));
        }
        #endregion

        #region G6 End-of-game display
        [Fact]
        public void EndGameDisplayFollowsTheGamesFinishedCount()
        {
            GameManager gm = LoadGame(g => { g.adsManager.minDelayBetweenInterstials = 0; g.adsManager.adOnFirstGame = true; });
            RunUntil(() => AdsCenter.Instance.IsInterstitialReady);
            Assert.False(Await(gm.adsManager.ShowEndGameDisplay()));
            Assert.True(Await(gm.adsManager.ShowEndGameDisplay()));
            Assert.Contains(log, l => l.Contains("RATE_POPUP"));
            Assert.True(Await(gm.adsManager.ShowEndGameDisplay()));
            Assert.Equal(1, (int)DataCache.GetValue("AdsShownCountKey"));
            Assert.Equal(3, (int)DataCache.GetValue("nubmerOfGamesFinishedKey"));
        }
        #endregion

        #region G7 Shop
        [Fact]
        public void ShopShowsEachSkinStateAndKeepsTheSelectionAcrossARelaunch()
        {
            GameManager gm = LoadGame();
            ShopManager shop = gm.shopManager;
            Assert.Equal(SkinIds, shop.skins.Select(s => s.product.ProductId));
            Assert.Equal("basic", shop.selected.product.ProductId);
            Assert.Equal("1/16", shop.nbUnlockedText.text);
            PlayerCell Cell(string id) => SkinOf(gm, id).cell;
            Assert.True(Cell("basic").selectedObj.activeSelf);
            Assert.Equal("LEVEL 5", Cell("ninja").levelUnlockText.text);
            Assert.Equal("CHALLENGE\n3", Cell("pirate").challengeUnlockText.text);
            Assert.Equal("10", Cell("viking").raceUnlockText.text);
            Assert.Equal("3", Cell("panda").adUnlockText.text);
            Assert.True(Cell("king").premiumLockedObj.activeSelf && Cell("ninja").levelLockedObj.activeSelf);
            Assert.Same(shop.shopScrollView.content.GetChild((int)SkinType.Challenges), Cell("pirate").transform.parent);

            Cell("ninja").Select();
            Assert.Same(SkinOf(gm, "ninja"), shop.previewSkin);
            Assert.Equal("basic", shop.selected.product.ProductId);

            Await(SkinOf(gm, "ninja").product.AddQuantity(1));
            shop.UpdateShopUI();
            Assert.Equal("2/16", shop.nbUnlockedText.text);
            Assert.True(Cell("ninja").unlockedObj.activeSelf);
            Cell("ninja").Select();
            RunUntil(() => shop.selected.product.ProductId == "ninja");
            Assert.True(Cell("ninja").selectedObj.activeSelf && Cell("basic").unlockedObj.activeSelf);

            gm = Relaunch();
            Assert.Equal("ninja", gm.shopManager.selected.product.ProductId);
            Assert.Equal(2, gm.shopManager.nbUnlocked);
        }
        #endregion

        #region G8 Rewarded skin popup
        [Fact]
        public void RewardedPopupShowsEveryThirdGameAndItsAdsUnlockTheSkin()
        {
            GameManager gm = LoadGame();
            RunUntil(() => AdsCenter.Instance.IsRewardedReady);
            var popup = RewardedSkinPopupManager.Instance;
            popup.ShowRandomRewarded();
            popup.ShowRandomRewarded();
            Assert.False(popup.animator.GetBool("Show"));
            popup.ShowRandomRewarded();
            Assert.True(popup.animator.GetBool("Show"));
            Skin shown = gm.shopManager.skins.Single(s => s.GetFinishAnimatorController() == popup.danceAnimator.runtimeAnimatorController);
            Assert.Equal(SkinType.Rewarded, shown.GetType());

            int ads = shown.GetThreshold();
            for (int i = 1; i < ads; i++)
            {
                Assert.True(WatchRewarded(gm, shown));
                Assert.Equal((ads - i).ToString(), shown.cell.adUnlockText.text);
            }
            RunUntil(() => AdsCenter.Instance.IsRewardedReady);
            popup.WatchRewarded();
            RunUntil(() => shown.product.IsOwned);
            EngineLoop.Step();
            Assert.True(gm.uiManager.shopCanvas.activeSelf);
            Assert.Equal((int)SkinType.Rewarded, gm.shopManager.shopScrollView.CurrentPage());
            Assert.Contains(log, l => l.Contains("UNLOCK:" + shown.product.ProductId.ToUpper()));
        }
        #endregion

        #region G9 No ads
        [Fact]
        public void NoAdsPurchaseFailsUnpaidAndWhenPaidRemovesAdsAndGivesThePremiumSkins()
        {
            GameManager gm = LoadGame();
            Assert.ThrowsAny<Exception>(() => Await(gm.adsManager.buyNoAds()));
            Assert.False(gm.adsManager.hasNoAds);
            Assert.False(gm.uiManager.shopScrollViewBlockerButton.activeSelf);
            Assert.ThrowsAny<Exception>(() => Await(gm.adsManager.RestorePurchases()));

            StandardPurchasingModule.PaidForTests = true;
            try
            {
                Assert.True(Await(gm.adsManager.buyNoAds()));
            }
            finally { StandardPurchasingModule.PaidForTests = false; }
            Assert.True(gm.adsManager.hasNoAds);
            RunUntil(() => SkinOf(gm, "king").product.IsOwned && SkinOf(gm, "queen").product.IsOwned);
            Assert.True(gm.uiManager.shopCanvas.activeSelf);
            EngineLoop.Run(40);
            Assert.Equal((int)SkinType.Premium, gm.shopManager.shopScrollView.CurrentPage());
            Assert.True(Relaunch().adsManager.hasNoAds);
        }
        #endregion

        #region G10 Achievements
        [Fact]
        public void ClearingTheFifthLevelUnlocksItsSkinAndShowsIt()
        {
            GameManager gm = LoadGame();
            Modes(gm)[Mode.Normal].SetCurrentLevel(5);
            gm.uiManager.ShowEndGame();
            RunUntil(() => SkinOf(gm, "ninja").product.IsOwned);
            EngineLoop.Step();
            var popup = SkinPopupManager.Instance;
            Assert.True(popup.animator.GetBool("Show"));
            Assert.Same(SkinOf(gm, "ninja").GetFinishAnimatorController(), popup.danceAnimator.runtimeAnimatorController);
            Assert.Equal(2, gm.shopManager.nbUnlocked);
            Assert.False(SkinOf(gm, "robot").product.IsOwned);
        }
        #endregion

        #region G11 G12 Race and ghosts
        [Fact]
        public void ARecordedGhostRacesThePlayerWhoseRankEarnsMedalsAndASkin()
        {
            GameManager gm = LoadGame();
            RaceGhostsManager race = RaceGhostsManager.Instance;
            GhostSaver saver = race.saver;

            // G12: a run is recorded and saved for each spawn point of race level 0.
            var runner = new GameObject("Runner").AddComponent<Ghostable2D>();
            saver.saveReplay = true;
            saver.difficultyToSave = GhostDifficulty.Beginner;
            foreach (int spawn in new[] { 0, 1 })
            {
                GhostTool2D.instance.startRecording(new[] { runner }, PlayerGhostController.NameToRecord);
                for (int i = 0; i < 60; i++) { runner.transform.position = new Vector3(i, 0, 0); EngineLoop.Step(); }
                GhostTool2D.instance.stopRecording(PlayerGhostController.NameToRecord);
                saver.spawnPointToSave = spawn;
                saver.SaveLastReplay();
            }
            Assert.Equal(2, saver.saves[0][GhostDifficulty.Beginner].Count);
            saver.saveReplay = false;

            // G11: the ghost runs the level; the player finishes first.
            gm.levelManager.SetMode(Mode.Race);
            int playerSpawn = race.Init(0);
            var count = Child(Child(new GameObject("PlayerSpawn"), "Canvas"), "CountText").AddComponent<Text>();
            race.SetupStartingUI(Vector2.zero, count);
            bool started = false;
            race.StartRace(() => started = true);
            RunUntil(() => started);
            Assert.Equal("GO", count.text);
            race.PlayerFinished();
            Assert.Equal("1st", gm.uiManager.levelClearedText.text);
            RunUntil(() => gm.uiManager.RacePlayerFinishedText.text.Contains(": 2"));
            Assert.Equal("Me: 1\nBasic: 2\n", gm.uiManager.RacePlayerFinishedText.text);

            gm.uiManager.ShowEndGame();
            Assert.Equal("10", gm.uiManager.RaceEndGameRankNbMedalsTexts[0].text);
            Assert.Equal("5", gm.uiManager.RaceEndGameRankNbMedalsTexts[1].text);
            RunUntil(() => SkinOf(gm, "viking").product.IsOwned);
            Assert.Equal(10, Await(gm.achievementManager.GetNbMedals()));
            Assert.Equal(2, Modes(gm)[Mode.Race].GetCurrentLevel());
        }
        #endregion

        #region G13 Themes
        [Fact]
        public void ThemeChangesEveryNbLevelsToChangeAndIsRemembered()
        {
            GameManager gm = LoadGame();
            Camera cam = gm.colorChanger.cameraBackground;
            Assert.Equal(new Color(0, 0, 0), cam.backgroundColor);
            Modes(gm)[Mode.Normal].SetCurrentLevel(10);
            gm.colorChanger.SetLevelColor();
            Assert.Equal(new Color(0, 0, 0), cam.backgroundColor);
            Modes(gm)[Mode.Normal].SetCurrentLevel(11);
            gm.colorChanger.SetLevelColor();
            Assert.Equal(new Color(0.1f, 0, 0), cam.backgroundColor);
            gm.levelManager.SetMode(Mode.Challenge);
            Assert.Equal(new Color(0, 0, 1), cam.backgroundColor);

            Assert.Equal(new Color(0.1f, 0, 0), Relaunch().colorChanger.cameraBackground.backgroundColor);
        }
        #endregion

        #region G14 Analytics
        [Fact]
        public void LevelStartAndEndReachTheAnalyticsProviders()
        {
            GameManager gm = LoadGame();
            gm.levelManager.SetMode(Mode.Challenge);
            Modes(gm)[Mode.Challenge].SetCurrentLevel(2);
            log.Clear();
            gm.analyticsManager.SendStart();
            gm.analyticsManager.SendEnd(true);
            Assert.Contains(log, l => l.StartsWith("[GameAnalytics]") && l.Contains("Start") && l.Contains("challenge"));
            Assert.Contains(log, l => l.StartsWith("[GameAnalytics]") && l.Contains("Complete") && l.Contains("challenge"));
            Assert.Contains(log, l => l.StartsWith("[Facebook]"));
        }
        #endregion

        #region G15 Game Center
        [Fact]
        public void GameCenterSignedOutGivesNoScoresAndTheirSyncKeepsLocalProgress()
        {
            DataCache.CacheValue("NormalCurrentLevel", 7);
            GameManager gm = LoadGame();
            var gc = GameCenterManager.Instance;
            Assert.False(gc.isLoggedIn);
            GameCenterManager.GameCenterData data = Await(gc.GetCurrentGCScores());
            Assert.Equal(0, data.levels + data.medals);
            RunUntil(() => (bool)DataCache.GetValue("PatchGCAndMixDataKey", false));
            Assert.Equal(7, Modes(gm)[Mode.Normal].GetCurrentLevel());
        }
        #endregion

        #region G16 Quick actions
        [Fact]
        public void QuickActionsFollowProgressAndShortcutsRoundTripThroughJson()
        {
            DataCache.CacheValue("NormalCurrentLevel", 12);
            GameManager gm = LoadGame();
            var quick = new GameObject("QuickActions").AddComponent<QuickActionsManager>();
            quick.shortcuts = new[] { "StartNextLevel", "StartNextLevelHardcore", "StartNextLevelRace" }
                .Select(t => new DynamicShortcut { type = t, title = "Play \"now\"/", icon = (UIApplicationShortcutIconType)3 }).ToArray();
            EngineLoop.Step();
            Assert.Equal(new[] { "Level 12", "Challenge 1", "Race 1" }, quick.shortcuts.Select(s => s.subtitle));

            var list = new DynamicShortcutList { shortcuts = quick.shortcuts.ToList() };
            DynamicShortcutList back = DynamicShortcutList.FromJson(list.ToJson());
            Assert.Equal(list.ToJson(), back.ToJson());
            Assert.Equal("Play \"now\"/", back.shortcuts[1].title);
            Assert.Equal((UIApplicationShortcutIconType)3, back.shortcuts[2].icon);
        }
        #endregion

        #region G17 Console
        [Fact]
        public void ConsoleCommandsChangeLevelsMedalsSkinsAndData()
        {
            GameManager gm = LoadGame();
            var gate = new GameObject("Console").AddComponent<ConsoleDisplayer>();
            bool? enabled = null;
            gate.OnActivateConsoleEvent.AddListener(b => enabled = b);
            gate.Awake();
            Assert.False(enabled);

            gm.uiManager.mainMenuCanvas.SetActive(true);
            Assert.True(LogConsole.ExecuteCommand("Data/Set Level", new Dictionary<string, string> { ["mode"] = "Normal", ["level"] = "21" }));
            Assert.Equal("LEVEL 21", gm.uiManager.mainMenuCanvas.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.False(gm.uiManager.RaceModeLocked.activeSelf);
            LogConsole.ExecuteCommand("Data/Set Medals", new Dictionary<string, string> { ["level"] = "30" });
            RunUntil(() => SkinOf(gm, "samurai").product.IsOwned);
            Assert.Equal(30, Await(gm.achievementManager.GetNbMedals()));
            LogConsole.ExecuteCommand("Data/Unlock All");
            RunUntil(() => gm.shopManager.nbUnlocked == SkinIds.Length);
            LogConsole.ExecuteCommand("System/App Info");
            Assert.Contains(log, l => l.StartsWith("App name:"));

            LogConsole.ExecuteCommand("Data/No Ads", new Dictionary<string, string> { ["activateNoAds"] = "true" });
            RunUntil(() => GameManager.Instance != gm && GameManager.Instance != null && GameManager.Instance.shopManager.skins != null);
            gm = GameManager.Instance;
            EngineLoop.Step();
            Assert.True(gm.adsManager.hasNoAds);
            Assert.Equal(21, Modes(gm)[Mode.Normal].GetCurrentLevel());

            LogConsole.ExecuteCommand("Data/Reset Data");
            RunUntil(() => GameManager.Instance != gm && GameManager.Instance != null && GameManager.Instance.shopManager.skins != null);
            gm = GameManager.Instance;
            EngineLoop.Step();
            Assert.Equal(1, Modes(gm)[Mode.Normal].GetCurrentLevel());
            Assert.False(gm.adsManager.hasNoAds);
        }
        #endregion

        #region G18 Patches
        [Fact]
        public void EachDataPatchRunsOnce()
        {
            DataCache.CacheValue("CurrentLoadedLevel", 7);
            DataCache.CacheValue("ChallengeCurrentLevel", 4);
            GameManager gm = LoadGame();
            RunUntil(() => (bool)DataCache.GetValue("PatchGCAndMixDataKey", false));
            Assert.Equal(7, (int)DataCache.GetValue("NormalCurrentLevel"));
            RunUntil(() => SkinOf(gm, "pirate").product.IsOwned);
            foreach (string key in new[] { "ShopAchievementLevelPatchKey2", "ShopChallengeAchievementLevelPatchKey", "PatchRewardedSkinsUnlockKey", "PatchCurrentLevelSaveKey" })
                Assert.True((bool)DataCache.GetValue(key, false), key);

            DataCache.CacheValue("CurrentLoadedLevel", 9);
            Modes(gm)[Mode.Challenge].SetCurrentLevel(7);
            Await(gm.patcher.StartPatching());
            EngineLoop.Run(5);
            Assert.Equal(7, (int)DataCache.GetValue("NormalCurrentLevel"));
            Assert.False(SkinOf(gm, "cowboy").product.IsOwned);
        }
        #endregion

        #region G19 Coin burst
        [Fact]
        public void CoinBurstFliesEachCoinToTheTargetThenRemovesIt()
        {
            GameManager gm = LoadGame();
            CollectedMoneyAnimator coins = gm.uiManager.collectedMoneyAnimator;
            var from = new GameObject("From").transform;
            var to = new GameObject("To").transform;
            to.position = new Vector3(4, 2, 0);
            coins.prefab.gameObject.AddComponent<Landing>();
            Landing.Positions.Clear();
            float start = Time.time;
            coins.Animate(from, to, 5);
            var flying = coins.GetComponentsInChildren<EasingTransition>();
            Assert.Equal(new[] { 0f, 0.2f, 0.4f, 0.6f, 0.8f }, flying.Select(c => c.delayToStart));
            EngineLoop.Step();
            Assert.True(flying[0].GetComponent<Image>().enabled);
            Assert.False(flying[4].GetComponent<Image>().enabled);
            RunUntil(() => coins.transform.childCount == 0);
            Assert.Equal(5, Landing.Positions.Count);
            Assert.All(Landing.Positions, p => Assert.True(Vector3.Distance(p, to.position) < 0.001f));
            Assert.InRange(Time.time - start, 1.8f, 2f);
        }
        /// <summary>Notes where each coin is when it is removed.</summary>
        class Landing : MonoBehaviour
        {
            public static readonly List<Vector3> Positions = new List<Vector3>();

            void OnDestroy() => Positions.Add(transform.position);
        }
        #endregion

        #region Faults in the rules
        [Fact]
        public void ALockedSkinCannotBeSelectedAndAnAdNotShownCountsNothing()
        {
            GameManager gm = LoadGame();
            Skin panda = SkinOf(gm, "panda");
            Assert.ThrowsAny<Exception>(() => Await(panda.Select()));
            Assert.Equal("basic", gm.shopManager.selected.product.ProductId);
            Assert.True(WatchRewarded(gm, panda));
            Assert.False(AdsCenter.Instance.IsRewardedReady);
            bool? watched = null;
            gm.shopManager.WatchRewarded(panda, b => watched = b);
            RunUntil(() => watched != null);
            Assert.False(watched);
            Assert.Equal(2, panda.GetRemainingThreshold());
        }

        [Fact]
        public void NoAdsPlayersGetNoEndGameDisplayAndUseNoSlot()
        {
            DataCache.CacheValue(AdsManager.noAdsKey, true);
            GameManager gm = LoadGame(g => g.adsManager.minDelayBetweenInterstials = 0);
            Assert.True(gm.adsManager.hasNoAds);
            Assert.False(Await(gm.adsManager.ShowEndGameDisplay()));
            Assert.False(Await(gm.adsManager.ShowInterstitial()));
            Assert.Equal(0, (int)DataCache.GetValue("nubmerOfGamesFinishedKey", 0));
        }
        #endregion
    }
}
