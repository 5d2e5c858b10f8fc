/*
 * Completes the current tutorial step when the local player comes within a set distance of this
 * object, at steps the service marks as relevant to the configured step. Step-change signals
 * switch the trigger on or off and show or hide its graphics. While it is on, Tick checks the
 * distance on every tick.
 */
using System;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.ArmajetClientService;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;

namespace Source.Core.FTUE
{
	public class FTUEProximityTrigger : SYBEVANBehaviour, IInitialize, ITickable
	{
		private static readonly int ActivateParam = Animator.StringToHash("Activate");

		[Inject]
		private FTUEStepChangedSignal FTUEStepChangedSignal { get; set; }

		[Inject]
		private FTUEService FTUEService { get; set; }

		[Inject]
		private IArmajetClientService ZalbenexClientService { get; set; }

		[SerializeField]
		private Animator _animator;
		
		[SerializeField]
		private FTUEActivateeStep _stepToActivate;

		[SerializeField]
		private GameObject _graphicsObject;

		[SerializeField]
		private float _distanceToTrigger = 1.5f;

		private bool _isActive;

		protected override void Awake()
		{
			base.Awake();

			// The graphics stay hidden until a step-change signal finds a relevant step.
			_graphicsObject.SetActive(false);
		}

		public void Initialize()
		{
			FTUEStepChangedSignal.Register(OnFTUEStepChanged);
		}

		public void Dispose()
		{
			FTUEStepChangedSignal.UnRegister(OnFTUEStepChanged);

			FTUEStepChangedSignal = null;
			FTUEService = null;
			ZalbenexClientService = null;
		}

		public void Tick()
		{
			if (!_isActive)
			{
				return;
			}

			PawnFacade localPlayerFacade = ZalbenexClientService.LocalPlayerFacade;

			// The check is inclusive in world units: at the default 1.5, a player exactly 1.5 away
			// triggers. The flag is not cleared here; it stays on until the next step-change
			// signal.
			if (localPlayerFacade != null && Vector3.Distance(localPlayerFacade.Position, _transform.position) <= _distanceToTrigger)
			{
				_animator.SetTrigger(ActivateParam);
				FTUEService.CompleteStep();
			}
		}

		private void OnFTUEStepChanged(FTUEStep newStep, bool isCompleted)
		{
			// After Dispose the service is null, which reads as inactive.
			_isActive = FTUEService?.IsActive == true &&
						FTUEService.GetRelevantStepIndices(_stepToActivate)?.Contains(FTUEService.CurrentStepIndex) == true;

			_graphicsObject.SetActive(_isActive);
		}
	}
}
