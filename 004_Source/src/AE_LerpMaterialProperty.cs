/*
 * Every frame, also in the editor, writes a float shader property into the renderer's property
 * block. The value is interpolated between two serialized values by value, clamped to 0..1, so the
 * renderer's shared material itself is not modified.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AE_LerpMaterialProperty : MonoBehaviour
{
	[SerializeField]
	private Renderer _renderer;
	
	[SerializeField]
	private string _materialAttrubute;
	
	[SerializeField]
	private float _startValue = 0f;
	
	[SerializeField]
	private float _endValue = 0f;
	
    public float value = 0f;
    
    private int _matID;
    private MaterialPropertyBlock _materialPropertyBlock;

    void Start()
    {
	    if (_renderer == null)
	    {
		    Debug.LogError("No renderer assigned to AE_LerpMaterialProperty component");
	    }
	    _matID = Shader.PropertyToID(_materialAttrubute);
	    _materialPropertyBlock = new MaterialPropertyBlock();
	   
    }

    void Update()
    {
	    var val = Mathf.Lerp(_startValue, _endValue, value);
	    // The existing block is read first so that other properties already set on the renderer
	    // are kept.
	    _renderer.GetPropertyBlock(_materialPropertyBlock);
	    _materialPropertyBlock.SetFloat(_matID, val);
	    _renderer.SetPropertyBlock(_materialPropertyBlock);
    }
}
