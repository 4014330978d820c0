// Stand-in of the engine's API (no engine runs here, and nothing is drawn): ParticleSystem with its
// Unity 4 properties, holding the particles emitted or set until their lifetime runs out.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	/// <summary>
	/// Keeps only the particles that Emit or SetParticles add, dropping each once Time.time passes
	/// its lifetime; unlike Unity, playing never emits on its own, so emissionRate, startDelay and
	/// startSpeed have no effect.
	/// </summary>
	public sealed class ParticleSystem : Component {
		public struct Particle {
			public Vector3 position { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public float size { get; set; }
			public float rotation { get; set; }
			public Color32 color { get; set; }
		}

		public float emissionRate = 10f;
		public bool enableEmission = true;
		public Color startColor = Color.white;
		public float startDelay;
		public float startLifetime = 5f;
		public float startRotation;
		public float startSize = 1f;
		public float startSpeed = 5f;
		public int maxParticles = 1000;
		public bool playOnAwake = true;
		bool m_Playing, m_Paused, m_Started;
		float m_PlayTime;
		readonly List<Particle> particles = new List<Particle>();
		readonly List<float> births = new List<float>();

		// A particle system plays from its first frame when playOnAwake is set.
		void Started() { if (!m_Started) { m_Started = true; if (playOnAwake && gameObject.activeInHierarchy && !m_Playing) Play(false); } }
		void Age() {
			Started();
			for (int i = particles.Count - 1; i >= 0; i--)
				if (Time.time - births[i] >= particles[i].lifetime) { particles.RemoveAt(i); births.RemoveAt(i); }
		}
		ParticleSystem[] WithChildren(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

		public int particleCount { get { Age(); return particles.Count; } }

		public void Play() => Play(true);
		public void Play(bool withChildren) {
			foreach (ParticleSystem p in WithChildren(withChildren)) {
				p.m_Started = true;
				if (!p.m_Playing) p.m_PlayTime = Time.time;
				p.m_Playing = true;
				p.m_Paused = false;
			}
		}
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) { foreach (ParticleSystem p in WithChildren(withChildren)) { p.m_Started = true; p.m_Playing = p.m_Paused = false; } }
		public void Clear() => Clear(true);
		public void Clear(bool withChildren) { foreach (ParticleSystem p in WithChildren(withChildren)) { p.particles.Clear(); p.births.Clear(); } }

		/// <summary>
		/// Unlike Unity, which spreads new particles over the emitter shape and moves them at
		/// startSpeed, this places each one at Vector3.zero.
		/// </summary>
		public void Emit(int count) {
			Age();
			for (int i = 0; i < count && particles.Count < maxParticles; i++)
				Add(new Particle {
					position = Vector3.zero, size = startSize, rotation = startRotation,
					lifetime = startLifetime, startLifetime = startLifetime, color = startColor
				});
		}
		public void Emit(Particle particle) { Age(); if (particles.Count < maxParticles) Add(particle); }
		void Add(Particle p) { particles.Add(p); births.Add(Time.time); }

		// Copies the living particles, their remaining lifetime counted down, into the array; returns how many.
		public int GetParticles(Particle[] particles) {
			Age();
			int n = Math.Min(particles.Length, this.particles.Count);
			for (int i = 0; i < n; i++) {
				Particle p = this.particles[i];
				p.lifetime -= Time.time - births[i];
				particles[i] = p;
			}
			return n;
		}
		public void SetParticles(Particle[] particles, int size) {
			this.particles.Clear();
			births.Clear();
			for (int i = 0; i < Math.Min(size, particles.Length); i++)
				if (particles[i].lifetime > 0) Add(particles[i]);
		}
	}
}
