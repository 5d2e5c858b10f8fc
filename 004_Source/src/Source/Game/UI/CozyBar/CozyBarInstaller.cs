/*
 * Builds the cozy bar view once, at install time, and registers its controller and signals. The
 * instantiated prefab is kept across scene loads. The controller is created eagerly with that
 * view. When the object carries a second CozyBarView component, that component is passed as the
 * remote view; otherwise the remote view is null.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.CozyBar
{
    public sealed class CozyBarInstaller : MonoInstaller
    {
        [SerializeField]
        private CozyBarView _viewPrefab;

        public override void InstallBindings(IContainer container)
        {
            CozyBarView fridgePromptView = Object.Instantiate(_viewPrefab);
            CozyBarView fridgePromptRemoteView = null;
            var fridgePromptViews = fridgePromptView.GetComponents<CozyBarView>();
            if (fridgePromptViews.Length > 1)
            {
                fridgePromptRemoteView = fridgePromptViews[1];
            }
            Object.DontDestroyOnLoad(fridgePromptView);
            container.Bind<CozyBarController>().AsSingle<CozyBarController>().WithArguments(fridgePromptView, fridgePromptRemoteView).NonLazy();
            container.BindSelf<CozyBarPressedSignal>();
            container.BindSelf<CozyBarActiveSignal>();
            container.BindSelf<CoinFountainStartedSignal>();
            container.BindSelf<CoinFountainEndedSignal>();
            // A signal type from the OmniMenu namespace is registered here as well, next to the
            // cozy bar signals.
            container.BindSelf<OmniMenu.NavSelectedSignal>();
        }
    }
}
