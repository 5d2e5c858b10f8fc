/*
 * Binds one InGameRespawn, passing the inspector's text and animator as constructor arguments and
 * leaving the rest to the container; NonLazy asks for eager creation, and the constructor is what
 * subscribes to the signals.
 */
using Source.Game.UI.Gameplay.Spawning;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Spawning
{
    public sealed class InGameRespawnInstaller : MonoInstaller
    {
        [SerializeField] private TextMeshProUGUI _respawnText;
        [SerializeField] private Animator _animator;
        
        public override void InstallBindings(IContainer container)
        {
            container.Bind<InGameRespawn>().AsSingle<InGameRespawn>().WithArguments(_respawnText, _animator).NonLazy();
        }
    }
}
