// Stand-in for Unity's ParticleSystem (the engine is not served by any registry): holds its modules' values, whether it plays, and the particles emitted, which live for their start lifetime; moves nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private readonly List<Particle> _particles = new List<Particle>();
		private bool _emissionEnabled = true;
		private MinMaxGradient _startColor = new MinMaxGradient(Color.white);
		private MinMaxCurve _startLifetime = new MinMaxCurve(5f);
		private int _maxParticles = 1000;
		private MinMaxCurve _rateOverTime = new MinMaxCurve(10f);
		private float _lingerUntil;

		public bool isPlaying { get; private set; }

		/// <summary>
		/// Particles live for the start lifetime after they were emitted.
		/// </summary>
		public int particleCount
		{
			get
			{
				_particles.RemoveAll(p => p._deathTime <= Time.time);
				return _particles.Count;
			}
		}

		public MainModule main => new MainModule(this);

		public EmissionModule emission => new EmissionModule(this);

		/// <summary>
		/// Playing, or with particles still living; a stopped system's own emission lingers for a
		/// lifetime.
		/// </summary>
		public bool IsAlive()
		{
			bool alive = false;
			ForEach(true, system => alive |= system.isPlaying || Time.time < system._lingerUntil || system.particleCount > 0);
			return alive;
		}

		public void Play()
		{
			// Playing emits nothing here, whatever the emission module holds: particles come only
			// from Emit and SetParticles. Unity emits at rateOverTime each frame while the system
			// plays.
			ForEach(true, system => system.isPlaying = true);
		}

		public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			ForEach(withChildren, system =>
			{
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
				{
					system.ClearOwn();
				}
				else if (system.isPlaying)
				{
					// After this, IsAlive stays true for one start lifetime even when the system
					// holds no particle. In Unity, IsAlive turns false once a stopped system has
					// no particle left.
					system._lingerUntil = Time.time + system._startLifetime.constant;
				}
				system.isPlaying = false;
			});
		}

		public void Clear()
		{
			ForEach(true, system => system.ClearOwn());
		}

		/// <summary>
		/// Unity spawns emitted particles from the shape module. Here every particle starts at the
		/// transform's position, and only position, start color and lifetime are set.
		/// </summary>
		public void Emit(int count) => Emit(new EmitParams { position = transform != null ? transform.position : Vector3.zero }, count);

		public void Emit(EmitParams emitParams, int count)
		{
			for (int i = 0; i < count && particleCount < _maxParticles; i++)
			{
				_particles.Add(new Particle
				{
					position = emitParams.position,
					startColor = _startColor.color,
					_deathTime = Time.time + _startLifetime.constant,
				});
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int count = Math.Min(particles.Length, particleCount);
			for (int i = 0; i < count; i++)
			{
				Particle particle = _particles[i];
				particle.remainingLifetime = particle._deathTime - Time.time;
				particles[i] = particle;
			}
			return count;
		}

		/// <summary>
		/// Replaces the particles; those with no lifetime left are gone.
		/// </summary>
		public void SetParticles(Particle[] particles, int size)
		{
			_particles.Clear();
			for (int i = 0; i < size; i++)
			{
				Particle particle = particles[i];
				particle._deathTime = Time.time + particle.remainingLifetime;
				_particles.Add(particle);
			}
		}

		private void ClearOwn()
		{
			_particles.Clear();
			_lingerUntil = 0f;
		}

		private void ForEach(bool withChildren, Action<ParticleSystem> action)
		{
			if (withChildren && gameObject != null)
			{
				foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
				{
					action(system);
				}
			}
			else
			{
				action(this);
			}
		}

		public struct Particle
		{
			internal float _deathTime;

			public Vector3 position { get; set; }

			public Color32 startColor { get; set; }

			public float remainingLifetime { get; set; }
		}

		public struct MainModule
		{
			private readonly ParticleSystem _system;

			internal MainModule(ParticleSystem system)
			{
				_system = system;
			}

			public MinMaxGradient startColor
			{
				get => _system._startColor;
				set => _system._startColor = value;
			}

			public MinMaxCurve startLifetime
			{
				get => _system._startLifetime;
				set => _system._startLifetime = value;
			}

			public float startLifetimeMultiplier
			{
				get => _system._startLifetime.constant;
				set => _system._startLifetime = new MinMaxCurve(value);
			}

			public int maxParticles
			{
				get => _system._maxParticles;
				set => _system._maxParticles = value;
			}
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem _system;

			internal EmissionModule(ParticleSystem system)
			{
				_system = system;
			}

			public bool enabled
			{
				get => _system._emissionEnabled;
				set => _system._emissionEnabled = value;
			}

			public MinMaxCurve rateOverTime
			{
				get => _system._rateOverTime;
				set => _system._rateOverTime = value;
			}
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color)
			{
				this.color = color;
			}

			public Color color { get; set; }

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant)
			{
				this.constant = constant;
			}

			public float constant { get; set; }

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct EmitParams
		{
			public Vector3 position { get; set; }
		}
	}
}
