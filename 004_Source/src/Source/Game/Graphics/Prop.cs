using SYBEVAN;
using UnityEngine;

namespace Source.Game.Graphics
{
    /// <summary>
    /// A static scene mesh that the prop renderer draws itself, once a frame, for the scene camera.
    /// </summary>
    public class Prop : SYBEVANBehaviour
    {
        [SerializeField] private Mesh _mesh;
        [SerializeField] private Material _material;

        public void RenderProp(Camera camera)
        {
            if (_mesh != null && _material != null)
            {
                UnityEngine.Graphics.DrawMesh(_mesh, _transform.localToWorldMatrix, _material, gameObject.layer, camera);
            }
        }
    }
}
