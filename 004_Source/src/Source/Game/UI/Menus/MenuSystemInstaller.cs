/*
 * Registers the Menus scene's services in the dependency container from inspector references, all
 * in one InstallBindings pass. Scene objects are bound as their existing instances. Atlases and
 * controllers are built by the container from the arguments given, and each list entry factory
 * gets a prefab and a pool size. The screen prefabs are instantiated here and bound as a list in
 * inspector order. MenuController, LobbyController and the avatar showcase are marked NonLazy, so
 * they are created during installation instead of on first request.
 */
using System.Collections.Generic;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.Audio;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.Badges;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Lobby;
using Source.Game.UI.Menus.Store;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Scoreboard;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Source.Game.UI.Menus
{
    /// <summary>
    /// Binds the Menus scene's menu system: the screens and the controller that routes screen
    /// requests between them, the UI roots and camera, the popups, spinners and messages, the
    /// sprite atlases, the list entry factories, the purchase helper and the lobby.
    /// </summary>
    public sealed class MenuSystemInstaller : MonoInstaller
    {
        /// <summary>
        /// These scene objects are bound as instances below or passed as constructor arguments.
        /// </summary>
        [Header("Scene References")]
        [SerializeField] private Transform _2dRoot;
        [SerializeField] private Transform _3dRoot;
        [SerializeField] private Transform _menusRoot;
        [SerializeField] private Camera _menuCamera;
        [SerializeField] private Animator _3dRootAnimator;
        [SerializeField] private Button _chatButton;
        [SerializeField] private GameObject _backButton;
        [SerializeField] private CurrencyView _currencyView;
        [SerializeField] private OtherMenuSystem _otherMenuSystem;
        [SerializeField] private SpinnerBlocker _spinnerBlocker;
        [SerializeField] private Spinner _spinner;
        [SerializeField] private BlockingMessage _blockingMessage;

        /// <summary>
        /// Passed to MenuController in this order: forward, back, up, down.
        /// </summary>
        [Header("Navigation Audio")]
        [SerializeField] private AudioEvent _navForwardAudioEvent;
        [SerializeField] private AudioEvent _navBackAudioEvent;
        [SerializeField] private AudioEvent _navUpAudioEvent;
        [SerializeField] private AudioEvent _navDownAudioEvent;

        /// <summary>
        /// Passed to PurchaseHelper in this order: success, denied, completed.
        /// </summary>
        [Header("Purchase Audio")]
        [SerializeField] private AudioEvent _purchaseSuccessAudioEvent;
        [SerializeField] private AudioEvent _purchaseDeniedAudioEvent;
        [SerializeField] private AudioEvent _purchaseCompletedAudioEvent;

        /// <summary>
        /// Each atlas is wrapped in its own atlas class below. The rank, game mode and badge
        /// atlases are bound through interfaces.
        /// </summary>
        [Header("Sprite Atlases")]
        [SerializeField] private SpriteAtlas _badgeAtlas;
        [SerializeField] private SpriteAtlas _rankAtlas;
        [SerializeField] private SpriteAtlas _gameplayAtlas;
        [SerializeField] private SpriteAtlas _gameThumbAtlas;
        [SerializeField] private SpriteAtlas _directivesAtlas;
        [SerializeField] private SpriteAtlas _medalsAtlas;
        [SerializeField] private SpriteAtlas _clanAtlas;

        [Header("Entry Prefabs")]
        [SerializeField] private WeaponCard _weaponCardPrefab;
        [SerializeField] private ModEntry _modEntryPrefab;
        /// <summary>
        /// Pool size for the mod entry factory only. The other factories get fixed sizes in code.
        /// </summary>
        [SerializeField] private int _modEntryFactorySize;
        [SerializeField] private ArmoryWeaponEntry _weaponEntryPrefab;
        [SerializeField] private PilotEntry _pilotEntryPrefab;
        [SerializeField] private ArmoryWeaponEntry _flightSuitEntryPrefab;
        [SerializeField] private ArmoryWeaponEntry _skinEntryPrefab;
        [SerializeField] private LeaderboardPlayerEntry _leaderboardPlayerEntryPrefab;
        [SerializeField] private LeaderboardClanEntry _leaderboardClanEntryPrefab;
        [SerializeField] private BadgeEntry _badgeEntryPrefab;
        [SerializeField] private StoreEntry _storeEntryPrefab;
        [SerializeField] private StoreCategoryView _storeCategoryViewPrefab;

        [Header("Lobby")]
        [SerializeField] private ScoreboardView _lobbyScoreboardView;
        [SerializeField] private LobbyCareerSummaryView _lobbyCareerSummaryView;
        [SerializeField] private MapVoteView _mapVoteView;

        [Header("Menu Screen")]
        [SerializeField] private List<MenuView> _menus;

        public override void InstallBindings(IContainer container)
        {
            // Bound as the existing scene object rather than created by the container.
            container.Bind<CurrencyView>().AsSingle(_currencyView);
            // Signals are bound by their own type so that views can inject them. ChallengesView,
            // for example, fires ChallengeCollectedSignal.
            container.BindSelf<BountyAwardSignal>();
            container.BindSelf<ChallengeCollectedSignal>();
            container.BindSelf<OtherMenuOpenedSignal>();
            container.BindSelf<OtherMenuClosedSignal>();

            // Built by the container with the 2D root, the menus root, the 3D root and the menu
            // camera as arguments, in that order.
            container.Bind<UIRootController>()
                .AsSingle()
                .WithArguments(_2dRoot, _menusRoot, _3dRoot, _menuCamera);

            // The menu camera is also bound by itself, so anything that injects a Camera gets this
            // one.
            container.Bind<Camera>().AsSingle(_menuCamera);
            container.Bind<OtherMenuSystem>().AsSingle(_otherMenuSystem);
            container.Bind<SpinnerBlocker>().AsSingle(_spinnerBlocker);
            container.Bind<Spinner>().AsSingle(_spinner);
            container.Bind<BlockingMessage>().AsSingle(_blockingMessage);
            // Built during installation, with the 3D root's animator as its argument.
            container.Bind<MenuAvatarShowcase>().AsSingle().WithArguments(_3dRootAnimator).NonLazy();
            container.Bind<LastMenuLoadout>().AsSingle();

            container.Bind<IRankAtlas>().AsSingle<RankAtlas>().WithArguments(_rankAtlas);
            container.Bind<IGameModeSpriteAtlas>().AsSingle<GameModeSpriteAtlas>().WithArguments(_gameplayAtlas);
            container.Bind<MapThumbAtlas>().AsSingle().WithArguments(_gameThumbAtlas);
            container.Bind<IBadgeAtlas>().AsSingle<BadgeAtlas>().WithArguments(_badgeAtlas);
            container.Bind<DirectivesAtlas>().AsSingle().WithArguments(_directivesAtlas);
            container.Bind<MedalsAtlas>().AsSingle().WithArguments(_medalsAtlas);
            container.Bind<ClanAtlas>().AsSingle().WithArguments(_clanAtlas);

            // The weapon card pool size is fixed at 10, as in the test menus; the mod entry pool
            // is set in the inspector.
            container.Bind<WeaponCardFactory>().AsSingle(new WeaponCardFactory(_weaponCardPrefab, 10));
            container.Bind<ModEntryFactory>().AsSingle(new ModEntryFactory(_modEntryPrefab, _modEntryFactorySize));
            // This factory and the ones after it get a size of 0, unlike the weapon card and mod
            // entry pools.
            container.Bind<ArmoryWeaponEntryFactory>().AsSingle(new ArmoryWeaponEntryFactory(_weaponEntryPrefab, 0));
            container.Bind<ArmoryPilotEntryFactory>().AsSingle(new ArmoryPilotEntryFactory(_pilotEntryPrefab, 0));
            container.Bind<ArmoryFlightSuitEntryFactory>().AsSingle(new ArmoryFlightSuitEntryFactory(_flightSuitEntryPrefab, 0));
            container.Bind<ArmorySkinEntryFactory>().AsSingle(new ArmorySkinEntryFactory(_skinEntryPrefab, 0));
            container.Bind<LeaderboardPlayerEntryFactory>().AsSingle(new LeaderboardPlayerEntryFactory(_leaderboardPlayerEntryPrefab, 0));
            // ClanList spawns and despawns its leaderboard rows through this factory.
            container.Bind<LeaderboardClanEntryFactory>().AsSingle(new LeaderboardClanEntryFactory(_leaderboardClanEntryPrefab, 0));
            container.Bind<BadgeEntryFactory>().AsSingle(new BadgeEntryFactory(_badgeEntryPrefab, 0));
            container.Bind<StoreEntryFactory>().AsSingle(new StoreEntryFactory(_storeEntryPrefab, 0));
            container.Bind<StoreCategoryViewFactory>().AsSingle(new StoreCategoryViewFactory(_storeCategoryViewPrefab, 0));

            // The store's and the armory's purchases; the arguments fill the three sounds, in
            // order, around the audio service that is bound.
            container.Bind<PurchaseHelper>()
                .AsSingle()
                .WithArguments(_purchaseSuccessAudioEvent, _purchaseDeniedAudioEvent, _purchaseCompletedAudioEvent);

            // The screens are instantiated here; a null slot stays null so the list keeps the
            // serialized order, and MenuController skips it.
            int menuCount = _menus != null ? _menus.Count : 0;
            var menus = new List<MenuView>(menuCount);
            for (int i = 0; i < menuCount; i++)
            {
                // Each call makes a new copy of the prefab, so the bound list holds scene
                // instances, not the prefabs themselves.
                menus.Add(_menus[i] != null ? Instantiate(_menus[i]) : null);
            }

            container.Bind<List<MenuView>>().AsSingle(menus);

            // The arguments fill, in order, the constructor parameters nothing is bound for: the
            // chat button, the back button and the four navigation sounds. NonLazy builds the
            // controller at install, so it listens before the first screen request.
            container.Bind<MenuController>()
                .AsSingle()
                .WithArguments(_chatButton, _backButton, _navForwardAudioEvent, _navBackAudioEvent, _navUpAudioEvent, _navDownAudioEvent)
                .NonLazy();

            // The lobby's map vote is bound as its scene instance.
            container.Bind<MapVoteView>().AsSingle(_mapVoteView);
            // Built during installation, with the lobby scoreboard view and the career summary
            // view as arguments.
            container.Bind<LobbyController>()
                .AsSingle()
                .WithArguments(_lobbyScoreboardView, _lobbyCareerSummaryView)
                .NonLazy();
        }
    }
}
