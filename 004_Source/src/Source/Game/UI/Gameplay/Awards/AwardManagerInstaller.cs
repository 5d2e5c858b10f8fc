/*
 * Binds the medals atlas, a pooled factory of medal widgets and a single AwardManager, using
 * references set on this component in the scene.
 */
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.Audio;
using Source.Core.Tweens;
using Source.Game.Atlases;
using UnityEngine;
using UnityEngine.U2D;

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
        [SerializeField] private SpriteAtlas _medalsAtlas;
        #endregion

        #region Overrides

        public override void InstallBindings( SYBEVAN.DependencyInjection.Containers.IContainer container )
        {
            // The medals' art, as the Menus scene's MenuSystemInstaller binds it.
            container.Bind<MedalsAtlas>().AsSingle().WithArguments(_medalsAtlas);

            // Each spawned AwardMedal is a copy of _medalPrefab.
            container.Bind<MonoFactory<AwardMedal>>().AsSingle()
            .WithArguments( _medalPrefab, 6 );

            // Arguments follow the AwardManager constructor order. The last parameter,
            // MedalsAtlas, is not passed here and comes from the binding above. This component's
            // transform becomes the parent of the medal widgets and the object KillEvents hides.
            container.Bind<AwardManager>().AsSingle()
            .WithArguments( transform, _awardScore, _defaultMedalAudio, _awardAudio, presentDelay, endDelay, startDelay )
            .NonLazy();
        }

        #endregion
    }
}
