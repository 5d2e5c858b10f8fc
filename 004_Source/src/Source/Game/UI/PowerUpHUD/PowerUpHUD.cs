/*
 * Maps gameplay signals onto three HUD elements, one each for double damage, invisibility and
 * bounty, built from prefabs in Initialize and kept in a dictionary. Local pickups while spawned
 * and bounty signals activate elements; death, round over, bounty outcomes and spectating
 * deactivate them. Elements report finishing through their ElementDeactivated event. The class
 * keeps a count of elements on screen and broadcasts the occupied width whenever that count
 * changes. Initialize must run before any handler, since it creates the dictionary.
 */
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Utility;
using Source.Core;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay;
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

namespace Source.Game.UI.PowerUpHUD
{
    public class PowerUpHUD : SYBEVANBehaviour, IInitialize, IDisposable
    {
        /// <summary>
        /// This is the width reserved per counted element in the broadcast value; two counted
        /// elements fire 170.
        /// </summary>
        private const int HorizontalSpaceOccupiedPerElement = 85;

        /// <summary>
        /// Values 0..2 are the real types. Num (3) serves as the dictionary capacity, the loop
        /// bound and the base for sibling indexes.
        /// </summary>
        private enum PowerUpType
        {
            Invalid = -1,
            DoubleDamage,
            Invisibility,
            Bounty,
            Num
        }

        /// <summary>
        /// Equality and hashing use the enum's integer value, and this comparer is passed to the
        /// dictionary in place of the default one.
        /// </summary>
        private class PowerUpTypeComparer : IEqualityComparer<PowerUpType>
        {
            public bool Equals(PowerUpType x, PowerUpType y) { return x == y; }
            public int GetHashCode(PowerUpType obj) { return (int)obj; }
        }

        /// <summary>
        /// Holds the last state received from the signal; pickups only activate elements while it
        /// is Spawned.
        /// </summary>
        private GameplayUIState _currentUIState;
        private Dictionary<PowerUpType, PowerUpHUDElement> _powerUpHUDElementObjs;

        /// <summary>
        /// Mirrors the size of _countedElements. It is incremented only when an element joins the
        /// set, and decremented when the element leaves in the deactivation handler.
        /// </summary>
        private int _activePowerUpCount;
        private readonly HashSet<PowerUpHUDElement> _countedElements = new HashSet<PowerUpHUDElement>();

        [Inject] private PickupDespawnedSignal PickupDespawnedSignal { get; set; }
        [Inject] private GameplayUIStateChangeSignal GameplayUIStateChangeSignal { get; set; }
        [Inject] private BountyAvailableSignal BountyAvailableSignal { get; set; }
        [Inject] private BountyCompletedSignal BountyCompletedSignal { get; set; }
        [Inject] private BountyLostSignal BountyLostSignal { get; set; }
        [Inject] private PowerUpHUDOccupiedSpaceChangedSignal OccupiedWidthChangedSignal { get; set; }
        [Inject] private SpectateRequestGrantedSignal SpectateRequestGrantedSignal { get; set; }
        [Inject] private FTUEService FtueService { get; set; }
        [Inject] private INeonService NeonService { get; set; }

        [SerializeField] private PowerUpHUDElement _doubleDamagePrefab;
        [SerializeField] private PowerUpHUDElement _invisibilityPrefab;
        [SerializeField] private PowerUpHUDElement _bountyPrefab;
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private CanvasGroup _canvasGroup;

        public void Initialize()
        {
            _powerUpHUDElementObjs =
                new Dictionary<PowerUpType, PowerUpHUDElement>((int)PowerUpType.Num, new PowerUpTypeComparer());
            InstantiatePowerUpHUDElement(_rectTransform, PowerUpType.DoubleDamage, _doubleDamagePrefab);
            InstantiatePowerUpHUDElement(_rectTransform, PowerUpType.Invisibility, _invisibilityPrefab);
            InstantiatePowerUpHUDElement(_rectTransform, PowerUpType.Bounty, _bountyPrefab);
            // Logs instead of throwing when fewer elements than types reached the dictionary.
            if (_powerUpHUDElementObjs.Count != (int)PowerUpType.Num)
            {
                Logger.LogError("PowerUpType and instantiated prefab count mismatch.");
            }

            // Handlers are registered only after the elements exist, so lookups from signal
            // callbacks find them.
            PickupDespawnedSignal?.Register(OnPickupDespawned);
            GameplayUIStateChangeSignal?.Register(OnGameplayUIStateChange);

            BountyAvailableSignal?.Register(OnBountyAvailable);
            BountyCompletedSignal?.Register(OnBountyCompleted);
            BountyLostSignal?.Register(OnBountyLost);

            SpectateRequestGrantedSignal?.Register(OnSpectateRequestGranted);
        }

