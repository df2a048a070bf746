/*
 * Models a server reply as a status, an optional data object and a list of errors, read from JSON
 * by Init and written back by ToJSON. SuccessResponse and FailResponse are shared templates
 * holding only a status. The parameterless constructor rebuilds the success template from its
 * JSON, giving a success with no data or errors.
 */
using System.Collections.Generic;
using System.Text;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request
{
	public class APIResponse : JSONBasedClass 
	{
		public static readonly APIResponse SuccessResponse = new APIResponse(new JSONObject()
			{
				{"status", (int)ALRENOR_STATUS.SUCCESS }
			});

		public static readonly APIResponse FailResponse = new APIResponse(new JSONObject()
		{
			{"status", (int)ALRENOR_STATUS.ERROR }
		});

		public APIResponse() : this(SuccessResponse.ToJSON())
		{
		}

		public APIResponse(JSONObject json)
		{
			// Must exist before Init, which appends parsed errors to it.
			Errors = new List<AlreNorError>();
			Init(json);
		}

		public ALRENOR_STATUS Status { get; private set; }
		public JSONObject Data { get; private set; }
		public List<AlreNorError> Errors { get; private set; }

		public bool IsSuccess => Status == ALRENOR_STATUS.SUCCESS;
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Status : ").Append(Status.ToString()).Append("\n");
			if (Data != null) sb.Append("Data : ").Append(Data.ToString()).Append("\n");
			// The bracketed errors block appears only when at least one error exists.
			if (Errors.Count > 0) sb.Append("Errors : [");
			foreach (var error in Errors)
			{
				sb.Append("\tCode : ").Append(error.Code).Append("\n")
					.Append("\tMessage : ").Append(error.Message).Append("\n");
			}
			if (Errors.Count > 0) sb.Append("]");
			return sb.ToString();
		}

		public override void Init(JSONObject json)
		{
			Status = (ALRENOR_STATUS) json["status"].AsInt;
			Data = json["data"].AsObject;
			// The errors key is optional; each element becomes an AlreNorError carrying its code
			// and message.
			JSONArray jsonErrors = json["errors"].AsArray;
			if(jsonErrors != null)
				foreach (JSONNode jsonError in jsonErrors)
				{
					Errors.Add(new AlreNorError(jsonError.AsObject));
				}
		}

		public override JSONObject ToJSON()
		{
			JSONArray jsonErrors = new JSONArray();
			foreach (AlreNorError error in Errors)
			{
				JSONObject jsonError = new JSONObject()
					{
						{"code", (int)error.Code},
						{"message", error.Message},
					};
				jsonErrors.Add(jsonError);
			}
			// Always writes an errors array, empty when there are none, with enum values as ints
			// so Init can read them back.
			return new JSONObject()
			{
				{"data", Data},
				{"status", (int)Status},
				{"errors", jsonErrors},
			};
		}
	}
}
