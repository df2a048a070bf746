/*
 * Time units, from seconds to years, for scheduling local notifications.
 */
namespace AlreNor.Services.MetaGame.LocalNotification
{
	public enum LOCALNOTIFICATION_UNIT
	{
		Seconds,
		Minutes,
		Hours,
		Days,
		Months,
		Years
	}
}
