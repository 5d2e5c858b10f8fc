/*
 * Binds the audio pools and the audio service into the dependency container. Both pools are
 * created here with 64 slots. AudioService is bound as a single instance marked NonLazy, and
 * WithArguments supplies the mixer, curve and volume bounds, which are not otherwise bound in the
 * container.
 */
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;
using UnityEngine.Audio;

namespace Source.Core.Audio
{
	public sealed class AudioServiceInstaller : MonoInstaller
	{
		[SerializeField]
		private PoolableAudioSource _poolableAudioSourcePrefab;

		[SerializeField]
		private AudioMixer _audioMixer;

		[SerializeField]
		private AnimationCurve _attenuationCurve;

		[SerializeField]
		private float _maxVolume;

		/// <summary>
		/// Default lower bound of the remap. _maxVolume defaults to 0, so the output range is -80
		/// to 0.
		/// </summary>
		[SerializeField]
		private float _muteVolume = -80;

		public override void InstallBindings(SYBEVAN.DependencyInjection.Containers.IContainer container)
		{
			AudioSourceFactory audioSourceFactory = new AudioSourceFactory(_poolableAudioSourcePrefab, 64);
			InternalAudioEventFactory internalEventFactory = new InternalAudioEventFactory(container, 64);

			container.Bind<IFactory<PoolableAudioSource>>().AsSingle(audioSourceFactory);
			container.Bind<InternalAudioEvent>().AsTransient<InternalAudioEvent>();
			container.Bind<IFactory<InternalAudioEvent>>().AsSingle(internalEventFactory);
			container.Bind<IAudioService>().AsSingle<AudioService>()
				.WithArguments(_audioMixer, _attenuationCurve, _muteVolume, _maxVolume)
				.NonLazy();
		}
	}
}
