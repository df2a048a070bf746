/*
 * The hub, the template shell, cross-promotion, localisation and the rating popup (jobs S6, S22, S23,
 * S25, S26), built as the scenes hold them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlreNor.Hub;
using AlreNor.Hub.Rank;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.DevTools.Language;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Services.MetaGame.HubApps;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Services.MetaGame.Money.Unity;
using AlreNor.Services.MetaGame.Ranking;
using AlreNor.Services.MetaGame.Rating;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Template;
using AlreNor.Template.Inventory;
using AlreNor.Template.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    public class HubTemplateTests : ServerTest
    {
        readonly List<string> log = new List<string>();
        /// <summary>Inactive holder of the prefabs: they never start, while their copies do.</summary>
        readonly Transform prefabs;

        public HubTemplateTests()
        {
            EngineLoop.LogSink = log.Add;
            prefabs = new GameObject("prefabs").transform;
            prefabs.gameObject.SetActive(false);
            typeof(AdsCenter).GetProperty(nameof(AdsCenter.Instance)).SetValue(null, null); // another test's ads centre outlives its scene
            ResetRatingPopUp();
        }

        /// <summary>The rating popup's counters live for the whole run: each test starts and ends with them fresh.</summary>
        static void ResetRatingPopUp()
        {
            foreach (var (name, value) in new (string, object)[] { ("_numberCalls", 0), ("_numberToCall", 0), ("_alreadyDisplayed", false) })
                typeof(RatingPopUp).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        public override void Dispose()
        {
            ResetRatingPopUp();
            EngineLoop.LogSink = null;
            Application.systemLanguage = SystemLanguage.English;
            base.Dispose();
        }

        /// <summary>Sets a field (any visibility, inherited) as the scene's serialized data would.</summary>
        static T Set<T>(T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new ArgumentException(field);
        }

        static T Add<T>(string name, bool active = true) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(active);
            return go.AddComponent<T>();
        }

        static GameObject Under(Component parent, string name, bool active = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            go.SetActive(active);
            return go;
        }

        static T Under<T>(Component parent, string name) where T : Component => Under(parent, name).AddComponent<T>();

        T Prefab<T>(string name) where T : Component => Under<T>(prefabs, name);

        #region S6 localisation
        Text LocalizedText(string key, TEXTCASE_TYPE caseType, bool usesEndedValue)
        {
            var text = Add<Text>("label");
            var localized = text.gameObject.AddComponent<LocalizedTextBehaviour>();
            Set(Set(Set(localized, "LocalizedKey", key), "CaseType", caseType), "UsesEndedValue", usesEndedValue);
            return text;
        }

        [Fact]
        public void LocalizedTextFollowsTheDeviceLanguageWithEnglishFallback()
        {
            Application.systemLanguage = SystemLanguage.French;
            LocalizedTranslate.Init();
            Text level = LocalizedText("LEVEL", TEXTCASE_TYPE.UPPER_CASE, true);
            Text rate = LocalizedText("RATE_US", TEXTCASE_TYPE.DEFAULT, false);
            EngineLoop.Step();
            level.GetComponent<LocalizedTextBehaviour>().SetValue(3);
            Assert.Equal("NIVEAU 3", level.text);
            Assert.Equal("Rate us!", rate.text);

            Application.systemLanguage = SystemLanguage.German;
            LocalizedTranslate.Init();
            Assert.Equal("Play", LocalizedTranslate.GetLocalized("PLAY"));
            Assert.Equal("Jouer", LocalizedTranslate.GetLocalized("PLAY", "fr"));
        }

        [Fact]
        public void LocalizedTextNeedsATextComponent()
        {
            LocalizedTranslate.Init();
            Add<LocalizedTextBehaviour>("no text");
            EngineLoop.Step();
            Assert.Contains(log, l => l.Contains("LocalizedText need a Text or TextMesh component"));
        }
        #endregion

        #region S22 cross-promotion
        HUBFeatureImage FeatureImage(out GameObject field)
        {
            field = new GameObject("feature field");
            var feature = Add<HUBFeatureImage>("feature");
            Set(Set(Set(feature, "FeatureField", field), "Image", feature.gameObject.AddComponent<Image>()), "Button", feature.gameObject.AddComponent<Button>());
            return feature;
        }

        [Fact]
        public void HubFeatureShowsAnotherAppAndTheHubListsTheOthers()
        {
            HUBFeatureImage feature = FeatureImage(out GameObject field);
            EngineLoop.Step();
            RunUntil(() => !feature.IsLoading);
            Assert.True(field.activeSelf);
            Assert.NotNull(feature.GetComponent<Image>().sprite);
            feature.GetComponent<Button>().onClick.Invoke();
            Assert.Contains(log, l => l.StartsWith("Application.OpenURL: market://details?id=com.example.") && !l.EndsWith(".game"));

            Assert.Equal(new[] { "puzzle-pop", "tiny-racer" }, Await(GlobalAppManager.GetOtherApps()).Select(a => a.Slug).OrderBy(s => s));
            Assert.Equal("game", Await(GlobalAppManager.GetThisApp()).Slug);
        }

        [Fact]
        public void HubFeatureWithoutServerHidesItselfAndStopsLoading()
        {
            Server.Dispose();
            HUBFeatureImage feature = FeatureImage(out GameObject field);
            EngineLoop.Step();
            RunUntil(() => !feature.IsLoading);
            Assert.False(field.activeSelf);
            Assert.False(feature.GetComponent<Button>().enabled);
        }
        #endregion

        #region S23 rating popup
        [Fact]
        public void RatingPopupShowsOnceAfterTheSkippedCalls()
        {
            RatingPopUp.Init(1);
            Assert.Throws<AggregateException>(() => Await(RatingPopUp.ShowRatePopUp("Rate us", "Enjoying the game?")));
            Assert.Equal(MESSAGE_STATE.DECLINED, Await(RatingPopUp.ShowRatePopUp("Rate us", "Enjoying the game?")));
            Assert.Throws<AggregateException>(() => Await(RatingPopUp.ShowRatePopUp("Rate us", "Enjoying the game?")));
            Assert.Single(log, l => l.StartsWith("[AndroidDialog] Rate us"));
            Assert.DoesNotContain(log, l => l.Contains("OpenURL"));
        }
        #endregion

        #region S25 hub
        sealed class Hub
        {
            public SceneController Scene;
            public HubPageController Pages;
            public AppsPage Apps;
            public RankPage Ranks;
            public LoginPage Login;
            public ProfilePage Profile;
            public GameObject MainBack, ProfileBack, SceneCamera;
            public List<TabController> Tabs = new List<TabController>();
            public List<PodiumElement> Podiums = new List<PodiumElement>();
            public List<HUBButton> Buttons = new List<HUBButton>();
        }

        static T Line<T>(Component parent) where T : RankLine
        {
            T line = Under<T>(parent, typeof(T).Name);
            return Set(line, "Fields", new RankLineFields { Profile = Under<Image>(line, "picture"), UserName = Under<Text>(line, "name"), Score = Under<Text>(line, "score"), Position = Under<Text>(line, "position") });
        }

        /// <summary>The AlreNorHUB scene: its controller (root), camera, hub pages controller (disabled), four pages and their tab buttons.</summary>
        Hub BuildHub()
        {
            var h = new Hub();
            h.Scene = new GameObject("AlreNorHUB").AddComponent<SceneController>();
            h.SceneCamera = Under<Camera>(h.Scene, "hub camera").gameObject;
            h.Pages = Under<HubPageController>(h.Scene, "pages");
            h.Pages.enabled = false;
            h.MainBack = Under(h.Scene, "main back");
            h.ProfileBack = Under(h.Scene, "profile back", false);
            GameObject profileIcon = Under(h.Scene, "profile icon"), footer = Under(h.Scene, "footer");
            Set(Set(Set(Set(h.Scene, "SceneCamera", h.SceneCamera.GetComponent<Camera>()), "anim", Under<Animator>(h.Scene, "anim")),
                "loaderPlayer", Under<VideoPlayer>(h.Scene, "loader video")), "hubPageContoller", h.Pages);

            h.Apps = Under<AppsPage>(h.Scene, "apps");
            var feature = Under<HUBFeatureImage>(h.Apps, "feature");
            Set(Set(Set(feature, "FeatureField", Under(h.Apps, "feature field")), "Image", feature.gameObject.AddComponent<Image>()), "Button", feature.gameObject.AddComponent<Button>());
            var appLine = Prefab<AppLineBehaviour>("app line");
            Set(Set(appLine, "Icon", Under<Image>(appLine, "icon")), "button", appLine.gameObject.AddComponent<Button>());
            Set(Set(Set(Set(Set(h.Apps, "AppIconPrefab", appLine), "AppList", Under<GridLayoutGroup>(h.Apps, "app list").GetComponent<RectTransform>()),
                "AppContainer", Under(h.Apps, "app container", false)), "FeatureImage", feature), "Loader", Under(h.Apps, "loader"));

            h.Ranks = Under<RankPage>(h.Scene, "ranks");
            var yourLines = new List<YourController>();
            for (int i = 0; i < 4; i++)
            {
                var tab = Under<TabController>(Under(h.Ranks, "tab content " + i).transform, "tab " + i);
                var podiums = new List<PodiumElement> { Line<PodiumElement>(tab), Line<PodiumElement>(tab), Line<PodiumElement>(tab) };
                Set(Set(Set(tab, "podiums", podiums), "RankLinePrefab", Line<RankLine>(prefabs)), "List", Under(tab, "list").transform);
                h.Tabs.Add(tab);
                h.Podiums.AddRange(podiums);
                yourLines.Add(Set(Under<YourController>(h.Ranks, "your line " + i), "yourLine", Line<RankLine>(h.Ranks)));
            }
            Set(Set(Set(h.Ranks, "tabs", h.Tabs), "YourLine", yourLines), "Loader", Under(h.Ranks, "loader"));

            h.Login = Under<LoginPage>(h.Scene, "login");
            Set(Set(Set(Set(Set(h.Login, "MainBack", h.MainBack), "ProfileIcon", profileIcon), "ProfileBack", h.ProfileBack), "Footer", footer), "Loader", Under(h.Login, "loader", false));

            h.Profile = Under<ProfilePage>(h.Scene, "profile");
            var fields = new ErrorObject { Slug = Under<Text>(h.Profile, "e1"), FirstName = Under<Text>(h.Profile, "e2"), LastName = Under<Text>(h.Profile, "e3"), MainField = Under<Text>(h.Profile, "e4") };
            foreach (string f in new[] { "Slug", "FirstName", "LastName" })
            {
                var input = Under<InputField>(h.Profile, f);
                input.textComponent = Under<Text>(input, "text");
                Set(h.Profile, f, input);
            }
            Set(Set(Set(Set(Set(Set(Set(h.Profile, "ErrorFields", fields), "ProfileImage", Under<Image>(h.Profile, "picture")), "MainBack", h.MainBack),
                "ProfileIcon", profileIcon), "ProfileBack", h.ProfileBack), "Footer", footer), "Loader", Under(h.Profile, "loader", false));

            for (int i = 0; i < 4; i++)
            {
                var button = Under<HUBButton>(h.Scene, "tab button " + i);
                h.Buttons.Add(Set(Set(button, "button", button.gameObject.AddComponent<Image>()), "ButtonSelect", Color.white));
            }
            Set(Set(Set(Set(h.Pages, "Controller", h.Scene), "pages", new List<AbstractPage> { h.Apps, h.Ranks, h.Login, h.Profile }),
                "buttons", h.Buttons), "Loader", Under(h.Scene, "loader"));
            return h;
        }

        static bool Shown(Hub h, AbstractPage page) =>
            new AbstractPage[] { h.Apps, h.Ranks, h.Login, h.Profile }.All(p => p.gameObject.activeSelf == (p == page));

        [Fact]
        public void HubOpensAndNavigatesItsPages()
        {
            Await(Ranks.Send(120));
            new GameObject("main camera").AddComponent<Camera>();
            Hub h = null;
            EngineLoop.RegisterScene("AlreNorHUB", () => h = BuildHub());
            var access = Add<HubAccessBehaviour>("hub access");
            Set(access, "Portrait", Set(new SceneField(), "sceneName", "AlreNorHUB"));
            access.ClickOnButton();
            RunUntil(() => h != null && Shown(h, h.Apps) && h.Apps.GetComponentInChildren<GridLayoutGroup>().transform.childCount == 2);
            Assert.True(h.Scene.GetComponentInChildren<Animator>().GetBool("Open"));
            Assert.True(h.SceneCamera == null);
            Assert.Equal(Color.white, h.Buttons[0].GetComponent<Image>().color);

            h.Pages.SwitchPage(1);
            Assert.True(Shown(h, h.Ranks));
            RunUntil(() => h.Podiums[0].gameObject.activeSelf && h.Tabs[2].gameObject.activeSelf);
            Assert.Equal("120", h.Podiums[0].transform.Find("score").GetComponent<Text>().text);
            Assert.False(h.Tabs[0].gameObject.activeSelf); // an anonymous player sees the tabs after the first two

            h.Pages.SwitchPage(2);
            Assert.True(Shown(h, h.Login));
            Assert.True(h.ProfileBack.activeSelf && !h.MainBack.activeSelf);
            h.Login.FacebookLogin();
            RunUntil(() => log.Contains("[Analytics] HUB_LOGIN_END {TYPE=Facebook, RESULT=Failure}") && !h.Login.transform.Find("loader").gameObject.activeSelf);
            Assert.Equal(2, HubPageController.IndexPage); // the sign-in stand-in answers "not logged in"
            h.Pages.Close();
            Assert.True(Shown(h, h.Apps) && h.MainBack.activeSelf);

            h.Pages.SwitchPage(3);
            RunUntil(() => h.Profile.transform.Find("Slug").GetComponent<InputField>().text.StartsWith("player"));
            h.Pages.Close();
            Assert.True(Shown(h, h.Apps));
            h.Pages.Close();
            RunUntil(() => h.Scene == null);
        }
        #endregion

        #region S26 template shell
        [Fact]
        public void TemplateGoesFromMenuToGameToEndGameAndHome()
        {
            var pager = Add<PageManager>("pages", false);
            MenuController menu = Add<MenuController>("menu");
            GameController game = Add<GameController>("game", false);
            EndGameController end = Add<EndGameController>("end game", false);
            Set(Set(Set(pager, "canvasMenu", menu), "canvasGame", game), "canvasEndGame", end);
            pager.gameObject.SetActive(true);
            EngineLoop.Step();
            Assert.Equal(PAGE_STATUS.MENU, pager.Status);
            game.EndGame(); // only from a game
            Assert.Equal(PAGE_STATUS.MENU, pager.Status);

            menu.Play();
            RunUntil(() => pager.Status == PAGE_STATUS.GAME);
            Assert.True(game.gameObject.activeSelf && !menu.gameObject.activeSelf);
            ListenerPool gamePool = EventListenerCenter.GetPool("game");
            game.EndGame();
            Assert.True(end.gameObject.activeSelf && !game.gameObject.activeSelf);
            Assert.NotSame(gamePool, EventListenerCenter.GetPool("game"));
            end.Home();
            RunUntil(() => pager.Status == PAGE_STATUS.MENU && menu.gameObject.activeSelf && !end.gameObject.activeSelf);
        }

        CustomShopShelvesComponent ShopScreen()
        {
            var purchase = Prefab<CustomPurchaseButtonComponent>("buy button");
            purchase.gameObject.AddComponent<Image>();
            var amount = purchase.AmountCurrencyComponent = Under<AmountCurrencyComponent>(purchase, "amount");
            (amount.CurrencyAmount, amount.CurrencyName, amount.CurrencyLogo) = (Under<Text>(amount, "amount"), Under<Text>(amount, "name"), Under<Image>(amount, "logo"));
            foreach (CURRENCY c in Enum.GetValues<CURRENCY>())
                amount.CurrencySettings.Add(new CurrencySetting { Currency = c, BaseColor = Color.green });
            var product = Prefab<CustomShopProductComponent>("product");
            (product.ProductTitle, product.ProductImage, product.ProductPlaceHolder) = (Under<Text>(product, "title"), Under<Image>(product, "image"), Under<Image>(product, "placeholder"));
            (product.PurchaseButtonPrefab, product.PurchaseButtonsContainer) = (purchase.gameObject, Under(product, "buttons"));
            var shelf = Prefab<CustomShopShelfComponent>("shelf");
            (shelf.ProductsContainer, shelf.ShopProductPrefab, shelf.CategoryNameView) = (Under(shelf, "products"), product.gameObject, Under<Text>(shelf, "name"));
            var shelves = Add<CustomShopShelvesComponent>("shop", false);
            (shelves.ShelvesContainer, shelves.DefaultShopShelfPrefab) = (Under(shelves, "shelves"), shelf.gameObject);
            return shelves;
        }

        CustomInventoryShelvesComponent InventoryScreen()
        {
            var tile = Prefab<CustomInventoryProductComponent>("tile");
            (tile.ProductTitle, tile.Amount, tile.Badge) = (Under<TextMeshProUGUI>(tile, "title"), Under<TextMeshProUGUI>(tile, "amount"), Under(tile, "badge", false));
            (tile.ProductImage, tile.ProductPlaceHolder, tile.Overlay, tile.SelectedOverlay) = (Under<Image>(tile, "image"), Under<Image>(tile, "placeholder"), Under<Image>(tile, "overlay"), Under<Image>(tile, "selected"));
            tile.SelectedOverlay.gameObject.SetActive(false);
            var shelf = Prefab<CustomInventoryShelfComponent>("inventory shelf");
            (shelf.ProductsContainer, shelf.ShopProductPrefab) = (Under(shelf, "products"), tile.gameObject);
            var shelves = Add<CustomInventoryShelvesComponent>("inventory", false);
            (shelves.ShelvesContainer, shelves.DefaultInventoryShelfPrefab) = (Under<RectTransform>(shelves, "shelves").gameObject, shelf.gameObject);
            shelves.ValidCat = new List<string> { "skins" };
            return shelves;
        }

        static T Tile<T>(string productId) where T : ShopProductComponent =>
            UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(t => t.Product?.ProductId == productId);

        [Fact]
        public void ShopScreenBuysAndInventoryActivatesOwnedSkins()
        {
            Await(MoneyController.Earn(CURRENCY.COINS, 100));
            ShopScreen().gameObject.SetActive(true);
            RunUntil(() => Tile<CustomShopProductComponent>("shield") != null);
            var buttons = Tile<CustomShopProductComponent>("shield").PurchaseButtonsContainer.GetComponentsInChildren<CustomPurchaseButtonComponent>();
            Assert.Equal(new[] { CURRENCY.SOFT, CURRENCY.COINS }, buttons.Select(b => b.Currency).OrderBy(c => c));
            EngineLoop.Step();
            buttons.First(b => b.Currency == CURRENCY.COINS).GetComponent<Button>().onClick.Invoke();
            RunUntil(() => log.Exists(l => l.EndsWith("/shop/product/add")));
            Assert.Equal(1, Await(ShopController.GetCategory("boosters")).Products["shield"].Quantity);
            Assert.Equal(50, Await(MoneyController.GetWallet(CURRENCY.COINS)).Amount);

            Await(AchievementsController.SetUserValueAndClaim("levels", 5, false)); // wins the ninja skin
            InventoryScreen().gameObject.SetActive(true);
            RunUntil(() => Tile<CustomInventoryProductComponent>("ninja") != null);
            CustomInventoryProductComponent basic = Tile<CustomInventoryProductComponent>("basic"), ninja = Tile<CustomInventoryProductComponent>("ninja"),
                panda = Tile<CustomInventoryProductComponent>("panda");
            Assert.True(basic.Selected && !ninja.Selected);
            panda.OnClick(); // not owned
            Assert.True(basic.Selected && !panda.Selected);
            ninja.OnClick();
            Assert.True(ninja.Selected && !basic.Selected);
            RunUntil(() => log.Exists(l => l.EndsWith("/shop/product/activate")));
            ShopCategory skins = Await(ShopController.GetCategory("skins"));
            Assert.True(skins.Products["ninja"].Activated && !skins.Products["basic"].Activated);
        }
        #endregion
    }
}
