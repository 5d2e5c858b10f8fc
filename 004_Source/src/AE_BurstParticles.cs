/*
 * Receives animation events and emits particles from a serialized list of effect groups. The
 * event's intParameter picks the group, and floatParameter, truncated to int, gives the particle
 * count or the emission rate. The burst methods also play an audio event at this object's position
 * once Initialize has supplied an audio service. A disabled component ignores these events.
 */
using Source.Core.Audio;
using UnityEngine;

public class AE_BurstParticles : MonoBehaviour
{
	private IAudioService _audioService;
	private bool _isLocalPlayer;
	[SerializeField]
	private AudioEvent _audio;
	
	
	[System.Serializable]
	public struct EffectsGroup
	{
		public ParticleSystem particleSystem;
		public Transform Location;
	}

	[SerializeField]
	private EffectsGroup[] _effectsGroups;

	public void Initialize(IAudioService audioService, bool isLocalPlayer)
	{
		_audioService = audioService;
		_isLocalPlayer = isLocalPlayer;
	}
	
	/// <summary>
	/// The group is indexed here before Emit's bounds check, so intParameter must be a valid index.
	/// </summary>
	public void BurstParticles(AnimationEvent args)
	{
		if (!enabled) return;
		ParticleSystem.EmitParams emissionParams = new ParticleSystem.EmitParams()
		{
			position = _effectsGroups[args.intParameter].Location.position
		};

		Emit(args.intParameter, emissionParams, (int)args.floatParameter);
		
		if (_audioService != null && _audio != null)
		{
			_audioService.Play(_audio, transform.position, _isLocalPlayer);
		}
		
	}

	/// <summary>
	/// Enables/Disables particle emission based on the value being passed to it.
	/// </summary>
	public void EmitParticles(AnimationEvent args)
	{
		if (!enabled) return;
		ParticleSystem.EmissionModule particleSystemEmission = _effectsGroups[args.intParameter].particleSystem.emission;
		// The rate keeps its value until another event changes it, so sending 0 stops continuous
		// emission.
		particleSystemEmission.rateOverTime = (int) args.floatParameter;
	}

	public void BurstParticlesStatic(AnimationEvent args)
	{
		if (!enabled) return;
		// Default EmitParams do not override position, so the particles spawn according to the
		// system's own settings.
		Emit(args.intParameter, new ParticleSystem.EmitParams(), (int)args.floatParameter);
		
		if (_audioService != null && _audio != null)
		{
			_audioService.Play(_audio, transform.position, _isLocalPlayer);
		}
	}

	private void Emit(int index, ParticleSystem.EmitParams emissionParams, int parameter)
	{
		// Indices past the end are ignored; only the upper bound is checked.
		if (index < _effectsGroups.Length)
		{
			_effectsGroups[index].particleSystem.Emit(emissionParams, parameter);
		}
	}

	private void EmitNoParams(AnimationEvent args)
	{
		if (args.intParameter < _effectsGroups.Length && _effectsGroups[args.intParameter].particleSystem != null)
		{
			_effectsGroups[args.intParameter].particleSystem.Emit((int) args.floatParameter);
		}

		if (_audioService != null && _audio != null)
		{
			_audioService.Play(_audio, transform.position, _isLocalPlayer);
		}
	}
}