        public void Dispose()
        {
            if (OccupiedWidthChangedSignal != null)
            {
                // Announces zero width whatever the current count is, so listeners release the
                // reserved space. The count and the set themselves are left unchanged.
                OccupiedWidthChangedSignal.Fire(0.0f);
            }
            else
            {
                Logger.LogWarning(nameof(OccupiedWidthChangedSignal) + $" was null when {nameof(PowerUpHUD)}." + nameof(Dispose) + "() was called. This might lead to the ChatEntries not resizing properly for the lobby");
            }

            PickupDespawnedSignal?.UnRegister(OnPickupDespawned);
            GameplayUIStateChangeSignal?.UnRegister(OnGameplayUIStateChange);

            BountyAvailableSignal?.UnRegister(OnBountyAvailable);
            BountyCompletedSignal?.UnRegister(OnBountyCompleted);
            BountyLostSignal?.UnRegister(OnBountyLost);

            SpectateRequestGrantedSignal?.UnRegister(OnSpectateRequestGranted);
        }

        private void InstantiatePowerUpHUDElement(Transform parent, PowerUpType type, PowerUpHUDElement powerUpHUDElementPrefab)
        {
            PowerUpHUDElement newPowerUpHUDElement = UnityEngine.Object.Instantiate(powerUpHUDElementPrefab);
            newPowerUpHUDElement.ElementDeactivated += OnPowerUpHUDElementDeactivated;
            Transform transform = newPowerUpHUDElement.Transform;
            // Passing false keeps the prefab's local layout values under the new parent instead of
            // preserving its world position; scale is then forced to one.
            transform.SetParent(parent, false);
            transform.localScale = Vector3.one;

            _powerUpHUDElementObjs.Add(type, newPowerUpHUDElement);
        }

        private void AddPowerUp(PowerUpType powerUpType, float duration, bool isInfinite = false)
        {
            PowerUpHUDElement powerUpHUDElement;
            if (!_powerUpHUDElementObjs.TryGetValue(powerUpType, out powerUpHUDElement))
            {
                Logger.LogError("PowerUpHUD.AddPowerUp was called with type " + powerUpType.ToString() + " which was not found in the HUDElementObjs dictionary!");
                return;
            }

            if (powerUpType == PowerUpType.Bounty)
            {
                // Bounty always goes to the end. Other types go just before the counted ones: with
                // nothing counted they take index 2, and with one counted they take index 1.
                // Deactivated elements move to index 0, which keeps active ones toward the end.
                powerUpHUDElement.Transform.SetAsLastSibling();
            }
            else
            {
                powerUpHUDElement.Transform.SetSiblingIndex((int)PowerUpType.Num - 1 - _activePowerUpCount);
            }

            // The count rises only for an element not already counted. Reactivating an element
            // that is still deactivating keeps its earlier count.
            if (_countedElements.Add(powerUpHUDElement))
            {
                ++_activePowerUpCount;
                OccupiedWidthChangedSignal?.Fire(_activePowerUpCount * HorizontalSpaceOccupiedPerElement);
            }

            // StartActivate ignores an element that is already active, so a repeated pickup does
            // not restart its timer. An element that is still deactivating restarts with the new
            // duration.
            powerUpHUDElement.StartActivate(duration, isInfinite);
        }

        private void RemovePowerUp(PowerUpType powerUpType, PowerUpDeactivationReason deactivationReason)
        {
            PowerUpHUDElement powerUpHUDElement;
            if (!_powerUpHUDElementObjs.TryGetValue(powerUpType, out powerUpHUDElement))
            {
                Logger.LogError("PowerUpHUD.RemovePowerUp was called with type " + powerUpType.ToString() + " which was not found in the HUDElementObjs dictionary!");
                return;
            }

            // StartDeactivate ignores elements that are inactive or already deactivating, so
            // removing every type at once only affects the active ones.
            powerUpHUDElement.StartDeactivate(deactivationReason);
        }

