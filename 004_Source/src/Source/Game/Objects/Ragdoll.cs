/*
 * Switches a pawn between animated and physics-driven states on death, can break it into pooled
 * gib objects, and then fades and resets it after a fixed lifetime. Initialize creates one
 * inactive gib per prefab, all sharing one cloned material, and Start caches the rigidbodies and
 * colliders under the ragdoll root. StartRagdoll and TriggerDeathStyle fill _ragdollParts, and
 * Dismember activates and throws the matching gibs. ToggleRagdoll runs coroutines that turn
 * physics on or off over two frames, and FixedUpdate applies the pending impulse. Tick counts the
 * lifetime and starts CleanUpRagDollRoutine, which fades the batch color and restores body parts
 * and the animator.
 */
using System;
using System.Collections.Generic;
using Neon;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.Audio;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Game.Factories;
using Source.Game.Graphics;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Settings;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using ArmajetClientKillInfo = Source.Core.ArmajetClientService.KillInfo;

namespace Source.Game.Objects
{
    public sealed class Ragdoll : SYBEVANBehaviour, IInitialize, ITickable
    {
        public event RagdollDespawnComplete RagdollDespawnComplete;
        public event RagdollDespawnBeginEvent RagdollDespawnBegin;

        public Rigidbody RootRigidBody => _rootRigidBody;

        [Inject]
        private RagdollBloodFactory BloodFactory { set; get; }

        [Inject]
        private GameSettings GameSettings { set; get; }

        [Inject]
        private IAudioService AudioService { set; get; }

        [Inject]
        private BatchInstanceInfo BatchInfo { set; get; }

        [Inject]
        private IResourceService ResourceService { set; get; }

        [Inject]
        private PawnAnimatorEnabledSignal PawnAnimatorEnabledSignal { set; get; }

        [Inject]
        private ShowGoreSignal ShowGoreSignal { set; get; }

        [Inject]
        private UserSettingsData UserSettingsData { set; get; }

        /// <summary>
        /// Length of the per-part array in BatchInfo; ToggleRagdollPart writes indices 0 through
        /// 11, so this must stay at least 12.
        /// </summary>
        private const int MaxBodyPartCount = 12;
        private static readonly int JiggleParam = Animator.StringToHash("Jiggle");
        /// <summary>
        /// StartRagdoll raises any velocity component smaller than this in magnitude up to this
        /// value, so the body and gibs always visibly move.
        /// </summary>
        private const float MinGibVelocity = 7f;
        /// <summary>
        /// Seconds Tick waits after the ragdoll is enabled before starting the fade; with the 0.5 s
        /// fade a body disappears about 3 s after death.
        /// </summary>
        private const float RagdollLifeTime = 2.5f;
        private const float RagdollFadeTime = 0.5f;
        private static readonly string GibSettingsLocation = "Data/Gibs/GibSettings";

        /// <summary>
        /// Last requested ragdoll state. ToggleRagdoll compares against it so the enable or disable
        /// routine only runs on a change, and Tick only counts lifetime while it is true.
        /// </summary>
        private bool _enabled;
        private float _currentFadeTime;
        private float _ragDollLifeTimer;
        /// <summary>
        /// Set when the cleanup routine starts so Tick does not start a second one; cleared again
        /// in CleanUpRagdollData.
        /// </summary>
        private bool _despawning;
        private IDataService _dataService;
        /// <summary>
        /// False when the pawn was fully gibbed. TriggerDeathStyle then returns early, and
        /// Dismember skips blood and hiding body parts because there is no intact body to show.
        /// </summary>
        private bool _showRagDoll;
        private SYBEVANCoroutine _coroutine;
        /// <summary>
        /// Pending impulse handed from RagdollEnableRoutine to the next FixedUpdate, so the force
        /// is applied in a physics step after the bodies became non-kinematic.
        /// </summary>
        private bool _applyForce;
        private Vector3 _ragDollForce;
        private List<RagdollBlood> _ragdollBloodEffects;
        private List<RagdollPartID> _ragdollParts;
        private Rigidbody[]  _ragdollRigidbodies;
        private Collider[] _colliders;
        /// <summary>
        /// Animator local position captured in Initialize; used to undo both physics drift and the
        /// far-away offset used to hide the model.
        /// </summary>
        private Vector3 _restorePosition;
        private List<Gib3d> _gibInstances;
        /// <summary>
        /// One delegate instance reused for every gib subscribe and unsubscribe, so no new delegate
        /// is allocated per subscription.
        /// </summary>
        private GibDespawnCompleteDelegate _onGibDespawned;
        private GibSettings _gibSettings;
        private bool _showGore;
        /// <summary>
        /// Copy of the first gib prefab's material shared by all of this ragdoll's gibs; it is
        /// owned here and destroyed in OnDestroy.
        /// </summary>
        private Material _clonedMaterial;

