/*
 * On Awake, writes _defaultMaterialScaling into the renderer's _MainTex_ST through a property
 * block, setting texture tiling (xy) and offset (zw) for this renderer only.
 */
using UnityEngine;

public class SetGlowShaderRez : MonoBehaviour
{
	[SerializeField]
	private Renderer _renderer;

	[SerializeField]
	private Vector4 _defaultMaterialScaling;

	[SerializeField]
	private Vector4 _metalMaterialScaling;

	private MaterialPropertyBlock _materialPropertyBlock;

	private void Awake()
	{
		int id = Shader.PropertyToID("_MainTex_ST");
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		_renderer.GetPropertyBlock(materialPropertyBlock);
		materialPropertyBlock.SetVector(id, _defaultMaterialScaling);
		_renderer.SetPropertyBlock(materialPropertyBlock);
	}
}
