/*
 * Binds Photographer in the dependency container from the prefab set in the inspector, marked
 * NonLazy.
 */
using UnityEngine;

using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Game.UI.PhotoStudio
{
    public sealed class PhotographerInstaller : MonoInstaller
    {
        [SerializeField]
        private Photographer _photographer = null;
        public override void InstallBindings(IContainer container)
        {
            container.Bind<Photographer>().AsPrefab(_photographer, true).NonLazy();
        }
    }
}
