/*
 * Identifiers of guarded actions; displaying a rewarded ad is the only one.
 */
namespace AlreNor.Services.Security
{
	public enum ACTION_ID
	{
		DISPLAY_REWARDED
	}
}
