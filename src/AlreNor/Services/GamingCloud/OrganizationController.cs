/*
 * Creates an organization from a name and slug through an admin post, then drops the cached member
 * applications and organizations so they reload.
 */
using Newtonsoft.Json.Linq;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.GamingCloud
{
    public static class OrganizationController
    {
        public static IPromise<Organization> Create(string name, string slug)
        {
            JSONObject json = new JSONObject
            {
                { "name", name },
                { "slug", slug }
            };
            
            return RequestHandler.PostAsAdmin("/admin/organization/create", json, false, false).Then(response => {

                DataCache.RemoveOne("MEMBER_APPLICATIONS");
                DataCache.RemoveOne("MEMBER_ORGANIZATIONS");

                Organization organization = new Organization();
                // Built from the request body rather than the response, so it holds only the name,
                // the slug and an empty application list.
                organization.Init(json);
                return organization;
            });
        }
    }
}
