// Stand-in for UnityEngine.ParticleSystem (Unity 4, Shuriken): data only, nothing is simulated or drawn. It keeps
// its settings and play state on the game clock (Time.time): playing from Play until Stop, or, when not looping,
// until its duration and the particles' lifetime have passed. Particles given by Emit/SetParticles are kept for
// their lifetime.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position;
			internal Vector3 velocity;
			public float size;
			public float lifetime;
			public float startLifetime;
			public Color32 color;
		}

		public float duration = 5f;
		public float emissionRate = 10f;
		public bool enableEmission = true;
		public float startDelay;
		public float startLifetime = 5f;
		public float startSize = 1f;
		public float startSpeed = 5f;
		internal bool loop = true;
		internal bool playOnAwake = true;

		bool playing;
		float playStart;
		List<Particle> particles = new List<Particle>();
		List<float> particleEnds = new List<float>();

		void Settle()
		{
			float now = Time.time;
			for (int i = particles.Count - 1; i >= 0; i--)
				if (particleEnds[i] <= now) { particles.RemoveAt(i); particleEnds.RemoveAt(i); }
			if (playing && !loop && now - playStart >= startDelay + duration + startLifetime) playing = false;
		}

		// This system and, with children, the systems below it.
		List<ParticleSystem> Systems(bool withChildren)
		{
			List<ParticleSystem> list = new List<ParticleSystem>();
			if (withChildren && transform != null) list.AddRange(GetComponentsInChildren<ParticleSystem>());
			if (!list.Contains(this)) list.Insert(0, this);
			return list;
		}

		public void Play() { Play(true); }

		internal void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Settle();
				if (!ps.playing) ps.playStart = Time.time;
				ps.playing = true;
			}
		}

		// For the engine loop: the system became active (added, instantiated, built with a scene or activated); it
		// starts when it plays on awake.
		internal void EngineEnable()
		{
			if (playOnAwake) Play(false);
		}

		public void Clear()
		{
			foreach (ParticleSystem ps in Systems(true))
			{
				ps.particles.Clear();
				ps.particleEnds.Clear();
			}
		}

		// Adds count particles of the start settings at the system's position, living startLifetime.
		public void Emit(int count)
		{
			Settle();
			for (int i = 0; i < count; i++)
			{
				Particle p = new Particle();
				p.position = transform != null ? transform.position : Vector3.zero;
				p.size = startSize;
				p.lifetime = startLifetime;
				p.startLifetime = startLifetime;
				p.color = Color.white;
				particles.Add(p);
				particleEnds.Add(Time.time + startLifetime);
			}
		}

		// Adds one particle as given.
		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			Settle();
			Particle p = new Particle();
			p.position = position;
			p.velocity = velocity;
			p.size = size;
			p.lifetime = lifetime;
			p.startLifetime = lifetime;
			p.color = color;
			particles.Add(p);
			particleEnds.Add(Time.time + lifetime);
		}

		// Replaces the live particles with the first size entries of the array (each living its remaining lifetime).
		public void SetParticles(Particle[] particles, int size)
		{
			this.particles.Clear();
			particleEnds.Clear();
			int n = System.Math.Min(size, particles == null ? 0 : particles.Length);
			for (int i = 0; i < n; i++)
			{
				if (particles[i].lifetime <= 0f) continue;
				this.particles.Add(particles[i]);
				particleEnds.Add(Time.time + particles[i].lifetime);
			}
		}
	}
}
