/*
 * Controls a bounce animation on a gold meter: Awake disables the Animator, PlayAnimation enables
 * it and fires the Bounce trigger, and StopAnimation disables it again.
 */
using UnityEngine;

public class GoldMeterView : MonoBehaviour
{
    [SerializeField]
    Animator _animator;

    private void Awake()
    {
        _animator.enabled = false;
    }

    public void PlayAnimation()
    {
        _animator.enabled = true;

        if (_animator != null)
        {
            _animator.SetTrigger("Bounce");
        }
    }
    
    public void StopAnimation()
    {
        _animator.enabled = false;
    }
}
