/*
 * Shows or hides its own GameObject according to the current FTUE step. Awake subscribes to the
 * static step-changed signal and then evaluates once with a null step, so the object starts in the
 * right state before any change arrives. OnDestroy removes the subscription.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Core.FTUE
{
    public class FTUEActivatee : SYBEVANBehaviour
    {
        [SerializeField]
        private FTUEActivateeStep _stepToActivate;

        protected override void Awake()
        {
            base.Awake();
            FTUEStepChangedSignal.Instance?.Register(OnFTUEStepChanged);
            OnFTUEStepChanged(null, false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribing here stops the static signal from calling back into a destroyed
            // object.
            FTUEStepChangedSignal.Instance?.UnRegister(OnFTUEStepChanged);
        }

        protected virtual void OnFTUEStepChanged(FTUEStep newStep, bool isCompleted)
        {
            // The object is active only when the service exists, is active, and its current step
            // index is among the indices for _stepToActivate. A null index list gives false. Both
            // arguments are ignored, so the initial call with null acts like any other.
            gameObject.SetActive(FTUEService.Instance is { /*Service is instantiated*/IsActive: true } && FTUEService.GetRelevantStepIndices(_stepToActivate)?.Contains(FTUEService.Instance.CurrentStepIndex) == true);
        }
    }
}
