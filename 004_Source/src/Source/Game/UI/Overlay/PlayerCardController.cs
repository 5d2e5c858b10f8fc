/*
 * Shows a card describing whoever killed the local player, with their badge, level, name, weapon
 * and clan, while the match is in a combat state. The card's visibility is the combination of two
 * flags: a kill has set it to show, and the in-game menu is not open. RefreshDisplay is the one
 * place that applies this combination to the view. Later UI state changes or a move out of combat
 * states clear and hide it.
 */
using System;
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using SYBEVAN.Utility;
using Source.Core.ArmajetClientService;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Game.Atlases;
using Source.Game.Data;
using Source.Game.UI.Gameplay;
using Source.Game.UI.InGameMenu;
using UnityEngine;

namespace Source.Game.UI.Overlay {
    public sealed class PlayerCardController : IInitialize, IDisposable {
        public PlayerCardController(PlayerCardView view) {
            View = view;
        }

        [Inject]
        ClanAtlas ClanAtlas {
            get;
            set;
        }

        [Inject]
        IBadgeAtlas BadgeAtlas {
            get;
            set;
        }

        [Inject]
        IDataService DataService {
            get;
            set;
        }

        [Inject]
        CustomColors CustomColors {
            get;
            set;
        }

        [Inject]
        IVisualDataService VisualDataService {
            get;
            set;
        }

        [Inject]
        LocalPlayerKilledSignal LocalPlayerKilledSignal {
            get;
            set;
        }

        [Inject]
        GameplayUIStateChangeSignal GameplayUIStateChangeSignal {
            get;
            set;
        }

        [Inject]
        GameStateChangedSignal GameStateChangedSignal {
            get;
            set;
        }

        [Inject]
        ISBMLog Logger {
            get;
            set;
        }

        [Inject]
        IArmajetClientService ArmajetClientService {
            get;
            set;
        }

        [Inject]
        ICoroutine Coroutine {
            get;
            set;
        }

        [Inject]
        InGameMenuToggledSignal InGameMenuToggledSignal {
            get;
            set;
        }

        private PlayerCardView View {
            get;
            set;
        }

        /// <summary>
        /// The current game state is applied before registering so that _showPlayerCard is correct
        /// even if no state change arrives afterwards.
        /// </summary>
        public void Initialize() {
            if (ArmajetClientService != null && ArmajetClientService.GameInstance != null
                                             && ArmajetClientService.GameInstance.GameMode != null) {
                var gameMode = ArmajetClientService.GameInstance.GameMode;
                OnGameStateChanged(gameMode.State);
            }

            LocalPlayerKilledSignal?.Register(OnLocalPlayerKilled);
            GameplayUIStateChangeSignal?.Register(OnGameplayUIStateChanged);
            GameStateChangedSignal?.Register(OnGameStateChanged);
            InGameMenuToggledSignal.Register(OnInGameMenuToggled);
            RefreshDisplay();
        }

        public void Dispose() {
            LocalPlayerKilledSignal?.UnRegister(OnLocalPlayerKilled);
            GameplayUIStateChangeSignal?.UnRegister(OnGameplayUIStateChanged);
            GameStateChangedSignal?.UnRegister(OnGameStateChanged);
            InGameMenuToggledSignal?.UnRegister(OnInGameMenuToggled);

            ClanAtlas = null;
            BadgeAtlas = null;
            DataService = null;
            CustomColors = null;
            VisualDataService = null;
            LocalPlayerKilledSignal = null;
            GameplayUIStateChangeSignal = null;
            GameStateChangedSignal = null;
            Logger = null;
            ArmajetClientService = null;
            Coroutine = null;
        }

        /// <summary>
        /// Returns null when there is no player, no data service or no badge entry for the player's
        /// BadgeID. In that case SetCard keeps whatever sprite was there before.
        /// </summary>
        Sprite GetBadge(BasePlayerController player) {
            var badge = default(Sprite);

            if (player != null && DataService != null) {
                var badgeInfo = DataService.GetBadge(player.BadgeID);
                if (badgeInfo != null) {
                    badge = BadgeAtlas.GetSprite(badgeInfo.Asset);
                }
            }

            return badge;
        }

        void RefreshDisplay() {
            if (View != null) {
                View.Display(_isViewShown && !_isInGameMenuShown);
            }
        }

        /// <summary>
        /// No card is shown without a known killer or a view, outside combat states, or for kills
        /// with weapon ID 1001.
        /// </summary>
        void OnLocalPlayerKilled(LocalPlayerKilledInfo killInfo) {
            if (killInfo.Instigator == null || View == null) return;
            if (!_showPlayerCard) return;

            var weaponId = killInfo.Weapon.ID;
            if (weaponId == 1001) {
                return;
            }

            var weapon = DataService.GetWeapon(weaponId);
            var instigator = killInfo.Instigator;
            var badge = GetBadge(instigator);
            var playerName = instigator.Name;
            var playerLevel = instigator.LevelID.GetIntStringFromLUT();

            // The card is made visible first and then filled, which is only seen if the in-game
            // menu is closed.
            _isViewShown = true;
            RefreshDisplay();
            View.SetCard(ClanAtlas, CustomColors, badge, playerLevel, playerName, weapon, instigator.ClanTag,
                instigator.ClanSymbol, instigator.ClanColor1, instigator.ClanColor2);
        }

        /// <summary>
        /// Any UI state other than Dead, such as respawning, dismisses the card. The menu flag is
        /// checked too, because the view is already inactive while the menu is open even though the
        /// card is still pending.
        /// </summary>
        void OnGameplayUIStateChanged(GameplayUIState state) {
            if (View != null && (View.Visible || _isInGameMenuShown) && state != GameplayUIState.Dead) {
                _isViewShown = false;
                View.Clear();
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Only Skirmish, Progress, Overtime and SuddenDeath allow a card. Moving to any other
        /// state, such as the match ending, clears one that is showing.
        /// </summary>
        void OnGameStateChanged(GameState state) {
            _showPlayerCard = state == GameState.Skirmish ||
                              state == GameState.Progress ||
                              state == GameState.Overtime ||
                              state == GameState.SuddenDeath;
            if (View != null && View.Visible && !_showPlayerCard) {
                _isViewShown = false;
                View.Clear();
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Opening the menu hides the card without forgetting it, so closing the menu brings it
        /// back if _isViewShown is still set.
        /// </summary>
        void OnInGameMenuToggled(bool isShown) {
            _isInGameMenuShown = isShown;
            RefreshDisplay();
        }

        private ICoroutine _coroutineService;

        private bool _showPlayerCard;
        private bool _isViewShown;
        private bool _isInGameMenuShown;
    }
}
