/*
 * Registers the menu contexts and view models in the container, each with AsSingle; most bind an
 * interface to its concrete class.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Lobby;
using Source.Game.UI.Menus.Lobby.EndRound;
using Source.Game.UI.Menus.Profile;
using Source.Game.UI.OmniMenu;

namespace Source.Game.UI.Menus
{
    public sealed class MenuContextInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            // ArmoryContext and BountyCollectContext are bound as their own types, so consumers
            // request the concrete classes.
            container.Bind<ArmoryContext>().AsSingle<ArmoryContext>();
            container.Bind<BountyCollectContext>().AsSingle<BountyCollectContext>();
            container.Bind<IEndRoundRewardsViewModel>().AsSingle<EndRoundRewardsViewModel>();
            container.Bind<IBountyCollectionViewModel>().AsSingle<BountyCollectionViewModel>();
            container.Bind<IDirectivesTrayViewModel>().AsSingle<DirectivesTrayViewModel>();
            container.Bind<ILeaderboardContext>().AsSingle<LeaderboardContext>();
            container.Bind<ISeasonContext>().AsSingle<SeasonContext>();
            container.Bind<IProfileViewModel>().AsSingle<ProfileViewModel>();
        }
    }
}
