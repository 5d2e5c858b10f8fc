/*
 * Builds the create-custom-game form from arrow selector lists, turns the chosen list positions
 * into game parameters and sends the create request. Awake prepares the fixed label lists and
 * hooks the create button. Initialize registers the game request signals and fills the region,
 * type and mode lists, and each mode change refills the player count and map lists. Pressing
 * create reads every list's current position, and a successful response stores the invited friends
 * in CustomGameContext. The request signal locks the whole form, and the failure signals unlock
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Neon.Core.Client;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.Game;
using Source.Game.UI.Gameplay;
using Source.Game.UI.InviteFriends;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.CustomGames
{
    public sealed class CreateCustomGameController : SYBEVANBehaviour, IInitialize
    {
        [Inject]
        private Source.Core.NeonService.INeonService NeonService { get; set; }

        [Inject]
        private IDataService DataService { get; set; }

        [Inject]
        private Source.Core.WebServices.RequestingGameSignal RequestingGameSignal { get; set; }

        [Inject]
        private Source.Core.NeonService.ConnectionFailedSignal ConnectionFailedSignal { get; set; }

        [Inject]
        private Source.Core.WebServices.RequestingGameFailedSignal RequestingGameFailedSignal { get; set; }

        [Inject]
        private Source.Core.Caches.IPlayerCache PlayerCache { get; set; }

        [Inject]
        private CustomGameContext CustomGameContext { get; set; }

        [SerializeField]
        private IteratingListView _regionView;

        [SerializeField]
        private IteratingListView _gameTypeView;

        [SerializeField]
        private IteratingListView _gameModeView;

        [SerializeField]
        private IteratingListView _playerCountView;

        [SerializeField]
        private IteratingListView _gameMapView;

        [SerializeField]
        private ToggleButton _allowSpectatorsButton;

        [SerializeField]
        private Button _createGameButton;

        [SerializeField]
        private FriendInviteList _inviteList;

        /// <summary>
        /// Names and IDs of the maps listed for the current mode, refilled together by
        /// PopulateGameModeDependentIteratingList.
        /// </summary>
        private List<string> _cachedGameMapStrings;
        private readonly List<int> _cachedGameMapIDs = new List<int>();
        private List<string> _gameTypeStrings;
        private List<string> _teamBasedPlayerCountStrings;
        private List<string> _nonTeamBasedPlayerCountStrings;
        private List<string> _duelPlayerCountStrings;

        protected override void Awake()
        {
            base.Awake();

            _cachedGameMapStrings = new List<string>();
            // Positions in these label lists carry meaning: game type position 1 means private,
            // and player count position p means (p + 1) * 2 players.
            _gameTypeStrings = new List<string>(2) { "PUBLIC", "PRIVATE" };
            _teamBasedPlayerCountStrings = new List<string>(4) { "1 VS 1", "2 VS 2", "3 VS 3", "4 VS 4" };
            _nonTeamBasedPlayerCountStrings = new List<string>(4) { "2", "4", "6", "8" };
            _duelPlayerCountStrings = new List<string>(1) { "1 VS 1" };

            if (_createGameButton != null)
            {
                _createGameButton.onClick.AddListener(OnCreateGameClicked);
            }
            else
            {
                LogError($"{nameof(_createGameButton)} is null!");
            }
        }

        public void Initialize()
        {
            // Returns before any signal is registered or any list is filled.
            if (DataService == null)
            {
                LogError($"{nameof(DataService)} is null!");
                return;
            }

            RequestingGameSignal?.Register(OnRequestingGame);
            ConnectionFailedSignal?.Register(OnConnectionFailed);
            RequestingGameFailedSignal?.Register(OnRequestingGameFailed);

            PopulateIteratingLists();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_createGameButton != null)
            {
                _createGameButton.onClick.RemoveListener(OnCreateGameClicked);
            }

            // Unregisters from the same three signals that Initialize registered with, then drops
            // the injected references.
            RequestingGameSignal?.UnRegister(OnRequestingGame);
            ConnectionFailedSignal?.UnRegister(OnConnectionFailed);
            RequestingGameFailedSignal?.UnRegister(OnRequestingGameFailed);

            NeonService = null;
            DataService = null;

            RequestingGameSignal = null;
            ConnectionFailedSignal = null;
            RequestingGameFailedSignal = null;
        }

        public void Populate()
        {
            _inviteList.Populate();
        }

        public void Clear()
        {
            _inviteList.Clear();
        }

        private void PopulateIteratingLists()
        {
            // Adds one entry per Region value from 0 up to Region.Count, so a region list position
            // casts straight back to Region.
            List<string> regionStrings = new List<string>((int)Region.Count);
            for (int i = 0; i < (int)Region.Count; i++)
            {
                regionStrings.Add(((Region)i).GetName());
            }

            _regionView.Init(regionStrings);
            // Starts the region list on the region stored in the player's profile.
            _regionView.SetIterator((int)PlayerCache.UserData.Profile.Region);

            _gameTypeView.Init(_gameTypeStrings);

            // Mode list positions index this filtered list. The same IsVisible filter is rebuilt
            // wherever a position is turned back into a GameMode, so mode order and visibility
            // must stay the same in between.
            var visibleGameModes = DataService.GameModes.Where((g) => g.IsVisible).ToList();
            int visibilityChangedGameModesCount = visibleGameModes.Count;

            List<string> gameModeStrings = new List<string>(visibilityChangedGameModesCount);

            for (int i = 0; i < visibilityChangedGameModesCount; i++)
            {
                GameMode gameMode = visibleGameModes[i];
                gameModeStrings.Add(gameMode.Name);
            }

            // Init moves the list to position 0 and fires the callback, and every later mode
            // change calls it with the new position.
            _gameModeView.Init(gameModeStrings, PopulateGameModeDependentIteratingList);
            PopulateGameModeDependentIteratingList(0);
        }

        private void PopulateGameModeDependentIteratingList(int newGameModeIndex)
        {
            var visibleGameModes = DataService.GameModes.Where((g) => g.IsVisible).ToList();
            // A position outside the visible modes is logged, and the player count and map lists
            // keep their old contents.
            if (newGameModeIndex < 0 || newGameModeIndex >= visibleGameModes.Count)
            {
                LogError($"{nameof(newGameModeIndex)} is out of bounds!");
                return;
            }

            GameMode newGameMode = visibleGameModes[newGameModeIndex];
            bool isTeamBased = newGameMode.IsTeamBased;

            // Duel is checked before team play, so a duel mode gets the single 1 VS 1 entry
            // whatever its IsTeamBased flag says.
            if (newGameMode.ID == (int)GameModeType.Duel)
            {
                _playerCountView.Init(_duelPlayerCountStrings);
            }
            else
            {
                _playerCountView.Init(isTeamBased ? _teamBasedPlayerCountStrings : _nonTeamBasedPlayerCountStrings);
            }

            // Hidden or missing maps are left out of the names; the IDs of the listed maps are kept
            // in the same order so map list indices line up with them.
            _cachedGameMapStrings.Clear();
            _cachedGameMapIDs.Clear();
            foreach (int mapID in newGameMode.ParsedMapIDs)
            {
                Map map = DataService.GetMap(mapID);

                if (map != null && map.IsVisible)
                {
                    _cachedGameMapStrings.Add(map.Name);
                    _cachedGameMapIDs.Add(mapID);
                }
                else
                {
                    _logger.LogError($"Could not find map with id {mapID}");
                }
            }

            // Init also resets the map list to position 0.
            _gameMapView.Init(_cachedGameMapStrings);
        }

        private void SetControlsInteractable(bool isInteractable)
        {
            _regionView.SetInteractable(isInteractable);
            _gameTypeView.SetInteractable(isInteractable);
            _gameModeView.SetInteractable(isInteractable);
            _playerCountView.SetInteractable(isInteractable);
            _gameMapView.SetInteractable(isInteractable);
            _allowSpectatorsButton.SetInteractable(isInteractable);
            _createGameButton.interactable = isInteractable;
        }

        private void OnCreateGameClicked()
        {
            int gameModeIndex = _gameModeView.Iterator;
            GameMode selectedGameMode = DataService.GameModes.Where((g) => g.IsVisible).ToList()[gameModeIndex];

            Source.Core.NeonService.CustomGameParameters customGameParameters;
            // Mode and map IDs are cast to byte, so only values from 0 to 255 pass through
            // unchanged.
            customGameParameters.GameModeID = (byte)selectedGameMode.ID;
            // Indexes the IDs of the listed maps with the map list position.
            customGameParameters.MapID = (byte)_cachedGameMapIDs[_gameMapView.Iterator];
            // Turns a list position into a player total: "3 VS 3" and "6" both sit at position 2,
            // giving (2 + 1) * 2 = 6, and the duel list's only entry gives 2.
            customGameParameters.MaxPlayerCount = (byte)((_playerCountView.Iterator + 1) * 2);
            customGameParameters.IsPrivate = _gameTypeView.Iterator == 1;
            customGameParameters.AllowSpectators = _allowSpectatorsButton.IsToggled;

            // The region position is cast back to Region, and the reply arrives in
            // OnCreateCustomGameResponse.
            NeonService.CreateCustomGame((Region)_regionView.Iterator, customGameParameters, OnCreateCustomGameResponse);
        }

        private void OnCreateCustomGameResponse(CreateGameResponse response)
        {
            // Only a successful creation copies the invite list's friend IDs into the shared
            // context; after a failed one the context keeps its previous value.
            if (response.Success)
            {
                List<int> invitedFriends = _inviteList.GetInvitedFriends();
                CustomGameContext.FriendsToInvite = invitedFriends.ToArray();
            }
        }

        private void OnRequestingGame()
        {
            // Locks every selector and the create button while a game is requested, so no
            // selection changes while the request runs.
            SetControlsInteractable(false);
        }

        private void OnConnectionFailed(ConnectionStatus connectionStatus, string message)
        {
            // A connection failure or request failure unlocks the form again; non-wrapping lists
            // re-enable only the arrows that can still move.
            SetControlsInteractable(true);
        }

        private void OnRequestingGameFailed(string message)
        {
            SetControlsInteractable(true);
        }
    }
}
