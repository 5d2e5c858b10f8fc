/*
 * Declares the client's web API: a generic Post for any Payload and Response pair, plus one method
 * per operation. The operations cover connection and game servers, account access, loadouts,
 * rewards, friends, invites, store purchases, clans and preferences. Most calls report through a
 * ResponseHandler of a specific Response type, while Resume and SearchUser use APIResponseHandler
 * with a data type instead. Two events round it out, UserAuthenticated carrying an int user ID and
 * UserDataReceived with no arguments, along with two read-only properties.
 */
using Source.Core.Caches;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Clan;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses.Game;
using Source.Core.WebServices.Responses.Store;
using Source.Core.WebServices.Responses.User;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Payloads.User;
using SYBEVAN.WebServices.Data;

namespace Source.Core.WebServices
{
    public delegate void UserAuthenticatedHandler(int userID);
    public delegate void UserDataReceivedHandler();

    /// <summary>
    /// Invalid = -1 sits outside 0..Count-1, and Count = 5 equals the number of real regions, so 0
    /// to 4 spans NA through AU.
    /// </summary>
    public enum Region : int
    {
        Invalid = -1,
        NA = 0,
        SA = 1,
        EU = 2,
        AP = 3,
        AU = 4,
        Count = 5,
    }

    public interface IClientAPIService
    {
        event UserAuthenticatedHandler UserAuthenticated;
        event UserDataReceivedHandler UserDataReceived;

        AuthPayload ClientAuthenicationPayload { get; }
        string PlatformURL { get; }

        /// <summary>
        /// TPayload must derive from Payload and TResponse from Response, and the handler is typed
        /// to TResponse.
        /// </summary>
        void Post<TPayload, TResponse>(string endpoint, TPayload payload, ResponseHandler<TResponse> responseHandler) where TPayload : Payload
            where TResponse : Response;
        /// <summary>
        /// Takes a response and an integer status code and returns the same type T, so callers keep
        /// the concrete response type without a cast.
        /// </summary>
        T PrepareResponse<T>(T response, int statusCode) where T : Response;

        void Connect(ResponseHandler<Response> onConnected);
        /// <summary>
        /// Takes a Playlist object and a Region, whereas CreateCustomGame takes raw integer IDs for
        /// mode, map and player count.
        /// </summary>
        void RequestGameServer(Playlist playlist, Region region, ResponseHandler<JoinGameResponse> onGameServerRequestCompleted);
        void CreateCustomGame(Region region, int gameModeID, int mapID, int maxPlayerCount, bool isPrivate, bool allowSpectators, ResponseHandler<CreateGameResponse> onPostComplete);
        /// <summary>
        /// A string argument picks this room-code overload, and an int picks the room-ID one below.
        /// </summary>
        void JoinGame(string roomCode, ResponseHandler<JoinGameResponse> onPostComplete);
        void JoinGame(int roomID, ResponseHandler<JoinGameResponse> onPostComplete);
        void SearchGame(Region region, ResponseHandler<SearchGameResponse> onPostComplete);

        void Authenticate(string deviceID, string midatorID, string midatorToken, ResponseHandler<AccountAccessResponse> onAuthenticated);
        /// <summary>
        /// Unlike Authenticate, this needs only an integer user ID, with no device or token
        /// strings.
        /// </summary>
        void AuthenticateOffline(int userID, ResponseHandler<AccountAccessResponse> onAuthenticated);
        void Initialize(ResponseHandler<GetUserDataResponse> onInitialized);
        void Resume(APIResponseHandler<UserData> onResumed);
        void CheckPlatform(string deviceID, string platformID, string platformType, ResponseHandler<AccountCheckPlatformResponse> onPlatformChecked);
        void Switch(string deviceID, string platformID, string platformType, ResponseHandler<AccountSwitchResponse> onSwitched);
        void LogIn(string deviceID, string midatorID, ResponseHandler<AccountLoginResponse> onLoggedIn);
        void Register(string deviceID, string midatorID, bool registerNewsletter, ResponseHandler<AccountRegisterResponse> onRegistered);
        void Verify(string deviceID, string midatorID, string midatorCode, bool rememberMe, ResponseHandler<AccountVerifyResponse> onVerified);
        void LogOut(string deviceID, string midatorID, ResponseHandler<AccountLogoutResponse> onLoggedOut);
        void EditLoadout(int id, int primaryID, int secondaryID, ResponseHandler<EditLoadoutResponse> onLoadoutEdited);
        void EditPerk(int perkID, ResponseHandler<EditPerkResponse> onPostComplete);
        void EditAvatar(int avatarID, ResponseHandler<EditAvatarResponse> onPostComplete);
        void EditBadge(int badgeID, ResponseHandler<EditBadgeResponse> onEditBadge);
        void UnlockBounty(int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete);
        void CollectBounty(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete);
        /// <summary>
        /// UnlockBounty, CollectBounty and this call all take a slot ID and report an
        /// UnlockBountyResponse.
        /// </summary>
        void CollectBountyWithCurrency(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete);
        void CollectChallenge(int challengeID, ResponseHandler<CollectChallengeResponse> onCollectChallenge);
        void GetCurrentSeason(ResponseHandler<CurrentSeasonResponse> onCurrentSeasonReceived);

