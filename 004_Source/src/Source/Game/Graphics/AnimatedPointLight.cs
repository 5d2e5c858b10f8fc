using UnityEngine;

namespace Source.Game.Graphics
{
    /// <summary>
    /// A point light that is shown on demand: either held at its intensity, or flashed so that
    /// its intensity fades to nothing over the fade time and it hides itself.
    /// </summary>
    public class AnimatedPointLight : SYBEVANLight
    {
        [SerializeField] private float _intensity = 1.0f;
        [SerializeField] private float _fadeDuration = 0.25f;

        private bool _fading;
        private float _fadeTime;

        public void ShowLight(bool fade)
        {
            Enable = true;
            Intensity = _intensity;
            _fading = fade;
            _fadeTime = 0.0f;
        }

        public void HideLight()
        {
            _fading = false;
            Intensity = 0.0f;
            Enable = false;
        }

        private void Update()
        {
            if (_fading)
            {
                _fadeTime += Time.deltaTime;
                float t = _fadeDuration > 0.0f ? Mathf.Clamp01(_fadeTime / _fadeDuration) : 1.0f;
                Intensity = Mathf.Lerp(_intensity, 0.0f, t);

                if (t >= 1.0f)
                {
                    HideLight();
                }
            }
        }
    }
}
