/*
 * Lets the runtime animator controller on a serialized Animator be swapped; Awake logs an error
 * when the Animator is not assigned, and the setter then ignores calls instead of throwing.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Objects
{
    public sealed class AnimatorController : SYBEVANBehaviour
    {
        [SerializeField] private Animator _animator;

        protected override void Awake()
        {
            base.Awake();
            if (_animator == null)
            {
                LogError($"{nameof(_animator)} is invalid on GameObject: {name}");
            }
        }

        public void SetAnimationController(RuntimeAnimatorController runtimeAnimatorController)
        {
            if (_animator != null)
            {
                _animator.runtimeAnimatorController = runtimeAnimatorController;
            }
        }
    }
}
