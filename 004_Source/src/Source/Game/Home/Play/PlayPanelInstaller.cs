/*
 * Registers PlayController as the single IPlayController. It also registers one
 * PlaylistButtonFactory, built from the serialized button prefab, as the single
 * IFactory<PlaylistButton> instance.
 */
using UnityEngine;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;

namespace Source.Game.Home.Play
{
    public sealed class PlayPanelInstaller : MonoInstaller
    {
        [SerializeField]
        private PlaylistButton _buttonPrefab = null;
        
        public override void InstallBindings(IContainer container)
        {
            PlaylistButtonFactory pbf = new PlaylistButtonFactory(_buttonPrefab);
            
            container.Bind<IPlayController>().AsSingle<PlayController>();
            container.Bind<SYBEVAN.DependencyInjection.Factories.IFactory<PlaylistButton>>().AsSingle(pbf);
        }
    }
}
