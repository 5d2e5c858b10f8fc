/*
 * Binds the scene's NavigationBar as the single INavigationBar and registers NavigationBarSignal
 * under its own type, so both can be injected elsewhere.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.UI.Navigation
{
    public sealed class NavigationBarInstaller : MonoInstaller
    {
        [SerializeField] private NavigationBar _navigationBar;
        public override void InstallBindings(IContainer container)
        {
            container.Bind<INavigationBar>().AsSingle<NavigationBar>(_navigationBar);
            container.BindSelf<NavigationBarSignal>();
        }
    }
}
