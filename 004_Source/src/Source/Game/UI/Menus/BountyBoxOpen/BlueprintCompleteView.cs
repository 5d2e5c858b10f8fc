/*
 * Shows a newly completed weapon or perk blueprint. Awake creates the mod and perk sidebars under
 * the sidebar locator and routes both EquipSelected events to OnCollected. When the menu becomes
 * active, the injected context's reward type picks the title and either SetWeapon or SetPerk. Each
 * of these starts a model load, shows its own sidebar and triggers the Play animation.
 * OnModelLoaded places and scales the model once it is fully loaded. Collecting pops back to the
 * previous screen, and the model is destroyed on transition out. During FTUE, one step completes
 * when the model loads and another when the reward is collected.
 */
using Source.Core.WebServices;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Core.ResourceServices;
using Source.Game.UI.Menus.Armory;
using Source.Game.Data;
using SYBEVAN.DependencyInjection;
using Source.Core.Caches;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BlueprintCompleteView : MenuView
    {
        private const string NewWeaponText = "NEW WEAPON";
        private const string NewPerkText = "NEW ULTIMATE";

        /// <summary>
        /// Set only once a model reports a full load; transition out destroys its GameObject.
        /// </summary>
        private MenuAvatarWeapon _menuAvatarWeapon = null;
        private ModSidebarView _modSidebarView = null;
        private PerkSidebarView _perkSidebarView = null;

        [SerializeField] private TMP_Text _titleText = null;
        [SerializeField] private TMP_Text _titleFadeText = null;
        [SerializeField] private Animator _animator = null;
        [SerializeField] private AE_PlayAnimation _animationLink = null;
        [SerializeField] private Transform _weaponLocator = null;
        [SerializeField] private ModSidebarView _modSidebarPrefab = null;
        [SerializeField] private PerkSidebarView _perkSidebarPrefab = null;
        [SerializeField] private Transform _sidebarLocator = null;
        [SerializeField] private BoxCollider _boundsCollider = null;
        [SerializeField] private AudioEvent _collectButtonAudioEvent = null;

        [Inject] private IDataService DataService { get; set; }
        [Inject] private IVisualDataService VisualDataService { get; set; }
        [Inject] private IBlueprintCompleteContext BlueprintCompleteContext { get; set; }
        [Inject] private FTUEService FTUEService { get; set; }
        [Inject] public IAudioService AudioService { get; set; }
        [Inject] private AlertService AlertService { get; set; }

        public BountyBoxOpenView BountyBoxOpenView { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Needs both the prefab and the locator. Without either, the sidebar stays null and
            // every later use of it is skipped.
            if (_modSidebarPrefab != null && _sidebarLocator != null)
            {
                _modSidebarView = Instantiate(_modSidebarPrefab, _sidebarLocator);
                _modSidebarView.EquipSelected += OnCollected;
                // Only the mod sidebar is put into collectable mode.
                _modSidebarView.SetCollectable();
            }

            if (_perkSidebarPrefab != null && _sidebarLocator != null)
            {
                _perkSidebarView = Instantiate(_perkSidebarPrefab, _sidebarLocator);
                _perkSidebarView.EquipSelected += OnCollected;
            }
        }

        /// <summary>
        /// A reward type other than weapon or perk blueprint logs an error and leaves the title and
        /// model unchanged.
        /// </summary>
        protected override void OnMenuActive()
        {
            if (BlueprintCompleteContext != null)
            {
                BountyRewardType type = BlueprintCompleteContext.RewardType;
                switch (type)
                {
                    case BountyRewardType.WeaponBlueprint:
                        _titleText.text = NewWeaponText;
                        _titleFadeText.text = NewWeaponText;
                        SetWeapon(BlueprintCompleteContext.RewardID);
                        break;
                    case BountyRewardType.PerkBlueprint:
                        _titleText.text = NewPerkText;
                        _titleFadeText.text = NewPerkText;
                        SetPerk(BlueprintCompleteContext.RewardID);
                        break;
                    default:
                        LogError("Unsupported BountyRewardType: {0}", type);
                        break;
                }
            }
        }

        /// <summary>
        /// Destroys the displayed model; the next activation loads a new one through SetWeapon or
        /// SetPerk.
        /// </summary>
        protected override void OnMenuTransitionOut()
        {
            if (_menuAvatarWeapon != null)
            {
                Destroy(_menuAvatarWeapon.gameObject);
            }
        }

        /// <summary>
        /// Unsubscribes from the sidebars that Awake subscribed to.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_modSidebarView != null)
            {
                _modSidebarView.EquipSelected -= OnCollected;
            }

            if (_perkSidebarView != null)
            {
                _perkSidebarView.EquipSelected -= OnCollected;
            }
        }

        /// <summary>
        /// The base weapon data and the visual data are both looked up by the same weapon type ID.
        /// The model load starts before the sidebar is filled, and its result arrives through
        /// OnModelLoaded.
        /// </summary>
        private void SetWeapon(int weaponTypeID)
        {
            Weapon weaponData = DataService.GetBaseWeapon(weaponTypeID);
            WeaponTypeVisualData weaponTypeVisualData = VisualDataService.GetWeaponType(weaponTypeID);
            VisualDataService.LoadWeaponMenuBlueprint(weaponTypeVisualData, OnModelLoaded);

            if (_modSidebarView != null)
            {
                _modSidebarView.gameObject.SetActive(true);
                // Whenever the mod sidebar exists, the perk sidebar must exist too, since it is
                // hidden here without a check.
                _perkSidebarView.gameObject.SetActive(false);

                _modSidebarView.SetWeapon(weaponData);
                _modSidebarView.Display(true);
                _modSidebarView.SetWeaponOwnedState(true);
            }

            if (_animator != null)
            {
                _animator.SetTrigger(PlayParam);
            }
        }

        /// <summary>
        /// The visual data is found by the ID of the loaded perk record, and the model arrives
        /// through the same OnModelLoaded callback as weapons.
        /// </summary>
        private void SetPerk(int perkID)
        {
            Perk perkData = DataService.GetPerk(perkID);
            PerkVisualData perkVisualData = VisualDataService.GetPerk(perkData.ID);
            VisualDataService.LoadPerkBlueprint(perkVisualData, OnModelLoaded);

            if (_perkSidebarView != null)
            {
                _perkSidebarView.gameObject.SetActive(true);
                // Whenever the perk sidebar exists, the mod sidebar must exist too, since it is
                // hidden here without a check.
                _modSidebarView.gameObject.SetActive(false);

                _perkSidebarView.SetPerk(perkData);
            }

            if (_animator != null)
            {
                _animator.SetTrigger(PlayParam);
            }
        }

        /// <summary>
        /// Calls with isFullyLoaded false are ignored. A full load is parented with local
        /// coordinates kept, its transform is reset, and it is scaled to fit the bounds collider.
        /// </summary>
        private void OnModelLoaded(MenuAvatarWeapon menuAvatarWeapon, bool isFullyLoaded)
        {
            if (isFullyLoaded)
            {
                _menuAvatarWeapon = menuAvatarWeapon;

                if (_menuAvatarWeapon != null && _weaponLocator != null)
                {
                    _menuAvatarWeapon.Transform.SetParent(_weaponLocator, false);
                    _menuAvatarWeapon.Transform.Reset();
                    _menuAvatarWeapon.ShowAutoScaleToBounds(_boundsCollider);

                    if (_animationLink != null)
                    {
                        // Hands the model's animator to slot 0 of the animation link, so that
                        // component drives the loaded model.
                        _animationLink.Animator[0] = _menuAvatarWeapon.Animator;
                    }
                }

                // The null-conditional comparison treats a missing FTUE service as inactive.
                if (FTUEService?.IsActive == true)
                {
                    AlertService.AddAlert(AlertType.WeaponType, 6);
                    FTUEService.CompleteStep();
                }
            }
        }

        /// <summary>
        /// Does nothing unless RequestActiveMenuSignal is set. Otherwise it completes the current
        /// FTUE step if one is active, plays the collect sound and pops back.
        /// </summary>
        private void OnCollected()
        {
            if (RequestActiveMenuSignal != null)
            {
                if (FTUEService?.IsActive == true)
                {
                    FTUEService.CompleteStep();
                }

                AudioService.Play(_collectButtonAudioEvent);

                RequestActiveMenuSignal.Fire(ScreenTransitionType.Pop, ScreenId.Back);
            }
        }

        private static readonly int PlayParam = Animator.StringToHash("Play");
    }
}
