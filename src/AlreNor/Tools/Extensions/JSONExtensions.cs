using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class JSONExtensions
    {
        public static JSONObject Fuse(this IEnumerable<JSONObject> enumerable)
        {
            var fusionJSON = new JSONObject();
            foreach (var json in enumerable)
            {
                foreach (var s in json.Keys)
                {
                    fusionJSON.Add(s, json[s]);
                }
            }

            return fusionJSON;
        }
        
        /// <summary>
        /// Merge le JSON "new" dans le JSON "base"
        /// </summary>
        public static JSONObject Merge(this JSONObject baseObject, JSONObject newObject, bool replace = true)
        {
            foreach (var key in newObject.Keys)
            {
                if (baseObject.Has(key))
                {
                    if (newObject[key].IsObject && baseObject[key].IsObject)
                    {
                        baseObject[key] = baseObject[key].AsObject.Merge(newObject[key].AsObject, replace);
                    }
                    else if (newObject[key].IsArray && baseObject[key].IsArray)
                    {
                        if (!replace)
                        {
                            baseObject[key] = baseObject[key].AsArray.Merge(newObject[key].AsArray, replace);
                        }
                        else
                        {
                            baseObject[key] = newObject[key];
                        }
                    }
                    else
                    {
                        if(replace) baseObject[key] = newObject[key];
                    }
                }
                else
                {
                    baseObject[key] = newObject[key];
                }
            }

            return baseObject;
        }

        public static JSONArray Merge(this JSONArray baseArray, JSONArray newArray, bool replace = true)
        {
            for (int i = 0; i < newArray.Count; i++)
            {
                if (baseArray[i].IsObject && newArray[i].IsObject)
                {
                    baseArray[i] = baseArray[i].AsObject.Merge(newArray[i].AsObject, replace);
                }
                else
                {
                    if (replace)
                    {
                        baseArray[i] = newArray[i];
                    }
                    else
                    {
                        baseArray.Add(newArray[i]);
                    }
                }
            }

            return baseArray;
        }

        public static JSONObject ConvertToJSON(this Texture2D texture)
        {
            var bytes = texture.EncodeToPNG();
            var base64 = Convert.ToBase64String(bytes);

            return new JSONObject
            {
                {"width", texture.width},
                {"height", texture.height},
                {"texture", base64},
            };
        }

        public static Texture2D ConvertToTexture2D(this JSONObject json)
        {
            var width = json["width"].AsInt;
            var height = json["height"].AsInt;
            var base64 = json["texture"].AsString;

            var bytes = Convert.FromBase64String(base64);

            var texture = new Texture2D(width, height);
            
            if (!texture.LoadImage(bytes))
            {
                return null;
            }

            return texture;
        }

        /// <summary>
        /// Convert a list of JSONBasedClass into a JSONArray
        /// </summary>
        public static JSONArray ConvertIntoJSONArray<T>(this IEnumerable<T> list) where T : JSONBasedClass
        {
            var jsonArray = new JSONArray();
            if (list == null)
                return jsonArray;

            foreach (var t in list)
            {
                if (t == null)
                    continue;
                jsonArray.Add(t.ToJSONSecure());
            }

            return jsonArray;
        }

        /// <summary>
        /// Convert a list of JSONNode into a JSONArray
        ///
        /// <Para>A difference beetween this method and ConvertIntoJSONArray is, that the method SetIntoJSONArray does not return a list of new object.
        /// For example List of MyJSONBaseClassStuff will be transformed into new classes : MyJSONBaseClassStuff.Clone() so if you convert this list into JSONArray, and convert JSONArray back into List,
        /// you won't have the same List, because it will be a new one.</Para>
        /// <Para>Even if the type T is not a JSONBaseClass (can be anything), the reference of them are not changing. The JSONObjexts and JSONArrays of both lists are the same.</Para>
        /// <Para>This method is useful in the case you need to be sure that only a reference are copied and not the list / object.</Para>
        /// </summary>
        public static JSONArray SetIntoJSONArray<T>(this IEnumerable<T> list) where T : JSONNode
        {
            if (list == null)
                return null;

            var jsonArray = new JSONArray();

            foreach (var t in list)
            {
                jsonArray.Add(t);
            }

            return jsonArray;
        }

        /// <summary>
        /// Convert a JSONArray into List
        /// <Para>As rules a JSON is never null, always instanced default If not an error will occured (except AsObject etc...)! So the use of the ConvertInto method can throw an error.
        /// But we decided that it is a rare case that we will need to clear an object corresponding to a JSONObject. And if needed we will create a NeedClearJSONBasedClass.
        /// So as this is a rare case, we girantee the availability of non null object, even when it is initialized from a null JSONObject.
        /// To avoid that we make an armure recall to ConvertInto (there is a null check).</Para>
        /// </summary>
        public static List<T> ConvertIntoList<T>(this JSONArray array) where T : JSONBasedClass, new()
        {
            var list = new List<T>();
            if (array == null)
                return null;

            for (int i = 0; i < array.Count; i++)
            {
                var t = array[i].AsObject.ConvertInto<T>();

                if (t == null)
                    continue;

                array[i] = t;

                list.Add(t);
            }

            return list;
        }

        /// <summary>
        /// Convert a JSONArray into list
        /// <Para><**IMPORTANT**> JSONNode of the JSONArray will be the same than the initial list</Para>
        /// <Para>This method is useful in the case you need to be sur that only a reference is copied and not the list / object</Para>
        /// </summary>
        public static List<T> SetIntoList<T>(this JSONArray array) where T : JSONBasedClass
        {
            var list = new List<T>();

            foreach (var o in array.Children)
            {
                if (!(o is T t))
                    continue;

                list.Add(t);
            }

            return list;
        }
    
        public static T ConvertInto<T>(this JSONObject json, string id=null) where T : JSONBasedClass, new()
        {
            var t = new T();
            if (json != null) t.Init(json, id);
            return t;
        }

        public static JSONObject ToJSONSecure<T>(this T obj) where T : JSONBasedClass
        {
            return obj == null ? new JSONObject() : obj.ToJSON();
        }

        public static Dictionary<string, T> ConvertIntoDictionary<T>(this JSONObject jsonObject) where T : JSONBasedClass, new()
        {
            var dictionary = new Dictionary<string, T>();

            foreach (var key in jsonObject.Keys)
            {
                dictionary.Add(key, jsonObject[key].AsObject.ConvertInto<T>(key));
            }

            return dictionary;
        }

        public static Dictionary<string, T> SetIntoDictionary<T>(this JSONObject jsonObject) where T : JSONNode
        {
            var dictionary = new Dictionary<string, T>();

            foreach (var key in jsonObject.Keys)
            {
                if(!(jsonObject[key] is T t)) continue;
                dictionary.Add(key, t);
            }

            return dictionary;
        }
        
        public static Dictionary<string, List<T>> ConvertIntoListedDictionary<T>(this JSONObject jsonObject) where T : JSONBasedClass, new()
        {
            var dictionary = new Dictionary<string, List<T>>();

            foreach (var key in jsonObject.Keys)
            {
                var list = new List<T>();
                if (!jsonObject[key].IsArray) continue;
                foreach (var node in jsonObject[key].AsArray.Children)
                {
                    list.Add(node.AsObject.ConvertInto<T>());
                }
                if(list.Count == 0) continue;
                dictionary.Add(key, list);
            }

            return dictionary;
        }

        public static Dictionary<string, List<T>> SetIntoListedDictionary<T>(this JSONObject jsonObject) where T : JSONNode
        {
            var dictionary = new Dictionary<string, List<T>>();

            foreach (var key in jsonObject.Keys)
            {
                var list = new List<T>();
                if (!jsonObject[key].IsArray) continue;
                
                foreach (var node in jsonObject[key].AsArray.Children)
                {
                    if(!(node is T n)) continue;
                    list.Add(n);
                }
                if(list.Count == 0) continue;
                dictionary.Add(key, list);
            }

            return dictionary;
        }
    }
}
