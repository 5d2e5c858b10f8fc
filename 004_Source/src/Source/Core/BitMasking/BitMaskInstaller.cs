using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;

namespace Source.Core.BitMasking
{
    /// <summary>
    /// An installer intended to be used on the GameObject to install the bit maskers.
    /// </summary>
    public sealed class BitMaskInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            // Bound as transient, so every resolve returns its own mask and none are shared.
            container.Bind<IBitMask>().AsTransient<BitMask>();
        }
    }
}
