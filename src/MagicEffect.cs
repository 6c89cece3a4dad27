/*
 * Plays an effect animation at a set speed and removes its object once the animation reports its
 * end, optionally pausing while game time is frozen.
 */
using UnityEngine;

public class MagicEffect : MonoBehaviour {

    public float AnimationSpeed = 1f;
    public bool CanFreeze;

    Animator CurrentAnimator;
    
    void Start() {
        CurrentAnimator = GetComponent<Animator>();
        CurrentAnimator.speed = AnimationSpeed;
    }

    void OnAnimationEnd() {
        Destroy(gameObject);
    }

    void Update() {
        // Without CanFreeze, the animator keeps running through frozen time.
        if(CanFreeze)
        {
            if(MainSetup.FrozenTime && CurrentAnimator.enabled) {
                CurrentAnimator.enabled = false;
            } else if(!MainSetup.FrozenTime && !CurrentAnimator.enabled) {
                CurrentAnimator.enabled = true;
            }
        }
    }
}
