/*
 * Fades an array of images in a staggered loop, using the same alpha cycle as the blocker-backed
 * spinner but without positioning or a blocker.
 */
using System;
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
	public class StandaloneSpinner : SYBEVANBehaviour
	{
		[SerializeField] private Image[] _images = null;
		[SerializeField] private float _spinDuration = 1f;
		[SerializeField] [Range(0f, 1f)] private float _minAlpha = 0.5f;
		[SerializeField] [Range(0f, 1f)] private float _maxAlpha = 1f;

		private void Update()
		{
			for (int i = 0; i < this._images.Length; i++)
			{
				UnityEngine.Color color = _images[i].color;
				float percentOfSpinner = (float)i / _images.Length;
				// Each image lags the one before it by duration/Length. With 4 images and a
				// duration of 1, image 2 trails image 0 by 0.5 seconds.
				float alpha = 1f - Mathf.Repeat(Time.time - _spinDuration * percentOfSpinner, _spinDuration) / _spinDuration;

				color.a = Mathf.Lerp(_minAlpha, _maxAlpha, alpha);

				_images[i].color = color;
			}
		}
	}
}
