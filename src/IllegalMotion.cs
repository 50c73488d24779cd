using UnityEngine;

/// <summary>
/// Stores start and end positions and a duration for an animator state; the per-frame update does
/// nothing with them.
/// </summary>
public class IllegalMotion : StateMachineBehaviour
{
    public Vector3 initialPosition; 
    public Vector3 finalPosition; 
    public float transitionTime; 

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
    }

}
