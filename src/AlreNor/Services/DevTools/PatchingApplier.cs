/*
 * Runs version-keyed one-time migration actions. Callers register an action per version string,
 * then the first call to Apply reads the last version stored in DataCache. If that differs from
 * Application.version, Apply stores the current version and invokes, in ascending version order,
 * every registered action whose version is greater than the stored one. Versions are compared as
 * dot-separated integers, component by component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
	public static class PatchingApplier
	{
		private const string ALREADY_PATCH = "PATCHS ALREADY APPLIED";
		private const string PATCH_ALREADY_EXIST = "A PATCHS ALREADY EXIST FOR THIS VERSION";
		private const string KeyVersion = "PATCH_VERSION";
		
		/// <summary>
		/// Set before any patch runs, so every later Apply call in the process only logs a warning,
		/// even if a patch throws.
		/// </summary>
		private static bool applied;
		private static readonly Dictionary<string,Action> registeredPatches = new Dictionary<string,Action>();

		public static void RegisterPatch(string version, Action patch)
		{
			if (registeredPatches.ContainsKey(version))
			{
				Debug.LogWarning(PATCH_ALREADY_EXIST);
			}

			registeredPatches.Add(version, patch);
		}

		public static void Apply(string startingFromVersion = null)
		{
			if (applied)
			{
				Debug.LogWarning(ALREADY_PATCH);
				return;
			}

			applied = true;
			ApplyPatches(registeredPatches, startingFromVersion);
		}

		private static string GetSavedVersion(string initialVersion)
		{
			string savedVersion = DataCache.GetValue(KeyVersion);
			// With nothing cached and no argument, this returns the running version, so
			// ApplyPatches exits at the equality check and nothing runs on a first install.
			return string.IsNullOrEmpty(savedVersion) ? initialVersion ?? Application.version : savedVersion;
		}

		private static void ApplyPatches(Dictionary<string, Action> patches, string initialVersion)
		{
			string actualVersion = Application.version;
			string version = GetSavedVersion(initialVersion);
			
			if (version == actualVersion)
				return;
			
			// Written before the patches run, so a patch that throws is not retried on the next
			// launch.
			SaveActualVersion();
			
			IEnumerable<string> versionsToApply = GetNeededVersionsPatch(patches.Keys.ToArray(), version);
			foreach (string v in versionsToApply)
			{
				if(patches.ContainsKey(v)) patches[v].Invoke();
			}
		}

		private static IEnumerable<string> GetNeededVersionsPatch(string[] registeredVersions, string savedVersion)
		{
			List<string> versions = registeredVersions.ToList();
			versions.Sort((a, b) => CompareVersionString(a, b));
			foreach (string v in versions)
			{
				// Only versions strictly above the saved one run. For example, with saved "1.2"
				// and registered "1.1", "1.2.1" and "1.10", the sorted order yields "1.2.1" then
				// "1.10".
				if (CompareVersionString(v, savedVersion) > 0)
				{
					yield return v;
				}
			}
		}
		
		public static int CompareVersionString(string v1, string v2)
		{
			// A null sorts below any version; when both are null the result is still -1.
			if (v1 == null)
				return -1;

			if (v2 == null)
				return 1;

			string[] v1Array = v1.Split('.');
			string[] v2Array = v2.Split('.');
			return CompareVersionArray(v1Array, v2Array);
		}

		public static int CompareVersionArray(string[] v1Array, string[] v2Array)
		{
			return CompareVersionList(v1Array.ToList(), v2Array.ToList());
		}

		/// <summary>
		/// Compares the head numbers and recurses on the tails. Both lists are consumed, which is
		/// why CompareVersionArray passes fresh copies. When one list is a prefix of the other, the
		/// longer one is greater, so "1.2" &lt; "1.2.0". For "1.10" vs "1.9", 1 = 1, then 10 &gt; 9
		/// gives 1. A non-numeric component makes int.Parse throw.
		/// </summary>
		public static int CompareVersionList(List<string> v1List, List<string> v2List)
		{
			if (v1List.Count == 0 || v2List.Count == 0)
			{
				if (v1List.Count == 0 && v2List.Count == 0)
					return 0;

				return v1List.Count == 0 ? -1 : 1;
			}

			if (int.Parse(v1List[0]) > int.Parse(v2List[0]))
				return 1;

			if (int.Parse(v1List[0]) < int.Parse(v2List[0]))
				return -1;

			v1List.RemoveAt(0);
			v2List.RemoveAt(0);
			return CompareVersionList(v1List, v2List);
		}
		
		private static void SaveActualVersion()
		{
			DataCache.CacheValue(KeyVersion, Application.version);
		}
	}
}
