using System;
using System.Collections.Generic;
#if UNITY
using SYBEVAN;
#endif
using Newtonsoft.Json;
using Source.Core;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Server;
using Source.Core.WebServices.Responses.Static;

/// <summary>
/// Class used to serivce REST based web service calls
/// </summary>
namespace Source.Core.WebServices
{
    #region OfflineAPIService Class
    public class OfflineAPIService : IAPIService, IDisposable
    {
        #region Constants
        /// <summary>
        /// Json content type
        /// </summary>
        public const string ContentType = "application/json";

        /// <summary>
        /// API version string
        /// </summary>
        private const string APIVersion = "api/v1";

        /// <summary>
        /// Http GET Constant
        /// </summary>
        public const string HttpGet = "GET";

        /// <summary>
        /// Http POST constant
        /// </summary>
        public const string HttpPost = "POST";

        /// <summary>
        /// The default timeout, in milliseconds
        /// </summary>
        private const int DefaultTimeout = 10000;
        #endregion Constants

        #region Internal Properties
        /// <summary>
        /// The log handler
        /// </summary>
        protected SYBEVAN.Logging.ISBMLog _logHandler;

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
        /// The callback dispatcher
        /// </summary>
        private SYBEVAN.Dispatching.CallbackDispatcher _callbackDispatcher;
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
        /// OfflineAPIService.
        /// </summary>
        public OfflineAPIService
        (
            SYBEVAN.Logging.ISBMLog logHandler,
            IStorageService storageService,
            GameCache gameCache,
            IDataService dataService,
            APISettings settings,
            SYBEVAN.Dispatching.CallbackDispatcher callbackDispatcher
        )
        {
            _logHandler = logHandler;
            _storageService = storageService;
            _dataService = dataService;
            _settings = settings;
            _gameCache = gameCache;
            _callbackDispatcher = callbackDispatcher;

            _logHandler.LogWarning("*** Offline Mode On");

            //Configure Serializator
            if (_settings != null)
            {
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

            //Create the default static data if we can get it from the cache
            StaticData staticData = default;

            string staticDataJSON;
            StorageResponse sr = _storageService.Read<string>(out staticDataJSON, LocationDirectory.AppData, _settings.StaticDataFileName);
            if (sr.Code == StatusCode.Success && staticDataJSON != null)
            {
                //We have static data JSON, now, deserialize it
                try
                {
                    StaticDataResponse staticDataResponse = JsonConvert.DeserializeObject<StaticDataResponse>(staticDataJSON, _jsonSerializeSettings);
                    staticData = staticDataResponse.StaticData;
                }
                catch (Exception exception)
                {
                    _logHandler.LogWarning($"Cached StaticDataResponse json string could not be deserialized. Exception: {exception.Message}");
                    staticData = null;
                }
            }
            else
            {
                _logHandler.Log($"No static data found in storage. Cannot continue boot.");
                staticData = null;
            }

            //Only Configure DataService if staticData is not null. 
            if (staticData != null)
            {
                if (_dataService != null)
                {
                    _dataService.Configure(staticData);

                    _dataService.CDNURL = "";
                }
            }
        }

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        public virtual void Dispose()
        {
            _logHandler = null;
            _storageService = null;
            _gameCache = null;
            _settings = null;
            _dataService = null;
            _callbackDispatcher = null;
        }

        #region Redirects
        /// <summary>
        /// Calls the supplied uri
        /// </summary>
        /// <param name="redirectHandler"></param>
        /// <param name="apiRedirectHandler"></param>
        public void RedirectPost(RedirectHandler redirectHandler, APIRedirectHandler apiRedirectHandler)
        {
        }
        #endregion Redirects

        #region Post, Moved to APIPost
        /// <summary>
        /// Post the specified endpoint, payload, callback to invoke, and timeout
        /// Moved to APIPost
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="payload"></param>
        /// <param name="onPostComplete"></param>
        /// <param name="timeoutMS"></param>
        /// <typeparam name="TPayload"></typeparam>
        /// <typeparam name="TResponse"></typeparam>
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
        }

        #endregion Post

        #region Put, Moved to APIPut
        /// <summary>
        /// Put the specified endpoint, supplied payload, callback delegate, and timeout.
        /// Moved to APIPut
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="payload"></param>
        /// <param name="onPutComplete"></param>
        /// <param name="timeoutMS"></param>
        /// <typeparam name="TPayload"></typeparam>
        /// <typeparam name="TResponse"></typeparam>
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
        }
        #endregion Put