        /// <summary>
        /// Only the local player's double damage and invisibility pickups count, and only while
        /// spawned; other pickup types and states are ignored.
        /// </summary>
        private void OnPickupDespawned(PickupDespawnInfo info)
        {
            if (info._isLocalPlayer)
            {
                if (_currentUIState == GameplayUIState.Spawned)
                {
                    if (info._spawnItemType == SpawnItemType.DoubleDamage)
                    {
                        AddPowerUp(PowerUpType.DoubleDamage, info._duration);
                    }
                    else if (info._spawnItemType == SpawnItemType.Invisibility)
                    {
                        AddPowerUp(PowerUpType.Invisibility, info._duration);
                    }
                }
            }
        }

        private void OnGameplayUIStateChange(GameplayUIState uiState)
        {
            // The state is stored first so later pickups see it. Death ends only the timed
            // power-ups, while round over also fails the bounty.
            _currentUIState = uiState;

            // If the player was knocked out with a power up active, handle that.
            if (uiState == GameplayUIState.Dead)
            {
                RemovePowerUp(PowerUpType.DoubleDamage, PowerUpDeactivationReason.Death);
                RemovePowerUp(PowerUpType.Invisibility, PowerUpDeactivationReason.Death);
            }
            // If the round is over with an active bounty, PowerUpHUD will have to handle cleaning that up.
            else if (uiState == GameplayUIState.RoundOver)
            {
                RemovePowerUp(PowerUpType.DoubleDamage, PowerUpDeactivationReason.Death);
                RemovePowerUp(PowerUpType.Invisibility, PowerUpDeactivationReason.Death);
                RemovePowerUp(PowerUpType.Bounty, PowerUpDeactivationReason.Fail);
            }

            // Restore PowerUp HUD visibility based on current game state.
            if (_canvasGroup != null)
            {
                // The HUD is visible only while spawned; in any other state the elements keep
                // counting down behind an invisible canvas.
                _canvasGroup.alpha = uiState == GameplayUIState.Spawned ? 1.0f : 0.0f;
            }
        }

        private void OnBountyAvailable(PawnFacade targetPlayer, int rarity, double expirationTime, int totalDuration)
        {
            // Remaining seconds are the expiration time minus the current network time: an
            // expiration of 130.5 at network time 100 gives 30.5. With FtueService active and a
            // total duration of zero, the bounty shows as infinite.
            bool isTutorial = FtueService?.IsActive == true && totalDuration == 0;
            AddPowerUp(PowerUpType.Bounty, (float)(expirationTime - NeonService.NetworkTime), isTutorial);
        }

        private void OnBountyCompleted(PawnFacade bountyTarget)
        {
            RemovePowerUp(PowerUpType.Bounty, PowerUpDeactivationReason.Success);
        }

        private void OnBountyLost(NorviRio.Core.BountyLostStatus bountyLostStatus)
        {
            RemovePowerUp(PowerUpType.Bounty, PowerUpDeactivationReason.Fail);
        }

        private void OnSpectateRequestGranted()
        {
            int powerUpTypes = (int)PowerUpType.Num;
            // Fails DoubleDamage, Invisibility and Bounty in turn, casting each index 0..2 back to
            // the enum.
            for (int powerUpType = 0; powerUpType < powerUpTypes; ++powerUpType)
            {
                RemovePowerUp((PowerUpType)powerUpType, PowerUpDeactivationReason.Fail);
            }
        }

        private void OnPowerUpHUDElementDeactivated(PowerUpHUDElement deactivatedElement)
        {
            // Moving the finished element to the front keeps AddPowerUp's sibling-index scheme
            // pointing at the slots before the active elements.
            deactivatedElement.Transform.SetAsFirstSibling();

            // Leaving the set lets a later activation count this element again. The width is then
            // rebroadcast with the lowered count.
            _countedElements.Remove(deactivatedElement);
            --_activePowerUpCount;
            OccupiedWidthChangedSignal?.Fire(_activePowerUpCount * HorizontalSpaceOccupiedPerElement);
        }
    }
}
