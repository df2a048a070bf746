/*
 * An exception that pairs a message with an ERROR_STATUS code, built either from a JSON object
 * with "code" and "message" keys or from explicit values.
 */
using System;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request
{
	public class AlreNorError : Exception
	{
		public AlreNorError(JSONObject json) : base(json["message"])
		{
			Code = (ERROR_STATUS) json["code"].AsInt;
		}

		public AlreNorError(ERROR_STATUS code, string message) : base(message)
		{
			Code = code;
		}

		public ERROR_STATUS Code { get; private set; }
	}
}
