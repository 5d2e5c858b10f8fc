/*
 * Runs the end-of-round rewards screen. When the menu becomes active, it caches the round stats,
 * fills the valor, rank, unlock, loadout and bounty sub-views, and sets the animator flags that
 * decide which parts of the sequence play. The player's menu avatar loads asynchronously. Its
 * callback parents the avatar, equips a weapon, puts the avatar's animator into the play-animation
 * list and fires Play. While the FTUE service is active, fixed IDs and a forced bounty win replace
 * the live data. Collect presses and the end of the sequence both lead to Complete, which pops the
 * screen and may fire the bounty award.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Core.FTUE;
using Source.Core.Audio;
using Source.Game.UI.Signals;
using Source.Core.ArmajetClientService;
using NorviRio.Core;
using DependencyInjection = SYBEVAN.DependencyInjection;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class EndRoundRewardsView : MenuView
    {
        private static readonly int PlayParam = Animator.StringToHash("Play");
        private static readonly int RankUpParam = Animator.StringToHash("RankUp");
        private static readonly int BountyParam = Animator.StringToHash("Bounty");
        private static readonly int BountyWinParam = Animator.StringToHash("BountyWin");
        private static readonly int RoundWinParam = Animator.StringToHash("RoundWin");
        private static readonly int SkipParam = Animator.StringToHash("Skip");
        private static readonly int BlueprintParam = Animator.StringToHash("Blueprint");
        private static readonly int ClaimParam = Animator.StringToHash("Claim");
        private static readonly int FTUESkipParam = Animator.StringToHash("FTUESkip");
        private static readonly int FTUESkipToEORBountyIdleParam = Animator.StringToHash("FTUESkipToEORBountyIdle");

        /// <summary>
        /// Tracks the two-press claim flow for a won bounty. The first press plays Claim and the
        /// second press completes the screen.
        /// </summary>
        private enum AnimationState
        {
            Main,
            ReadyToComplete,
        }

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private PressedButton _skipButton;
        [SerializeField]
        private Transform _avatarLocator;
        [SerializeField]
        private AE_PlayAnimation _playAnimation;
        [SerializeField]
        private AE_SequenceDone _sequenceDone;
        [SerializeField]
        private ValorContentsView _valorContentsView;
        [SerializeField]
        private RankContentsView _rankContentsView;
        [SerializeField]
        private BlueprintUnlockedView _blueprintUnlockedView;
        [SerializeField]
        private LoadoutContentsView _loadoutContentsView;
        [SerializeField]
        private BountyRewardsView _bountyRewardsView;
        [SerializeField]
        private AudioEvent _collectButtonAudioEvent;
        [SerializeField]
        private AudioEvent _cancelBountyAudio;

        private RequestActiveMenuSignal _setActiveMenuSignal;
        private RoundEndStats _roundStats;
        private IDataService _dataService;
        private IVisualDataService _visualDataService;
        private BountyCollectContext _bountyCollectContext;
        private BountyAwardSignal _bountyAwardSignal;
        private IEndRoundRewardsViewModel _viewModel;
        private IAudioService _audioService;
        /// <summary>
        /// A value of -1 means there is no slot to award. Complete then clears the award flag
        /// without firing the signal.
        /// </summary>
        private int _bountySlotID;
        private AnimationState _state;
        /// <summary>
        /// _noBounty and _bountyWon decide whether the end of the animation sequence closes the
        /// screen by itself. In every other case a collect press is needed.
        /// </summary>
        private bool _noBounty;
        private bool _bountyWon;
        private MenuAvatar _avatar;
        private AvatarVisualData _avatarVisualData;
        private AvatarSkinVisualData _avatarSkinVisualData;

        [DependencyInjection.Inject]
        public RequestActiveMenuSignal SetActiveMenuSignal { set { _setActiveMenuSignal = value; } }
        [DependencyInjection.Inject]
        public IDataService DataService { set { _dataService = value; } }
        [DependencyInjection.Inject]
        public IVisualDataService VisualDataService { set { _visualDataService = value; } }
        [DependencyInjection.Inject]
        public BountyCollectContext BountyCollectContext { set { _bountyCollectContext = value; } }
        [DependencyInjection.Inject]
        public BountyAwardSignal BountyAwardSignal { set { _bountyAwardSignal = value; } }
        [DependencyInjection.Inject]
        public IEndRoundRewardsViewModel IEndRoundRewardsViewModel { set { _viewModel = value; } }
        [DependencyInjection.Inject]
        public IAudioService AudioService { set { _audioService = value; } }
        /// <summary>
        /// Most reads use ?. so that a missing service counts as inactive. CreateAvatar and
        /// OnMenuAvatarLoaded read IsActive directly, so they need the service injected.
        /// </summary>
        [DependencyInjection.Inject]
        private FTUEService FTUEService { get; set; }

        /// <summary>
        /// Logs each missing serialized reference, then wires the skip button, the bounty view's
        /// events and the sequence-done notifier. All three bounty events route to
        /// OnCollectPressed.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            if (_animator == null) 
            {
                LogError("_animator is null!");
            }
            
            if (_skipButton == null) 
            {
                LogError("_skipButton is null!");
            }
            
            if (_valorContentsView == null) 
            {
                LogError("_valorContentsView is null!");
            }
            
            if (_rankContentsView == null) 
            {
                LogError("_rankContentsView is null!");
            }
            
            if (_blueprintUnlockedView == null) 
            {
                LogError("_blueprintUnlockedView is null!");
            }
            
            if (_loadoutContentsView == null) 
            {
                LogError("_loadoutContentsView is null!");
            }
            
            if (_bountyRewardsView == null) 
            {
                LogError("_bountyRewardsView is null!");
            }
            
            if (_skipButton != null) 
            {
                _skipButton.onClick.AddListener(Skip);
            }
            else 
            {
                LogError("_skipButton is null!");
            }
            
            if (_bountyRewardsView != null) 
            {
                _bountyRewardsView.BountyCollected += OnCollectPressed;
                _bountyRewardsView.BountySkipped += OnCollectPressed;
                _bountyRewardsView.BountyPurchaseRequested += OnCollectPressed;
            }
            else 
            {
                LogError("_bountyRewardsView is null!");
            }
            
            if (_sequenceDone != null) 
            {
                _sequenceDone.SequenceDone += OnSequenceDone;
            }
            else 
            {
                LogError("_sequenceDone is null!");
            }
        }

        /// <summary>
        /// _avatar is set only by a fully loaded callback, so nothing is released when loading
        /// never finished. The skin material is released before the avatar, and then the service
        /// references are dropped.
        /// </summary>
        protected override void OnDestroy() 
        {
            base.OnDestroy();
            
            if (_skipButton != null) 
            {
                _skipButton.onClick.RemoveListener(Skip);
            }
            
            if (_bountyRewardsView != null) 
            {
                _bountyRewardsView.BountyCollected -= OnCollectPressed;
            }
            
            if (_sequenceDone != null) 
            {
                _sequenceDone.SequenceDone -= OnSequenceDone;
            }
            
            if (_avatar != null) 
            {
                _visualDataService.ReleaseMenuAvatarSkin(_avatarSkinVisualData, _avatar.LoadedMaterial);
                _visualDataService.ReleaseMenuAvatar(_avatarVisualData, _avatar);
            }

            _setActiveMenuSignal = null;
            _roundStats = null;
            _dataService = null;
            _visualDataService = null;
            _bountyCollectContext = null;
            _avatarSkinVisualData = null;
            _avatarVisualData = null;
        }

        protected override void OnMenuActive()
        {
            base.OnMenuActive();
            
            if (_viewModel != null) 
            {
                // Cache RoundEndStats immediately since Live Game Data needs to be cleared on Lobby load
                _roundStats = _viewModel.RoundEndStats;
            }
            
            // Populate runs on every activation, so each activation starts a new avatar load.
            Populate();
        }

        /// <summary>
        /// CreateAvatar starts the asynchronous load first. The animator flags are set
        /// synchronously below, while Play is fired only from the avatar load callback. The FTUE
        /// step is completed last, after every sub-view has been filled.
        /// </summary>
        private void Populate()
        {
            CreateAvatar();

            if (FTUEService?.IsActive == true) 
            {
                // This trigger is set before the data checks, so it fires even when the round
                // stats are missing.
                _animator.SetTrigger(FTUESkipParam);
            }

            if (_viewModel != null && _roundStats != null) 
            {
                //Valor
                if (_valorContentsView != null) 
                {
                    int currValor = _viewModel.Valor;
                    // Previous valor is derived from the delta. A current value of 120 with a
                    // ValorDelta of 20 gives 100, so the view goes from 100 to 120.
                    int prevValor = currValor - _roundStats.ValorDelta;
                    _valorContentsView.Populate(prevValor, currValor);
                }
                
                //XP/Rank
                int currLevel = _viewModel.LevelID;
                if (_rankContentsView != null) 
                {
                    int prevLevel = _roundStats.PreviousLevelID;
                    int prevXP = _roundStats.PreviousXP;
                    int currXP = _viewModel.XP;
                    
                    _rankContentsView.Populate(
                        prevLevel,
                        currLevel,
                        prevXP,
                        currXP);
                    
                    if (_animator != null) 
                    {
                        // True only when the level rose, for example from 4 to 5. An unchanged
                        // level leaves it false.
                        _animator.SetBool(RankUpParam, prevLevel < currLevel);
                    }
                }

                //Blueprint
                if (_blueprintUnlockedView != null) 
                {
                    // Weapon blueprints take precedence. A perk is looked up only when no weapon
                    // type unlocks at the current level.
                    WeaponType blueprintWeaponType = GetBlueprintToShow(currLevel, _dataService.WeaponTypes);
                    bool showBlueprint = blueprintWeaponType != null;
                    bool showPerk = false;
                    
                    if (showBlueprint) 
                    {
                        // Blueprints
                        Weapon baseWeapon = _dataService.GetBaseWeapon(blueprintWeaponType.ID);
                        _blueprintUnlockedView.Populate(blueprintWeaponType, baseWeapon);
                    }
                    else 
                    {
                        // Perks
                        Perk perk = GetBlueprintToShow(currLevel, _dataService.Perks);
                        showPerk = perk != null;
                        
                        if (showPerk) 
                        {
                            _blueprintUnlockedView.Populate(perk);
                        }
                    }
                    
                    // Depends only on the current level, so it is true on any round that ends on
                    // an unlock level, whether or not the level changed this round.
                    _animator.SetBool(BlueprintParam, showBlueprint || showPerk);
                }

                //Loadouts
                if (_loadoutContentsView != null) 
                {
                    LoadoutInfo[] loadouts;
                    if (FTUEService?.IsActive == true) 
                    {
                        // Under FTUE, three identical loadouts are built from fixed weapon IDs in
                        // place of the player's last loadout.
                        Weapon primaryWeapon = _dataService.GetWeapon(2);
                        Weapon secondaryWeapon = _dataService.GetWeapon(21);
                        loadouts = new LoadoutInfo[] 
                        {
                            new LoadoutInfo(primaryWeapon, secondaryWeapon),
                            new LoadoutInfo(primaryWeapon, secondaryWeapon),
                            new LoadoutInfo(primaryWeapon, secondaryWeapon),
                        };
                    }
                    else 
                    {
                        loadouts = _viewModel.Loadouts;
                    }

                    _loadoutContentsView.Populate(loadouts, _roundStats.PreviousWeaponTypes, _viewModel.WeaponTypes, currLevel);
                }

                //Bounty
                if (_bountyRewardsView != null) 
                {
                    bool hasBounty;
                    bool wonEntireRound;
                    bool bountyKilled;
                    if (FTUEService?.IsActive == true) 
                    {
                        // FTUE forces a bounty that was present, killed and won, so the full claim
                        // flow plays.
                        hasBounty = true;
                        wonEntireRound = true;
                        bountyKilled = true;
                    }
                    else 
                    {
                        hasBounty = _roundStats.HasBounty;
                        wonEntireRound = _roundStats.RoundResult == RoundResult.Won;
                        bountyKilled = _roundStats.KilledBounty;
                    }

                    _noBounty = !hasBounty;
                    // Needs both a round win and a bounty kill. For example, killing the bounty
                    // but losing the round leaves _bountyWon false.
                    _bountyWon = wonEntireRound && bountyKilled;
                    
                    if (_animator != null) 
                    {
                        _animator.SetBool(BountyParam, hasBounty);
                        _animator.SetBool(BountyWinParam, bountyKilled);
                        _animator.SetBool(RoundWinParam, wonEntireRound);
                    }

                    // Complete checks this shared flag before firing the award signal.
                    _bountyCollectContext.HasBountyToAward = wonEntireRound && bountyKilled;
                    
                    // Reset on every populate. Only a filled new slot, or the fixed FTUE slot,
                    // replaces it.
                    _bountySlotID = -1;

                    if (hasBounty) 
                    {
                        // The bounty panel is filled when the round was won or the bounty was
                        // killed. A bounty with neither leaves the panel untouched and the slot at
                        // -1.
                        if (wonEntireRound || bountyKilled) 
                        {
                            // If no pack is found, rarity stays at the enum default, which the
                            // bounty view turns into -1 on its animator.
                            BountyRarity rarity = default(BountyRarity);
                            if (FTUEService?.IsActive == true) 
                            {
                                _bountySlotID = 1;
                                rarity = BountyRarity.Common;
                            }
                            else 
                            {
                                // NewBounty looks for a slot that became full this round. A null
                                // result leaves the slot at -1 and rarity at its default.
                                BountySlot newBountySlot = _viewModel.NewBounty;
                                if (newBountySlot != null) 
                                {
                                    _bountySlotID = newBountySlot.SlotID;
                                    
                                    Pack pack = _dataService.GetPack(newBountySlot.PackID);
                                    if (pack != null) 
                                    {
                                        rarity = pack.Rarity;
                                    }
                                    else 
                                    {
                                        LogError("PackID could not be found: " + newBountySlot.PackID);
                                    }
                                }
                            }

                            _bountyRewardsView.Populate(wonEntireRound, bountyKilled, rarity);

                            // Slot 5 of the play-animation animator array is replaced with the
                            // bounty box's animator. The length check leaves shorter arrays
                            // unchanged.
                            var animators = _playAnimation.Animator;
                            if (5 < animators.Length)
                            {
                                animators[5] = _bountyRewardsView.Animator;
                            }
                        }
                    }
                }
            }

            if (FTUEService?.IsActive == true) 
            {
                FTUEService.CompleteStep();
            }
        }

        /// <summary>
        /// Linear search that returns the first weapon type whose LevelID equals level, or null.
        /// When several match, list order decides.
        /// </summary>
        private WeaponType GetBlueprintToShow(int level, List<WeaponType> weapons)
        {
            WeaponType blueprintToShow = null;

            for (int i = 0; i < weapons.Count; ++i)
            {
                if (weapons[i].LevelID == level)
                {
                    blueprintToShow = weapons[i];
                    break;
                }
            }

            return blueprintToShow;
        }

        /// <summary>
        /// The same first-match search as the weapon overload, run over perks.
        /// </summary>
        private Perk GetBlueprintToShow(int level, List<Perk> perks) 
        {
            Perk perkToShow = null;
            
            for (int i = 0; i < perks.Count; ++i) 
            {
                if (perks[i].LevelID == level) 
                {
                    perkToShow = perks[i];
                    break;
                }
            }
            
            return perkToShow;
        }

        /// <summary>
        /// Only fires the animator trigger. The screen closes later, through OnSequenceDone or a
        /// collect press.
        /// </summary>
        private void Skip()
        {
            _animator.SetTrigger(SkipParam);
        }

        private void CreateAvatar()
        {
            if (FTUEService.IsActive)
            {
                // Under FTUE, fixed avatar and skin IDs are used. Otherwise the view model's local
                // player IDs are used.
                _avatarVisualData = _visualDataService.GetAvatar(1);
                _avatarSkinVisualData = _visualDataService.GetAvatarSkin(73);
            }
            else
            {
                _avatarVisualData = _visualDataService.GetAvatar(_viewModel.LocalPlayerAvatarID);
                _avatarSkinVisualData = _visualDataService.GetAvatarSkin(_viewModel.LocalPlayerSkinID);
            }

            _visualDataService.LoadAvatarMenu(_avatarVisualData, OnMenuAvatarLoaded, _avatarSkinVisualData);
        }

        private void Complete()
        {
            // Set from different places when FTUE is active.  Also, this handles the user closing the app during FTUE
            bool ftueIsActive = FTUEService?.IsActive == true;
            if (ftueIsActive) 
            {
                _setActiveMenuSignal?.Fire(ScreenTransitionType.Pop, ScreenId.Home, false);
            }
            else 
            {
                _setActiveMenuSignal?.Fire(ScreenTransitionType.Pop, ScreenId.Lobby, false);
            }
            
            // The flag is cleared before the signal fires, so a second Complete does not award the
            // same slot again.
            if (_bountyCollectContext.HasBountyToAward) 
            {
                _bountyCollectContext.HasBountyToAward = false;
                if (_bountySlotID != -1) 
                {
                    _bountyAwardSignal.Fire(_bountySlotID);
                }
            }
            
            if (_audioService != null && _cancelBountyAudio != null) 
            {
                _audioService.StopAll(_cancelBountyAudio);
            }
        }

        /// <summary>
        /// Partial loads are ignored. Only a fully loaded avatar is stored, set up and used to
        /// start the sequence.
        /// </summary>
        private void OnMenuAvatarLoaded(MenuAvatar avatar, bool isFullyLoaded)
        {
            if (isFullyLoaded) 
            {
                _avatar = avatar;
                
                if (_viewModel != null && _visualDataService != null) 
                {
                    // The avatar is parented under _avatarLocator before its transform is reset.
                    _avatar.Transform.SetParent(_avatarLocator);
                    _avatar.Transform.Reset();

                    Weapon weapon;
                    WeaponVisualData sharedWeapon;
                    if (FTUEService?.IsActive == true)
                    {
                        weapon = _dataService.GetWeapon(2);
                        sharedWeapon = _visualDataService.GetWeapon(2);
                    }
                    else
                    {
                        weapon = _dataService.GetWeapon(_viewModel.LocalPlayerWeaponID);
                        sharedWeapon = _visualDataService.GetWeapon(_viewModel.LocalPlayerWeaponID);
                    }

                    _avatar.LoadWeapon(weapon, sharedWeapon);

                    //update the animator for this avatar
                    if (_playAnimation != null) 
                    {
                        var animators = _playAnimation.Animator;
                        if (3 < animators.Length)
                        {
                            // Slot 3 of the play-animation list is pointed at this avatar's
                            // Animator. Under FTUE, the avatar is also triggered straight to its
                            // bounty idle state.
                            animators[3] = _avatar.GetComponent<Animator>();
                            
                            if (FTUEService.IsActive)
                            {
                                animators[3].SetTrigger(FTUESkipToEORBountyIdleParam);
                            }
                        }
                    }
                    
                    Register3DElement(_avatar.gameObject);
                }

                if (_animator != null) 
                {
                    // Play fires here, not in Populate, so the sequence starts only once the
                    // avatar is ready. It fires even when the view model or visual service is
                    // missing.
                    _animator.SetTrigger(PlayParam);
                }
            }
        }

        /// <summary>
        /// Each press first advances the FTUE step. With a won bounty, the first press moves from
        /// Main to ReadyToComplete and plays Claim, and the next press completes. Any other outcome
        /// completes on the first press. The click sound plays in every case.
        /// </summary>
        private void OnCollectPressed()
        {
            if (FTUEService?.IsActive == true) 
            {
                FTUEService.CompleteStep();
            }
            
            if (_bountyWon) 
            {
                if (_state == AnimationState.Main) 
                {
                    _state = AnimationState.ReadyToComplete;
                    
                    // Leaving this in since having the animation play if you have no bounty really doesn't make sense
                    if (_animator != null) 
                    {
                        _animator.SetTrigger(ClaimParam);
                    }
                }
                else if (_state == AnimationState.ReadyToComplete) 
                {
                    Complete();
                }
            }
            else 
            {
                Complete();
            }

            _audioService.Play(_collectButtonAudioEvent);
        }

        /// <summary>
        /// Closes on sequence end only when the bounty was won or there was none. A bounty that was
        /// present but not won waits for a press.
        /// </summary>
        private void OnSequenceDone()
        {
            if (_bountyWon || _noBounty) 
            {
                Complete();
            }
        }
    }
}
