/*
 * Registers the camera bindings with the container: MapContext as a single instance, and
 * ICameraController as a single instance taken from the serialized prefab and marked NonLazy.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.Arenas;
using UnityEngine;

namespace Source.Game.Cameras
{
    public class CameraInstaller : MonoInstaller
    {
        [SerializeField]
        private CameraController _cameraControllerPrefab = null;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<MapContext>().AsSingle();
            container.Bind<ICameraController>().AsSingle(_cameraControllerPrefab).NonLazy();
        }
    }
}
