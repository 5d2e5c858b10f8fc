/*
 * Every frame, in the editor as well as in play, blends local scale and local Euler rotation
 * between their start and end values by lerpValue, so animating lerpValue alone drives both.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AE_ScaleObject : MonoBehaviour
{
    [SerializeField] private Vector3 _startScale = Vector3.one;
    [SerializeField] private Vector3 _endScale = Vector3.one;
    [SerializeField] private Vector3 _startRotation;
    [SerializeField] private Vector3 _endRotation;
    /// <summary>
    /// Vector3.Lerp clamps this to 0..1; at 0.5 a scale from (1,1,1) to (3,3,3) gives (2,2,2).
    /// </summary>
    public float lerpValue = 0;
    Vector3 scale;
    Vector3 rotation;

    void Update()
    {
        scale = Vector3.Lerp(_startScale, _endScale, lerpValue);
        transform.localScale = scale;

        rotation = Vector3.Lerp(_startRotation, _endRotation, lerpValue);
        transform.localEulerAngles = rotation;
    }
}
