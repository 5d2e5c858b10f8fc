/*
 * Swaps each listed text's font material for a fresh clone of an override material whenever the
 * step changes to a relevant index, in place of the base masking. The original materials are kept
 * by game object name, so when the tutorial ends with cleanup enabled, each text gets its original
 * back. Dispose destroys the cached clones.
 */
using System.Collections.Generic;
using SYBEVAN.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Core.FTUE
{
	public class FTUEOverlayAffecteeOverride : FTUEOverlayAffectee
	{
		private struct OverrideInfo
		{
			public Material ClonedMaterial;
			public Material OriginalMaterial;
		}

		[Inject]
		private FTUEEndedSignal FTUEEndedSignal { get; set; }

		[SerializeField]
		private Material _overrideMaterial;

		/// <summary>
		/// Keyed by the text's game object name; the first entry for a name is kept, so texts
		/// sharing a name share one stored original.
		/// </summary>
		private Dictionary<string, OverrideInfo> _overrideCache;

		public override void Initialize()
		{
			// Created before base.Initialize, whose catch-up call fills it.
			_overrideCache = new Dictionary<string, OverrideInfo>();

			base.Initialize();

			FTUEEndedSignal.Register(OnFTUEEnded);
		}

		public override void Dispose()
		{
			FTUEEndedSignal.UnRegister(OnFTUEEnded);
			FTUEEndedSignal = null;

			Dictionary<string, OverrideInfo>.ValueCollection values = _overrideCache.Values;
			foreach (OverrideInfo overrideInfo in values)
			{
				Destroy(overrideInfo.ClonedMaterial);
			}

			_overrideCache.Clear();

			base.Dispose();
		}

		protected override void OnFTUEStepChanged(FTUEStep newStep, bool isComplete)
		{
			// Unlike the base, this has no _activated guard, so every relevant step change clones
			// again, and a name already cached keeps its first entry.
			if (FTUEService.GetRelevantStepIndices(_affecteeStep)?.Contains(FTUEService.CurrentStepIndex) == true)
			{
				if (_texts != null && _texts.Count > 0)
				{
					for (int i = 0; i < _texts.Count; i++)
					{
						OverrideInfo overrideInfo;

						TMP_Text item = _texts[i];
						// This material is captured before the swap, so it holds what the text
						// drew with until now.
						overrideInfo.OriginalMaterial = item.materialForRendering;

						Material clonedMaterial = Instantiate(_overrideMaterial);
						overrideInfo.ClonedMaterial = clonedMaterial;
						
						item.fontSharedMaterial = clonedMaterial;
						string name = item.gameObject.name;
						if (!_overrideCache.ContainsKey(name))
						{
							_overrideCache.Add(name, overrideInfo);
						}
					}
				}

				_activated = true;
			}
		}

		private void OnFTUEEnded()
		{
			// The originals are restored only when cleanup is enabled; the cloned materials remain
			// until Dispose.
			if (_cleanUpOnStepChange && _activated)
			{
				_activated = false;

				if (_texts != null)
				{
					for (int i = 0; i < _texts.Count; i++)
					{
						TMP_Text item = _texts[i];
						OverrideInfo overrideInfo = _overrideCache[item.gameObject.name];
						item.fontSharedMaterial = overrideInfo.OriginalMaterial;
					}
				}
			}
		}
	}
}
