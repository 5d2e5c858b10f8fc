/*
 * Shows a timed message overlay that fades out and then hides itself. Display activates the
 * object, sets the text, makes the text, background and drop shadow fully opaque, and works out
 * when fading starts and when the message ends. LateTick then starts the injected float tween from
 * 1 to 0 once the fade time passes, applies the tween value as alpha to all three graphics, and
 * deactivates the object after the end time. Initialize subscribes to the scene loader so any
 * message is hidden when a scene loads, and OnDestroy unsubscribes.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.Scenes;
using Source.Core.Tweens;
using Source.Core.WebServices.Responses;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class BlockingMessage : SYBEVANBehaviour, IInitialize, ILateTickable
    {
        /// <summary>
        /// Seconds a message stays up when no time is given; DisplayServerError always uses it.
        /// </summary>
        private const float DefaultMessageDuration = 1.5f;

        private ITween<float> _warningTween;

        /// <summary>
        /// Seconds of fading at the end of a message; Display sets it to the smaller of one second
        /// and the display time.
        /// </summary>
        private float _fadeOutDuration;
        private float _fadeOutStartTime;
        private float _messageEndTime;

        [SerializeField] private Image _background;
        [SerializeField] private Image _dropShadow;
        [SerializeField] private TMP_Text _text;

        [Inject]
        public ITween<float> WarningTween
        {
            set
            {
                _warningTween = value;
            }
        }

        [Inject]
        private ISceneLoader SceneLoader{ get; set; }

        protected override void Awake()
        {
            base.Awake();

            if (_text == null)
            {
                LogError(string.Format("{0} is not assigned in the inspector!", nameof(_text)));
            }
        }

        public void Initialize()
        {
            if (_warningTween == null)
            {
                LogError(string.Format("{0} is not injected!", nameof(_warningTween)));
            }

            if (SceneLoader != null)
            {
                SceneLoader.SceneLoaded += OnSceneLoaded;
            }
        }

        /// <summary>
        /// Becoming the last sibling makes the overlay draw over its sibling UI elements each time
        /// it is shown.
        /// </summary>
        private void OnEnable()
        {
            Transform.SetAsLastSibling();
        }

        /// <summary>
        /// Stops a running fade so the next Display starts from a stopped tween.
        /// </summary>
        private void OnDisable()
        {
            if (_warningTween != null && _warningTween.State == TweenState.Running)
            {
                _warningTween.Stop();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (SceneLoader != null)
            {
                SceneLoader.SceneLoaded -= OnSceneLoaded;
            }

            _warningTween = null;
        }
        
        /// <summary>
        /// Example: Display at Time.time 10 with 1.5 seconds gives an end time of 11.5, a fade of 1
        /// and a fade start of 10.5. From 10.5 the alpha eases from 1 to 0 with CubicIn, and the
        /// first frame after 11.5 hides the object.
        /// </summary>
        public void LateTick()
        {
            if (gameObject.activeSelf == false)
            {
                return;
            }

            if (Time.time > _messageEndTime)
            {
                gameObject.SetActive(false);
                _warningTween.Stop();
            }
            else if (Time.time > _fadeOutStartTime && _warningTween.State != TweenState.Running)
            {
                _warningTween.Start(1.0f, 0.0f, EasingTypes.CubicIn, _fadeOutDuration);
            }

            if (_warningTween.State == TweenState.Running)
            {
                _warningTween.Update(false);
                SetAlpha(_text, _warningTween.Value);
                SetAlpha(_background, _warningTween.Value);
                SetAlpha(_dropShadow, _warningTween.Value);
            }
        }

        /// <summary>
        /// Color is a struct, so the graphic's colour is copied, its alpha changed and the copy
        /// assigned back.
        /// </summary>
        private void SetAlpha(Graphic graphic, float alpha)
        {
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }

        /// <summary>
        /// With a display time under one second, the fade lasts the whole display. For example, 0.4
        /// seconds gives a fade of 0.4, so the fade start equals the current time and fading begins
        /// on the next LateTick.
        /// </summary>
        public void Display(string message, float displayTime = DefaultMessageDuration)
        {
            gameObject.SetActive(true);
            // A running fade from an earlier message is stopped so the new message is not faded by
            // the old tween.
            if (_warningTween != null && _warningTween.State == TweenState.Running)
            {
                _warningTween.Stop();
            }
            _text.text = message;
            SetAlpha(_text, 1.0f);
            SetAlpha(_background, 1.0f);
            SetAlpha(_dropShadow, 1.0f);
            _fadeOutDuration = Mathf.Min(1.0f, displayTime);
            _messageEndTime = Time.time + displayTime;
            _fadeOutStartTime = _messageEndTime - _fadeOutDuration;
        }
        
        /// <summary>
        /// The server's error message is shown when present. A response with data but no error gets
        /// a generic message, and a null response or one without data is reported as unreachable.
        /// </summary>
        public void DisplayServerError(Response response)
        {
            string message;

            if (response != null && response.Error != null)
            {
                message = response.Error.Message;
            }
            else if (response != null && response.HasData)
            {
                message = "An error occurred";
            }
            else
            {
                message = "Couldn't contact the server!";
            }

            Display(message, DefaultMessageDuration);
        }

        /// <summary>
        /// Any message still showing is hidden when a new scene finishes loading.
        /// </summary>
        private void OnSceneLoaded(string oldScene, string newScene)
        {
            gameObject.SetActive(false);
        }
    }
}
