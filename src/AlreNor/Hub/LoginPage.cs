/*
 * When shown, hides the main UI and requests the profile, jumping to page 3 if the account is not
 * anonymous. The login button chains a social-network login, an account login with that response
 * and a friends import, then reports success and switches to page 3. A failure at any step reports
 * failure and hides the loader. Closing restores the UI.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame;
using AlreNor.Tools.Extensions;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Facebook;
using UnityEngine;

namespace AlreNor.Hub
{
    public class LoginPage : AbstractPage
    {
        [Space]
        [SerializeField]
        GameObject MainBack;
        [SerializeField]
        GameObject ProfileIcon;
        [SerializeField]
        GameObject ProfileBack;
        [SerializeField]
        GameObject Footer;

        public override string Name
        {
            get { return "Login"; }
        }

        protected override void AfterInit()
        {
            FbWraper.Init();
        }

        public override void OnDisplay()
        {
            SetActiveAllUi(false);
            Account.GetProfile().ThenInMainThread(myself =>
            {
                // Anonymous profiles stay on this page so the user can log in.
                if (myself.IsAnonymous == false)
                    pageController.SwitchPage(3);
            });
        }

        public void FacebookLogin()
        {
            AnalyticsCenter.SendEvent("HUB_LOGIN_BEGIN", new Dictionary<string, object> {{ "TYPE", "Facebook"}}, AnalyticsCenter.PROVIDERS.ALL);
            Loader.SetActive(true);
            // Each step starts only after the previous one resolves. A rejection anywhere skips
            // straight to Catch, so the page switch happens only after the friends import
            // succeeds.
            FbWraper.Instance.LogIn()
                .Then(response => Account.LoginWithFacebook(response))
                .Then(res => Friendship.ImportAllFacebookFriends(true))
                .Then(response =>
                {
                    AnalyticsCenter.SendEvent("HUB_LOGIN_END", new Dictionary<string, object> { { "TYPE", "Facebook" }, {"RESULT", "Success"} }, AnalyticsCenter.PROVIDERS.ALL);
                    Loader.SetActive(false);
                    pageController.SwitchPage(3);
                }).Catch(err =>
                {
                    AnalyticsCenter.SendEvent("HUB_LOGIN_END", new Dictionary<string, object> { { "TYPE", "Facebook" }, { "RESULT", "Failure" } }, AnalyticsCenter.PROVIDERS.ALL);
                    Debug.LogError(err);
                    // After a failure the page stays where it is and only the loader is hidden.
                    Loader.SetActive(false);
                });
        }

        public override void OnClose()
        {
            SetActiveAllUi(true);
        }

        void SetActiveAllUi(bool value)
        {
            MainBack.SetActive(value);
            ProfileIcon.SetActive(value);
            // ProfileBack is toggled opposite to the rest, so it shows while the page is
            // displayed.
            ProfileBack.SetActive(!value);
            Footer.SetActive(value);
        }
    }
}
