/*
 * Registers the in-game menu's scene objects, set in the inspector, with the dependency container.
 * Views, menus and lists are bound as single instances of those serialized objects, and sprite
 * atlases are wrapped in atlas types built from them. The in-game menu controller and the
 * scoreboard controller are bound as singletons and marked NonLazy, unlike the other bindings.
 * Scoreboard rows and friend invite rows get factories built from their prefabs.
 */
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.ArmajetClientService;
using Source.Game.Atlases;
using Source.Game.UI.Chat;
using Source.Game.UI.InviteFriends;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.Navigation;
using Source.Game.UI.Scoreboard;
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.UI.InGameMenu
{
    public sealed class InGameMenuInstaller : MonoInstaller
    {
        [SerializeField] private InGameMenuView _inGameMenuView = null;
        [SerializeField] private NavigationBar _navigationBar;
        [SerializeField] private ScoreboardHeaderView _scoreboardHeaderView = null;
        [SerializeField] private ScoreboardView _scoreboardContentView = null;
        [SerializeField] private EmojiMenu _emojiMenu= null;
        [SerializeField] private ScoreboardEntryView _scoreboardElementPrefab = null;
        [SerializeField] private GameplaySettingsView _gameplaySettingsView = null;
        [SerializeField] private FriendInviteList _friendInviteList = null;
        [SerializeField] private FriendInviteEntry _friendInviteEntry = null;
        /// <summary>
        /// Default of 8, passed to the scoreboard entry factory together with the row prefab.
        /// </summary>
        [SerializeField] private int _scoreboardElementPoolSize = 8;
        [SerializeField] private SpriteAtlas _badgeAtlas;
        [SerializeField] private SpriteAtlas _rankAtlas;
        [SerializeField] private SpriteAtlas _clanAtlas;
        public override void InstallBindings(SYBEVAN.DependencyInjection.Containers.IContainer container)
        {
            // Binds the serialized settings view instance itself rather than creating a new one.
            container.Bind<GameplaySettingsView>().AsSingle<GameplaySettingsView>(_gameplaySettingsView);
            // The scoreboard rows, the friend invites and the player card show badges, ranks and clan symbols.
            container.Bind<IBadgeAtlas>().AsSingle<BadgeAtlas>().WithArguments(_badgeAtlas);
            container.Bind<IRankAtlas>().AsSingle<RankAtlas>().WithArguments(_rankAtlas);
            container.Bind<ClanAtlas>().AsSingle().WithArguments(_clanAtlas);
            
            container.Bind<IInGameMenuController>().AsSingle<InGameMenuController>().NonLazy();
            // The scoreboard controller receives the content view as a constructor argument; the
            // same view is also bound on its own below.
            container.Bind<ScoreboardController>().AsSingle<ScoreboardController>().WithArguments(_scoreboardContentView).NonLazy();

            container.Bind<NavigationBarSignal>().AsSingle<NavigationBarSignal>();
            container.Bind<InGameMenuToggledSignal>().AsSingle<InGameMenuToggledSignal>();
            
            // Built directly here from the prefab and pool size, then bound as the instance behind
            // IFactory<ScoreboardEntryView>.
            ScoreboardEntryFactory scoreboardContentFactory = new ScoreboardEntryFactory(_scoreboardElementPrefab, _scoreboardElementPoolSize);
            container.Bind<IFactory<ScoreboardEntryView>>().AsSingle(scoreboardContentFactory);
            container.Bind<ScoreboardHeaderView>().AsSingle(_scoreboardHeaderView);
            container.Bind<ScoreboardView>().AsSingle(_scoreboardContentView);
            container.Bind<IInGameMenuView>().AsSingle(_inGameMenuView);
            
            container.Bind<INavigationBar>().AsSingle(_navigationBar);
            container.Bind<EmojiMenu>().AsSingle(_emojiMenu);
            
            container.Bind<FriendInviteList>().AsSingle(_friendInviteList);
            container.Bind<FriendInviteEntryFactory>().AsSingle<FriendInviteEntryFactory>().WithArguments(_friendInviteEntry, 0);
        }
    }
}
