/*
 * Plays a pooled burst of particles that spread a short way from a source point, then ease toward
 * a target, reporting each arrival and the end of the burst. The public StartCoinFountain shows a
 * number popup, picks one of three particle systems and a start sound by type, and places the
 * system and _attractor. Explode then emits a count taken from GameSettings and builds
 * per-particle data matched to the system's particle slots. Each LateUpdate moves every particle
 * through Exploding, Attracting and Dead and writes eased positions over the system's own. Once
 * the system stops playing, completion is reported and Release is called.
 */
using JetBrains.Annotations;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.Audio;
using Source.Core.Tweens;
using Source.Game.Settings;
using Source.Game.UI;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public sealed class ParticleAttractor : MonoPoolable
{
	/// <summary>
	/// The phases a particle passes through in order: a short outward burst, a flight to the
	/// attractor, then hidden.
	/// </summary>
	private enum AttractorState
	{
		Exploding,
		Attracting,
		Dead
	}

	/// <summary>
	/// Per-particle state kept in a separate array whose index i belongs to particle slot i of the
	/// system.
	/// </summary>
	private struct CustomParticleData
	{
		/// <summary>
		/// Eased progress within the current phase, from 0 up to MaxLifetime; it is reset to 0 when
		/// attraction starts.
		/// </summary>
		public float CurrentLifetime;

		public float MaxLifetime;

		public float TimeStamp;

		public bool Dead;

		/// <summary>
		/// Position captured when the burst ends, used as the start point of the attraction.
		/// </summary>
		public Vector3 Position;

		public AttractorState State;
	}

	public enum ParticleType
	{
		Xp,
		Coin,
		Paragon
	}

	private ParticleSystem.Particle[] _particles;

	private int _particleCount;

	private ParticleSystem _targetSystem;

	private float _duration;

	private CustomParticleData[] _customParticleData;

	private bool _doAttract;

	/// <summary>
	/// Keeps InitialParticleDeathEvent to one raise per fountain; StartCoinFountain clears it.
	/// </summary>
	private bool _firstIsDead;

	private ParticleType _particleType;

	[SerializeField]
	private RectTransform _attractor;

	[SerializeField]
	[UsedImplicitly]
	private ParticleSystem _xpParticleSystem;

	[SerializeField]
	[UsedImplicitly]
	private ParticleSystem _coinParticleSystem;

	[SerializeField]
	[UsedImplicitly]
	private ParticleSystem _paragonParticleSystem;

	[SerializeField]
	[UsedImplicitly]
	private AudioEvent _xpStartAudioEvent;

	[SerializeField]
	[UsedImplicitly]
	private AudioEvent _coinStartAudioEvent;

	[SerializeField]
	[UsedImplicitly]
	private AudioEvent _paragonStartAudioEvent;

	public event ParticleAttractorComplete ParticleAttractorCompleteEvent;

	public event InitialParticleDeath InitialParticleDeathEvent;

	[Inject]
	private ParticleLifetimeCompleteSignal ParticleLifetimeComplete { get; set; }

	[Inject]
	private CoinFountainStartedSignal CoinFountainStartedSignal { get; set; }

	[Inject]
	private CoinFountainEndedSignal CoinFountainEndedSignal { get; set; }

	[Inject]
	private GameSettings GameSettings { get; set; }

	[Inject]
	private UITextPopFactory TextPopupFactory { get; set; }

	[Inject]
	private IAudioService AudioService { get; set; }

	/// <summary>
	/// False while no particle system has been chosen yet.
	/// </summary>
	public bool IsPlaying
	{
		get
		{
			if (!(_targetSystem != null))
			{
				return false;
			}
			return _targetSystem.isPlaying;
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Idle until Explode sets _doAttract; the positions written here replace what the system
	/// simulated this frame.
	/// </summary>
	private void LateUpdate()
	{
		if (!_doAttract)
		{
			return;
		}
		if (_targetSystem && _targetSystem.isPlaying)
		{
			_doAttract = true;
			// The buffer only grows, and is reallocated only when the live count exceeds its
			// length.
			if (_particles == null || _particles.Length < _targetSystem.particleCount)
			{
				_particles = new ParticleSystem.Particle[_targetSystem.particleCount];
			}
			_particleCount = _targetSystem.GetParticles(_particles);
			Vector3 explosionOffset = Vector3.zero;
			// Twelve directions 30 degrees apart: particle 3 heads out at 90 degrees with offset
			// (0, 0.05), and particles 12 apart share a direction.
			float angleStep = (float)Math.PI * 2f / 12f;
			// Starts false with no particles, so an empty system is never cleared here.
			bool allDead = _particleCount > 0;
			for (int i = 0; i < _particleCount; i++)
			{
				ParticleSystem.Particle particle = _particles[i];
				CustomParticleData customData = _customParticleData[i];
				float startX = 0f;
				float changeX = 0f;
				float startY = 0f;
				float changeY = 0f;
				float duration = 0f;
				float currentLifetime = 0f;
				float maxLifetime = 0f;
				switch (customData.State)
				{
				case AttractorState.Exploding:
					// The burst eases from the system's origin to a point 0.05 units away in the
					// particle's direction.
					explosionOffset.x = Mathf.Cos(angleStep * (float)i) * 0.05f;
					explosionOffset.y = Mathf.Sin(angleStep * (float)i) * 0.05f;
					startX = _targetSystem.transform.position.x;
					changeX = explosionOffset.x;
					startY = _targetSystem.transform.position.y;
					changeY = explosionOffset.y;
					duration = customData.MaxLifetime;
					currentLifetime = customData.CurrentLifetime;
					maxLifetime = customData.MaxLifetime;
					break;
				case AttractorState.Attracting:
					// Attraction eases from the captured burst end point to the attractor, whose
					// position is read every frame so a moving target is followed.
					startX = customData.Position.x;
					changeX = _attractor.position.x - customData.Position.x;
					startY = customData.Position.y;
					changeY = _attractor.position.y - customData.Position.y;
					duration = _targetSystem.main.startLifetime.constant;
					currentLifetime = customData.CurrentLifetime;
					maxLifetime = customData.MaxLifetime;
					break;
				}
				// Both axes share one progress value, so x and y arrive together along the same
				// cubic curve.
				float x = Cubic.EaseIn(currentLifetime, startX, changeX, maxLifetime);
				float y = Cubic.EaseIn(currentLifetime, startY, changeY, maxLifetime);
				particle.position = new Vector3(x, y, particle.position.z);
				if (!customData.Dead)
				{
						if (currentLifetime < maxLifetime)
						{
							// Progress runs at twice real time, so a MaxLifetime of 1.5 lasts 0.75
							// seconds per phase.
							currentLifetime += Time.deltaTime * 2f;
						}
						else if (customData.State == AttractorState.Exploding)
						{
							// At the end of the burst, the eased position becomes the attraction's
							// start and progress restarts at 0; MaxLifetime is kept, so both
							// phases take the same time.
							customData.TimeStamp = particle.remainingLifetime;
							currentLifetime = 0f;
							customData.State = AttractorState.Attracting;
							customData.Position = particle.position;
						}
						else
						{
							// Only the first particle to arrive in a fountain raises this event.
							if (!_firstIsDead)
							{
								this.InitialParticleDeathEvent?.Invoke(this);
								_firstIsDead = true;
							}
							customData.Dead = true;
							// Fired once per arriving particle, carrying the fountain's particle
							// type.
							ParticleLifetimeComplete?.Fire(_particleType);
							// The particle stays in the system so slot i keeps matching the
							// custom data. The clear colour hides it while it is still drawn.
							particle.startColor = Color.clear;
						}
					// Clamped so a long frame cannot overshoot; on the next frame the equal values
					// take the phase-change branch.
					if (currentLifetime > maxLifetime)
					{
						currentLifetime = maxLifetime;
					}
				}
				customData.CurrentLifetime = currentLifetime;
				allDead &= customData.Dead;
				_customParticleData[i] = customData;
				_particles[i] = particle;
			}
			// All slots are written back, hidden dead ones included, so the indices stay aligned.
			_targetSystem.SetParticles(_particles, _particleCount);
			if (allDead)
			{
				// Removes the hidden particles once all have arrived; completion still waits until
				// the system stops playing.
				_targetSystem.Clear();
			}
			return;
		}
		// Reached when no system is set or it has stopped playing.
		for (int j = 0; j < _particleCount; j++)
		{
			if (!_customParticleData[j].Dead)
			{
				_doAttract = true;
				break;
			}
		}
		// Ends the fountain: the event, the ended signal, then Release stops, clears and unparents
		// the system; _doAttract finishes false, so LateUpdate idles until the next Explode.
		this.ParticleAttractorCompleteEvent?.Invoke(this);
		CoinFountainEndedSignal?.Fire();
		Release();
		_doAttract = false;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The signals are used through null-conditional calls, so clearing them only silences
		// later fires.
		ParticleLifetimeComplete = null;
		CoinFountainStartedSignal = null;
		CoinFountainEndedSignal = null;
	}

		/// <summary>
		/// Needs _targetSystem chosen first; emitting and then reading back lets the custom data
		/// line up with the particle slots.
		/// </summary>
		public void Explode(int particleCount)
		{
			_doAttract = true;
			_targetSystem.Emit(particleCount);
			if (_particles == null || _particles.Length < _targetSystem.particleCount)
			{
				_particles = new ParticleSystem.Particle[_targetSystem.particleCount];
			}


			_particleCount = _targetSystem.GetParticles(_particles);


			// A fresh array per burst, sized to every particle alive after the emit.
			_customParticleData = new CustomParticleData[_particleCount];
			for (int i = 0; i < _particleCount; i++)
			{
				_customParticleData[i].Dead = false;
				_customParticleData[i].CurrentLifetime = 0f;
				// Each particle gets 1 to 2 units per phase; at twice real time that is 0.5 to 1
				// second each.
				_customParticleData[i].MaxLifetime = Random.Range(1f, 2f);
				_customParticleData[i].State = AttractorState.Exploding;
			}
		}

	/// <summary>
	/// An unknown type logs an error and returns before any state changes, leaving the previous
	/// system selected.
	/// </summary>
	private void StartCoinFountain(Vector3 sourcePosition, Vector3 destPosition, ParticleType particleType)
	{
		_particleType = particleType;
		AudioEvent audioEvent = null;
		switch (particleType)
		{
		case ParticleType.Xp:
			_targetSystem = _xpParticleSystem;
			audioEvent = _xpStartAudioEvent;
			break;
		case ParticleType.Coin:
			_targetSystem = _coinParticleSystem;
			audioEvent = _coinStartAudioEvent;
			break;
		case ParticleType.Paragon:
			_targetSystem = _paragonParticleSystem;
			audioEvent = _paragonStartAudioEvent;
			break;
		default:
			LogError(string.Format("{0} called with invalid {1}: {2}", "StartCoinFountain", "ParticleType", particleType));
			return;
		}
		_firstIsDead = false;
		// Only a system that is not yet playing is moved, so a running burst is not teleported;
		// unparenting keeps its world position.
		if (_targetSystem && !_targetSystem.isPlaying)
		{
			_targetSystem.transform.position = sourcePosition;
			_attractor.position = destPosition;
			base.Transform.SetParent(null, true);
		}
		CoinFountainStartedSignal?.Fire();
		if (audioEvent != null)
		{
			AudioService.Play(audioEvent, null);
		}
	}

		/// <summary>
		/// The order matters: the private overload selects the system that Explode then emits from.
		/// </summary>
		public void StartCoinFountain(Vector3 sourcePosition, Vector3 destPosition, int emissionRate, ParticleType particleType)
		{
			TextPopupFactory.CreateNewPopText(SYBEVAN.Utility.LUTUtility.GetIntStringFromLUT(emissionRate), sourcePosition);
			StartCoinFountain(sourcePosition, destPosition, particleType);
			int particleCount = GetEmissionRate(emissionRate, particleType);
			Explode(particleCount);
		}

	/// <summary>
	/// _doAttract stays set, so the next LateUpdate sees a stopped system and takes the completion
	/// path.
	/// </summary>
	public void StopCoinFountain()
	{
		if (_targetSystem)
		{
			_targetSystem.Stop();
			_targetSystem.Clear();
		}
	}

	public override void Release()
	{
		base.Release();
		if (_targetSystem)
		{
			_targetSystem.Stop();
			_targetSystem.Clear();
		}
		base.transform.SetParent(null, true);
	}

	/// <summary>
	/// Raises the event directly without changing _firstIsDead.
	/// </summary>
	public void FireInitialParticleDeathEvent()
	{
		this.InitialParticleDeathEvent?.Invoke(this);
	}

	/// <summary>
	/// An unlisted type returns 0, so Explode would emit nothing.
	/// </summary>
	private int GetEmissionRate(int emissionRate, ParticleType particleType)
	{
		int result = 0;
		switch (particleType)
		{
		case ParticleType.Coin:
			result = GameSettings.EmissionRateSettings.GetCoinAmount(emissionRate);
			break;
		case ParticleType.Paragon:
			result = GameSettings.EmissionRateSettings.GetParagonAmount(emissionRate);
			break;
		case ParticleType.Xp:
			result = GameSettings.EmissionRateSettings.GetXPAmount(emissionRate);
			break;
		}
		return result;
	}
}
