/*
 * Base for pooled objects drawn as one textured quad cut from an atlas. Awake allocates reusable
 * vertex and UV arrays and a property block and caches the MeshFilter's mesh. CreateCustomSprite
 * rewrites the quad's corners and UVs, points the renderer at the atlas and then calls the
 * subclass Initialize. DespawnRoutine is a coroutine that shrinks the object to nothing and wraps
 * that in the OnDespawnBegin and OnDespawnEnd hooks.
 */
using System.Collections;
using SYBEVAN.DependencyInjection;
using Source.Core.Tweens;
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;


namespace Source.Game.Objects
{
    public abstract class CustomSprite : MonoPoolable
    {
        private ITween<Vector2> _scaleTweener;
        protected float _extentX;
        protected float _extentY;
        private MaterialPropertyBlock _propertyBlock;
        private Vector3[] _vertices;
        private Vector2[] _uvs;
        private Mesh _mesh;

        [SerializeField] protected MeshRenderer _meshRenderer;
        [SerializeField] protected MeshFilter _meshFilter;

        private int _mainTextureID;

        protected abstract void Initialize();

        protected abstract void OnDespawnEnd();
        protected abstract void OnDespawnBegin();

        [Inject]
        public ITween<Vector2> ScaleTweener
        {
            get => _scaleTweener;
            set => _scaleTweener = value;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _scaleTweener = null;
            _vertices = null;
            _uvs = null;
        }

        protected override void Awake()
        {
            base.Awake();

            // ReferenceEquals tests only for a true null reference; the buffers are created once
            // here and reused by every CreateCustomSprite call.
            if (object.ReferenceEquals(_vertices, null))
            {
                _vertices = new Vector3[4];
            }

            if (object.ReferenceEquals(_uvs, null))
            {
                _uvs = new Vector2[4];
            }

            if (object.ReferenceEquals(_propertyBlock, null))
            {
                _propertyBlock = new MaterialPropertyBlock();
            }

            _mainTextureID = Shader.PropertyToID("_MainTex");

            if (!object.ReferenceEquals(_meshFilter, null))
            {
                _mesh = _meshFilter.mesh;
            }
        }

        public void CreateCustomSprite(float width, float height, float u, float v, float u2, float v2,
            Texture atlas)
        {
            // All four references must be present; otherwise the call does nothing, and neither
            // the renderer nor Initialize is touched.
            if (object.ReferenceEquals(_meshRenderer, null) == false
                && object.ReferenceEquals(_meshFilter, null) == false
                && object.ReferenceEquals(_vertices, null) == false
                && object.ReferenceEquals(_uvs, null) == false)
            {
                _meshRenderer.enabled = true;

                // Extents are half the size in pixels at 64 pixels per unit, so a 64 by 32 sprite
                // gives extents 0.5 and 0.25, which is a quad 1 by 0.5 units.
                _extentX = width * 0.5f * 0.015625f; // 1/64th
                _extentY = height * 0.5f * 0.015625f; // 1/64th

                // Corner order is bottom-left, top-right, bottom-right, top-left, and the UVs
                // below follow the same order; only positions and UVs are written, so the mesh
                // must already hold triangles over these four indices.
                _vertices[0].x = -_extentX;
                _vertices[0].y = -_extentY;

                _vertices[1].x = _extentX;
                _vertices[1].y = _extentY;

                _vertices[2].x = _extentX;
                _vertices[2].y = -_extentY;

                _vertices[3].x = -_extentX;
                _vertices[3].y = _extentY;

                _uvs[0].x = u;
                _uvs[0].y = v;

                _uvs[1].x = u2;
                _uvs[1].y = v2;

                _uvs[2].x = u2;
                _uvs[2].y = v;

                _uvs[3].x = u;
                _uvs[3].y = v2;

                _mesh.vertices = _vertices;
                _mesh.uv = _uvs;

                // The atlas goes through a MaterialPropertyBlock, so each sprite can use its own
                // texture without changing the shared material.
                _propertyBlock.SetTexture(_mainTextureID, atlas);
                _meshRenderer.SetPropertyBlock(_propertyBlock);

                Initialize();
            }
        }
        
        /// <summary>
        /// Without an injected ScaleTweener the routine ends at once and neither hook runs.
        /// Otherwise it tweens scale from one to zero with cubic ease-in over 0.75, copying each
        /// value to localScale before Update, then hides the renderer and restores the scale before
        /// OnDespawnEnd.
        /// </summary>
        protected IEnumerator DespawnRoutine()
        {
            if (_scaleTweener != null)
            {
                OnDespawnBegin();
                _scaleTweener.Start(Vector2.one, Vector2.zero, EasingTypes.CubicIn, 0.75f);

                while (_scaleTweener.State == TweenState.Active)
                {
                    if (transform != null)
                    {
                        transform.localScale = _scaleTweener.Value;
                    }

                    _scaleTweener.Update(false);
                    yield return null;
                }

                if (_meshRenderer != null)
                {
                    _meshRenderer.enabled = false;
                }

                if (transform != null)
                {
                    transform.localScale = Vector2.one;
                }
                OnDespawnEnd();
            }
        }
    }
}
