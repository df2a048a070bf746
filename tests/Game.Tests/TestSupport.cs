/*
 * What every test shares: a private data folder and a private copy of src/StreamingAssets (the code
 * writes there), a clean engine, PlayerPrefs, cache and static state before each test, the log lines,
 * a way to wait for a promise while the frame loop runs, and the game server stand-in on a free
 * loopback address (tests without it point at a free address where nothing listens).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using AlreNor.Services.CustomUserData;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.IAP;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.HubApps;
using AlreNor.Services.MetaGame.Rating;
using AlreNor.Tools;
using GameServerStub;
using RSG;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Application = UnityEngine.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public abstract class EngineTest : IDisposable
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        static string repoAssets;

        [ModuleInitializer]
        internal static void SetUpFolders()
        {
            repoAssets = Path.GetFullPath(Path.Combine(SourceFolder(), "..", "..", "src", "StreamingAssets"));
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("GAME_STREAMING_ASSETS", Path.Combine(Root, "assets"));
            Application.persistentDataPath = Path.Combine(Root, "data");
            Application.streamingAssetsPath = Path.Combine(Root, "assets");
        }

        static string SourceFolder([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>Static state of plain classes that outlives EngineLoop.Reset (instances, counters, caches): set back to its default before each test.</summary>
        static readonly (Type, string)[] Statics =
        {
            (typeof(AdsCenter), "<Instance>k__BackingField"), (typeof(RatingPopUp), "_numberCalls"), (typeof(RatingPopUp), "_numberToCall"),
            (typeof(RatingPopUp), "_alreadyDisplayed"), (typeof(AchievementsCatalogue), "Instance"), (typeof(IAPManager), "instance"),
            (typeof(IAPManager), "m_StoreController"), (typeof(IAPManager), "m_StoreExtensionProvider"), (typeof(GlobalAppManager), "apps"),
            (typeof(GlobalAppManager), "thisApp"), (typeof(ApplicationController), "_application"), (typeof(DeviceDetector), "active_device"),
            (typeof(PlayerController), "player"), (typeof(PlayerController), "camera"), (typeof(AdsCenter), "_customPopup"),
            (typeof(AdsCenter), "_customPopupParent"), (typeof(DataSave), "_instance"), (typeof(PatchingApplier), "applied"),
        };

        /// <summary>The log lines of this test (Debug and the stand-ins' prints).</summary>
        protected readonly List<string> Log = new List<string>();

        protected EngineTest()
        {
            EngineLoop.Reset();
            foreach (var (type, name) in Statics)
            {
                FieldInfo f = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            (Screen.width, Screen.height, Screen.dpi) = (1080, 1920, 420f);
            (Application.systemLanguage, Application.platform) = (SystemLanguage.English, RuntimePlatform.Android);
            StandardPurchasingModule.PaidForTests = false;
            string assets = Application.streamingAssetsPath;
            if (Directory.Exists(assets)) Directory.Delete(assets, true);
            CopyFolder(repoAssets, assets);
            PointSettingsAt(GameServer.FreeLoopbackHost());
            PlayerPrefs.DeleteAll();
            DataCache.RemoveAll();
            Account.Logout();
            EngineLoop.LogSink = Log.Add;
        }

        public virtual void Dispose()
        {
            EngineLoop.LogSink = null;
            EngineLoop.Reset();
        }

        /// <summary>Points workspace_settings.json (the private copy) at a loopback address, port 3000.</summary>
        protected static void PointSettingsAt(string host)
        {
            string file = Path.Combine(Application.streamingAssetsPath, "workspace_settings.json");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(repoAssets, "workspace_settings.json")).Replace("127.0.0.1", host));
        }

        /// <summary>What a restart does to saved data: PlayerPrefs read back from their file, DataCache's memory and the achievements in memory gone.</summary>
        protected static void Restart()
        {
            PlayerPrefs.Reload();
            foreach (string field in new[] { "_entries", "_savedTexts" })
                ((IDictionary)typeof(DataCache).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            typeof(AchievementsCatalogue).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            if (!Directory.Exists(from)) return;
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(f, target);
            }
        }

        /// <summary>Runs frames (with real time passing, for HTTP) until the promise settles; returns its value or throws its error.</summary>
        protected static T Await<T>(IPromise<T> promise, int seconds = 20)
        {
            T value = default;
            Exception error = null;
            bool done = false;
            promise.Then(v => { value = v; done = true; }).Catch(e => { error = e; done = true; });
            RunUntil(() => done, seconds);
            if (error != null) throw new AggregateException(error.Message, error);
            return value;
        }

        protected static void Await(IPromise promise, int seconds = 20)
        {
            Exception error = null;
            bool done = false;
            promise.Then(() => done = true).Catch(e => { error = e; done = true; });
            RunUntil(() => done, seconds);
            if (error != null) throw new AggregateException(error.Message, error);
        }

        /// <summary>Steps the frame loop until the condition holds, failing after the given real seconds.</summary>
        protected static void RunUntil(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                EngineLoop.Step();
                Thread.Sleep(1);
            }
        }
    }

    /// <summary>A test that talks to the game server stand-in, started on a free loopback address for this test.</summary>
    public abstract class ServerTest : EngineTest
    {
        protected readonly GameServer Server;

        protected ServerTest()
        {
            string host = GameServer.FreeLoopbackHost();
            Server = new GameServer(3000, Application.streamingAssetsPath, host);
            Server.Start();
            PointSettingsAt(host);
        }

        public override void Dispose()
        {
            base.Dispose();
            Server.Dispose();
        }
    }
}
