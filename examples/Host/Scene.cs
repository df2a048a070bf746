/* The scenes as the engine would load them: the objects and components each scene holds, with the
 * serialized fields the scripts read and blank placeholder art. BuildGame registers the game scene, the
 * hub (AlreNorHUB) and the template scene, and loads the game scene. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AlreNor.Hub;
using AlreNor.Hub.Rank;
using AlreNor.Services.DevTools.SceneNavigation.Unity;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.GameTools.PatternSpawner;
using AlreNor.Services.GameTools.Sound;
using AlreNor.Services.GameTools.Sound.models;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Services.MetaGame.HubApps;
using AlreNor.Services.MetaGame.Ranking;
using AlreNor.Services.MetaGame.Money.Unity;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.UI.Unity;
using AlreNor.Template;
using AlreNor.Template.Achievements;
using AlreNor.Template.Inventory;
using AlreNor.Template.Shop;
using Com.LuisPedroFonseca.ProCamera2D;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Mode = LevelsManager.GameMode;

namespace Host
{
    /// <summary>
    /// Builds each scene in code when it loads. Child, Add, Btn and Fill create the objects, while
    /// Get, Set, List and Item reach private serialized fields by reflection, along dotted paths.
    /// </summary>
    public static class Scene
    {
        public const string Game = "Game", Hub = "AlreNorHUB", Template = "Template";
        /// <summary>The skin product ids of shop_catalogue.json: one PlayerSkinScriptable asset each.</summary>
        static readonly string[] SkinIds = "basic panda bunny alien ninja robot astronaut knight pirate cowboy wizard viking samurai pharaoh king queen".Split(' ');
        /// <summary>
        /// One 4x4 texture and one sprite are shared by every placeholder; Fill gives these same
        /// instances to each empty Sprite and Texture2D field.
        /// </summary>
        static readonly Texture2D Texture = new Texture2D(4, 4);
        static readonly Sprite Blank = Sprite.Create(Texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Registers the scenes the code loads and loads the game scene.</summary>
        public static GameManager BuildGame()
        {
            // Each builder is registered under its scene name before LoadScene(Game) asks for the
            // game scene.
            EngineLoop.RegisterScene(Game, BuildGameScene);
            EngineLoop.RegisterScene(Hub, BuildHub);
            EngineLoop.RegisterScene(Template, BuildTemplate);
            SceneManager.LoadScene(Game);
            return GameManager.Instance;
        }

        #region Game scene
        static void BuildGameScene()
        {
            // Splash waits for the level manager, then shows the menu.
            new GameObject("Splash").AddComponent<Splash>();
            var prefabs = new GameObject("Prefabs");
            // Prefabs is inactive, so its children act only as templates that are copied.
            prefabs.SetActive(false);
            var cam = new GameObject("Main Camera").AddComponent<Camera>();
            cam.gameObject.AddComponent<ProCamera2D>();
            cam.gameObject.AddComponent<ProCamera2DNumericBoundaries>();
            cam.gameObject.AddComponent<ProCamera2DForwardFocus>();
            // Three camera limit children (Bottom, Left and Right) each get the blank sprite and a
            // BoxCollider2D.
            foreach (string side in new[] { "Bottom", "Left", "Right" })
            {
                var border = Add<SpriteRenderer>(cam.gameObject, "CameraLimits" + side);
                border.sprite = Blank;
                border.gameObject.AddComponent<BoxCollider2D>();
            }
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var mopub = new GameObject("MoPub").AddComponent<MoPubProvider>();
            // The dotted paths reach nested serialized fields of MoPubProvider through Set.
            Set(mopub, "androidPhone.isActive", true);
            Set(mopub, "androidTablet.isActive", true);
            new GameObject("GameCenterManager").AddComponent<GameCenterManager>();
            var sound = new GameObject("SoundManager").AddComponent<SoundManagerComponent>();
            sound.Mixers = new[] { "Music", "Fx" }.Select(id => new IdentifiedMixer(new AudioMixerGroup(), id)).ToList();
            sound.Snapshots = new[] { "TEST", "MUTE" }.Select(id => new IdentifiedSnapshot(new AudioMixerSnapshot(), id)).ToList();
            // Clips in the "Music" category get SoundType.Music; every other category's clips get
            // SoundType.FX.
            sound.AudioClips = new[] { ("Music", new[] { "Theme" }), ("Fx", new[] { "Drum", "Bell" }) }
                .Select(c => new AudioClipsCategory(c.Item2.Select(id => new IdentifiedAudioClip(new AudioClip(), id, c.Item1 == "Music" ? SoundType.Music : SoundType.FX)).ToList(), c.Item1)).ToList();

            var go = new GameObject("GameManager");
            var gm = go.AddComponent<GameManager>();
            gm.camera = cam;
            gm.levelManager = go.AddComponent<LevelsManager>();
            go.AddComponent<CameraBoundariesSetter>();
            gm.modeManager = go.AddComponent<ModeManager>();
            // The single pattern is shared by all three modes.
            PatternController pattern = Pattern(prefabs);
            // Normal unlocks at level 0 with 10 levels, Challenge at 3 with 3 levels, and Race at
            // 5 with 2 levels.
            gm.modeManager.unlockModes = new Dictionary<Mode, ModeEnabler>
            {
                [Mode.Normal] = Enabler(go, Mode.Normal, 0, 10, pattern),
                [Mode.Challenge] = Enabler(go, Mode.Challenge, 3, 3, pattern),
                [Mode.Race] = Enabler(go, Mode.Race, 5, 2, pattern),
            };
            gm.analyticsManager = go.AddComponent<AnalyticsManager>();
            gm.colorChanger = go.AddComponent<ColorChanger>();
            gm.colorChanger.cameraBackground = cam;
            // This adds three colors whose red part is 0, 0.2 and 0.4.
            for (int i = 0; i < 3; i++) gm.colorChanger.levelColors.Add(new LevelColors { CameraBackgroundColor = new Color(0.2f * i, 0.5f, 0.8f) });
            gm.colorChanger.challengeLevelColor = new LevelColors { CameraBackgroundColor = new Color(0.8f, 0.3f, 0.2f) };
            gm.colorChanger.raceLevelColor = new LevelColors { CameraBackgroundColor = new Color(0.9f, 0.7f, 0.1f) };
            gm.adsManager = go.AddComponent<AdsManager>();
            gm.adsManager.displays = new[] { DisplayType.None, DisplayType.PopupRate, DisplayType.PopupNoAds, DisplayType.Interstitial };
            gm.achievementManager = go.AddComponent<AchievementManager>();
            gm.patcher = go.AddComponent<Patcher>();
            gm.shopManager = go.AddComponent<ShopManager>();
            go.AddComponent<QuickActionsManager>().shortcuts = new[] { "StartNextLevel", "StartNextLevelHardcore", "StartNextLevelRace" }
                .Select(t => new DynamicShortcut { type = t, title = t }).ToArray();

            // BuildUI binds adsManager and colorChanger members, so both must already be set.
            // Creating a delegate from a method of a null instance throws.
            UIManager ui = BuildUI(gm, prefabs);
            ShopManager shop = gm.shopManager;
            foreach (string id in SkinIds)
            {
                var skin = ScriptableObject.CreateInstance<PlayerSkinScriptable>();
                ((UnityEngine.Object)skin).name = id;
                skin.name = char.ToUpper(id[0]) + id.Substring(1);
                skin.fallingSprite = Blank;
                skin.animatorController = new RuntimeAnimatorController();
                skin.danceAnimatorController = new RuntimeAnimatorController();
                shop.skinScriptables.Add(skin);
            }
            shop.cellPrefab = Fill(Add<PlayerCell>(prefabs, "PlayerCell"));
            shop.cellPrefab.gameObject.AddComponent<Button>().onClick.AddListener(shop.cellPrefab.Select);
            shop.shopScrollView = Add<PagedScrollView>(ui.shopCanvas, "ScrollView");
            shop.shopScrollView.content = Child(shop.shopScrollView.gameObject, "Content").transform;
            // The content gets one child per SkinType other than None, named after the enum value.
            foreach (SkinType type in Enum.GetValues(typeof(SkinType))) if (type != SkinType.None) Child(shop.shopScrollView.content.gameObject, type.ToString());
            // Fill runs after the explicit assignments because it fills only fields that are still
            // empty.
            Fill(shop);
            Fill(gm.colorChanger);

            var saver = ScriptableObject.CreateInstance<GhostSaver>();
            saver.saves = new Dictionary<int, Dictionary<GhostDifficulty, List<GhostSave>>>();
            // Levels 0 and 1 each get two Beginner saves, with spawns 0 and 1, using skins 11 and
            // 12, under paths like "Ghosts/0/Beginner/".
            for (int level = 0; level < 2; level++)
                saver.saves[level] = new Dictionary<GhostDifficulty, List<GhostSave>>
                {
                    [GhostDifficulty.Beginner] = Enumerable.Range(0, 2).Select(spawn =>
                        new GhostSave("Ghost", Replay(8f), spawn, shop.skinScriptables[11 + spawn], 8f, "Ghosts/" + level + "/Beginner/")).ToList()
                };
            var race = new GameObject("RaceGhostsManager").AddComponent<RaceGhostsManager>();
            race.saver = saver;
            race.medalsEarned = new[] { 10, 5 };
            race.rewardedMultipliers = new List<int> { 2, 3 };
            // There is one weight table, giving every difficulty except Any a weight of 1.
            race.difficultiesWeightList = new List<Dictionary<GhostDifficulty, int>>
            {
                Enum.GetValues(typeof(GhostDifficulty)).Cast<GhostDifficulty>().Where(d => d != GhostDifficulty.Any).ToDictionary(d => d, d => 1)
            };

            // The player template sits under the inactive Prefabs object.
            var player = Child(prefabs, "Player");
            player.AddComponent<SpriteRenderer>();
            player.AddComponent<Animator>();
            player.AddComponent<Rigidbody2D>();
            player.AddComponent<CircleCollider2D>();
            player.AddComponent<SpringJoint2D>().enabled = false;
            Add<TrailRenderer>(player, "Trail");
            var anim = player.AddComponent<PlayerAnimationController>();
            anim.animator = player.GetComponent<Animator>();
            anim.renderer = player.GetComponent<SpriteRenderer>();
            var ghost = player.AddComponent<PlayerGhostController>();
            var pc = gm.playerPrefab = player.AddComponent<PlayerController>();
            pc.ropeSprite = Add<SpriteRenderer>(player, "Rope").transform;
            // The rope starts hidden.
            pc.ropeSprite.gameObject.SetActive(false);
            pc.animationController = anim;
            pc.ghostController = ghost;
            pc.spawnFX = Add<ParticleSystem>(prefabs, "SpawnFX").gameObject;
            pc.confettisPrefab = Child(prefabs, "Confettis");
            ghost.controller = pc;
            ghost.ghostSaver = saver;
            ghost.objectsToGhost = new[] { player.GetComponent<Ghostable2D>() };
        }

        static UIManager BuildUI(GameManager gm, GameObject prefabs)
        {
            // The UI root carries the Canvas, and each screen canvas is a child of it.
            var root = new GameObject("UI", typeof(Canvas));
            UIManager ui = gm.uiManager = root.AddComponent<UIManager>();
            ui.mainMenuCanvas = Child(root, "MenuCanvas");
            ui.inGameCanvas = Child(root, "GameCanvas");
            ui.pauseCanvas = Child(root, "PauseCanvas");
            ui.endGameCanvas = Child(root, "EndCanvas");
            ui.shopCanvas = Child(root, "ShopCanvas");
            // Only the shop canvas starts hidden.
            ui.shopCanvas.SetActive(false);
            ui.mainMenuCanvas.AddComponent<MainMenuEnabler>();
            Add<LevelNumberTextInit>(ui.mainMenuCanvas, "LevelText");
            ui.endGameCanvas.AddComponent<EndGameUIBehavior>();
            ui.standardEndGameHolder = Child(ui.endGameCanvas, "StandardEnd");
            ui.raceEndGameHolder = Child(ui.endGameCanvas, "RaceEnd");

            // Buttons, wired as in the scene.
            LevelsManager lm = gm.levelManager;
            Btn(ui.mainMenuCanvas, "PlayButton", () => ui.StartGame(Mode.Normal), out _);
            Btn(ui.mainMenuCanvas, "ChallengeButton", () => ui.StartGame(Mode.Challenge), out GameObject challenge);
            Btn(ui.mainMenuCanvas, "RaceButton", () => ui.StartGame(Mode.Race), out GameObject raceButton);
            // Each lock overlay lies over its button (catching the touch) and is shown only by UIManager.
            (ui.ChallengeModeLocked = Child(challenge, "ChallengeModeLocked")).SetActive(false);
            (ui.RaceModeLocked = Child(raceButton, "RaceModeLocked")).SetActive(false);
            Btn(ui.mainMenuCanvas, "ShopButton", ui.GoToShop, out _);
            Btn(ui.mainMenuCanvas, "NoAdsButton", gm.adsManager.buyNoAdsNoPromise, out GameObject noAds);
            Btn(ui.mainMenuCanvas, "RestoreButton", gm.adsManager.RestorePurchasesNoPromise, out _);
            gm.adsManager.noAdsButtons = new[] { noAds };
            // The out argument stores the new object in ui.pauseButton, which the lambda reads
            // when clicked.
            Btn(ui.inGameCanvas, "PauseButton", () => { gm.Pause(); ui.pauseCanvas.SetActive(true); ui.pauseButton.SetActive(false); }, out ui.pauseButton);
            Btn(ui.inGameCanvas, "SkipButton", gm.SkipLevel, out GameObject skip);
            ui.skipButtonAnimator = skip.AddComponent<Animator>();
            gm.colorChanger.skipButtonBG = skip.AddComponent<Image>();
            Btn(ui.pauseCanvas, "ResumeButton", () => { gm.UnPause(); ui.pauseCanvas.SetActive(false); ui.pauseButton.SetActive(true); }, out _);
            Btn(ui.pauseCanvas, "QuitButton", () => { ui.pauseCanvas.SetActive(false); ui.GoToHome(); }, out _);
            // Both Next buttons share this action.
            UnityAction next = () => { ui.endGameCanvas.SetActive(false); ui.inGameCanvas.SetActive(true); lm.LoadNextLevel(); };
            Btn(ui.standardEndGameHolder, "NextButton", next, out ui.middlePlayButton);
            Btn(ui.standardEndGameHolder, "NextButtonCrossPromo", next, out ui.rightPlayButton);
            Btn(ui.endGameCanvas, "EndShopButtonCrossPromo", ui.GoToShop, out ui.shopButton);
            Btn(ui.endGameCanvas, "EndShopButton", ui.GoToShop, out ui.shopButtonNoCrossPromo);
            Btn(ui.endGameCanvas, "HomeButton", ui.GoToHome, out _);
            Btn(ui.shopCanvas, "BackButton", ui.GoToHome, out _);

            // The race podium: one row per rank.
            int rows = 3;
            ui.RaceEndGameRankNames = new TextMeshProUGUI[rows];
            ui.RaceEndGameRankNbMedalsTexts = new TextMeshProUGUI[rows];
            ui.RaceEndGameRankNbMedalsImages = new Image[rows];
            ui.RaceEndGameFinishDances = new Animator[rows];
            ui.delayBetweenLinesAnimations = new[] { 0f, 0.2f, 0.4f };
            for (int i = 0; i < rows; i++)
            {
                var row = Child(ui.raceEndGameHolder, "Row" + i);
                row.AddComponent<Animator>();
                Add<Image>(row, "BGBorder");
                ui.RaceEndGameRankNames[i] = Add<TextMeshProUGUI>(row, "Name");
                ui.RaceEndGameRankNbMedalsTexts[i] = Add<TextMeshProUGUI>(row, "Medals");
                ui.RaceEndGameRankNbMedalsImages[i] = Add<Image>(row, "MedalIcon");
                ui.RaceEndGameFinishDances[i] = Add<Animator>(row, "Dance");
            }
            // The lambda reads ui.x2MedalsButton at click time, by which point the out argument
            // has set it.
            Btn(ui.raceEndGameHolder, "X2MedalsButton", () => RaceGhostsManager.Instance.x2Medals(ui.x2MedalsButton.transform), out ui.x2MedalsButton);
            ui.collectedMoneyAnimator = Add<CollectedMoneyAnimator>(ui.raceEndGameHolder, "CollectedMedals");
            ui.collectedMoneyAnimator.prefab = Add<EasingTransition>(prefabs, "Medal");
            ui.collectedMoneyAnimator.totalDuration = 0.5f;
            ui.collectedMoneyAnimator.moveDuration = 0.5f;
            // Fill comes after every explicit assignment, because it gives child objects only to
            // UIManager fields that are still empty.
            Fill(ui);
            ui.crossPromoVideoObj.SetActive(false);

            // Popups and the debug console button.
            var skinPopup = Fill(Add<SkinPopupManager>(root, "SkinPopup"));
            Btn(skinPopup.gameObject, "SkinPopupNextButton", skinPopup.Next, out _);
            var rewarded = Fill(Add<RewardedSkinPopupManager>(root, "RewardedSkinPopup"));
            Btn(rewarded.gameObject, "WatchButton", rewarded.WatchRewarded, out _);
            Btn(rewarded.gameObject, "RewardedCloseButton", rewarded.Hide, out _);
            var noAdsPopup = Fill(Add<NoAdsPopupManager>(root, "NoAdsPopup"));
            Btn(noAdsPopup.gameObject, "BuyNoAdsButton", noAdsPopup.BuyNoAds, out _);
            Btn(noAdsPopup.gameObject, "NoAdsCloseButton", noAdsPopup.Hide, out _);
            // The console button is a text object with a Button that calls OpenConsole. Commands'
            // "console" command clicks it before running anything.
            var console = Add<TextMeshProUGUI>(ui.mainMenuCanvas, "ConsoleButton").gameObject;
            console.AddComponent<Button>();
            var displayer = console.AddComponent<ConsoleDisplayerText>();
            displayer.OnActivateConsoleEvent.AddListener(displayer.Activate);
            console.GetComponent<Button>().onClick.AddListener(displayer.OpenConsole);
            return ui;
        }

        /// <summary>The level pattern, one per level: both race spawn points, two targets, its end point and the Finish.</summary>
        static PatternController Pattern(GameObject prefabs)
        {
            var go = Child(prefabs, "Pattern");
            var pattern = go.AddComponent<PatternBehavior>();
            // Two spawns are made, "Spawn" at y 0 and "Spawn1" at y 1, each with a GhostSpawn and
            // a PlayerSpawn/Canvas/CountText chain.
            for (int i = 0; i < 2; i++)
            {
                var spawn = Child(go, i == 0 ? "Spawn" : "Spawn" + i);
                spawn.transform.localPosition = new Vector3(0, i, 0);
                Child(spawn, "GhostSpawn");
                Add<Text>(Child(Child(spawn, "PlayerSpawn"), "Canvas"), "CountText");
            }
            // Two targets are placed at x 3 and x 7, both at y 4, each with a Rigidbody2D.
            foreach (float x in new[] { 3f, 7f })
            {
                var target = Add<Target>(go, "Target");
                target.transform.localPosition = new Vector3(x, 4, 0);
                target.gameObject.AddComponent<Rigidbody2D>();
            }
            // The end point is at x 12.
            pattern.EndObject = Child(go, "End").transform;
            pattern.EndObject.localPosition = new Vector3(12, 0, 0);
            var finish = Add<SpriteRenderer>(go, "Finish");
            // The Finish is 4 by 1, placed at (4, -2), with a collider and its FX child hidden.
            finish.size = new Vector2(4, 1);
            finish.transform.localPosition = new Vector3(4, -2, 0);
            finish.gameObject.AddComponent<BoxCollider2D>();
            finish.gameObject.AddComponent<FinishScript>();
            Child(finish.gameObject, "FX").SetActive(false);
            return pattern;
        }

        /// <summary>A mode's progress entry and its pattern spawner with one level definition per level (one pattern each).</summary>
        static ModeEnabler Enabler(GameObject go, Mode mode, int levelToUnlock, int levels, PatternController pattern)
        {
            // The spawner object is named after the mode, for example "NormalPatterns".
            var spawner = Add<PatternSpawnerManager>(go, mode + "Patterns");
            Set(spawner, "selectedLaw", LAW_TYPE.LEVEL);
            // List creates the Difficulties list if it is null, Item appends a new entry, and that
            // entry's Patterns list receives the shared pattern.
            List(Item(List(spawner, "DifficultyPicker.Difficulties")), "Patterns").Add(pattern);
            // There is one definition per level, with FromStage and ToStage both equal to i. For
            // levels 3 this gives stages 0–0, 1–1 and 2–2, each with one new empty Patterns entry.
            IList definitions = List(spawner, "secondLaw.LevelDefinitions");
            for (int i = 0; i < levels; i++)
            {
                object definition = Item(definitions);
                Set(definition, "FromStage", i);
                Set(definition, "ToStage", i);
                Item(List(definition, "Patterns"));
            }
            // inMode is Normal for every mode.
            return new ModeEnabler { mode = mode, levelToUnlock = levelToUnlock, inMode = Mode.Normal, patternSpawner = spawner };
        }

        /// <summary>A recorded ghost run (GhostTool2D bytes): one object moving right for the given seconds.</summary>
        static byte[] Replay(float seconds)
        {
            // For seconds 8, the writer records frames at times 0 and 8. The first value of each
            // frame is 0, then 16 (twice the time), and the other five values are 0. The string is
            // written length-prefixed by BinaryWriter.
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(1);
            w.Write("Ghost");
            w.Write(2);
            foreach (float t in new[] { 0f, seconds })
            {
                w.Write(t);
                foreach (float v in new[] { t * 2, 0, 0, 0, 0, 0 }) w.Write(v);
            }
            return stream.ToArray();
        }
        #endregion

        #region Hub and template scenes
        static void BuildHub()
        {
            var root = new GameObject("HUB");
            var prefabs = Child(root, "Prefabs");
            // The hub's prefabs are inactive templates.
            prefabs.SetActive(false);
            var hub = Add<HubPageController>(root, "Pages");
            // The page controller is built disabled.
            hub.enabled = false;
            var controller = Fill(root.AddComponent<SceneController>());
            // Field names are used exactly as declared; Set throws MissingFieldException on any
            // mismatch.
            Set(controller, "hubPageContoller", hub);
            Set(hub, "Controller", controller);
            // These four objects are created once and given to every page except the apps and rank
            // pages.
            var shared = new[] { "MainBack", "ProfileIcon", "ProfileBack", "Footer" }.ToDictionary(n => n, n => Child(root, n));

            var apps = Add<AppsPage>(hub.gameObject, "Apps");
            Set(apps, "AppIconPrefab", Fill(Add<AppLineBehaviour>(prefabs, "AppLine")));
            Set(apps, "AppList", Add<GridLayoutGroup>(apps.gameObject, "AppList").transform);
            Set(apps, "FeatureImage", Fill(Add<HUBFeatureImage>(apps.gameObject, "Feature")));
            var ranks = Add<RankPage>(hub.gameObject, "Ranks");
            RankLine line = Fill(Add<RankLine>(prefabs, "RankLine"));
            // Four tabs are built, each with three podiums and its own Your line. Only the first
            // two tabs get a tab button.
            for (int i = 0; i < 4; i++)
            {
                var tab = Add<TabController>(Child(ranks.gameObject, "Tab" + i), "Content");
                Set(tab, "RankLinePrefab", line);
                for (int k = 0; k < 3; k++) List(tab, "podiums").Add(Fill(Add<PodiumElement>(tab.gameObject, "Podium" + k)));
                List(ranks, "tabs").Add(Fill(tab));
                var your = Add<YourController>(ranks.gameObject, "Your" + i);
                Set(your, "yourLine", Fill(Add<RankLine>(your.gameObject, "Line")));
                List(ranks, "YourLine").Add(your);
                if (i < 2) List(ranks, "buttons").Add(Fill(Add<HUBButton>(ranks.gameObject, "TabButton" + i)));
            }
            var login = Add<LoginPage>(hub.gameObject, "Login");
            var profile = Fill(Add<ProfilePage>(hub.gameObject, "Profile"));
            foreach (string field in new[] { "Slug", "FirstName", "LastName" })
            {
                // These input fields come from Fill; each one gets a Text child as its text
                // component.
                var input = (InputField)Get(profile, field);
                input.textComponent = Add<Text>(input.gameObject, "Text");
            }
            foreach (AbstractPage page in new AbstractPage[] { apps, ranks, login, profile })
            {
                // Set throws if a page lacks one of the shared field names.
                if (!(page is AppsPage || page is RankPage)) foreach (var pair in shared) Set(page, pair.Key, pair.Value);
                List(hub, "pages").Add(Fill(page));
                List(hub, "buttons").Add(Fill(Add<HUBButton>(root, page.Name + "Button")));
                // Every page starts hidden.
                page.gameObject.SetActive(false);
            }
            Fill(hub);
        }

        static void BuildTemplate()
        {
            new GameObject("Main Camera").AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var pager = new GameObject("Template").AddComponent<PageManager>();
            var menu = Add<MenuController>(pager.gameObject, "Menu");
            var game = Add<GameController>(pager.gameObject, "Game");
            var end = Add<EndGameController>(pager.gameObject, "EndGame");
            Set(pager, "canvasMenu", menu);
            Set(pager, "canvasGame", game);
            Set(pager, "canvasEndGame", end);
            Btn(menu.gameObject, "PlayButton", menu.Play, out _);
            Btn(game.gameObject, "EndButton", game.EndGame, out _);
            Btn(end.gameObject, "HomeButton", end.Home, out _);
            var access = Add<HubAccessBehaviour>(menu.gameObject, "HubButton");
            // This is the route into the hub, since Commands refuses to load the hub scene
            // directly.
            Set(access, "Portrait.sceneName", Hub);
            access.gameObject.AddComponent<Button>().onClick.AddListener(access.ClickOnButton);
            Add<GoToSceneComponent>(menu.gameObject, "GameButton").TargetSceneName = Game;

            // The shop, inventory and achievements screens (hidden until their menu button opens them, each with a
            // BackButton) and the prefabs they copy.
            var prefabs = Child(pager.gameObject, "Prefabs");
            prefabs.SetActive(false);
            var purchase = Add<CustomPurchaseButtonComponent>(prefabs, "PurchaseButton");
            purchase.gameObject.AddComponent<Image>();
            var amount = purchase.AmountCurrencyComponent = Fill(Add<AmountCurrencyComponent>(purchase.gameObject, "Amount"));
            // One currency setting is added per CURRENCY value, all green with the blank logo.
            foreach (CURRENCY c in Enum.GetValues(typeof(CURRENCY))) amount.CurrencySettings.Add(new CurrencySetting { Currency = c, BaseColor = Color.green, Logo = Blank });
            var product = Add<CustomShopProductComponent>(prefabs, "ShopProduct");
            product.PurchaseButtonPrefab = purchase.gameObject;
            var shelf = Add<CustomShopShelfComponent>(prefabs, "ShopShelf");
            shelf.ShopProductPrefab = Fill(product).gameObject;
            var tile = Add<CustomInventoryProductComponent>(prefabs, "InventoryProduct");
            // Fill creates SelectedOverlay and Badge, and both then start hidden.
            Fill(tile).SelectedOverlay.gameObject.SetActive(false);
            tile.Badge.SetActive(false);
            tile.gameObject.AddComponent<Button>().onClick.AddListener(tile.OnClick);
            var inventoryShelf = Add<CustomInventoryShelfComponent>(prefabs, "InventoryShelf");
            inventoryShelf.ShopProductPrefab = tile.gameObject;
            var row = Fill(Add<CustomAchievementComponent>(prefabs, "Achievement"));
            Fill(row.ProgressBar.AddComponent<ProgressBarComponent>());
            var setter = Fill(Add<CustomAchievementSetterComponent>(prefabs, "AchievementSetter"));

            var shop = Add<CustomShopShelvesComponent>(pager.gameObject, "Shop");
            shop.DefaultShopShelfPrefab = Fill(shelf).gameObject;
            var inventory = Add<CustomInventoryShelvesComponent>(pager.gameObject, "Inventory");
            inventory.ShelvesContainer = Add<RectTransform>(inventory.gameObject, "ShelvesContainer").gameObject;
            inventory.DefaultInventoryShelfPrefab = Fill(inventoryShelf).gameObject;
            inventory.ValidCat = new List<string> { "skins" };
            var achievements = Add<CustomAchievementsContainerComponent>(pager.gameObject, "Achievements");
            achievements.AchievementPrefab = row.gameObject;
            achievements.Popup = Fill(Add<CustomAchievementPopupComponent>(pager.gameObject, "AchievementPopup"));
            achievements.Popup.gameObject.SetActive(false);
            var setters = achievements.gameObject.AddComponent<CustomAchievementsSetterContainerComponent>();
            setters.AchievementSetterPrefab = setter.gameObject;
            Fill(setters);
            // Each screen is filled, hidden, and given a menu button named after it (such as
            // "ShopButton") plus a BackButton. foreach gives each lambda its own screen.
            foreach (Component screen in new Component[] { Fill(shop), Fill(inventory), Fill(achievements) })
            {
                screen.gameObject.SetActive(false);
                Btn(menu.gameObject, screen.name + "Button", () => screen.gameObject.SetActive(true), out _);
                Btn(screen.gameObject, "BackButton", () => screen.gameObject.SetActive(false), out _);
            }
        }
        #endregion

        #region Scene building
        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>
        /// Add creates a named child and adds T to it.
        /// </summary>
        static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

        static void Btn(GameObject parent, string name, UnityAction onClick, out GameObject button)
        {
            button = Child(parent, name);
            // The click action is bound once, when the button is built.
            button.AddComponent<Button>().onClick.AddListener(onClick);
        }

        /// <summary>Gives every empty serialized field of an engine type its own child object named after the
        /// field (or a blank asset), as the scene holds them; [Serializable] field values are filled the same way.</summary>
        public static T Fill<T>(T component) where T : Component
        {
            // Filling starts at depth 0, with children placed under the component's own object.
            FillFields(component, component.gameObject, 0);
            return component;
        }

        static void FillFields(object o, GameObject parent, int depth)
        {
            // Fields are visited level by level from the concrete type upward, stopping before
            // MonoBehaviour or object.
            for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    // Read-only fields are skipped, as are non-public fields without
                    // SerializeField, matching which fields a scene would serialize.
                    if (f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    object v = f.GetValue(o);
                    Type ft = f.FieldType;
                    // Engine objects use their overloaded comparison, so a destroyed object counts
                    // as empty; other values count as empty only when null.
                    if (v is UnityEngine.Object u ? u != null : v != null)
                    {
                        // Set values of non-engine [Serializable] classes that are not lists are
                        // filled recursively down to depth 2. Their children go under the same
                        // parent object.
                        if (depth < 2 && ft.IsClass && !(v is IList) && ft.IsDefined(typeof(SerializableAttribute), false) && !IsEngine(ft)) FillFields(v, parent, depth + 1);
                    }
                    else if (ft == typeof(GameObject)) f.SetValue(o, Child(parent, f.Name));
                    else if (ft == typeof(Sprite)) f.SetValue(o, Blank);
                    else if (ft == typeof(Texture2D)) f.SetValue(o, Texture);
                    else if (ft == typeof(Material)) f.SetValue(o, new Material((Shader)null));
                    else if (ft == typeof(Shader)) f.SetValue(o, new Shader());
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && IsEngine(ft)) f.SetValue(o, Child(parent, f.Name).AddComponent(ft));
                }
        }

        /// <summary>
        /// A type counts as engine when its namespace starts with UnityEngine or TMPro.
        /// </summary>
        static bool IsEngine(Type t) => t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));

        /// <summary>Reads a field (any visibility, inherited) along a dotted path.</summary>
        public static object Get(object o, string path)
        {
            // Each part reads a field of the previous value, so a null in the middle of the path
            // fails.
            foreach (string name in path.Split('.')) o = Field(o, name).GetValue(o);
            return o;
        }

        /// <summary>Sets a field (any visibility, inherited) at the end of a dotted path, as serialized data would.</summary>
        public static void Set(object o, string path, object value)
        {
            // Without a dot, dot is -1, so Substring(0) keeps the whole name.
            int dot = path.LastIndexOf('.');
            if (dot >= 0) o = Get(o, path.Substring(0, dot));
            Field(o, path.Substring(dot + 1)).SetValue(o, value);
        }

        static FieldInfo Field(object o, string name)
        {
            // DeclaredOnly at each level, while climbing the base types, finds private fields
            // declared in base classes.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Fields | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>The list held at the path, created when null.</summary>
        static IList List(object o, string path)
        {
            // An existing list is returned as is. Otherwise the field's declared type, which must
            // be concrete, is created and stored.
            if (Get(o, path) is IList list) return list;
            int dot = path.LastIndexOf('.');
            object owner = dot < 0 ? o : Get(o, path.Substring(0, dot));
            list = (IList)Activator.CreateInstance(Field(owner, path.Substring(dot + 1)).FieldType);
            Set(o, path, list);
            return list;
        }

        /// <summary>Appends a new element (of a type that may be internal) to the list and returns it.</summary>
        static object Item(IList list)
        {
            // The element type is the list's first generic argument; passing true also allows
            // non-public constructors.
            object item = Activator.CreateInstance(list.GetType().GetGenericArguments()[0], true);
            list.Add(item);
            return item;
        }
        #endregion
    }

    /// <summary>The splash screen's animation: it shows the menu once the level manager's delayed setup has run (a
    /// few frames), then goes away.</summary>
    public class Splash : MonoBehaviour
    {
        /// <summary>
        /// This coroutine polls every frame until patternManagers is set, then shows the menu and
        /// destroys the splash object.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitUntil(() => GameManager.Instance.levelManager.patternManagers != null);
            GameManager.Instance.uiManager.mainMenuCanvas.SetActive(true);
            Destroy(gameObject);
        }
    }
}
