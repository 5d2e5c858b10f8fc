/*
 * Masks a set of scene objects, images and texts through FTUEService whenever the current step
 * index is among those the service relates to this component's configured step. When cleanup is
 * enabled, it unmasks them on a later step that is not relevant. The _activated flag limits
 * masking to once per activation. After the service reports a fade-in at a relevant step, the
 * configured button becomes the overlay's press-through button, with a 0.3 second delay at two
 * particular steps, and it is released on its first click.
 */
using System.Collections;
using System.Collections.Generic;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.FTUE
{
	public class FTUEOverlayAffectee : SYBEVANBehaviour, IInitialize
	{
		[Inject]
		protected FTUEService FTUEService { get; set; }

		[Inject]
		protected FTUEStepChangedSignal FTUEStepChangedSignal { get; set; }

		[SerializeField]
		protected FTUEOverlayAffecteeStep _affecteeStep;

		[SerializeField]
		protected bool _cleanUpOnStepChange;

		[SerializeField]
		private Button _button;

		[SerializeField]
		protected List<GameObject> _filteredCompositeObjects;

		[SerializeField]
		protected List<GameObject> _compositeObjects;

		[SerializeField]
		protected List<Image> _images;

		[SerializeField]
		protected List<TMP_Text> _texts;

		/// <summary>
		/// This is true between a masking pass and its cleanup, so repeated step changes do not
		/// mask again.
		/// </summary>
		protected bool _activated;
		/// <summary>
		/// A scratch list that ProcessFilteredObjects fills and clears on every pass.
		/// </summary>
		private List<GameObject> _filteredObjects;

		public virtual void Initialize()
		{
			FTUEStepChangedSignal.Register(OnFTUEStepChanged);
			// Created before the catch-up call, whose ProcessFilteredObjects fills it.
			_filteredObjects = new List<GameObject>();

			if (FTUEService.IsActive)
			{
				// Catches up with a tutorial already in progress; the handler reads the step from
				// the service, so default arguments are enough.
				OnFTUEStepChanged(default, default);
			}

			FTUEService.RegisterFadeInCompleteHandler(OnFadeInComplete);
		}

		public virtual void Dispose()
		{
			FTUEStepChangedSignal.UnRegister(OnFTUEStepChanged);
			FTUEService.UnregisterFadeInCompleteHandler(OnFadeInComplete);

			FTUEService = null;
			FTUEStepChangedSignal = null;
		}

		protected virtual void OnFTUEStepChanged(FTUEStep newStep, bool isComplete)
		{
			// A relevant step mask the targets when not yet active. Otherwise, with cleanup
			// enabled and a mask in place, they are unmasked. A relevant step while already active
			// does nothing, and without _cleanUpOnStepChange this component never unmasks.
			if (!_activated && FTUEService.GetRelevantStepIndices(_affecteeStep)?.Contains(FTUEService.CurrentStepIndex) == true)
			{
				ProcessFilteredObjects(true);
				FTUEService.MaskCompositeObjects(_compositeObjects, true);
				FTUEService.MaskGraphics(_images, true);
				FTUEService.MaskTexts(_texts, true);

				_activated = true;
			}
			else if (_cleanUpOnStepChange && _activated)
			{
				_activated = false;

				ProcessFilteredObjects(false);
				FTUEService.MaskCompositeObjects(_compositeObjects, false);
				FTUEService.MaskGraphics(_images, false);
				FTUEService.MaskTexts(_texts, false);
			}
		}
		
		/// <summary>
		/// Under each filtered root, only objects carrying an AffecteeTarget, inactive ones
		/// included, are masked; a root itself counts only if it carries one.
		/// </summary>
		private void ProcessFilteredObjects(bool enableCutout)
		{
			if (_filteredCompositeObjects == null || _filteredCompositeObjects.Count == 0)
			{
				return;
			}

			for (int i = 0; i < _filteredCompositeObjects.Count; i++)
			{
				var affecteeTargets = _filteredCompositeObjects[i].GetComponentsInChildren<AffecteeTarget>(true);
				for (int j = 0; j < affecteeTargets.Length; j++)
				{
					_filteredObjects.Add(affecteeTargets[j].gameObject);
				}
			}

			FTUEService.MaskCompositeObjects(_filteredObjects, enableCutout);
			_filteredObjects.Clear();
		}

		private void OnFadeInComplete(FTUEStep step, bool isComplete)
		{
			// Nothing happens without a button, and a listener is added on every qualifying
			// fade-in.
			if (FTUEService.GetRelevantStepIndices(_affecteeStep)?.Contains(FTUEService.CurrentStepIndex) == true && _button != null)
			{
				_button.onClick.AddListener(OnButtonPressed);
				if (FTUEService.CurrentStepIndex == FTUEStepIndex.BountyOpenStep || FTUEService.CurrentStepIndex == FTUEStepIndex.BlueprintCompleteStep)
				{
					// StartCoroutine needs an active, enabled behaviour, so at these two steps an
					// inactive object never registers its button.
					if (isActiveAndEnabled)
					{
						StartCoroutine(SetPressThruButtonRoutine());
					}
				}
				else
				{
					FTUEService.SetPressThruButton(_button);
				}
			}
		}

		private IEnumerator SetPressThruButtonRoutine()
		{
			yield return new WaitForSeconds(0.3f);
			FTUEService.SetPressThruButton(_button);
		}


		private void OnButtonPressed()
		{
			if (_button != null)
			{
				// Clears the overlay's press-through so later taps use normal hit testing, then
				// unhooks, so one registration serves one press.
				FTUEService.SetPressThruButton(null);
				_button.onClick.RemoveListener(OnButtonPressed);
			}
		}
	}
}
