/*
 * Ad formats: banner, interstitial and rewarded, with Banner as the default 0.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
	public enum AD_TYPE
	{
		Banner, Interstitial, Rewarded
	}
}
