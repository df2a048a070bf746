/*
 * Singleton around the Facebook SDK. Creating the instance starts SDK initialization, and hiding
 * the game pauses time. LogIn requests read permissions and then loads the user's profile through
 * FBDelegate, resolving with that profile plus the access token.
 */
using Facebook.Unity;
using AlreNor.Libs.JSON;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Tools.Facebook
{
    public class FbWraper
    {
        private static FbWraper instance;

        private Promise<JSONObject> logInPromise;

        public static FbWraper Instance {
            get {
                if (instance == null) {
                    instance = new FbWraper();
                }

                return instance;
            }
        }

        /// <summary>
        /// Being private, the constructor runs only through Instance, so FB.Init is called once per
        /// process.
        /// </summary>
        private FbWraper() {
            FB.Init(InitCallback, OnHideUnity);
        }

        public static void Init() {
            _ = Instance;
        }

        private void InitCallback() {
            if (FB.IsInitialized) {
                FB.ActivateApp();
            } else {
                Debug.Log("Failed to Initialize the Facebook SDK");
            }
        }

        /// <summary>
        /// Setting timeScale to 0 freezes time-scaled game updates while the SDK shows its own UI.
        /// Setting it to 1 restores normal speed.
        /// </summary>
        private void OnHideUnity(bool isGameShown) {
            if (!isGameShown) {
                // Pause the game - we will need to hide
                Time.timeScale = 0;
            } else {
                Time.timeScale = 1;
            }
        }

        /// <summary>
        /// Each call replaces logInPromise. If a second login starts before the first callback, the
        /// callback settles the newer promise.
        /// </summary>
        public IPromise<JSONObject> LogIn() {
            logInPromise = new Promise<JSONObject>();

            var permissions = new List<string>() {
                "public_profile",
                "email",
                "user_friends",
                "user_birthday",
                "user_location",
                "user_gender"
            };

            FB.LogInWithReadPermissions(permissions, AuthCallback);
            return logInPromise;
        }

        public void Logout() {
            FB.LogOut();
        }

        /// <summary>
        /// Any result that leaves the user logged out is treated as a cancellation. The profile
        /// handlers are attached before StartCall so the response cannot arrive unobserved, and the
        /// access token is added to the profile JSON before it resolves.
        /// </summary>
        private void AuthCallback(ILoginResult result) {
            if (!FB.IsLoggedIn) {
                logInPromise.Reject(new Exception("User cancelled login"));
                return;
            }

            FBDelegate delegateObject = new FBDelegate("me?fields=id, first_name, last_name, gender, email, birthday, location");

            delegateObject.ResultPromise
                .Then((JSONObject js) => {
                    js.Add("access_token", result.AccessToken.TokenString);
                    logInPromise.Resolve(js);
                })
                .Catch(err => {
                    logInPromise.Reject(err);
                })
                .Done();
            delegateObject.StartCall();
        }
    }
}
