/*
 * Spins its transform by _axis degrees per second on local Euler angles, from a fixed or random
 * start orientation, and can bob up and down along local Y.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    [SerializeField] private Vector3 _axis;
    [SerializeField] private Vector3 _startRotation;
    [SerializeField][Header("If Set Start Rotation is checked, random start axes are ignored")] private bool _setStartRotation;
    [SerializeField] private bool _xRandStart;
    [SerializeField] private bool _yRandStart;
    [SerializeField] private bool _zRandStart;
    [SerializeField] private bool _randPosStart;
    [SerializeField] private float _bobbingSpeed;
    [SerializeField] private float _bobbingAmplitude = 0.2f;

    private Vector3 _rot;
    private float _yPositionOffset;

    private void OnEnable()
    {
        // Random start axes apply only when no fixed start rotation is set; unchecked axes keep
        // their serialized values.
        if (!_setStartRotation)
        {
            if (_xRandStart)
            {
                _startRotation.x = Random.Range(0, 360);
            }

            if (_yRandStart)
            {
                _startRotation.y = Random.Range(0, 360);
            }

            if (_zRandStart)
            {
                _startRotation.z = Random.Range(0, 360);
            }
        }

        _rot = _startRotation;

        // A fixed start rotation is shown at once; otherwise the first Update applies _rot.
        if (_setStartRotation)
        {
            transform.localRotation = Quaternion.Euler(_startRotation);
        }

        if (_randPosStart)
        {
            // A random whole-number phase from 0 to 9 radians, so several spinners do not bob in
            // step.
            _yPositionOffset = Random.Range(0, 10);
        }
    }

    private void Update()
    {
        _rot += _axis * Time.deltaTime;
        transform.localRotation = Quaternion.Euler(_rot);


        if (_bobbingSpeed > 0)
        {
            _yPositionOffset += Time.deltaTime * _bobbingSpeed;
            float newHeight = Mathf.Sin(_yPositionOffset) * _bobbingAmplitude;
            // Replaces the whole local position, so x and z go to 0; with amplitude 0.2 the height
            // swings between -0.2 and 0.2.
            transform.localPosition = new Vector3(0, newHeight, 0);
        }
    }

    /// <summary>
    /// Restores the fixed start rotation, or the identity, so the next enable begins from a known
    /// pose.
    /// </summary>
    private void OnDisable()
    {
        if (_setStartRotation)
        {
            transform.localRotation = Quaternion.Euler(_startRotation);
        }
        else
        {
            transform.localRotation = Quaternion.identity;
        }
    }
}
