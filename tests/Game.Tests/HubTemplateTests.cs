/*
 * The hub, the template shell, cross-promotion, localisation and the rating popup (jobs S6, S22, S23,
 * S25, S26): the hub and template scenes as the host builds them (the template's shop, inventory and
 * achievements screens among them) and components added as the host adds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Hub;
using AlreNor.Hub.Rank;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.DevTools.Language;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Services.MetaGame.HubApps;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Services.MetaGame.Money.Unity;
using AlreNor.Services.MetaGame.Ranking;
using AlreNor.Services.MetaGame.Rating;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Template;
using AlreNor.Services.UI.Unity;
using AlreNor.Template.Achievements;
using AlreNor.Template.Inventory;
using AlreNor.Template.Shop;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Scene = Host.Scene;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Game.Tests
{
    /// <summary>
    /// Each test drives hub and template components through the command, scene and engine-loop
    /// helpers it inherits from ServerTest, then checks the resulting UI state, the log lines and
    /// what the server holds.
    /// </summary>
    public class HubTemplateTests : ServerTest
    {
        #region S6 localisation
        /// <summary>A text with its LocalizedTextBehaviour, added as the host adds components, its key and case set as in the scene.</summary>
        static Text LocalizedText(string key, TEXTCASE_TYPE caseType, bool usesEndedValue)
        {
            // The add command creates one object with both components, which is then looked up by
            // the component's name; renaming it to the key lets a second call in the same test
            // find its own new label rather than the first one.
            Commands.Execute("add Text LocalizedTextBehaviour");
            GameObject label = Commands.Find("LocalizedTextBehaviour");
            label.name = key;
            var localized = label.GetComponent<LocalizedTextBehaviour>();
            // Scene.Set writes the serialized fields by name, as the scene would fill them, so
            // they are in place before the component's Start runs on the next EngineLoop.Step.
            Scene.Set(localized, "LocalizedKey", key);
            Scene.Set(localized, "CaseType", caseType);
            Scene.Set(localized, "UsesEndedValue", usesEndedValue);
            // The Text on the same object is returned, because the tests read the displayed string
            // from it after each step.
            return localized.GetComponent<Text>();
        }

        [Fact]
        public void LocalizedTextFollowsTheDeviceLanguageWithEnglishFallback()
        {
            // The device language is set before Init because Init loads the translations for the
            // current language; the second half of the test changes the language and calls Init
            // again for the same reason.
            Application.systemLanguage = SystemLanguage.French;
            LocalizedTranslate.Init();
            // With UPPER_CASE and the ended value, key LEVEL and value 2 become "NIVEAU 2";
            // RATE_US uses the default case and takes no value.
            Text level = LocalizedText("LEVEL", TEXTCASE_TYPE.UPPER_CASE, true);
            Text rate = LocalizedText("RATE_US", TEXTCASE_TYPE.DEFAULT, false);
            level.GetComponent<LocalizedTextBehaviour>().SetValue(2); // before its Start
            // This single step runs Start, and the value 2 given earlier still shows afterwards.
            EngineLoop.Step();
            Assert.Equal("NIVEAU 2", level.text);
            // Once Start has run, SetValue changes the text at once, without another step.
            level.GetComponent<LocalizedTextBehaviour>().SetValue(3);
            Assert.Equal("NIVEAU 3", level.text);
            // This label is still in French mode, but it shows the English text "Rate us!".
            Assert.Equal("Rate us!", rate.text);

            // In German mode, GetLocalized without a language code gives the English "Play", while
            // an explicit "fr" code still returns the French text.
            Application.systemLanguage = SystemLanguage.German;
            LocalizedTranslate.Init();
            Assert.Equal("Play", LocalizedTranslate.GetLocalized("PLAY"));
            Assert.Equal("Jouer", LocalizedTranslate.GetLocalized("PLAY", "fr"));
        }

        [Fact]
        public void LocalizedTextNeedsATextComponent()
        {
            // Init runs first so that Start can run; the object gets only the behaviour, with no
            // Text or TextMesh beside it.
            LocalizedTranslate.Init();
            Commands.Execute("add LocalizedTextBehaviour");
            // The missing-component message is logged during this step, when Start runs.
            EngineLoop.Step();
            Assert.Contains(Log, l => l.Contains("LocalizedText need a Text or TextMesh component"));
        }
        #endregion

        #region S22 cross-promotion
        /// <summary>The hub's feature image, added as the host adds components (its image, button and field as child objects).</summary>
        static HUBFeatureImage FeatureImage(out GameObject field)
        {
            // The add command builds the feature with its image, button and field as child
            // objects; FeatureField is read back through Scene.Get so a test can check whether it
            // was shown.
            Commands.Execute("add HUBFeatureImage");
            var feature = Commands.Find("HUBFeatureImage").GetComponent<HUBFeatureImage>();
            field = (GameObject)Scene.Get(feature, "FeatureField");
            return feature;
        }

        [Fact]
        public void HubFeatureShowsAnotherAppAndTheHubListsTheOthers()
        {
            HUBFeatureImage feature = FeatureImage(out GameObject field);
            EngineLoop.Step();
            // The image of the other app loads asynchronously, so the test waits on IsLoading
            // rather than on a fixed number of steps.
            RunUntil(() => !feature.IsLoading);
            Assert.True(field.activeSelf);
            Assert.NotNull(((Image)Scene.Get(feature, "Image")).sprite);
            ((Button)Scene.Get(feature, "Button")).onClick.Invoke();
            Assert.Contains(Log, l => l.StartsWith("Application.OpenURL: market://details?id=com.example.") && !l.EndsWith(".game"));

            // The server order is not fixed, so the slugs are sorted; the two other apps are
            // listed, and this app, slug "game", comes back only from GetThisApp.
            Assert.Equal(new[] { "puzzle-pop", "tiny-racer" }, Await(GlobalAppManager.GetOtherApps()).Select(a => a.Slug).OrderBy(s => s));
            Assert.Equal("game", Await(GlobalAppManager.GetThisApp()).Slug);
        }

        [Fact]
        public void HubFeatureWithoutServerHidesItselfAndStopsLoading()
        {
            // The server is disposed before the feature starts, so its request fails.
            Server.Dispose();
            HUBFeatureImage feature = FeatureImage(out GameObject field);
            EngineLoop.Step();
            RunUntil(() => !feature.IsLoading);
            // After the failure the field is hidden, the button is disabled, and IsLoading still
            // turns false, so the wait above ends.
            Assert.False(field.activeSelf);
            Assert.False(((Button)Scene.Get(feature, "Button")).enabled);
        }
        #endregion

        #region S23 rating popup
        [Fact]
        public void RatingPopupShowsOnceAfterTheSkippedCalls()
        {
            // With Init(1), the first request is rejected, the second shows the dialog, and the
            // third is rejected again; each rejection surfaces through Await as an
            // AggregateException.
            RatingPopUp.Init(1);
            Assert.Throws<AggregateException>(() => Await(RatingPopUp.ShowRatePopUp("Rate us", "Enjoying the game?")));
            // The dialog answers DECLINED here, so no store page is opened, as the last assertion
            // checks.
            Assert.Equal(MESSAGE_STATE.DECLINED, Await(RatingPopUp.ShowRatePopUp("Rate us", "Enjoying the game?")));
            Assert.Throws<AggregateException>(() => Await(RatingPopUp.ShowRatePopUp("Rate us", "Enjoying the game?")));
            // A single dialog log line shows that only the middle call reached the dialog.
            Assert.Single(Log, l => l.StartsWith("[AndroidDialog] Rate us"));
            Assert.DoesNotContain(Log, l => l.Contains("OpenURL"));
        }
        #endregion

        #region S25 hub
        /// <summary>
        /// Reads a serialized field by name or dotted path, such as "Fields.Score", through
        /// Scene.Get and casts it; a wrong type argument throws InvalidCastException.
        /// </summary>
        static T Field<T>(object o, string path) => (T)Scene.Get(o, path);

        [Fact]
        public void HubOpensAndNavigatesItsPages()
        {
            // The score 120 is sent before the hub opens, and the first podium must show it.
            Await(Ranks.Send(120));
            LoadTemplate();
            // The hub opens from the template's HubButton, and its page controller exists only
            // after loading, hence the wait.
            Commands.Execute("click HubButton");
            HubPageController pages = null;
            RunUntil(() => (pages = UnityEngine.Object.FindObjectOfType<HubPageController>()) != null);
            SceneController hub = Field<SceneController>(pages, "Controller");
            // The page list is ordered apps, ranks, login, profile, and SwitchPage below uses
            // these indexes.
            var all = Field<List<AbstractPage>>(pages, "pages");
            var (apps, ranks, login, profile) = ((AppsPage)all[0], (RankPage)all[1], (LoginPage)all[2], (ProfilePage)all[3]);
            // A page counts as shown only when it is the one active page, so every check also
            // proves the other pages are hidden.
            bool Shown(AbstractPage page) => all.All(p => p.gameObject.activeSelf == (p == page));
            // The two app tiles are the two other apps that the server lists.
            RunUntil(() => Shown(apps) && apps.GetComponentInChildren<GridLayoutGroup>().transform.childCount == 2);
            Assert.True(hub.GetComponentInChildren<Animator>().GetBool("Open"));
            // The == comparison goes through Unity's object equality, which is also true for a
            // camera that has been destroyed.
            Assert.True(Field<Camera>(hub, "SceneCamera") == null);
            HUBButton first = Field<List<HUBButton>>(pages, "buttons")[0];
            // The first button belongs to the apps page, so it takes its select colour.
            Assert.Equal(Field<Color>(first, "ButtonSelect"), Field<Image>(first, "button").color);

            pages.SwitchPage(1);
            Assert.True(Shown(ranks));
            List<TabController> tabs = Field<List<TabController>>(ranks, "tabs");
            PodiumElement podium = Field<List<PodiumElement>>(tabs[0], "podiums")[0];
            // The rank tabs fill in asynchronously, so the test waits for the podium and the third
            // tab to be active.
            RunUntil(() => podium.gameObject.activeSelf && tabs[2].gameObject.activeSelf);
            Assert.Equal("120", Field<Text>(podium, "Fields.Score").text);
            Assert.False(tabs[0].gameObject.activeSelf); // an anonymous player sees the tabs after the first two

            pages.SwitchPage(2);
            Assert.True(Shown(login));
            GameObject mainBack = Field<GameObject>(login, "MainBack");
            Assert.True(Field<GameObject>(login, "ProfileBack").activeSelf && !mainBack.activeSelf);
            // The login attempt ends in failure: the analytics event records Facebook and Failure,
            // and the loader is hidden again.
            login.FacebookLogin();
            RunUntil(() => Log.Contains("[Analytics] HUB_LOGIN_END {TYPE=Facebook, RESULT=Failure}") && !Field<GameObject>(login, "Loader").activeSelf);
            Assert.Equal(2, HubPageController.IndexPage); // the sign-in stand-in answers "not logged in"
            // Closing from the login page returns to the apps page and shows the main back object
            // in place of the profile one.
            pages.Close();
            Assert.True(Shown(apps) && mainBack.activeSelf);

            pages.SwitchPage(3);
            // The profile page loads the player's slug, which for this player begins with
            // "player".
            RunUntil(() => Field<InputField>(profile, "Slug").text.StartsWith("player"));
            profile.Logout(); // the offline account cannot create an anonymous one
            // The loader is hidden again once the logout has finished, even though no anonymous
            // account follows it.
            RunUntil(() => !Field<GameObject>(profile, "Loader").activeSelf);
            // The first Close leaves the profile page for the apps page; the second, from the apps
            // page, destroys the hub, which the wait on hub == null detects through Unity's object
            // equality.
            pages.Close();
            Assert.True(Shown(apps));
            pages.Close();
            RunUntil(() => hub == null);
        }
        #endregion

        #region S26 template shell
        /// <summary>The host's scenes, registered as the game's start does, with the template scene loaded.</summary>
        static PageManager LoadTemplate()
        {
            // BuildGame registers the host scenes before the template is loaded by name; one
            // engine step lets the loaded objects start before PageManager is looked up.
            Scene.BuildGame();
            SceneManager.LoadScene(Scene.Template);
            EngineLoop.Step();
            return UnityEngine.Object.FindObjectOfType<PageManager>();
        }

        [Fact]
        public void TemplateGoesFromMenuToGameToEndGameAndHome()
        {
            PageManager pager = LoadTemplate();
            // The three canvas controllers are read from PageManager's serialized fields.
            var (menu, game, end) = ((MenuController)Scene.Get(pager, "canvasMenu"), (GameController)Scene.Get(pager, "canvasGame"), (EndGameController)Scene.Get(pager, "canvasEndGame"));
            Assert.Equal(PAGE_STATUS.MENU, pager.Status);
            game.EndGame(); // only from a game
            Assert.Equal(PAGE_STATUS.MENU, pager.Status);

            // Play changes the status asynchronously, so the test waits for GAME.
            Commands.Execute("click PlayButton");
            RunUntil(() => pager.Status == PAGE_STATUS.GAME);
            Assert.True(game.gameObject.activeSelf && !menu.gameObject.activeSelf);
            // The "game" listener pool is captured during play; after the game ends, GetPool
            // returns a different pool, as the assertion below checks.
            ListenerPool gamePool = EventListenerCenter.GetPool("game");
            Commands.Execute("click EndButton");
            // The end screen is shown on the click itself, without waiting for a step.
            Assert.True(end.gameObject.activeSelf && !game.gameObject.activeSelf);
            Assert.NotSame(gamePool, EventListenerCenter.GetPool("game"));
            Commands.Execute("click HomeButton");
            // Home returns the status to MENU asynchronously and swaps the canvases back.
            RunUntil(() => pager.Status == PAGE_STATUS.MENU && menu.gameObject.activeSelf && !end.gameObject.activeSelf);
        }

        /// <summary>
        /// Returns the first tile whose product has the id, or null while none is loaded; the ?.
        /// operator skips tiles that have no product yet.
        /// </summary>
        static T Tile<T>(string productId) where T : ShopProductComponent =>
            UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(t => t.Product?.ProductId == productId);

        [Fact]
        public void ShopScreenBuysAndInventoryActivatesOwnedSkins()
        {
            // The 100 coins are earned before the template loads and pay for the shield below.
            Await(MoneyController.Earn(CURRENCY.COINS, 100));
            LoadTemplate();
            Commands.Execute("click ShopButton");
            // The shield tile is ready when it holds two purchase buttons, one for each price
            // currency.
            RunUntil(() => Tile<CustomShopProductComponent>("shield")?.PurchaseButtonsContainer.transform.childCount == 2);
            var buttons = Tile<CustomShopProductComponent>("shield").PurchaseButtonsContainer.GetComponentsInChildren<CustomPurchaseButtonComponent>();
            Assert.Equal(new[] { CURRENCY.SOFT, CURRENCY.COINS }, buttons.Select(b => b.Currency).OrderBy(c => c));
            EngineLoop.Step();
            // Paying in coins sends /shop/product/add; the shield count then becomes 1 and the
            // wallet goes from 100 to 50, so a shield costs 50 coins.
            buttons.First(b => b.Currency == CURRENCY.COINS).GetComponent<Button>().onClick.Invoke();
            RunUntil(() => Log.Exists(l => l.EndsWith("/shop/product/add")));
            Assert.Equal(1, Await(ShopController.GetCategory("boosters")).Products["shield"].Quantity);
            Assert.Equal(50, Await(MoneyController.GetWallet(CURRENCY.COINS)).Amount);
            Commands.Execute("click BackButton");
            // Init is called on an amount component that has no settings at all, and the test only
            // needs it not to throw.
            new GameObject("Amount").AddComponent<AmountCurrencyComponent>().Init(); // without name text, logo or currency settings

            Await(AchievementsController.SetUserValueAndClaim("levels", 5, false)); // wins the ninja skin
            Commands.Execute("click InventoryButton");
            // The ninja tile appears only after the inventory has loaded the skin the claim just
            // gave.
            RunUntil(() => Tile<CustomInventoryProductComponent>("ninja") != null);
            CustomInventoryProductComponent basic = Tile<CustomInventoryProductComponent>("basic"), ninja = Tile<CustomInventoryProductComponent>("ninja");
            // At the start the basic skin is the selected one.
            Assert.True(basic.Selected && !ninja.Selected);
            CustomInventoryProductComponent panda = Tile<CustomInventoryProductComponent>("panda");
            panda.GetComponent<Button>().onClick.Invoke(); // not owned
            // Clicking the skin that is not owned leaves the selection unchanged.
            Assert.True(basic.Selected && !panda.Selected);
            // Clicking the owned ninja skin moves the selection locally at once; activation is
            // then sent to the server, where ninja becomes activated and basic does not.
            ninja.GetComponent<Button>().onClick.Invoke();
            Assert.True(ninja.Selected && !basic.Selected);
            RunUntil(() => Log.Exists(l => l.EndsWith("/shop/product/activate")));
            ShopCategory skins = Await(ShopController.GetCategory("skins"));
            Assert.True(skins.Products["ninja"].Activated && !skins.Products["basic"].Activated);
        }

        [Fact]
        public void AchievementsScreenListsEachAchievementAndItsPopupClaimsACompleteThreshold()
        {
            // A levels value of 4 is one short of the first threshold, 5.
            Await(AchievementsController.SetUserValue("levels", 4));
            LoadTemplate();
            Commands.Execute("click AchievementsButton");
            // The screen builds one setter and one card for each achievement, so both counts are
            // compared with the controller's list.
            int count = Await(AchievementsController.GetAll()).Achievements.Count;
            RunUntil(() => UnityEngine.Object.FindObjectsOfType<CustomAchievementSetterComponent>().Length == count
                && UnityEngine.Object.FindObjectsOfType<CustomAchievementComponent>().Length == count);
            EngineLoop.Step();
            Commands.Execute("set AchievementSetter/ValueField InputField.text 5"); // the first, Levels
            Commands.Execute("click AchievementSetter/SetButton");
            // The claim made through the setter finishes when its reward result is logged.
            RunUntil(() => Log.Contains("Got reward : True"));

            var levels = Commands.Find("Achievement").GetComponent<CustomAchievementComponent>();
            // The card still shows the progress it was built with: 4 out of 5.
            Assert.Equal(("Levels", "4 / 5"), (levels.Name.text, levels.ProgressBar.GetComponent<ProgressBarComponent>().ProgressText.text));
            // Clicking the card opens the popup with the achievement's title and the description
            // of its threshold.
            Commands.Execute("click Achievement");
            var popup = UnityEngine.Object.FindObjectOfType<CustomAchievementPopupComponent>();
            Assert.Equal(("Levels", "Finish level 5"), (popup.Title.text, popup.Description.text));
            EngineLoop.Step();
            // Claiming hides the popup and logs the claim, after which the ninja skin is owned.
            Commands.Execute("click ClaimButton");
            RunUntil(() => !popup.gameObject.activeSelf && Log.Contains("Calimed reward"));
            Assert.True(Await(ShopController.GetCategory("skins")).Products["ninja"].IsOwned);
        }
        #endregion
    }
}
