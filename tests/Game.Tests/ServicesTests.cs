/*
 * The SDK's services and game tools (jobs S7, S8, S9, S11, S12, S13): sound, pooling, level patterns, ads over the
 * MoPub stand-in, analytics fan-out to the provider stand-ins, and the store stand-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.ExternalServices.IAP;
using AlreNor.Services.GameTools.Pooling;
using AlreNor.Services.GameTools.PatternSpawner;
using AlreNor.Services.GameTools.Sound;
using AlreNor.Services.GameTools.Sound.models;
using AlreNor.Services.DevTools.EventListener;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ServicesTests : EngineTest
    {
        /// <summary>An instance of an internal type with its serialized fields set, as the engine's serializer makes it.</summary>
        static object New(Type anyInAssembly, string typeName, params object[] fieldValues)
        {
            // The true argument lets Activator use a non-public parameterless constructor; if
            // typeName is not found in that assembly, GetType returns null and CreateInstance
            // throws.
            object o = Activator.CreateInstance(anyInAssembly.Assembly.GetType(typeName), true);
            // fieldValues alternates name and value, so ("Tag", 0, "Patterns", patterns) sets Tag
            // to 0 and then Patterns; an odd count makes the last fieldValues[i + 1] read go out
            // of range.
            for (int i = 0; i < fieldValues.Length; i += 2) Scene.Set(o, (string)fieldValues[i], fieldValues[i + 1]);
            return o;
        }

        #region Ads (S11)
        /// <summary>The scene's MoPubProvider with both Android platforms active and their interstitial ids, as the designer sets them.</summary>
        static AdsCenter InitAds(float minDelay, float maxDelay, int nbGames, bool adOnFirstGame)
        {
            // The provider must exist before AdsCenter.Init, which throws
            // ProviderNotSetupException in a scene without one.
            var provider = new GameObject("Ads").AddComponent<MoPubProvider>();
            foreach (string platform in new[] { "androidPhone", "androidTablet" })
            {
                // The dotted name reaches a field of each platform's settings, so both
                // androidPhone and androidTablet are switched on with their own interstitial id.
                Scene.Set(provider, platform + ".isActive", true);
                Scene.Set(provider, platform + ".interstitialIds", new[] { "inter-" + platform });
            }
            AdsCenter.Init(minDelay, maxDelay, nbGames, adOnFirstGame);
            return AdsCenter.Instance;
        }

        /// <summary>Calls back as the ad network does for the callbacks that its stand-in never makes.</summary>
        static void Raise(string mopubEvent, params object[] args) =>
            ((Delegate)typeof(MoPubManager).GetField(mopubEvent, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).DynamicInvoke(args);

        [Fact]
        public void AdsInitPaceInterstitialsAndRewardWithAToken()
        {
            // One second minimum delay, sixty seconds maximum, two games between ads, and an ad
            // allowed on the first game.
            AdsCenter ads = InitAds(1f, 60f, 2, true);
            // Called without waiting for the answer; the ads still become ready below.
            ads.ShowGDPRPopUp();
            RunUntil(() => ads.IsInterstitialReady && ads.IsRewardedReady);
            Assert.True(AdsCenter.IsInitialized);

            // Allowed at once because adOnFirstGame was passed as true.
            Assert.True(ads.ShouldPlayInterstitial());
            Assert.True(Await(ads.DisplayInterstitial()));
            // The prefix matches either platform's id, inter-androidPhone or inter-androidTablet.
            Assert.Contains(Log, l => l.StartsWith("[MoPub] showing interstitial inter-android"));
            RunUntil(() => ads.IsInterstitialReady);
            // Right after a display the pacing refuses another interstitial.
            Assert.False(ads.ShouldPlayInterstitial());
            // The test expects seventy frames to outlast the one-second minimum delay, so pacing
            // allows an interstitial again.
            EngineLoop.Run(70);
            Assert.True(ads.ShouldPlayInterstitial());
            Raise("OnInterstitialExpiredEvent", "inter-androidPhone"); // the loaded ad expires: a new one is requested
            ads.LoadInterstitial();
            RunUntil(() => ads.IsInterstitialReady);

            // The promise is taken before the leaving event is raised, so that event arrives while
            // the rewarded ad is showing.
            var rewarded = ads.DisplayRewarded();
            Raise("OnRewardedVideoLeavingApplicationEvent", "REWARDED_ID"); // the player taps the ad, leaves and comes back
            var reward = Await(rewarded);
            Assert.Equal("DISPLAY_REWARDED", reward.action_id);
            Assert.True(reward.date > 1600000000); // seconds since 1970, as the server dates its tokens
        }

        [Fact]
        public void AdsNeedAProviderAndPaceEndGameInterstitialsByGamesBetween()
        {
            // The fresh scene has no MoPubProvider yet, so Init throws before any ad setup.
            Assert.Throws<ProviderNotSetupException>(() => AdsCenter.Init(0f, 0f, 0, true));

            // Here adOnFirstGame is false and three games separate end-game ads.
            AdsCenter ads = InitAds(0f, 1000f, 3, false);
            ads.LoadInterstitial();
            RunUntil(() => ads.IsInterstitialReady);
            // False even with an ad loaded, because no ad is allowed on the first game.
            Assert.False(ads.ShouldPlayInterstitial());
            // The first end-game call resolves false and the second true, so the game count, not
            // readiness, decides.
            Assert.False(Await(ads.DisplayEndGameInterstitial()));
            Assert.True(Await(ads.DisplayEndGameInterstitial()));

            var provider = UnityEngine.Object.FindObjectOfType<MoPubProvider>();
            // With both platforms inactive, re-running Init(null, null) leaves no platform to load
            // from.
            foreach (string platform in new[] { "androidPhone", "androidTablet" }) Scene.Set(provider, platform + ".isActive", false);
            provider.Init(null, null);
            // Await wraps a rejection in an AggregateException whose InnerException is the
            // promise's own error.
            Assert.IsType<InactivePlatformException>(Assert.Throws<AggregateException>(() => Await(ads.LoadInterstitial())).InnerException);
        }

        [Fact]
        public void AdsCustomGdprPopupGivesConsentAndLoadsAds()
        {
            AdsCenter ads = InitAds(0f, 0f, 0, true);
            var parent = new GameObject("Canvas").transform;
            // The prefab gets Accept and Reject buttons as children, each stored in the field of
            // the same name.
            var prefab = new GameObject("GDPR").AddComponent<GDPRPopup>();
            foreach (string button in new[] { "AcceptButton", "RejectButton" })
            {
                var b = new GameObject(button).AddComponent<Button>();
                b.transform.SetParent(prefab.transform);
                Scene.Set(prefab, button, b);
            }
            // With a custom prefab and parent registered, a forced ShowGDPRPopUp instantiates the
            // prefab under that parent.
            AdsCenter.SetCustomGDPR(prefab, parent);

            var answer = ads.ShowGDPRPopUp(true);
            // Exactly one child, the popup instance, not the prefab.
            Assert.Equal(1, parent.childCount);
            // The click goes to the instance's button, since the prefab's own buttons were never
            // shown.
            parent.GetChild(0).GetComponent<GDPRPopup>().AcceptButton.onClick.Invoke();
            Assert.True(Await(answer));
            // Accepting both resolves true and starts loading ads, and the popup is removed from
            // the parent.
            RunUntil(() => ads.IsInterstitialReady && ads.IsRewardedReady && parent.childCount == 0);
            Assert.Contains("[Analytics] GDPR popup {name=ACCEPTED}", Log);

            // Consent given: no popup unless forced; the provider's own dialog answers no.
            Assert.True(Await(ads.ShowGDPRPopUp()));
            Assert.Equal(0, parent.childCount);
            // Clearing the custom prefab leaves only the provider's own dialog.
            AdsCenter.SetCustomGDPR(null, null);
            Assert.False(Await(ads.ShowGDPRPopUp(true)));
        }
        #endregion

        #region Analytics (S12) and store (S13)
        [Fact]
        public void AnalyticsEventReachesEveryProviderOfTheMaskWithItsValue()
        {
            // The mask is every provider except UNITY, and 7 is the event's value.
            AnalyticsCenter.SendEvent("LEVEL_UP", 7f, AnalyticsCenter.PROVIDERS.ALL & ~AnalyticsCenter.PROVIDERS.UNITY);
            // Waits for the GameAnalytics line, then two more frames before checking the other
            // providers.
            RunUntil(() => Log.Any(l => l.StartsWith("[GameAnalytics] design LEVEL_UP")));
            EngineLoop.Run(2);
            Assert.Contains("[Facebook] LEVEL_UP value=7", Log);
            Assert.Contains("[Tenjin] event LEVEL_UP 7", Log);
            Assert.Contains("[GameAnalytics] design LEVEL_UP 7", Log);
            // No [Analytics] line may appear for this event, UNITY being the one provider cleared
            // from the mask.
            Assert.DoesNotContain(Log, l => l.StartsWith("[Analytics] LEVEL_UP"));

            GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.FAIL, 3f, false, "Yourself", 12, 40, "race");
            // The GameAnalytics line carries the status, the game name, the level 12 and the score
            // 3 from the EndGame arguments.
            RunUntil(() => Log.Contains("[GameAnalytics] progression Fail race level12  score=3"));
            AnalyticsCenter.SendTransaction("no_ads", "USD", 1, 1, "GPA.1", "receipt", null);
            // The transaction id GPA.1 must end the Tenjin line.
            Assert.Contains(Log, l => l.StartsWith("[Tenjin] transaction no_ads") && l.EndsWith(" id=GPA.1"));
        }

        [Fact]
        public void StoreAnswersUnpaid()
        {
            string noAds = AdsManager.noAdsBundle;
            Assert.Null(IAPManager.Instance.GetLocalizedInfos(noAds)); // asked before Init, as a price label may do
            Await(IAPManager.Init(new List<IAPProduct> { new IAPProduct(noAds, ProductType.NonConsumable) }));
            // After Init the product has a localized price string.
            Assert.Equal("$0.99", IAPManager.Instance.GetLocalizedInfos(noAds)["localizedPriceString"].AsString);

            var holder = new GameObject("listener");
            var purchased = new List<Product>();
            // The subscription lives as long as holder does.
            EventListenerCenter.Default.SubscribeUntilDestroy<Product>(IAPManager.ProductPurchasedNotification, holder, purchased.Add);
            // The base constructor sets StandardPurchasingModule.PaidForTests to false, so the
            // purchase rejects.
            Assert.Throws<AggregateException>(() => Await(IAPManager.Instance.BuyProductID(noAds)));
            // A failed purchase posts no ProductPurchasedNotification.
            Assert.Empty(purchased);
        }
        #endregion

        #region Game tools (S7, S8, S9)
        [Fact]
        public void SoundPlaysMutesPausesAndStops()
        {
            Scene.BuildGame(); // its SoundManager and clips
            // Adds a testSound object and a mute button set to mute music, then plays one music
            // and one fx clip through testSound.
            Commands.Execute("add testSound");
            Commands.Execute("add Image MuteButtonComponent");
            Commands.Execute("set MuteButtonComponent MuteButtonComponent.ActiveMute Music");
            Commands.Execute("click testSound testSound.PlayMusic");
            Commands.Execute("click testSound testSound.PlayFx");
            var sources = UnityEngine.Object.FindObjectsOfType<AlreNorAudioSource>();
            // Single throws unless exactly one source plays music; the fx is the other source.
            AlreNorAudioSource music = sources.Single(s => s.Clip.Type == SoundType.Music), fx = sources.Single(s => s != music);
            var button = Commands.Find("MuteButtonComponent").GetComponent<MuteButtonComponent>();
            // The mute state is static, so the finally unmutes all even when an assert fails.
            try
            {
                Commands.Execute("click MuteButtonComponent MuteButtonComponent.OnClick");
                Assert.True(SoundManager.IsMusicMuted && music.AudioSource.mute && !fx.AudioSource.mute);
                // The button's IsMute only reflects the mute after a frame has run.
                EngineLoop.Run(1);
                Assert.True(button.IsMute);
                Commands.Execute("click MuteButtonComponent MuteButtonComponent.OnClick");
                Assert.False(music.AudioSource.mute);
            }
            finally { SoundManager.UnMuteAll(); }

            // Pauses for sixty frames and resumes; the music must still be playing afterwards.
            Commands.Execute("click testSound testSound.Pause");
            Commands.Execute("frames 60");
            Commands.Execute("click testSound testSound.Resume");
            Assert.True(music.AudioSource.isPlaying && !music.IsStopped);
            Commands.Execute("click testSound testSound.Stop");
            EngineLoop.Run(1);
            // Stopping fires the music's end callback exactly once.
            Assert.Single(Log, "ONEND Music");
            // A stopped source compares equal to null, as a destroyed Unity object does, while its
            // IsStopped is still readable.
            Assert.True(music.IsStopped && music == null);
            // Stop takes a predicate, so only the fx and the new Bell source are stopped here.
            var two = new[] { fx, SoundManagerComponent.Play("Fx", "Bell") };
            SoundManagerComponent.Stop(source => two.Contains(source));
            Assert.True(two.All(source => source.IsStopped));
        }

        /// <summary>
        /// Counts AfterSpawn calls so the test can tell a reused instance from a new one.
        /// </summary>
        class Pickup : PoolObject
        {
            public int spawns;
            public override void AfterSpawn() => spawns++;
            public override void BeforeDespawn() { }
        }

        /// <summary>
        /// A Pickup subclass, used to show that a typed spawn matches the Coin type rather than
        /// taking the first listed prefab.
        /// </summary>
        class Coin : Pickup { }

        [Fact]
        public void PoolingReusesDespawnedObjectsAndSpawnsByType()
        {
            var prefab = new GameObject("coin").AddComponent<Coin>();
            PoolingManager pool = PoolingManager.Instance;
            // Spawn returns a clone, never the prefab itself.
            Coin first = pool.Spawn(prefab);
            Assert.True(first.IsSpawned && first != prefab);
            first.Despawn();
            // Despawning may finish on a later frame, hence the wait.
            RunUntil(() => !first.IsSpawned);
            // The despawned instance comes back, so its spawn count reaches 2.
            Assert.Same(first, pool.Spawn(prefab));
            Assert.Equal(2, first.spawns);
            // The pool holds no free instance now, so a new one is made.
            Assert.NotSame(first, pool.Spawn(prefab));

            Scene.Set(pool, "prefabs", new List<PoolObject> { new GameObject("pickup").AddComponent<Pickup>(), prefab });
            // The pickup prefab is listed first but is not a Coin, so Spawn<Coin> must pick the
            // second prefab.
            Assert.IsType<Coin>(pool.Spawn<Coin>());
        }

        /// <summary>
        /// A pattern with empty spawn hooks, so only positions and heights matter.
        /// </summary>
        class Block : PatternController
        {
            protected override void AfterSpawn() { }
            protected override void BeforeDespawn() { }
        }

        /// <summary>
        /// Places the end marker at local x = 10, which sets where the next pattern starts.
        /// </summary>
        static Block NewBlock(string name, HeightPosition entry, HeightPosition exit)
        {
            var block = new GameObject(name).AddComponent<Block>();
            block.entryPositions = entry;
            block.exitPositions = exit;
            block.EndObject = new GameObject("end").transform;
            block.EndObject.SetParent(block.transform);
            block.EndObject.localPosition = new Vector3(10, 0, 0);
            return block;
        }

        [Fact]
        public void PatternsSpawnALevelOneAfterAnotherMatchingExitToEntry()
        {
            // StageLaw only gives the assembly and namespace of the spawner's data types.
            var t = typeof(StageLaw);
            var manager = new GameObject("Spawner").AddComponent<PatternSpawnerManager>();
            var patterns = new List<PatternController>
            {
                NewBlock("A", HeightPosition.Low, HeightPosition.High), NewBlock("B", HeightPosition.Low, HeightPosition.Low),
                NewBlock("C", HeightPosition.High, HeightPosition.Low)
            };
            var difficulties = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t.Assembly.GetType(t.Namespace + ".PatternControllerLevelList")));
            // Difficulty tag 0 holds A (Low to High), B (Low to Low) and C (High to Low).
            difficulties.Add(New(t, t.Namespace + ".PatternControllerLevelList", "Tag", 0, "Patterns", patterns));
            Scene.Set(manager, "DifficultyPicker.Difficulties", difficulties);
            var selections = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t.Assembly.GetType(t.Namespace + ".PatternSelection")));
            // The first pick is index 0, pattern A; the second is random but must enter at High,
            // where A exits, and only C does.
            selections.Add(New(t, t.Namespace + ".PatternSelection", "Difficulty", 0, "Index", 0));
            selections.Add(New(t, t.Namespace + ".PatternSelection", "Difficulty", 0, "IsRandomIndex", true));
            var levels = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t.Assembly.GetType(t.Namespace + ".LevelDefinition")));
            levels.Add(New(t, t.Namespace + ".LevelDefinition", "FromStage", 0, "ToStage", 5, "Patterns", selections));
            Scene.Set(manager, "secondLaw.LevelDefinitions", levels);
            // The test expects LAW_TYPE.LEVEL to read the definitions set on secondLaw.
            Scene.Set(manager, "selectedLaw", LAW_TYPE.LEVEL);

            // Stage 3 lies in 0 to 5, whose definition has two picks.
            Assert.Equal(2, manager.GetLengthOfStage(3));
            // Four runs show the random pick lands on C every time, since C is the only High
            // entry.
            for (int run = 0; run < 4; run++)
            {
                manager.Reset();
                Assert.True(Await(manager.SpawnLevel(3)));
                Assert.Equal(new[] { "A(Clone)", "C(Clone)" }, manager.SpawnedPatterns.Select(p => p.name));
                // A spawns at x = 0 with its end at 10, so C spawns at 10 and ends at 20.
                Assert.Equal(new Vector3(10, 0, 0), manager.SpawnedPatterns[1].transform.position);
                Assert.Equal(new Vector3(20, 0, 0), manager.GetOldEndPosition());
            }
            // Level -1 with pattern 0 gives A, the first pattern of difficulty 0.
            Assert.Equal("A(Clone)", Await(manager.SpawnPattern(new Dictionary<string, object> { ["level"] = -1, ["pattern"] = 0 })).name);
            selections.Add(New(t, t.Namespace + ".PatternSelection", "Difficulty", 9, "IsRandomIndex", true)); // no such difficulty
            // Selection index 2 names difficulty 9, which does not exist, so the spawn rejects.
            Assert.Throws<AggregateException>(() => Await(manager.SpawnPattern(new Dictionary<string, object> { ["level"] = 0, ["pattern"] = 2 })));

            // A definition covers a range of stages: stages 0, 1-2 and 3-5.
            levels.Clear();
            // Stage 2 falls in 1 to 2, giving indices 0 and 2 (A, C); stage 4 falls in 3 to 5,
            // giving C, B, B, A, each exit Low matching the next entry.
            foreach (var (from, to, indices) in new[] { (0, 0, new[] { 1, 1, 1 }), (1, 2, new[] { 0, 2 }), (3, 5, new[] { 2, 1, 1, 0 }) })
            {
                // Each definition gets its own list, of the same PatternSelection list type.
                var picks = (System.Collections.IList)Activator.CreateInstance(selections.GetType());
                foreach (int index in indices) picks.Add(New(t, t.Namespace + ".PatternSelection", "Difficulty", 0, "Index", index));
                levels.Add(New(t, t.Namespace + ".LevelDefinition", "FromStage", from, "ToStage", to, "Patterns", picks));
            }
            Assert.Equal(2, manager.GetLengthOfStage(2));
            manager.Reset();
            Assert.True(Await(manager.SpawnLevel(2)));
            Assert.Equal(new[] { "A(Clone)", "C(Clone)" }, manager.SpawnedPatterns.Select(p => p.name));
            manager.Reset();
            Assert.True(Await(manager.SpawnLevel(4)));
            Assert.Equal(new[] { "C(Clone)", "B(Clone)", "B(Clone)", "A(Clone)" }, manager.SpawnedPatterns.Select(p => p.name));
        }
        #endregion
    }
}
