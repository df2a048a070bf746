/*
 * Coroutine that restarts an animator state and waits until it ends or the animator leaves it.
 */
using System.Collections;
using UnityEngine;

namespace AlreNor.Tools.Extensions {
    public static class AnimatorUtils {
        public static IEnumerator PlayAndWaitAnimationEnd(this Animator animator, string stateName, int layerIndex = 0) {
            animator.Play(stateName, layerIndex, 0f);
            // One frame is skipped so that Play has taken effect; checked at once, the previous
            // state would fail IsName and end the wait immediately.
            yield return null;
            yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(layerIndex).normalizedTime >= 1.0f
                                             || !animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(stateName));
        }
    }
}