        void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse);
        void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse);
        void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse);
        void GetPendingRewards(ResponseHandler<PendingRewardsResponse> onResponse);
        void GetUserData(int userID, ResponseHandler<UserDataResponse> onResponse);

        void AddFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse);
        void RemoveFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse);
        void AcceptFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse);
        /// <summary>
        /// Friend IDs here are ulong, unlike the int user IDs of the other friend calls.
        /// </summary>
        void UploadFriends(ulong[] friends, string platformType, ResponseHandler<RequestFriendResponse> onResponse);
        void DenyFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse);

        void GameInvite(int userID, int roomID, ResponseHandler<Response> onResponse);
        /// <summary>
        /// Array form of GameInvite, with the same room ID and handler type as the single-user
        /// form.
        /// </summary>
        void GameInvite(int[] userIDs, int roomID, ResponseHandler<Response> onResponse);

        void SearchUser(string alias, APIResponseHandler<SearchUserData[]> onResponse);

        void RefreshDynamicStore(ResponseHandler<GetDynamicStoreResponse> callback);
        /// <summary>
        /// A StoreBundleItemType argument picks this overload and an int picks the next. A literal
        /// 0 picks the int form, since an exact int match beats converting 0 to an enum.
        /// </summary>
        void PurchaseWithGameCurrency(StoreBundleItemType currencyType, int bundleID, ResponseHandler<PurchaseWithGameCurrencyResponse> callback);
        void PurchaseWithGameCurrency(int bundleItemType, int bundleID, ResponseHandler<PurchaseWithGameCurrencyResponse> callback);
        /// <summary>
        /// The two InitializePurchase overloads differ in result type: this one reports a plain
        /// Response, the other an InitializePurchaseResponse.
        /// </summary>
        void InitializePurchase(string retailer, int bundleID, ulong steamID, string language, ResponseHandler<Response> callback);
        void InitializePurchase(string retailer, int bundleID, ResponseHandler<InitializePurchaseResponse> callback);
        /// <summary>
        /// This form takes receipt and transaction strings, while the next takes an isAuthorized
        /// flag, steamID and bundleID; both report a VerifyPurchaseResponse.
        /// </summary>
        void VerifyPurchase(string retailer, string receipt, ulong orderID, string transactionID, string appsFlyerID, string advertisingID, ResponseHandler<VerifyPurchaseResponse> callback);
        void VerifyPurchase(string retailer, bool isAuthorized, ulong steamID, int bundleID, ulong orderID, ResponseHandler<VerifyPurchaseResponse> callback);
        void RedeemPurchase(ulong orderID, string transactionID, ResponseHandler<RedeemPurchaseResponse> callback);

        void SearchClan(string searchQuery, ResponseHandler<SearchClanResponse> onSearched);
        /// <summary>
        /// CreateClan and EditClan take a whole ClanData, while EditClanName changes only the name
        /// of a clan chosen by ID.
        /// </summary>
        void CreateClan(ClanData clan, ResponseHandler<CreateClanResponse> onResponse);
        void EditClan(ClanData clan, ResponseHandler<EditClanResponse> onResponse);
        void EditClanName(int clanID, string clanName, ResponseHandler<EditClanNameResponse> onResponse);
        void GetSuggestedClans(ResponseHandler<SearchClanResponse> onResponse);
        void JoinClan(int clanID, ResponseHandler<Response> onResponse);
        void LeaveClan(ResponseHandler<Response> onResponse);
        void GetClanData(int clanID, ResponseHandler<GetClanDataResponse> onResponse);
        void AcceptClanInvite(int clanID, ResponseHandler<Response> onResponse);
        void DenyClanInvite(int clanID, ResponseHandler<Response> onResponse);
        void AcceptClanMember(int userID, ResponseHandler<Response> onResponse);
        void DenyClanMember(int userID, ResponseHandler<Response> onResponse);
        void RemoveClanMember(int userID, ResponseHandler<Response> onResponse);
        void InviteClanMember(int userID, ResponseHandler<Response> onResponse);
        /// <summary>
        /// Has no handler parameter, so callers receive no result.
        /// </summary>
        void RegisterNotificationToken(string playerID);
        void CollectChromaPromotion(ResponseHandler<CollectChromaResponse> onResponse);
        void EquipPilotItems(EquipPilotItemData[] items, ResponseHandler<EquipPilotItemResponse> onResponse);
        void SaveUserPreferences(RemoteUserPreferences preferences, ResponseHandler<Response> onResponse);
    }
}
