/*
 * Registers one shared GamepadInput, created eagerly so its constructor adds the gamepad UI module
 * at install time.
 */
using SYBEVAN.DependencyInjection.Containers;
using Source.Core.ArmajetClientService;
using Source.Core.Util;

namespace Source.Game.InputDevices
{
    public static class GamepadInstaller
    {
        public static void InstallBindings(IContainer container)
        {
            container.Bind<GamepadInput>().AsSingle().NonLazy();
        }
    }
}
