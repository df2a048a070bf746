/*
 * The game's jobs (G1 to G20) on the game scene the host builds (its own start, Host.Scene.BuildGame):
 * the start and levels played by the host's commands, then mode progress, screens, skip, end-of-game
 * display, the skin shop and its popups, no-ads purchase, achievements, race and ghosts, themes,
 * analytics, Game Center, quick actions, the debug console, data patches, the small scene components
 * (coin burst, scene behaviours, camera-target track, screen effects) and the test screens, driven by the calls a button, key or command makes, with the game server stand-in behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Event;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.IAP;
using AlreNor.Services.GameTools;
using AlreNor.Tools.Unity;
using Com.LuisPedroFonseca.ProCamera2D;
using Host;
using NitroDrift;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Purchasing;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;
using Mode = LevelsManager.GameMode;

namespace Game.Tests
{
    /// <summary>
    /// Each fact plays the game scene through the calls a button, key or command makes and checks
    /// what the player would see and what is saved; the helpers below launch, relaunch and play
    /// levels as the player does.
    /// </summary>
    public class GameTests : ServerTest
    {
        /// <summary>
        /// The skin ids in the order the shop lists them, sixteen in all.
        /// </summary>
        static readonly string[] SkinIds = { "basic", "panda", "bunny", "alien", "ninja", "robot", "astronaut", "knight", "pirate", "cowboy", "wizard", "viking", "samurai", "pharaoh", "king", "queen" };

        #region Start
        /// <summary>Starts the game as the host does; setup changes the scene's settings before its first frame; runs frames until the shop has its skins and cells.</summary>
        static GameManager Launch(Action<GameManager> setup = null)
        {
            // The setup action runs before any frame, so changed settings are in place when the
            // scene's components first run.
            GameManager gm = Scene.BuildGame();
            setup?.Invoke(gm);
            // The shop is ready once its skins are loaded; two more frames let its cells update.
            RunUntil(() => gm.shopManager.skins != null);
            EngineLoop.Run(2);
            return gm;
        }

        /// <summary>What quitting and launching again does: a new world, saved data read back, nothing in memory.</summary>
        static GameManager Relaunch()
        {
            // Resetting the loop gives a new world and Restart reads the saved data back, so only
            // what was saved carries over.
            EngineLoop.Reset();
            Restart();
            return Launch();
        }

        static Skin SkinOf(GameManager gm, string id) => gm.shopManager.GetSkinWithId(id);

        /// <summary>
        /// Each mode's progress and lock state, keyed by mode.
        /// </summary>
        static Dictionary<Mode, ModeEnabler> Modes(GameManager gm) => gm.modeManager.unlockModes;

        static void Escape()
        {
            // The key is held for one frame and released for one, so it counts as a single press.
            Input.SetKey(KeyCode.Escape, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.Escape, false);
            EngineLoop.Step();
        }

        /// <summary>Plays the rewarded ad stand-in through the shop for the skin, once it has one loaded.</summary>
        static bool WatchRewarded(GameManager gm, Skin skin)
        {
            // Waits for a rewarded ad to be loaded, then reports through the callback whether it
            // was watched.
            RunUntil(() => AdsCenter.Instance.IsRewardedReady);
            bool? watched = null;
            gm.shopManager.WatchRewarded(skin, b => watched = b);
            RunUntil(() => watched != null);
            return watched.Value;
        }

        /// <summary>Plays the current level of the button's mode to the Finish (after the given frames), as the player does.</summary>
        static void PlayToTheFinish(GameManager gm, string button, int frames = 2)
        {
            // The player before the click is kept so the wait ends only when a new player exists
            // for the new level.
            PlayerController before = PlayerController.player;
            Commands.Execute("click " + button);
            RunUntil(() => PlayerController.player != null && PlayerController.player != before);
            // Playing a few frames before touching the Finish lets the level run.
            Commands.Execute("frames " + frames);
            Commands.Execute("collide Player Finish");
            // The level is over when the end-of-game canvas shows.
            RunUntil(() => gm.uiManager.endGameCanvas.activeSelf);
        }

        [Fact]
        public void StartBuildsTheSceneAndShowsTheMenuWithoutErrors()
        {
            GameManager gm = Scene.BuildGame();
            Commands.Execute("frames 100");
            RunUntil(() => gm.shopManager.skins != null);
            Assert.Same(gm, GameManager.Instance);
            Assert.True(gm.uiManager.mainMenuCanvas.activeInHierarchy);
            Assert.False(gm.uiManager.inGameCanvas.activeInHierarchy);
            // The camera's width in world units is its height times the aspect ratio, to three
            // decimals.
            Assert.Equal(GameManager.cameraSize.x, GameManager.cameraSize.y * gm.camera.aspect, 3);
            // The left limit lies outside the left edge of the view.
            Assert.True(gm.camera.transform.Find("CameraLimitsLeft").position.x < -GameManager.cameraSize.x / 2);
            Assert.True(AdsCenter.IsInitialized);
            Assert.Equal(16, gm.shopManager.skins.Count);
            // A first launch selects "basic".
            Assert.Equal("basic", gm.shopManager.selected.product.ProductId);
            // Any line starting "Error:" or "Exception:" fails the launch.
            Assert.DoesNotContain(Log, l => l.StartsWith("Error:") || l.StartsWith("Exception:"));
        }

        [Fact]
        public void NormalLevelPlayedToTheFinishAdvancesAndIsSaved()
        {
            GameManager gm = Launch();
            Commands.Execute("click PlayButton");
            RunUntil(() => PlayerController.player != null);
            Commands.Execute("frames 5");
            // Pressing hooks a target within two frames and releasing lets it go.
            Commands.Execute("press");
            Commands.Execute("frames 2");
            Assert.NotNull(PlayerController.player.hookedTarget);
            Commands.Execute("release");
            Commands.Execute("frames 2");
            Assert.Null(PlayerController.player.hookedTarget);

            Commands.Execute("collide Player Finish");
            RunUntil(() => gm.uiManager.endGameCanvas.activeInHierarchy);
            // The end text shows the level just cleared out of ten.
            Assert.Equal("Level 1 / 10", gm.uiManager.endText.text);
            // Clearing level 1 makes 2 the current level.
            Assert.Equal(2, Modes(gm)[Mode.Normal].GetCurrentLevel());
            // Reading the saved values again proves the new level was written out, not only held
            // in memory.
            PlayerPrefs.Reload();
            Assert.Equal(2, (int)DataCache.GetValue("NormalCurrentLevel", 0));
            Assert.DoesNotContain(Log, l => l.StartsWith("Error:") || l.StartsWith("Exception:"));

            // Renaming Spawn leaves the next level without a spawn point; the player then starts
            // at the prefab's startingPos.
            gm.playerPrefab.transform.parent.Find("Pattern/Spawn").name = "Start"; // a level without a spawn point
            Commands.Execute("click NextButton");
            RunUntil(() => PlayerController.player != null);
            Commands.Execute("frames 5");
            Assert.Equal((Vector3)gm.playerPrefab.GetComponent<PlayerController>().startingPos, PlayerController.player.transform.position);
        }
        #endregion

        #region G3 Modes
        [Fact]
        public void ModesUnlockAfterTheirNormalLevelsAndKeepProgressAcrossARelaunch()
        {
            GameManager gm = Launch();
            UIManager ui = gm.uiManager;
            // Both modes start locked, and Challenge shows level 3 as its condition.
            Assert.True(ui.ChallengeModeLocked.activeSelf && ui.RaceModeLocked.activeSelf);
            Assert.Equal("LEVEL 3", ui.ChallengeLockedLevelText.text);
            Commands.Execute("click RaceButton"); // the lock lies over the button
            // Clicking Race while locked does not start a game.
            Assert.False(ui.inGameCanvas.activeSelf);

            // Level 3 as current level is not enough; moving on to 4, with 3 cleared, unlocks
            // Challenge.
            Modes(gm)[Mode.Normal].SetCurrentLevel(3);
            Assert.False(Modes(gm)[Mode.Challenge].isUnlocked());
            Modes(gm)[Mode.Normal].IncrementCurrentLevel();
            ui.UpdateChallengeUI();
            ui.UpdateRaceUI();
            Assert.False(ui.ChallengeModeLocked.activeSelf);
            // Unlocking Challenge shows its "new" image while Race stays locked.
            Assert.True(ui.ChallengeModeNewImg.activeSelf && ui.RaceModeLocked.activeSelf);

            // A current level of 4 is past Challenge's three levels, so the mode shows finished at
            // "3 / 3".
            Modes(gm)[Mode.Challenge].SetCurrentLevel(4);
            ui.UpdateChallengeUI();
            Assert.True(ui.ChallengeModeFinished.activeSelf);
            Assert.Equal("3 / 3", ui.ChallengeFinishedLevelText.text);

            // Normal level 6 unlocks Race; after the relaunch both modes read their saved
            // progress.
            Modes(gm)[Mode.Normal].SetCurrentLevel(6);
            Modes(gm)[Mode.Race].SetCurrentLevel(2);
            gm = Relaunch();
            Assert.True(Modes(gm)[Mode.Challenge].isUnlocked() && Modes(gm)[Mode.Challenge].isFinished());
            Assert.False(gm.uiManager.ChallengeModeLocked.activeSelf || gm.uiManager.RaceModeLocked.activeSelf);
            Commands.Execute("click RaceButton");
            // Race is now open, so the click starts a Race game.
            Assert.True(gm.uiManager.inGameCanvas.activeSelf && gm.levelManager.gameMode == Mode.Race);
        }
        #endregion

        #region G4 Screens
        [Fact]
        public void EscapeAndButtonsSwitchScreensAndTimeScale()
        {
            GameManager gm = Launch();
            UIManager ui = gm.uiManager;
            // The in-game canvas must be up for Escape to pause.
            ui.inGameCanvas.SetActive(true);
            // Escape pauses and sets the time scale to 0; a second press resumes at 1.
            Escape();
            Assert.True(ui.pauseCanvas.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Escape();
            Assert.False(ui.pauseCanvas.activeSelf);
            Assert.Equal(1f, Time.timeScale);

            // The shop opens on its Levels page after one frame.
            ui.GoToShop();
            EngineLoop.Step();
            Assert.True(ui.shopCanvas.activeSelf && !ui.inGameCanvas.activeSelf);
            Assert.Equal((int)SkinType.Levels, gm.shopManager.shopScrollView.CurrentPage());
            // Escape in the shop goes back to the main menu.
            Escape();
            Assert.True(ui.mainMenuCanvas.activeSelf && !ui.shopCanvas.activeSelf);

            ui.endGameCanvas.SetActive(true);
            // GoToHome leaves the end-of-game screen for the menu.
            ui.GoToHome();
            Assert.True(ui.mainMenuCanvas.activeSelf && !ui.endGameCanvas.activeSelf);

            // Normal level 6 makes Challenge playable.
            Commands.Execute("click GameManager LevelsManager.SetLevel Normal 6");
            Commands.Execute("click ChallengeButton");
            Commands.Execute("frames 90");
            // Pausing and quitting a Challenge, then starting it again, must load the level anew.
            Commands.Execute("click PauseButton");
            Commands.Execute("click QuitButton");
            Commands.Execute("frames 60");
            Commands.Execute("click ChallengeButton");
            Commands.Execute("frames 300");
            Assert.NotNull(PlayerController.player); // the quit Challenge's level was unloaded
        }
        #endregion

        #region G5 Skip
        [Fact]
        public void SkipLevelPlaysTheRewardedAdThenEndsTheLevel()
        {
            GameManager gm = Launch();
            RunUntil(() => AdsCenter.Instance.IsRewardedReady);
            gm.uiManager.inGameCanvas.SetActive(true);
            // Skipping plays a rewarded ad and stops time while it plays.
            gm.SkipLevel();
            Assert.Equal(0f, Time.timeScale);
            // When the ad ends, the time scale returns to 1 and the level ends as cleared.
            RunUntil(() => gm.uiManager.endGameCanvas.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal("Level 1 / 10", gm.uiManager.endText.text);
            // The skip saves level 2 as if level 1 had been played through.
            Assert.Equal(2, (int)DataCache.GetValue("NormalCurrentLevel"));
            Assert.Contains(Log, l => l.Contains("Rewarded") && l.Contains("Skip"));
            // The end-of-game analytics event names level 1 as its progression.
            Assert.Contains(Log, l => l.Contains("[Analytics] END_GAME") && l.Contains("progression02=level1,"));
        }
        #endregion

        #region G6 End-of-game display
        [Fact]
        public void EndGameDisplayFollowsTheGamesFinishedCount()
        {
            // With no delay between interstitials and adOnFirstGame set, any call is free to show
            // an ad.
            GameManager gm = Launch(g => { g.adsManager.minDelayBetweenInterstials = g.adsManager.maxDelayBetweenInterstials = 0; g.adsManager.adOnFirstGame = true; });
            RunUntil(() => AdsCenter.Instance.IsInterstitialReady);
            // The first call shows nothing, the second shows the rate popup, the third shows an
            // ad: one ad counted against three finished games.
            Assert.False(Await(gm.adsManager.ShowEndGameDisplay()));
            Assert.True(Await(gm.adsManager.ShowEndGameDisplay()));
            Assert.Contains(Log, l => l.Contains("RATE_POPUP"));
            Assert.True(Await(gm.adsManager.ShowEndGameDisplay()));
            Assert.Equal(1, (int)DataCache.GetValue("AdsShownCountKey"));
            Assert.Equal(3, (int)DataCache.GetValue("nubmerOfGamesFinishedKey"));

            // A fall while the death interstitial is about to show: one ad, one respawn.
            Commands.Execute("click PlayButton");
            RunUntil(() => PlayerController.player != null && AdsCenter.Instance.IsInterstitialReady);
            Commands.Execute("frames 5");
            Log.Clear();
            // Dropping the player to y = -20 makes it fall while the interstitial is ready.
            PlayerController.player.transform.position = new Vector3(0, -20, 0);
            Commands.Execute("frames 60");
            // The fall shows one interstitial and starts one new game, not two.
            Assert.Single(Log, l => l.StartsWith("[MoPub] showing interstitial"));
            Assert.Single(Log, l => l.StartsWith("[Analytics] START_GAME"));
        }
        #endregion

        #region G7 Shop
        [Fact]
        public void ShopShowsEachSkinStateAndKeepsTheSelectionAcrossARelaunch()
        {
            GameManager gm = Launch();
            ShopManager shop = gm.shopManager;
            // The shop lists the skins in SkinIds order.
            Assert.Equal(SkinIds, shop.skins.Select(s => s.product.ProductId));
            Assert.Equal("basic", shop.selected.product.ProductId);
            Assert.Equal("1/16", shop.nbUnlockedText.text);
            PlayerCell Cell(string id) => SkinOf(gm, id).cell;
            Assert.True(Cell("basic").selectedObj.activeSelf);
            // Each locked cell shows its own condition: a level, a Challenge level, a medal count
            // or a number of ads.
            Assert.Equal("LEVEL 5", Cell("ninja").levelUnlockText.text);
            Assert.Equal("CHALLENGE\n3", Cell("pirate").challengeUnlockText.text);
            Assert.Equal("10", Cell("viking").raceUnlockText.text);
            Assert.Equal("3", Cell("panda").adUnlockText.text);
            Assert.True(Cell("king").premiumLockedObj.activeSelf && Cell("ninja").levelLockedObj.activeSelf);
            // Challenge skins sit on the Challenges page of the scroll view.
            Assert.Same(shop.shopScrollView.content.GetChild((int)SkinType.Challenges), Cell("pirate").transform.parent);

            // Selecting a locked skin only previews it; the selection stays on "basic".
            Cell("ninja").Select();
            Assert.Same(SkinOf(gm, "ninja"), shop.previewSkin);
            Assert.Equal("basic", shop.selected.product.ProductId);

            // Adding one unit makes ninja owned, raising the count to 2 of 16.
            Await(SkinOf(gm, "ninja").product.AddQuantity(1));
            shop.UpdateShopUI();
            Assert.Equal("2/16", shop.nbUnlockedText.text);
            Assert.True(Cell("ninja").unlockedObj.activeSelf);
            // Selecting an owned skin changes the selection, and "basic" goes back to showing
            // unlocked.
            Cell("ninja").Select();
            RunUntil(() => shop.selected.product.ProductId == "ninja");
            Assert.True(Cell("ninja").selectedObj.activeSelf && Cell("basic").unlockedObj.activeSelf);

            // The selection and owned skins are read back after a relaunch.
            gm = Relaunch();
            Assert.Equal("ninja", gm.shopManager.selected.product.ProductId);
            Assert.Equal(2, gm.shopManager.nbUnlocked);
        }
        #endregion

        #region G8 Rewarded skin popup
        [Fact]
        public void RewardedPopupShowsEveryThirdGameAndItsAdsUnlockTheSkin()
        {
            GameManager gm = Launch();
            RunUntil(() => AdsCenter.Instance.IsRewardedReady);
            var popup = RewardedSkinPopupManager.Instance;
            // The first two calls do not show the popup; the third does.
            popup.ShowRandomRewarded();
            popup.ShowRandomRewarded();
            Assert.False(popup.animator.GetBool("Show"));
            popup.ShowRandomRewarded();
            Assert.True(popup.animator.GetBool("Show"));
            // Closing sets the animator's "Hide".
            Commands.Execute("click RewardedCloseButton");
            Assert.True(popup.animator.GetBool("Hide"));
            // The skin shown is found by its finish animator controller, which the popup's dancer
            // uses.
            Skin shown = gm.shopManager.skins.Single(s => s.GetFinishAnimatorController() == popup.danceAnimator.runtimeAnimatorController);
            Assert.Equal(SkinType.Rewarded, shown.GetType());

            // All but one of the required ads are watched through the shop, and the cell counts
            // down the ads left.
            int ads = shown.GetThreshold();
            for (int i = 1; i < ads; i++)
            {
                Assert.True(WatchRewarded(gm, shown));
                Assert.Equal((ads - i).ToString(), shown.cell.adUnlockText.text);
            }
            RunUntil(() => AdsCenter.Instance.IsRewardedReady);
            // The last ad, watched from the popup, unlocks the skin and opens the shop on the
            // Rewarded page.
            popup.WatchRewarded();
            RunUntil(() => shown.product.IsOwned && gm.uiManager.shopCanvas.activeSelf);
            Assert.Equal((int)SkinType.Rewarded, gm.shopManager.shopScrollView.CurrentPage());
            Assert.Contains(Log, l => l.Contains("UNLOCK:" + shown.product.ProductId.ToUpper()));
        }
        #endregion

        #region G9 No ads
        [Fact]
        public void NoAdsPurchaseFailsUnpaidAndWhenPaidRemovesAdsAndGivesThePremiumSkins()
        {
            GameManager gm = Launch();
            // Without payment, the purchase and the restore reject, and no-ads stays off.
            Assert.ThrowsAny<Exception>(() => Await(gm.adsManager.buyNoAds()));
            Assert.False(gm.adsManager.hasNoAds);
            Assert.False(gm.uiManager.shopScrollViewBlockerButton.activeSelf);
            Assert.ThrowsAny<Exception>(() => Await(gm.adsManager.RestorePurchases()));
            NoAdsPopupManager.Instance.ForceShowNoAds();
            // The close button sets the popup's "Hide".
            Commands.Execute("click NoAdsCloseButton");
            Assert.True(NoAdsPopupManager.Instance.animator.GetBool("Hide"));

            // Paid, through the no-ads popup's button (G8).
            StandardPurchasingModule.PaidForTests = true;
            // Once paid, the popup's buy button grants no-ads and the two premium skins, king and
            // queen.
            NoAdsPopupManager.Instance.ForceShowNoAds();
            Assert.True(NoAdsPopupManager.Instance.animator.GetBool("Show"));
            Commands.Execute("click BuyNoAdsButton");
            RunUntil(() => gm.adsManager.hasNoAds);
            RunUntil(() => SkinOf(gm, "king").product.IsOwned && SkinOf(gm, "queen").product.IsOwned);
            Assert.True(gm.uiManager.shopCanvas.activeSelf);
            // 40 frames let the shop scroll to the Premium page.
            EngineLoop.Run(40);
            Assert.Equal((int)SkinType.Premium, gm.shopManager.shopScrollView.CurrentPage());
            // No-ads is still on after a relaunch.
            Assert.True(Relaunch().adsManager.hasNoAds);
        }
        #endregion

        #region G10 Achievements
        [Fact]
        public void ClearingTheFifthLevelUnlocksItsSkinAndShowsIt()
        {
            GameManager gm = Launch();
            // Playing level 5 through to the Finish clears it, which earns ninja, the "LEVEL 5"
            // skin.
            Modes(gm)[Mode.Normal].SetCurrentLevel(5);
            PlayToTheFinish(gm, "PlayButton");
            var popup = SkinPopupManager.Instance;
            RunUntil(() => SkinOf(gm, "ninja").product.IsOwned && popup.animator.GetBool("Show"));
            Assert.Same(SkinOf(gm, "ninja").GetFinishAnimatorController(), popup.danceAnimator.runtimeAnimatorController);
            Assert.Equal(2, gm.shopManager.nbUnlocked);
            // Only that skin is granted; robot stays locked.
            Assert.False(SkinOf(gm, "robot").product.IsOwned);
        }
        #endregion

        #region G11 G12 Race and ghosts
        [Fact]
        public void ARecordedGhostRacesThePlayerWhoseRankEarnsMedalsAndASkin()
        {
            GameManager gm = Launch();
            Commands.Execute("click GameManager LevelsManager.SetLevel Normal 6"); // the designer's inspector button
            GhostSaver saver = RaceGhostsManager.Instance.saver;
            saver.saves.Clear(); // the scene ships ghosts: this race has only the runs recorded here

            // G12: the designer plays race level 0 from each spawn point and saves the run.
            (saver.saveReplay, saver.forceLevelRace, saver.levelToSave, saver.difficultyToSave) = (true, true, 0, GhostDifficulty.Beginner);
            // The designer's settings record race level 0 at Beginner; one run from each of spawn
            // points 0 and 1 gives two saved ghosts.
            foreach (int spawn in new[] { 0, 1 })
            {
                saver.spawnPointToSave = spawn;
                // 60 frames of play before the Finish give each recorded run some length.
                PlayToTheFinish(gm, "RaceButton", 60);
                saver.SaveLastReplay();
                Commands.Execute("click HomeButton");
            }
            Assert.Equal(2, saver.saves[0][GhostDifficulty.Beginner].Count);
            saver.saveReplay = false;
            Modes(gm)[Mode.Race].SetCurrentLevel(1); // the recording runs counted as races

            // G11: the ghosts run the level as LevelsManager starts a race; the player finishes first.
            RaceGhostsManager race = RaceGhostsManager.Instance;
            // The race is set up as LevelsManager sets one up: race mode, then Init on level 0.
            gm.levelManager.SetMode(Mode.Race);
            race.Init(0);
            // A PlayerSpawn/Canvas/CountText object gives the race a text for its countdown.
            var count = Scene.Child(Scene.Child(new GameObject("PlayerSpawn"), "Canvas"), "CountText").AddComponent<Text>();
            race.SetupStartingUI(Vector2.zero, count);
            bool started = false;
            race.StartRace(() => started = true);
            RunUntil(() => started);
            // The countdown ends on "GO" when the start callback runs.
            Assert.Equal("GO", count.text);
            // The player finishes before any ghost, so ranks first.
            race.PlayerFinished();
            Assert.Equal("1st", gm.uiManager.levelClearedText.text);
            // The standings show once a ghost finishes second.
            RunUntil(() => gm.uiManager.RacePlayerFinishedText.text.Contains(": 2"));
            Assert.Equal("Me: 1\nBasic: 2\n", gm.uiManager.RacePlayerFinishedText.text);
            gm.uiManager.ShowEndGame();
            // First place earns 10 medals and second 5.
            Assert.Equal("10", gm.uiManager.RaceEndGameRankNbMedalsTexts[0].text);
            Assert.Equal("5", gm.uiManager.RaceEndGameRankNbMedalsTexts[1].text);
            // Ten medals reach viking's condition of 10.
            RunUntil(() => SkinOf(gm, "viking").product.IsOwned);
            Assert.Equal(10, Await(gm.achievementManager.GetNbMedals()));
            // The race counts as cleared, so its current level moves from 1 to 2.
            Assert.Equal(2, Modes(gm)[Mode.Race].GetCurrentLevel());

            // A race still starts on a level without ghosts, or whose ghosts' data cannot be read.
            PlayerSkinScriptable skin = saver.saves[0][GhostDifficulty.Beginner][0].skin;
            // One case has no ghosts and one has two ghosts whose data is only three zero bytes;
            // the race must start in both.
            foreach (var ghosts in new[] { new List<GhostSave>(), new[] { 0, 1 }.Select(s => new GhostSave("Cut", new byte[3], s, skin, 1, "Ghosts/0/Beginner/")).ToList() })
            {
                saver.saves[0][GhostDifficulty.Beginner] = ghosts;
                race.Init(0);
                started = false;
                race.StartRace(() => started = true);
                RunUntil(() => started);
            }
        }
        #endregion

        #region G13 Themes
        [Fact]
        public void ThemeChangesEveryNbLevelsToChangeAndIsRemembered()
        {
            GameManager gm = Launch();
            ColorChanger colors = gm.colorChanger;
            Camera cam = colors.cameraBackground;
            // Levels 1 to 10 use the first theme.
            Assert.Equal(colors.levelColors[0].CameraBackgroundColor, cam.backgroundColor);
            Modes(gm)[Mode.Normal].SetCurrentLevel(10);
            colors.SetLevelColor();
            Assert.Equal(colors.levelColors[0].CameraBackgroundColor, cam.backgroundColor);
            // Level 11 moves to the second theme, so the theme changes every 10 levels.
            Modes(gm)[Mode.Normal].SetCurrentLevel(11);
            colors.SetLevelColor();
            Color second = colors.levelColors[1].CameraBackgroundColor;
            Assert.Equal(second, cam.backgroundColor);
            // Challenge mode has its own background, unlike the level themes.
            gm.levelManager.SetMode(Mode.Challenge);
            Assert.Equal(colors.challengeLevelColor.CameraBackgroundColor, cam.backgroundColor);
            Assert.NotEqual(second, cam.backgroundColor);

            // After a relaunch in Normal mode the second theme comes back from the saved level 11.
            Assert.Equal(second, Relaunch().colorChanger.cameraBackground.backgroundColor);
        }
        #endregion

        #region G14 Analytics
        [Fact]
        public void LevelStartAndEndReachTheAnalyticsProviders()
        {
            GameManager gm = Launch();
            gm.levelManager.SetMode(Mode.Challenge);
            Modes(gm)[Mode.Challenge].SetCurrentLevel(2);
            Log.Clear();
            // A start and a completion in Challenge mode are sent; each provider logs them under
            // its own prefix.
            gm.analyticsManager.SendStart();
            gm.analyticsManager.SendEnd(true);
            Assert.Contains(Log, l => l.StartsWith("[GameAnalytics]") && l.Contains("Start") && l.Contains("challenge"));
            Assert.Contains(Log, l => l.StartsWith("[GameAnalytics]") && l.Contains("Complete") && l.Contains("challenge"));
            Assert.Contains(Log, l => l.StartsWith("[Facebook]"));
        }
        #endregion

        #region G15 Game Center
        [Fact]
        public void GameCenterSignedOutGivesNoScoresAndTheirSyncKeepsLocalProgress()
        {
            // Level 7 is saved before the launch, so the sync has progress to keep.
            DataCache.CacheValue("NormalCurrentLevel", 7);
            GameManager gm = Launch();
            var gc = GameCenterManager.Instance;
            Assert.False(gc.isLoggedIn);
            GameCenterManager.GameCenterData data = Await(gc.GetCurrentGCScores());
            // Signed out, the scores read as zero levels and zero medals.
            Assert.Equal(0, data.levels + data.medals);
            // Once the sync flag is set, the local level must still be 7, not the zero from the
            // server.
            RunUntil(() => (bool)DataCache.GetValue("PatchGCAndMixDataKey", false));
            Assert.Equal(7, Modes(gm)[Mode.Normal].GetCurrentLevel());
        }
        #endregion

        #region G16 Quick actions
        [Fact]
        public void QuickActionsFollowProgressAndShortcutsRoundTripThroughJson()
        {
            // With level 12 saved, the shortcuts name the current level of each mode.
            DataCache.CacheValue("NormalCurrentLevel", 12);
            GameManager gm = Launch();
            var quick = gm.GetComponent<QuickActionsManager>();
            Assert.Equal(new[] { "Level 12", "Challenge 1", "Race 1" }, quick.shortcuts.Select(s => s.subtitle));
            (quick.shortcuts[1].title, quick.shortcuts[2].icon) = ("Play \"now\"/", (UIApplicationShortcutIconType)3);

            // The title holds a quote and a slash, which the JSON trip must escape and read back
            // unchanged.
            var list = new DynamicShortcutList { shortcuts = quick.shortcuts.ToList() };
            DynamicShortcutList back = DynamicShortcutList.FromJson(list.ToJson());
            // Writing again what was read gives the same text.
            Assert.Equal(list.ToJson(), back.ToJson());
            Assert.Equal("Play \"now\"/", back.shortcuts[1].title);
            Assert.Equal((UIApplicationShortcutIconType)3, back.shortcuts[2].icon);
        }
        #endregion

        #region G17 Console
        [Fact]
        public void ConsoleGateStaysShutAndTheDesignerSetsLevelsAndMedals()
        {
            GameManager gm = Launch();
            // The console's gate is not clickable and shows no text.
            GameObject gate = Commands.Find("ConsoleButton");
            Assert.False(gate.GetComponent<Button>().interactable);
            Assert.Empty(gate.GetComponent<TextMeshProUGUI>().text);
            // The clicks and console commands change nothing: no console lines, no no-ads, no
            // unlocks.
            Commands.Execute("click ConsoleButton");
            Commands.Execute("console Data/No Ads activateNoAds=true");
            Commands.Execute("console Data/Unlock All");
            EngineLoop.Run(30);
            Assert.DoesNotContain(Log, l => l.StartsWith("[MobileConsole]"));
            Assert.Same(gm, GameManager.Instance);
            Assert.False((bool)DataCache.GetValue(AdsManager.noAdsKey, false));
            Assert.Equal(1, gm.shopManager.nbUnlocked);

            // The inspector's level button sets level 21, which the menu shows and which unlocks
            // Race.
            Commands.Execute("click GameManager LevelsManager.SetLevel Normal 21");
            Assert.Equal("LEVEL 21", gm.uiManager.mainMenuCanvas.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.False(gm.uiManager.RaceModeLocked.activeSelf);
            // Setting 30 medals grants samurai and is read back as 30.
            Commands.Execute("click GameManager LevelsManager.SetMedals 30");
            RunUntil(() => SkinOf(gm, "samurai").product.IsOwned);
            Assert.Equal(30, Await(gm.achievementManager.GetNbMedals()));
        }
        #endregion

        #region G18 Patches
        [Fact]
        public void EachDataPatchRunsOnce()
        {
            // Older saves keep the normal level as "CurrentLoadedLevel"; the patch copies 7 into
            // "NormalCurrentLevel".
            DataCache.CacheValue("CurrentLoadedLevel", 7);
            DataCache.CacheValue("ChallengeCurrentLevel", 4);
            GameManager gm = Launch();
            RunUntil(() => (bool)DataCache.GetValue("PatchGCAndMixDataKey", false));
            Assert.Equal(7, (int)DataCache.GetValue("NormalCurrentLevel"));
            // Challenge level 4 means three levels cleared, so the patch grants pirate, whose
            // condition is Challenge 3.
            RunUntil(() => SkinOf(gm, "pirate").product.IsOwned);
            // Each patch sets its flag once it has run.
            foreach (string key in new[] { "ShopAchievementLevelPatchKey2", "ShopChallengeAchievementLevelPatchKey", "PatchRewardedSkinsUnlockKey", "PatchCurrentLevelSaveKey" })
                Assert.True((bool)DataCache.GetValue(key, false), key);

            // With the old key and Challenge progress changed, patching again must leave the level
            // at 7 and grant no new skin.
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
            GameManager gm = Launch();
            // The coin burst plays on the race part of the end-of-game screen, so both are shown.
            gm.uiManager.endGameCanvas.SetActive(true);
            gm.uiManager.raceEndGameHolder.SetActive(true);
            CollectedMoneyAnimator coins = gm.uiManager.collectedMoneyAnimator;
            var from = new GameObject("From").transform;
            var to = new GameObject("To").transform;
            to.position = new Vector3(4, 2, 0);
            // Each coin cloned from the prefab records where it is when destroyed.
            coins.prefab.gameObject.AddComponent<Landing>();
            Landing.Positions.Clear();
            float start = Time.time;
            coins.Animate(from, to, 5);
            var flying = coins.GetComponentsInChildren<EasingTransition>();
            // Five coins start 0.1 s apart.
            Assert.Equal(new[] { 0f, 0.1f, 0.2f, 0.3f, 0.4f }, flying.Select(c => c.delayToStart));
            EngineLoop.Step();
            // After one frame the first coin shows and the last is still hidden, waiting out its
            // delay.
            Assert.True(flying[0].GetComponent<Image>().enabled);
            Assert.False(flying[4].GetComponent<Image>().enabled);
            // Each coin is removed on arrival, so the burst is over when none are left.
            RunUntil(() => coins.transform.childCount == 0);
            Assert.Equal(5, Landing.Positions.Count);
            Assert.All(Landing.Positions, p => Assert.True(Vector3.Distance(p, to.position) < 0.001f));
            // The last coin starts 0.4 s in and the burst ends between 0.9 and 1 s.
            Assert.InRange(Time.time - start, 0.9f, 1f);
        }
        /// <summary>Notes where each coin is when it is removed.</summary>
        class Landing : MonoBehaviour
        {
            /// <summary>
            /// A static list because each coin is a separate clone; it is cleared before the burst.
            /// </summary>
            public static readonly List<Vector3> Positions = new List<Vector3>();

            void OnDestroy() => Positions.Add(transform.position);
        }
        #endregion

        #region G19 Scene components, camera-target track, screen effects
        /// <summary>A component on a new object, filled as the scene holds it and set up before its Awake.</summary>
        static T Place<T>(Action<T> setup, params Type[] with) where T : Component
        {
            // The object starts inactive, so Awake waits until the fields are filled and setup has
            // run.
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            // Required components are added before T, which may need them in Awake.
            foreach (Type t in with) go.AddComponent(t);
            T c = Scene.Fill(go.AddComponent<T>());
            setup(c);
            // Activating the object runs its Awake.
            go.SetActive(true);
            return c;
        }

        [Fact]
        public void SceneComponentsBounceFollowGrowShadowPriceHideAndFitTheScreen()
        {
            Launch();
            // With forceBounce set, a collision bounces the body.
            var bumper = Place<BumperAnimationController>(b => b.forceBounce = true, typeof(Animator));
            var ball = Place<Rigidbody2D>(r => r.velocity = new Vector2(-6, -9));
            // The collision sets the animator's "Bounce" and replaces the velocity (-6, -9) with
            // (1, 1).
            Commands.Execute("collide BumperAnimationController Rigidbody2D");
            Assert.True(bumper.GetComponent<Animator>().GetBool("Bounce"));
            Assert.Equal(new Vector2(1, 1), ball.velocity);

            // The manager creates a held clone that follows the hook point from screen space into
            // world space.
            var hook = Place<BalancingPlayerManager>(_ => { });
            GameObject held = Commands.Find("balancingPrefab(Clone)");
            hook.hookPoint.position = new Vector3(540, 1460, 0);
            EngineLoop.Step();
            Assert.Equal((Vector3)(Vector2)ProCamera2D.Instance.GetComponent<Camera>().ScreenToWorldPoint(hook.hookPoint.position), held.transform.position);
            // Deactivating the manager removes the clone.
            hook.gameObject.SetActive(false);
            EngineLoop.Step();
            Assert.True(held == null);

            // The halo grows from zero: about half size after 9 frames, full size by 21.
            Transform halo = Place<HaloAppearManager>(_ => { }).transform;
            Assert.Equal(Vector3.zero, halo.localScale);
            EngineLoop.Run(9);
            Assert.InRange(halo.localScale.x, 0.4f, 0.6f);
            EngineLoop.Run(12);
            Assert.Equal(Vector3.one, halo.localScale);

            // An offset of (3, -2) moves the shadow to (13, 18) for a caster at (10, 20).
            var caster = Place<ImageShadow>(s => (s.offsetX, s.offsetY) = (3, -2), typeof(Image));
            caster.GetComponent<Image>().sprite = Sprite.Create(new Texture2D(2, 2), default, default);
            EngineLoop.Step();
            caster.transform.position = new Vector3(10, 20, 0);
            EngineLoop.Step();
            Image shadow = Commands.Find("ImageShadow/Shadow").GetComponent<Image>();
            // The shadow copies the caster's sprite and uses the caster's shadow material.
            Assert.Equal((caster.GetComponent<Image>().sprite, caster.ShadowMaterial), (shadow.sprite, shadow.material));
            Assert.Equal(new Vector3(13, 18, 0), shadow.transform.position);
            var inner = new GameObject("Inner").AddComponent<RectTransform>();
            inner.parent = shadow.transform;
            inner.SetAndStretchToParentSize(); // fills the shadow, which is not at the origin
            Assert.Equal(Vector2.zero, inner.anchoredPosition);

            // Waits for the store's localized price to be loaded.
            RunUntil(() => IAPManager.Instance.GetLocalizedInfos(AdsManager.noAdsBundle) != null);
            // The text shows the localized price of the no-ads bundle.
            Assert.Equal("$0.99", Place<InAppPurchasePriceTextSetter>(p => p.inAppBundle = AdsManager.noAdsBundle, typeof(Text)).GetComponent<Text>().text);

            // On this phone the phone-only object stays and the tablet-only one is removed.
            var onPhones = Place<PlatformHidder>(h => (h.showOnAndroid, h.showOnPhones) = (true, true));
            var onTablets = Place<PlatformHidder>(h => (h.showOnAndroid, h.showOnTablets) = (true, true));
            EngineLoop.Step();
            Assert.True(onPhones != null && onTablets == null);

            Commands.Execute("add EventSystem AdaptDpiDragThreshold");
            Assert.Equal(34, Commands.Find("AdaptDpiDragThreshold").GetComponent<EventSystem>().pixelDragThreshold); // 420 dpi / 100 * 8
            (Screen.width, Screen.height) = (1080, 2340);
            // The Ratio field is set by name before Awake, and the camera is read back from the
            // component's "cam" field.
            var resized = (Camera)Scene.Get(Place<CameraResizer>(r => Scene.Set(r, "Ratio", new Vector2(9, 16))), "cam");
            Assert.Equal(6.094f, resized.orthographicSize, 0.001f); // 5 * (9/16) / (1080/2340)
        }

        [Fact]
        public void CameraTargetTrackAddsItsTargetAtOneClipAndRemovesItAtTheNext()
        {
            // The camera-target clips work on this camera.
            var camera = new GameObject("Camera").AddComponent<ProCamera2D>();
            var target = new GameObject("Target").transform;
            var track = ScriptableObject.CreateInstance<PC2DAddOrRemoveCameraTargetTrack>();
            // One clip adds the target at 1 s and one removes it at 2 s.
            foreach (var (start, action) in new[] { (1.0, PC2DAddOrRemoveCameraTarget.Add), (2.0, PC2DAddOrRemoveCameraTarget.Remove) })
            {
                var clip = ScriptableObject.CreateInstance<PC2DAddOrRemoveCameraTargetClip>();
                clip.cameraTarget.defaultValue = target;
                clip.template.action = action;
                track.clips.Add(new TimelineClip { start = start, asset = clip });
            }
            // As a timeline builds it: the track's mixer, then each clip's playable on its input, under the timeline's root.
            var graph = PlayableGraph.Create();
            // The mixer gets one input per clip, in clip order.
            Playable mixer = track.CreatePlayable(graph, null);
            for (int i = 0; i < track.clips.Count; i++) graph.Connect(((PlayableAsset)track.clips[i].asset).CreatePlayable(graph, null), 0, mixer, i);
            // A root with one input stands for the timeline; its time drives the mixer.
            Playable timeline = ScriptPlayable<PlayableBehaviour>.Create(graph, 1);
            graph.Connect(mixer, 0, timeline, 0);
            var targets = new List<int>();
            // Sampled every 0.25 s from 0 to 2.75 s, twelve samples.
            for (double t = 0; t < 3; t += 0.25)
            {
                // Setting the root's time moves the clips' inputs before the mixer processes the
                // frame.
                timeline.SetTime(t);
                ((ScriptPlayable<PC2DAddOrRemoveCameraTargetMixerBehaviour>)mixer).GetBehaviour().ProcessFrame(mixer, default, null);
                targets.Add(camera.CameraTargets.Count(c => c.TargetTransform == target));
            }
            // The target is still absent at 1.0 and present from 1.25 to 2.0, then gone from 2.25:
            // each clip acts only once the time is past its start.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 1, 1, 1, 1, 0, 0, 0 }, targets);
        }

        [Fact]
        public void ScreenEffectsPassTheirSettingsToTheirMaterialsEveryFrame()
        {
            // The five effects are added to one camera object.
            Commands.Execute("add Camera Dissolve Inverter DirectionalBlur Deform ShockWave");
            GameObject cam = Commands.Find("ShockWave");
            Material Of(Component c) => (Material)Scene.Get(c, "material");
            EngineLoop.Step();
            // Position (4, 2) times PerspectiveFactor 0.5 gives the dissolve offset (2, 1).
            cam.transform.position = new Vector3(4, 2, -10);
            var dissolve = cam.GetComponent<Dissolve>();
            dissolve.PerspectiveFactor = 0.5f;
            var inverter = cam.GetComponent<Inverter>();
            inverter.Center = new Vector2(0.3f, 0.7f);
            var blur = cam.GetComponent<FX.DirectionalBlur>();
            blur.Progress = 0.5f;
            Scene.Set(blur, "blurStrength", 0.01f);
            var deform = cam.GetComponent<Graphic.Deform>();
            deform.Force = 0.2f;
            var wave = cam.GetComponent<Graphic.ShockWave>();
            (wave.Progress, wave.Origin) = (0.6f, new Vector2(0.25f, 0.75f));
            // One frame passes the new settings to each material.
            EngineLoop.Step();
            Assert.Equal(new Vector4(2, 1, 0, 0), Of(dissolve).GetVector("_Offset"));
            // _screenW is the screen width, 1080.
            Assert.Equal((0.3f, 0.7f, 1080f), (Of(inverter).GetFloat("_centerX"), Of(inverter).GetFloat("_centerY"), Of(inverter).GetFloat("_screenW")));
            Assert.Equal(2.1f, Of(blur).GetFloat("_Progress"), 0.0001f); // 0.5 * 0.01 * 420 dpi
            // The deform material gets the force and the component's mask texture.
            Assert.Equal((0.2f, deform.Mask), (Of(deform).GetFloat("_Force"), Of(deform).GetTexture("_DeformTexture")));
            Assert.Equal((0.6f, new Vector4(0.25f, 0.75f, 0, 0)), (Of(wave).GetFloat("_Progress"), Of(wave).GetVector("_Origin")));
        }
        #endregion

        #region G20 Test screens
        [Fact]
        public void TestScreensDoWhatTheirButtonsSay()
        {
            Launch();
            foreach (string screen in new[] { "AdsTest", "AppstoreTestScene", "SpriteRenderer SequenceTest", "EventTest", "RandomNamesTest", "datacacheTest", "testSound" })
                Commands.Execute("add " + screen);
            // Waits for a ready interstitial on a frame where the frame count mod 30 is 1.
            RunUntil(() => AdsCenter.Instance.IsInterstitialReady && Time.frameCount % 30 == 1);
            Assert.Equal(Color.green, Commands.Find("AdsTest").GetComponent<AdsTest>().InterstitialReady.color);
            Commands.Execute("click AdsTest AdsTest.DisplayIntertitial");
            Commands.Execute("click AppstoreTestScene AppstoreTestScene.OnButtonClick ViewApp");
            Commands.Execute("click testSound testSound.PlayFx");
            // The custom event type is private and nested, so it is built and triggered through
            // reflection, first with false and then with true.
            Type custom = typeof(EventTest).GetNestedType("CustomEvent", BindingFlags.NonPublic);
            foreach (bool shown in new[] { false, true })
                typeof(EventDispatcher).GetMethod("Trigger").MakeGenericMethod(custom).Invoke(null, new[] { "trigger", Activator.CreateInstance(custom, shown, "event " + shown) });
            // Waits for the push, the sequence and the loaded names.
            RunUntil(() => Log.Contains("PUSH → ok") && Log.Contains("second action") && RandomNames.availableNames?.Count > 0);
            Commands.Execute("click RandomNamesTest RandomNamesTest.getRandomName");
            // The name shown is one of the names marked used.
            Assert.Contains(RandomNames.usedNames, n => n == Commands.Find("RandomNamesTest").GetComponent<RandomNamesTest>().currentNameText.text);
            Assert.Contains("Inter Done : True", Log);
            Assert.Contains("Application.OpenURL: market://details?id=YOUR_ANDROID_APP_ID", Log);
            Assert.Contains(Log, l => l.StartsWith("PLAYED SOUND →"));
            Assert.Contains("event True", Log);
            // Only the event built with true is logged.
            Assert.DoesNotContain("event False", Log);
            // The sequence screen fades its sprite to almost no alpha.
            Assert.True(Commands.Find("SequenceTest").GetComponent<SpriteRenderer>().material.color.a <= 0.01f);
        }
        #endregion

        #region Faults in the rules
        [Fact]
        public void ALockedSkinCannotBeSelectedAndAnAdNotShownCountsNothing()
        {
            GameManager gm = Launch();
            Skin panda = SkinOf(gm, "panda");
            // Selecting a locked skin rejects and leaves the selection on "basic".
            Assert.ThrowsAny<Exception>(() => Await(panda.Select()));
            Assert.Equal("basic", gm.shopManager.selected.product.ProductId);
            Assert.True(WatchRewarded(gm, panda));
            // One ad is watched and none is loaded right after it.
            Assert.False(AdsCenter.Instance.IsRewardedReady);
            bool? watched = null;
            gm.shopManager.WatchRewarded(panda, b => watched = b);
            RunUntil(() => watched != null);
            // With no ad ready the watch reports false and counts nothing, so panda still needs 2
            // of its 3 ads.
            Assert.False(watched);
            Assert.Equal(2, panda.GetRemainingThreshold());
        }

        [Fact]
        public void NoAdsPlayersGetNoEndGameDisplayAndUseNoSlot()
        {
            // Paid purchases succeed, so no-ads is bought before any game.
            StandardPurchasingModule.PaidForTests = true;
            GameManager gm = Launch(g => g.adsManager.minDelayBetweenInterstials = 0);
            gm.adsManager.buyNoAds();
            RunUntil(() => gm.adsManager.hasNoAds);
            // A no-ads player gets no end-of-game display and no interstitial, and no finished
            // game is counted.
            Assert.False(Await(gm.adsManager.ShowEndGameDisplay()));
            Assert.False(Await(gm.adsManager.ShowInterstitial()));
            Assert.Equal(0, (int)DataCache.GetValue("nubmerOfGamesFinishedKey", 0));
        }
        #endregion
    }
}
