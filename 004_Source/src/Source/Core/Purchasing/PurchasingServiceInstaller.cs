/*
 * Registers UnityPurchasingService as the single IPurchasingService. Unlike the platform binding,
 * it is not marked NonLazy.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Core.Purchasing
{
    public class PurchasingServiceInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.Bind<IPurchasingService>().AsSingle<UnityPurchasingService>();
        }
    }
}
