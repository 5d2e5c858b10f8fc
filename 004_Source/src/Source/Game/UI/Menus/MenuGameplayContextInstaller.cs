/*
 * Binds the menu-side gameplay state: match and round-end stats as singletons, the navigation
 * toggle signal bound to itself, and the bounty-open and blueprint-complete contexts as singleton
 * implementations behind their interfaces.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;
using Source.Core.ArmajetClientService;
using Source.Game.Gameplay;
using Source.Game.UI.Menus.BountyBoxOpen;

namespace Source.Game.UI.Menus
{
    public sealed class MenuGameplayContextInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.Bind<MatchStats>().AsSingle<MatchStats>();
            container.Bind<RoundEndStats>().AsSingle<RoundEndStats>();
            container.BindSelf<NavigationToggleSignal>();
            container.Bind<IBountyOpenContext>().AsSingle<BountyOpenContext>();
            container.Bind<IBlueprintCompleteContext>().AsSingle<BlueprintCompleteContext>();
        }
    }
}
