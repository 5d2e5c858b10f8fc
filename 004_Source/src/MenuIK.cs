/*
 * Drives left-hand IK toward an end effector that can be assigned at runtime, with a left-elbow
 * hint, and blends it out over _blendTime when the effector goes away. While an effector exists,
 * each IK pass copies its pose at full weight and records that IK was applied. Once the effector
 * is cleared, the last stored pose is kept while the weights ramp from 1 to 0. When _ikActive is
 * off, the hand and look-at weights are set to zero at once.
 */
using UnityEngine;

public class MenuIK : MonoBehaviour
{
    [SerializeField] Animator _animator;
    [SerializeField] Transform _poleVector;
    [SerializeField] float _blendTime = 0.25f;
    [SerializeField] bool _ikActive;
    public Transform EndEffector { get; set; }
    Transform _oldEffector;
    Vector3 _position;
    Quaternion _rotation;
    Vector3 _PVPosition;
    float _changeTime;
    bool _blending;
    float _blendStartTime;
    /// <summary>
    /// Lets a blend-out start only after IK was actually applied, not on every frame that has no
    /// effector.
    /// </summary>
    bool hadIK;

    void OnAnimatorIK(int layerIndex)
    {
        if (_ikActive && _animator)
        {
            // The Unity null check also treats a destroyed effector that is still assigned as
            // cleared, so the IK blends out.
            if (EndEffector != null)
            {
                _position      = EndEffector.position;
                _rotation      = EndEffector.rotation;
                // Stored each frame so the blend-out can keep aiming at the last pose after the
                // effector is gone.
                _PVPosition    = _poleVector.position;

                _animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
                _animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);

                _animator.SetIKPosition(AvatarIKGoal.LeftHand, _position);
                _animator.SetIKRotation(AvatarIKGoal.LeftHand, _rotation);
                _animator.SetIKHintPosition(AvatarIKHint.LeftElbow, _PVPosition);
                _animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, 1);

                hadIK = true;

                // An effector that arrives mid-blend cancels the blend and snaps straight back to
                // full weight.
                _blending = false;
            }
            else
            {
                // The blend starts only on the first frame after the effector is lost; clearing
                // hadIK stops it from restarting.
                if (!_blending && hadIK)
                {
                    _blending = true;
                    _blendStartTime = Time.time;
                    hadIK = false;
                }

                if (_blending)
                {   
                    // Blend progress: with _blendTime 0.25, 0.1 s in gives 0.4, so the weights are
                    // 0.6.
                    float blendAlpha = (Time.time - _blendStartTime) / _blendTime;
                    // Clamped to 1 and the blend ended, so this last frame writes weights of
                    // exactly 0.
                    if(blendAlpha >= 1)
                    {
                        _blending = false;
                        blendAlpha = 1;
                    }

                    _animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1-blendAlpha);
                    _animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1-blendAlpha);

                    _animator.SetIKPosition(AvatarIKGoal.LeftHand, _position);
                    _animator.SetIKRotation(AvatarIKGoal.LeftHand, _rotation);
                    _animator.SetIKHintPosition(AvatarIKHint.LeftElbow, _PVPosition);
                    _animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, 1 - blendAlpha);
                }
            }


        }
        else
        {
            // With IK turned off, the weights are zeroed immediately instead of blended.
            _animator.SetLookAtWeight(0);
            _animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
            _animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);
        }
    }
}
