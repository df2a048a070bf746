/*
 * Holds an organization's name, slug, icon URL and list of applications, read from and written
 * back to JSON under the keys name, slug, icon_url and applications.
 */
using Newtonsoft.Json.Linq;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using RSG;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GamingCloud
{
    public class Organization : JSONBasedClass
    {
        public string Name { get; private set; }
        public string Slug { get; private set; }
        public string IconURL { get; private set; }

        public List<Application> Applications { get; private set; }

        override public void Init(JSONObject json)
        {
            if (json == null)
            {
                json = new JSONObject();
            }
            // A missing applications entry is added to the given JSON as an empty array, so
            // Applications is never null after Init and ToJSON can convert it.
            if (json["applications"] == null)
            {
                json["applications"] = new JSONArray();
            }
            this.Name = (string)json["name"];
            this.Slug = (string)json["slug"];
            this.IconURL = (string)json["icon_url"];
            this.Applications = json["applications"].AsArray.ConvertIntoList<Application>();
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();

            json.Add("name", this.Name);
            json.Add("slug", this.Slug);
            json.Add("icon_url", this.IconURL);
            json.Add("applications", this.Applications.ConvertIntoJSONArray());

            return json;
        }

        /// <summary>
        /// The slug serves as the page index whatever key is asked for.
        /// </summary>
        public override string GetPageIndex(string pageIndexKey = "")
        {
            return this.Slug;
        }
    }
}
