/*
 * Draws a circular ammo gauge whose fill shader reads an _Arc value set per renderer through a
 * MaterialPropertyBlock, and plays a short colour and scale pulse whenever ammo is set to full.
 * Awake computes the fill sprite's centre in texture coordinates for the shader, and SetAmmo
 * updates the arc. SetActive records the requested visibility and, once Inject has supplied the
 * FTUE service, masks it with the FTUE ammo visibility flag, reapplying it on every FTUE step
 * change.
 */
using SYBEVAN;
using Source.Core.FTUE;
using System.Collections;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
	public sealed class AmmoCircle : SYBEVANBehaviour
	{
        [SerializeField]
        private SpriteRenderer _fill = null;

        [SerializeField]
        private SpriteRenderer _ammoBG = null;

        [SerializeField]
        private float _ammoFullAnimationDuration;

        [SerializeField]
        private AnimationCurve _colorCurve = null;

        [SerializeField]
        private AnimationCurve _scaleCurve = null;

        private Vector4 _textureCenter;
        private MaterialPropertyBlock _propertyBlock;
        private FTUEService _ftueService;
        private FTUEStepChangedSignal _ftueStepChangedSignal;
        private bool _isVisible;
        private Color _originalFillColor;
        private Vector3 _originalScale;

        protected override void Awake()
        {
            base.Awake();

            _originalFillColor = _fill.color;
            _originalScale = _transform.localScale;

            float width = _fill.sprite.texture.width;
            float height = _fill.sprite.texture.height;
            float xMin = _fill.sprite.textureRect.xMin / width;
            float yMin = _fill.sprite.textureRect.yMin / height;
            float xMax = _fill.sprite.textureRect.xMax / width;
            float yMax = _fill.sprite.textureRect.yMax / height;
            // Centre of the sprite's rectangle in normalized texture coordinates, so sprites
            // packed in an atlas still work: in a texture 256 wide with a rect from 64 to 192, x
            // is 0.5 × (0.75 − 0.25) + 0.25 = 0.5.
            _textureCenter.x = 0.5f * (xMax - xMin) + xMin;
            _textureCenter.y = 0.5f * (yMax - yMin) + yMin;
            // SetGlobalVector sets one value for every shader, so all AmmoCircle instances share
            // the _Center of whichever ran Awake last.
            Shader.SetGlobalVector("_Center", _textureCenter);

            _propertyBlock = new MaterialPropertyBlock();
            // Reading the existing block first keeps any other properties already set on the
            // renderer.
            _fill.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetFloat("_Arc", 1.0f);
            _fill.SetPropertyBlock(_propertyBlock);

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_ftueStepChangedSignal == null)
            {
                return;
            }
            _ftueStepChangedSignal.UnRegister(OnFTUEStepChanged);
        }

        public void Inject(FTUEService ftueService, FTUEStepChangedSignal ftueStepChangedSignal)
        {
            _ftueService = ftueService;
            _ftueStepChangedSignal = ftueStepChangedSignal;
            _ftueStepChangedSignal.Register(OnFTUEStepChanged);
        }

        public void SetAmmo(float percentage)
        {
            _fill.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetFloat("_Arc", percentage);
            _fill.SetPropertyBlock(_propertyBlock);

            // Approximately lets a computed fraction that lands just off 1 still trigger the full
            // pulse.
            if (Mathf.Approximately(percentage, 1.0f))
            {
                StartCoroutine(AnimateFullCoroutine());
            }
        }

        public void SetFillColor(Color color)
        {
            _fill.color = color;
        }

        public void SetActive(bool newActive)
        {
            bool ftueActive = true;
            _isVisible = newActive;
            // Without Inject _ftueService is null, the comparison is false, and no FTUE masking
            // applies.
            if (_ftueService?.IsActive == ftueActive)
            {
                newActive &= _ftueService.HasUIVisibilityFlag(FTUEUIVisibility.Ammo);
            }
            _fill.enabled = newActive;
            _ammoBG.enabled = newActive;
        }

        private IEnumerator AnimateFullCoroutine()
        {
            float startTime = Time.time;
            // With a zero duration the loop never runs and the original colour and scale are
            // restored at once.
            while (Time.time < startTime + _ammoFullAnimationDuration)
            {
                // t runs from 0 toward 1 across the duration and drives both curves.
                float t = (Time.time - startTime) / _ammoFullAnimationDuration;
                Color color = Color.Lerp(_originalFillColor, Color.white, _colorCurve.Evaluate(t));
                _fill.color = color;

                _transform.localScale = _originalScale * _scaleCurve.Evaluate(t);
                yield return null;
            }

            _transform.localScale = _originalScale;
            _fill.color = _originalFillColor;
        }

        private void OnFTUEStepChanged(FTUEStep newStep, bool isCompleted)
        {
            // Reapplies the last requested visibility so FTUE steps that change the ammo flag take
            // effect.
            SetActive(_isVisible);
        }
    }
}
