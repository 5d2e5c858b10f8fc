/*
 * Registers the reconnect controller with the dependency container as one eagerly created
 * instance, passing in the dialog assigned in the inspector.
 */
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Reconnect
{
    public sealed class ReconnectInstaller : MonoInstaller
    {
        [SerializeField]
        private ReconnectDialog _popUp;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<ReconnectController>().AsSingle().WithArguments(_popUp).NonLazy();
        }
    }
}
