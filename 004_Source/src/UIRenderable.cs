/*
 * Gives a UI element its RectTransform as Bounds plus an inspector-set collision rect, and applies
 * a ValidRenderArea stencil configuration to the materials of its active child renderers.
 * Materials are gathered on the first SetStencilInfo and reused; CleanUpRenderable destroys them,
 * after which the next SetStencilInfo gathers new ones.
 */
using Source.Game.Graphics;
using Source.Game.UI;
using UnityEngine;
using UnityEngine.UI;
using static ValidRenderArea;

public class UIRenderable : MonoBehaviour
{
    public RectTransform Bounds
    {
        get; 
        private set;
    }

    public RectTransform CollisionRect
    {
        get => _collisionRect;
    }
        
    [SerializeField]
    private RectTransform _collisionRect;
    private Material[] _objectMaterials;
    
    private void Awake()
    {
        Bounds = GetComponent<RectTransform>();
    }

    public void SetStencilInfo(ValidRenderArea.StencilInfo stencilInfo)
    {
        // An empty array also triggers a gather, so a renderable with no renderers searches its
        // children again on every call.
        if (_objectMaterials == null || _objectMaterials.Length == 0)
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            _objectMaterials = new Material[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                // Renderer.material yields per-renderer instances, which is why CleanUpRenderable
                // destroys them.
                _objectMaterials[i] = renderers[i].material;
            }
        }
        
        for (int i = 0, length = _objectMaterials.Length; i < length; i++)
        {
            Material material = _objectMaterials[i];
            // All five stencil values are written as integers on every gathered material.
            material.SetInt(ShaderStencilPropertyIDs.StencilCompID,stencilInfo.CompareFunction);
            material.SetInt(ShaderStencilPropertyIDs.StencilOpID, (int)stencilInfo.StencilOperation);
            material.SetInt(ShaderStencilPropertyIDs.StencilReferenceValueID, stencilInfo.ReferenceValue);
            material.SetInt(ShaderStencilPropertyIDs.StencilReadMask, stencilInfo.ReadMask);
            material.SetInt(ShaderStencilPropertyIDs.StencilWriteMask, (int)stencilInfo.WriteMask);
        }
    }

    public void CleanUpRenderable()
    {
        if (_objectMaterials == null)
            return;
        
        for (int i = _objectMaterials.Length, m = 0; m < i; m++)
        {
            Material mat = _objectMaterials[m];
            Destroy(mat);
        }

        // Nulling the array makes the next SetStencilInfo gather fresh materials instead of
        // touching destroyed ones.
        _objectMaterials = null;
    }
}
