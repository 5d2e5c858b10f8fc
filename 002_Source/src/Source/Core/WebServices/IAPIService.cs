/*
 * Declares the web API client contract. Server-side calls (connect, server and user
 * authentication, room creation, update and destruction, and score submission) each take a
 * ResponseHandler callback instead of returning a value. The generic Post, Put, Get and Delete
 * take result types derived from Response. The API-prefixed variants report through
 * APIResponse<TData> and add flags for an auth header and an API version. Errors surface through
 * the PostError and APIRequestError events.
 */
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Data;
using Source.Core.WebServices.Responses.Server;

using System;
using System.Collections.Generic;


namespace Source.Core.WebServices
{
    /// <summary>
    /// TData is limited to classes, matching the constraint on the API-prefixed methods.
    /// </summary>
    public delegate void APIResponseHandler<TData>(APIResponse<TData> response) where TData : class;
    /// <summary>
    /// Holds what is needed to reissue a request: the verb, full URL, payload text, raw response
    /// callback, timeout and whether to send the auth header.
    /// </summary>
    public delegate void APIRedirectHandler(WebRequestMethod method, string fullUrl, string payload, GeneralResponseHandler handler, int timeoutMS, bool includeAuthHeader);
    public delegate void APIRequestErrorHandler(string endPoint, int statusCode, string message, string stackTrace);

    public interface IAPIService : IDisposable
	{
		event PostErrorHandler PostError;
		event APIRequestErrorHandler APIRequestError;
		
		string JWTAuthToken { get; set; }

		void Connect(ResponseHandler<Response> onConnected);
		void AuthenticateServer(int gameVersion, string authIP, ResponseHandler<AuthenticateServerResponse> onServerAuthenticated);
		void AuthenticateUsers(List<ServerAuthenticateUserData> users, ResponseHandler<ServerAuthenticateUserResponse> onUserAuthenticated);
		void DisconnectUsers(List<int> users, ResponseHandler<ServerDisconnectUserResponse> onUsersDisconnected);			
		void CreateRooms(List<ServerCreateRoomInfo> rooms, ResponseHandler<ServerCreateRoomsResponse> onRoomsCreated);
		void DestroyRooms(List<ServerDestroyRoomInfo> rooms, ResponseHandler<ServerDestroyRoomsResponse> onRoomsDestroyed);
		void UpdateRoom(int roomID, int gameModeID, int mapID, int currentPlayers, int currentBots, int currentSpectators, int roomState, ResponseHandler<ServerUpdateRoomResponse> onRoomUpdated);		
		/// <summary>
		/// The parameters match the fields of ServerSubmitScoresPayloadData: server, region, room,
		/// map, mode, custom flag, version, scores, stats and quits.
		/// </summary>
		void SubmitScores(List<ServerSubmitUserScoreInfo> scores, List<ServerSubmitUserStatsInfo> stats, List<int> quits, int serverID, string regionCode, int roomID, int mapID, int gameModeID, bool custom, int gameVersion, ResponseHandler<ServerSubmitScoresResponse> onScoresSubmitted);

		/// <summary>
		/// Timeouts default to 10000 ms (10 seconds) on each request method here.
		/// </summary>
		void Post<TPayload, TResponse>(string endPoint, TPayload payload, ResponseHandler<TResponse> onPostComplete, int timeoutMS = 10000) where TPayload : Payload where TResponse : Response;
		void Put<TPayload, TResponse>(string endPoint, TPayload payload, ResponseHandler<TResponse> onPutComplete, int timeoutMS = 10000) where TPayload : Payload where TResponse : Response;
		void Get<TResponse>(string endPoint, ResponseHandler<TResponse> onPostComplete, int timeoutMS = 10000) where TResponse : Response;
        void Delete<TResponse>(string endPoint, ResponseHandler<TResponse> onDeleteComplete, int timeout = 10000) where TResponse : Response;

        void StorePost<TPayload, TResponse>(string endPoint, TPayload payload, ResponseHandler<TResponse> onPostComplete, int timeoutMS = 10000) where TPayload : Payload where TResponse : Response;

        /// <summary>
        /// includeAuthHeader defaults to false and insertAPIVersion to true, so a caller must pass
        /// true to ask for the auth header.
        /// </summary>
        void APIPost<TPayload, TResponseData>(string endPoint, TPayload payload, APIResponseHandler<TResponseData> onResponse, int timeOutMS = 10000, bool includeAuthHeader = false, bool insertAPIVersion = true) where TResponseData : class;
        void APIPut<TPayload, TResponseData>(string endPoint, TPayload payload, APIResponseHandler<TResponseData> onResponse, int timeOutMS = 10000, bool includeAuthHeader = false, bool insertAPIVersion = true) where TResponseData : class;
        void APIGet<TResponseData>(string endPoint, APIResponseHandler<TResponseData> onResponse, int timeOutMS = 10000, bool includeAuthHeader = false, bool insertAPIVersion = true) where TResponseData : class;
        void APIDelete<TResponseData>(string endPoint, APIResponseHandler<TResponseData> onResponse, int timeOutMS = 10000, bool includeAuthHeader = false, bool insertAPIVersion = true) where TResponseData : class;

        string GetCDNLocation();

		/// <summary>
		/// Takes one callback of each redirect signature; the two differ only in the
		/// includeAuthHeader flag.
		/// </summary>
		void RedirectPost(RedirectHandler redirectHandler, APIRedirectHandler apiRedirectHandler);

        /// <summary>
        /// Because the method is generic in T, the caller gets back its own response type rather
        /// than the base Response.
        /// </summary>
        T PrepareResponse<T>(T response, int statusCode) where T : Response;
    }
}
