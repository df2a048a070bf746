/*
 * The network layer, account and session against the game server stand-in: custom user data (S24),
 * random names (S10), member login, requests pool, A/B tests, workspace settings and symbols (S27), account
 * and session (S14), and the rules they rest on (replies with errors, the cache and StreamingAssets
 * fallbacks, the shared SDK init).
 */
using System;
using System.IO;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.CustomUserData;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GameTools;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test exercises the request layer, account and session against the server that
    /// ServerTest provides, including how failures and offline states surface through promises.
    /// </summary>
    public class NetworkTests : ServerTest
    {
        /// <summary>
        /// A plain class with public fields, saved and read back as custom user data.
        /// </summary>
        public class Saved { public int Level; public string Name; }

        /// <summary>
        /// Awaits a promise that must reject and returns the inner exception's message, since Await
        /// wraps the rejection in an AggregateException.
        /// </summary>
        static string ErrorOf<T>(IPromise<T> promise) => Assert.Throws<AggregateException>(() => Await(promise)).InnerException.Message;

        [Fact]
        public void DataSaveSetPushClearAndPullBack()
        {
            DataSave.DisableSetPush(); // before the first Set, as an app sets it up at its start
            // With set push disabled, Set keeps the value locally until Push is called.
            DataSave.Set("w1_saved", new Saved { Level = 7, Name = "seven" });
            Assert.False(DataSave.SetPushEnabled);
            DataSave.SetMaxSetPush(10); // back on, for the tests after this one
            Assert.True(Await(DataSave.Push()).IsSuccess);
            // Clearing the cache removes the local copy, so only the server can bring it back.
            DataSave.ClearCache();
            Assert.False(DataSave.Exist("w1_saved"));

            // Pull restores the saved object with both fields.
            Await(DataSave.Pull());
            Saved saved = DataSave.Get<Saved>("w1_saved");
            Assert.Equal(7, saved.Level);
            Assert.Equal("seven", saved.Name);
        }

        [Fact]
        public void RandomNamesDrawDistinctNamesFromTheServer()
        {
            // The server took its names from bot_names.json; the local file now differs, so a name can only come from the server.
            string file = Path.Combine(UnityEngine.Application.streamingAssetsPath, "bot_names.json");
            // The original content is kept so the drawn names can be checked against it; the file
            // is left holding one local name.
            string serverNames = File.ReadAllText(file);
            File.WriteAllText(file, "[\"LocalOnly\"]");
            Await(RandomNames.FetchRandomUserNames());
            // The four draws are all distinct, all in the server's list, and usedNames records
            // them in draw order.
            string[] drawn = Enumerable.Range(0, 4).Select(i => RandomNames.GetRandomName()).ToArray();
            Assert.Equal(4, drawn.Distinct().Count());
            Assert.All(drawn, name => Assert.Contains("\"" + name + "\"", serverNames));
            Assert.Equal(drawn, RandomNames.usedNames);
        }

        [Fact]
        public void MemberLoginOpensSessionThenAdminToolsWorkAndWorkspaceSettingsRoundTrip()
        {
            // Logging out first makes Create start from a closed session.
            MemberController.LogOut();
            Await(MemberController.Create("ann@studio.test", "secret", "Ann", "Lee"));
            MemberController.LogOut();
            Assert.False(MemberController.IsSessionOpen());
            // A wrong password rejects with the server's message.
            Assert.Equal("Wrong password", ErrorOf(MemberController.Login("ann@studio.test", "nope")));
            Await(MemberController.Login("ann@studio.test", "secret"));
            Assert.True(MemberController.IsSessionOpen());
            // Sessions built at a start read what their own environment saved (only STAGE and PRODUCTION logged in).
            Assert.Equal((true, false), (new MemberSession(WorkspaceSettings.ENVIRONMENT.PRODUCTION).IsOpen, new MemberSession(WorkspaceSettings.ENVIRONMENT.LOCAL).IsOpen));

            // The new organization is listed beside the existing one.
            Await(OrganizationController.Create("Team", "team"));
            var organizations = Await(MemberController.GetApplications());
            Assert.Equal(new[] { "studio", "team" }, organizations.Keys.OrderBy(k => k));
            Assert.Contains(organizations["studio"].Applications, app => app.Slug == "game");

            // A/B test configurations come from the live-ops store that the member fills: the member's request waits in
            // the requests pool, which the next SDK start sends.
            JSONObject speed(int v) => new JSONObject { { "speed", new JSONObject { { "v", v } } }, { "level", v } };
            // With GROUP 1, GetMyConfig later returns the speed(3) entry, the second in CONFIGS.
            JSONObject ab = new JSONObject { { "GROUP", 1 }, { "CONFIGS", new JSONArray { speed(2), speed(3) } } };
            // Two separate RequestsPool instances each add a request, and the next init sends
            // both, so the queue is kept outside the instance.
            new RequestsPool().AddRequest(new APIRequest("/admin/liveops/set", new JSONObject { { "key", "ab_speed" }, { "config", ab } }));
            new RequestsPool().AddRequest(new APIRequest("/custom_user_data/send", new JSONObject { { "custom_user_data", new JSONObject { { "w1_pooled", 5 } } } }));
            Assert.True(Await(SDK.Init(true, false)));
            Assert.Equal(5, Await(RequestHandler.Post("/custom_user_data/get", new JSONObject())).Data["custom_user_data"]["w1_pooled"].AsInt);
            Assert.Equal(3, Await(ABTesting.GetMyConfig("ab_speed"))["speed"]["v"].AsInt);
            // The A/B assignment is logged to Facebook analytics asynchronously, with the config's
            // level of 3.
            RunUntil(() => Log.Any(l => l.StartsWith("[Facebook] ABTEST_ab_speed")));
            Assert.Contains(Log, l => l.StartsWith("[Facebook] ABTEST_ab_speed") && l.Contains("level=3"));
            // A key with no configuration rejects with the server's message.
            Assert.Equal("No data for ab none", ErrorOf(ABTesting.GetMyConfig("none")));

            WorkspaceSettings settings = Await(WorkspaceSettings.Get());
            JSONObject symbols = new JSONObject { { "NO_ADS", true }, { "DEBUG_MENU", false } };
            // The saved values are still there after the whole cache is cleared, so they are read
            // back from the server.
            Await(settings.Save(new JSONObject { { "requestTimeout", 7000 }, { "buildTeamName", "Blue" }, { "customSymbols", symbols } }));
            DataCache.RemoveAll();
            settings = Await(WorkspaceSettings.Get());
            Assert.Equal((7000, "Blue", WorkspaceSettings.ENVIRONMENT.LOCAL), (settings.RequestTimeout, settings.BuildTeamName, settings.Environment));
            Assert.StartsWith("http://127.0.0.", settings.GetUrl());
            // NO_ADS, set true, is kept and DEBUG_MENU, set false, is not; the ENVIRONMENT
            // dependent symbol follows the LOCAL environment.
            SymbolsManager kept = Await(SymbolsManager.Get());
            Assert.True(kept.ContainsIndependentSymbol("NO_ADS") && !kept.ContainsIndependentSymbol("DEBUG_MENU"));
            Assert.Equal("MJ_LOCAL", kept.GetDependentSymbol("ENVIRONMENT"));
        }

        [Fact]
        public void AccountInitReadsProfileAndLogsOut()
        {
            Assert.True(Await(SDK.Init(true, false)));
            // The init opens an anonymous session whose profile id matches the session.
            SelfUser me = Await(Account.GetProfile());
            Assert.Equal(Session.Instance.Id, me.Id);
            Assert.True(me.IsAnonymous);
            Assert.Same(me, Account.GetMyLocalProfile());
            Assert.Equal(me.Id, Await(Account.ReloadMyself()).Id);
            // The profile picture loads as a texture 1 pixel wide.
            Assert.Equal(1, Await(me.ProfilePicture).texture.width);
            Assert.Equal("game", ApplicationController.Application.Slug);
            // A copy built from the profile's JSON, with a coin balance of 40, differs from it, so
            // Update returns true.
            SelfUser richer = new SelfUser(me.ToJSON());
            richer.Wallets[CURRENCY.COINS].SetBalance(40);
            Assert.True(me.Update(richer));

            string id = me.Id;
            // Logout closes the session and deletes the cached profile; afterwards login,
            // anonymous creation and renaming all reject with the offline message.
            Account.Logout();
            Assert.False(Session.Instance.IsOpen);
            Assert.False(DataCache.HasDataKey(User.CACHE_KEY + id));
            Assert.Equal("OFFLINE SELECTED", ErrorOf(Account.Login("ann@studio.test", "secret")));
            Assert.Equal("OFFLINE SELECTED", ErrorOf(Account.CreateAnonymous()));
            Assert.Equal("OFFLINE SELECTED", ErrorOf(Account.UpdateUserName("Ann")));
        }

        [Fact]
        public void RequestsRejectWithTheServersErrorAndSucceedOtherwise()
        {
            Await(SDK.Init(true, false));
            // The server rejects an empty prefix, and the error arrives as an AlreNorError
            // carrying the server's code and message.
            var error = Assert.Throws<AggregateException>(() => Await(Friendship.SearchAlreNorUser(""))).InnerException as AlreNorError;
            Assert.Equal((ERROR_STATUS.PREFIX_TOO_SHORT, "Prefix too short"), (error.Code, error.Message));
            // The prefix "Al" matches two users.
            Assert.Equal(new[] { "Albert", "Alice" }, Await(Friendship.SearchAlreNorUser("Al")).Select(u => u.UserName).OrderBy(n => n));
        }

        [Fact]
        public void DataLoaderFallsBackToTheExpiredCacheWhenTheServerIsDown()
        {
            JSONObject body = new JSONObject { { "user_id", "user-2" } };
            // A lifetime of 1 has expired by the end of the 5 ms sleep, as the HasDataKey check
            // shows.
            User first = Await(DataLoader.GetOne<User>("/user/get/profile", "profile", body, "W1_PROFILE", lifetime: 1));
            Server.Dispose();
            System.Threading.Thread.Sleep(5);
            Assert.False(DataCache.HasDataKey("W1_PROFILE"));
            // With the server down and the entry expired, the second call still returns the same
            // user, taken from the expired cache.
            User again = Await(DataLoader.GetOne<User>("/user/get/profile", "profile", body, "W1_PROFILE", lifetime: 1));
            Assert.Equal(("user-2", "Alice"), (first.Id, first.UserName));
            Assert.Equal(("user-2", "Alice"), (again.Id, again.UserName));
        }

        [Fact]
        public void WithNeitherServerNorCacheNamesComeFromTheStreamingAssetsFile()
        {
            Server.Dispose();
            // Without a server the init rejects with NETWORK_ERROR.
            var error = Assert.Throws<AggregateException>(() => Await(SDK.Init(true, false))).InnerException as AlreNorError;
            Assert.Equal(ERROR_STATUS.NETWORK_ERROR, error.Code);
            // With no server and no cache, the names come from bot_names.json in StreamingAssets,
            // 30 of them.
            Assert.Equal(30, Await(DataLoader.GetJSONArray("/public/user/get/usernames", "usernames", null, "BOT_NAMES", true, "bot_names.json")).Count);
        }

        [Fact]
        public void ACallMadeByTheSdkInitDoesNotWaitForIt()
        {
            // While the first init is pending, a call with true as its second argument resolves at
            // once, because its Then runs before the next line.
            IPromise<bool> init = SDK.Init(true, false);
            bool answered = false;
            SDK.Init(true, true).Then(ok => { answered = true; });
            Assert.True(answered);
            // The first init still resolves true and leaves the SDK initialized.
            Assert.True(Await(init));
            Assert.True(SDK.IsInitialized);
        }
    }
}