        #region Serialized
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private Transform _ragDollRoot;
        [SerializeField]
        private List<Transform> _ragDollTransforms;
        [SerializeField]
        private BurningDeath _burningDeathAnimation;
        [SerializeField]
        private AudioEvent _gibAudioEvent;
        [SerializeField]
        private AudioEvent _limbAudioEvent;
        [SerializeField]
        private Rigidbody _rootRigidBody;
        #endregion

        /// <summary>
        /// Latest kill info. If it arrives before StartRagdoll, StartRagdoll replays it through
        /// TriggerDeathStyle; it is reset to default on cleanup and destroy.
        /// </summary>
        private ArmajetClientKillInfo _killInfo;

        protected override void Awake()
        {
            base.Awake();
            // Created in Awake rather than Initialize so OnDestroy can iterate it even when the
            // resource service was missing and no gibs were made.
            _gibInstances = new List<Gib3d>();
        }

        public void Initialize()
        {
            if (AudioService == null)
            {
                _logger.LogError("AUDIO SERVICE FAILED TO BE INJECTED");
            }

            if (BloodFactory != null)
            {
                _ragdollBloodEffects = BloodFactory.Objects;
            }
            else
            {
                _logger.LogError("Ragdoll blood effects factory not found!");
            }

            // Set this gameobjects batch info to be full health.
            if (BatchInfo != null)
            {
                // A fresh array with every entry at 1 means every body part starts visible;
                // ToggleRagdollPart later writes 0 to hide parts.
                BatchInfo._bodyParts = new float[MaxBodyPartCount];

                float[] bodyParts = BatchInfo._bodyParts;
                for (int i = 0; i < MaxBodyPartCount; i++)
                {
                    bodyParts[i] = 1;
                }
            }

            _ragdollParts = new List<RagdollPartID>();

            //Store off the position of the animator, to restore it after its been ragdolled through physics.
            _restorePosition = _animator.transform.localPosition;

            //Set up clone of gibsettings
            if (ResourceService != null)
            {
                _gibSettings = ResourceService.GetAsset<GibSettings>(GibSettingsLocation);

                List<Gib3d> gibPrefabs = _gibSettings.GibPrefabs;
                // Requires at least one gib prefab. Giving the instances a cloned material means
                // per-ragdoll material changes never touch the prefab asset's material.
                _clonedMaterial = UnityEngine.Object.Instantiate(gibPrefabs[0].GibRenderer.sharedMaterial);

                //Cache the gib3d component off for quick turning on and off.
                for (int i = 0; i < gibPrefabs.Count; i++)
                {
                    Gib3d gibInstance = UnityEngine.Object.Instantiate(gibPrefabs[i]);
                    gibInstance.GibRenderer.sharedMaterial = _clonedMaterial;
                    gibInstance.gameObject.SetActive(false);
                    _gibInstances.Add(gibInstance);
                }
            }
            else
            {
                LogError("Unable to find resource service! GameObject: {0}", name);
            }

            //Show Gore
            if (UserSettingsData != null)
            {
                _showGore = UserSettingsData.GameplaySettingsData.ShowGore;
            }

            // Caching intentionally left out. 
            if (ShowGoreSignal != null)
            {
                ShowGoreSignal.Event += OnShowGore;
            }
            else
            {
                LogError("Show gore signal not injected!");
            }

            if (_ragDollTransforms == null || _ragDollTransforms.Count == 0)
            {
                LogError(string.Format("{0} found on GameObject: {1}", _ragDollTransforms, name));
            }
            else
            {
                for (int i = 0; i < _ragDollTransforms.Count; i++)
                {
                    Transform t = _ragDollTransforms[i];
                    if (t == null)
                    {
                        LogError(string.Format(
                            "Found uninitialized ragdoll transform found at index: {0} GameObject: {1}",
                            i,
                            name)
                        );
                    }
                }
            }

            // Cached once here; ExplodeRagdoll, Dismember and OnGibDespawnComplete all use this
            // same field.
            _onGibDespawned = OnGibDespawnComplete;
        }

