/*
 * Shows and hides a set of health images, either instantly or through a fade coroutine. Only one
 * fade runs at a time: Show, Hide, Reset and destruction each stop the tracked routine first. An
 * instant hide disables the images. An instant show enables them and makes them opaque white,
 * while a fade enables them and changes only their alpha.
 */
using SYBEVAN;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



namespace Source.Game.UI.PlayerHealth
{
    public sealed class PlayerHealthDisplay : SYBEVANBehaviour, IPlayerHealthDisplay
    {
        // Indicates that the Display is currently tweening.
        private SYBEVANCoroutine _sybevanRoutine;

        /// <summary>
        /// This is a reused white colour for SetAlpha, so that method replaces each image's RGB
        /// with white. The fade, by contrast, keeps each image's own RGB.
        /// </summary>
        private Color _cachedColor;

        [SerializeField]
        private List<Image> _images;

        protected override void Awake()
        {
            base.Awake();

            // This only logs; every other method rechecks the list for null or empty before using
            // it.
            if (_images == null || _images.Count == 0)
            {
                _logger.LogError("Image Collection for health displays is null.");
            }

            _cachedColor = Color.white;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_sybevanRoutine != null && _sybevanRoutine.IsRunning)
            {
                _sybevanRoutine.Stop();
            }

            _sybevanRoutine = null;
        }

        public void Hide(bool tween)
        {
            if (_sybevanRoutine != null && _sybevanRoutine.IsRunning)
            {
                _sybevanRoutine.Stop();
            }

            if (tween)
            {
                // A tweened hide fades the alpha to zero but leaves the images enabled.
                _sybevanRoutine = SYBEVANStartCoroutine(FadeRoutine(0f));
            }
            else
            {
                if (_images != null && _images.Count > 0)
                {
                    for (int i = 0; i < _images.Count; ++i)
                    {
                        Image image = _images[i];
                        if (image != null)
                        {
                            image.enabled = false;
                        }
                    }
                }
            }
        }

        public void Show(bool tween)
        {
            if (_sybevanRoutine != null && _sybevanRoutine.IsRunning)
            {
                _sybevanRoutine.Stop();
            }

            if (tween)
            {
                _sybevanRoutine = SYBEVANStartCoroutine(FadeRoutine(1f));
            }
            else
            {
                if (_images != null && _images.Count > 0)
                {
                    SetAlpha(1f);
                }
            }
        }

        public void SetAlpha(float alpha)
        {
            if (_images != null && _images.Count > 0)
            {
                for (int i = 0; i < _images.Count; ++i)
                {
                    Image image = _images[i];
                    _cachedColor.a = alpha;

                    // ReferenceEquals skips only true nulls. Unlike Unity's overloaded != used in
                    // Hide, it does not skip images that have been destroyed.
                    if (!ReferenceEquals(image, null))
                    {
                        image.enabled = true;
                        image.color = _cachedColor;
                    }
                }
            }
        }

        /// <summary>
        /// Stops any fade and restores opaque white without touching the enabled flag, so images
        /// hidden instantly stay hidden.
        /// </summary>
        public void Reset()
        {
            if (_sybevanRoutine != null && _sybevanRoutine.IsRunning)
            {
                _sybevanRoutine.Stop();
            }

            if (_images != null && _images.Count > 0)
            {
                for (int i = 0; i < _images.Count; ++i)
                {
                    Image image = _images[i];

                    if (!ReferenceEquals(image, null))
                    {
                        image.color = Color.white;
                    }
                }
            }
        }

        private IEnumerator FadeRoutine(float targetAlpha)
        {
            float currentAlpha = 0f;
            float timer = 0f;
            Color currentColor = Color.white;
            // The fade starts from the opposite extreme, not the current alpha: a target of 0
            // starts at 1, and any other target starts at 0. Interrupting a half-done fade
            // therefore jumps to the far end first.
            float destinationAlpha = targetAlpha == 0f ? 1f : 0f;

            currentAlpha = destinationAlpha;

            // With no images, the coroutine ends at once.
            if (_images != null && _images.Count > 0)
            {
                while (currentAlpha != targetAlpha)
                {
                    // t is timer/2 and the timer grows by twice the frame time, so t reaches 1
                    // after about one second. At 0.1 s per frame, t steps 0, 0.1, 0.2 and so on.
                    // Mathf.Lerp clamps t, so the alpha lands exactly on the target and the loop
                    // ends.
                    currentAlpha = Mathf.Lerp(destinationAlpha, targetAlpha, timer / 2f);
                    timer += Time.deltaTime * 2f;

                    for (int i = 0; i < _images.Count; ++i)
                    {
                        Image image = _images[i];
                        if (!ReferenceEquals(image, null))
                        {
                            image.enabled = true;
                            currentColor = image.color;
                            currentColor.a = currentAlpha;
                            image.color = currentColor;
                        }
                    }
                    yield return null;
                }
            }
        }
    }
}
