/*
 * Wraps an IAPIService for the game client. Each public request method builds a typed payload
 * carrying the session's AuthPayload and posts it to a fixed or ID-built endpoint, then either
 * hands back the caller's handler as is or routes the reply through a private wrapper.
 * Authenticate stores the auth payload, JWT and notification channel from the server's reply, and
 * later requests read _authenticationPayload, so they need Authenticate or AuthenticateOffline to
 * have run first. Several wrappers keep the caller's handler in one field per request kind, update
 * IPlayerCache on success and then invoke it; a later request of the same kind replaces the stored
 * handler, and the earlier reply then goes to the later handler. When an ICoroutine is supplied,
 * the API service's raw web requests run as Unity coroutines over UnityWebRequest, and a
 * successful authentication opens a WebSocket notification connection whose events are raised as
 * signals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UnityEngine.Scripting;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;
using SYBEVAN.Notifications;
using SYBEVAN.WebServices.Data;
using SYBEVAN.WebSockets;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.ThirdParty;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Payloads.Clan;
using Source.Core.WebServices.Payloads.Friend;
using Source.Core.WebServices.Payloads.Game;
using Source.Core.WebServices.Payloads.Store;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Clan;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses.Game;
using Source.Core.WebServices.Responses.Store;
using Source.Core.WebServices.Responses.User;

namespace Source.Core.WebServices
{
	/// <summary>
	/// Preserve stops Unity's managed code stripping from removing the type. After Dispose the
	/// instance cannot serve requests, because _apiService and _settings are null and every request
	/// method reads one of them.
	/// </summary>
	[Preserve] public sealed class ClientAPIService : IClientAPIService, IDisposable
	{
		#region Private Memebers

	    /// <summary>
	    /// The loadout object last sent by EditLoadout. OnLoadoutEdited writes the server's values
	    /// into this same object and then stores it in the player cache.
	    /// </summary>
	    private LoadoutData _loadout;
	    /// <summary>
	    /// Each handler field holds the caller's callback for the latest request of its kind, and
	    /// the matching On... wrapper reads it after the cache update. UnlockBounty, CollectBounty
	    /// and CollectBountyWithCurrency share _unlockBountyCallback. Collect, skip and refresh
	    /// share _directiveCallback.
	    /// </summary>
	    private ResponseHandler<EditLoadoutResponse> _loadoutCallback;
		private ResponseHandler<EditPerkResponse> _perkCallback;
	    private ResponseHandler<EditAvatarResponse> _avatarCallback;
	    private ResponseHandler<UnlockBountyResponse> _unlockBountyCallback;
	    private ResponseHandler<PendingRewardsResponse> _pendingRewardsCallback;
	    private ResponseHandler<EditClanNameResponse> _editClanNameCallback;
	    private ResponseHandler<CreateClanResponse> _createClanCallback;
	    private ResponseHandler<CollectChromaResponse> _collectChromaCallback;
	    private ResponseHandler<EquipPilotItemResponse> _equipPilotItemCallback;
	    private ResponseHandler<DirectiveResponse> _directiveCallback;
        private IPlayerCache _playerCache;
        /// <summary>
        /// Set from Data.CurrentTime of a successful account/access reply. Because the field is
        /// readonly, Dispose leaves it in place.
        /// </summary>
        private readonly ServerTime _serverTime;

	    /// <summary>
	    /// Each is held only for one Authenticate or Initialize request: its response wrapper
	    /// invokes it and then sets it to null.
	    /// </summary>
	    private ResponseHandler<AccountAccessResponse> _authenticateHandler;
	    private ResponseHandler<GetUserDataResponse> _initializeHandler;

	    /// <summary>
	    /// The injected template whose Data Authenticate fills in place on every call. The same
	    /// object is posted each time, so fields from a previous call stay unless they are
	    /// overwritten.
	    /// </summary>
	    private AccountAccessPayload _accountAccessPayload;
        private ISBMLog _logHandler;
        private APISettings _settings;

        private IAPIService _apiService;

	    /// <summary>
	    /// Session credentials placed in Auth by nearly every request. The field is null until an
	    /// account/access reply or AuthenticateOffline sets it, and until then payloads go out with
	    /// a null Auth.
	    /// </summary>
	    private AuthPayload _authenticationPayload;

	    private ICoroutine _coroutine;

	    /// <summary>
	    /// The first signal fires just before each join, create or search post. The second fires
	    /// with the server's error message when that post comes back unsuccessful.
	    /// </summary>
	    private RequestingGameSignal _requestingGameSignal;
	    private RequestingGameFailedSignal _requestingGameFailedSignal;

	    /// <summary>
	    /// APIURL, which the constructor normalizes to end with a slash.
	    /// </summary>
	    private string _apiURL;

	    /// <summary>
	    /// The live events that RemoteCache and SelfOnlineController handle, with the type each of
	    /// them reads the payload as.
	    /// </summary>
	    private static readonly Dictionary<string, Type> RTNEvents = new Dictionary<string, Type>
	    {
		    { "friend-online", typeof(UserPresenceUpdate) },
		    { "member-online", typeof(UserPresenceUpdate) },
		    { "friend-removed", typeof(FriendRemovedData) },
		    { "member-left", typeof(FriendRemovedData) },
		    { "member-kicked", typeof(FriendRemovedData) },
		    { "game-invite-expired", typeof(GameInviteExpiredData) },
		    { "friend-request-accepted", typeof(InboxData) },
		    { "friend-request-sent", typeof(InboxData) },
		    { "friend-request-received", typeof(InboxData) },
		    { "member-request-sent", typeof(InboxData) },
		    { "member-request-received", typeof(InboxData) },
		    { "member-request-accepted", typeof(InboxData) },
		    { "clan-invite-sent", typeof(InboxData) },
		    { "clan-invite-received", typeof(InboxData) },
		    { "clan-invite-accepted", typeof(InboxData) },
		    { "game-invite-sent", typeof(InboxData) },
		    { "game-invite-received", typeof(InboxData) },
		    { "member-joined", typeof(InboxData) },
		    { "self-online", typeof(object) }
	    };
	    /// <summary>
	    /// The live notification connection. It is replaced on each successful authentication and
	    /// closed by Dispose. It stays null when RTNURL is empty or when Connect returned false.
	    /// </summary>
	    private RTNService _rtnService;
	    /// <summary>
	    /// Fired with the event name and the converted payload for each notification event listed
	    /// in RTNEvents.
	    /// </summary>
	    private RTNEventReceivedSignal _rtnEventReceivedSignal;
	    /// <summary>
	    /// Runs notification callbacks through Dispatch before the signal fires, so listeners are
	    /// not called from the socket's own callback.
	    /// </summary>
	    private CallbackDispatcher _callbackDispatcher;

        #endregion Private Members

		#region Public Properties

		/// <summary>
		/// UserAuthenticated carries the user ID, or -1 when no auth payload exists.
		/// UserDataReceived fires after every initialize reply, whether it succeeded or failed.
		/// </summary>
		public event UserAuthenticatedHandler	UserAuthenticated;
		public event UserDataReceivedHandler	UserDataReceived;

		/// <summary>
		/// Returns the same reference the request methods put into their payloads. It is null
		/// before authentication.
		/// </summary>
		public AuthPayload ClientAuthenicationPayload
		{
			get { return _authenticationPayload; }
		}
		
		/// <summary>
		/// Asks the API service on every read instead of caching the value.
		/// </summary>
		public string CDNLocation
		{
			get
			{
				return _apiService.GetCDNLocation();
			}
		}

		/// <summary>
		/// Returns the raw setting, without the trailing slash the constructor may add to _apiURL.
		/// </summary>
		public string PlatformURL
		{
			get
			{
				return _settings.APIURL;
			}
		}

		#endregion Public Properties

		#region Constructors

		/// <summary>
		/// Stores the dependencies as given. settings and apiService must be non-null and APIURL
		/// must be non-empty, because the next lines index its last character. When the coroutine
		/// host is null, request redirection is never installed.
		/// </summary>
		public ClientAPIService(ISBMLog logHandler, APISettings settings, AccountAccessPayload accountAccessPayload, IPlayerCache playerCache, ServerTime serverTime, IAPIService apiService, ICoroutine coroutine, RequestingGameSignal requestingGameSignal, RequestingGameFailedSignal requestingGameFailedSignal, RTNEventReceivedSignal rtnEventReceivedSignal, CallbackDispatcher callbackDispatcher)
		{
            _logHandler = logHandler;
            _playerCache = playerCache;
			_serverTime = serverTime;
            _accountAccessPayload = accountAccessPayload;
            _settings = settings;
            _apiService = apiService;
            _coroutine = coroutine;
            _requestingGameSignal = requestingGameSignal;
            _requestingGameFailedSignal = requestingGameFailedSignal;
            _rtnEventReceivedSignal = rtnEventReceivedSignal;
            _callbackDispatcher = callbackDispatcher;
            _apiURL = _settings.APIURL;
            // A URL ending in "/api" becomes "/api/". A URL that already ends with a slash is kept
            // as is. An empty APIURL indexes -1 and throws.
            if (_apiURL[_apiURL.Length - 1] != '/')
            { 
                _apiURL += "/";
            }
            // Both redirect targets start InternalWebRequest on _coroutine, so the host must be
            // present before the hooks are registered.
            if (_coroutine != null)
            {
                _apiService.RedirectPost(OnWebRequestRedirected, OnAPIWebRequestRedirected);
            }
        }

		/// <summary>
		/// Closes the notification socket before its reference is dropped, since nothing else holds
		/// it. Event subscribers, the server time and the remaining handler and signal fields are
		/// left untouched.
		/// </summary>
		public void Dispose()
		{
			_rtnService?.Close();
			_rtnService = null;
			_logHandler = null;
			_playerCache = null;
			_accountAccessPayload = null;
			_settings = null;
			_apiService = null;
			_coroutine = null;
			_loadout = null;
			_loadoutCallback = null;
			_perkCallback = null;
			_avatarCallback = null;
			_unlockBountyCallback = null;
        }

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Plain pass-through to the API service. No auth payload is added here, so the caller's
		/// payload must already carry what the endpoint needs.
		/// </summary>
		public void Post<T, F>(string endpoint, T payload, ResponseHandler<F> responseHandler) 
			where F : Response 
			where T : Payload
		{
			_apiService.Post<T, F>(endpoint, payload, responseHandler);
		}

        /// <summary>
        /// Redirect target for plain requests. It leaves includeAuthHeader at its default of false,
        /// so no Authorization header is sent.
        /// </summary>
        private void OnWebRequestRedirected(WebRequestMethod method, string fullURL, string payload, GeneralResponseHandler onResponse, int timeoutMS)
        {
            _coroutine.StartCoroutine(InternalWebRequest(method, fullURL, payload, onResponse, timeoutMS));
        }

        /// <summary>
        /// Redirect target for API requests. The caller's includeAuthHeader decides whether the JWT
        /// header is added.
        /// </summary>
        private void OnAPIWebRequestRedirected(WebRequestMethod method, string fullURL, string payload, GeneralResponseHandler handler, int timeOutMS, bool includeAuthHeader)
        {
            _coroutine.StartCoroutine(InternalWebRequest(method, fullURL, payload, handler, timeOutMS, includeAuthHeader));
        }

        /// <summary>
        /// Runs one HTTP request as a coroutine, checks every frame until it completes, and then
        /// calls onResponse once with the body text and the status code. Because Unity coroutines
        /// run on the main thread, onResponse does too.
        /// </summary>
        private IEnumerator InternalWebRequest(WebRequestMethod method, string url, string payload, GeneralResponseHandler onResponse, int timeoutMS, bool includeAuthHeader = false)
        {
            UnityWebRequest request = null;
            switch (method)
            {
                case WebRequestMethod.Post:
                    request = UnityWebRequest.Post(url, payload);
                    break;
                case WebRequestMethod.Put:
                    request = UnityWebRequest.Put(url, payload);
                    break;
                case WebRequestMethod.Get:
                    request = UnityWebRequest.Get(url);
                    break;
                case WebRequestMethod.Delete:
                    request = UnityWebRequest.Delete(url);
                    break;
            }

            // UnityWebRequest.Post form-encodes a string body. Replacing the upload handler with
            // the raw UTF-8 bytes makes POST and PUT both send the JSON text unchanged.
            if (method == WebRequestMethod.Post || method == WebRequestMethod.Put)
            {
                var bytes = Encoding.UTF8.GetBytes(payload);
                request.uploadHandler = new UploadHandlerRaw(bytes);
            }


            // Buffering the body makes downloadHandler.text readable once the request completes.
            // The JSON Content-Type is set for every method, including GET and DELETE.
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            if (includeAuthHeader)
            {
                // The token is whatever OnAuthenticationReceived last stored in
                // _apiService.JWTAuthToken from the account/access reply, prefixed with the word
                // jwt and a space.
                request.SetRequestHeader("Authorization", "jwt " + _apiService.JWTAuthToken);
            }
            // UnityWebRequest.timeout is in whole seconds, so the milliseconds are reduced by
            // integer division: 60000 gives 60, 1500 gives 1, and anything under 1000 gives 0,
            // which UnityWebRequest treats as no timeout.
            request.timeout = timeoutMS / 1000;

            var op = request.SendWebRequest();
            // Yielding null resumes the loop on the next frame, so the wait does not block the
            // main thread.
            while (!op.isDone)
            {
                yield return null;
            }

            var responseText = string.Empty;
            int statusCode = (int)request.responseCode;
            // A network-level failure has no usable HTTP status. It is reported as 503 with a
            // hand-built body whose success is false and whose error carries code 500 and Unity's
            // error text. HTTP error statuses such as 404 are not network errors here and pass
            // through with the server's own body.
            if (request.isNetworkError)
            {
                _logHandler.LogError($"Network error during {method} to {url}");
                statusCode = (int)HttpStatusCode.ServiceUnavailable;
                // The status and body follow the same path to onResponse as a real reply, so the
                // caller sees a failed response instead of an exception.
                responseText = "{\n\t\t\t\t\t\t'success': false,\n\t\t\t\t\t\t'error': {\n\t\t\t\t\t\t\t'code': 500,\n\t\t\t\t\t\t\t'message': '" + request.error + "'\n\t\t\t\t\t\t}\n\t\t\t\t\t}";
            }
            else
            {
                responseText = request.downloadHandler.text;
            }

            onResponse(responseText, statusCode);
        }

		/// <summary>
		/// Delegates to the API service with the given status. RequestGameServer calls this with a
		/// null response and -1 on its invalid-playlist path.
		/// </summary>
		public T PrepareResponse<T>(T response, int statusCode) where T : Response
		{
			return _apiService.PrepareResponse(response, statusCode);
		}
        
		/// <summary>
		/// Delegates the connection step to the API service, and onConnected goes with it
		/// unchanged.
		/// </summary>
		public void Connect(ResponseHandler<Response> onConnected)
		{
			_apiService.Connect(onConnected);
		}

        #endregion Public Methods

        #region ClientAPIService Implementation

        /// <summary>
        /// Does nothing, and never calls onAuthenticated, when the injected payload, its Data or
        /// the settings are missing. Otherwise it fills the shared Data in place, sets
        /// IsFTUECompleted to true on every call, and posts it. The caller's handler waits in
        /// _authenticateHandler until OnAuthenticationReceived consumes it.
        /// </summary>
        public void Authenticate(string deviceID, string midatorID, string midatorToken, ResponseHandler<AccountAccessResponse> onAuthenticated)
        {
            if (_accountAccessPayload != null && _accountAccessPayload.Data != null && _settings != null)
            {
                var payload = _accountAccessPayload.Data;
                payload.GameVersion = _settings.GameVersion;
                payload.DeviceID = deviceID;
                payload.MidatorID = midatorID;
                payload.MidatorToken = midatorToken;
                payload.IsFTUECompleted = true;
                if (_settings != null)
                {
                    payload.DeviceType = _settings.AuthenticationType;
                }
                // Stored before the post, so OnAuthenticationReceived finds it even if the reply
                // comes back synchronously.
                _authenticateHandler = onAuthenticated;
                _apiService.Post("/api/account/access", _accountAccessPayload, new ResponseHandler<AccountAccessResponse>(this.OnAuthenticationReceived));
            }
        }

	    /// <summary>
	    /// Builds a session locally with the fixed token "offline" and reports success without any
	    /// request. No JWT, notification channel or server time is set, and no notification
	    /// connection is opened. UserAuthenticated fires before onAuthenticated, so listeners see
	    /// the user ID first.
	    /// </summary>
	    public void AuthenticateOffline(int userID, ResponseHandler<AccountAccessResponse> onAuthenticated)
	    {
	        _logHandler.Log("Offline Account/Access");
	        _authenticationPayload = new AuthPayload();
	        _authenticationPayload.UserID = userID;
	        _authenticationPayload.UserToken = "offline";
	        // Only the token is copied to the cache. UserJWT and NotificationChannel keep whatever
	        // values they had.
	        _playerCache.UserToken = _authenticationPayload.UserToken;
	        _logHandler.SetUserID(userID);

	        UserAuthenticated?.Invoke(_authenticationPayload?.UserID ?? -1);

	        var response = new AccountAccessResponse
	        {
	            Data = new AccountAccessData
	            {
	                Auth = new AuthPayload
	                {
	                    UserID = _authenticationPayload.UserID,
	                    UserToken = _authenticationPayload.UserToken
	                }
	            }
	        };
	        
	        // Marks the response as HTTP 200 with APISuccess set, the same two values
	        // OnAuthenticationReceived tests on a real reply.
	        response.Initialize(true, (int)HttpStatusCode.OK);
	        response.APISuccess = true;
	        onAuthenticated?.Invoke(response);
	    }

        /// <summary>
        /// The payload carries _authenticationPayload, so this needs authentication first. The
        /// handler is kept in _initializeHandler and cleared once OnInitializeReceived has run it.
        /// </summary>
        public void Initialize(ResponseHandler<GetUserDataResponse> onInitialized)
        {
            var payload = new UserDataPayload { AuthPayload = _authenticationPayload };
            _initializeHandler = onInitialized;
            _apiService.Post("/api/user/initialize", payload, new ResponseHandler<GetUserDataResponse>(this.OnInitializeReceived));
        }
        
        /// <summary>
        /// Uses APIPost, whose handler receives the UserData type instead of a Response subclass.
        /// Nothing here writes the result to the player cache.
        /// </summary>
        public void Resume(APIResponseHandler<UserData> onResumed)
	    {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        _apiService.APIPost("/api/user/resume", payload, onResumed);
        }

        /// <summary>
        /// The account endpoints from here through LogOut send no session Auth, only the device and
        /// platform identity, with DeviceType taken from settings. Their handlers are passed
        /// through unchanged.
        /// </summary>
        public void CheckPlatform(string deviceID, string platformID, string platformType, ResponseHandler<AccountCheckPlatformResponse> onPlatformChecked)
        {
            var payload = new AccountCheckPlatformPayload();
            payload.Data = new AccountCheckPlatformPayloadData
            {
                DeviceID = deviceID,
                DeviceType = _settings.AuthenticationType,
                PlatformID = platformID,
                PlatformType = platformType
            };
            _apiService.Post("/api/account/check-platform", payload, onPlatformChecked);
        }

        public void Switch(string deviceID, string platformID, string platformType, ResponseHandler<AccountSwitchResponse> onSwitched)
        {
            var payload = new AccountSwitchPayload();
            payload.Data = new AccountSwitchPayloadData
            {
                DeviceID = deviceID,
                DeviceType = _settings.AuthenticationType,
                PlatformID = platformID,
                PlatformType = platformType
            };
            _apiService.Post("/api/account/switch", payload, onSwitched);
        }

        public void LogIn(string deviceID, string midatorID, ResponseHandler<AccountLoginResponse> onLoggedIn)
        {
            var payload = new AccountLoginPayload();
            payload.Data = new AccountLoginPayloadData
            {
                DeviceID = deviceID,
                DeviceType = _settings.AuthenticationType,
                MidatorID = midatorID
            };
            _apiService.Post("/api/account/login", payload, onLoggedIn);
        }

        public void Register(string deviceID, string midatorID, bool registerNewsletter, ResponseHandler<AccountRegisterResponse> onRegistered)
        {
            var payload = new AccountRegisterPayload();
            payload.Data = new AccountRegisterPayloadData
            {
                DeviceID = deviceID,
                DeviceType = _settings.AuthenticationType,
                MidatorID = midatorID,
                RegisterNewsletter = registerNewsletter
            };
            _apiService.Post("/api/account/register", payload, onRegistered);
        }

        public void Verify(string deviceID, string midatorID, string midatorCode, bool rememberMe, ResponseHandler<AccountVerifyResponse> onVerified)
        {
            var payload = new AccountVerifyPayload();
            payload.Data = new AccountVerifyPayloadData
            {
                DeviceID = deviceID,
                DeviceType = _settings.AuthenticationType,
                MidatorID = midatorID,
                MidatorCode = midatorCode,
                RememberMe = rememberMe
            };
            _apiService.Post("/api/account/verify", payload, onVerified);
        }

        public void LogOut(string deviceID, string midatorID, ResponseHandler<AccountLogoutResponse> onLoggedOut)
        {
            var payload = new AccountLogoutPayload();
            payload.Data = new AccountLogoutPayloadData
            {
                DeviceID = deviceID,
                DeviceType = _settings.AuthenticationType,
                MidatorID = midatorID
            };
            _apiService.Post("/api/account/logout", payload, onLoggedOut);
        }

	    /// <summary>
	    /// Each call replaces both _loadout and _loadoutCallback, so only the latest edit's object
	    /// and handler are used when a reply arrives.
	    /// </summary>
	    public void EditLoadout(int id, int primaryID, int secondaryID, ResponseHandler<EditLoadoutResponse> onLoadoutEdited)
	    {
	        var payload = new EditLoadoutPayload();
	        payload.Data = new LoadoutData{ID = id, PrimaryID = primaryID, SecondaryID = secondaryID};
	        payload.Auth = _authenticationPayload;
	        _loadout = payload.Data;
	        _loadoutCallback = onLoadoutEdited;
	        _apiService.Post("/api/user/edit/loadout", payload, new ResponseHandler<EditLoadoutResponse>(this.OnLoadoutEdited));
	    }

	    /// <summary>
	    /// On success, OnPerkEdited writes the PerkID from the reply into the cached profile, not
	    /// the perkID that was requested.
	    /// </summary>
	    public void EditPerk(int perkID, ResponseHandler<EditPerkResponse> onPostComplete)
		{
			var payload = new EditPerkPayload();
			payload.Data = new EditPerkData{PerkID = perkID};
			payload.Auth = _authenticationPayload;
			_perkCallback = onPostComplete;
			_apiService.Post("/api/user/edit/perk", payload, new ResponseHandler<EditPerkResponse>(this.OnPerkEdited));
        }

        /// <summary>
        /// Same pattern as EditPerk: the AvatarID from the reply goes into the cached profile on
        /// success, then the stored handler runs.
        /// </summary>
        public void EditAvatar(int avatarID, ResponseHandler<EditAvatarResponse> onPostComplete)
        {
            var payload = new EditAvatarPayload();
            payload.Data = new EditAvatarData { AvatarID = avatarID };
            payload.Auth = _authenticationPayload;
            _avatarCallback = onPostComplete;
            _apiService.Post("/api/user/edit/avatar", payload, new ResponseHandler<EditAvatarResponse>(this.OnAvatarEdited));
        }

        /// <summary>
        /// Unlike perk and avatar edits, no wrapper or cache update follows, so the handler gets
        /// the raw reply.
        /// </summary>
        public void EditBadge(int badgeID, ResponseHandler<EditBadgeResponse> onEditBadge)
        {
            var payload = new EditBadgePayload();
            payload.Data = new BadgeData { BadgeID = badgeID };
            payload.Auth = _authenticationPayload;
            _apiService.Post("/api/user/edit/badge", payload, onEditBadge);
        }

        /// <summary>
        /// Shares _unlockBountyCallback and OnBountyUnlocked with the two collect methods, which
        /// use the same payload type and differ only in endpoint.
        /// </summary>
        public void UnlockBounty(int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete)
	    {
            var payload = new UnlockBountyPayload();
            payload.Data = new BountyData { SlotID = slotID };
            payload.Auth = _authenticationPayload;
            _unlockBountyCallback = onUnlockBountyComplete;
            _apiService.Post("/api/user/bounty/unlock", payload, new ResponseHandler<UnlockBountyResponse>(this.OnBountyUnlocked));
        }

	    /// <summary>
	    /// Reuses UnlockBountyPayload, so the body has the same shape as an unlock. Only the path
	    /// differs.
	    /// </summary>
	    public void CollectBounty(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete)
	    {
	        var payload = new UnlockBountyPayload();
	        payload.Data = new BountyData {SlotID = slotID};
	        payload.Auth = _authenticationPayload;
	        _unlockBountyCallback = onCollectBountyComplete;
	        _apiService.Post("/api/user/bounty/collect", payload, new ResponseHandler<UnlockBountyResponse>(OnBountyUnlocked));
	    }

        /// <summary>
        /// The playerID argument is sent as the notification token. The reply goes to an empty
        /// handler, so neither success nor failure reaches a caller.
        /// </summary>
        public void RegisterNotificationToken(string playerID)
        {
            var payload = new RegisterNotificationPayload();
            
            payload.Auth = _authenticationPayload;
            payload.Data = new RegisterNotificationData();
            payload.Data.NotificationToken = playerID;
            
            _apiService.Post("/api/user/register-notification-token", payload,
                new ResponseHandler<Response>(response =>
                {
                }));
        }

        /// <summary>
        /// With a playlist, fires the requesting signal and posts. On an unsuccessful reply, the
        /// failure signal gets r.Error.Message before the caller's handler runs, so Error must be
        /// present whenever Success is false. With a null playlist nothing is posted and the
        /// handler gets a prepared response with status -1.
        /// </summary>
        public void RequestGameServer(Playlist playlist, Region region, ResponseHandler<JoinGameResponse> onGameServerRequestCompleted)
		{
            if (playlist != null)
			{
				var payload = new JoinGameRegionPayload();
				payload.Auth = _authenticationPayload;
				payload.Data = new GameRegion
				{
					PlaylistID = playlist.ID,
					Region = region.GetCode()
				};
				// Fired before the post, so it precedes every reply, whether the reply succeeds or
				// fails.
				_requestingGameSignal?.Fire();
				_apiService.Post("/api/game/join", payload, new ResponseHandler<JoinGameResponse>((r) =>
				{
					if (!r.Success)
					{
						_requestingGameFailedSignal.Fire(r.Error.Message);
					}

					onGameServerRequestCompleted(r);
				}));
			}
			else
			{
				_logHandler.LogError("Unable to request server due to invalid playlist!");
                // This is the only path in this method where the handler is invoked with a null
                // check.
                onGameServerRequestCompleted?.Invoke(PrepareResponse<JoinGameResponse>(null, -1));
			}
        }

        /// <summary>
        /// Follows the same signal and failure pattern as RequestGameServer, but without a guard:
        /// region, mode, map and player limits go to the server as given.
        /// </summary>
        public void CreateCustomGame(Region region, int gameModeID, int mapID, int maxPlayerCount, bool isPrivate, bool allowSpectators,
            ResponseHandler<CreateGameResponse> onPostComplete)
        {
            
			var payload = new CreateGamePayload();
            payload.PayloadData = new CreateGamePayload.Data
            {
                Region = region.GetCode(),
                GameModeID = gameModeID,
                MapID = mapID,
                MaxPlayers = maxPlayerCount,
                IsPrivate = isPrivate,
                AllowSpectators = allowSpectators
            };
            payload.Auth = _authenticationPayload;
            _requestingGameSignal?.Fire();
            _apiService.Post("/api/game/create", payload, new ResponseHandler<CreateGameResponse>((r) => 
            { 
                if (!r.Success)
                {
                    _requestingGameFailedSignal.Fire(r.Error.Message);
                }
                onPostComplete(r);
            }));
        }

		/// <summary>
		/// Joins by room code always send ForceJoin as true. The room-ID overload below sends no
		/// such flag. Both post to the same join endpoint as RequestGameServer, each with its own
		/// payload type.
		/// </summary>
		public void JoinGame(string roomCode, ResponseHandler<JoinGameResponse> onPostComplete)
		{
			var payload = new JoinGameRoomPayload();
			payload.Data = new GameRoom
			{ 
				RoomCode = roomCode,
				ForceJoin = true
			};
			payload.Auth = _authenticationPayload;
			_requestingGameSignal?.Fire();
			_apiService.Post("/api/game/join", payload, new ResponseHandler<JoinGameResponse>((r) =>
			{
				if (!r.Success)
				{
					_requestingGameFailedSignal.Fire(r.Error.Message);
				}
				onPostComplete(r);
			}));
		}

        /// <summary>
        /// Join by numeric room ID. It raises the same requesting and failure signals as the other
        /// joins.
        /// </summary>
        public void JoinGame(int roomID, ResponseHandler<JoinGameResponse> onPostComplete)
        {
            var payload = new JoinGameRoomIDPayload();
            payload.Data = new GameRoomID
            {
	            RoomID = roomID
            };
            payload.Auth = _authenticationPayload;
			_requestingGameSignal?.Fire();
            _apiService.Post("/api/game/join", payload, new ResponseHandler<JoinGameResponse>((r) => 
            { 
                if (!r.Success)
                {
                    _requestingGameFailedSignal.Fire(r.Error.Message);
                }
                onPostComplete(r);
            }));
        }

        /// <summary>
        /// Raises the same requesting and failure signals as a join, so a listener cannot tell a
        /// search from a join by the signal alone.
        /// </summary>
        public void SearchGame(Region region, ResponseHandler<SearchGameResponse> onPostComplete)
        {
            var payload = new SearchGamePayload();
            payload.Data = new SearchGamePayload.DataPayload
            {
                Region = region.GetCode()
            };
            payload.Auth = _authenticationPayload;
			_requestingGameSignal?.Fire();
			_apiService.Post("/api/game/search", payload, new ResponseHandler<SearchGameResponse>((r) => 
            { 
                if (!r.Success)
                {
                    _requestingGameFailedSignal.Fire(r.Error.Message);
                }
                onPostComplete(r);
            }));
        }

        /// <summary>
        /// The payment currency is always CurrencyType.GC, sent as the enum's name through
        /// ToString, not as its number. The reply takes the shared bounty path through
        /// OnBountyUnlocked.
        /// </summary>
        public void CollectBountyWithCurrency(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete)
        {
            var payload = new CollectBountyWithCurrencyPayload();
            payload.Data = new CollectBountyData { SlotID = slotID, Payment = new CollectBountyPaymentData { Currency = CurrencyType.GC.ToString() } };
            payload.Auth = _authenticationPayload;
            _unlockBountyCallback = onCollectBountyWithCurrencyComplete;
            _apiService.Post("/api/user/bounty/collect-with-currency", payload, new ResponseHandler<UnlockBountyResponse>(OnBountyUnlocked));
        }

        /// <summary>
        /// The reply goes straight to the caller. No inventory update is applied here, unlike
        /// bounty and directive collection.
        /// </summary>
        public void CollectChallenge(int challengeID, ResponseHandler<CollectChallengeResponse> onCollectChallenge)
        {
            var payload = new CollectChallengePayload();
            payload.Data = new CollectChallengeData { ID = challengeID };
            payload.Auth = _authenticationPayload;
            _apiService.Post("/api/user/challenge/collect", payload, onCollectChallenge);
        }

        /// <summary>
        /// Posts only the auth payload to the leaderboard path and passes the reply through.
        /// </summary>
        public void GetCurrentSeason(ResponseHandler<CurrentSeasonResponse> onCurrentSeasonReceived)
        {
            var payload = new GenericAuthPayload { Auth = _authenticationPayload };
            _apiService.Post("/api/leaderboard/current-season", payload, onCurrentSeasonReceived);
        }

	    /// <summary>
	    /// Collect and skip both finish in OnDirectivesUpdated. Refresh uses the same callback
	    /// field but runs OnDirectivesRefreshed first.
	    /// </summary>
	    public void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
	    {
	        _directiveCallback = onResponse;
	        var payload = new DirectivePayload {Data = new DirectiveIDData {DirectiveID = directiveID}, Auth = _authenticationPayload};
	        _apiService.Post("/api/user/directive/collect", payload, new ResponseHandler<DirectiveResponse>(OnDirectivesUpdated));
	    }

        public void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
        {
            _directiveCallback = onResponse;
            var payload = new DirectivePayload { Data = new DirectiveIDData { DirectiveID = directiveID }, Auth = _authenticationPayload };
            _apiService.Post("/api/user/directive/skip", payload, new ResponseHandler<DirectiveResponse>(this.OnDirectivesUpdated));
        }
		
		/// <summary>
		/// The body carries only the auth payload. The reply path clears the active flags before
		/// inventory updates are applied.
		/// </summary>
		public void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse)
		{
			_directiveCallback = onResponse;
			var payload = new GenericAuthPayload { Auth = _authenticationPayload };
			_apiService.Post("/api/user/directive/refresh", payload, new ResponseHandler<DirectiveResponse>(this.OnDirectivesRefreshed));
		}

        /// <summary>
        /// OnPendingRewards reads InventoryUpdates under response.Data, not the top-level property
        /// that the bounty and clan replies use.
        /// </summary>
        public void GetPendingRewards(ResponseHandler<PendingRewardsResponse> onResponse)
        {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        _pendingRewardsCallback = onResponse;
	        _apiService.Post("/api/user/rewards", payload,
		        new ResponseHandler<PendingRewardsResponse>(OnPendingRewards));
        }

		/// <summary>
		/// The user ID goes in the path, not the body: for user 42 the endpoint is
		/// /api/user/42/data.
		/// </summary>
		public void GetUserData(int userID, ResponseHandler<UserDataResponse> onResponse)
		{
			var payload = new GenericAuthPayload { Auth = _authenticationPayload };
			var endpoint = string.Format("/api/user/{0}/data", userID);
			_apiService.Post(endpoint, payload, onResponse);
		}

		/// <summary>
		/// Friend actions put the target user's ID in the path, for example /api/friend/42/add, and
		/// send only the auth payload. Replies go straight to the caller.
		/// </summary>
		public void AddFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse)
		{
			var payload = new GenericAuthPayload { Auth = _authenticationPayload };
			var endpoint = string.Format("/api/friend/{0}/add", userID);
			_apiService.Post(endpoint, payload, onResponse);
		}
        
		public void RemoveFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse)
		{
			var payload = new GenericAuthPayload { Auth = _authenticationPayload };
			var endpoint = string.Format("/api/friend/{0}/remove", userID);
			_apiService.Post(endpoint, payload, onResponse);
		}

		public void AcceptFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse)
		{
			var payload = new GenericAuthPayload { Auth = _authenticationPayload };
			var endpoint = string.Format("/api/friend/{0}/request/accept", userID);
			_apiService.Post(endpoint, payload, onResponse);
		}

		public void DenyFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse)
		{
			var payload = new GenericAuthPayload { Auth = _authenticationPayload };
			var endpoint = string.Format("/api/friend/{0}/request/deny", userID);
			_apiService.Post(endpoint, payload, onResponse);
		}        

        /// <summary>
        /// Sends external friend IDs as unsigned 64-bit values, together with the platform type
        /// they belong to.
        /// </summary>
        public void UploadFriends(ulong[] friends, string platformType, ResponseHandler<RequestFriendResponse> onResponse)
        {
            var payload = new UploadFriendsPayload
            {
                Auth = _authenticationPayload,
                Data = new UploadFriendsData()
                {
                    FriendIDs = friends,
                    PlatformType = platformType
                }
            };
            _apiService.Post("/api/friend/upload", payload, onResponse);
        }

		/// <summary>
		/// Wraps the single ID in a one-element array, so both overloads send the same payload
		/// shape.
		/// </summary>
		public void GameInvite(int userID, int roomID, ResponseHandler<Response> onResponse)
		{
			GameInvite(new []{userID}, roomID, onResponse);
		}
		
		public void GameInvite(int[] userIDs, int roomID, ResponseHandler<Response> onResponse)
		{
			var payload = new GameInvitePayload
			{
				Auth = _authenticationPayload,
				Data = new GameInviteData
				{
					RoomID = roomID,
					FriendIDs = userIDs
				}
			};
			_apiService.Post("/api/friend/game/invite", payload, onResponse);
		}

	    /// <summary>
	    /// Reuses SearchUserData as the request body with only Alias set. APIPost hands the handler
	    /// an array of matches.
	    /// </summary>
	    public void SearchUser(string alias, APIResponseHandler<SearchUserData[]> onResponse)
	    {
	        var payload = new SearchUserPayload{Auth = _authenticationPayload, Data = new SearchUserData{Alias = alias}};
	        _apiService.APIPost("/api/user/search", payload, onResponse);
	    }

	    /// <summary>
	    /// The free-text query is sent in the ClanName field.
	    /// </summary>
	    public void SearchClan(string searchQuery, ResponseHandler<SearchClanResponse> onSearched)
	    {
	        var payload = new SearchClanPayload {Auth = _authenticationPayload, Data = new SearchClanData {ClanName = searchQuery}};
	        _apiService.Post("/api/clan/search", payload, onSearched);
	    }

	    /// <summary>
	    /// Copies the clan fields into the request, including Name and tag, which EditClan does not
	    /// send. On success, OnCreateClan applies the reply's inventory updates before calling
	    /// back.
	    /// </summary>
	    public void CreateClan(ClanData clan, ResponseHandler<CreateClanResponse> onResponse)
	    {
	        var payload = new CreateClanPayload {Auth = _authenticationPayload, Data = new CreateClanData {Name = clan.Name, Motto = clan.Motto, Tag = clan.tag, MinValor = clan.MinValor, LocationID = clan.LocationID, ClanType = clan.ClanType, TagSymbol = clan.TagSymbol, TagColor1 = clan.TagColor1, TagColor2=clan.TagColor2}};
	        _createClanCallback = onResponse;
	        _apiService.Post("/api/clan/create", payload, new ResponseHandler<CreateClanResponse>(OnCreateClan));
	    }

	    /// <summary>
	    /// Sends the clan ID and the editable fields. Name and tag are left out and go through
	    /// EditClanName instead. No cache update follows.
	    /// </summary>
	    public void EditClan(ClanData clan, ResponseHandler<EditClanResponse> onResponse)
	    {
	        var payload = new EditClanPayload {Auth = _authenticationPayload, Data = new EditClanData {ClanID = clan.ClanID, Motto = clan.Motto, MinValor = clan.MinValor, LocationID = clan.LocationID, ClanType = clan.ClanType, TagSymbol = clan.TagSymbol, TagColor1 = clan.TagColor1, TagColor2 = clan.TagColor2}};
	        _apiService.Post("/api/clan/edit", payload, onResponse);
	    }

	    /// <summary>
	    /// Renames the clan through its own endpoint. On success, OnEditClanName applies the
	    /// reply's inventory updates.
	    /// </summary>
	    public void EditClanName(int clanID, string clanName, ResponseHandler<EditClanNameResponse> onResponse)
	    {
	        var payload = new EditClanNamePayload {Auth = _authenticationPayload, Data = new EditClanNameData {ClanID = clanID, Name = clanName}};
	        _editClanNameCallback = onResponse;
	        _apiService.Post("/api/clan/edit-name", payload, new ResponseHandler<EditClanNameResponse>(OnEditClanName));
	    }

	    public void GetSuggestedClans(ResponseHandler<SearchClanResponse> onResponse)
	    {
            var payload = new GenericAuthPayload { Auth = _authenticationPayload };
	        _apiService.Post("/api/clan/get-suggested", payload, onResponse);
	    }

	    /// <summary>
	    /// Actions on a specific clan put its ID in the path: for clan 7, join posts to
	    /// /api/clan/7/join.
	    /// </summary>
	    public void JoinClan(int clanID, ResponseHandler<Response> onResponse)
	    {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        var endpoint = string.Format("/api/clan/{0}/join", clanID);
	        _apiService.Post(endpoint, payload, onResponse);
	    }

	    public void LeaveClan(ResponseHandler<Response> onResponse)
        {
            var payload = new GenericAuthPayload { Auth = _authenticationPayload };
            _apiService.Post("/api/clan/leave", payload, onResponse);
        }

	    public void GetClanData(int clanID, ResponseHandler<GetClanDataResponse> onResponse)
	    {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        var endpoint = string.Format("/api/clan/{0}/data", clanID);
	        _apiService.Post(endpoint, payload, onResponse);
	    }

	    public void AcceptClanInvite(int clanID, ResponseHandler<Response> onResponse)
	    {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        var endpoint = string.Format("/api/clan/{0}/accept-invite", clanID);
	        _apiService.Post(endpoint, payload, onResponse);
	    }

	    public void DenyClanInvite(int clanID, ResponseHandler<Response> onResponse)
	    {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        var endpoint = string.Format("/api/clan/{0}/deny-invite", clanID);
	        _apiService.Post(endpoint, payload, onResponse);
	    }

	    /// <summary>
	    /// Member actions put the target user's ID in the path under /api/clan/members/ and send no
	    /// clan ID.
	    /// </summary>
	    public void AcceptClanMember(int userID, ResponseHandler<Response> onResponse)
	    {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        var endpoint = string.Format("/api/clan/members/{0}/accept", userID);
	        _apiService.Post(endpoint, payload, onResponse);
	    }

	    public void DenyClanMember(int userID, ResponseHandler<Response> onResponse)
	    {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        var endpoint = string.Format("/api/clan/members/{0}/deny", userID);
	        _apiService.Post(endpoint, payload, onResponse);
	    }

	    public void RemoveClanMember(int userID, ResponseHandler<Response> onResponse)
	    {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        var endpoint = string.Format("/api/clan/members/{0}/remove", userID);
	        _apiService.Post(endpoint, payload, onResponse);
	    }

	    public void InviteClanMember(int userID, ResponseHandler<Response> onResponse)
	    {
	        var payload = new GenericAuthPayload {Auth = _authenticationPayload};
	        var endpoint = string.Format("/api/clan/members/{0}/invite", userID);
	        _apiService.Post(endpoint, payload, onResponse);
	    }
        
        /// <summary>
        /// Sends the whole item array as Data. OnPilotItemEquipped applies the reply's singular
        /// InventoryUpdate property.
        /// </summary>
        public void EquipPilotItems(EquipPilotItemData[] items, ResponseHandler<EquipPilotItemResponse> onResponse)
        {
	        _equipPilotItemCallback = onResponse;
            var payload = new EquipPilotItemPayload{Auth = _authenticationPayload, Data = items};
            _apiService.Post("/api/user/equip", payload, new ResponseHandler<EquipPilotItemResponse>(OnPilotItemEquipped));
        }

		/// <summary>
		/// The preferences object goes out as Data unchanged, and the reply is passed straight
		/// through.
		/// </summary>
		public void SaveUserPreferences(RemoteUserPreferences preferences, ResponseHandler<Response> onResponse)
		{
            var payload = new UserPreferencesPayload{Auth = _authenticationPayload, Data = preferences};
            _apiService.Post("/api/user/save-preferences", payload, onResponse);
		}

        /// <summary>
        /// Posts to store/get and passes the reply through without touching the cache.
        /// </summary>
        public void RefreshDynamicStore(ResponseHandler<GetDynamicStoreResponse> callback)
        {
            var payload = new GenericAuthPayload {Auth = _authenticationPayload};
            _apiService.Post("/api/user/store/get", payload, callback);
        }

        /// <summary>
        /// Casts the enum to its underlying int, so the server receives the enum's numeric value in
        /// Currency.
        /// </summary>
        public void PurchaseWithGameCurrency(StoreBundleItemType currencyType, int bundleID, ResponseHandler<PurchaseWithGameCurrencyResponse> callback)
        {
            PurchaseWithGameCurrency((int)currencyType, bundleID, callback);
        }

        public void PurchaseWithGameCurrency(int bundleItemType, int bundleID, ResponseHandler<PurchaseWithGameCurrencyResponse> callback)
        {
            var payload = new PurchaseWithGameCurrencyPayload
            {
	            Auth = _authenticationPayload,
	            Data = new PurchaseWithGameCurrencyPayloadData
	            {
					Currency = bundleItemType,
		            BundleID = bundleID
	            }
            };
            _apiService.Post("/api/user/purchase/with-game-currency", payload, callback);
        }

        /// <summary>
        /// Goes through StorePost on a path with no /api prefix, unlike the game endpoints. This
        /// overload also sends a platform account ID and a language and takes a plain Response
        /// handler.
        /// </summary>
        public void InitializePurchase(string retailer, int bundleID, ulong steamID, string language, ResponseHandler<Response> callback)
        {
            var payload = new InitializePurchasePayload
            {
                Auth = _authenticationPayload,
                Data = new InitializePurchasePayloadData
                {
                    BundleID = bundleID,
                    Retailer = retailer,
                    SteamID = steamID,
                    Language = language
                }
            };
            _apiService.StorePost("/purchase/initialize", payload, callback);
        }

        /// <summary>
        /// Sends only the bundle and the retailer and expects InitializePurchaseResponse. The
        /// platform account ID and language keep their defaults.
        /// </summary>
        public void InitializePurchase(string retailer, int bundleID, ResponseHandler<InitializePurchaseResponse> callback)
        {
            var payload = new InitializePurchasePayload
            {
                Auth = _authenticationPayload,
                Data = new InitializePurchasePayloadData
                {
                    BundleID = bundleID,
                    Retailer = retailer
                }
            };
            _apiService.StorePost("/purchase/initialize", payload, callback);
        }

        /// <summary>
        /// Receipt-based verification that passes an explicit 60000 ms timeout to StorePost. The
        /// other overload leaves the timeout to StorePost.
        /// </summary>
        public void VerifyPurchase(string retailer, string receipt, ulong orderID, string transactionID, string appsFlyerID, string advertisingID, ResponseHandler<VerifyPurchaseResponse> callback)
        {
            var payload = new VerifyPurchasePayload
            {
                Auth = _authenticationPayload,
                Data = new VerifyPurchasePayloadData
                {
                    Receipt = receipt,
                    TransactionID = transactionID,
	                Retailer = retailer,
	                OrderID = orderID,
	                AppsFlyerID = appsFlyerID,
					AdvertisingID = advertisingID
				}
            };
            _apiService.StorePost("/purchase/verify/", payload, callback, 60000);
        }
		
		/// <summary>
		/// Carries the authorization result in TransactionID as the text "true" or "false", not as
		/// a transaction identifier.
		/// </summary>
		public void VerifyPurchase(string retailer, bool isAuthorized, ulong steamID, int bundleID, ulong orderID, ResponseHandler<VerifyPurchaseResponse> callback)
		{
			var payload = new VerifyPurchasePayload
			{
				Auth = _authenticationPayload,
				Data = new VerifyPurchasePayloadData
				{
					Retailer = retailer,
					OrderID = orderID,
					TransactionID = isAuthorized ? "true" : "false",
					SteamID = steamID,
					BundleID = bundleID
				}
			};
            _apiService.StorePost("/purchase/verify/", payload, callback);
		}

        /// <summary>
        /// Redeeming goes to the game API path through Post, not StorePost, with the order ID and
        /// transaction ID in Data.
        /// </summary>
        public void RedeemPurchase(ulong orderID, string transactionID, ResponseHandler<RedeemPurchaseResponse> callback)
		{
            var payload = new RedeemPurchasePayload
            {
                Auth = _authenticationPayload,
                Data = new RedeemPurchasePayloadData()
                {
                    OrderID = orderID,
					TransactionID = transactionID
                }
			};
			_apiService.Post("/api/user/purchase/redeem", payload, callback);
		}

        /// <summary>
        /// The handler is stored before the post. On success, OnChromaCollected applies the reply's
        /// inventory updates.
        /// </summary>
        public void CollectChromaPromotion(ResponseHandler<CollectChromaResponse> onResponse)
        {
            _collectChromaCallback = onResponse;
            var payload = new GenericAuthPayload { Auth = _authenticationPayload };
            _apiService.Post("/api/user/chroma", payload, new ResponseHandler<CollectChromaResponse>(this.OnChromaCollected));
        }

        #endregion ClientAPIService Implementation
        
        #region Private Methods

        /// <summary>
        /// Success is checked before Data is read. The caller's handler runs either way, after the
        /// cache has taken any rewards.
        /// </summary>
        private void OnPendingRewards(PendingRewardsResponse response)
	    {
	        if (response.Success)
	        {
	            _playerCache.ProcessInventoryUpdates(response.Data.InventoryUpdates);
	        }

	        _pendingRewardsCallback?.Invoke(response);
	    }

	    /// <summary>
	    /// The cache is updated only when the user already has at least one loadout, so an empty or
	    /// missing Loadouts array leaves it untouched even on success. The handler runs in every
	    /// case.
	    /// </summary>
	    private void OnLoadoutEdited(EditLoadoutResponse response)
	    {
			if (response.Success && _playerCache != null
               && _playerCache.UserData != null && _playerCache.UserData.Loadouts != null
               && _playerCache.UserData.Loadouts.Length > 0)
            {
	            // If the reply carries loadout 3 with primary 10 and secondary 20, _loadout takes
	            // those values even when they differ from the request, and SetLoadout then
	            // receives that object.
	            _loadout.ID = response.Data.LoadoutID;
	            _loadout.PrimaryID = response.Data.PrimaryID;
                _loadout.SecondaryID = response.Data.SecondaryID;
                _playerCache.SetLoadout(_loadout);
            }
            _loadoutCallback?.Invoke(response);
        }

	    /// <summary>
	    /// The cached profile is changed only on success and only when the cache, UserData and
	    /// Profile all exist.
	    /// </summary>
	    private void OnPerkEdited(EditPerkResponse response)
		{
			if (response.Success && _playerCache != null && _playerCache.UserData != null && _playerCache.UserData.Profile != null)
			{
				_playerCache.UserData.Profile.PerkID = response.Data.PerkID;
			}
			_perkCallback?.Invoke(response);
		}

        private void OnAvatarEdited(EditAvatarResponse response)
        {
            if (response.Success && _playerCache != null && _playerCache.UserData != null && _playerCache.UserData.Profile != null)
            {
                _playerCache.UserData.Profile.AvatarID = response.Data.AvatarID;
            }
            _avatarCallback?.Invoke(response);
        }

        /// <summary>
        /// The profile checks gate the update even though only inventory is touched, so a cache
        /// with no profile skips it.
        /// </summary>
        private void OnBountyUnlocked(UnlockBountyResponse response)
        {
            if (response.Success && _playerCache != null && _playerCache.UserData != null && _playerCache.UserData.Profile != null)
            {
                _playerCache.ProcessInventoryUpdates(response.InventoryUpdates);
            }
            _unlockBountyCallback?.Invoke(response);
        }

        /// <summary>
        /// Only HTTP 200 is handled. With APISuccess, the reply's auth becomes the session, and if
        /// the cache and server time exist, the token, channel, JWT and clock are stored, the JWT
        /// goes to the API service, and the notification connection is reopened. UserAuthenticated
        /// fires for any 200 reply. The caller's handler runs for every reply and is then cleared.
        /// </summary>
        private void OnAuthenticationReceived(AccountAccessResponse response)
		{
            _logHandler.Log("Account/Access response: {0}", response);
            if (response.StatusCode == (int)HttpStatusCode.OK)
            {
                if (response.APISuccess)
                {
                    // Overwrites the session even when the reply carries no Auth, which leaves the
                    // session null.
                    _authenticationPayload = response.Data.Auth;
					if (_authenticationPayload != null && _playerCache != null && _serverTime != null)
					{
						_playerCache.UserToken = _authenticationPayload.UserToken;
						_playerCache.NotificationChannel = response.Data.NotificationChannel;
						_playerCache.UserJWT = response.Data.JWT;
						// ConnectRTN reads UserJWT and NotificationChannel from the cache, so both
						// are set before it runs.
						_apiService.JWTAuthToken = _playerCache.UserJWT;
						// The server's current time is stored so that ServerTime can be based on
						// the server clock.
						_serverTime.ServerTimestamp = response.Data.CurrentTime;
						_logHandler.SetUserID(_authenticationPayload.UserID);
						ConnectRTN();
					}
					else
					{
						_logHandler.LogError("Unable to authenticate user! StatusCode: {0}", response.StatusCode);
					}
                }
                // When APISuccess is false, the previous session, if there is one, stays in place
                // and its ID is reported. With no session, -1 is reported.
                UserAuthenticated?.Invoke(_authenticationPayload != null ? _authenticationPayload.UserID : -1);
            }
            // Runs for non-200 replies too, so callers must check the status themselves.
            _authenticateHandler?.Invoke(response);
			_authenticateHandler = null;
		}

		/// <summary>
		/// Connects to the notification server with the session's JWT and channel, replacing an
		/// earlier session's connection. Each event that the listeners handle fires
		/// RTNEventReceivedSignal on the main loop, its payload read as the type they expect.
		/// </summary>
		private void ConnectRTN()
		{
			// Closing first means a re-authentication never leaves two sockets open.
			_rtnService?.Close();
			_rtnService = null;
			// An empty RTNURL leaves the client with no notification connection at all.
			if (string.IsNullOrEmpty(_settings.RTNURL))
			{
				return;
			}

			var rtnService = new RTNService(_logHandler);
			// The JWT and the channel go as query parameters on the WebSocket connection.
			var options = new WebSocketClient.Options
			{
				Query = new Dictionary<string, string> { { "jwt_token", _playerCache.UserJWT }, { "channel", _playerCache.NotificationChannel } }
			};
			// A false return counts as a failed connection: the error is logged and _rtnService
			// stays null.
			if (!rtnService.Connect(_settings.RTNURL, options))
			{
				_logHandler.LogError("Unable to connect to the notification server at {0}", _settings.RTNURL);
				// Stops the attempts that go on in the background.
				rtnService.Close();
				return;
			}

			// Registers one handler per event name in RTNEvents. Each closure captures its own
			// name and payload type from locals.
			foreach (KeyValuePair<string, Type> rtnEvent in RTNEvents)
			{
				string eventName = rtnEvent.Key;
				Type payloadType = rtnEvent.Value;
				// A JToken payload is converted to the registered type. Any other payload is
				// forwarded unconverted.
				rtnService.On(eventName, data => _callbackDispatcher.Dispatch(() => _rtnEventReceivedSignal?.Fire(eventName, data is JToken token ? token.ToObject(payloadType) : data)));
			}
			// Stored only after every handler is registered, so _rtnService never holds a
			// connection without listeners.
			_rtnService = rtnService;
			_logHandler.Log("Connected to the notification server on channel {0}", _playerCache.NotificationChannel);
		}

		/// <summary>
		/// On success with data, replaces the cached UserData as a whole. An unsuccessful reply is
		/// neither logged nor cached here.
		/// </summary>
		private void OnInitializeReceived(GetUserDataResponse response)
		{
			if (response.Success)
			{
				var userData = response.Data;
				if (userData != null && _playerCache != null)
				{
                    _playerCache.UserData = userData;
				}
				else
				{
					_logHandler.LogError("Unable to retrieve user data! Error: {0}", response.Error);
				}
			}

			// Fires before the caller's handler and regardless of success, so listeners must check
			// the cache themselves.
			UserDataReceived?.Invoke();
			_initializeHandler?.Invoke(response);
			_initializeHandler = null;
		}
        
        /// <summary>
        /// Has the shape of a RemoteCertificateValidationCallback. A name mismatch or a missing
        /// certificate is rejected at once. With other chain errors, each chain status except
        /// RevocationStatusUnknown triggers a rebuild of the chain, and the first failed build
        /// rejects. With no policy errors, or with only unknown-revocation statuses, the
        /// certificate is accepted.
        /// </summary>
        public bool OnSSLValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var isValid = true;

            // Either flag alone is enough for rejection, and both are tested with a single mask.
            if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
            {
                _logHandler.LogError("Certificate rejected. PolicyErrors: {0}", sslPolicyErrors);
                return false;
            }
            
            // The hash and the certificate details are logged on every check that gets past the
            // first test.
            var certHash = certificate.GetCertHashString();
            _logHandler.Log("Cert Hash: {0} Cert: {1} Chain: {2} PolicyErrors: {3}", certHash, certificate, chain, sslPolicyErrors);

            // When sslPolicyErrors is None, the loop is skipped and the method returns true.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                _logHandler.Log("Num chain: {0}", chain.ChainStatus.Length);
                for(int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    var status = chain.ChainStatus[i];
                    _logHandler.Log("Chain status: {0} Info: {1}", status.Status, status.StatusInformation);
                    // An unknown revocation status is tolerated and does not cause a rebuild.
                    if (chain.ChainStatus[i].Status == X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        continue;
                    }

                    // The rebuild checks revocation online for every certificate in the chain,
                    // allows up to ten minutes to retrieve revocation data, and uses no
                    // verification exemptions.
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 10, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                    // The policy is the same on each pass. A failed build stops the loop with a
                    // rejection, and a successful build moves on to the next status.
                    var chainIsValid = chain.Build((X509Certificate2) certificate);
                    if (!chainIsValid)
                    {
                        _logHandler.LogError("Chain build failed");
                        //Cert is not good, hackers abound!
                        isValid = false;
                        break;
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Unlike the profile wrappers, this wrapper and the ones below read _playerCache without a
        /// null check, so a present cache is required.
        /// </summary>
        private void OnCreateClan(CreateClanResponse response)
        {
            if (response.Success)
            {
                _playerCache.ProcessInventoryUpdates(response.InventoryUpdates);
            }
            _createClanCallback?.Invoke(response);
        }

        private void OnEditClanName(EditClanNameResponse response)
        {
            if (response.Success)
            {
                _playerCache.ProcessInventoryUpdates(response.InventoryUpdates);
            }
            _editClanNameCallback?.Invoke(response);
        }

        private void OnChromaCollected(CollectChromaResponse response)
        {
            if (response.Success)
            {
                _playerCache.ProcessInventoryUpdates(response.InventoryUpdates);
            }
            _collectChromaCallback?.Invoke(response);
        }

        /// <summary>
        /// Reads the singular InventoryUpdate property, as OnDirectivesUpdated does, not
        /// InventoryUpdates.
        /// </summary>
        private void OnPilotItemEquipped(EquipPilotItemResponse response)
        {
            if (response.Success)
            {
                _playerCache.ProcessInventoryUpdates(response.InventoryUpdate);
            }
            _equipPilotItemCallback?.Invoke(response);
        }

	    /// <summary>
	    /// Shared by collect, skip and refresh: the inventory update is applied on success, then
	    /// the stored directive handler runs.
	    /// </summary>
	    private void OnDirectivesUpdated(DirectiveResponse response)
	    {
	        if (response.Success)
	        {
		        _playerCache.ProcessInventoryUpdates(response.InventoryUpdate);
	        }
	        _directiveCallback?.Invoke(response);
	    }
	    
		/// <summary>
		/// On success, every cached directive is marked inactive before OnDirectivesUpdated applies
		/// the reply's inventory update and calls back. On failure the cache is left as it was.
		/// </summary>
		private void OnDirectivesRefreshed(DirectiveResponse response)
		{
			if (response.Success)
			{
				//Clear existing data before processing results
				var existingDirectives = _playerCache.UserData.Directives;
				// Requires UserData and its Directives array to be present. An empty array marks
				// nothing.
				for (int i = 0; i < existingDirectives.Length; i++)
				{
					existingDirectives[i].IsActive = false;
				}
			}
			OnDirectivesUpdated(response);
		}
        #endregion Private Methods
    }
}
