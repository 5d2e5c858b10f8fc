/*
 * Shows a player avatar in the menus, loads a weapon model onto one of its bones through the
 * visual data service, and drives its animators for warp-in, landing, takeoff, skin wipe and the
 * armory, store and lobby poses. LoadWeapon raises a per-avatar counter and sends the value with
 * its request. OnWeaponLoaded uses that value to hand late or unwanted results back to the
 * service; otherwise it releases the current weapon and attaches the new one. Warp-in, landing and
 * takeoff play only when a weapon is attached and WarpIn or Land has been called. ReleaseWeapon
 * clears the weapon state, and OnDestroy also calls it.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.ResourceServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects;
using Source.Game.Objects.Pawns.View;
using UnityEngine;
using UnityEngine.Serialization;

namespace Source.Game.UI.Menus
{
    public sealed class MenuAvatar : MenuModelView, IInitialize
    {
        private MenuAvatarWeapon _menuPawnWeapon;
        private Weapon _weaponData;
        private WeaponVisualData _weaponVisualData;
        /// <summary>
        /// Set to true by WarpIn and Land; gates all three avatar animations together with
        /// _geoLoaded.
        /// </summary>
        private bool _readyToAnimate;
        /// <summary>
        /// True only while an attached weapon is held; OnWeaponLoaded sets it after parenting and
        /// ReleaseWeapon clears it.
        /// </summary>
        private bool _geoLoaded;
        private Material _wipeMaterial;
        /// <summary>
        /// Per avatar, so a load on one avatar does not make the pending callbacks of another stale.
        /// </summary>
        private int _loadRoutineID;

        /// <summary>
        /// Animator parameter hashes are computed once so the trigger and bool calls below avoid
        /// string lookups.
        /// </summary>
        private static readonly int LoadingAvatarHash = Animator.StringToHash("Loading");
        private static readonly int ArmoryIdleHash = Animator.StringToHash("Armory");
        private static readonly int FlightsuitIdleHash = Animator.StringToHash("FlightSuit");
        private static readonly int HomeLandingHash = Animator.StringToHash("Land");
        private static readonly int HomeTakeoffHash = Animator.StringToHash("Takeoff");
        private static readonly int ChangeSkinHash = Animator.StringToHash("ChangeSkin");

        [SerializeField] private Animator _effectAnimator;
        [SerializeField] private PawnBones _playerBones;
        [SerializeField] private Renderer _headRenderer;
        [SerializeField] private Renderer _oldSkinRenderer;
        [SerializeField] private MenuIK _menuIK;
        [SerializeField] private Renderer _jetpackRenderer;
        [SerializeField, FormerlySerializedAs("_avatarPlacement")] private HRListPlacement _listPlacement;
        [SerializeField] private Animator _animator;
        [SerializeField] private JetTrailAttacher _jetTrailAttacher;

        [Inject] public IResourceService ResourceService { get; set; }
        [Inject] public IVisualDataService VisualDataService { get; set; }

        public Renderer HeadRenderer => _headRenderer;
        public Renderer JetpackRenderer => _jetpackRenderer;
        public JetTrailAttacher JetTrailAttacher => _jetTrailAttacher;
        public Material WipeMaterial => _wipeMaterial;
        public bool IsLoadingWeapon { get; private set; }

        /// <summary>
        /// Missing references are only logged; several later methods (DisplayInAmory, ShowInLobby,
        /// PlayJetTrail) use _animator or _effectAnimator without a null check.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _resetAnchorRotation = false;
            if (_effectAnimator == null)
            {
                LogError("No effect animator reference set! GameObject: {0}", name);
            }
            if (_playerBones == null)
            {
                LogError("Reference to the PlayerBones is null! GameObject: {0}", name);
            }
            if (_animator == null)
            {
                LogError("Animator reference not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Only checks that injection happened and logs if not; no other setup is done here.
        /// </summary>
        public void Initialize()
        {
            if (VisualDataService == null)
            {
                _logger.LogError("VisualDataService failed to be injected into MenuAvatar");
                return;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Must run before VisualDataService is cleared, because ReleaseWeapon hands the weapon
            // back through that service.
            ReleaseWeapon();

            ResourceService = null;
            _jetTrailAttacher = null;
            VisualDataService = null;
        }

        public void LoadWeapon(Weapon weapon, WeaponVisualData visualData)
        {
            // A missing weapon, bone set or visual data logs an error and leaves IsLoadingWeapon
            // unchanged.
            if (weapon == null || _playerBones == null || visualData == null)
            {
                LogError("Unable to find in game asset! Name: {0} ID: {1}", weapon?.Name ?? "NULL", weapon?.ID.ToString() ?? "NULL");
                return;
            }
            // A disabled avatar ignores the request without starting a load.
            if (!isActiveAndEnabled)
            {
                return;
            }

            // Raising the counter marks every earlier request as stale. For example, two calls in
            // a row send 1 and then 2; when the first result arrives, 1 no longer equals 2, so it
            // is released.
            _loadRoutineID++;
            IsLoadingWeapon = true;
            Weapon tempWeapon = weapon;
            WeaponVisualData tempVisualData = visualData;
            int tempLoadRoutineID = _loadRoutineID;

            // The callback can run after later LoadWeapon calls, so it uses the captured locals
            // rather than the fields.
            VisualDataService.LoadWeaponMenu(visualData, (MenuAvatarWeapon asset, bool fullyLoaded) =>
            {
                // The counter value from when the request was queued is passed, so the check
                // in OnWeaponLoaded can spot a newer request.
                OnWeaponLoaded(tempLoadRoutineID, tempWeapon, tempVisualData, asset, fullyLoaded);
            });
        }

        private void OnWeaponLoaded(int loadRoutineID, Weapon weapon, WeaponVisualData visualData, MenuAvatarWeapon asset, bool fullyLoaded)
        {
            // With any input or reference missing, only the loading flag is cleared before
            // returning.
            if (weapon == null || visualData == null || asset == null || _playerBones == null || _menuIK == null)
            {
                IsLoadingWeapon = false;
                return;
            }
            // A disabled avatar stops reporting a load, while a request that is merely stale
            // leaves the flag true, because a newer request is still pending.
            if (!isActiveAndEnabled)
            {
                IsLoadingWeapon = false;
            }

            // Results that are stale or arrive while disabled go straight back to the service and
            // never touch the current weapon.
            if (!isActiveAndEnabled || _loadRoutineID != loadRoutineID)
            {
                VisualDataService.ReleaseWeaponMenu(visualData, asset, true);
                return;
            }

            // Releasing first returns the previous model to the service and clears the IK target
            // before the fields are overwritten.
            ReleaseWeapon();


            _weaponData = weapon;
            _menuPawnWeapon = asset;
            _weaponVisualData = visualData;

            // Primary weapons and weapons with stance ID 2 go on Prop1, and all others on Prop2; a
            // non-primary weapon with stance 1 therefore ends up on Prop2.
            Transform jetpackParent = _weaponData.WeaponType.IsPrimary || _weaponData.WeaponType.StanceID == 2 ? _playerBones.Prop1 : _playerBones.Prop2;

            if (_menuPawnWeapon == null)
            {
                LogMenuError(nameof(_menuPawnWeapon));
                IsLoadingWeapon = false;
                return;
            }
            // Passing false keeps the weapon's local values, so it sits relative to the bone
            // rather than keeping its world position.
            _menuPawnWeapon.Transform.SetParent(jetpackParent, false);
            _menuPawnWeapon.Transform.Reset();
            _menuPawnWeapon.ShowInPlace();
            // Only two-handed weapons supply an IK target; for one-handed weapons it stays null
            // after ReleaseWeapon.
            if (!_menuPawnWeapon.OneHandedWeaponStance) _menuIK.EndEffector = _menuPawnWeapon.EndEffector;

            _geoLoaded = true;

            IsLoadingWeapon = false;
        }

        private void LogMenuError(string objectName)
        {
            _logger.LogError("{0} is null in MenuAvatar.InternalLoadWeapon", objectName);
        }

        /// <summary>
        /// When no weapon is held, nothing is sent to the service, but the IK target and all weapon
        /// fields are still cleared.
        /// </summary>
        public void ReleaseWeapon()
        {
            if (_weaponVisualData != null && _menuPawnWeapon != null)
            {
                VisualDataService.ReleaseWeaponMenu(_weaponVisualData, _menuPawnWeapon, true);
            }
            if (_menuIK != null) _menuIK.EndEffector = null;
            _geoLoaded = false;
            _weaponData = null;
            _menuPawnWeapon = null;
            _weaponVisualData = null;
        }

        /// <summary>
        /// The material is stored for WipeMaterial and becomes the single material of the old-skin
        /// renderer, replacing any others.
        /// </summary>
        public void SetWipeMaterial(Material skinWipeMaterial)
        {
            _wipeMaterial = skinWipeMaterial;

            if(_oldSkinRenderer != null)
            {
                _oldSkinRenderer.materials = new Material[] { skinWipeMaterial };
            }
        }

        public void SkinWipe()
        {
            if (_effectAnimator != null) _effectAnimator.SetTrigger(ChangeSkinHash);
        }

        private void ShowWarpInAnimation()
        {
            // Both flags must be true when this runs; nothing in the shown code replays the
            // warp-in later.
            if (_geoLoaded && _readyToAnimate)
            {
                if (_effectAnimator != null)
                {
                    _effectAnimator.SetBool(LoadingAvatarHash, true);
                }
                if (_menuPawnWeapon != null)
                {
                    _menuPawnWeapon.WarpIn();
                }
            }    
        }

        private void ShowLandAnimation()
        {
            if (_geoLoaded && _readyToAnimate && _animator != null)
            {
                _animator.SetTrigger(HomeLandingHash);
            }
        }

        private void ShowTakeoffAnimation()
        {
            // Takeoff also needs the animator to be active and enabled, unlike landing.
            if (_geoLoaded && _readyToAnimate && _animator != null && _animator.isActiveAndEnabled)
            {
                _animator.SetTrigger(HomeTakeoffHash);
            }
        }

        public void WarpIn()
        {
            _readyToAnimate = true;
            ShowWarpInAnimation();
        }

        /// <summary>
        /// The scale is reset to one before landing, undoing any placement scale.
        /// </summary>
        public void Land()
        {
            _readyToAnimate = true;
            if (_transform != null)
            {
                _transform.localScale = Vector3.one;
            }
            else
            {
                _logger.LogError("_transform is null in MenuAvatar.Land");
            }
            ShowLandAnimation();
        }

        /// <summary>
        /// Takeoff does not set _readyToAnimate, so it plays only after an earlier WarpIn or Land.
        /// </summary>
        public void Takeoff()
        {
            ShowTakeoffAnimation();
        }

        /// <summary>
        /// The list placement sets position, scale and rotation, and its rotation becomes the
        /// origin rotation kept in the base class.
        /// </summary>
        public void DisplayInAmory()
        {
            _transform.localPosition = _listPlacement.Position;
            _transform.localScale = _listPlacement.Scale;
            _transform.localRotation = _listPlacement.Rotation;
            _originRotation = _listPlacement.Rotation;
            _animator.SetTrigger(ArmoryIdleHash);
        }

        /// <summary>
        /// Same as DisplayInAmory, but uses the store placement from the base class.
        /// </summary>
        public void DisplayInStore()
        {
            _transform.localPosition = _storePlacement.Position;
            _transform.localScale = _storePlacement.Scale;
            _transform.localRotation = _storePlacement.Rotation;
            _originRotation = _storePlacement.Rotation;
            _animator.SetTrigger(ArmoryIdleHash);
        }

        /// <summary>
        /// Reparents while keeping local values, then applies the given placement and sets the
        /// effect animator's loading bool.
        /// </summary>
        public void ShowInLobby(Transform parent, HRListPlacement placement)
        {
            _transform.SetParent(parent, false);
            _transform.localPosition = placement.Position;
            _transform.localScale = placement.Scale;
            _transform.localRotation = placement.Rotation;
            _effectAnimator.SetBool(LoadingAvatarHash, true);
        }

        /// <summary>
        /// Sets the Armory trigger, while StopJetTrail sets the FlightSuit trigger.
        /// </summary>
        public void PlayJetTrail()
        {
            _animator.SetTrigger(ArmoryIdleHash);
        }

        public void ChangeJetTrail(int jetTrailID)
        {
            if(_jetTrailAttacher != null)
            {
                _jetTrailAttacher.AttachJetTrail(jetTrailID);
            }
        }

        public void StopJetTrail()
        {
            _animator.SetTrigger(FlightsuitIdleHash);
        }

        public void ShowAsLoading()
        {
            if(_effectAnimator != null)
            {
                _effectAnimator.SetBool(LoadingAvatarHash, true);
            }
        }

        /// <summary>
        /// Swapping the controller changes which states these triggers lead to; without an animator
        /// the call is ignored.
        /// </summary>
        internal void SetAnimationController(RuntimeAnimatorController animationController)
        {
            if(_animator != null)
            {
                _animator.runtimeAnimatorController = animationController;
            }
        }
    }
}
