// Stand-in for UnityEngine.Animation (Unity 4, legacy animation): no bones move, but it keeps a state per clip
// name and plays them on the game clock. Each state's time advances by Time.deltaTime * speed (worked out lazily
// from Time.time whenever the component is asked) while the component is enabled on an active object; a clip that
// does not loop stops once its length has passed (a clip of length 0 at once), then queued clips start.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public class Animation : Behaviour, IEnumerable
	{
		internal bool playAutomatically = true;
		internal List<AnimationState> states = new List<AnimationState>();
		internal List<string> queued = new List<string>();
		AnimationClip defaultClip;
		float lastTime = float.NaN;

		// The default clip; setting one that has no state yet adds it under its name.
		public AnimationClip clip
		{
			get { return defaultClip; }
			set
			{
				defaultClip = value;
				if (value != null && Find(value.name) == null) AddClip(value, value.name);
			}
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in states)
				if (s.stateName == name) return s;
			return null;
		}

		internal void Advance()
		{
			float now = Time.time;
			float dt = float.IsNaN(lastTime) ? 0f : now - lastTime;
			lastTime = now;
			bool running = enabled && gameObject != null && gameObject.activeInHierarchy;
			if (running && dt > 0f)
				foreach (AnimationState s in states)
					if (s.playing) s.stateTime += dt * s.stateSpeed;
			for (int guard = 0; guard < 1000; guard++)
			{
				foreach (AnimationState s in states)
				{
					if (!s.playing || !s.StopsAtEnd) continue;
					if ((s.stateSpeed >= 0f && s.stateTime >= s.length) || (s.stateSpeed < 0f && s.stateTime <= 0f))
					{
						s.playing = false;
						s.stateTime = 0f;
					}
				}
				if (queued.Count == 0 || AnyPlaying()) break;
				string next = queued[0];
				queued.RemoveAt(0);
				Start(Find(next), PlayMode.StopSameLayer);
			}
		}

		bool AnyPlaying()
		{
			foreach (AnimationState s in states)
				if (s.playing) return true;
			return false;
		}

		void Start(AnimationState state, PlayMode mode)
		{
			if (state == null) return;
			foreach (AnimationState s in states)
				if (s != state && (mode == PlayMode.StopAll || s.stateLayer == state.stateLayer))
				{
					s.playing = false;
					s.stateTime = 0f;
				}
			state.playing = true;
			state.stateWeight = 1f;
		}

		AnimationState Lookup(string name)
		{
			AnimationState s = Find(name);
			if (s == null) Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
			return s;
		}

		// For the engine loop: the component became enabled on an active object (added, instantiated, built with a
		// scene, activated or enabled); it plays its default clip when it plays automatically.
		internal void EngineEnable()
		{
			if (playAutomatically && defaultClip != null) Play();
		}

		public AnimationState this[string name]
		{
			get { Advance(); return Find(name); }
		}

		public bool isPlaying
		{
			get { Advance(); return AnyPlaying(); }
		}

		public bool IsPlaying(string name)
		{
			Advance();
			AnimationState s = Find(name);
			return s != null && s.playing;
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }

		internal bool Play(PlayMode mode)
		{
			if (defaultClip == null) return false;
			return Play(defaultClip.name, mode);
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		public bool Play(string animation, PlayMode mode)
		{
			Advance();
			AnimationState s = Lookup(animation);
			if (s == null) return false;
			if (mode == PlayMode.StopAll) { queued.Clear(); }
			Start(s, mode);
			Advance();
			return true;
		}

		// The fade itself is not modelled: the others in the layer stop at once.
		public void CrossFade(string animation) { Play(animation, PlayMode.StopSameLayer); }

		public void CrossFade(string animation, float fadeLength) { Play(animation, PlayMode.StopSameLayer); }

		// Plays the clip at full weight beside the others (the fade is not modelled).
		public void Blend(string animation)
		{
			Advance();
			AnimationState s = Lookup(animation);
			if (s == null) return;
			s.stateWeight = 1f;
			s.playing = true;
			Advance();
		}

		public AnimationState PlayQueued(string animation) { return Queue(animation); }

		// Starts once nothing else is playing (the fade is not modelled).
		public AnimationState CrossFadeQueued(string animation) { return Queue(animation); }

		AnimationState Queue(string animation)
		{
			Advance();
			AnimationState s = Lookup(animation);
			if (s == null) return null;
			queued.Add(animation);
			Advance();
			return s;
		}

		public void Stop()
		{
			Advance();
			queued.Clear();
			foreach (AnimationState s in states)
			{
				s.playing = false;
				s.stateTime = 0f;
			}
		}

		public void Stop(string name)
		{
			Advance();
			AnimationState s = Find(name);
			if (s == null) return;
			s.playing = false;
			s.stateTime = 0f;
		}

		public void Rewind()
		{
			Advance();
			foreach (AnimationState s in states) s.stateTime = 0f;
		}

		public void Rewind(string name)
		{
			Advance();
			AnimationState s = Find(name);
			if (s != null) s.stateTime = 0f;
		}

		// Nothing is posed; only brings the bookkeeping up to date.
		public void Sample() { Advance(); }

		public void AddClip(AnimationClip clip, string newName)
		{
			Advance();
			AnimationState s = Find(newName);
			if (s != null) { s.stateClip = clip; return; }
			states.Add(new AnimationState(this, clip, newName));
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = Find(name);
			return s != null ? s.stateClip : null;
		}

		public IEnumerator GetEnumerator()
		{
			Advance();
			return new List<AnimationState>(states).GetEnumerator();
		}
	}
}
