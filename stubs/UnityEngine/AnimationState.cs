// Stand-in for UnityEngine.AnimationState (Unity 4): the play state of one clip of an Animation (time, speed,
// weight, layer, wrap mode...). Its time follows the game clock through its Animation's bookkeeping.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimationBlendMode
	{
		Blend = 0
	}

	[Serializable]	// so that Instantiate copies the states of a copied Animation
	public class AnimationState
	{
		internal Animation owner;
		internal string stateName;
		internal AnimationClip stateClip;
		internal float stateTime;
		internal float stateSpeed = 1f;
		internal bool playing;
		internal float stateWeight;
		internal int stateLayer;
		internal WrapMode stateWrapMode = WrapMode.Default;
		internal AnimationBlendMode stateBlendMode = AnimationBlendMode.Blend;
		internal List<Transform> mixingTransforms = new List<Transform>();

		AnimationState() { }

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			this.owner = owner;
			stateClip = clip;
			stateName = name;
		}

		// True for a state that exists, as for the engine's tracked references.
		public static implicit operator bool(AnimationState state) { return (object)state != null; }

		void Sync() { if (owner != null) owner.Advance(); }

		public string name
		{
			get { return stateName; }
			set { stateName = value; }
		}

		public float length { get { return stateClip != null ? stateClip.length : 0f; } }

		public float time
		{
			get { Sync(); return stateTime; }
			set { Sync(); stateTime = value; }
		}

		public float normalizedTime
		{
			get { Sync(); return length > 0f ? stateTime / length : 0f; }
			set { Sync(); stateTime = value * length; }
		}

		public float speed
		{
			get { Sync(); return stateSpeed; }
			set { Sync(); stateSpeed = value; }
		}

		public float normalizedSpeed
		{
			get { Sync(); return length > 0f ? stateSpeed / length : 0f; }
			set { Sync(); stateSpeed = value * length; }
		}

		public int layer
		{
			get { return stateLayer; }
			set { stateLayer = value; }
		}

		public WrapMode wrapMode
		{
			get { return stateWrapMode; }
			set { Sync(); stateWrapMode = value; }
		}

		public AnimationBlendMode blendMode
		{
			get { return stateBlendMode; }
			set { stateBlendMode = value; }
		}

		public void AddMixingTransform(Transform mix)
		{
			if (mix != null && !mixingTransforms.Contains(mix)) mixingTransforms.Add(mix);
		}

		// Once (and Default) clips stop at their end; Loop and ClampForever keep playing.
		internal bool StopsAtEnd { get { return stateWrapMode == WrapMode.Default || stateWrapMode == WrapMode.Once; } }
	}
}
