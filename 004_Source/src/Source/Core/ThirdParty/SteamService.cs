/*
 * Connects the game to Steam through Facepunch.Steamworks and, when the game's client API service
 * reports a signed-in user, uploads the Steam IDs of the player's friends to that service. The
 * constructor configures the library and creates the Client. If no instance results, Initialized
 * stays false: Tick and the friend upload are skipped, Dispose leaves the client alone, and UserID
 * is empty. The owner must call Tick repeatedly so Client.Update runs, and must call Dispose to
 * release the client and detach from the UserAuthenticated event.
 */
using Facepunch.Steamworks;
using UnityEngine;
using SYBEVAN.Logging;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.Friend;

namespace Source.Core.ThirdParty
{
    public sealed class SteamService : Platform.IPlatformService
    {
        private const int AppID = 895670;
    
        public SteamService(ISBMLog logger, IClientAPIService clientAPIService)
        {
            _logger = logger;
            _clientService = clientAPIService;
            
            Config.ForUnity($"{Application.platform.ToString()}");
            
            Client = new Client(AppID);
            
            // A failed init returns here, before subscribing, so OnUserAuthenticated is never
            // attached for an uninitialized client.
            if (Client.Instance == null)
            {
                _logger.LogError("Steam could not be initialized!");
                Initialized = false;
                return;
            }

            Initialized = true;

            if (_clientService != null)
                _clientService.UserAuthenticated += OnUserAuthenticated;
            else
                _logger.LogError("Unable to inject client service!");
        }

        public bool Initialized { get; }
        public Client Client { get; }

        /// <summary>
        /// Reports true whenever Steam initialized; no separate sign-in check is made.
        /// </summary>
        public bool IsAuthenticated => Initialized;

        public string UserID => Initialized ? Client.SteamId.ToString() : string.Empty;
        public string PlatformType => "steam";

        public void Dispose()
        {
            if (Initialized) 
            {
                try
                {
                    Client.Dispose();
                }
                catch
                {
                }
            }

            // Removing a handler that was never added is harmless, so this also covers the
            // early-return path in the constructor.
            if (_clientService != null)
                _clientService.UserAuthenticated -= OnUserAuthenticated;
            _clientService = null;
        }

        public void Tick()
        {
            if (Initialized)
                Client.Update();
        }

        /// <summary>
        /// Walks AllFriends twice, once to count and once to fill an array of exactly that size;
        /// with zero friends nothing is uploaded.
        /// </summary>
        private void AddFriends()
        {
            var nOfFriends = 0;
            foreach (var friend in Client.Friends.AllFriends)
                nOfFriends += 1;
            
            if (nOfFriends > 0)
            {
                var friends = new ulong[nOfFriends];
                var i = 0;
                foreach (var friend in Client.Friends.AllFriends)
                {
                    friends[i] = friend.Id;
                    i += 1;
                }
                
                _clientService.UploadFriends(friends, PlatformType, OnUploadFriends);
            }
        }

        private void OnUploadFriends(RequestFriendResponse response)
        {
            if (!response.Success)
                _logger.LogError("Upload friends error: {0}", response);
        }

        private void OnUserAuthenticated(int userID)
        {
            if (Initialized) 
                AddFriends();
        }
        
        private ISBMLog _logger;
        private IClientAPIService _clientService;
    }
}
