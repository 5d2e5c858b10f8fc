/*
 * Binds ISceneCameras to the serialized SceneCameras instance and ILightController to a single
 * NonLazy LightController. Start then calls DelayInject with those two interfaces.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.Graphics;
using UnityEngine;

namespace Source.Game.Cameras
{
    public sealed class SceneCameraInstaller : DelayInstaller
    {
        [SerializeField]
        private SceneCameras _sceneCameras = null;

        public override void InstallBindings(IContainer container)
        {
            // The SceneCameras reference must be assigned in the inspector; that component's own
            // Awake logs any camera left unset.
            container.Bind<ISceneCameras>().AsSingle(_sceneCameras);
            container.Bind<ILightController>().AsSingle<LightController>().NonLazy();
        }

        private void Start()
        {
            DelayInject<ISceneCameras, ILightController>();
        }
    }
}
