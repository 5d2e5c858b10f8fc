/*
 * Scrolls a texture by writing a vector into the _TextureParameters shader property on every
 * frame. The x and y values grow with time, while z and w are passed through unchanged. The value
 * goes through a per-renderer MaterialPropertyBlock, and the component also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TextureScroller : MonoBehaviour
{
    /// <summary>
    /// x and y act as per-second rates, so x = 0.5 at time 4 writes 2. z and w are written as set.
    /// </summary>
    [SerializeField] private Vector4 _textureParameters = new Vector4(0f, 0f, 1f, 1f);
    private MaterialPropertyBlock _propertyBlock;
    private Renderer _renderer;
    
    // Constants
    private static readonly int _textureParamPropertyID = Shader.PropertyToID("_TextureParameters");

    private void Start()
    {
        _propertyBlock = new MaterialPropertyBlock();
        _renderer = GetComponent<Renderer>();

        if (_renderer == null)
        {
            Debug.LogError("No Renderer Is Present On This GameObject");
        }
    }

    private void Update()
    {
        // When Start found no Renderer, every frame returns here.
        if (_renderer == null || _propertyBlock == null)
        {
            return;
        }

        // The current block is read first, so other per-renderer overrides survive the write.
        _renderer.GetPropertyBlock(_propertyBlock);
        _propertyBlock.SetVector(_textureParamPropertyID, new Vector4(_textureParameters.x * Time.time, _textureParameters.y * Time.time, _textureParameters.z, _textureParameters.w));
        _renderer.SetPropertyBlock(_propertyBlock);
    }
}
