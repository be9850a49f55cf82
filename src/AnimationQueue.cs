/*
 * Plays named groups of legacy Animation clips configured in the inspector: the first clip of a
 * group is started and the rest are queued behind it on the Animation component. Initialise maps
 * names to groups and applies each group's layer, wrap, blend and mixing settings, dropping any
 * group whose clip is missing. Play returns the expected duration and records the last name, speed
 * and finish time. Asking for the same group again before it ends returns the remaining time
 * instead of restarting, unless the group allows repeats. PlayQueued holds a request in animQueue
 * until that finish time passes, and Update then releases one request per frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AnimationQueue : MonoBehaviour {


	public bool debugMe = false;

	[Serializable]
	public class Queue{
		
		public string name = String.Empty;
		public int layer;
		public string[] animations;
		public WrapMode wrapMode;
		public AnimationBlendMode blendMode;
		public bool blend = false;
		public bool randomStartOffset = false;
        public Transform[] mixingTransforms;
        public bool sampleFirstFrameOnStop = false;
		
		[Comment("Allow this animation to restart if it's played again mid-play")]
		public bool allowAnimationRepeat = false;
	}
	
	
	/// <summary>
	/// A deferred request from PlayQueued, replayed by Update with the same arguments.
	/// </summary>
	public class QueueCommand{
		public string name;
		public float speed;
		public bool crossfade;
		public bool crossfadequeue;
	}

	public Animation anim;
	private List<QueueCommand> animQueue = new List<QueueCommand>();
	private bool initialised = false;
	public Queue[] animationQueues;
    public float globalAnimationSpeedModifier = 1;
    /// <summary>
    /// Null until the first Initialise. Several public methods call Initialise themselves, so they
    /// also work before Awake.
    /// </summary>
    private IDictionary<string, Queue> lookup;
    private float lastSpeed;
	private string lastAnim;
    private bool lastAnimAllowRepeat;
    /// <summary>
    /// NetworkManager.time at which the last started group is expected to end; 0 after Stop.
    /// </summary>
    private float lastFinish = 0;
	/// <summary>
	/// Clips listed here are rewound and removed from the set the next time Play or
	/// SampleFirstFrame starts them.
	/// </summary>
	private HashSet<string> rewindMeFirst = new HashSet<string>();

   


	public void Awake(){

        // Outside play mode only the Animation reference is filled in; play mode runs the full
        // setup.
        if (!Application.isPlaying)
        {
            if (anim == null)
            {
                Animation[] anims = GetComponentsInChildren<Animation>();
                if (anims.Length > 0)
                {
                    anim = anims[0];
                }
            }
        }
        else
        {

            Initialise();
        }
	}


	public void Initialise(){

        // On the first call, falls back to the first Animation found on this object or its
        // children.
        if(lookup == null){
            initialised = false;
            lookup = new Dictionary<string, Queue>();
            
            if (anim == null)
            {
                Animation[] anims = GetComponentsInChildren<Animation>();

                if (anims.Length > 0)
                {
                    anim = anims[0];
                }
            }
        }
        
        if (!initialised)
        {
			
			if (anim){

	            foreach(Queue q in animationQueues){
                    // Registered before its clips are checked; a later group with the same name
                    // replaces an earlier one.
                    lookup[q.name] = q;
                    if (q.randomStartOffset)
                    {
                        anim[q.animations[0]].normalizedTime = UnityEngine.Random.value;
                        // A random start point plus a speed between 0.99 and 1.01 keeps several
                        // copies from moving in step.
                        anim[q.animations[0]].normalizedSpeed = (0.99f + UnityEngine.Random.value * 0.02f);
                    }
                    for (int i = 0; i < q.animations.Length; i++)
                    {
                        if (anim)
                        {

                            if (!anim.GetClip(q.animations[i]))
                            {
                                Debug.LogError(name + " has no animation: " + q.animations[i] + " removing animation queue '" + q.name + "'");
                                // The group is dropped from lookup, but the loop still configures
                                // its other clips.
                                lookup.Remove(q.name);
                            }
                            else
                            {

                                anim[q.animations[i]].layer = q.layer;
                                anim[q.animations[i]].wrapMode = q.wrapMode;
                                anim[q.animations[i]].blendMode = q.blendMode;
                                if (q.mixingTransforms != null)
                                {
                                    foreach (Transform t in q.mixingTransforms)
                                    {
                                        anim[q.animations[i]].AddMixingTransform(t);
                                    }
                                }
                                
                            }
                        }

                    }
					
	                
               } 
			}
            // Set even when no Animation was found, so assigning anim later does not configure the
            // groups.
            initialised = true;
        }
		
	}


   
    public void SampleFirstFrame(string name)
    {
        Initialise();
        if (lookup.ContainsKey(name))
        {
            Queue q = lookup[name];
            if (q.animations.Length > 0)
            {
                if (rewindMeFirst.Contains(q.animations[0]))
                {
                    anim.Rewind(q.animations[0]);
				    rewindMeFirst.Remove(q.animations[0]);
                }
                // Play, Sample and Stop pose the model at the first frame without leaving the clip
                // running.
                anim.Play(q.animations[0]);
                anim.Sample();
                anim.Stop();
            }
        }
    }

   public void SetWrapMode(string name, WrapMode mode)
   {
       Initialise();
		if(lookup.ContainsKey(name))
		{
			Queue q = lookup[name];
			// The stored setting is updated too, not just the clips.
			q.wrapMode = mode;
			for(int i =0; i < q.animations.Length; i++)
			{
				anim[q.animations[i]].wrapMode = mode;
			}
		}
   }

    public void  Update () {
		if(animQueue.Count>0)
		{
			// Only one command leaves the queue per frame, and only after the previous group's
			// lastFinish. clearqueue is false here, so the remaining commands survive.
			if(NetworkManager.time > lastFinish)
			{
			    QueueCommand i = animQueue[0];
				animQueue.RemoveAt(0);
				Play(i.name,i.speed,i.crossfade,i.crossfadequeue,false);
			}
		}
	}
	
    public float  Play(string nom){
        return Play(nom, 1f);
    }
    public float  Play(string nom, float speed){
        return Play(nom, speed, true);
    }
	public float  Play(string nom, float speed, bool crossfade){
		return Play (nom, speed, crossfade, crossfade);
	}
    public float  Play(string nom, float speed, bool crossfade, bool crossfadequeue)
    {
		return Play(nom, speed, crossfade, crossfadequeue, true);
	}
    private float  Play(string nom, float speed, bool crossfade, bool crossfadequeue, bool clearqueue){

        // Every public Play overload clears pending commands.
        if (clearqueue){
            animQueue.Clear();
        }
        if (debugMe)
        {
            Debug.Log(name + " playing: " + nom + " speed: " + speed + " crossfade: " + crossfade + " queued: " + crossfadequeue );
        }

        if (float.IsNaN(speed) || float.IsInfinity(speed))
        {
            Debug.LogError(name + " bad value animation: " + nom + " speed: " + speed);
            return 0;
        }

        if (!anim) return 0;
        bool forcingReplay = false;
        // Same group at the same speed still running: with lastFinish 12 and time 10, this returns
        // 2 without restarting. If the group allows repeats, its first clip is rewound and played
        // again instead.
        if (lastAnim == nom && lastSpeed == speed && NetworkManager.time < lastFinish)
        {
            if (!this.lastAnimAllowRepeat)
                return lastFinish - NetworkManager.time;
            else
                forcingReplay = true;
        }

        Initialise();

		float animLength = 0;

        if(lookup.ContainsKey(nom)){
            Queue q = lookup[nom];

            if (q.animations.Length > 0)
            {
                if (!anim[q.animations[0]])
                {
                    Debug.LogError(name + " does not contain animation " + q.animations[0]);
                    return 0;
                }
                if (rewindMeFirst.Contains(q.animations[0]) || forcingReplay)
                {
                    anim.Rewind(q.animations[0]);
                    rewindMeFirst.Remove(q.animations[0]);
                }
                float tempSpeed = speed * this.globalAnimationSpeedModifier;
                if (tempSpeed < 0)
                {
                    // A negative speed starts the clip at its end so it plays backwards.
                    anim[q.animations[0]].time = anim[q.animations[0]].length;
                }
				// Only the first clip counts: a 2 s clip at speed 0.5 with modifier 1 gives 4 s,
				// and a combined speed of 0 gives 0.
				animLength += tempSpeed != 0 ? anim[q.animations[0]].length / Mathf.Abs(tempSpeed) : 0;
                anim[q.animations[0]].speed = tempSpeed;
				// blend takes priority over crossfade for the first clip.
				if(q.blend){
					anim.Blend(q.animations[0]);
				} else if (crossfade)
                {
                    anim.CrossFade(q.animations[0]);
                }
                else
                {
                    anim.Play(q.animations[0]);
                }

                for (int i = 1; i < q.animations.Length; i++ )
                {
                    if (rewindMeFirst.Contains(q.animations[i]))
                    {
                        anim.Rewind(q.animations[i]);
                        rewindMeFirst.Remove(q.animations[i]);
                    }

                    // The remaining clips follow the first, either crossfaded or played in order.
                    if (crossfadequeue)
                    {
                        anim.CrossFadeQueued(q.animations[i]);
                    }
                    else
                    {
                        anim.PlayQueued(q.animations[i]);
                    }
                }
            }

            // An unknown name leaves lastAnimAllowRepeat unchanged, and lastFinish becomes the
            // current time.
            lastAnimAllowRepeat = q.allowAnimationRepeat;
        }
		
        lastFinish = NetworkManager.time + animLength;
        lastAnim = nom;
        lastSpeed = speed;
		return animLength;
    }

    public void  PlayQueued(string nom){
        PlayQueued(nom,1f);
    }
    public void  PlayQueued(string nom, float speed){
		PlayQueued (nom, speed, true);
    }
	public void PlayQueued(string nom, float speed, bool crossfade)
	{
		PlayQueued (nom, speed, crossfade, true);
	}
    public void PlayQueued(string nom, float speed, bool crossfade, bool crossfadequeue)
    {
        // With nothing running, the group plays at once, which also clears pending commands.
        if (NetworkManager.time > lastFinish)
        {
			Play(nom,speed,crossfade,crossfadequeue);
            return;
        }
		
		QueueCommand q = new QueueCommand();
		q.name = nom;
		q.speed = speed;
		q.crossfade = crossfade;
		q.crossfadequeue = crossfadequeue;
		animQueue.Add(q);
    }

   public void Stop(string nom)
   {
       Initialise();
        if (!anim){ 
            return;
        }
       if(lookup.ContainsKey(nom)){
            Queue q = lookup[nom];
           
            for (int i = 0; i < q.animations.Length; i++)
            {
				if(anim[q.animations[i]])
				{
	                anim.Stop(q.animations[i]);
	                anim.Rewind(q.animations[i]);
					
			        // Groups with mixing transforms and sampleFirstFrameOnStop are played, sampled
			        // and stopped again, so those bones return to the first-frame pose.
			        if (q.mixingTransforms.Length > 0 && q.sampleFirstFrameOnStop)
			        {
			            anim.Play(q.animations[i]);
						
			            anim.Sample();
			            anim.Stop(q.animations[i]);
						
			        }
				}
            }
            
        }    
   }

    public void OnRecycling()
    {
        // Every configured group's clips are stopped and rewound, including groups dropped from
        // lookup.
        this.Interrupt();
        foreach (Queue q in animationQueues)
        {



            for (int i = 0; i < q.animations.Length; i++)
            {
                if (anim[q.animations[i]])
                {
                    anim.Stop(q.animations[i]);
                    anim.Rewind(q.animations[i]);
                }
            }

        }
    }

    public void OnReviveRecycled()
    {


        // Restores the first-frame pose for groups with mixing transforms and
        // sampleFirstFrameOnStop; anim.Stop() then stops all clips.
        foreach (Queue q in animationQueues)
        {
            for (int i = 0; i < q.animations.Length; i++)
            {
                if (anim[q.animations[i]])
                {
                    if (q.mixingTransforms.Length > 0 && q.sampleFirstFrameOnStop)
                    {
                        anim.Play(q.animations[i]);

                        anim.Sample();
                        anim.Stop();

                    }
                }
            }
                
        }
    }

   public void Stop(){
        if (anim)
        {
            if (anim.clip)
            {
                if (anim[anim.clip.name])
                {
                    // Freezes the default clip by zeroing its speed. Resetting lastFinish below
                    // lets the next Play or PlayQueued start at once.
                    anim[anim.clip.name].speed = 0;
                }
            }
        }
        animQueue.Clear();
        lastFinish = 0;
   }
	
	public void Interrupt()
	{
        // Stops all clips and pending commands but leaves lastFinish, so PlayQueued keeps
        // deferring until the old finish time.
        anim.Stop();
		animQueue.Clear();
	}
	/// <summary>
	/// Sums every clip in the queue, each divided by the global modifier, so a modifier of 2 halves
	/// it. This differs from Play, which covers only the first clip and divides it by speed too.
	/// </summary>
	public float GetLength(string nom)
	{
		if (!anim){
			return 0;	
		}
		// Searches animationQueues directly, so it works before Initialise and also counts groups
		// dropped from lookup; missing clips add nothing.
		foreach(Queue q in animationQueues){
			if(q.name == nom){
				float length = 0;
				for(int i =0; i < q.animations.Length; i++){
					if(anim[q.animations[i]])
					{
	                length += anim[q.animations[i]].length / globalAnimationSpeedModifier;
					}
	            }
	            return length;
	        }
	    }
	    return 0;
	}
}
