/*
 * Wraps a legacy Animation in the NNPanel show and hide calls: Awake hides it at once, Show
 * enables the object and then plays the show clip, and Hide plays the hide clip and disables the
 * object when it ends.
 */
using UnityEngine;

public class NNStore : NNPanel {
    public Animation anim;
    public AnimationClip show;
    public AnimationClip hide;

    // Use this for initialization
    void Awake () {
        HideNow();
    }

    override public void Hide() {
        ActiveAnimation.Play( anim, hide.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterForward );
    }

    override public void Show() {
        ActiveAnimation.Play( anim, show.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable );
    }
    
    override public void HideNow() {
        // Unlike Hide, this deactivates the animated object right away, with no clip.
        anim.gameObject.SetActive( false );
    }

}
