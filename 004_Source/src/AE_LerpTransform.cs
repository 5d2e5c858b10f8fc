/*
 * Every frame, also in edit mode, moves the target's local position along the line from _startPos
 * to _endPos by value, clamped to 0..1.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AE_LerpTransform : MonoBehaviour
{
	[SerializeField]
    private Transform _transform;
	
	[SerializeField]
    private Vector3 _startPos;
	
	[SerializeField]
    private Vector3 _endPos;
    
    public float value = 0f;

    public void Start()
    {
	    if (_transform == null)
	    {
		    Debug.LogError("Transform not set in AE_LerpTransform component");
	    }
    }

    void Update()
    {
	    _transform.localPosition = Vector3.Lerp(_startPos, _endPos, value);
    }
}
