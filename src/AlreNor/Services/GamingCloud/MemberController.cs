/*
 * Keeps one member session per environment (production, stage and local), each loaded at startup
 * from its own cache entry. Create and Login post credentials through
 * RequestHandler.PostAsAdminForStageProd, which resolves with a response per environment. The
 * controller then clears all cached data, opens the session of each returned environment from that
 * response's data, and resolves with the response of the current environment. LogOut clears the
 * cache and closes sessions. MemberSession is open only while both id and token are set, and it
 * writes itself back to the cache on every Open and Close.
 */
using Newtonsoft.Json.Linq;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GamingCloud
{
    /// <summary>
    /// Gaming Cloud member controller is a singleton.
    /// Creating or deleting the singleton will affect all the app local data.
    /// So cautious is required on this scope.
    /// This controller deals with the local session in order to know if the user connected itself and
    /// with communication to accesses the Gaming Cloud.
    /// </summary>
    public static class MemberController
    {
        /// <summary>
        /// Built when the class is first used; each MemberSession constructor reads its
        /// environment's cache entry, so a member who logged in earlier is already open here.
        /// </summary>
        public readonly static Dictionary<WorkspaceSettings.ENVIRONMENT, MemberSession> SESSIONS = new Dictionary<WorkspaceSettings.ENVIRONMENT, MemberSession> {
            { WorkspaceSettings.ENVIRONMENT.PRODUCTION, new MemberSession(WorkspaceSettings.ENVIRONMENT.PRODUCTION) },
            { WorkspaceSettings.ENVIRONMENT.STAGE, new MemberSession(WorkspaceSettings.ENVIRONMENT.STAGE) },
            { WorkspaceSettings.ENVIRONMENT.LOCAL, new MemberSession(WorkspaceSettings.ENVIRONMENT.LOCAL) }
        };

        // Methods//////////////

        public static bool IsSessionOpen(WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            // With no argument, the check applies to the workspace's current environment.
            if(environment == null){
                environment = WorkspaceSettings.GetEnvironment();
            }
            // An environment missing from the dictionary counts as closed rather than throwing.
            return (SESSIONS!=null && SESSIONS.ContainsKey(environment.Value)) && SESSIONS[environment.Value].IsOpen;
        }

        /// <summary>
        /// Create the member in the Gaming Cloud.
        /// </summary>
        /// <returns>The API response of the current environment.</returns>
        public static IPromise<APIResponse> Create(string mail, string password, string firstName, string lastName)
        {
            JSONObject json = new JSONObject
            {
                { "mail", mail },
                { "password", password },
                { "firstname", firstName },
                { "lastname", lastName }
            };
            
            // The same flow as Login, except that no open-session check is made first, so creating
            // a member replaces any open sessions.
            return RequestHandler.PostAsAdminForStageProd("/admin/member/create", json, false, true).Then(apiResponses =>
            {
                // The cache is emptied before the sessions open; Open saves each session
                // afterwards, so only the new session entries survive the clear.
                DataCache.RemoveAll();
                foreach (var apiResponse in apiResponses)
                {
                    SESSIONS[apiResponse.Key].Open(apiResponse.Value.Data);
                }
                // The current environment is expected to be among the returned keys.
                return Promise<APIResponse>.Resolved(apiResponses[WorkspaceSettings.GetEnvironment()]);
            });
        }

        public static IPromise<APIResponse> Login(string mail, string password)
        {
            // An already open session skips the request and resolves with null, so callers must
            // accept a null response.
            if (SESSIONS[WorkspaceSettings.GetEnvironment()].IsOpen)
            {
                return Promise<APIResponse>.Resolved(null);
            }

            JSONObject json = new JSONObject
            {
                { "mail", mail },
                { "password", password }
            };
            
            return RequestHandler.PostAsAdminForStageProd("/admin/member/login", json, false, true).Then(apiResponses =>
            {
                DataCache.RemoveAll();
                foreach (var apiResponse in apiResponses)
                {
                    SESSIONS[apiResponse.Key].Open(apiResponse.Value.Data);
                }
                return Promise<APIResponse>.Resolved(apiResponses[WorkspaceSettings.GetEnvironment()]);
            });
        }

        public static void LogOut()
        {
            // Cached data is cleared first; each Close then re-saves its session with only the
            // device id kept.
            DataCache.RemoveAll();

            // On LOCAL only the local session closes; any other environment closes production and
            // stage together and leaves local untouched.
            if (WorkspaceSettings.GetEnvironment() == WorkspaceSettings.ENVIRONMENT.LOCAL)
            {
                SESSIONS[WorkspaceSettings.GetEnvironment()].Close();
            }
            else
            {
                SESSIONS[WorkspaceSettings.ENVIRONMENT.PRODUCTION].Close();
                SESSIONS[WorkspaceSettings.ENVIRONMENT.STAGE].Close();
            }
        }

        public static IPromise<Dictionary<string, Organization>> GetApplications()
        {
            // The cache key MEMBER_APPLICATIONS is the one OrganizationController.Create removes,
            // so creating an organization forces this list to reload.
            return DataLoader.GetMap<Organization>("/admin/member/get/applications", "memberships", null, "MEMBER_APPLICATIONS", false, null, true, false, true, false, 3, TIME_UNIT.Hours, null);
        }
    }

    /// <summary>
    /// Member session is represented as follow :
    ///     {
    ///          "id" : "",
    ///          "token" : "",
    ///          "deviceId" : ""
    ///     }
    /// </summary>
    public class MemberSession : JSONBasedClass
    {
        /// Constants/////////////

        private const string CACHE_KEY = "MEMBER_SESSION";

        /// Class Methods/////////////

        public MemberSession() : base()
        {
            // Reads the unsuffixed key, while Save always writes an environment-suffixed key.
            var json = DataCache.GetJSONObject(CACHE_KEY);
            this.Init(json);
        }

        public MemberSession(WorkspaceSettings.ENVIRONMENT environment) : base()
        {
            Environment = environment;
            // The enum name is appended, so the stage session is read from "MEMBER_SESSION_STAGE",
            // the same key Save writes.
            var json = DataCache.GetJSONObject(CACHE_KEY + "_" + environment);
            this.Init(json);
        }

        // Properties//////////////

        public string DeviceId { get; private set; }

        /// API informations/////////////

        public string Id { get; private set; }

        public string Token { get; private set; }

        public WorkspaceSettings.ENVIRONMENT Environment { get; private set; }

        /// <summary>
        /// The device id plays no part in whether the session is open.
        /// </summary>
        public bool IsOpen { get { return (this.Id != null && this.Token != null); } }

        // Methods//////////////

        override public void Init(JSONObject json)
        {
            if(json == null){
                json = new JSONObject();
            }

            this.Id = (string)json["id"];
            this.Token = (string)json["token"];

            if(json.Has("deviceId")){
                this.DeviceId = (string)json["deviceId"];
            }
            else{
                // When neither the cache nor a response supplies a device id, one is built from
                // the Unity device identifier with an ADMIN_ prefix.
                this.DeviceId = "ADMIN_" + SystemInfo.deviceUniqueIdentifier;
            }
        }

        override public JSONObject ToJSON()
        {
            var json = new JSONObject();

            // Null fields are left out, so a closed session serializes as only its device id and
            // reloads as closed.
            if (this.Id != null)
            {
                json["id"] = this.Id;
            }
            if (this.Token != null)
            {
                json["token"] = this.Token;
            }
            if (this.DeviceId != null)
            {
                json["deviceId"] = this.DeviceId;
            }

            return json;
        }

        public void Open(JSONObject json)
        {
            // Init replaces every field from the given JSON, and the result is then saved to this
            // environment's cache key.
            this.Init(json);
            this.Save();
        }

        public void Close()
        {
            // The device id is kept, so the same id is reused at the next login.
            this.Id = null;
            this.Token = null;

            this.Save();
        }

        public void Save()
        {
            // The environment is passed both in the key suffix and as the cache call's environment
            // argument.
            DataCache.CacheOne(CACHE_KEY + "_" + this.Environment, this, environment : this.Environment);
        }
    }
}
