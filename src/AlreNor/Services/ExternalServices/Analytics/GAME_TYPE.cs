/*
 * Game modes, endless or stage; ENDLESS is the default 0.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
	public enum GAME_TYPE
	{
		ENDLESS, STAGE
	}
}
