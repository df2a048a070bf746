/*
 * What every test shares: a private data folder and a private copy of src/StreamingAssets (the code
 * writes there), a clean engine, PlayerPrefs and cache before each test, a way to wait for a promise
 * while the frame loop runs, and the game server stand-in on a free loopback address.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using AlreNor.Services.DevTools.Cache;
using GameServerStub;
using RSG;
using UnityEngine;
using Xunit;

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

        protected EngineTest()
        {
            EngineLoop.Reset();
            Time.timeScale = 1f;
            string assets = Application.streamingAssetsPath;
            if (Directory.Exists(assets)) Directory.Delete(assets, true);
            CopyFolder(repoAssets, assets);
            PlayerPrefs.DeleteAll();
            DataCache.RemoveAll();
        }

        public virtual void Dispose() => EngineLoop.Reset();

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
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "workspace_settings.json"),
                "{\"environment\":\"LOCAL\",\"localIP\":\"" + host + "\",\"requestTimeout\":5000}");
        }

        public override void Dispose()
        {
            base.Dispose();
            Server.Dispose();
        }
    }
}
