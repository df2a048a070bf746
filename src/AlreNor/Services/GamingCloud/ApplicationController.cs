/*
 * Keeps the application the game runs as. GetSelectedApplication asks the server which application
 * this is (by the slug already known, else the server's default) and caches it; Application gives the
 * one last loaded, or a blank one before any load.
 */
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using RSG;

namespace AlreNor.Services.GamingCloud
{
	public static class ApplicationController
	{
		private const string CACHE_KEY = "SELECTED_APPLICATION";

		private static Application _application;

		/// <summary>
		/// The application last loaded (from the server or the cache), or a blank one.
		/// </summary>
		public static Application Application
		{
			get { return _application ?? DataCache.GetOne<Application>(CACHE_KEY) ?? new Application(); }
		}

		/// <summary>
		/// The application, from the cache while it is valid (3 hours), else from the server.
		/// </summary>
		public static IPromise<Application> GetSelectedApplication()
		{
			return DataLoader.GetOne<Application>("/application/get", "application", null, CACHE_KEY, false, null, false, false,
				false, true, null, 3, TIME_UNIT.Hours).Then(application => _application = application);
		}
	}
}