        #region Get, Moved to APIGet
        /// <summary>
        /// Get the specified endpoint, supplied payload, callback delegate, and timeout.
        /// Moved to APIGet
        /// </summary>
        /// <param name="endPoint"></param>,
        /// <param name="onGetComplete"></param>
        /// <param name="timeoutMS"></param>
        /// <typeparam name="TResponse"></typeparam>
        public void Get<TResponse>
        (
            string endPoint,
            ResponseHandler<TResponse> onGetComplete,
            int timeoutMS = DefaultTimeout
        )
            where TResponse : Response
        {
        }
        #endregion Get

        #region Delete, Moved to APIDelete
        /// <summary>
        /// Delete the specified endpoint
        /// <param name="onDeleteComplete"></param>
        /// <param name="timeout"></param>
        /// </summary>
        /// <param name="endPoint"></param>
        /// <typeparam name="TResponse"></typeparam>
        public void Delete<TResponse>
        (
            string endPoint,
            ResponseHandler<TResponse> onDeleteComplete,
            int timeout = DefaultTimeout
        )
            where TResponse : Response
        {
        }
        #endregion Delete

        #region StorePost
        /// <summary>
        /// method hack to get around too many overloads & struct pin warnings
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="payload"></param>
        /// <param name="onPostComplete"></param>
        /// <param name="timeoutMS"></param>
        /// <typeparam name="TPayload"></typeparam>
        /// <typeparam name="TResponse"></typeparam>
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
        }
        #endregion StorePost

        /// <param name="response"></param>
        /// <typeparam name="TResponse"></typeparam>
        public TResponse PrepareResponse<TResponse>(TResponse response, int statusCode) where TResponse : Response
        {
            return response;
        }

        #region APIPost
        /// <summary>
        /// Post the specified endpoint, payload, callback to invoke, and timeout
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="payload"></param>
        /// <param name="onResponse"></param>
        /// <param name="timeOutMS"></param>
        /// <param name="includeAuthHeader"></param>
        /// <param name="insertAPIVersion"></param>
        /// <typeparam name="TPayload"></typeparam>
        /// <typeparam name="TResponseData"></typeparam>
        public void APIPost<TPayload, TResponseData>
        (
            string endPoint,
            TPayload payload,
            APIResponseHandler<TResponseData> onResponse,
            int timeOutMS = DefaultTimeout,
            bool includeAuthHeader = false,
            bool insertAPIVersion = false
        )
            where TResponseData : class
        {
        }
        #endregion APIPost

        #region APIPut
        /// <summary>
        /// Put the specified endpoint, supplied payload, callback delegate, and timeout.
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="payload"></param>
        /// <param name="onResponse"></param>
        /// <param name="timeOutMS"></param>
        /// <param name="includeAuthHeader"></param>
        /// <param name="insertAPIVersion"></param>
        /// <typeparam name="TPayload"></typeparam>
        /// <typeparam name="TResponseData"></typeparam>
        public void APIPut<TPayload, TResponseData>
        (
            string endPoint,
            TPayload payload,
            APIResponseHandler<TResponseData> onResponse,
            int timeOutMS = DefaultTimeout,
            bool includeAuthHeader = false,
            bool insertAPIVersion = false
        )
            where TResponseData : class
        {
        }
        #endregion APIPut

        #region APIGet
        /// <summary>
        /// Get the specified endpoint, callback delegate, and timeout.
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="onResponse"></param>
        /// <param name="timeOutMS"></param>
        /// <param name="includeAuthHeader"></param>
        /// <param name="insertAPIVersion"></param>
        /// <typeparam name="TResponseData"></typeparam>
        public void APIGet<TResponseData>
        (
            string endPoint,
            APIResponseHandler<TResponseData> onResponse,
            int timeOutMS = DefaultTimeout,
            bool includeAuthHeader = false,
            bool insertAPIVersion = false
        )
            where TResponseData : class
        {
        }
        #endregion APIGet

        #region APIDelete
        /// <summary>
        /// Delete the specified endpoint
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="onResponse"></param>
        /// <param name="timeOutMS"></param>
        /// <param name="includeAuthHeader"></param>
        /// <param name="insertAPIVersion"></param>
        /// <typeparam name="TResponseData"></typeparam>
        public void APIDelete<TResponseData>
        (
            string endPoint,
            APIResponseHandler<TResponseData> onResponse,
            int timeOutMS = DefaultTimeout,
            bool includeAuthHeader = false,
            bool insertAPIVersion = false
        )
            where TResponseData : class
        {
        }
        #endregion APIDelete

        #region Connect
        /// <param name="onConnected"></param>
        public void Connect(ResponseHandler<Response> onConnected)
        {
            if (onConnected != null)
            {
                var staticDataResponse = new StaticDataResponse();
                staticDataResponse.Initialize(true, 200);
                staticDataResponse.APISuccess = true;
                onConnected(staticDataResponse);
                onConnected = null;
            }
        }
        #endregion Connect

        #region GetCDNLocation
        /// <summary>
        /// Gets the C.D.N. location.
        /// </summary>
        /// <returns>
        /// The C.D.N. location.
        /// </returns>
        public string GetCDNLocation()
        {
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

        #region Server Calls
        /// <param name="gameVersion"></param>
        /// <param name="authIP"></param>
        /// <param name="onServerAuthenticated"></param>
        public void AuthenticateServer(int gameVersion, string authIP, ResponseHandler<AuthenticateServerResponse> onServerAuthenticated)
        {
            var payload = new ServerAuthPayload
            {
                Data = new ServerAuthData { GameVersion = gameVersion, AuthIP = authIP }
            };
            Post<ServerAuthPayload, AuthenticateServerResponse>(ServerEndpoints.Authenticate, payload, onServerAuthenticated, DefaultTimeout);
        }

        /// <param name="users"></param>
        /// <param name="onUsersAuthenticated"></param>
        public void AuthenticateUsers(List<ServerAuthenticateUserData> users, ResponseHandler<ServerAuthenticateUserResponse> onUsersAuthenticated)
        {
            var payload = new ServerAuthenticateUserPayload
            {
                Data = users
            };
            Post<ServerAuthenticateUserPayload, ServerAuthenticateUserResponse>(ServerEndpoints.AuthenticateUser, payload, onUsersAuthenticated, DefaultTimeout);
        }

        /// <param name="users"></param>
        /// <param name="onUsersDisconnected"></param>
        public void DisconnectUsers(List<int> users, ResponseHandler<ServerDisconnectUserResponse> onUsersDisconnected)
        {
            var payload = new ServerDisconnectUserPayload
            {
                Data = users
            };
            Post<ServerDisconnectUserPayload, ServerDisconnectUserResponse>(ServerEndpoints.DisconnectUser, payload, onUsersDisconnected, DefaultTimeout);
        }

        /// <param name="rooms"></param>
        /// <param name="onRoomsCreated"></param>
        public void CreateRooms(List<ServerCreateRoomInfo> rooms, ResponseHandler<ServerCreateRoomsResponse> onRoomsCreated)
        {
            var payload = new ServerCreateRoomsPayload
            {
                Data = new ServerCreateRoomsPayloadData
                {
                    RoomList = rooms
                }
            };
            Post<ServerCreateRoomsPayload, ServerCreateRoomsResponse>(ServerEndpoints.CreateRooms, payload, onRoomsCreated, DefaultTimeout);
        }

        /// <param name="rooms"></param>
        /// <param name="onRoomsDestroyed"></param>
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

        /// <param name="roomID"></param>
        /// <param name="gameModeID"></param>
        /// <param name="mapID"></param>
        /// <param name="currentPlayers"></param>
        /// <param name="currentBots"></param>
        /// <param name="currentSpectators"></param>
        /// <param name="roomState"></param>
        /// <param name="onRoomUpdated"></param>
        public void UpdateRoom(int roomID, int gameModeID, int mapID, int currentPlayers, int currentBots,
            int currentSpectators, int roomState, ResponseHandler<ServerUpdateRoomResponse> onRoomUpdated)
        {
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

        /// <param name="scores"></param>
        /// <param name="serverID"></param>
        /// <param name="regionCode"></param>
        /// <param name="roomID"></param>
        /// <param name="mapID"></param>
        /// <param name="gameModeID"></param>
        /// <param name="custom"></param>
        /// <param name="gameVersion"></param>
        /// <param name="onScoresSubmitted"></param>
        public void SubmitScores(List<ServerSubmitUserScoreInfo> scores, List<ServerSubmitUserStatsInfo> stats, List<int> quits, int serverID,
            string regionCode, int roomID, int mapID, int gameModeID, bool custom, int gameVersion,
            ResponseHandler<ServerSubmitScoresResponse> onScoresSubmitted)
        {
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
    }

    #endregion ServiceRequester Class
}
