/*
 * Outcome of a play attempt; FAIL is 0, the default value.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
	public enum COMPLETION_STATUS
	{
		FAIL, COMPLETE
	}
}
