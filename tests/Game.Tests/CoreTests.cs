/*
 * The maker's core library and utilities: JSON, cache, scheduling, events, encryption (jobs S1 to S5),
 * version patches (S27) and the utilities of S28 (state machine, cached images, web requests, device type,
 * scene loading).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Event;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.DevTools.SceneNavigation.Unity;
using AlreNor.Services.DevTools.StateMachine;
using AlreNor.Services.GameTools;
using AlreNor.Services.MetaGame.Chest;
using AlreNor.Services.MetaGame.DailyRewards.Model;
using AlreNor.Tools;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.NET;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Ease = AlreNor.Services.GameTools.Easings.EasingFunctions;

namespace Game.Tests
{
    public class CoreTests : EngineTest
    {
        /// <summary>
        /// The chest JSON shared by the chest facts: one "type" entry (category "skins", quantity
        /// 2, probability 70) and a "level" array with only two weights, which the conversion pads
        /// to four.
        /// </summary>
        const string CHEST = "{\"type\":[{\"category_id\":\"skins\",\"quantity\":2,\"probability\":70}],\"level\":[50,30]}";

        #region S1 JSON
        [Fact]
        public void JsonParsesAndWritesBack()
        {
            JSONNode node = JSON.Parse("{\"a\":[1,2.5,\"x\\n\\\"\\\\\\u00e9/\"],\"b\":{\"c\":true}}");
            Assert.Equal(2.5f, node["a"][1].AsFloat);
            // After decoding, the item is a newline, a quote, a backslash, é and a slash, in that
            // order.
            Assert.Equal("x\n\"\\\u00e9/", (string)node["a"][2]);
            // Writing the tree and parsing the text again must give the same text, so ToString
            // output is stable over a second round trip.
            Assert.Equal(node.ToString(), JSON.Parse(node.ToString()).ToString());
            // Accumulate writes a null value as JSON null, while SafeAccumulate leaves the key
            // out, so "s" is absent from the expected text.
            Assert.Equal("{\"a\":1,\"n\":null,\"l\":[1,\"x\"]}",
                new JSONObject().Accumulate("a", 1).Accumulate("n", null).SafeAccumulate("s", null).Accumulate("l", new JSONArray { 1, "x" }).ToString());
        }

        [Fact]
        public void JsonMissingValuesReadAsNullAndValuesCompareAsCallersDo()
        {
            // "t" holds a number too large for an int, which a later assert reads back as a long.
            JSONNode node = JSON.Parse("{\"n\":40,\"s\":\"text\",\"f\":false,\"t\":1700000000123,\"o\":{\"k\":1}}");
            // Indexing a missing key, then a key of that result, then a position, gives a node
            // rather than an exception.
            JSONNode missing = node["x"]["y"][3];
            // The missing node compares equal to null through the node's == operator, even though
            // it is an object.
            Assert.True(missing == null);
            Assert.Null((string)missing);
            Assert.False((bool)missing);
            // Each cast of a missing node gives the type's empty value: null for string, false for
            // bool, 0 for int.
            Assert.Equal(0, (int)missing);
            // AsObject on a number and AsArray on a missing node both give null rather than
            // throwing.
            Assert.Null(node["n"].AsObject);
            Assert.Null(node["x"].AsArray);
            // The == and != operators compare a node directly with an int or a string, which is
            // how callers test values.
            Assert.True(node["n"] == 40 && node["n"] != -1 && node["s"] == "text" && node["s"] != "other");
            // Adding an int to a numeric node gives a number, here 40 + 1 = 41.
            Assert.Equal(41, node["n"] + 1);
            Assert.False((bool)node["f"]);
            // 1700000000123 is above int.MaxValue (2147483647), so it has to survive writing and
            // parsing again, then be read as a long, without being cut down.
            Assert.Equal(1700000000123L, (long)JSON.Parse(node.ToString())["t"]);
            // Stringified gives a string's raw text without quotes, and gives compact JSON text
            // for an object.
            Assert.Equal("text", node["s"].Stringified);
            Assert.Equal("{\"k\":1}", node["o"].Stringified);
        }

        [Fact]
        public void JsonModelsRoundTripThroughText()
        {
            // ConvertInto maps "type" into Items and "level" into LevelProbabilities; [50,30]
            // comes back as four weights, with zeros in the last two.
            ChestElement chest = JSON.Parse(CHEST).AsObject.ConvertInto<ChestElement>();
            Assert.Equal(new[] { 50, 30, 0, 0 }, chest.LevelProbabilities);
            var array = new JSONArray { chest };
            // The array stores the model itself, so reading it back gives the same instance.
            Assert.Same(chest, array[0] as ChestElement);
            // ToString writes the model as JSON; parsing that text and ConvertIntoList build a new
            // ChestElement from it.
            ChestElement back = JSON.Parse(array.ToString()).AsArray.ConvertIntoList<ChestElement>()[0];
            // The category, quantity and probability of the item and the second level weight all
            // survive the trip through text.
            Assert.Equal(("skins", 2, 70, 30), (back.Items[0].CategoryId, back.Items[0].Quantity, back.Items[0].ItemProbability, back.LevelProbabilities[1]));

            // ConvertIntoDictionary converts each property of the object into the model, keyed by
            // the property name.
            var prices = JSON.Parse("{\"soft\":{\"active\":true,\"price\":0.99,\"currency\":\"soft\"},\"iap\":{\"sku\":\"no_ads\"}}")
                .AsObject.ConvertIntoDictionary<DailyRewardRestorePriceSingleInfos>();
            // The "iap" model is written out and parsed again, so its own serialization is checked
            // along with the conversion.
            var iap = JSON.Parse(prices["iap"].ToString()).AsObject.ConvertInto<DailyRewardRestorePriceSingleInfos>();
            Assert.Equal((true, 0.99f, "soft"), (prices["soft"].Active, prices["soft"].Price, prices["soft"].Currency));
            // Fields the JSON lacks keep their defaults: Active is false and Currency is null.
            Assert.Equal((false, "no_ads", (string)null), (iap.Active, iap.Sku, iap.Currency));
        }
        #endregion

        #region S2 cache
        [Fact]
        public void CacheKeepsValuesAndModelsAcrossARestart()
        {
            ChestElement chest = JSON.Parse(CHEST).AsObject.ConvertInto<ChestElement>();
            // The value gets a lifetime of one hour, so it is still valid after the restart below.
            DataCache.CacheValue("games", 3, 1, TIME_UNIT.Hours);
            DataCache.CacheOne("chest", chest);
            DataCache.CacheList("odds", chest.Items);
            // Restart drops what is held in memory, so each read after it comes from the saved
            // data.
            Restart();
            Assert.Equal(3, (int)DataCache.GetValue("games"));
            ChestElement one = DataCache.GetOne<ChestElement>("chest");
            // Two reads after the restart return one instance, so GetOne keeps the converted model
            // after its first read.
            Assert.Same(one, DataCache.GetOne<ChestElement>("chest"));
            Assert.Equal(chest.LevelProbabilities, one.LevelProbabilities);
            // GetJSONObject returns the stored JSON of a cached model under its JSON keys ("type",
            // "category_id"), not its C# property names.
            Assert.Equal("skins", (string)DataCache.GetJSONObject("chest")["type"][0]["category_id"]);
            // GetList converts each stored element back into the model type.
            Assert.Equal(70, DataCache.GetList<Probability>("odds")[0].ItemProbability);
        }

        [Fact]
        public void CacheEntriesExpireByTheirLifetimeAndUnit()
        {
            // No lifetime is given, and the entry is still read after being aged two minutes.
            DataCache.CacheValue("forever", 1);
            DataCache.CacheValue("hour", 2, 1, TIME_UNIT.Hours);
            DataCache.CacheValue("minute", 3, 1, TIME_UNIT.Minutes);
            // A 90-second lifetime, given in seconds.
            DataCache.CacheOne("seconds", new JSONObjectClass(), 90, TIME_UNIT.Seconds);
            foreach (string key in new[] { "forever", "hour", "minute", "seconds" })
            {
                // written two minutes ago
                JSONObject entry = JSON.Parse(PlayerPrefs.GetString(key)).AsObject;
                // "date" is in milliseconds: taking away 120000 ages the entry by 120 s, past the
                // one-minute and 90-second lifetimes but well within the hour.
                entry["date"] = (double)entry["date"] - 120000;
                PlayerPrefs.SetString(key, entry.ToString());
            }
            Assert.Equal(1, (int)DataCache.GetValue("forever"));
            Assert.Equal(2, (int)DataCache.GetValue("hour"));
            // An expired entry returns the given default, -1, instead of its value.
            Assert.Equal(-1, (int)DataCache.GetValue("minute", -1));
            // Once read as expired, the key no longer counts as present.
            Assert.False(DataCache.HasDataKey("minute"));
            Assert.Null(DataCache.GetOne<JSONObjectClass>("seconds"));
            // The out overload returns false for the expired entry but still hands back its
            // CachedData.
            Assert.False(DataCache.GetOne<JSONObjectClass>("seconds", out CachedData expired));
            Assert.NotNull(expired);
        }

        [Fact]
        public void CacheRemoveAllKeepsTheLogoutEntriesWhenAsked()
        {
            // keepOnLogout marks the entries that RemoveAll(true) must spare; a model and a raw
            // JSON object are both marked.
            DataCache.CacheOne("member", new JSONObjectClass(), keepOnLogout: true);
            DataCache.CacheJSONObject("settings", new JSONObject { { "a", 1 } }, keepOnLogout: true);
            DataCache.CacheValue("progress", 5);
            // The restart before RemoveAll means the keep flag has to be read back from saved
            // data.
            Restart();
            // RemoveAll(true) removes only the entries without keepOnLogout, so "progress" goes
            // and the two marked entries stay.
            DataCache.RemoveAll(true);
            Assert.True(DataCache.HasDataKey("member") && DataCache.HasDataKey("settings"));
            Assert.False(DataCache.HasDataKey("progress"));
            // Without the argument, RemoveAll clears the marked entries as well.
            DataCache.RemoveAll();
            Assert.False(DataCache.HasDataKey("member") || DataCache.HasDataKey("settings"));
        }
        #endregion

        #region S3 scheduling
        [Fact]
        public void SequenceRunsActionsDelaysAndRepeatsOnTheFrameLoop()
        {
            var times = new List<float>();
            // Each pass records the time, waits 0.5 s of scaled time and then two frames, and
            // records the time again.
            var seq = Sequence.Create().AddAction(() => times.Add(Time.time)).AddDelay(0.5f).AddFrameDelay(2).AddAction(() => times.Add(Time.time));
            // Two passes: the first starts after 0.25 s and the second 1 s after the first ends,
            // which the gaps asserted below confirm.
            seq.RunRepeat(2, 0.25f, 1f);
            float later = -1;
            // Sequence.Run with a delay runs the single action once, 0.2 s later.
            Sequence.Run(() => later = Time.time, 0.2f);
            Assert.True(seq.IsRunning);
            // 240 frames, four seconds at 60 a second, is longer than 0.25 + 0.53 + 1 + 0.53 s for
            // both passes.
            EngineLoop.Run(60 * 4);
            Assert.False(seq.IsRunning);
            // Two passes with two records each give four times.
            Assert.Equal(4, times.Count);
            Assert.InRange(times[0], 0.24f, 0.27f);
            // The gap is 0.5 s plus two frames, about 0.53 s at 60 frames a second.
            Assert.InRange(times[1] - times[0], 0.5f, 0.6f);
            Assert.InRange(times[2] - times[1], 1f, 1.1f);
            Assert.InRange(later, 0.19f, 0.22f);

            // a scaled delay slows down with the time scale, a real-time one does not
            EngineLoop.Reset();
            // At half speed a scaled 0.5 s delay takes 1 s of unscaled time; a real-time delay
            // still takes 0.5 s.
            Time.timeScale = 0.5f;
            float scaled = -1, real = -1;
            Sequence.Create().AddDelay(0.5f).AddAction(() => scaled = Time.unscaledTime).Run();
            Sequence.Create().AddRealTimeDelay(0.5f).AddAction(() => real = Time.unscaledTime).Run();
            // 90 frames, 1.5 s unscaled, lets both delays end.
            EngineLoop.Run(90);
            Assert.InRange(scaled, 0.99f, 1.05f);
            Assert.InRange(real, 0.49f, 0.55f);
        }

        [Fact]
        public void SequenceStopsAfterThePassOrAtOnce()
        {
            int a = 0, b = 0;
            // a counts the start of each pass and b counts its end, after the delay.
            var seq = Sequence.Create().AddAction(() => a++).AddDelay(0.5f).AddAction(() => b++);
            // Up to five passes with no first delay and 1 s between them.
            seq.RunRepeat(5, 0f, 1f);
            EngineLoop.Run(10);
            // After 10 frames, a has run and the delay is still pending; Stop lets this pass
            // finish, so b runs, but starts no further pass, giving (1, 1).
            seq.Stop();
            EngineLoop.Run(120);
            Assert.Equal((1, 1), (a, b));
            Assert.False(seq.IsRunning);

            // The sequence can be run again after stopping; its first action makes a equal 2.
            seq.RunRepeat(5, 0f, 1f);
            EngineLoop.Run(10);
            // StopNow ends the pass in the middle of its delay, so b is not run again, giving (2,
            // 1).
            seq.StopNow();
            EngineLoop.Run(40);
            Assert.Equal((2, 1), (a, b));
            Assert.False(seq.IsRunning);

            // a negative count repeats until stopped, as SoundManager polls its clip
            int polls = 0;
            var watcher = Sequence.Create().AddAction(() => polls++);
            // A count of -1 repeats with 0.33 s between polls.
            watcher.RunRepeat(-1, 0f, .33f);
            EngineLoop.Run(90);
            watcher.StopNow();
            EngineLoop.Run(30);
            // In 1.5 s, polls fall at about 0, 0.33, 0.66, 0.99 and 1.32 s, so 4 or 5 depending on
            // frame rounding; the 30 frames after StopNow add none.
            Assert.InRange(polls, 4, 5);
            Assert.False(watcher.IsRunning);
        }

        [Fact]
        public void MainThreadExecutorRunsQueuedWorkInTheNextFrameEvenAfterASceneLoad()
        {
            int main = Environment.CurrentManagedThreadId;
            var order = new List<string>();
            // An empty scene to load, so the queued work must outlast a scene change.
            EngineLoop.RegisterScene("W6Empty", () => { });
            MainThreadExecutor.ExecuteInLateUpdate(() => order.Add("late"));
            // An action that throws is queued between the others; the "update" entry later shows
            // the queue goes on after it.
            MainThreadExecutor.ExecuteInUpdate(() => throw new InvalidOperationException("logged, not fatal"));
            MainThreadExecutor.ExecuteInUpdate(() => order.Add("update"));
            // Queued from a worker thread, and Wait ensures it is queued before the scene load;
            // the entry records which thread the action finally runs on.
            Task.Run(() => MainThreadExecutor.ExecuteInUpdate(() => order.Add(Environment.CurrentManagedThreadId == main ? "main" : "worker"))).Wait();
            SceneManager.LoadScene("W6Empty");
            // Nothing queued runs at the moment it is queued or at the load.
            Assert.Empty(order);
            EngineLoop.Step();
            // One frame runs the update queue in the order queued, the worker's item included on
            // the main thread, and only then the late-update item, though it was queued first.
            Assert.Equal(new[] { "update", "main", "late" }, order);
        }

        [Fact]
        public void PromiseMainThreadHelpersSettleOnTheMainThreadAndForwardRejections()
        {
            int main = Environment.CurrentManagedThreadId;
            var source = new Promise<int>();
            // The continuation records whether it runs on the thread that started the fact.
            IPromise<string> chained = source.ThenInMainThread((int v) => Promise<string>.Resolved(v + ":" + (Environment.CurrentManagedThreadId == main)));
            // The source is resolved on a worker thread; the continuation must still run on the
            // main thread, giving "2:True".
            Task.Run(() => source.Resolve(2)).Wait();
            Assert.Equal("2:True", Await(chained));

            // A rejected source skips the callback and the rejection reaches Await, which throws
            // AggregateException.
            Assert.Throws<AggregateException>(() => Await(Promise<int>.Rejected(new Exception("offline")).ThenInMainThread((int v) => Promise<string>.Resolved("no")), 2));
            // The non-generic Promise has the same helper, and it forwards a rejection the same
            // way.
            var plain = new Promise();
            plain.Reject(new Exception("offline"));
            Assert.Throws<AggregateException>(() => Await(plain.ThenInMainThread(() => Promise<string>.Resolved("no")), 2));
            string caught = null;
            // CatchInMainThread calls the handler with the exception, and the returned promise
            // still ends rejected.
            Assert.Throws<AggregateException>(() => Await(Promise<int>.Rejected(new Exception("late")).CatchInMainThread(e => caught = e.Message), 2));
            Assert.Equal("late", caught);
        }

        [Fact]
        public void ValuesTweenToTheirTargetWithEasingEvenWhilePaused()
        {
            // With the time scale at zero, scaled time stands still, so the tweens can only finish
            // on unscaled time.
            Time.timeScale = 0f;
            var ints = new List<int>();
            var vectors = new List<Vector3>();
            bool done = false;
            // Counts from 0 to 10 over 0.5 s, reporting each value and then calling the completion
            // action.
            0.IncrementTo(10, 0.5f, ints.Add, () => done = true);
            Vector3.zero.IncrementTo(new Vector3(2, 4, 0), 0.5f, vectors.Add, null, Ease.QuadraticEaseIn);
            // 40 frames, about 0.67 s at 60 a second, is past the 0.5 s duration.
            EngineLoop.Run(40);
            Assert.True(done);
            // More than 20 reports in 0.5 s means a value is reported each frame, not once per
            // step of the integer.
            Assert.True(ints.Count > 20);
            // Sorted and unsorted lists are equal only if the values never go down.
            Assert.Equal(ints.OrderBy(i => i), ints);
            Assert.Equal(10, ints.Last());
            Assert.Equal(new Vector3(2, 4, 0), vectors.Last());
            // Taking the first report at time zero and 60 frames a second, index 15 is 0.25 s in,
            // progress 0.5, eased 0.5² = 0.25, so x = 2 × 0.25 = 0.5.
            Vector3 half = vectors[15];
            Assert.InRange(half.x, 0.45f, 0.55f);
            // Both components use the same eased fraction, so y = 4 × f is always twice x = 2 × f.
            Assert.Equal(half.x * 2, half.y, 4);
        }

        [Fact]
        public void EasingsStartAtZeroEndAtOneAndHaveNoJumps()
        {
            // Every easing in the enum is checked.
            foreach (Ease f in Enum.GetValues(typeof(Ease)))
            {
                // Each easing must map 0 to 0 and 1 to 1 exactly.
                Assert.Equal(0f, 0f.Interpolate(f));
                Assert.Equal(1f, 1f.Interpolate(f));
                // Over 1000 steps of 0.001, no output may change by 0.05 or more, which catches a
                // jump.
                for (int i = 1; i <= 1000; i++)
                    Assert.True(Math.Abs((i / 1000f).Interpolate(f) - ((i - 1) / 1000f).Interpolate(f)) < 0.05f, f + " jumps at " + i);
            }
            // Quadratic in gives 0.5² = 0.25 and quadratic out gives 1 - 0.5² = 0.75, while sine
            // in-out is symmetric and gives 0.5.
            Assert.Equal(0.25f, 0.5f.Interpolate(Ease.QuadraticEaseIn), 4);
            Assert.Equal(0.75f, 0.5f.Interpolate(Ease.QuadraticEaseOut), 4);
            Assert.Equal(0.5f, 0.5f.Interpolate(Ease.SineEaseInOut), 4);
            // The back easings overshoot: below 0 early on for BackEaseIn, above 1 late on for
            // BackEaseOut.
            Assert.True(0.2f.Interpolate(Ease.BackEaseIn) < 0 && 0.8f.Interpolate(Ease.BackEaseOut) > 1);
            // The separate Interpolation API must also hold 0 and 1 at the ends for these two
            // types.
            foreach (var type in new[] { Interpolation.Type.CircleOut, Interpolation.Type.SwingIn })
                Assert.Equal((0f, 1f), (Interpolation.Interpolate(type, 0f), Interpolation.Interpolate(type, 1f)));
        }
        #endregion

        #region S4 events
        [Fact]
        public void EventListenerCenterNotifiesUntilTheListenerIsDestroyed()
        {
            var go = new GameObject("listener");
            var all = new List<string>();
            var big = new List<int>();
            var once = new List<int>();
            // The two-argument handler gets the new value and the previous one; the previous value
            // starts at 0, so the first entry is "0>3".
            EventListenerCenter.Subscribe<int>("W6_score", go, (n, old) => all.Add(old + ">" + n));
            // The filter n > 5 lets only 8 through.
            EventListenerCenter.Subscribe<int>("W6_score", go, big.Add, n => n > 5);
            EventListenerCenter.Subscribe<int>("W6_score", go, once.Add);
            EventListenerCenter.Subscribe<int>("W6_score", go, once.Add); // the same handler again: still called once
            EventListenerCenter.TriggerEvent("W6_score", 3);
            EventListenerCenter.TriggerEvent("W6_score", 8);
            UnityEngine.Object.Destroy(go);
            // Destroy takes effect in the next frame, after which the object's handlers are
            // dropped and 9 reaches none of them.
            EngineLoop.Step();
            EventListenerCenter.TriggerEvent("W6_score", 9);
            Assert.Equal(new[] { "0>3", "3>8" }, all);
            Assert.Equal(new[] { 8 }, big);
            Assert.Equal(new[] { 3, 8 }, once);
            // Triggering a string on an event subscribed as int throws instead of passing a wrong
            // type.
            Assert.Throws<Exception>(() => EventListenerCenter.TriggerEvent("W6_score", "text"));
        }

        [Fact]
        public void EventDispatcherCallsListenersUntilUnlistenedOrDestroyed()
        {
            var wallet = new GameObject("wallet").AddComponent<ComponentListenerRef>();
            var other = new GameObject("other").AddComponent<ComponentListenerRef>();
            var got = new List<string>();
            // Listen returns an id for Unlisten; the filter v >= 0 keeps -1 from this listener.
            int id = EventDispatcher.Listen<int>(wallet, "W6_wallet", v => got.Add("a" + v), v => v >= 0);
            EventDispatcher.Listen<int>(other, "W6_wallet", v => got.Add("b" + v));
            // OnDisposeMethod runs when its owner is destroyed, which puts "gone" between "b-1"
            // and "a5".
            other.OnDisposeMethod = () => got.Add("gone");
            EventDispatcher.Trigger("W6_wallet", -1);
            UnityEngine.Object.Destroy(other.gameObject);
            EngineLoop.Step();
            EventDispatcher.Trigger("W6_wallet", 5);
            // Unlisten returns 1 when the id was removed and -1 when it is no longer there.
            Assert.Equal(1, EventDispatcher.Unlisten("W6_wallet", id));
            Assert.Equal(-1, EventDispatcher.Unlisten("W6_wallet", id));
            // With one listener destroyed and the other removed, 6 reaches nobody.
            EventDispatcher.Trigger("W6_wallet", 6);
            int first = 0; // a listener that unlistens itself when called: the next one is still called
            // The closure reads first when it runs, after Listen has assigned it, so it removes
            // itself.
            first = EventDispatcher.Listen<int>(wallet, "W6_once", v => { got.Add("once" + v); EventDispatcher.Unlisten("W6_once", first); });
            EventDispatcher.Listen<int>(wallet, "W6_once", v => got.Add("then" + v));
            EventDispatcher.Trigger("W6_once", 7);
            // After the listener removes itself during the dispatch, the second listener of
            // "W6_once" still gets 7.
            Assert.Equal(new[] { "b-1", "gone", "a5", "once7", "then7" }, got);
        }
        #endregion

        #region S5 encryption
        [Fact]
        public void EncryptionSignsAnAmountThatTheServerCanCheck()
        {
            // The timestamp is signed along with the amount, so the same amount at another time
            // gives another key.
            double ts = DataCache.GetTimeStamp();
            var body = new JSONObject { { "amount", 150 }, { "timestamp", ts }, { "amountKey", Encryption.Encrypt(150, ts) } };
            // The body is written and parsed again as text, as a server would receive it.
            JSONNode sent = JSON.Parse(body.ToString());
            Assert.True(Encryption.CheckEncryption((int)sent["amount"], sent["amountKey"], sent["timestamp"]));
            // Changing the amount by one breaks the check.
            Assert.False(Encryption.CheckEncryption(151, sent["amountKey"], sent["timestamp"]));
            // Changing the timestamp by one also breaks it.
            Assert.False(Encryption.CheckEncryption(150, sent["amountKey"], ts + 1));
        }
        #endregion

        #region S27 patches
        [Fact]
        public void PatchesNewerThanTheSavedVersionRunOnceInVersionOrder()
        {
            var ran = new List<string>();
            // Registered out of version order; each closure captures its own v, since foreach
            // declares the variable anew each pass.
            foreach (string v in new[] { "1.10", "1.0.0", "0.9" }) PatchingApplier.RegisterPatch(v, () => ran.Add(v));
            // A second patch for an already registered version throws ArgumentException.
            Assert.Throws<ArgumentException>(() => PatchingApplier.RegisterPatch("0.9", () => ran.Add("again")));
            // Only the patches newer than the saved version run, 1.0.0 and then 1.10, whatever
            // order they were registered in; 0.9 itself does not run.
            PatchingApplier.Apply("0.9");
            // A second Apply runs nothing and logs the warning asserted below.
            PatchingApplier.Apply("0.9");
            Assert.Equal(new[] { "1.0.0", "1.10" }, ran);
            // After applying, the saved patch version is the application's version.
            Assert.Equal(Application.version, (string)DataCache.GetValue("PATCH_VERSION"));
            Assert.Contains("Warning: PATCHS ALREADY APPLIED", Log);
        }
        #endregion

        #region S28 utilities
        /// <summary>
        /// Counts the calls the state manager makes on a state.
        /// </summary>
        class Page : State
        {
            public int Inits, Draws;
            public override void Initialize() => Inits++;
            public override void OnDraw() => Draws++;
        }

        [Fact]
        public void StateManagerSwitchesGoesBackAndSharesData()
        {
            var states = new StateManager();
            Page menu = new Page(), shop = new Page();
            states.RegisterState("menu", menu);
            states.RegisterState("shop", shop);
            // The first switch returns true; asking again for the current state returns false and
            // does not enter it again.
            Assert.True(states.SetState("menu"));
            Assert.False(states.SetState("menu"));
            states.SetState("shop");
            // OnDraw is passed to the current state, shop.
            states.OnDraw();
            // Going back re-enters menu and empties the history, so CanGoBack turns false.
            Assert.True(states.SetToPreviousState());
            Assert.True(states.IsState("menu") && !states.CanGoBack);
            // menu was initialized on each entry, twice, and shop was drawn once.
            Assert.Equal((2, 1), (menu.Inits, shop.Draws));
            // An unregistered name throws.
            Assert.Throws<Exception>(() => states.SetState("missing"));
            states.StoreData("skin", "red");
            states.StoreData("level", 3);
            states.RemoveData("level");
            // GetDataKeys lists only the keys still stored.
            Assert.Equal(new[] { "skin" }, states.GetDataKeys());
        }

        [Fact]
        public void CachedImageKeepsItsSpriteThroughTheCache()
        {
            Sprite sprite = Sprite.Create(new Texture2D(4, 3), new Rect(0, 0, 4, 3), new Vector2(.5f, .5f));
            // The image is cached with the suffix "_big" and a 4 by 3 sprite.
            DataCache.CacheOne("W6_avatar", new CachedImage("_big", sprite));
            Restart();
            CachedImage back = DataCache.GetOne<CachedImage>("W6_avatar");
            // SuffixEquals matches the stored suffix and returns false for null.
            Assert.True(back.SuffixEquals("_big") && !back.SuffixEquals(null));
            Assert.Equal((4, 3), (back.GetSprite().texture.width, back.GetSprite().texture.height));

            // i % 4 and i / 4 cover all 12 pixels of the 4 by 3 texture, so every pixel is red.
            for (int i = 0; i < 12; i++) sprite.texture.SetPixel(i % 4, i / 4, Color.red);
            // COVER scales by max(8/4, 8/3) = 2.67, so 4 by 3 becomes 10.67 by 8, taken down to 10
            // by 8; the default fit scales by min(2, 2.67) = 2, giving 8 by 6.
            Texture2D cover = sprite.Rescale(8, 8, RESCALE_MODE.COVER).texture, fit = sprite.Rescale(8, 8).texture;
            // Rescale leaves the source texture at 4 by 3.
            Assert.Equal((4, 3, 10, 8, 8, 6), (sprite.texture.width, sprite.texture.height, cover.width, cover.height, fit.width, fit.height));
            // A sample near the corner is still red, so the pixels were carried into the fitted
            // texture.
            Assert.Equal(Color.red, fit.GetPixelBilinear(.9f, .9f));
        }

        /// <summary>
        /// Carries a randomizer in a component, so Instantiate has to copy it with the object.
        /// </summary>
        class RandomHolder : MonoBehaviour
        {
            public WeightedRandomizer<string> Names;
        }

        [Fact]
        public void RandomPickersKeepTheirItemsAndWeights()
        {
            var holder = new GameObject("holder").AddComponent<RandomHolder>();
            // The randomizer is built with 2 and "a".
            holder.Names = new WeightedRandomizer<string>(2, "a");
            UnityEngine.Random.InitState(1077281552); // its first float draw is the top of the range
            // The copy made by Instantiate still returns "a", so its items and weights survive the
            // copy.
            Assert.Equal("a", UnityEngine.Object.Instantiate(holder).Names.RandomElement());

            var shuffler = new Shuffler<int>(new[] { 0, 1 });
            // AddRange appends to the items given at construction.
            shuffler.AddRange(new[] { 2 });
            // Enumeration yields each item once, in whatever order, so the values are sorted
            // before comparing.
            Assert.Equal(new[] { 0, 1, 2 }, shuffler.Cast<int>().OrderBy(i => i));
            // GetAllPossibleValues returns the items in the order they were added.
            Assert.Equal(new[] { 0, 1, 2 }, shuffler.GetAllPossibleValues());
        }

        [Fact]
        public void WebRequestPostsAFormAndReadsTheJsonReply()
        {
            // Binding port 0 lets the system choose a free port, which is read and released for
            // the HTTP listener.
            var tcp = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            tcp.Start();
            string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            // using disposes the listener at the end of the method, which also ends the echo loop.
            using var http = new System.Net.HttpListener();
            http.Prefixes.Add(url);
            http.Start();
            // The echo loop answers each request with its path and its form fields as a JSON
            // object, with status 500 for "/fail" and 200 otherwise.
            Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    var c = await http.GetContextAsync();
                    // The request body is read as a URL-encoded form.
                    var form = System.Web.HttpUtility.ParseQueryString(new System.IO.StreamReader(c.Request.InputStream).ReadToEnd());
                    var reply = new JSONObject { { "path", c.Request.Url.AbsolutePath } };
                    foreach (string key in form.AllKeys) reply.Add(key, form[key]);
                    c.Response.StatusCode = c.Request.Url.AbsolutePath == "/fail" ? 500 : 200;
                    c.Response.Close(System.Text.Encoding.UTF8.GetBytes(reply.ToString()), false);
                }
            });

            // The JSON fields arrive as form fields; "a b&c" holds a space and an ampersand, so it
            // must be encoded on the way out to arrive whole.
            JSONNode answer = Await(WebRequest.PostRequest(url + "score", new JSONObject { { "score", 12 }, { "name", "a b&c" } }));
            Assert.Equal(("/score", "12", "a b&c"), ((string)answer["path"], (string)answer["score"], (string)answer["name"]));
            // With a null body the server still receives a field "Fill" whose value is "Empty".
            Assert.Equal("Empty", (string)Await(WebRequest.PostRequest(url + "empty", null))["Fill"]);
            // A GET request is parsed the same way, as JSON.
            Assert.Equal("/get", (string)Await(WebRequest.GetRequest(url + "get"))["path"]);
            // A 500 status rejects the promise.
            Assert.Throws<AggregateException>(() => Await(WebRequest.PostRequest(url + "fail", new JSONObject())));
            // A URL that already has a query gets the new fields appended after &.
            Assert.Equal("http://h/p?x=1&a=1&b=c", WebRequest.BuildQueryString("http://h/p?x=1", new JSONObject { { "a", 1 }, { "b", "c" } }));
            // Space, &, = and # are encoded as %20, %26, %3D and %23 so the value stays one field.
            Assert.Equal("http://h/p?q=a%20b%26c%3D%23", WebRequest.BuildQueryString("http://h/p", new JSONObject { { "q", "a b&c=#" } }));

            var mute = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // The listener accepts the connection and never answers.
            mute.Start(); // takes the connection and never answers
            // The request to it, given 1000 as its last argument, has to reject rather than hang.
            Assert.Throws<AggregateException>(() => Await(WebRequest.PostRequest("http://127.0.0.1:" + ((System.Net.IPEndPoint)mute.LocalEndpoint).Port + "/", null, 1000), 10));
            mute.Stop();
        }

        [Fact]
        public void DeviceDetectorTellsTabletsFromPhones()
        {
            // The detected type is kept in a private static field, reset here by reflection before
            // each case.
            FieldInfo cache = typeof(DeviceDetector).GetField("active_device", BindingFlags.NonPublic | BindingFlags.Static);
            // The tablet case is 2560 pixels across the diagonal at 264 dpi, about 9.7 inches; the
            // phone case is about 2203 pixels at 440 dpi, about 5.0 inches.
            foreach (var (w, h, dpi, type) in new[] { (1536, 2048, 264f, DeviceDetector.DEVICE_TYPE.TABLET), (1080, 1920, 440f, DeviceDetector.DEVICE_TYPE.PHONE) })
            {
                cache.SetValue(null, DeviceDetector.DEVICE_TYPE.UNKNOWN); // the type is found once a run
                (Screen.width, Screen.height, Screen.dpi) = (w, h, dpi);
                Assert.Equal(type, DeviceDetector.GetDeviceType());
            }
        }

        /// <summary>
        /// Counts the calls to InitScene.
        /// </summary>
        class HubRoot : ASceneController
        {
            public int Inits;
            public override void InitScene() => Inits++;
        }

        [Fact]
        public void ScenesLoadMergedOrSwitchedByAButton()
        {
            // The menu object's GoToSceneComponent targets W6Hub, and the button it clicks later
            // is found on that object.
            EngineLoop.RegisterScene("W6Game", () => new GameObject("menu").AddComponent<GoToSceneComponent>().TargetSceneName = "W6Hub");
            EngineLoop.RegisterScene("W6Sub", () => new GameObject("sub").AddComponent<HubRoot>());
            EngineLoop.RegisterScene("W6Hub", () => new GameObject("hub"));
            SceneManager.LoadScene("W6Game");
            EngineLoop.Step();
            // LoadSceneAsync resolves with the root of the loaded scene, placed at the given
            // position.
            Transform root = Await(ASceneController.LoadSceneAsync("W6Sub", new Vector3(1, 2, 0)));
            Assert.Equal(new Vector3(1, 2, 0), root.position);
            // The scene's controller is initialized once.
            Assert.Equal(1, root.GetComponent<HubRoot>().Inits);
            // The loaded root is merged into the active scene, not left in a scene of its own.
            Assert.Contains(root.gameObject, SceneManager.GetActiveScene().GetRootGameObjects());

            // The button switches scenes: W6Hub becomes active, and the merged object goes with
            // the old scene.
            GameObject.Find("menu").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("W6Hub", SceneManager.GetActiveScene().name);
            Assert.Null(GameObject.Find("sub"));
            Assert.NotNull(GameObject.Find("hub"));
        }
        #endregion
    }
}
