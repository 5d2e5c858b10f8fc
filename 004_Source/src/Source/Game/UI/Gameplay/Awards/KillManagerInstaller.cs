/*
 * Binds a pooled factory of AwardKill notification lines and a single KillManager, using
 * references set on this component in the scene.
 */
using NorviRio.Core;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.Audio;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class KillManagerInstaller : MonoInstaller
    {
        #region Fields
        [SerializeField] private AudioEvent _killConfirmAudio;
        [SerializeField] private AwardKill _awardEntry;
        [SerializeField] private AwardScore _awardScore;
        [SerializeField] private CanvasGroup _notificationCanvas;
        #endregion

        #region Overrides

        public override void InstallBindings( SYBEVAN.DependencyInjection.Containers.IContainer container )
        {
            container.Bind<MonoFactory<AwardKill>>().AsSingle().WithArguments( _awardEntry, 6 );

            // Arguments follow the KillManager constructor order. This component's transform
            // becomes the parent of the notification lines.
            container.Bind<KillManager>().AsSingle()
                .WithArguments( transform, _awardScore, _notificationCanvas, _killConfirmAudio )
                .NonLazy();
        }
        #endregion
    }
}
