/*
 * Static helpers for searching users and adding Facebook friends through the backend.
 * SearchAlreNorUser posts a name prefix and turns the reply's users array into User objects,
 * settling a promise it creates itself. ImportAllFacebookFriends chains FetchAllFacebookriends,
 * which asks the Graph API for the player's friend ids, into AddFacebookFriends, which posts those
 * ids. AddFacebookFriend wraps a single id into the same call.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Facebook;
using RSG;

namespace AlreNor.Services.MetaGame
{
    public static class Friendship
    {
        public static IPromise<List<User>> SearchAlreNorUser(string prefix)
        {
            var prm = new Promise<List<User>>();

            // Rejects at once with NOT_LOGGED_IN when no session is open, and no request is sent.
            if (!Session.Instance.IsOpen)
            {
                prm.Reject(new AlreNorError(ERROR_STATUS.NOT_LOGGED_IN, "You are not logged in."));
                return prm;
            }

            string path = "/friendship/search";

            JSONObject json = new JSONObject();
            json.Add("prefix", prefix);
            RequestHandler.Post(path, json).Then((res) =>
            {
                var users = new List<User>();
                var arr =  res.Data["users"].AsArray;

                // A reply without a usable "users" array rejects with UNKNOWN_ERROR instead of
                // resolving with an empty list.
                if (arr == null)
                {
                    prm.Reject(new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, "Could not parse JSONObject."));
                    return;
                }

                foreach (JSONObject usr in arr)
                {
                    users.Add(new User(usr));
                }

                // An empty array still resolves, giving an empty list.
                prm.Resolve(users);

            }).Catch((err) => prm.Reject(err)).Done();

            return prm;
        }

        public static IPromise<APIResponse> ImportAllFacebookFriends(bool forceAdd)
        {
            return FetchAllFacebookriends().Then((array) => AddFacebookFriends(array, forceAdd));
        }

        public static IPromise<JSONArray> FetchAllFacebookriends()
        {
            var call = new FBDelegate("/me/friends?fields=id");
            call.StartCall();

            return call.ResultPromise.Then((dir) =>
            {
                JSONArray data = dir["data"].AsArray;
                JSONArray facebookIdArr = new JSONArray();

                foreach (JSONObject friend in data)
                {
                    // Only each friend's id is kept, which matches the fields=id filter in the
                    // query.
                    facebookIdArr.Add(friend["id"].AsString);
                }

                return facebookIdArr;
            });
        }

        public static IPromise<APIResponse> AddFacebookFriends(JSONArray facebookIds, bool forceAdd)
        {
            // An empty id list resolves straight away with SuccessResponse and skips the request.
            if (facebookIds.Count == 0)
            {
                var resp = new Promise<APIResponse>();
                resp.Resolve(APIResponse.SuccessResponse);
                return resp;
            }

            // forceAdd chooses between the two add endpoints.
            string path = forceAdd ? "/friendship/add/facebook/friends" : "/friendship/add/facebook";

            // The ids go out as the array's string form under "facebook_ids", not as a nested JSON
            // array.
            return RequestHandler.Post(path, new JSONObject().Accumulate("facebook_ids", facebookIds.ToString()));
        }

        public static IPromise<APIResponse> AddFacebookFriend(string facebookId, bool forceAdd)
        {
            JSONArray ids = new JSONArray();
            ids.Add(facebookId);

            return AddFacebookFriends(ids, forceAdd);
        }
    }
}
