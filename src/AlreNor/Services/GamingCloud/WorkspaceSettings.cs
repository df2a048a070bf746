/*
 * Loads, caches and writes the editor's workspace settings: environment, local IP, request
 * timeout, build team and custom define symbols. Get checks DataCache first and falls back to the
 * StreamingAssets JSON file, turning a failed read into default settings. Init parses that file's
 * layout and ToJSON writes it back. Save pushes the environment and custom symbols into
 * SymbolsManager, then caches the object and rewrites the file. GetUrl turns the chosen
 * environment into the API base address.
 */
using System;
using System.Collections.Generic;

using RSG;
using UnityEngine;

using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.GamingCloud
{
    /// <summary>
    /// Used by admin. Read the saved settings in editor.
    /// </summary>
	public partial class WorkspaceSettings : JSONBasedClass 
	{
		public const string CACHE_KEY = "WORKSPACE_SETTINGS";

		public const string FILE_PATH = "workspace_settings.json";
		
		/// <summary>
		/// CustomSymbols starts empty so Init, ToJSON and Save can enumerate it even when no file
		/// was read.
		/// </summary>
		public WorkspaceSettings() { CustomSymbols = new List<string>(); }

		public WorkspaceSettings(JSONObject json) : this()
    {
			Init(json);
		}

    /// <summary>
    /// Set the gamingCloud environment between different instance (stage & prod).
    /// </summary>
    public ENVIRONMENT Environment { get; private set; }

		/// <summary>
    /// You need to set the local IP to be able to be reache on local by your device.
    /// </summary>
    public string LocalIP { get; private set; }

		/// <summary>
    /// The max time (Millis) we wait for successful network request.
    /// </summary>
    public int RequestTimeout { get; private set; }

		public List<string> CustomSymbols { get; private set; }

		/// <summary>
    /// The team that you want to build for.
    /// </summary>
    public string BuildTeamName { get; private set; }
    
		/// <summary>
		/// Turns any failure of the file read into a resolved null, so Get still yields default
		/// settings instead of a rejected promise.
		/// </summary>
		static Func<Exception, IPromise<JSONObject>> catchNone = error =>
		{
			return Promise<JSONObject>.Resolved(null);
		};

    public static IPromise<WorkspaceSettings> Get()
    {
      // A cached instance wins over the file, so settings stored by Save are seen without reading
      // the file again.
      WorkspaceSettings settings = DataCache.GetOne<WorkspaceSettings>(CACHE_KEY);
      if (settings != null)
      {
        return Promise<WorkspaceSettings>.Resolved(settings);
      }
			return StreamingAssets.GetObject(FILE_PATH)
			.Catch(catchNone)
			.Then((JSONObject json) =>
      {
					settings = new WorkspaceSettings(json != null ? json.AsObject : null);
          // Only settings read from a file are saved; defaults from a missing or unreadable file
          // are neither cached nor written, so the next Get tries the file again.
          if (json != null) settings.Save();
				return Promise<WorkspaceSettings>.Resolved(settings);
			});
		}
		
    /// <summary>
    /// This Json is only used to parse data from StreamingAssets 
    /// </summary>
    public override void Init(JSONObject json)
    {
      if (json == null) { return; }

      // Matching is by exact, case-sensitive enum name such as "STAGE"; an unmatched name leaves
      // Environment unchanged, which for a new instance is STAGE, the enum's zero value.
      foreach(var env in EnumUtils.GetEnumValues<ENVIRONMENT>(Environment))
      {
				if (env.ToString() == json["environment"].AsString)
        {
					Environment = env;
          break;
        }
      }

      if (json["localIP"] != null)
      {
        LocalIP = json["localIP"];
      }

      if (json["requestTimeout"] != null)
      {
        RequestTimeout = json["requestTimeout"].AsInt;
      }

      if (json["buildTeamName"] != null)
      {
        BuildTeamName = json["buildTeamName"];
      }

			// An array replaces the whole list; without one the existing symbols are kept.
			if (json["customSymbols"].AsArray != null)
			{
				CustomSymbols.Clear();
				JSONArray symbols = json["customSymbols"].AsArray;
				for (int i = 0; i < symbols.Count; ++i)
				{
					CustomSymbols.Add(symbols[i].AsString);
				}
			}
    }

		public override JSONObject ToJSON()
		{
			JSONObject json = new JSONObject();
			json["environment"] = Environment.ToString();
			json["requestTimeout"] = RequestTimeout;
			json.Add("buildTeamName", BuildTeamName);

			JSONArray customSymbols = new JSONArray();
			foreach (string symbol in CustomSymbols)
			{
				customSymbols.Add(symbol);
			}
			json.Add("customSymbols", customSymbols);

			if (LocalIP != null)
      {
				json["localIP"] = LocalIP;
      }
      return json;
		}

    public IPromise Save(JSONObject json = null)
    {
      if (json != null)
      {
        Init(json);
      }

      // The environment symbol is set on every save; custom symbols are reconciled only when the
      // passed JSON carries them.
      return SymbolsManager.Get().Then((SymbolsManager symbolsManager) => 
      {
        symbolsManager.SetDependentSymbol("ENVIRONMENT", GetEnvironmentSymbol());

        // Here customSymbols is read as an object mapping each symbol name to an on/off flag, not
        // as the array read by Init.
        if (json != null && json["customSymbols"] != null && json["customSymbols"].AsObject != null)
				{
					JSONObject symbols = json["customSymbols"].AsObject;

					// Looking after symbols that no longer exists.
					foreach (var symbol in CustomSymbols)
					{
						if (symbols[symbol] == null)
						{
							symbolsManager.RemoveIndependentSymbol(symbol);
						}
					}

					// Update/Add the other ones.
          CustomSymbols.Clear();
					foreach (var symbol in symbols.Keys)
					{
						CustomSymbols.Add(symbol);
						symbolsManager.AffectIndependentSymbol(symbol, symbols[symbol].AsBool);
					}
				}

        DataCache.CacheOne(CACHE_KEY, this);
        StreamingAssets.SaveObject(FILE_PATH, ToJSON());
        symbolsManager.Save();
			});
		}
    
    private string GetEnvironmentSymbol()
    {
      switch(Environment)
      { 
        case ENVIRONMENT.LOCAL:
          return "MJ_LOCAL";
        case ENVIRONMENT.STAGE:
          return "MJ_STAGE";
        case ENVIRONMENT.PRODUCTION:
          return "MJ_PRODUCTION";
        default:
          return "";
      }
    }

		public static ENVIRONMENT GetEnvironment()
		{
			return ENVIRONMENT.PRODUCTION;
		}

		public string GetUrl(ENVIRONMENT? environment = null)
		{
			bool isWindows = UnityEngine.Application.platform == RuntimePlatform.WindowsEditor;
			string url = (isWindows) ? "http://" : "https://";

			if (environment == null)
			{
				environment = Environment;
			}

			if (environment == ENVIRONMENT.LOCAL)
			{
				url = "http://" + LocalIP + ":3000";
			}
			else if (environment == ENVIRONMENT.STAGE)
			{
				url += "stage.api.gamingcloud.example";
			}
			else if (environment == ENVIRONMENT.PRODUCTION)
			{
				url += "api.gamingcloud.example";
			}
			else
			{
				// Reached only for a value outside the three named members.
				throw new Exception("You have to specifie your environment in the AlreNor Admin Editor Settings Window.");
			}

			return url;
		}

    public enum ENVIRONMENT
    {
      STAGE,
      PRODUCTION,
      LOCAL,
    }
  }
}
