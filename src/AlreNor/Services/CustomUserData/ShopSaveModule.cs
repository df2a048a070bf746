/*
 * Tracks which shop items are unlocked and which single unlocked item is active. Unlock adds an id
 * once and Activate accepts only unlocked ids. Both change memory only, so the module must be
 * cached or pushed to keep them. ToJSON leaves out active_element when none is set and
 * unlocked_elements when the list is empty.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;

namespace AlreNor.Services.CustomUserData
{
    public class ShopSaveModule : DataSaveModule
    {
        private string activeElement;
        /// <summary>
        /// Created by Reset, which the base constructor runs, so Unlock and Activate use it without
        /// a null check.
        /// </summary>
        private List<string> unlockedElements;

        public ShopSaveModule() : base(-1, TIME_UNIT.Milliseconds, false)
        {
        }

        public string Activated => activeElement;

        public bool IsActive(string id)
        {
            if (activeElement == null) return false;
            // String equality, so ids are case-sensitive: "Red" is not active when "red" is.
            return activeElement.Equals(id);
        }

        public bool IsUnlocked(string id)
        {
            if (unlockedElements == null || unlockedElements.Count == 0)
                return false;

            return unlockedElements.Contains(id);
        }

        public void Unlock(string id)
        {
            // Duplicate ids are ignored, so each id appears in the list once.
            if (unlockedElements.Contains(id)) return;
            unlockedElements.Add(id);
        }

        public void Activate(string id)
        {
            // Ids not yet unlocked are ignored, and the current active element stays.
            if (!unlockedElements.Contains(id)) return;
            activeElement = id;
        }

        public override void Reset()
        {
            base.Reset();
            activeElement = null;
            unlockedElements = new List<string>();
        }

        public override void Init(JSONObject json)
        {
            activeElement = json["active_element"].AsString;
            JSONArray unlockedElementsArray = json["unlocked_elements"].AsArray;
            // Appends to the list; Restore and UserDataSaver call Reset first, so it starts empty.
            foreach (JSONNode child in unlockedElementsArray.Children)
            {
                unlockedElements.Add(child.AsString);
            }
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject();

            if (activeElement != null)
                json.Add("active_element", activeElement);
            if (unlockedElements != null && unlockedElements.Count > 0)
            {
                var unlockedElementsArray = new JSONArray();
                foreach (var unlockedElement in unlockedElements)
                {
                    unlockedElementsArray.Add(unlockedElement);
                }

                json.Add("unlocked_elements", unlockedElementsArray);
            }

            return json;
        }
    }
}
