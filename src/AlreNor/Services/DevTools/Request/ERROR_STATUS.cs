/*
 * Failure codes for requests, grouped in hundreds by area (custom, usage, rights, authentication,
 * game, files, security), plus a two-value success flag.
 */
namespace AlreNor.Services.DevTools.Request
{
	public enum ERROR_STATUS
	{
		UNKNOWN_ERROR = -1,
		NETWORK_ERROR = 66,
		// CUSTOM
		UNGIVEN_X = 100,
		ID_ALREADY_USED = 200,
		PREFIX_TOO_SHORT = 201,
		X_NOT_FOUND = 300,
		MEMBER_NOT_FOUND = 301,
		USER_NOT_FOUND = 302,
		// USAGE
		LOGGING_NEEDS = 400,
		PAGE_NOT_FOUND = 404,
		FORM_ERROR = 408,
		// RIGHTS
		ACCESS_DENIED = 500,
		MEMBER_NOT_IN_ORGANIZATION = 501,
		/// <summary>
		/// Unnumbered members count up from 501, so these are 502, 503 and 504.
		/// </summary>
		MEMBER_WRONG_ACCESS_ORGANIZATION,
		MEMBER_NOT_IN_APPLICATION,
		MEMBER_WRONG_ACCESS_APPLICATION,
		// AUTHENTICATION
		WRONG_PASSWORD = 600,
		/// <summary>
		/// Unnumbered members count up from 600, so these run from 601 to 607.
		/// </summary>
		WRONG_TOKEN,
		WRONG_APP_TOKEN,
		DEPRECATED_APP_VERSION,
		INCOMPATIBLE_FACEBOOK_ID_AND_MAIL,
		WRONG_CODE,
		ACCOUNT_NOT_VERIFIED,
		NOT_LOGGED_IN,
		// GAME
		FORBIDDEN_ACTION = 700,
		/// <summary>
		/// These take 701, 702 and 703; the game codes after them set their values explicitly.
		/// </summary>
		FEATURE_UNAVAILABLE,
		ALREADY_OPERATED,
		NOT_ENOUGH_COINS,
		NOT_ENOUGH_X = 711,

		CANNOT_RECEIVE_MONEY = 708,
		INVALID_IAP_RECEIPT = 709,
		FRIENDSHIP_WRONG_STATUS = 704,
		GAME_GIFT_WRONG_STATUS = 705,
		GAME_REQUEST_WRONG_STATUS = 706,
		CHALLENGE_REQUEST_WRONG_STATUS = 707,
		COULD_NOT_FIND_OPPONENT = 710,
		CRYPTO_FAILED = 713,
		// FILES
		FILE_WRONG_EXTENSION = 800,
		FILE_FORBIDDEN_TYPE,
		// SECURITY
		ARE_YOU_A_BOT = 900,
		YOU_ARE_BANNED
	}

	public enum ALRENOR_STATUS
	{
		/// <summary>
		/// ERROR is 0, so a default or unset status reads as ERROR.
		/// </summary>
		SUCCESS = 1,
		ERROR = 0
	}
}
