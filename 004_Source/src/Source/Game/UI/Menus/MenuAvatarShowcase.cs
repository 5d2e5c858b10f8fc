/*
 * Holds the 3D player avatar shared by the menus: a root transform, the loaded MenuAvatar, its
 * skin and wipe materials, and poses triggered on a shared transition Animator. SetAvatarAndWeapon
 * starts a coroutine that reloads only what changed. SkinWipe swaps skins in place by loading the
 * new skin and the old skin's wipe material, then applying both once both have arrived. A static
 * routine ID, bumped by every load or wipe, tags asynchronous callbacks so that results from
 * superseded requests are destroyed or released. An optional ReferenceCounter counts pending
 * loads. Dispose stops any running load and releases the avatar's assets.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Core.WebServices;
using Source.Game.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.UI.Menus
{
    public sealed class MenuAvatarShowcase : IDisposable
    {
        /// <summary>
        /// Rotation reset time used by the animated poses; SnapToScreenPose passes 0 for an instant
        /// reset.
        /// </summary>
        private const float ResetDuration = 0.3f;
        /// <summary>
        /// Dragging is blocked for this long after Land. For example, landing at Time.time 10.0
        /// allows drags only once Time.time exceeds 12.8.
        /// </summary>
        private const float LandingDragDisableDuration = 2.8f;

        [Inject]
        private IResourceService ResourceService { get; set; }
        [Inject]
        private Source.Core.Caches.IPlayerCache PlayerCache { get; set; }
        [Inject]
        public IDataService DataService { get; set; }
        [Inject]
        public IVisualDataService VisualDataService { get; set; }
        [Inject]
        public ICoroutine Coroutine { get; set; }
        [Inject]
        private ISceneLoader SceneLoader { get; set; }
        [Inject]
        private UIRootController RootController { get; set; }
        [Inject]
        private ISBMLog Logger { get; set; }

        private static readonly int HomeParam = Animator.StringToHash("Home");
        private static readonly int ArmoryParam = Animator.StringToHash("Armory");
        private static readonly int PilotParam = Animator.StringToHash("ArmoryPilot");
        private static readonly int JetTrailParam = Animator.StringToHash("JetPack");

        private SYBEVANCoroutine _loadAvatarRoutine;
        private AvatarVisualData _avatarVisualData;
        private AvatarSkinVisualData _avatarSkinVisualData;
        /// <summary>
        /// Skin whose wipe material the avatar currently holds; used to release that material
        /// later.
        /// </summary>
        private AvatarSkinVisualData _lastWipedSkin = null;
        private Transform _rootTransform;
        private MenuAvatar _avatar;
        private Animator _menuTransitionAnimator;

        private int _lastAvatarID;
        private int _lastWeaponID;
        private int _lastJetTrailID;
        private int _lastAvatarSkinID;
        private float _landingTimestamp;
        /// <summary>
        /// Counts how many halves of a skin wipe (skin and wipe material) have arrived, 0 to 2.
        /// </summary>
        private int _wipeRoutineCount;
        private Material _pendingMaterial;
        private Material _pendingWipeMaterial;
        /// <summary>
        /// Maps every ScreenId to the hash of a trigger named "Reset" plus the enum name.
        /// </summary>
        private Dictionary<ScreenId, int> _resetAnimationTable;
        /// <summary>
        /// The first load skips ShowAsLoading and WarpIn. Later loads use them.
        /// </summary>
        private bool _isFirstLoad = true;

        /// <summary>
        /// Static and shared by all instances. Starts at 1, so the first request is tagged 2.
        /// </summary>
        private static int _loadRoutineID = 1;

        public MenuAvatarShowcase(Animator menuTransitionAnimator)
        {
            _menuTransitionAnimator = menuTransitionAnimator;
            if (_menuTransitionAnimator == null)
            {
                Logger.LogError($"{nameof(_menuTransitionAnimator)} is null!");
            }
            _resetAnimationTable = new Dictionary<ScreenId, int>();
            foreach (ScreenId screenID in Enum.GetValues(typeof(ScreenId)))
            {
                _resetAnimationTable.Add(screenID, Animator.StringToHash($"Reset{screenID}"));
            }
            // The root is created active. Hide deactivates it, and SnapToScreenPose reactivates
            // it.
            _rootTransform = new GameObject("Player Avatar Root").transform;
        }
        public void Dispose()
        {
            if (_loadAvatarRoutine != null && _loadAvatarRoutine.IsRunning)
            {
                _loadAvatarRoutine.Stop();
            }
            if (_avatar != null)
            {
                VisualDataService.ReleaseMenuAvatarSkin(_avatarSkinVisualData, _avatar.LoadedMaterial);
                VisualDataService.ReleaseMenuAvatar(_avatarVisualData, _avatar);
                if (_avatar.WipeMaterial != null)
                {
                    VisualDataService.ReleaseMenuAvatarSkinWipe(_lastWipedSkin, _avatar.WipeMaterial);
                }
                _avatar = null;
            }
        }
        public void SnapToScreenPose(ScreenId screenID)
        {
            // The root is reactivated even with no avatar; the reset trigger and warp-in need an
            // avatar.
            _rootTransform.gameObject.SetActive(true);
            if (_avatar != null)
            {
                _menuTransitionAnimator.SetTrigger(_resetAnimationTable[screenID]);
                _avatar.ForceResetRotation(0.0f, 0.0f);
                _avatar.ShowAsLoading();
                _avatar.WarpIn();
            }
        }
        public void AnimateHomePose()
        {
            // Pose triggers fire only while the root is active. Without an avatar the trigger
            // still fires, but no rotation reset happens.
            if (_rootTransform.gameObject.activeSelf)
            {
                if (_avatar != null)
                {
                    _avatar.ForceResetRotation(0.0f, ResetDuration);
                }
                _menuTransitionAnimator.SetTrigger(HomeParam);
            }
        }
        public void AnimateArmoryPose()
        {
            if (_rootTransform.gameObject.activeSelf)
            {
                if (_avatar != null)
                {
                    _avatar.ForceResetRotation(0.0f, ResetDuration);
                }
                _menuTransitionAnimator.SetTrigger(ArmoryParam);
            }
        }
        public void AnimatePilotPose()
        {
            if (_rootTransform.gameObject.activeSelf)
            {
                if (_avatar != null)
                {
                    _avatar.ForceResetRotation(0.0f, ResetDuration);
                }
                _menuTransitionAnimator.SetTrigger(PilotParam);
            }
        }
        public void AnimateJetTrailPose()
        {
            if (_rootTransform.gameObject.activeSelf)
            {
                if (_avatar != null)
                {
                    _avatar.ForceResetRotation(0.0f, ResetDuration);
                    // The jet trail plays before the pose trigger fires; StopJetTrailPose stops
                    // it.
                    _avatar.PlayJetTrail();
                }
                _menuTransitionAnimator.SetTrigger(JetTrailParam);
            }
        }
        public void ChangeJetTrail(int jetTrailID)
        {
            // Recording the ID lets a later SetAvatarAndWeapon with the same trail skip reloading.
            _lastJetTrailID = jetTrailID;
            _avatar.ChangeJetTrail(jetTrailID);
        }
        public void StopJetTrailPose()
        {
            if (_avatar != null)
            {
                _avatar.StopJetTrail();
            }
        }
        public void Hide()
        {
            _rootTransform.gameObject.SetActive(false);
        }
        public void Land()
        {
            if (_avatar != null)
            {
                _avatar.Land();
            }
            // Recorded even without an avatar, so dragging stays blocked for
            // LandingDragDisableDuration either way.
            _landingTimestamp = Time.time;
        }
        public void Takeoff()
        {
            if (_avatar != null)
            {
                _avatar.Takeoff();
            }
        }
        public void BeginVisualRotation(Vector3 position)
        {
            if (_avatar != null && IsDragEnabled())
            {
                _avatar.BeginVisualRotation(position);
            }
        }
        public void DragVisualRotation(Vector3 position)
        {
            if (_avatar != null && IsDragEnabled())
            {
                _avatar.DragVisualRotation(position);
            }
        }
        public void EndVisalRotation()
        {
            if (_avatar != null && IsDragEnabled())
            {
                _avatar.EndVisalRotation();
            }
        }
        private bool IsDragEnabled()
        {
            return Time.time > _landingTimestamp + LandingDragDisableDuration;
        }
        public void SetAvatarAndWeapon(int avatarID, int avatarSkinID, int weaponID, int jetTrailID, AvatarLoadedHandler onAvatarLoaded = null, ReferenceCounter counter = null)
        {
            // The callback is still invoked, so a caller waiting on it carries on even though
            // nothing loads.
            if (!_rootTransform.gameObject.activeSelf)
            {
                Logger.LogError("Cannot set the avatar when the root transform is inactive");
                onAvatarLoaded?.Invoke();
                return;
            }

            // Any changed ID, or no avatar at all, starts a reload. Otherwise the callback runs at
            // once.
            if (_avatar == null || _lastAvatarID != avatarID || _lastWeaponID != weaponID || _lastJetTrailID != jetTrailID || _lastAvatarSkinID != avatarSkinID)
            {
                if (_loadAvatarRoutine != null && _loadAvatarRoutine.IsRunning)
                {
                    // A half-finished load is stopped and its weapon released before the
                    // replacement starts.
                    _loadAvatarRoutine.Stop();
                    if (_avatar != null)
                    {
                        _avatar.ReleaseWeapon();
                    }
                }
                // Pre-increment gives the new request a fresh ID. Callbacks from older requests
                // then see a mismatch and discard their results.
                int coroutineID = ++_loadRoutineID;
                _loadAvatarRoutine = Coroutine.SYBEVANStartCoroutine(SetAvatarAndWeaponCoroutine(coroutineID, avatarID, avatarSkinID, weaponID, jetTrailID, onAvatarLoaded, counter));
            }
            else
            {
                onAvatarLoaded?.Invoke();
            }
        }
        public void SkinWipe(int avatarSkinID, ReferenceCounter counter)
        {
            // Same skin: nothing happens and the counter is not touched.
            if (avatarSkinID == _lastAvatarSkinID)
            {
                return;
            }

            if (_avatar.WipeMaterial != null)
            {
                VisualDataService.ReleaseMenuAvatarSkinWipe(_lastWipedSkin, _avatar.WipeMaterial);
            }

            int coroutineID = ++_loadRoutineID;
            // Reset so that both halves of this new wipe must arrive before CheckIfWipeReady
            // applies them.
            _wipeRoutineCount = 0;

            counter?.Increment();
            // The wipe material belongs to the outgoing skin, so it is requested before
            // _avatarSkinVisualData is replaced. The lambda uses a local copy, since the field
            // may already hold the new skin when it runs.
            AvatarSkinVisualData wipedSkin = _avatarSkinVisualData;
            VisualDataService.LoadAvatarMenuSkinWipe(wipedSkin, (a, f) => { OnSkinWipeLoaded(wipedSkin, a, f, coroutineID, counter); });
            _lastAvatarSkinID = avatarSkinID;
            // The outgoing skin, so CheckIfWipeReady and later releases use its data.
            _lastWipedSkin = _avatarSkinVisualData;

            _avatarSkinVisualData = VisualDataService.GetAvatarSkin(avatarSkinID);

            counter?.Increment();
            VisualDataService.LoadAvatarMenuSkin(_avatarSkinVisualData, (a, f) => { OnSkinLoaded(_avatarSkinVisualData, a, f, coroutineID, counter); });
        }
        private System.Collections.IEnumerator SetAvatarAndWeaponCoroutine(int coroutineID, int avatarID, int avatarSkinID, int weaponID, int jetTrailID, AvatarLoadedHandler onAvatarLoaded, ReferenceCounter counter)
        {
            // The previous IDs are kept locally because the fields are overwritten just below but
            // are still needed for comparisons.
            int lastAvatarID = _lastAvatarID;
            int lastWeaponID = _lastWeaponID;
            int lastAvatarSkinID = _lastAvatarSkinID;

            // Fields are updated before anything loads, so a repeat call with the same IDs finds
            // them already recorded.
            _lastAvatarID = avatarID;
            _lastWeaponID = weaponID;
            _lastJetTrailID = jetTrailID;
            _lastAvatarSkinID = avatarSkinID;
            bool loadedAvatar = false;
            counter?.Increment();
            // The avatar is rebuilt when the avatar or skin changed. A weapon-only or
            // jet-trail-only change keeps the current avatar.
            if (_avatar == null || lastAvatarID != avatarID || lastAvatarSkinID != avatarSkinID)
            {
                loadedAvatar = true;
                if (_avatar != null)
                {
                    VisualDataService.ReleaseMenuAvatarSkin(_avatarSkinVisualData, _avatar.LoadedMaterial);
                    VisualDataService.ReleaseMenuAvatar(_avatarVisualData, _avatar);
                    if (_avatar.WipeMaterial != null)
                    {
                        VisualDataService.ReleaseMenuAvatarSkinWipe(_lastWipedSkin, _avatar.WipeMaterial);
                    }
                    _avatar = null;
                }

                _avatarVisualData = VisualDataService.GetAvatar(avatarID);
                _avatarSkinVisualData = VisualDataService.GetAvatarSkin(avatarSkinID);

                // _avatar is filled in by OnMenuAvatarLoaded only if this routine is still the
                // latest; the loop polls it once per frame.
                VisualDataService.LoadAvatarMenu(_avatarVisualData, (asset, fullyLoaded) => { OnMenuAvatarLoaded(coroutineID, asset, fullyLoaded); }, _avatarSkinVisualData);

                while (_avatar == null)
                {
                    yield return null;
                }

                _avatar.Transform.localScale = Vector3.zero;
            }

            // The weapon loads for a new avatar or a changed weapon. For example, if only the jet
            // trail changed, neither holds and one frame is yielded.
            if (loadedAvatar || lastWeaponID != weaponID)
            {
                _avatar.LoadWeapon(DataService.GetWeapon(weaponID), VisualDataService.GetWeapon(weaponID));
                while (_avatar.IsLoadingWeapon)
                {
                    yield return null;
                }
            }
            else
            {
                yield return null; // weapon is already loaded, wait a frame so the yield return the same as the end of the first if statement
            }

            if (loadedAvatar)
            {
                // A new avatar is placed under the 3D UI root, with both transforms reset.
                _rootTransform.SetParent(RootController.Root3d);
                _rootTransform.Reset();
                _avatar.Transform.Parent(_rootTransform);
                _avatar.Transform.Reset();

                if (!_isFirstLoad)
                {
                    _avatar.ShowAsLoading();

                    // Deactivating and reactivating the object runs the avatar's
                    // OnDisable/OnEnable callbacks.
                    _avatar.gameObject.SetActive(false);
                    _avatar.gameObject.SetActive(true);
                }
            }
            if (!_isFirstLoad)
            {
                _avatar.WarpIn();
            }

            _isFirstLoad = false;

            // The jet trail is applied on every completed load, changed or not.
            ChangeJetTrail(jetTrailID);
            // Balances the Increment made at the start of the routine.
            counter?.Decrement();
            onAvatarLoaded?.Invoke();
        }
        private void OnMenuAvatarLoaded(int coroutineID, MenuAvatar avatar, bool fullyLoaded)
        {
            // A stale avatar result is destroyed instead of being assigned.
            if (_loadRoutineID != coroutineID)
            {
                if (avatar != null)
                {
                    UnityEngine.Object.Destroy(avatar.gameObject);
                }
                return;
            }
            _avatar = avatar;
        }
        private void OnSkinLoaded(AvatarSkinVisualData data, Material asset, bool fullyLoaded, int loadRoutine, ReferenceCounter counter)
        {
            // Callbacks may report partial loads, and only the fully loaded report balances the
            // counter.
            if (fullyLoaded)
            {
                counter?.Decrement();
            }

            // Stale results are released. For a current request, only a fully loaded material
            // counts toward the wipe.
            if (loadRoutine != _loadRoutineID)
            {
                VisualDataService.ReleaseMenuAvatarSkin(data, asset);
            }
            else if (fullyLoaded)
            {
                _pendingMaterial = asset;

                ++_wipeRoutineCount;
                CheckIfWipeReady();
            }
        }
        private void OnSkinWipeLoaded(AvatarSkinVisualData data, Material asset, bool fullyLoaded, int loadRoutine, ReferenceCounter counter)
        {
            if (fullyLoaded)
            {
                counter?.Decrement();
            }

            if (loadRoutine != _loadRoutineID)
            {
                VisualDataService.ReleaseMenuAvatarSkinWipe(data, asset);
            }
            else if (fullyLoaded)
            {
                _pendingWipeMaterial = asset;

                ++_wipeRoutineCount;
                CheckIfWipeReady();
            }
        }
        private void CheckIfWipeReady()
        {
            // Runs only once both skin and wipe material are pending. The old skin's material is
            // released before the new pair is applied and the wipe plays.
            if (_wipeRoutineCount == 2)
            {
                if (_lastWipedSkin != null)
                {
                    VisualDataService.ReleaseMenuAvatarSkin(_lastWipedSkin, _avatar.LoadedMaterial);
                }
                _avatar.SetMaterial(_pendingMaterial);
                _avatar.SetWipeMaterial(_pendingWipeMaterial);
                _avatar.SkinWipe();
                _pendingMaterial = null;
                _pendingWipeMaterial = null;
            }
        }
        /// <summary>
        /// Callback invoked when SetAvatarAndWeapon finishes, is skipped or cannot run.
        /// </summary>
        public delegate void AvatarLoadedHandler();
    }
}