        private void Start()
        {
            // Collected from the whole root hierarchy; RagdollEnableRoutine indexes element 0, so
            // at least one rigidbody must exist.
            _ragdollRigidbodies = _ragDollRoot.GetComponentsInChildren<Rigidbody>();
            _colliders = _ragDollRoot.GetComponentsInChildren<Collider>();

            // Forcing _enabled to true makes ToggleRagdoll(false) see a change and run
            // RagdollDisableRoutine, which starts every body kinematic with its colliders off.
            _enabled = true;
            ToggleRagdoll(false, Vector3.zero, false);
            _enabled = false;
        }

        public void Tick()
        {
            // Counts only after the ragdoll is enabled. The gibbed path sets _enabled directly
            // without physics, so gibbed deaths also expire after RagdollLifeTime.
            if (_enabled && !_despawning)
            {
                if (_ragDollLifeTimer < RagdollLifeTime)
                {
                    _ragDollLifeTimer += Time.deltaTime;
                }
                else
                {
                    // Guards against starting cleanup while an earlier cleanup routine is still
                    // running.
                    if (_coroutine == null || !_coroutine.IsRunning)
                    {
                        _despawning = true;
                        _coroutine = SYBEVANStartCoroutine(CleanUpRagDollRoutine());
                    }
                }
            }
        }

        private void FixedUpdate()
        {
            if (_applyForce)
            {
                // Scaled by the gameplay multiplier, then cleared so the impulse is applied only
                // once per enable.
                ApplyForce(_ragDollForce * GameSettings.GameplaySettings.RagdollVelocityMultiplier);
                _applyForce = false;
                _ragDollForce = Vector3.zero;
            }
        }

