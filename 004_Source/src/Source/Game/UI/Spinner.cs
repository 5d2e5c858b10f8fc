/*
 * Shows a loading indicator over a target UI element together with a blocker, and hides both when
 * the application reloads or a new scene loads. Initialize registers the reload handler and the
 * sceneLoaded subscription, and Dispose removes them and clears the injected signal, so Dispose
 * must follow Initialize. Update keeps the images fading in a staggered cycle while the object is
 * active. SetIsSpinning moves the spinner according to the target canvas's render mode, then
 * switches the target's spinner flag, the blocker and this GameObject together.
 */
using System;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Connectivity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Source.Game.UI
{
	public class Spinner : SYBEVANBehaviour, IInitialize, IDisposable
	{
		[SerializeField] private SpinnerBlocker _spinnerBlocker = null;

		[SerializeField] private Image[] _images = null;
		[SerializeField] private Transform _inactiveParent = null;
		[SerializeField] private float _spinDuration = 1f;
		[SerializeField] [Range(0f, 1f)] private float _minAlpha = 0.5f;
		[SerializeField] [Range(0f, 1f)] private float _maxAlpha = 1f;

		[Inject]
		private ApplicationReloadSignal ApplicationReloadSignal
		{
			get;
			set;
		}

		protected override void Awake()
		{
			base.Awake();
		}

		#region Implementation of IInitialize

		public void Initialize()
		{
			ApplicationReloadSignal.Register(OnApplicationReload);
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		#endregion

		#region Implementation of IDisposable

		public void Dispose()
		{
			ApplicationReloadSignal.UnRegister(OnApplicationReload);
			ApplicationReloadSignal = null;
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}

		#endregion

		private void Update()
		{
			// Each image is offset by i/Length of the period, so alpha falls linearly from
			// _maxAlpha to _minAlpha and then jumps back. For example, with 4 images, a duration
			// of 1 and Time.time 1.0, image 1 gets Repeat(0.75, 1) = 0.75, giving alpha 0.25 and a
			// lerped value of 0.625. Image 0 gets Repeat(1.0, 1) = 0, giving _maxAlpha.
			for (int i = 0; i < this._images.Length; i++)
			{
				UnityEngine.Color color = _images[i].color;
				float percentOfSpinner = (float)i / _images.Length;
				float alpha = 1f - Mathf.Repeat(Time.time - _spinDuration * percentOfSpinner, _spinDuration) / _spinDuration;

				color.a = Mathf.Lerp(_minAlpha, _maxAlpha, alpha);

				_images[i].color = color;
			}
		}

		public void SetIsSpinning(bool newIsSpinning, SpinnerTarget target, bool showSpinnerBlockerMessage = true)
		{
			if (transform != null && _spinnerBlocker != null && gameObject != null)
			{
				if (newIsSpinning)
				{
					if (target != null)
					{
						var parentCanvas = target.GetComponentInParent<Canvas>();

						var rect = target.SpinnerLocator as RectTransform;
						// The center is in the locator's local rect space and is turned into a
						// world point with TransformPoint below.
						var rectCenter = rect.rect.center;
						if (parentCanvas != null)
						{
							switch (parentCanvas.renderMode)
							{
								case RenderMode.ScreenSpaceCamera:
									var camera = Camera.main;
									// Camera.main is preferred, and the canvas's own worldCamera
									// is used only when there is no main camera.
									var canvasCamera = camera != null ? camera : parentCanvas.worldCamera;

									if (canvasCamera != null)
									{
										var worldPoint = target.SpinnerLocator.TransformPoint(rectCenter);
										// In camera space the world point is converted to screen
										// coordinates before it is assigned to this transform's
										// position.
										transform.position = canvasCamera.WorldToScreenPoint(worldPoint);
									}
									else
									{
										_logger.LogError("Target camera for the spinner was not found.");
									}

									break;
								case RenderMode.WorldSpace:
									transform.position = target.SpinnerLocator.TransformPoint(rectCenter);
									break;
								// Any other render mode, such as ScreenSpaceOverlay, only logs an
								// error and leaves the spinner where it was.
								default:
									_logger.LogError(string.Format("{0} is called with render mode {1}", nameof(SetIsSpinning),
										parentCanvas.renderMode));
									break;
							}
						}
						else
						{
							_logger.LogError(string.Format("{0} is null in {1}", nameof(parentCanvas), nameof(SetIsSpinning)));
						}

						// The target is still flagged even when positioning failed above.
						target.SetSpinner(true);
					}
				}
				else
				{
					// Stopping reparents the spinner under _inactiveParent and keeps its local
					// values. Starting never reparents it.
					transform.SetParent(_inactiveParent, false);
					if (target != null)
					{
						target.SetSpinner(false);
					}
				}

				// The message flag is set before SetActive, so activation already uses the new
				// value.
				_spinnerBlocker.ShowSpinnerBlockerMessage = showSpinnerBlockerMessage;
				_spinnerBlocker.SetActive(newIsSpinning, "Please Wait...");
				gameObject.SetActive(newIsSpinning);
			}
		}

		private void OnApplicationReload(SceneLocation sceneLocation)
		{
			// A null target hides only the spinner and the blocker, and no target is told.
			SetIsSpinning(false, null);
		}

		private void OnSceneLoaded(Scene newScene, LoadSceneMode sceneLoadMode)
		{
			SetIsSpinning(false, null);
		}
	}
}
