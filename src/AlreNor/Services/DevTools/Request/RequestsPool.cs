/*
 * Keeps a FIFO queue of API requests mirrored in DataCache after every change, so queued requests
 * persist across sessions. Flush sends the head request, removes it after a response or an
 * ignorable error, then recurses until the queue is empty. Any other error rejects the promise and
 * stops the flush, leaving that request first in line.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools.Cache;
using RSG;

namespace AlreNor.Services.DevTools.Request 
{
	public class RequestsPool 
	{
		private const string CACHE_KEY = "POOLED_REQUESTS";
		private readonly List<APIRequest> _pooledRequests;
		
		public RequestsPool()
		{
			// Restores requests queued in an earlier session, or starts empty when none are
			// cached.
			_pooledRequests = DataCache.GetList<APIRequest>(CACHE_KEY) ?? new List<APIRequest>();
		}

		public void AddRequest(APIRequest request)
		{
			_pooledRequests.Add(request);
			DataCache.CacheList(CACHE_KEY, _pooledRequests);
		}

		public IPromise<bool> Flush(bool isSDKInit = false)
		{
			if (_pooledRequests.Count == 0)
				return Promise<bool>.Resolved(true);

			APIRequest request = _pooledRequests[0];

			// Null entries are dropped and the cache is rewritten before continuing.
			if (request == null)
			{
				_pooledRequests.RemoveAt(0);
				DataCache.CacheList(CACHE_KEY, _pooledRequests);
				return Flush(isSDKInit);
			}
			
			// Admin routes go through PostAsAdmin with the request's app-slug flag. Others go
			// through Post, which receives the negated isSDKInit value.
			IPromise<APIResponse> requestPromise = !request.UseAdmin
				? RequestHandler.Post(request.Route, request.Parameters, !isSDKInit)
				: RequestHandler.PostAsAdmin(request.Route, request.Parameters, request.UseAppSlug);

			return requestPromise.Catch(error =>
			{
				AlreNorError alreNorError = error as AlreNorError;
				List<ERROR_STATUS> shouldBeIgnoredErrors = new List<ERROR_STATUS>
				{
					ERROR_STATUS.ALREADY_OPERATED,
					ERROR_STATUS.UNGIVEN_X,
					ERROR_STATUS.USER_NOT_FOUND,
					ERROR_STATUS.WRONG_TOKEN,
					ERROR_STATUS.NOT_LOGGED_IN
				};
				
				// These codes are treated as final outcomes, so the request resolves with a null
				// response and is removed instead of being retried.
				if (alreNorError != null && shouldBeIgnoredErrors.Contains(alreNorError.Code))
				{
					return Promise<APIResponse>.Resolved(null);
				}
				
				return Promise<APIResponse>.Rejected(error);
			}).Then(response =>
			{
				// Removal happens only after a response, so a request that fails stays cached for
				// the next Flush.
				_pooledRequests.RemoveAt(0);
				DataCache.CacheList(CACHE_KEY, _pooledRequests);
				return Flush(isSDKInit);
			});
		}
	}
}
