/*
 * The start (G1) and a level played through the host (G2): the host builds the game scene, runs the frame
 * loop and takes the player's commands as a piped session would.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Ads;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HostTests : ServerTest
    {
        readonly List<string> log = new List<string>();

        public HostTests() { EngineLoop.LogSink = log.Add; }

        public override void Dispose()
        {
            EngineLoop.LogSink = null;
            base.Dispose();
        }

        GameManager Start()
        {
            GameManager gm = Scene.BuildGame();
            Commands.Execute("frames 100");
            RunUntil(() => gm.shopManager.skins != null);
            return gm;
        }

        [Fact]
        public void StartBuildsTheSceneAndShowsTheMenuWithoutErrors()
        {
            GameManager gm = Start();
            Assert.Same(gm, GameManager.Instance);
            Assert.True(gm.uiManager.mainMenuCanvas.activeInHierarchy);
            Assert.False(gm.uiManager.inGameCanvas.activeInHierarchy);
            Assert.Equal(GameManager.cameraSize.x, GameManager.cameraSize.y * gm.camera.aspect, 3);
            Assert.True(gm.camera.transform.Find("CameraLimitsLeft").position.x < -GameManager.cameraSize.x / 2);
            Assert.True(AdsCenter.IsInitialized);
            Assert.Equal(16, gm.shopManager.skins.Count);
            Assert.Equal("basic", gm.shopManager.selected.product.ProductId);
            Assert.DoesNotContain(log, l => l.StartsWith("Error:") || l.StartsWith("Exception:"));
        }

        [Fact]
        public void NormalLevelPlayedToTheFinishAdvancesAndIsSaved()
        {
            GameManager gm = Start();
            Commands.Execute("click PlayButton");
            RunUntil(() => PlayerController.player != null);
            Commands.Execute("frames 5");
            Commands.Execute("press");
            Commands.Execute("frames 2");
            Assert.NotNull(PlayerController.player.hookedTarget);
            Commands.Execute("release");
            Commands.Execute("frames 2");
            Assert.Null(PlayerController.player.hookedTarget);

            Commands.Execute("collide Player Finish");
            RunUntil(() => gm.uiManager.endGameCanvas.activeInHierarchy);
            Assert.Equal("Level 1 / 10", gm.uiManager.endText.text);
            Assert.Equal(2, gm.modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel());
            PlayerPrefs.Reload();
            Assert.Equal(2, (int)DataCache.GetValue("NormalCurrentLevel", 0));
            Assert.DoesNotContain(log, l => l.StartsWith("Error:") || l.StartsWith("Exception:"));
        }
    }
}
