/*
 * Extends an API response with two login fields read from its data object: whether the user is
 * new, and the "mergeFrom" value.
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request 
{
	public class LoginResponse : APIResponse
	{
		public static readonly LoginResponse ValidResponse = new LoginResponse(APIResponse.SuccessResponse);
		public static readonly LoginResponse InvalidResponse = new LoginResponse(APIResponse.FailResponse);

		/// <summary>
		/// The base class rebuilds status, data and errors from the JSON. Without data, IsNewUser
		/// stays false and MergeFrom stays null.
		/// </summary>
		public LoginResponse(APIResponse response) : base(response.ToJSON())
		{
			if (response.Data == null)
				return;
			
			IsNewUser = response.Data["new_user"].AsBool;
			MergeFrom = response.Data["mergeFrom"];
		}

		public string MergeFrom { get; private set; }
		public bool IsNewUser { get; private set; }
	}
}
