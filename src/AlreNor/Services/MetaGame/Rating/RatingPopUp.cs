/*
 * Gates a rating prompt behind a call counter. Init sets how many calls to skip, and each skipped
 * call is rejected and counted. The first call past that count opens NativeRateUS, and every later
 * call is rejected.
 */
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using RSG;
using System;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Rating {
    public static class RatingPopUp {
        static int _numberCalls;
        static int _numberToCall;
        static bool _alreadyDisplayed;

        public static void Init(int numberOfCalls) {
            _numberToCall = numberOfCalls;
        }

        public static IPromise<MESSAGE_STATE> ShowRatePopUp(string title, string message) {
            // With Init(2), the first two calls raise _numberCalls to 1 and then 2 and are
            // rejected, and the third shows the prompt; without Init the threshold is 0, so the
            // first call shows it.
            if ((_numberCalls < _numberToCall) || _alreadyDisplayed) {
                if (!_alreadyDisplayed) {
                    _numberCalls++;
                }
                return Promise<MESSAGE_STATE>.Rejected(new Exception("Not Yet."));
            }

            _alreadyDisplayed = true;

            NativeRateUS rateUS =
                new NativeRateUS(title,
                                 message);

            // The store link is built from the running app's Application.identifier.
            rateUS.SetAppLink("https://play.google.com/store/apps/details?id=" + Application.identifier);

            return rateUS.InitRateUS();
        }
    }
}
