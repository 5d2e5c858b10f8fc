using SYBEVAN;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Factories;
using System;
using UnityEngine;
using SYBEVAN.DependencyInjection.Containers;

namespace Source.Game.VisualEffects
{
    /// <summary>
    /// Binds the visual effect and sub emitter pools and the visual effect service into the
    /// dependency container.
    /// </summary>
    public sealed class VisualEffectInstaller : MonoInstaller
    {
        #region Serialized Fields
        [SerializeField] private Int32 _visualEffectDefaultSize = 0;
        #endregion SerializedFields

        #region Helper Methods
        /// <summary>
        /// The generated factories for the VisualEffects and SubEmitters
        /// are created and bound. Bind the VisualEffectService.
        /// </summary>
        public override void InstallBindings(IContainer container)
        {
            //Create the factory for the VisualEffects and store it in the container
            VisualEffectFactory visualFactory = new VisualEffectFactory(container, _visualEffectDefaultSize);

            //Create the factory for the SubEmitters and store it in the container
            SubEmitterFactory subFactory = new SubEmitterFactory(container, _visualEffectDefaultSize);

            // Transient bindings let each factory build new instances through the container, so
            // constructors receive their dependencies injected.
            container.Bind<VisualEffect>().AsTransient<VisualEffect>();
            container.Bind<SubEmitter>().AsTransient<SubEmitter>();
            // Both pools are sized from the same serialized value; the default of 0 starts them
            // empty.
            container.Bind<IFactory<VisualEffect>>().AsSingle(visualFactory);
            container.Bind<IFactory<SubEmitter>>().AsSingle(subFactory);
            // NonLazy creates the service when bindings install rather than on first request.
            container.Bind<IVisualEffectService>().AsSingle<VisualEffectService>().NonLazy();
        }
        #endregion Helper Methods
    }
}
