/*
 * Sends JSON requests to the game's REST services over one shared HttpClient and hands each answer
 * back on the main loop through a callback dispatcher. Post, Put, Get, Delete and StorePost parse
 * into Response types and report failures through PostError. The API* methods wrap the body's data
 * in an APIResponse, can insert the API version into the path and add a JWT header, and report
 * through APIRequestError. RedirectPost can hand either family's sending to other handlers. The
 * constructor restores the stored static data hash, which Connect sends and renews when fresh
 * static data arrives.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Data;
using Source.Core.WebServices.Responses.Server;
using Source.Core.WebServices.Responses.Static;

/// <summary>
/// Class used to service REST based web service calls
/// </summary>
namespace Source.Core.WebServices
{
    #region APIService Class
    public class APIService : IAPIService, IDisposable
    {
        #region Constants
        /// <summary>
        /// Json content type
        /// </summary>
        public const string ContentType = "application/json";

        /// <summary>
        /// The storage file the game cache is kept in
        /// </summary>
        private const string GameCacheFileName = "GameCache.data";

        /// <summary>
        /// The path the API version is inserted after
        /// </summary>
        private const string APIPathPrefix = "/api/";

        /// <summary>
        /// The default timeout, in milliseconds
        /// </summary>
        private const int DefaultTimeout = 10000;

        /// <summary>
        /// Sends the requests of every APIService that no coroutine redirect takes over.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        #endregion Constants

        #region Internal Properties
        /// <summary>
        /// The log handler
        /// </summary>
        protected ISBMLog _logHandler;

        /// <summary>
        /// The storage service
        /// </summary>
        private IStorageService _storageService;

        /// <summary>
        /// The game cache
        /// </summary>
        private GameCache _gameCache;

        /// <summary>
        /// The API settings
        /// </summary>
        protected APISettings _settings;

        /// <summary>
        /// JSON Serializer settings
        /// </summary>
        protected JsonSerializerSettings _jsonSerializeSettings = null;

        /// <summary>
        /// The data service
        /// </summary>
        private IDataService _dataService;

        /// <summary>
        /// The callback dispatcher that hands answers back to the main loop
        /// </summary>
        private CallbackDispatcher _callbackDispatcher;

        /// <summary>
        /// Handlers that take over sending, installed by RedirectPost
        /// </summary>
        private RedirectHandler _redirectHandler;
        /// <summary>
        /// Takes over sending for the API* family, as _redirectHandler does for the other methods;
        /// null means send over HttpClient.
        /// </summary>
        private APIRedirectHandler _apiRedirectHandler;
        #endregion Internal Properties

        #region Events
        /// <summary>
        /// Event for error handlers
        /// </summary>
        public event PostErrorHandler PostError;

        /// <summary>
        /// API Error Event.
        /// </summary>
        public event APIRequestErrorHandler APIRequestError;

        /// <summary>
        /// JWTAuth token
        /// </summary>
        public string JWTAuthToken { get; set; }
        #endregion Events

        /// <summary>
        /// APIService.
        /// </summary>
        public APIService
        (
            ISBMLog logHandler,
            IStorageService storageService,
            GameCache gameCache,
            IDataService dataService,
            APISettings settings,
            CallbackDispatcher callbackDispatcher
        )
        {
            // Missing dependencies are only logged, not thrown, so the service is still built with
            // nulls in their place.
            _logHandler = logHandler;
            _storageService = storageService;
            _dataService = dataService;
            _settings = settings;
            _gameCache = gameCache;
            _callbackDispatcher = callbackDispatcher;

            //Configure Serializator
            if (_settings != null)
            {
                // Every serialize and deserialize call passes these settings. Without settings
                // they stay null, and Json.NET uses its defaults.
                _jsonSerializeSettings = new JsonSerializerSettings
                {
                    NullValueHandling = _settings.JsonNullValueHandling
                };
            }
            else
            {
                _logHandler.LogError("Unable to get settings!");
            }

            if (_dataService == null)
            {
                _logHandler.LogError("Data service not injected!");
            }

            if (_callbackDispatcher == null)
            {
                _logHandler.LogError("Unable to find callback dispatcher");
            }

            if (_storageService == null)
            {
                _logHandler.LogError("Storage Service is null");
            }
            else if (_gameCache != null)
            {
                // The hash of the static data held in storage, so Connect can ask for changes only.
                GameCache storedCache;
                // Reads the cache file that StoreStaticData writes. On a failed read or no stored
                // cache, the in-memory hash is left as it was.
                StorageResponse sr = _storageService.Read<GameCache>(out storedCache, LocationDirectory.AppData, GameCacheFileName);
                if (sr.Code == StatusCode.Success && storedCache != null)
                {
                    // Only the hash is taken over from the stored cache; the rest of it is
                    // dropped.
                    _gameCache.StaticAPIHash = storedCache.StaticAPIHash;
                }
            }
        }

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        public virtual void Dispose()
        {
            // Only drops references. A request still in flight then finds _callbackDispatcher null
            // and calls its handler on the background thread.
            _logHandler = null;
            _storageService = null;
            _gameCache = null;
            _settings = null;
            _dataService = null;
            _callbackDispatcher = null;
            _redirectHandler = null;
            _apiRedirectHandler = null;
        }

        #region Redirects
        /// <summary>
        /// Hands the sending of requests to the supplied handlers
        /// </summary>
        /// <param name="redirectHandler"></param>
        /// <param name="apiRedirectHandler"></param>
        public void RedirectPost(RedirectHandler redirectHandler, APIRedirectHandler apiRedirectHandler)
        {
            // Either handler may be null, which sends that family over HttpClient again; passing
            // both null undoes a redirect.
            _redirectHandler = redirectHandler;
            _apiRedirectHandler = apiRedirectHandler;
        }
        #endregion Redirects

        #region Post
        /// <summary>
        /// The URL joins APIURL and the endpoint. The bare endpoint is kept for the warning log and
        /// PostError.
        /// </summary>
        public void Post<TPayload, TResponse>
        (
            string endPoint,
            TPayload payload,
            ResponseHandler<TResponse> onPostComplete,
            int timeoutMS = DefaultTimeout
        )
            where TPayload : Payload
            where TResponse : Response
        {
            // A timeoutMS of zero or less becomes DefaultTimeout only in SendHttp; a redirect
            // handler receives the value as given.
            Send(WebRequestMethod.Post, BuildURL(_settings.APIURL, endPoint), Serialize(payload), endPoint, onPostComplete, timeoutMS);
        }
        #endregion Post

        #region Put
        /// <summary>
        /// Same path as Post, differing only in the HTTP method.
        /// </summary>
        public void Put<TPayload, TResponse>
        (
            string endPoint,
            TPayload payload,
            ResponseHandler<TResponse> onPutComplete,
            int timeoutMS = DefaultTimeout
        )
            where TPayload : Payload
            where TResponse : Response
        {
            Send(WebRequestMethod.Put, BuildURL(_settings.APIURL, endPoint), Serialize(payload), endPoint, onPutComplete, timeoutMS);
        }
        #endregion Put

        #region Get
        public void Get<TResponse>
        (
            string endPoint,
            ResponseHandler<TResponse> onGetComplete,
            int timeoutMS = DefaultTimeout
        )
            where TResponse : Response
        {
            // A null body means SendHttp attaches no content to the request.
            Send(WebRequestMethod.Get, BuildURL(_settings.APIURL, endPoint), null, endPoint, onGetComplete, timeoutMS);
        }
        #endregion Get

        #region Delete
        public void Delete<TResponse>
        (
            string endPoint,
            ResponseHandler<TResponse> onDeleteComplete,
            int timeout = DefaultTimeout
        )
            where TResponse : Response
        {
            Send(WebRequestMethod.Delete, BuildURL(_settings.APIURL, endPoint), null, endPoint, onDeleteComplete, timeout);
        }
        #endregion Delete

        #region StorePost
        /// <summary>
        /// Posts to the store's address instead of the API's
        /// </summary>
        public void StorePost<TPayload, TResponse>
        (
            string endPoint,
            TPayload payload,
            ResponseHandler<TResponse> onPostComplete,
            int timeoutMS = DefaultTimeout
        )
            where TPayload : Payload
            where TResponse : Response
        {
            // Differs from Post only in using StoreURL as the base address.
            Send(WebRequestMethod.Post, BuildURL(_settings.StoreURL, endPoint), Serialize(payload), endPoint, onPostComplete, timeoutMS);
        }
        #endregion StorePost

        #region API Calls
        /// <summary>
        /// The payload is serialized here once. The auth header is off by default, so calls that
        /// need the JWT must pass includeAuthHeader.
        /// </summary>
        public void APIPost<TPayload, TResponseData>(string endPoint, TPayload payload, APIResponseHandler<TResponseData> onResponse, int timeOutMS = DefaultTimeout, bool includeAuthHeader = false, bool insertAPIVersion = true)
            where TResponseData : class
        {
            SendAPI(WebRequestMethod.Post, endPoint, Serialize(payload), onResponse, timeOutMS, includeAuthHeader, insertAPIVersion);
        }

        public void APIPut<TPayload, TResponseData>(string endPoint, TPayload payload, APIResponseHandler<TResponseData> onResponse, int timeOutMS = DefaultTimeout, bool includeAuthHeader = false, bool insertAPIVersion = true)
            where TResponseData : class
        {
            SendAPI(WebRequestMethod.Put, endPoint, Serialize(payload), onResponse, timeOutMS, includeAuthHeader, insertAPIVersion);
        }

        /// <summary>
        /// No body is sent, as with Get.
        /// </summary>
        public void APIGet<TResponseData>(string endPoint, APIResponseHandler<TResponseData> onResponse, int timeOutMS = DefaultTimeout, bool includeAuthHeader = false, bool insertAPIVersion = true)
            where TResponseData : class
        {
            SendAPI(WebRequestMethod.Get, endPoint, null, onResponse, timeOutMS, includeAuthHeader, insertAPIVersion);
        }

        public void APIDelete<TResponseData>(string endPoint, APIResponseHandler<TResponseData> onResponse, int timeOutMS = DefaultTimeout, bool includeAuthHeader = false, bool insertAPIVersion = true)
            where TResponseData : class
        {
            SendAPI(WebRequestMethod.Delete, endPoint, null, onResponse, timeOutMS, includeAuthHeader, insertAPIVersion);
        }
        #endregion API Calls

        #region Connect
        /// <summary>
        /// Fetches the static data, hands it to the data service and keeps it in storage for offline
        /// play. When the server says the held copy is current, the stored copy is used.
        /// </summary>
        /// <param name="onConnected"></param>
        public void Connect(ResponseHandler<Response> onConnected)
        {
            // Sends the hash held in the game cache, or an empty hash when there is no cache.
            var payload = new StaticDataPayload
            {
                Data = new StaticDataHash { Hash = _gameCache != null ? _gameCache.StaticAPIHash : string.Empty }
            };

            // The handler runs after Send has parsed the answer and set its status code through
            // PrepareResponse.
            Post<StaticDataPayload, StaticDataResponse>(SharedEndpoints.StaticDataEndPoints.StaticData, payload, response =>
            {
                if (response.Success && response.StaticData != null)
                {
                    StaticData staticData = response.StaticData;
                    // A cached answer means the held copy is current. The stored copy replaces the
                    // response's data, falling back to that data when storage gives nothing
                    // readable.
                    if (staticData.Cached)
                    {
                        staticData = ReadStoredStaticData() ?? staticData;
                    }
                    else
                    {
                        // The raw response text is stored rather than a re-serialization, so
                        // ReadStoredStaticData can parse it back as a whole StaticDataResponse.
                        StoreStaticData(response.ResponseText, staticData.Hash);
                    }

                    if (_dataService != null)
                    {
                        _dataService.Configure(staticData);
                        // The top-level CDN URL is used first, then the one nested in CDN, else
                        // empty.
                        _dataService.CDNURL = staticData.CDNURL ?? staticData.CDN?.CDNURL ?? string.Empty;
                    }
                }
                else
                {
                    _logHandler?.LogError("Unable to fetch static data! Response: {0}", response);
                }

                // Called on success and failure alike, with the same response object.
                onConnected?.Invoke(response);
            });
        }

        /// <summary>
        /// Reads the static data kept by an earlier connect, or null when there is none.
        /// </summary>
        private StaticData ReadStoredStaticData()
        {
            string staticDataJSON;
            // Uses _storageService and _settings without checking them, unlike StoreStaticData.
            StorageResponse sr = _storageService.Read<string>(out staticDataJSON, LocationDirectory.AppData, _settings.StaticDataFileName);
            if (sr.Code != StatusCode.Success || staticDataJSON == null)
            {
                return null;
            }

            try
            {
                // The stored text is a whole response, so its StaticData member is taken; a null
                // parse also yields null.
                return JsonConvert.DeserializeObject<StaticDataResponse>(staticDataJSON, _jsonSerializeSettings)?.StaticData;
            }
            catch (Exception exception)
            {
                // Unreadable stored data is only a warning; returning null makes Connect keep the
                // response's own data.
                _logHandler.LogWarning($"Cached StaticDataResponse json string could not be deserialized. Exception: {exception.Message}");
                return null;
            }
        }

        /// <summary>
        /// Keeps the static data response text and its hash, in the form OfflineAPIService reads.
        /// </summary>
        private void StoreStaticData(string staticDataJSON, string hash)
        {
            // Without storage or settings, nothing is written and the hash is not renewed, so the
            // next Connect sends the old hash.
            if (_storageService == null || _settings == null)
            {
                return;
            }

            // A failed write is only logged; the hash is still updated below.
            StorageResponse sr = _storageService.Write(staticDataJSON, LocationDirectory.AppData, _settings.StaticDataFileName);
            if (sr.Code != StatusCode.Success)
            {
                _logHandler.LogError("Unable to store static data! Response: {0}", sr);
            }

            if (_gameCache != null)
            {
                // Saving the new hash with the cache lets the constructor read it back on a later
                // start.
                _gameCache.StaticAPIHash = hash ?? string.Empty;
                _storageService.Write(_gameCache, LocationDirectory.AppData, GameCacheFileName);
            }
        }
        #endregion Connect

        #region GetCDNLocation
        /// <summary>
        /// Gets the C.D.N. location.
        /// </summary>
        public string GetCDNLocation()
        {
            // A non-empty CDNURL in settings overrides the one from the data service; with
            // neither, the result is empty.
            string callbackURL = string.Empty;
            if (_dataService != null)
            {
                callbackURL = _dataService.CDNURL;
            }
            if (_settings != null && !string.IsNullOrEmpty(_settings.CDNURL))
            {
                callbackURL = _settings.CDNURL;
            }
            return callbackURL;
        }
        #endregion GetCDNLocation

        #region PrepareResponse
        /// <summary>
        /// Sets the status code on a response, building an empty one when there is none.
        /// </summary>
        public T PrepareResponse<T>(T response, int statusCode) where T : Response
        {
            if (response == null)
            {
                // Parsing gives null on an empty body or bad JSON, so an empty T is built and
                // handlers always receive an object.
                response = Activator.CreateInstance<T>();
            }

            // Passes whether a body was parsed, judged by a non-empty ResponseText, together with
            // the status code.
            response.Initialize(!string.IsNullOrEmpty(response.ResponseText), statusCode);
            return response;
        }
        #endregion PrepareResponse

        #region Server Calls
        public void AuthenticateServer(int gameVersion, string authIP, ResponseHandler<AuthenticateServerResponse> onServerAuthenticated)
        {
            // Wraps the game version and auth address in the payload and posts it with the default
            // timeout.
            var payload = new ServerAuthPayload
            {
                Data = new ServerAuthData { GameVersion = gameVersion, AuthIP = authIP }
            };
            Post<ServerAuthPayload, AuthenticateServerResponse>(ServerEndpoints.Authenticate, payload, onServerAuthenticated, DefaultTimeout);
        }

        public void AuthenticateUsers(List<ServerAuthenticateUserData> users, ResponseHandler<ServerAuthenticateUserResponse> onUsersAuthenticated)
        {
            // The user list goes into the payload unchanged.
            var payload = new ServerAuthenticateUserPayload
            {
                Data = users
            };
            Post<ServerAuthenticateUserPayload, ServerAuthenticateUserResponse>(ServerEndpoints.AuthenticateUser, payload, onUsersAuthenticated, DefaultTimeout);
        }

        public void DisconnectUsers(List<int> users, ResponseHandler<ServerDisconnectUserResponse> onUsersDisconnected)
        {
            // The list of integers goes into the payload unchanged.
            var payload = new ServerDisconnectUserPayload
            {
                Data = users
            };
            Post<ServerDisconnectUserPayload, ServerDisconnectUserResponse>(ServerEndpoints.DisconnectUser, payload, onUsersDisconnected, DefaultTimeout);
        }

        public void CreateRooms(List<ServerCreateRoomInfo> rooms, ResponseHandler<ServerCreateRoomsResponse> onRoomsCreated)
        {
            // The room list is wrapped in a data object rather than sent as the bare list.
            var payload = new ServerCreateRoomsPayload
            {
                Data = new ServerCreateRoomsPayloadData
                {
                    RoomList = rooms
                }
            };
            Post<ServerCreateRoomsPayload, ServerCreateRoomsResponse>(ServerEndpoints.CreateRooms, payload, onRoomsCreated, DefaultTimeout);
        }

        public void DestroyRooms(List<ServerDestroyRoomInfo> rooms, ResponseHandler<ServerDestroyRoomsResponse> onRoomsDestroyed)
        {
            var payload = new ServerDestroyRoomsPayload
            {
                Data = new ServerDestroyRoomsPayloadData
                {
                    RoomList = rooms
                }
            };
            Post<ServerDestroyRoomsPayload, ServerDestroyRoomsResponse>(ServerEndpoints.DestroyRooms, payload, onRoomsDestroyed, DefaultTimeout);
        }

        public void UpdateRoom(int roomID, int gameModeID, int mapID, int currentPlayers, int currentBots,
            int currentSpectators, int roomState, ResponseHandler<ServerUpdateRoomResponse> onRoomUpdated)
        {
            // Every number is sent as its ToString text, for example roomID 12 as "12".
            var payload = new ServerUpdateRoomPayload
            {
                Data = new ServerUpdateRoomsPayloadData
                {
                    RoomID = roomID.ToString(),
                    GameModeID = gameModeID.ToString(),
                    MapID = mapID.ToString(),
                    CurrentPlayers = currentPlayers.ToString(),
                    CurrentBots = currentBots.ToString(),
                    CurrentSpectators = currentSpectators.ToString(),
                    RoomState = roomState.ToString()
                }
            };
            Post<ServerUpdateRoomPayload, ServerUpdateRoomResponse>(ServerEndpoints.UpdateRoom, payload, onRoomUpdated, DefaultTimeout);
        }

        public void SubmitScores(List<ServerSubmitUserScoreInfo> scores, List<ServerSubmitUserStatsInfo> stats, List<int> quits, int serverID,
            string regionCode, int roomID, int mapID, int gameModeID, bool custom, int gameVersion,
            ResponseHandler<ServerSubmitScoresResponse> onScoresSubmitted)
        {
            // Gathers the match details, scores, stats and quits into one submission; the lists
            // are sent as given.
            var payload = new ServerSubmitScoresPayload
            {
                Data = new ServerSubmitScoresPayloadData
                {
                    ServerID = serverID,
                    Region = regionCode,
                    RoomID = roomID,
                    MapID = mapID,
                    GameModeID = gameModeID,
                    IsCustom = custom,
                    GameVersion = gameVersion,
                    Scores = scores,
                    Stats = stats,
                    Quits = quits
                }
            };

            Post<ServerSubmitScoresPayload, ServerSubmitScoresResponse>(ServerEndpoints.SubmitScores, payload, onScoresSubmitted, DefaultTimeout);
        }
        #endregion Server Calls

        #region Sending
        /// <summary>
        /// Joins a base address and an endpoint with exactly one slash between them.
        /// </summary>
        private static string BuildURL(string baseURL, string endPoint)
        {
            // Trims slashes on both sides so that, for example, "base/" and "/x" give "base/x";
            // null parts count as empty.
            return (baseURL ?? string.Empty).TrimEnd('/') + "/" + (endPoint ?? string.Empty).TrimStart('/');
        }

        private string Serialize<TPayload>(TPayload payload)
        {
            return JsonConvert.SerializeObject(payload, _jsonSerializeSettings);
        }

        /// <summary>
        /// Sends a request and hands its parsed response to the handler; a failed one is also
        /// reported through PostError.
        /// </summary>
        private void Send<TResponse>(WebRequestMethod method, string url, string body, string endPoint, ResponseHandler<TResponse> handler, int timeoutMS)
            where TResponse : Response
        {
            // Built before sending, so the redirect handler and SendHttp both finish through the
            // same parse, log and report steps.
            GeneralResponseHandler onResponse = (text, statusCode) =>
            {
                TResponse response = Parse<TResponse>(text);
                // Parse returns null on empty or unparsable text, and PrepareResponse then
                // supplies an empty response, so the failure still reaches the handler.
                response = PrepareResponse(response, statusCode);
                if (!response.Success)
                {
                    _logHandler?.LogWarning("{0} {1} failed with {2}: {3}", method, endPoint, statusCode, text);
                    // PostError gets the bare endpoint, not the full URL.
                    PostError?.Invoke(endPoint, response.Error);
                }
                handler?.Invoke(response);
            };

            if (_redirectHandler != null)
            {
                // The redirect handler receives the full URL, the raw timeout and this callback;
                // the handler is only reached if it calls that callback.
                _redirectHandler(method, url, body, onResponse, timeoutMS);
            }
            else
            {
                SendHttp(method, url, body, onResponse, timeoutMS, false);
            }
        }

        /// <summary>
        /// Sends a request of the API* family and wraps its data in an APIResponse.
        /// </summary>
        private void SendAPI<TResponseData>(WebRequestMethod method, string endPoint, string body, APIResponseHandler<TResponseData> onResponse, int timeoutMS, bool includeAuthHeader, bool insertAPIVersion)
            where TResponseData : class
        {
            string path = endPoint;
            // Only paths starting with "/api/" get a version, and only when settings give one and
            // the caller did not pass false.
            if (insertAPIVersion && !string.IsNullOrEmpty(_settings.APIVersion) && path.StartsWith(APIPathPrefix))
            {
                // "/api/user/resume" becomes "/api/v1/user/resume".
                path = APIPathPrefix + _settings.APIVersion + "/" + path.Substring(APIPathPrefix.Length);
            }

            string url = BuildURL(_settings.APIURL, path);
            GeneralResponseHandler handler = (text, statusCode) =>
            {
                // The body is read as an envelope whose Data member holds the typed result.
                var parsed = Parse<APIResponseBody<TResponseData>>(text);
                // Success needs a parsed body, its own success flag and a valid status code, so a
                // valid code with a failing or unreadable body still fails. Trace lines are joined
                // with newlines.
                var response = new APIResponse<TResponseData>
                {
                    Data = parsed?.Data,
                    StatusCode = statusCode,
                    Success = parsed != null && parsed.APISuccess && APIConstants.IsValidSuccessCode(statusCode),
                    ErrorMessage = parsed?.Error?.Message,
                    StackTrace = parsed?.Error?.Debug?.Trace != null ? string.Join("\n", parsed.Error.Debug.Trace) : null
                };
                if (!response.Success)
                {
                    // Reports the endpoint as the caller passed it, before any version was
                    // inserted.
                    APIRequestError?.Invoke(endPoint, statusCode, response.ErrorMessage, response.StackTrace);
                }
                onResponse?.Invoke(response);
            };

            if (_apiRedirectHandler != null)
            {
                // The API redirect is also told whether to include the auth header.
                _apiRedirectHandler(method, url, body, handler, timeoutMS, includeAuthHeader);
            }
            else
            {
                SendHttp(method, url, body, handler, timeoutMS, includeAuthHeader);
            }
        }

        /// <summary>
        /// Returns the body parsed as T, or null when it is no such JSON.
        /// </summary>
        private T Parse<T>(string text) where T : Response
        {
            T response = null;
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    response = JsonConvert.DeserializeObject<T>(text, _jsonSerializeSettings);
                }
                catch (Exception exception)
                {
                    // A parse failure is only logged; null is returned, as for empty text.
                    _logHandler?.LogWarning("Response could not be deserialized as {0}: {1}", typeof(T).Name, exception.Message);
                }
            }

            if (response != null)
            {
                // ResponseText is set only on parsed responses, so PrepareResponse sees no body
                // for a null result.
                response.ResponseText = text;
            }
            return response;
        }

        /// <summary>
        /// Sends over HTTP off the main thread; the answer is handed back through the callback
        /// dispatcher. A request that gets no answer is reported as status 503 with an error body.
        /// </summary>
        private void SendHttp(WebRequestMethod method, string url, string body, GeneralResponseHandler onResponse, int timeoutMS, bool includeAuthHeader)
        {
            var request = new HttpRequestMessage(ToHttpMethod(method), url);
            if (body != null)
            {
                // Only requests with a body get content, sent as UTF-8 JSON.
                request.Content = new StringContent(body, Encoding.UTF8, ContentType);
            }
            if (includeAuthHeader && !string.IsNullOrEmpty(JWTAuthToken))
            {
                // No header is added when the token is empty. The value is "jwt " followed by the
                // token, added without header validation.
                request.Headers.TryAddWithoutValidation("Authorization", "jwt " + JWTAuthToken);
            }

            // This token enforces the timeout, since the shared client's own timeout is infinite;
            // timeoutMS of 0 or -5, for example, becomes 10000 ms.
            var cancellation = new CancellationTokenSource(timeoutMS > 0 ? timeoutMS : DefaultTimeout);
            // The continuation runs off the main thread; results reach the game only through the
            // dispatch below.
            HttpClient.SendAsync(request, cancellation.Token).ContinueWith(async task =>
            {
                string text;
                int statusCode;
                try
                {
                    // task.Result throws an AggregateException on cancellation or network failure,
                    // which is why the catch unwraps InnerException.
                    HttpResponseMessage httpResponse = task.Result;
                    statusCode = (int)httpResponse.StatusCode;
                    // Non-success HTTP codes do not throw here; their body and code pass on for
                    // the handlers to judge.
                    text = await httpResponse.Content.ReadAsStringAsync();
                }
                catch (Exception exception)
                {
                    Exception cause = exception.InnerException ?? exception;
                    statusCode = APIConstants.ServiceUnavailable;
                    // The synthesized body is a Response with APISuccess false and the cause as
                    // its message, so handlers parse it like a server error.
                    text = JsonConvert.SerializeObject(new Response { APISuccess = false, Error = new ErrorResponse { PlatformCode = APIConstants.InternalError, Message = cause.Message } });
                    _logHandler?.LogError("Network error during {0} to {1}: {2}", method, url, cause.Message);
                }
                finally
                {
                    // The finally runs after the body has been read, releasing the token source
                    // and request on both success and failure.
                    cancellation.Dispose();
                    request.Dispose();
                }

                if (_callbackDispatcher != null)
                {
                    // Moves the handler onto the main loop; text and statusCode are set on every
                    // path through the try before they are captured.
                    _callbackDispatcher.Dispatch(() => onResponse(text, statusCode));
                }
                else
                {
                    // Without a dispatcher, the handler runs on the background thread.
                    onResponse(text, statusCode);
                }
            });
        }

        private static HttpMethod ToHttpMethod(WebRequestMethod method)
        {
            // Any value other than Put, Get and Delete maps to POST.
            switch (method)
            {
                case WebRequestMethod.Put:
                    return HttpMethod.Put;
                case WebRequestMethod.Get:
                    return HttpMethod.Get;
                case WebRequestMethod.Delete:
                    return HttpMethod.Delete;
                default:
                    return HttpMethod.Post;
            }
        }
        #endregion Sending
    }
    #endregion APIService Class
}
