/*
 * Registers the inspector-assigned EventSystem in the container as a single instance, so other
 * bindings can receive it by injection.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Source.Game.UI
{
    public sealed class EventSystemInstaller : MonoInstaller
    {
        [SerializeField]
        private EventSystem _eventSystem;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<EventSystem>().AsSingle(_eventSystem);
        }
    }
}
