/*
 * Contract for an analytics backend: call Init, check IsReady, then send named events with an
 * optional parameter dictionary.
 */
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Tools.Extensions;
using System.Collections.Generic;

namespace AlreNor.Services.ExternalServices.Analytics
{
	public interface IAnalyticsProvider
	{
		bool IsReady { get; }

		void Init();
		void SendEvent(string key, Dictionary<string, object> parameters = null);
	}
}
