/*
 * Describes an API call (route, parameters, app-slug flag) that round-trips through JSON via Init
 * and ToJSON, so it can be stored and sent later.
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request 
{
	public class APIRequest : JSONBasedClass 
	{
		/// <summary>
		/// Leaves every property at its default until Init fills it.
		/// </summary>
		public APIRequest() { }
		
		public APIRequest(string route, JSONObject parameters = null, bool useAppSlug = true) 
		{
			Route = route;
			Parameters = parameters;
			UseAppSlug = useAppSlug;
		}

		public string Route { get; private set; }
		public JSONObject Parameters { get; private set; }
		/// <summary>
		/// Derived from the route text rather than stored, so it is absent from ToJSON. Any route
		/// containing "admin" or "master" counts.
		/// </summary>
		public bool UseAdmin => Route.Contains("admin") || Route.Contains("master");
		public bool UseAppSlug { get; private set; }
		
		public override void Init(JSONObject json) 
		{
			if (json == null)
				return;
				
			Route = json["route"].AsString;
			Parameters = json["parameters"].AsObject;
			UseAppSlug = json["useAppSlug"].AsBool;
		}

		public override JSONObject ToJSON() 
		{
			return new JSONObject() 
			{
				{ "route", Route },
				{ "parameters", Parameters },
				{ "useAppSlug", UseAppSlug }
			};
		}
	}
}
