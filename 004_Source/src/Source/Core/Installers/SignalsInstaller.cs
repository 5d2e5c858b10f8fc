/*
 * Registers ActivateScoreboardSignal, MenuButtonPressedSignal and the float-carrying
 * FrameRateChangedSignal with BindSelf, so classes can resolve each of them from the container.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.GenericSignals;
using Source.Game.InputDevices;

namespace Source.Core.Installers
{
    public class SignalsInstaller : MonoInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            container.BindSelf<ActivateScoreboardSignal>();
            container.BindSelf<MenuButtonPressedSignal>();
            container.BindSelf<FrameRateChangedSignal>();
        }
    }
}