        /// <summary>
        /// Returns only active effects to the pool, leaving inactive pooled ones untouched.
        /// </summary>
        private void ClearRagdollBloodEffects()
        {
            if (_ragdollBloodEffects != null)
            {
                for (int i = 0; i < _ragdollBloodEffects.Count; i++)
                {
                    RagdollBlood blood = _ragdollBloodEffects[i];
                    if (blood.Active)
                    {
                        blood.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Releases everything this instance owns: the cleanup coroutine, blood effects, gib
        /// instances, the cloned material, the gib settings asset and the gore signal subscription.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_coroutine != null && _coroutine.IsRunning)
            {
                _coroutine.Stop();
            }

            _enabled = false;
            _despawning = false;

            ClearRagdollBloodEffects();

            if (BloodFactory != null)
            {
                BloodFactory.Clear();
            }

            BloodFactory = null;
            _ragdollBloodEffects = null;
            _killInfo = default(ArmajetClientKillInfo);

            for (int i = 0; i < _gibInstances.Count; i++)
            {
                Gib3d instance = _gibInstances[i];
                if (instance != null)
                {
                    UnityEngine.Object.Destroy(instance.gameObject);
                }
            }
            if (ShowGoreSignal != null)
            {
                ShowGoreSignal.Event -= OnShowGore;
            }

            if (_clonedMaterial != null)
            {
                UnityEngine.Object.Destroy(_clonedMaterial);
            }

            if (ResourceService != null)
            {
                ResourceService.ReleaseAsset(GibSettingsLocation, _gibSettings);
            }

            _gibInstances.Clear();
            _gibInstances = null;
            ShowGoreSignal = null;
            ResourceService = null;
        }

        /// <summary>
        /// Entry point on death. Velocity is adjusted before use; for example (3, -2, 0) becomes
        /// (7, 7, 0), because a |y| below 7 is set to +7 regardless of sign and x in (0, 7) becomes
        /// 7. An x of exactly 0 stays 0, and a y of -10 is kept.
        /// </summary>
        public void StartRagdoll(int avatarId, Vector3 velocity, bool isGibbed)
        {
            if (!_showGore)
            {
                // If gore is disabled, prevent dismemberment.
                isGibbed = false;
            }

            // The animator must stop before physics drives the bones, and the model is moved back
            // in case cleanup left it hidden at the far-away offset.
            _animator.enabled = false;
            _animator.transform.localPosition = _restorePosition;

            //Clamp velocities to a multiplied minimum, so gibs move
            if (Math.Abs(velocity.y) < MinGibVelocity)
            {
                velocity.y = MinGibVelocity;
            }

            if (velocity.x > 0f && velocity.x < MinGibVelocity)
            {
                velocity.x = MinGibVelocity;
            }
            else if (velocity.x < 0f && velocity.x > -MinGibVelocity)
            {
                velocity.x = -MinGibVelocity;
            }
            
            // Stored as the base direction for gib throws in Dismember and as the impulse for the
            // non-gibbed ragdoll.
            _ragDollForce = velocity;

            _showRagDoll = !isGibbed;

            //Toss all the gibs everywhere.
            if (isGibbed)
            {
                //Clear body parts.
                _ragdollParts.Clear();

                //Add all the ragdoll parts
                _ragdollParts.Add(RagdollPartID.Torso);
                // All six parts are queued, so Dismember's part count is above 4 and the full gib
                // sound plays.
                _ragdollParts.Add(RagdollPartID.Head);
                _ragdollParts.Add(RagdollPartID.LeftArm);
                _ragdollParts.Add(RagdollPartID.LeftLeg);
                _ragdollParts.Add(RagdollPartID.RightLeg);
                _ragdollParts.Add(RagdollPartID.RightArm);

                Dismember();
                // Set directly without running the physics routines, so only Tick's lifetime and
                // cleanup apply to a gibbed body.
                _enabled = true;

                //Move animator model out of sight.
                _animator.transform.localPosition = Vector3.one * 999.0f;
            }
            else
            {
                // Only the non-gibbed path turns physics on. Kill info stored earlier is replayed
                // because TriggerDeathStyle returns early while _showRagDoll is still false.
                ToggleRagdoll(true, _ragDollForce, false);
                if (_killInfo.Weapon != null)
                {
                    TriggerDeathStyle(_killInfo);
                }
            }
        }

        /// <summary>
        /// Picks which limbs to sever from where the hit landed and what weapon caused it. It can
        /// be called before or after StartRagdoll, because the info is stored first.
        /// </summary>
        public void TriggerDeathStyle(ArmajetClientKillInfo info)
        {
            _killInfo = info;
            if (!_showRagDoll)
            {
                return;
            }

            //Clear body parts.
            _ragdollParts.Clear();
            // The integer overload excludes the upper bound, so this yields 1 to 4. An explosive
            // hit keeps both limbs on a 4, and a high-damage arm or leg hit keeps them on a 3 or
            // 4.
            int randomChance = UnityEngine.Random.Range(1, 5);

            // A null weapon makes both checks false; the lifted comparison on a null Damage also
            // evaluates to false.
            bool isExplosive = _killInfo.Weapon?.IsExploding == true;
            bool isHighDamage = _killInfo.Weapon?.Damage >= 50;

            //Handle top half of target
            if (info.Offset.y > 0.0f)
            {
                //Type of damage.
                if (isExplosive)
                {
                    //randomly destroy one of the arms. or both, but not head, and not legs.

                    if (randomChance == 1)
                    {
                        _ragdollParts.Add(RagdollPartID.LeftArm);
                    }
                    else if (randomChance == 2)
                    {
                        _ragdollParts.Add(RagdollPartID.RightArm);
                    }
                    else if (randomChance == 3)
                    {
                        _ragdollParts.Add(RagdollPartID.LeftArm);
                        _ragdollParts.Add(RagdollPartID.RightArm);
                    }
                }
                else if (isHighDamage)
                {
                    // Above 0.5 a high-damage hit removes the head; between 0 and 0.5 it may
                    // remove one arm. Explosive weapons take precedence and never remove the head.
                    if (info.Offset.y > 0.5f)
                    {
                        //Remove the head.
                        _ragdollParts.Add(RagdollPartID.Head);
                    }
                    else
                    {
                        //Randomly destroy only one arm. chance left side or right
                        if (randomChance == 1)
                        {
                            _ragdollParts.Add(RagdollPartID.LeftArm);
                        }
                        else if (randomChance == 2)
                        {
                            _ragdollParts.Add(RagdollPartID.RightArm);
                        }
                    }
                }
            }
            //Handle lower half of target.
            else if (info.Offset.y < -0.5f)
            {
                //Type of damage.
                if (isExplosive)
                {
                    //Randomly remove legs no arms destroyed.

                    if (randomChance == 1)
                    {
                        _ragdollParts.Add(RagdollPartID.LeftLeg);
                    }
                    else if (randomChance == 2)
                    {
                        _ragdollParts.Add(RagdollPartID.RightLeg);
                    }
                    else if (randomChance == 3)
                    {
                        _ragdollParts.Add(RagdollPartID.LeftLeg);
                        _ragdollParts.Add(RagdollPartID.RightLeg);
                    }
                }
                else if (isHighDamage)
                {
                    //Randomly destroy one leg
                    if (randomChance == 1)
                    {
                        _ragdollParts.Add(RagdollPartID.LeftLeg);
                    }
                    else if (randomChance == 2)
                    {
                        _ragdollParts.Add(RagdollPartID.RightLeg);
                    }
                }
            }

            // Burning applies independently of dismemberment whenever the weapon is incendiary or
            // the victim was ignited.
            if (_burningDeathAnimation != null)
            {
                if (_killInfo.Weapon?.IsIncendiary == true || _killInfo.IsIgnited)
                {
                    _burningDeathAnimation.StartBurningDeath();
                }
            }

            //Dismember the pawn.
            Dismember();
        }

        /// <summary>
        /// Returns without effect when gore is off or no parts were selected, so callers can call
        /// it unconditionally.
        /// </summary>
        private void Dismember()
        {
            if (!_showGore || _ragdollParts.Count == 0)
            {
                return;
            }

            for (int i = 0; i < _ragdollParts.Count; i++)
            {
                // Both lookups cast the part ID to an index, so _gibInstances and
                // _ragDollTransforms must be ordered by RagdollPartID.
                Gib3d gibInstance = _gibInstances[(int)_ragdollParts[i]];
                gibInstance.gameObject.SetActive(true);
                Transform ragDollTransform = _ragDollTransforms[(int)gibInstance.RagDollPartID];
                Transform newTransform = gibInstance.Transform != null ? gibInstance.Transform : gibInstance.transform;

                //Subscribe to despawn
                gibInstance.DespawnCompleteEvent += _onGibDespawned;

                //put it where the old part is, rotate it properly. (offset is somehow broken for this)
                newTransform.position = ragDollTransform.position;
                // The gib is reset to identity and then given only the bone's yaw, so it starts
                // upright at the bone position.
                newTransform.rotation = Quaternion.identity;
                Vector3 euler = newTransform.eulerAngles;

                if (gibInstance.RagDollPartID == RagdollPartID.RightArm)
                {
                    // The right arm and right leg take their yaw from the transforms at indices 2
                    // and 3 rather than from their own bone.
                    euler.y = _ragDollTransforms[2].eulerAngles.y;
                    newTransform.eulerAngles = euler;
                }
                else if (gibInstance.RagDollPartID == RagdollPartID.RightLeg)
                {
                    euler.y = _ragDollTransforms[3].eulerAngles.y;
                }
                else
                {
                    euler.y = ragDollTransform.eulerAngles.y;
                }

                newTransform.eulerAngles = euler;

                //Do blood if we're showing a ragdoll.
                if (_showRagDoll)
                {
                    // Blood is parented to the ragdoll root at the bone's local position, so it
                    // follows the falling body.
                    if (BloodFactory != null)
                    {
                        RagdollBlood fx = BloodFactory.Spawn();
                        Transform fxTransform = fx.Transform;
                        fxTransform.parent = _ragDollRoot;
                        fxTransform.localPosition = ragDollTransform.localPosition;
                        fxTransform.rotation = Quaternion.identity;
                    }

                    // Writes 0 to the body-part array so the intact body hides the limb that was
                    // replaced by a gib.
                    ToggleRagdollPart(gibInstance.RagDollPartID, 0, true);
                }

                // Rotates the death velocity in the XY plane by a random spread angle, with z
                // zeroed. Spin reuses that vector at a random scale and sets z to x + y.
                Vector3 force = GetRandomVector(_ragDollForce);

                Vector3 spinOffset = (force * UnityEngine.Random.Range(-2.0f, 2.0f));
                spinOffset.z = force.x + force.y;

                force *= GameSettings.GameplaySettings.GibVelocityMultiplier;
                // After scaling, y is made non-negative so gibs are always thrown upward or level.
                force.y = Math.Abs(force.y);
                gibInstance.ApplyForce(force, spinOffset);
            }

            if (AudioService != null)
            {
                //play the audio.
                if (_ragdollParts.Count > 4 && _gibAudioEvent != null)
                {
                    AudioService.Play(_gibAudioEvent, _transform, false);
                }
                else if (_limbAudioEvent != null)
                {
                    AudioService.Play(_limbAudioEvent, _transform, false);
                }
            }
        }

        /// <summary>
        /// Toggles the ragdoll physics on or off.
        /// </summary>
        public void ToggleRagdoll(bool enabled, Vector3 velocity, bool isJetpackDeath)
        {
            //Leave xor here.
            if (_enabled ^ enabled)
            {
                if (enabled)
                {
                    StartCoroutine(RagdollEnableRoutine(velocity, isJetpackDeath));
                }
                else
                {
                    StartCoroutine(RagdollDisableRoutine());
                }
            }

            _enabled = enabled;
        }

        /// <summary>
        /// Turns on limp physics with no gravity, no colliders and no impulse, so the body hangs in
        /// place until EndJetpackDeath explodes it.
        /// </summary>
        public void StartJetpackDeath()
        {
            _animator.enabled = false;
            _animator.transform.localPosition = _restorePosition;
            ToggleRagdoll(true, Vector3.zero, true);
        }

        public void EndJetpackDeath(Vector3 position)
        {
            // Scatters every gib from the given position; it does nothing when gore is disabled.
            ExplodeRagdoll(position);
        }

        #region Ragdoll Routines
        private System.Collections.IEnumerator RagdollDisableRoutine()
        {
            //We cant control the instance through the animator, so we re-enable it,
            //start and end with the transform restored then fade the effects out
            //with a call to be cleaned up later.
            _animator.enabled = true;
            // Setting the jiggle trigger while the animator is briefly enabled queues it before
            // the bones are frozen.
            _animator.SetTrigger(JiggleParam);
            _animator.enabled = false;

            yield return new WaitForEndOfFrame();

            for (int i = 0; i < _colliders.Length; i++)
            {
                var col = _colliders[i];
                col.enabled = false;
            }

            // Bodies are put to sleep and made kinematic without gravity so leftover physics
            // cannot move the bones once the animator takes over.
            for (int i = 0; i < _ragdollRigidbodies.Length; i++)
            {
                var body = _ragdollRigidbodies[i];
                body.Sleep();
                body.isKinematic = true;
                body.useGravity = false;
            }

            yield return new WaitForEndOfFrame();

            //Set the position back.
            if (BatchInfo != null)
            {
                // Leaves the batch color transparent, matching the end of the cleanup fade.
                BatchInfo._color = Color.clear;
            }

            _ragDollRoot.localRotation = Quaternion.identity;

            _animator.enabled = true;
            _animator.ResetTrigger(JiggleParam);

            // Runs two frames after the call, so it overrides any animator position set in the
            // meantime, such as the far-away offset in CleanUpRagdollData.
            _animator.transform.localPosition = _restorePosition;
        }

        private System.Collections.IEnumerator RagdollEnableRoutine(Vector3 velocity, bool isJetpackDeath)
        {
            _animator.enabled = false;

            // Waiting for the end of the frame after disabling the animator stops its last pose
            // write from fighting the physics bodies.
            yield return new WaitForEndOfFrame();

            for (int i = 0; i < _colliders.Length; i++)
            {
                var col = _colliders[i];
                // Jetpack deaths keep colliders off and gravity off so the body stays attached to
                // the flight path instead of falling or colliding.
                col.enabled = isJetpackDeath == false;
            }

            for (int i = 0; i < _ragdollRigidbodies.Length; i++)
            {
                Rigidbody body = _ragdollRigidbodies[i];
                body.isKinematic = false;
                body.useGravity = isJetpackDeath == false;
            }

            _ragdollRigidbodies[0].useGravity = isJetpackDeath == false;

            yield return new WaitForEndOfFrame();

            // Hands the impulse to FixedUpdate; jetpack deaths get none.
            _applyForce = !isJetpackDeath;
            _ragDollForce = velocity;
        }
        #endregion

        /// <summary>
        /// Activates every gib at one point and throws each one in a random XY direction with a
        /// speed of 20. It ignores _showRagDoll and the part list.
        /// </summary>
        public void ExplodeRagdoll(Vector3 position)
        {
            if (_showGore)
            {
                if (AudioService != null && _gibAudioEvent != null)
                {
                    AudioService.Play(_gibAudioEvent, _transform, false);
                }

                if (_gibInstances != null)
                {
                    for (int i = 0; i < _gibInstances.Count; i++)
                    {
                        Gib3d instance = _gibInstances[i];
                        if (object.ReferenceEquals(instance, null))
                        {
                            continue;
                        }

                        //Move to the position.
                        instance.Transform.position = position;
                        //Turn on.
                        instance.gameObject.SetActive(true);
                        //Subscribe to despawn
                        instance.DespawnCompleteEvent += _onGibDespawned;
                        //Calculate a random direction.
                        float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                        Vector3 normalized = Vector3.zero;
                        normalized.x = MathUtility.Cos(angle);
                        normalized.y = MathUtility.Sin(angle);

                        normalized *= 20.0f;

                        // Steep downward throws are flipped upward at half strength; for example,
                        // a y of -16 becomes 8, while a y of -8 is kept.
                        if (normalized.y < -10.0f)
                        {
                            normalized.y = -normalized.y * .5f;
                        }

                        // Torque follows the throw direction scaled between 0.2 and 0.6.
                        Vector3 torque = normalized * UnityEngine.Random.Range(0.2f, 0.6f);
                        instance.ApplyForce(normalized, torque);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a limb to its entries in the 12-slot array: one slot for the head and two for each
        /// other part. A value of 0 hides them and 1 shows them; without BatchInfo nothing changes.
        /// Part IDs not listed leave the array unchanged.
        /// </summary>
        public void ToggleRagdollPart(RagdollPartID part, int toggleValue, bool skipSettingRenderer = false)
        {
            if (BatchInfo == null)
            {
                return;
            }

            float[] bodyParts = BatchInfo._bodyParts;
            switch (part)
            {
                case RagdollPartID.Torso:
                    {
                        bodyParts[1] = toggleValue; //Chest
                        bodyParts[2] = toggleValue; //Waist
                        break;
                    }
                case RagdollPartID.Head:
                    {
                        bodyParts[0] = toggleValue; //Head
                        break;
                    }
                case RagdollPartID.LeftArm:
                    {
                        bodyParts[5] = toggleValue; //LeftBicep
                        bodyParts[7] = toggleValue; //LeftForearm
                        break;
                    }
                case RagdollPartID.LeftLeg:
                    {
                        bodyParts[8] = toggleValue; //LeftLeg
                        bodyParts[10] = toggleValue; //LeftShin
                        break;
                    }
                case RagdollPartID.RightArm:
                    {
                        bodyParts[4] = toggleValue; //RightBicep
                        bodyParts[6] = toggleValue; //RightForearm
                        break;
                    }
                case RagdollPartID.RightLeg:
                    {
                        bodyParts[9] = toggleValue; //RightLeg
                        bodyParts[11] = toggleValue; //RightShin
                        break;
                    }
            }
        }

        /// <summary>
        /// The impulse goes only to the root body; the other bones follow through their joints.
        /// </summary>
        private void ApplyForce(Vector3 force)
        {
            if (_rootRigidBody != null)
            {
                _rootRigidBody.AddForce(force, ForceMode.Impulse);
            }
        }

        //Cleanup ragdolls, fades them out.
        private System.Collections.IEnumerator CleanUpRagDollRoutine()
        {
            // Despawn-begin listeners are told before blood stops and the fade begins.
            RagdollDespawnBeginEvent despawnBeginDelegate = RagdollDespawnBegin;
            if (despawnBeginDelegate != null)
            {
                despawnBeginDelegate(this);
            }

            Color startColor = Color.white;
            Color endColor = Color.clear;
            endColor.a = 0.0f;

            //Stop blood effects
            if (BloodFactory != null)
            {
                List<RagdollBlood> effects = BloodFactory.Objects;
                for (int i = 0; i < effects.Count; i++)
                {
                    RagdollBlood exisitingFx = effects[i];

                    if (exisitingFx != null && exisitingFx.Active)
                    {
                        // StopEffect only stops emission, so particles already in the air finish
                        // naturally during the fade.
                        exisitingFx.StopEffect();
                    }
                }
            }

            // The fade goes from white to transparent over 0.5 s; at 0.25 s, for example, the lerp
            // factor is 0.5. The timer is a field, so it is reset in CleanUpRagdollData for the
            // next death.
            while (_currentFadeTime < RagdollFadeTime)
            {
                if (BatchInfo != null)
                {
                    BatchInfo._color = Color.Lerp(startColor, endColor, _currentFadeTime / RagdollFadeTime);
                }

                _currentFadeTime += Time.deltaTime;
                yield return null;
            }
            
            RagdollDespawnComplete despawnCompleteDelegate = RagdollDespawnComplete;
            if (despawnCompleteDelegate != null)
            {
                despawnCompleteDelegate(this);
            }

            // The complete event fires before the data is reset, so listeners still see the
            // ragdoll in its faded state.
            CleanUpRagdollData();

            _showRagDoll = false;

            if (_burningDeathAnimation != null)
            {
                _burningDeathAnimation.ResetBurningDeath();
            }
        }

        //Resets ragdoll data
        private void CleanUpRagdollData()
        {
            // Returns the pawn to its pre-death state so the same instance can ragdoll again.
            ClearRagdollBloodEffects();

            _despawning = false;
            _ragDollLifeTimer = 0.0f;
            _currentFadeTime = 0.0f;
            // _enabled is still true here, so this starts RagdollDisableRoutine to freeze the
            // physics bodies.
            ToggleRagdoll(false, Vector3.zero, false);
            _animator.enabled = true;

            //Inform animationcontroller to resume processing state.
            PawnAnimatorEnabledSignal.Fire();

            //Restore body parts to their full state.
            if (BatchInfo != null)
            {
                float[] bodyParts = BatchInfo._bodyParts;
                for (int i = 0; i < bodyParts.Length; i++)
                {
                    bodyParts[i] = 1.0f;
                }
            }

            //Move the animator out of sight.
            _animator.transform.localPosition = Vector3.one * 999.0f;

            _showRagDoll = false;

            _killInfo = default(ArmajetClientKillInfo);
        }

        public void RestoreRagdoll()
        {
            // Undoes the far-away offset used to hide the model after gibbing or cleanup.
            _animator.transform.localPosition = _restorePosition;
        }

        private Vector3 GetRandomVector(Vector3 source)
        {
            // The spread bounds come from the gameplay settings; the drawn value is passed
            // straight to RotateVector as the angle.
            float angle = UnityEngine.Random.Range(GameSettings.GameplaySettings.GibMinSpreadAmount, GameSettings.GameplaySettings.GibMaxSpreadAmount);
            return RotateVector(source, angle);
        }

        private Vector3 RotateVector(Vector3 source, float angle)
        {
            Vector3 rotated;
            // A standard 2D rotation in the XY plane; for example, rotating (1, 0, 5) by an angle
            // with cosine c and sine s gives (c, s, 0), so z is always discarded.
            rotated.x = MathUtility.Cos(angle) * source.x - MathUtility.Sin(angle) * source.y;
            rotated.y = MathUtility.Sin(angle) * source.x + MathUtility.Cos(angle) * source.y;
            rotated.z = 0;
            return rotated;
        }

        /// <summary>
        /// Hides the gib and removes the subscription so the next activation subscribes only once.
        /// </summary>
        private void OnGibDespawnComplete(Gib3d gib)
        {
            //Deactivate
            gib.gameObject.SetActive(false);

            //Unsubscribe
            gib.DespawnCompleteEvent -= _onGibDespawned;
        }

        private void OnShowGore(bool show)
        {
            // Read at each later StartRagdoll, Dismember and ExplodeRagdoll, so changing it does
            // not affect gibs already in flight.
            _showGore = show;
        }
    }
}
