/*
 * Keeps a legacy Animation advancing on real time while NetworkManager.timeScale is 0. When Update
 * first sees the pause with a clip playing, it picks that clip and restarts it from normalized
 * time 0. On each later frame it adds the real elapsed seconds divided by the clip length,
 * stopping the animation at 1 or when it stops on its own.
 */
using UnityEngine;


//if timeScale is 0, this will manually update animation.
public class AnimateWhilePaused : MonoBehaviour
{

    float nTime;
    float lTime;
    string clip;
    bool tracking = false;
    // Use this for initialization
    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {

        if (tracking)
        {
            if (!animation.isPlaying)
            {
                tracking = false;
            }
            else
            {

                float delta = Time.realtimeSinceStartup - lTime;
                lTime = Time.realtimeSinceStartup;

                // Example: a 2 s clip and 0.5 s of real time add 0.25.
                nTime = nTime + (delta / animation[clip].length);
                if (nTime >= 1)
                {
                    nTime = 1;
                    tracking = false;
                    animation.Stop();
                }
                animation[clip].normalizedTime = nTime;


            }


        }
        else if (NetworkManager.timeScale == 0.0f && animation.isPlaying)
        {
            // If several clips are playing, the last one enumerated is tracked.
            foreach (AnimationState state in animation)
            {
                if (animation.IsPlaying(state.name))
                {
                    clip = state.name;
                }
            }
            tracking = true;
            nTime = 0;
            lTime = Time.realtimeSinceStartup;
        }



    }



}
