/*
 * Wraps a single Facebook Graph API GET request in a promise. The callback is built in the
 * constructor and the promise exists from the start, so handlers can be attached to ResultPromise
 * before StartCall sends the request.
 */
using Facebook.Unity;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Unity;
using RSG;
using System;
using System.Collections.Generic;

namespace AlreNor.Tools.Facebook
{
    public class FBDelegate
    {
        private readonly FacebookDelegate<IGraphResult> Deleg;
        private Promise<JSONObject> resultPromise;

        private readonly string route;
        private readonly Dictionary<string, string> parameters;

        public FBDelegate(string route, Dictionary<string, string> parameters = null) {
            this.route = route;
            this.resultPromise = new Promise<JSONObject>();

            if (parameters == null) {
                parameters = new Dictionary<string, string>();
            }

            this.parameters = parameters;

            this.Deleg = delegate (IGraphResult result) {
                // A cancelled call, a non-empty error or a missing result dictionary all reject
                // with the route and raw result. Otherwise the raw JSON text is parsed into a
                // JSONObject.
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null) {
                    this.resultPromise.Reject(new Exception("Route : " + route + " Error: " + result.Error + " result : " + result.RawResult));
                    return;
                }

                this.resultPromise.Resolve(JSONNode.Parse(result.RawResult).AsObject);
            };
        }

        public IPromise<JSONObject> ResultPromise { get { return this.resultPromise; } }

        /// <summary>
        /// The request is queued to run in the main thread's update, so StartCall may be called
        /// from any thread.
        /// </summary>
        public void StartCall() {
            MainThreadExecutor.ExecuteInUpdate(() => {
                FB.API(route, HttpMethod.GET, Deleg, parameters);
            });
        }
    }
}
