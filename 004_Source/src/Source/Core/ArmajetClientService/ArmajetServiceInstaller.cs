/*
 * Registers the client's game layer with the dependency container in one method. Signal types are
 * bound to their own class first, then the core services, matchmaking, the game-mode facade and
 * the custom-game pieces are bound as singles. Services that consumers reach through an interface
 * are mapped to an implementing class, and a few bindings are marked NonLazy. Nothing else runs
 * here: each bound type is only registered, and its constructor arguments must themselves be
 * resolvable from the container.
 */
using Source.Core.Caches;
using Source.Core.Purchasing;
using Source.Game.UI.InviteFriends;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.CustomGames;
using Source.Game.UI.Menus.Lobby;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.Gameplay;
using Source.Game.Objects.GameMode;

namespace Source.Core.ArmajetClientService
{
    public sealed class ArmajetServiceInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            /* Signals */
            container.BindSelf<PostGameTickSignal>();
            // Signals are bound to their own concrete type with no interface, so senders and
            // subscribers inject the signal class directly.
            container.BindSelf<ArenaLoadedSignal>();
            container.BindSelf<MapChangedSignal>();
            container.BindSelf<RequestJoinSignal>();
            container.BindSelf<RequestSpectateSignal>();
            container.BindSelf<RequestTeamChangeSignal>();
            container.BindSelf<RequestLoadoutSignal>();
            container.BindSelf<LoadoutConfirmedSignal>();
            container.BindSelf<SendChatMessageSignal>();
            container.BindSelf<SendChatWindowToggledSignal>();
            container.BindSelf<PowerUpHUDOccupiedSpaceChangedSignal>();

            // Each outcome and combat event is its own signal type, so handlers subscribe per type
            // rather than filtering a shared signal.
            container.BindSelf<LoadoutUsedSignal>();
            container.BindSelf<PostJoinRoomSignal>();
            container.BindSelf<JoinRequestGrantedSignal>();
            container.BindSelf<JoinRequestDeniedSignal>();
            container.BindSelf<SpectateRequestGrantedSignal>();
            container.BindSelf<SpectateRequestDeniedSignal>();
            container.BindSelf<SpreeStartedSignal>();
            container.BindSelf<SpreeEndedSignal>();
            container.BindSelf<GameKillAwardSignal>();
            container.BindSelf<GameMedalSignal>();
            container.BindSelf<PawnKilledSignal>();
            container.BindSelf<LocalPlayerKilledSignal>();
            container.BindSelf<PawnDamagedSignal>();
            container.BindSelf<LocalPawnHitSignal>();

            container.BindSelf<GameStateChangedSignal>();
            container.BindSelf<Source.Game.UI.CozyBar.CozyBarPressedSignal>();
            container.BindSelf<RoundChangedSignal>();
            container.BindSelf<TeamScoreChangedSignal>();
            container.BindSelf<GameTimerChangedSignal>();
            container.BindSelf<GameModeChangedSignal>();
            container.BindSelf<RoundStatsReceivedSignal>();

            container.BindSelf<BountyAvailableSignal>();
            container.BindSelf<BountyCompletedSignal>();
            container.BindSelf<BountyLostSignal>();

            container.BindSelf<LocalPawnCreatedSignal>();
            container.BindSelf<LocalPawnDestroyedSignal>();

            container.BindSelf<ProjectileDestroyedSignal>();
            container.BindSelf<PlayerShotFiredSignal>();
            
            container.BindSelf<AirstrikeStartedSignal>();
            container.BindSelf<PickupSpawnedSignal>();
            container.BindSelf<PickupDespawnedSignal>();
            container.BindSelf<PickupSpawnScheduledSignal>();
            container.BindSelf<PickupSpawnsCancelledSignal>();
            container.BindSelf<JumperHitSignal>();
            container.BindSelf<ChatMessageReceivedSignal>();
            container.BindSelf<ChatWindowToggledSignal>();
            container.BindSelf<PlayerCreatedSignal>();
            container.BindSelf<PlayerDestroyedSignal>();
            container.BindSelf<SpectateListChangedSignal>();
            container.BindSelf<LoadoutChangedSignal>();
            container.BindSelf<SendMapVoteCandidateRequestSignal>();
            container.BindSelf<SendMapVoteSignal>();
            container.BindSelf<MapVotesUpdatedSignal>();
            container.BindSelf<MapVoteCandidateResponseSignal>();
            container.BindSelf<PredictedProjectileDamagedSignal>();
            container.BindSelf<PredictedProjectileSpawnedSignal>();
            container.BindSelf<PerkActivatedSignal>();
            container.BindSelf<PlayerReadinessesChangedSignal>();
            container.BindSelf<CustomGameHostChangedSignal>();
            container.BindSelf<JoinCustomGameFailedSignal>();

            container.BindSelf<BombDroppedSignal>();
            container.BindSelf<BombPickedUpSignal>();
            container.BindSelf<BombScoredSignal>();
            container.BindSelf<BombResetSignal>();

            // The matchmaking and avatar signals sit with the other signals, apart from the
            // MatchmakingService bound further down.
            container.BindSelf<MatchmakingJoinedSignal>();
            container.BindSelf<MatchmakingSearchStateUpdatedSignal>();
            container.BindSelf<AvatarChangeConfirmedSignal>();
            container.BindSelf<AvatarChangedMessageReceivedSignal>();


            // For analytics
            container.BindSelf<PurchaseSuccessSignal>();
            container.BindSelf<PurchaseFailureSignal>();
            container.BindSelf<PurchaseDeferredSignal>();
            container.BindSelf<PurchaseInitializeAnalyticsSignal>();
            container.BindSelf<PurchaseFinalizedAnalyticsSignal>();
            container.BindSelf<PurchasedWithGameCurrencySignal>();

            /* Core Services */
            container.Bind<ArmajetClientLoadouts>().AsSingle<ArmajetClientLoadouts>().NonLazy();
            // Marked NonLazy, unlike the client and loopback service bindings below.
            container.Bind<ArenaLoader>().AsSingle<ArenaLoader>().NonLazy();
            // Consumers ask for the interface and receive the class named in AsSingle; swapping
            // the implementation only changes that type argument.
            container.Bind<IArmajetClientService>().AsSingle<ArmajetClientService>();
            // The loopback service's constructor takes the dispatcher, game cache, API, build and
            // user settings, data and storage services, player cache, logger and three signals, so
            // each must resolve from the container for this binding to build.
            container.Bind<IArmajetLoopbackService>().AsSingle<ArmajetLoopbackService>();

            /* Components */
            container.Bind<MatchmakingService>().AsSingle<MatchmakingService>();

            // Concrete classes here are bound to themselves through Bind and AsSingle with the
            // same type, not through BindSelf.
            container.Bind<GameModeFacade>().AsSingle<GameModeFacade>();

            /* Custom games */
            container.Bind<CustomGameInviteController>().AsSingle<CustomGameInviteController>().NonLazy();
            // Bound without NonLazy, unlike the invite controller above.
            container.Bind<CustomGameContext>().AsSingle<CustomGameContext>();
            // This is the only signal registered through Bind and AsSingle instead of BindSelf.
            container.Bind<FriendInvitedSignal>().AsSingle<FriendInvitedSignal>();
        }
    }
}
