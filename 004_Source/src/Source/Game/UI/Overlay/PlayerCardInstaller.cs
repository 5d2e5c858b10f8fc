/*
 * Binds the player card controller as a non-lazy singleton, so it is built and initialized at
 * install time even though nothing requests it. The view is bound to the inspector-assigned
 * instance that the controller's constructor receives.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Overlay {
    public sealed class PlayerCardInstaller : MonoInstaller {
        [SerializeField]
        private PlayerCardView _playerCardView;

        public override void InstallBindings(IContainer container) {
            container.Bind<PlayerCardController>()
                .AsSingle<PlayerCardController>()
                .NonLazy();

            container.Bind<PlayerCardView>()
                .AsSingle<PlayerCardView>(_playerCardView);
        }
    }
}
