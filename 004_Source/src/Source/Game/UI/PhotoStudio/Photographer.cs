using UnityEngine;

using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.Tickers;

/// <summary>
/// Manages the acquisition photos from scripts.
/// USAGE: Create the subject and supply scene object to the Snap() method. The image will be created
///        using that asset.
/// </summary>
namespace Source.Game.UI.PhotoStudio
{
    /// <summary>
    /// Stages a subject under a fixed root, moves the camera to saved settings and renders one
    /// frame into a texture; unless Snap keeps the subject, a staged subject and its settings
    /// last for a single Snap.
    /// </summary>
    public class Photographer : SYBEVANBehaviour, IInitialize
    {
        private const int _defaultPixelsPerUnit = 32;
        private PhotoSettingsData _settings = null;
        private RenderTexture _renderTexture = null;
        private GameObject _subject = null;
        private Texture2D _texture = null;

        [SerializeField]
        private Camera _camera = null;
        [SerializeField]
        private Transform _subjectRootTransform = null;

        [HideInInspector]
        public PhotoSettingsData PhotoSettings { get { return _settings; } }
        public RenderTexture RenderTexture { get { return _renderTexture; } }
        /// <summary>
        /// Each read allocates a new blank texture the size of the current render texture; it holds
        /// no rendered pixels, and it is null between snaps because Snap clears the render texture.
        /// </summary>
        public Texture2D Texture2D
        {
            get
            {
                if (_renderTexture != null)
                {
                    return new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
                }

                return null;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Logs missing serialized references and leaves the camera disabled so it renders only
        /// while Snap drives it.
        /// </summary>
        public virtual void Initialize()
        {
            if (_subjectRootTransform == null)
            {
                LogError("Injection Failed -- Subject Trasnsform is Null");
            }

            if (_camera != null)
            {
                ActivateCamera(false);
            }
            else
            {
                LogError("Injection Failed -- Camera is null");
            }
            _renderTexture = null;
        }

        /// <summary>
        /// Returns the shared texture, reused across calls of the same size and freed by CleanUp or
        /// by a Snap of another size; a later Snap overwrites it, so copy the result before snapping
        /// again. pixelsPerUnit is accepted but
        /// not used here.
        /// </summary>
        public Texture2D Snap(GameObject subject, PhotoSettingsData settings, bool destroySubject = true, int pixelsPerUnit = _defaultPixelsPerUnit)
        {
            StageAsset(subject, settings);

            // StageAsset leaves the render texture null when settings or subject are null, which
            // makes the whole snap return null.
            if (_renderTexture == null)
            {
                return null;
            }

            ActivateCamera(true);
            LinkTexture(true);                                          //Set the active render for the camera to the render texture created in the staging phase

            // ReadPixels copies from whatever render texture is active, so this must be set before
            // the read.
            RenderTexture.active = _renderTexture;
            _camera.Render();

            //Render the active texture to the target texture
            int width = _renderTexture.width;
            int height = _renderTexture.height;
            // The texture is created on the first snap and recreated when the size changes.
            if (_texture == null || _texture.width != width || _texture.height != height)
            {
                if (_texture != null)
                {
                    Destroy(_texture);
                }
                _texture = new Texture2D(width, height, TextureFormat.RGBAHalf, false);
            }
            _texture.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            _texture.Apply();
            // Restoring the active target and unlinking the camera keep later rendering from
            // drawing into a destroyed texture.
            RenderTexture.active = null;

            LinkTexture(false); //Remove the render target
            ActivateCamera(false);
            DestroyImmediate(_renderTexture);
            _renderTexture = null;

            // Pass false to keep the subject, for example to adjust it and call
            // UpdatePhotoSettingsData; it stays parented under the subject root.
            if (destroySubject)
            {
                DestroyImmediate(_subject);
                _settings = null;
                _subject = null;
            }

            _renderTexture = null;

            return _texture;
        }

        /// <summary>
        /// Frees the shared snap texture; textures, PNG bytes or sprites already handed out from it
        /// depend on it.
        /// </summary>
        public void CleanUp()
        {
            Destroy(_texture);
            _texture = null;
        }

        public byte[] SnapPNG(GameObject subject, PhotoSettingsData settings, bool destroySubject = true, int pixelsPerUnit = _defaultPixelsPerUnit)
        {
            var texture = Snap(subject, settings, destroySubject, pixelsPerUnit);
            if (texture == null)
            {
                return null;
            }
            return texture.EncodeToPNG();
        }

        public Sprite SnapSprite(GameObject subject, PhotoSettingsData settings, bool destroySubject = true, int pixelsPerUnit = _defaultPixelsPerUnit)
        {
            var texture = Snap(subject, settings, destroySubject, pixelsPerUnit);
            if (texture == null)
            {
                return null;
            }
            // The pivot is the bottom-left corner and the default of 100 pixels per unit applies,
            // not pixelsPerUnit.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        }

        /// <summary>
        /// Clears previous subjects, reparents the new one, applies settings and creates a render
        /// texture at four times the configured size, for example 100x100 gives 400x400.
        /// </summary>
        public void StageAsset(GameObject subject, PhotoSettingsData settings)
        {
            _settings = settings;

            if (_settings == null)
            {
                LogError("Photo Settings are null for this Photographable!");
                return;
            }

            if (subject == null)
            {
                LogError("No subject provided!");
                return;
            }

            // Clear all children of the subject root transform.
            for (int i = 0; i < _subjectRootTransform.childCount; i++)
            {
                Destroy(_subjectRootTransform.GetChild(i).gameObject);
            }

            _subject = subject;
            // Passing false keeps local values; the world position, rotation and scale are
            // overwritten next from the settings anyway.
            _subject.transform.SetParent(_subjectRootTransform, false);
            var transforms = _subjectRootTransform.GetComponentsInChildren<Transform>();
            // Every transform under the root, including leftovers awaiting destruction, is moved
            // to layer 29, presumably the one the studio camera draws.
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i].gameObject.layer = 29;
            }

            // Position the object based on offset.
            var subjectTransform = _subject.transform;
            // Position and rotation are world-space, while scale is local to the root.
            subjectTransform.position = _settings.SubjectOrientation.Position;
            subjectTransform.rotation = _settings.SubjectOrientation.Rotation;
            subjectTransform.localScale = _settings.Scale;

            // Position the camera.
            var cameraTransform = _camera.transform;
            cameraTransform.position = _settings.CameraOrientation.Position;
            cameraTransform.rotation = _settings.CameraOrientation.Rotation;
            _camera.fieldOfView = _settings.FieldOfView;
            _camera.nearClipPlane = _settings.NearClipPlane;
            _camera.farClipPlane = _settings.FarClipPlane;

            _renderTexture = new RenderTexture(_settings.Width * 4, _settings.Height * 4, _settings.Depth, _settings.Format, RenderTextureReadWrite.Default);
            // Sixteen samples per pixel; the request is limited by what the device supports.
            _renderTexture.antiAliasing = 16;
        }

        /// <summary>
        /// A clear background leaves transparent pixels around the subject in formats that keep
        /// alpha.
        /// </summary>
        public void ActivateCamera(bool isActive)
        {
            _camera.enabled = isActive;
            _camera.backgroundColor = Color.clear;
        }

        public void LinkTexture(bool isLinked)
        {
            if (isLinked)
            {
                _camera.targetTexture = _renderTexture;
            }
            else
            {
                _camera.targetTexture = null;
            }
        }

        /// <summary>
        /// Writes the subject and camera placement back into the settings asset, so a tweaked scene
        /// can be saved; it needs a staged subject, so call it after Snap with destroySubject false
        /// or after StageAsset.
        /// </summary>
        public PhotoSettingsData UpdatePhotoSettingsData()
        {
            if (_subject == null)
            {
                LogError("No Photographable set up!");
                return null;
            }

            if (_settings == null)
            {
                LogError("PhotoSettingsData not set!");
                return null;
            }

            var subjectTransform = _subject.transform;
            _settings.SubjectOrientation = new SYBEVANOrientation
            {
                Position = subjectTransform.position,
                Rotation = subjectTransform.rotation,
            };
            _settings.Scale = subjectTransform.localScale;

            var cameraTransform = _camera.transform;
            _settings.CameraOrientation = new SYBEVANOrientation
            {
                Position = cameraTransform.position,
                Rotation = cameraTransform.rotation,
            };
            _settings.FieldOfView = _camera.fieldOfView;
            _settings.NearClipPlane = _camera.nearClipPlane;
            _settings.FarClipPlane = _camera.farClipPlane;

            return _settings;
        }
    }
}
