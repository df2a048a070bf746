/*
 * Caches the hub application list from the backend in two static fields. One holds the entry whose
 * slug matches the running application, and the other holds all other valid entries. GetThisApp
 * and GetOtherApps return the cached value when it is set. Otherwise they run InitApps, which
 * posts to /application/get/hub and splits the reply between the two fields.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using RSG;

namespace AlreNor.Services.MetaGame.HubApps
{
    public static class GlobalAppManager
    {
        /// <summary>
        /// These are filled only by InitApps and shared by every caller in the process.
        /// </summary>
        private static List<CrossPromotionModel> apps;
        private static CrossPromotionModel thisApp;

        public static IPromise<CrossPromotionModel> GetThisApp(string prefix = "")
        {
            // If no entry matches the current slug, thisApp stays null after loading, so every
            // later call repeats the request.
            if (thisApp != null)
            {
                return Promise<CrossPromotionModel>.Resolved(thisApp);
            }

            return InitApps().Then((res) => thisApp);
        }

        public static IPromise<List<CrossPromotionModel>> GetOtherApps(string prefix = "")
        {
            if (apps != null)
            {
                return Promise<List<CrossPromotionModel>>.Resolved(apps);
            }

            return InitApps().Then((res) => apps);
        }

        private static IPromise<bool> InitApps()
        {
            var json = new JSONObject();
            json.Add("prefix", "PeldeLix");

            return RequestHandler.Post("/application/get/hub", json)
                .Then((response) => {
                    // A fresh list is created on each load, so a repeat call replaces the earlier
                    // apps list instead of appending to it.
                    apps = new List<CrossPromotionModel>();

                    var arr = response.Data["applications"].AsArray;

                    for (int i = 0; i < arr.Count; i++) {
                        var model = new CrossPromotionModel();
                        // Entries that fail InitWithCheck are left out of both the current app and
                        // the others.
                        if (model.InitWithCheck(arr[i].AsObject))
                        {
                            if (model.Slug == ApplicationController.Application.Slug)
                            {
                                thisApp = model;
                            }
                            else
                            {
                                apps.Add(model);
                            }
                        }
                    }

                    return true;
                });
        }
    }
}
