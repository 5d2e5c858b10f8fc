/*
 * Serializable asset holding the settings for one photo: how the subject is placed and scaled,
 * where the camera sits and its lens values, and the size, depth and format of the image.
 * Photographer.StageAsset reads every one of these fields to set up a shot.
 * Photographer.UpdatePhotoSettingsData writes the subject and camera fields back from the live
 * scene and leaves the image fields unchanged.
 */
using UnityEngine;
namespace Source.Game.UI.PhotoStudio
{
    /// <summary>
    /// Lets the asset be created from the Unity create menu under Data/Photo Settings.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Photo Settings")]
    public sealed class PhotoSettingsData : ScriptableObject
    {
        /// <summary>
        /// The orientation is applied to the subject as world position and rotation, while Scale is
        /// applied as its local scale.
        /// </summary>
        [Header("Subject Data")]
        [SerializeField]
        private SYBEVANOrientation _subjectOrientation = new SYBEVANOrientation();
        [SerializeField]
        private Vector3 _scale = Vector3.one;

        /// <summary>
        /// These values are copied straight onto the photo camera; the camera orientation is also
        /// applied in world space.
        /// </summary>
        [Header("Camera Data")]
        [SerializeField]
        private SYBEVANOrientation _cameraOrientation = new SYBEVANOrientation();
        [SerializeField]
        private float _fieldOfView = 60.0f;
        [SerializeField]
        private float _nearClipPlane = 0.3f;
        [SerializeField]
        private float _farClipPlane = 1000.0f;
        /// <summary>
        /// Format of the render target only; the texture read back from it is created in the
        /// photographer's own format.
        /// </summary>
        [SerializeField]
        private RenderTextureFormat _format = RenderTextureFormat.ARGB32;

        /// <summary>
        /// Width and Height are multiplied by four for the render target, so the defaults of 100 by
        /// 100 render and return a 400 by 400 texture.
        /// </summary>
        [Header("Image Data")]
        [SerializeField]
        private int _width = 100;
        [SerializeField]
        private int _height = 100;
        /// <summary>
        /// Passed as the depth-buffer bit count of the render texture.
        /// </summary>
        [SerializeField]
        private int _depth = 16;

        // Subject Properties
        public SYBEVANOrientation SubjectOrientation
        {
            get
            {
                return _subjectOrientation;
            }
            set
            {
                _subjectOrientation = value;
            }
        }
        /// <summary>
        /// Setting any property here only stores the value; a subject that is already staged
        /// changes only when it is staged again.
        /// </summary>
        public Vector3 Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
            }
        }

        // Camera Properties
        public SYBEVANOrientation CameraOrientation
        {
            get
            {
                return _cameraOrientation;
            }
            set
            {
                _cameraOrientation = value;
            }
        }
        public float FieldOfView
        {
            get
            {
                return _fieldOfView;
            }
            set
            {
                _fieldOfView = value;
            }
        }
        public float NearClipPlane
        {
            get
            {
                return _nearClipPlane;
            }
            set
            {
                _nearClipPlane = value;
            }
        }
        public float FarClipPlane
        {
            get
            {
                return _farClipPlane;
            }
            set
            {
                _farClipPlane = value;
            }
        }

        // Image Properties
        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }
        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }
        public int Depth
        {
            get
            {
                return _depth;
            }
            set
            {
                _depth = value;
            }
        }
        public RenderTextureFormat Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
            }
        }
    }
}
