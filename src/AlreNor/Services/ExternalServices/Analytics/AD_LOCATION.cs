/*
 * Places in the game where an ad may be shown, for analytics.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
	public enum AD_LOCATION
	{
		END_GAMES, STAGE, INFINITE, SHOP, SKIN
	}
}
