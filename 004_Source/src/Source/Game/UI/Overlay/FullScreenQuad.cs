/*
 * Builds a flat quad mesh sized to exactly fill the camera's view at the distance of a serialized
 * world position. The quad uses a given material on the "New3DUI" layer. The mesh is created when
 * the component wakes in play mode, or whenever BuildQuad is called. Any earlier quad is destroyed
 * and rebuilt each time, and the quad is torn down with the component.
 */
#region

using SYBEVAN;
using UnityEngine;

#endregion

namespace Source.Game.UI.Overlay
{
    [ExecuteInEditMode]
    public class FullScreenQuad : SYBEVANBehaviour
    {
        #region Editor Fields

        [SerializeField]
        private Vector3 _startingPosition;

        [SerializeField]
        private Material _stencilMat;

        [SerializeField]
        private Camera _camera;

        #endregion

        #region Fields

        /// <summary>
        /// Distance from the camera to _startingPosition, recomputed on each build and used to size
        /// the frustum slice.
        /// </summary>
        private float _currentPlaneDistance;
        private GameObject _quadObject;
        /// <summary>
        /// Makes Update rebuild the quad once. It is only set in play-mode Awake, and BuildQuad
        /// always clears it.
        /// </summary>
        private bool _dirty;

        #endregion

        #region Events

        /// <summary>
        /// In edit mode nothing is built here, so the quad appears in the editor only when
        /// BuildQuad is called directly.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (Application.isPlaying)
            {
                _dirty = true;
                BuildQuad();
            }
        }

        /// <summary>
        /// DestroyImmediate is used outside play mode because deferred Destroy is not allowed
        /// there.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_quadObject != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(_quadObject);
                }
                else
                {
                    DestroyImmediate(_quadObject);
                }
            }
        }

        private void Update()
        {
            if (_dirty)
            {
                BuildQuad();
            }
        }

        #endregion

        #region Setup

        /// <summary>
        /// Requires _camera to be assigned. If _startingPosition sits exactly at the camera, the
        /// distance is 0, nothing is rebuilt, and the previous quad stays.
        /// </summary>
        public void BuildQuad()
        {
            _currentPlaneDistance = (_startingPosition - _camera.transform.position).magnitude;

            if (_currentPlaneDistance > 0)
            {
                if (_quadObject != null)
                {
                    if (Application.isPlaying)
                    {
                        Destroy(_quadObject);
                    }
                    else
                    {
                        DestroyImmediate(_quadObject);
                    }
                }

                // Example: distance 10 and a 60° field of view give height 2 × 10 × tan 30° ≈
                // 11.55. At a 16:9 aspect the width is ≈ 20.53.
                var frustumHeight = 2.0f * _currentPlaneDistance * Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                var frustumWidth = frustumHeight * _camera.aspect;

                _quadObject = new GameObject("FullScreenQuad");
                _quadObject.layer = LayerMask.NameToLayer("New3DUI");
                // Vertices lie at z = 0 around this point, and the new object keeps its default
                // rotation, so the quad sits in the world XY plane.
                _quadObject.transform.position = _startingPosition;

                MeshRenderer meshRenderer = _quadObject.AddComponent<MeshRenderer>();
                meshRenderer.material = _stencilMat;

                MeshFilter meshFilter = _quadObject.AddComponent<MeshFilter>();
                var quad = new Mesh();

                Vector3[] vertices = new Vector3[4];
                var halfWidth = frustumWidth / 2.0f;
                var halfHeight = frustumHeight / 2.0f;
                var width = halfWidth;
                var height = halfHeight;
                // Corners run bottom-left, top-left, top-right, bottom-right, matching the UV
                // order below so the texture spans 0 to 1 across the quad.
                vertices[0] = new Vector3(-width, -height, 0);
                vertices[1] = new Vector3(-width, height, 0);
                vertices[2] = new Vector3(width, height, 0);
                vertices[3] = new Vector3(width, -height, 0);

                Vector2[] uv = new Vector2[4];
                uv[0] = new Vector2(0, 0);
                uv[1] = new Vector2(0, 1);
                uv[2] = new Vector2(1, 1);
                uv[3] = new Vector2(1, 0);

                // Two triangles share the 0–2 diagonal. Their winding is clockwise when seen from
                // the -z side, which Unity treats as the front face.
                int[] triangles = new int[] { 0, 1, 2, 2, 3, 0 };

                quad.vertices = vertices;
                quad.uv = uv;
                quad.triangles = triangles;

                meshFilter.mesh = quad;
            }

            _dirty = false;
        }

        #endregion

        #region Toggles

        public void ToggleQuad(bool enableQuad)
        {
        }

        #endregion
    }
}
