using System;
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    /// <summary>
    /// <para>
    /// This image carousel UI element is typically used to display a series of icons that reflect
    /// the highlighted category on a menu, such as the category you're shopping for in-game.
    /// Each image reflects a tab and contains an animation.
    /// </para>
    /// </summary>
    public sealed class ImageCarousel : SYBEVANBehaviour
    {
        /// <summary>
        /// Hash the animator parameter once, so SetBool does not look up the string on every call.
        /// </summary>
        private static readonly int ActiveParam = Animator.StringToHash("Active");

        private Action<int> _changedCallback;
        private Action _focusedCallback;

        [SerializeField]
        private Image _imagePrefab;

        [SerializeField]
        private Transform _content;

        [SerializeField]
        private ScrollCarousel _scrollSnap;

        [SerializeField]
        private Animator _animator;

        protected override void Awake()
        {
            base.Awake();

            // Subscribe here in Awake so the events are already hooked up before Init fills the
            // carousel.
            if (_scrollSnap != null)
            {
                _scrollSnap.IndexChanged += OnScreenChanged;
                _scrollSnap.Focused += OnFocused;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_scrollSnap != null)
            {
                _scrollSnap.IndexChanged -= OnScreenChanged;
                _scrollSnap.Focused -= OnFocused;
            }
        }

        /// <summary>
        /// Creates images of the given sprites.
        /// </summary>
        /// <param name="sprites">
        /// <para>Sprites to load.</para>
        /// </param>
        /// <param name="changedCallback">
        /// <para>A delegate that is raised when the viewed screen has changed.</para>
        /// </param>
        /// <param name="focusedCallback">
        /// <para>A delegate that is raised when the screens get focused.</para>
        /// </param>
        public void Init(Sprite[] sprites, Action<int> changedCallback, Action focusedCallback = null)
        {
            // Without a carousel or a prefab, Init does nothing at all, and the callbacks are not
            // stored either.
            if (_scrollSnap == null || _imagePrefab == null)
            {
                return;
            }

            _changedCallback = changedCallback;
            _focusedCallback = focusedCallback;

            // Each call adds new images alongside the ones already there. Calling Init twice
            // doubles the content.
            for (int i = 0; i < sprites.Length; i++)
            {
                Image image = Instantiate(_imagePrefab, _content);
                image.sprite = sprites[i];
            }

            // The carousel must be refreshed after the images are added, so it counts the new
            // children.
            _scrollSnap.RefreshContent();
        }

        /// <summary>
        /// Creates images of the given colors.
        /// </summary>
        /// <param name="colors">
        /// <para>Colors to load.</para>
        /// </param>
        /// <param name="changedCallback">
        /// <para>A delegate that is raised when the viewed screen has changed.</para>
        /// </param>
        /// <param name="focusedCallback">
        /// <para>A delegate that is raised when the screens get focused.</para>
        /// </param>
        public void Init(Color[] colors, Action<int> changedCallback, Action focusedCallback = null)
        {
            if (_scrollSnap == null || _imagePrefab == null)
            {
                return;
            }

            _changedCallback = changedCallback;
            _focusedCallback = focusedCallback;

            // One image per colour, tinted from the prefab's own sprite.
            for (int i = 0; i < colors.Length; i++)
            {
                Image image = Instantiate(_imagePrefab, _content);
                image.color = colors[i];
            }

            _scrollSnap.RefreshContent();
        }

        /// <summary>
        /// The index is passed to the carousel as given, with no range check here.
        /// </summary>
        public void SetIndex(int index)
        {
            if (_scrollSnap != null)
            {
                _scrollSnap.SnapTo(index);
            }
        }

        /// <summary>
        /// Enables the focused animation on the display.
        /// </summary>
        public void SetHighlighted(bool focused)
        {
            if (_animator != null)
            {
                _animator.SetBool(ActiveParam, focused);
            }
        }

        private void OnScreenChanged(int index)
        {
            // A null callback is allowed, since events can fire before Init or without any
            // listener.
            if (_changedCallback == null)
            {
                return;
            }

            _changedCallback(index);
        }

        private void OnFocused()
        {
            if (_focusedCallback == null)
            {
                return;
            }

            _focusedCallback();
        }
    }
}
