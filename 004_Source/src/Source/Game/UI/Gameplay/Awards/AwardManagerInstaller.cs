using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.Audio;
using Source.Core.Tweens;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class AwardManagerInstaller : MonoInstaller
    {
        #region Fields
        [SerializeField] private AwardScore _awardScore;
        [SerializeField] private AwardMedal _medalPrefab;
        [SerializeField] private AudioEvent _defaultMedalAudio;
        [SerializeField] private AwardAudio[] _awardAudio;
        [SerializeField] private float presentDelay;
        [SerializeField] private float endDelay;
        [SerializeField] private float startDelay;
        #endregion

        #region Overrides

        public override void InstallBindings( SYBEVAN.DependencyInjection.Containers.IContainer container )
        {
            container.Bind<MonoFactory<AwardMedal>>().AsSingle()
            .WithArguments( _medalPrefab, 6 );

            container.Bind<AwardManager>().AsSingle()
            .WithArguments( transform, _awardScore, _defaultMedalAudio, _awardAudio, presentDelay, endDelay, startDelay )
            .NonLazy();
        }

        #endregion
    }
}
