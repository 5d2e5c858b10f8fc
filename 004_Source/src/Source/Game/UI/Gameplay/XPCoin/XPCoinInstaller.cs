/*
 * Registers one shared XPCoinFactory in the container. It is built from the inspector-assigned
 * PlayerSeeker prefab with an initial size of PoolSize, which is four.
 */
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.XPCoin
{
    public sealed class XPCoinInstaller : MonoInstaller
    {
        private const int PoolSize = 4;

        [SerializeField]
        private PlayerSeeker _xpCoinPrefab;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<XPCoinFactory>().AsSingle().WithArguments(_xpCoinPrefab, PoolSize);
        }
    }
}
