/*
 * Wires a menu test scene's dependencies to test components assigned in the inspector. The
 * bounty-open and blueprint-complete contexts are replaced in the project-wide container and also
 * bound in the scene container, so both scopes resolve the same test objects. The remaining view
 * models and contexts, the leaderboard entry factories, LastMenuLoadout and MenuAvatarShowcase are
 * bound only in the scene container.
 */
using Source.Core.Overlays;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Context;
using Source.Core.WebServices;
using Source.Game.Data;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.BountyBoxOpen;
using Source.Game.UI.Menus.Clan;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Lobby;
using Source.Game.UI.Menus.Lobby.EndRound;
using Source.Game.UI.Menus.Profile;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using UnityEngine;
using SYBEVAN.DependencyInjection.Containers;

namespace Source.Test.UI
{
    public class TestMenuInstaller : MonoInstaller
    {
        [SerializeField] private Animator _3dRootAnimator;
        [SerializeField] private TestMenuBootLoader _menuTest;
        [SerializeField] private TestBountyOpenContext _bountyOpenContext;
        [SerializeField] private TestEndRoundRewardsViewModel _rewardsViewModel;
        [SerializeField] private TestBountyCollectionViewModel _bountyCollectionModel;
        [SerializeField] private TestDirectivesTrayViewModel _directivesTrayModel;
        [SerializeField] private TestBlueprintCompleteContext _blueprintCompleteContext;
        [SerializeField] private TestLeaderboardContext _leaderboardContext;
        [SerializeField] private TestSeasonContext _seasonContext;
        [SerializeField] private TestProfileViewModel _profileViewModel;
        [SerializeField] private LeaderboardPlayerEntry _leaderboardPlayerEntry;
        [SerializeField] private LeaderboardClanEntry _leaderboardClanEntry;
        
        public override void InstallBindings(IContainer container)
        {
            // Releasing first clears whatever the project container held for these two interfaces,
            // so the following binds put the test components in their place.
            ProjectContext.ProjectContainer.Release<IBountyOpenContext>();
            ProjectContext.ProjectContainer.Release<IBlueprintCompleteContext>();
            
            ProjectContext.ProjectContainer.Bind<IBountyOpenContext>().AsSingle(_bountyOpenContext);
            ProjectContext.ProjectContainer.Bind<IBlueprintCompleteContext>().AsSingle(_blueprintCompleteContext);
            
            // Bindings
            container.Bind<TestMenuBootLoader>().AsSingle(_menuTest).NonLazy();
            // BountyCollectContext, the two entry factories, LastMenuLoadout and
            // MenuAvatarShowcase are bound without a given instance and are built by the
            // container; the other bindings reuse the inspector-assigned components.
            container.Bind<BountyCollectContext>().AsSingle().NonLazy();
            container.Bind<IBountyOpenContext>().AsSingle(_bountyOpenContext).NonLazy();
            container.Bind<IEndRoundRewardsViewModel>().AsSingle(_rewardsViewModel).NonLazy();
            container.Bind<IBountyCollectionViewModel>().AsSingle(_bountyCollectionModel).NonLazy();
            container.Bind<IDirectivesTrayViewModel>().AsSingle(_directivesTrayModel).NonLazy();
            container.Bind<IBlueprintCompleteContext>().AsSingle(_blueprintCompleteContext).NonLazy();
            container.Bind<ILeaderboardContext>().AsSingle(_leaderboardContext).NonLazy();
            container.Bind<ISeasonContext>().AsSingle(_seasonContext).NonLazy();
            container.Bind<IProfileViewModel>().AsSingle(_profileViewModel).NonLazy();
            // Each factory gets its entry component reference and 0 as arguments. Unlike most
            // bindings here, the factories and LastMenuLoadout carry no NonLazy.
            container.Bind<LeaderboardPlayerEntryFactory>().AsSingle().WithArguments(_leaderboardPlayerEntry, 0);
            container.Bind<LeaderboardClanEntryFactory>().AsSingle().WithArguments(_leaderboardClanEntry, 0);
            container.Bind<LastMenuLoadout>().AsSingle();
            // The 3D root Animator is passed in as the showcase's argument.
            container.Bind<MenuAvatarShowcase>().AsSingle().WithArguments(_3dRootAnimator).NonLazy();
        }
    }
}
