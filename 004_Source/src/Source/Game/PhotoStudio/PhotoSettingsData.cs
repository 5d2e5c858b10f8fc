/*
 * Holds the settings for a photo shot in an asset created from the Data/Photo Settings menu. These
 * cover the subject's placement and scale, the camera's placement and lens values, the size and
 * format of the exported texture, and the render texture's format, size scale, depth and
 * anti-aliasing. Orientations, scale, lens values, export size and render texture format have
 * setters. Export format, anti-aliasing, depth and size scale are read-only.
 */
using UnityEngine;

namespace Source.Game.PhotoStudio
{
    [CreateAssetMenu(menuName = "Data/Photo Settings")]
    public sealed class PhotoSettingsData : ScriptableObject
    {
        [Header("Subject Data")]
        [SerializeField]
        private SYBEVANOrientation  _subjectOrientation;

        [Header("Camera Data")]
        [SerializeField]
        private SYBEVANOrientation  _cameraOrientation;
        [SerializeField]
        private RenderTextureFormat _renderTextureFormat;
        /// <summary>
        /// Although listed under Camera Data, this value is exposed as SubjectScale.
        /// </summary>
        [SerializeField]
        private Vector3             _scale = Vector3.one;
        [SerializeField]
        private float               _fieldOfView = 60.0f;
        [SerializeField]
        private float               _nearClipPlane = 0.3f;
        [SerializeField]
        private float               _farClipPlane = 1000f;
        
        [Header("Export Data")]
        [SerializeField]
        private int                 _exportWidth = 512;
        [SerializeField]
        private int                 _exportHeight = 256;
        /// <summary>
        /// RGBAHalf stores each channel as a 16-bit float.
        /// </summary>
        [SerializeField]
        private TextureFormat       _exportFormat = TextureFormat.RGBAHalf;
        
        [Header("Render Texture Data")]
        [SerializeField, Range(1, 10)]
        private int                 _renderTextureSizeScale = 4;
        [SerializeField]
        private int                 _depth = 16;
        [SerializeField]
        private int                 _antiAliasing = 16;


        public SYBEVANOrientation SubjectOrientation
        {
            get => _subjectOrientation;
            set => _subjectOrientation = value;
        }

        public Vector3 SubjectScale
        {
            get => _scale;
            set => _scale = value;
        }

        public SYBEVANOrientation CameraOrientation
        {
            get => _cameraOrientation;
            set => _cameraOrientation = value;
        }
        
        public float FieldOfView
        {
            get => _fieldOfView;
            set => _fieldOfView = value;
        }

        public float NearClipPlane
        {
            get => _nearClipPlane;
            set => _nearClipPlane = value;
        }

        public float FarClipPlane
        {
            get => _farClipPlane;
            set => _farClipPlane = value;
        }

        public int ExportWidth
        {
            get => _exportWidth;
            set => _exportWidth = value;
        }

        public int ExportHeight
        {
            get => _exportHeight;
            set => _exportHeight = value;
        }

        public TextureFormat ExportFormat => _exportFormat;

        public int AntiAliasing => _antiAliasing;

        public int Depth => _depth;

        public RenderTextureFormat RenderTextureFormat
        {
            get => _renderTextureFormat;
            set => _renderTextureFormat = value;
        }

        public int RenderTextureSizeScale => _renderTextureSizeScale;
    }
}
