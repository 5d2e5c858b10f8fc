using UnityEngine;

/// <summary>
/// plays a random adjacent animation with some chance when entering this state.<br />
/// plays the Nth animation when that parameter is set to N
/// </summary>
public class AE_PlayRandomAnimation : StateMachineBehaviour
{
    [SerializeField]
    private string _parameter;
    [SerializeField]
    private int _animCount;
    [SerializeField]
    private float _threshold;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // _threshold is the chance to play a variant: 0 never plays one and 1 or more always does.
        float playAnimChance = UnityEngine.Random.Range(0f, 1f);
        if(playAnimChance <= _threshold)
        {
            // Integer Random.Range excludes the max, so this gives 1.._animCount, leaving 0 for
            // "none".
            int animToSelect = UnityEngine.Random.Range(0, _animCount)+1;//animation 0 will just play nothing.
            animator.SetFloat(_parameter, animToSelect);
        }
        else
        {
            animator.SetFloat(_parameter, 0f);
        }
    }
}
