/*
 * Wraps a serialized Unity Light so that LightController can drive it through ILight while the
 * Unity light itself stays disabled. On enable, the component caches the light's type and
 * intensity. For a point light it also builds a bounding box sized by the range and, during play,
 * zeroes the Unity light's intensity. It then disables the Unity light and registers with
 * LightController, and OnDestroy removes it again. Most property getters return defaults when no
 * Light is assigned. The class also runs in edit mode.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Graphics
{
    [ExecuteInEditMode]
    public class SYBEVANLight : SYBEVANBehaviour, ILight
    {
        /// <summary>
        /// This culling box is built only for point lights in OnEnable. Its size stays fixed, while
        /// its centre is refreshed on every AABB read.
        /// </summary>
        protected Bounds _aabb;
        private LightType _lightType;
        private float _intensity;
        
        [SerializeField] protected Light _light;

        public virtual bool Enable
        {
            get { return base.enabled; }
            set { enabled = value; }
        }

        public Color Color
        {
            get { return (_light != null) ? _light.color : Color.white; }
            set
            {
                if (_light != null)
                {
                    _light.color = value;
                }
            }
        }

        /// <summary>
        /// The flag is only stored here and is not read by this class.
        /// </summary>
        public bool Cached { get; set; }

        /// <summary>
        /// Converting from Vector3 sets w to 0, and the setter drops w when writing the position.
        /// </summary>
        public Vector4 Position
        {
            get { return (_transform != null) ? _transform.position : Vector3.zero; }
            set
            {
                if (_transform != null)
                {
                    _transform.position = value;
                }
            }
        }

        public float Range
        {
            get { return (_light != null) ? _light.range : 0.0f; }
            set
            {
                if (_light != null)
                {
                    _light.range = value;
                }
            }
        }

        public LightType LightType
        {
            // This returns the cached type, not _light.type, and falls back to Spot when no Light
            // is assigned.
            get { return (_light != null) ? _lightType : LightType.Spot; }
            set
            {
                if (_light != null)
                {
                    _lightType = value;
                }
            }
        }

        public float Intensity
        {
            // This returns the cached value, which can differ from _light.intensity once OnEnable
            // has zeroed a point light.
            get { return (_light != null) ? _intensity : 0.0f; }
            set
            {
                if (_light != null)
                {
                    // The setter writes both the cache and the Unity light, so a point light
                    // zeroed in OnEnable gets a non-zero intensity again.
                    _intensity = value;
                    _light.intensity = value;
                }
            }
        }

        public Transform LightTransform
        {
            get { return _transform; }
        }

        public Bounds AABB
        {
            get
            {
                // The centre tracks the transform on each read, so a moving light's box follows
                // it. The box sits at the origin when no Light is assigned.
                _aabb.center = (_light != null) ? _transform.position : Vector3.zero;
                return _aabb;
            }
            set { _aabb = value; }
        }

        protected virtual void OnEnable()
        {
            // Cache the light type
            if (_light != null)
            {
                // While playing, a point light was zeroed below on an earlier enable, so its
                // cached intensity is kept.
                if (!Application.isPlaying || _light.intensity != 0.0f)
                {
                    // For example, a first enable during play caches 2 and zeroes the light. A
                    // later enable then reads 0 and keeps the cached 2.
                    _intensity = _light.intensity;
                }

                // Setup culling bounds for points
                if (_light.type == LightType.Point)
                {
                    // A range of 5 gives a box 10 units on each side, which encloses the light's
                    // full sphere.
                    var diameter = _light.range * 2.0f;
                    _aabb = new Bounds(_transform.position,
                        new Vector3(diameter, diameter, diameter));

                    // Set the intensity to 0 so it doesn't affect the editor light while the game is running.
                    if (Application.isPlaying)
                    {
                        _light.intensity = 0;
                    }
                }

                _light.enabled = false;
                _lightType = _light.type;
            }

            // The light is registered even when no Light is assigned.
            LightController.AddLight(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LightController.RemoveLight(this);
        }
    }
}
