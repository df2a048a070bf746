/*
 * Reads and writes the app's data files under Application.streamingAssetsPath. Paths are relative
 * to that folder. Reads answer with a promise that is rejected when the file is missing or cannot
 * be read; SaveObject creates the folders it needs.
 */
using System;
using System.IO;
using RSG;
using UnityEngine;
using AlreNor.Libs.JSON;

namespace AlreNor.Tools.Unity
{
    public static class StreamingAssets
    {
        /// <summary>
        /// The JSON object held in the file at path.
        /// </summary>
        public static IPromise<JSONObject> GetObject(string path)
        {
            return Read(path, text => JSONNode.Parse(text).AsObject);
        }

        /// <summary>
        /// The JSON array held in the file at path.
        /// </summary>
        public static IPromise<JSONArray> GetArray(string path)
        {
            return Read(path, text => JSONNode.Parse(text).AsArray);
        }

        /// <summary>
        /// The bytes of the file at path.
        /// </summary>
        public static IPromise<byte[]> GetFileBytes(string path)
        {
            try
            {
                return Promise<byte[]>.Resolved(File.ReadAllBytes(GetFullPath(path)));
            }
            catch (Exception e)
            {
                return Promise<byte[]>.Rejected(e);
            }
        }

        /// <summary>
        /// Writes json to the file at path, creating its folders.
        /// </summary>
        public static void SaveObject(string path, JSONObject json)
        {
            var fullPath = GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, json.ToString());
        }

        /// <summary>
        /// Deletes the file at path when there is one.
        /// </summary>
        public static void RemoveFile(string path)
        {
            var fullPath = GetFullPath(path);
            if (File.Exists(fullPath))
                File.Delete(fullPath);
        }

        private static string GetFullPath(string path)
        {
            return Path.Combine(Application.streamingAssetsPath, path);
        }

        private static IPromise<T> Read<T>(string path, Func<string, T> parse)
        {
            try
            {
                return Promise<T>.Resolved(parse(File.ReadAllText(GetFullPath(path))));
            }
            catch (Exception e)
            {
                return Promise<T>.Rejected(e);
            }
        }
    }
}
