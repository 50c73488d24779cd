/*
 * Animator state behaviour whose exit callback is empty; it only holds a questionAnimator
 * reference.
 */
using UnityEngine;

public class SetNextScreen : StateMachineBehaviour
{
    public Animator questionAnimator;

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {}
}
