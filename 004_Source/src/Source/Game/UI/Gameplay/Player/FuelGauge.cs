/*
 * Drives a vertical fuel bar. SetFuel scales the bar's height and passes the same value to an
 * animator, and SetActive decides whether the gauge's GameObject is shown. The gauge is shown
 * below a full value, can be forced on by an FTUE override, and is masked by the FTUE fuel
 * visibility flag while that service is active. Inject must run first: it registers
 * OnFTUEStepChanged, which during the dynamic fuel step forces the gauge on and plays a scripted
 * fill-up.
 */
using Source.Core.FTUE;
using System.Collections;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class FuelGauge : SYBEVAN.SYBEVANBehaviour
    {
        [SerializeField]
        private GameObject _fuelOffset;
        [SerializeField]
        private Animator _animator;

        /// <summary>
        /// Hashed once, so each SetFuel call passes an int id instead of hashing the parameter name
        /// again.
        /// </summary>
        private static int PercentageParam = Animator.StringToHash("Percentage");

        private Transform _fuelTransform;
        /// <summary>
        /// Holds the last requested visibility before the FTUE mask is applied, so
        /// OnFTUEStepChanged can restore it on other steps.
        /// </summary>
        private bool _isVisible = false;
        private bool _isFTUEDynamicFuelStepOverriden = false;
        private FTUEService _ftueService;
        private FTUEStepChangedSignal _ftueStepChangedSignal;

        private const float MaxFuel = 100.0f;

        #region Initialization

        protected override void Awake()
        {
            base.Awake();

            if (_fuelOffset != null)
            {
                _fuelTransform = _fuelOffset.transform;
            }
            else
            {
                LogError("Fuel image not set!");
            }

            if (_animator == null)
            {
                LogError("Animator not set!");
            }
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

        #endregion Initialization

        #region Setters

        public void SetFuel(float fuel)
        {
            var fuelValue = fuel;
            // The gauge shows only while fuel is below 1. A value of 0.4 shows it with the bar at
            // 40% height, while 1 or more hides it unless the FTUE override forces it on.
            SetActive(fuelValue < 1);
            _fuelTransform.localScale = new Vector3(1f, fuelValue, 1f);

            // The animator value is pushed only while the object is active in the hierarchy, which
            // the SetActive call above controls.
            if (gameObject.activeInHierarchy)
            {
                _animator.SetFloat(PercentageParam, fuelValue);
            }
        }

        /// <summary>
        /// Forces the gauge to be active even if it's empty. FTUE Dynamic Step ONLY
        /// </summary>
        public void SetActive(bool newActive)
        {
            var shouldShowOnFTUE = true;

            if (_isFTUEDynamicFuelStepOverriden)
            {
                newActive = true;
            }

            _isVisible = newActive;

            // shouldShowOnFTUE is always true, so this runs only when the service exists and is
            // active, and the fuel UI flag can then veto showing.
            if (_ftueService?.IsActive == shouldShowOnFTUE)
            {
                newActive &= _ftueService.HasUIVisibilityFlag(FTUEUIVisibility.Fuel);
            }

            gameObject.SetActive(newActive);
        }

        #endregion Setters

        private void OnFTUEStepChanged(FTUEStep newStep, bool isCompleted)
        {
            if (_ftueService.CurrentStepIndex == FTUEStepIndex.DynamicFuelStep)
            {
                // Unscaled time keeps the gauge animating on real time, which matches the realtime
                // coroutine below.
                _animator.updateMode = AnimatorUpdateMode.UnscaledTime;

                if (!isCompleted)
                {
                    _isFTUEDynamicFuelStepOverriden = true;
                    SetActive(true);
                    StartCoroutine(FTUEFakeFuelFillUpRoutine());
                }
                else
                {
                    _isFTUEDynamicFuelStepOverriden = false;
                }
            }
            else
            {
                SetActive(_isVisible);
            }
        }

        private IEnumerator FTUEFakeFuelFillUpRoutine()
        {
            // After a one-second realtime wait, fuel ramps from 0 toward 1 over 2 seconds. After
            // 0.5s SetFuel receives 0.25.
            var fuelReductionDuration = 2.0f;
            yield return new WaitForSecondsRealtime(1.0f);

            var timer = 0.0f;

            while (timer < fuelReductionDuration)
            {
                timer += Time.unscaledDeltaTime;

                SetFuel(timer / fuelReductionDuration);
                yield return null;
            }
        }
    }
}
