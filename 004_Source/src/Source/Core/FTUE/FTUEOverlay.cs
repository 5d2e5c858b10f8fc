/*
 * Draws the first-time tutorial overlay on a raycaster. While the input blocker graphic is
 * enabled, pointer hits go either to one registered press-through button or to the overlay's own
 * graphics. Step changes arrive through OnStepChange, which toggles the title, grip and music at
 * particular step indices, then re-anchors and fills the text box and places the arrow, possibly
 * after a delay run by a coroutine. UpdateOverlay turns the blocker on or off at two specific
 * steps. Injected signals show the canvas when the tutorial starts, hide it when it ends and reset
 * the overlay on reload, once Initialize has registered the handlers.
 */
using System.Collections;
using System.Collections.Generic;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.Connectivity;
using Source.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Source.Core.FTUE
{
	public class FTUEOverlay : GraphicRaycaster, IInitialize
	{
		/// <summary>
		/// Hashed once so animator calls avoid string lookups; the arrow, title and grip fields
		/// hash the same "Show" name for their own animators.
		/// </summary>
		private static readonly int TextBoxShowParam = Animator.StringToHash("Show");
		private static readonly int TextBoxCompleteParam = Animator.StringToHash("Complete");
		private static readonly int TextBoxCallToActionParam = Animator.StringToHash("CTAEnabled");

		private static readonly int ArrowShowParam = Animator.StringToHash("Show");

		private static readonly int TitleShowParam = Animator.StringToHash("Show");

		private static readonly int GripShowParam = Animator.StringToHash("Show");

		[Inject]
		private IAudioService AudioService { get; set; }

		[Inject]
		private ApplicationReloadSignal ApplicationReloadSignal { get; set; }

		[Inject]
		private FTUEEndedSignal FTUEEndedSignal { get; set; }

		[Inject]
		private FTUEStartedSignal FTUEStartedSignal { get; set; }

		/// <summary>
		/// While non-null, Raycast sends any tap inside this button's target graphic straight to
		/// the button.
		/// </summary>
		private Button _pressThruButton;

		/// <summary>
		/// Holds the ID returned when the music starts at the intro step; the first menu step uses
		/// it to stop that music.
		/// </summary>
		private int _ftueMusicID;

		/// <summary>
		/// Holds a pending delayed arrow reveal; UpdateArrow stops it before each new decision, so
		/// an earlier step cannot show its arrow late.
		/// </summary>
		private Coroutine _showArrowRoutine;

		[SerializeField]
		private Transform _textBoxTransform;

		[SerializeField]
		private Animator _ftueTextBoxAnimator;

		[SerializeField]
		private TMP_Text _textBoxHeaderText;

		[SerializeField]
		private TMP_Text _textBoxBodyText;

		[SerializeField]
		private TMP_Text _textBoxCallToActionText;

		[SerializeField]
		private Transform _arrowTransform;

		[SerializeField]
		private Animator _ftueArrowAnimator;

		[SerializeField]
		private Animator _ftueTitleAnimator;

		[SerializeField]
		private TMP_Text _ftueTitleCTAText;

		[SerializeField]
		private Animator _ftueGripAnimator;

		[SerializeField]
		private EmptyGraphic _inputBlockerGraphic;

		[SerializeField]
		private AudioEvent _ftueMusicAudio;

		[SerializeField]
		private AudioEvent _ftueCompleteSFXAudio;

		[SerializeField]
		private AudioEvent _welcomeToZalbenexVOAudio;

		[SerializeField]
		private AudioEvent _blackTuskSFXStop;

		[SerializeField]
		private Canvas _mainCanvas;

		[SerializeField]
		private float _introSequenceDelay = 1f;

		[SerializeField]
		private float _introSequenceCameraLerpTime = 4f;

		public AudioEvent FTUECompleteSFXAudio { get { return _ftueCompleteSFXAudio; } }
		public AudioEvent FTUEWelcomeVOAudio { get { return _welcomeToZalbenexVOAudio; } }
		public AudioEvent BlackTuskStopAudio { get { return _blackTuskSFXStop; } }
		public float IntroSequenceDelay { get { return _introSequenceDelay; } }
		public float IntroSequenceCameraLerpTime { get { return _introSequenceCameraLerpTime; } }

		protected override void Awake()
		{
			base.Awake();
			_ftueTitleCTAText.text = "Tap anywhere to continue!";
		}

		public void Initialize()
		{
			ApplicationReloadSignal.Register(OnApplicationReload);
			// The ended and started signals may be absent and are null-checked; the reload signal
			// is required.
			FTUEEndedSignal?.Register(OnFTUEEnded);
			FTUEStartedSignal?.Register(OnFTUEStarted);
		}

		public void Dispose()
		{
			ApplicationReloadSignal.UnRegister(OnApplicationReload);
			FTUEEndedSignal?.UnRegister(OnFTUEEnded);
			FTUEStartedSignal?.UnRegister(OnFTUEStarted);

			AudioService = null;
			ApplicationReloadSignal = null;
		}

		/// <summary>
		/// With the blocker disabled, no hits are reported for this canvas, so input reaches
		/// whatever lies beneath. With it enabled, a point inside the press-through button's
		/// graphic (converted with Camera.main) yields one result for the button. Anywhere else the
		/// base raycast runs over this canvas's graphics.
		/// </summary>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			if (!_inputBlockerGraphic.enabled)
			{
				return;
			}

			if (_pressThruButton != null && RectTransformUtility.RectangleContainsScreenPoint(_pressThruButton.targetGraphic.rectTransform, eventData.position, Camera.main))
			{
				// The index records the position this result will take in the list.
				var result = new RaycastResult
				{
					gameObject = _pressThruButton.gameObject,
					module = this,
					index = resultAppendList.Count
				};

				resultAppendList.Add(result);
			}
			else
			{
				base.Raycast(eventData, resultAppendList);
			}
		}
		
		public void SetPressThruButton(Button pressThruButton)
		{
			_pressThruButton = pressThruButton;
		}

		public void OnStepComplete()
		{
			ClearPopups();
		}

		public void ClearPopups()
		{
			// This is true only when the service exists, has a current step and that step asks for
			// a checkmark transition; a null anywhere gives false.
			bool stepCheckmark = FTUEService.Instance?.CurrentStep?.TransitionCheckMark == true;
			_ftueTextBoxAnimator.SetBool(TextBoxCompleteParam, stepCheckmark);
			_ftueTextBoxAnimator.SetBool(TextBoxShowParam, false);
			_ftueArrowAnimator.SetBool(ArrowShowParam, false);
		}

		public void OnStepChange(FTUEStep currentStep, bool isComplete)
		{
			// The title, grip and music change only while the tutorial is active; the text box and
			// arrow update in every case.
			if (FTUEService.Instance?.IsActive == true)
			{
				if (!isComplete && FTUEService.Instance.CurrentStepIndex == FTUEStepIndex.IntroStep)
				{
					// Music starts each time the intro step is entered incomplete, and the new ID
					// overwrites any earlier one.
					_ftueMusicID = AudioService.Play(_ftueMusicAudio);
					_ftueTitleAnimator.SetBool(TitleShowParam, true);
				}
				else
				{
					_ftueTitleAnimator.SetBool(TitleShowParam, false);
				}

				// The grip shows only while the walking step is still incomplete.
				_ftueGripAnimator.SetBool(GripShowParam, FTUEService.Instance.CurrentStepIndex == FTUEStepIndex.WalkingStep && !isComplete);

				if (FTUEService.Instance.CurrentStepIndex == FTUEStepIndex.FirstMenuStep)
				{
					// This runs on every change at the first menu step, its completion included.
					AudioService.Stop(_ftueMusicID);
				}
			}

			UpdateTextBox(currentStep);
			UpdateArrow(currentStep, isComplete);
		}

		public void EnableTextBoxCallToAction()
		{
			_ftueTextBoxAnimator.SetBool(TextBoxCallToActionParam, true);
		}

		public void UpdateOverlay(FTUEStep currentStep, bool isStepComplete)
		{
			// Only these two steps change the blocker; at every other step it keeps its last
			// state.
			if (FTUEService.Instance.CurrentStepIndex == FTUEStepIndex.EndRoundRewardsStep)
			{
				_inputBlockerGraphic.enabled = true;
			}
			else if (FTUEService.Instance.CurrentStepIndex == FTUEStepIndex.TutorialEndMessageBoxStep)
			{
				_inputBlockerGraphic.enabled = false;
			}
		}

		private void UpdateTextBox(FTUEStep currentStep)
		{
			// A null step hides the whole text box, as the reload handler does.
			if (currentStep == null)
			{
				_textBoxTransform.gameObject.SetActive(false);
				return;
			}

			// The box moves under the scene object named by the step; worldPositionStays false
			// keeps its local offset, so it sits relative to that anchor.
			_textBoxTransform.SetParent(GameObject.Find(currentStep.TextBoxAnchorName).transform, false);

			bool hasHeader = !string.IsNullOrEmpty(currentStep.HeaderText);
			bool hasBody = !string.IsNullOrEmpty(currentStep.BodyText);
			bool hasCallToAction = !string.IsNullOrEmpty(currentStep.CallToActionText);

			_ftueTextBoxAnimator.SetBool(TextBoxCompleteParam, false);
			// The box animates in only if at least one of the three texts is non-empty.
			_ftueTextBoxAnimator.SetBool(TextBoxShowParam, hasHeader || hasBody || hasCallToAction);
			// The call-to-action turns on at once unless the step exits on press-anywhere with a
			// non-zero parameter. For example, press-anywhere with parameter 2 leaves it off until
			// EnableTextBoxCallToAction sets it.
			_ftueTextBoxAnimator.SetBool(TextBoxCallToActionParam, currentStep.ExitTriggerType != FTUEExitTriggerType.PressAnywhere || currentStep.ExitTypeParameter.IsZero());

			_textBoxHeaderText.gameObject.SetActive(hasHeader);
			_textBoxBodyText.gameObject.SetActive(hasBody);
			_textBoxCallToActionText.gameObject.SetActive(hasCallToAction);

			_textBoxHeaderText.text = currentStep.HeaderText;
			_textBoxBodyText.text = currentStep.BodyText;
			_textBoxCallToActionText.text = currentStep.CallToActionText;

			// The box is activated only after all texts and visibility flags are set.
			_textBoxTransform.gameObject.SetActive(true);
		}

		private void UpdateArrow(FTUEStep currentStep, bool isComplete)
		{
			if (_showArrowRoutine != null)
			{
				StopCoroutine(_showArrowRoutine);
				_showArrowRoutine = null;
			}

			// There are three outcomes. No step or no anchor name hides the arrow. A zero delay
			// shows it now. Otherwise a coroutine shows it later, but only if the step is
			// incomplete, so a completed step with a delay leaves the arrow as it was.
			if (currentStep?.ArrowAnchorName == null)
			{
				_ftueArrowAnimator.SetBool(ArrowShowParam, false);
			}
			else if (currentStep?.ShowArrowDelay == 0f)
			{
				_arrowTransform.SetParent(GameObject.Find(currentStep.ArrowAnchorName).transform, false);
				_ftueArrowAnimator.SetBool(ArrowShowParam, true);
			}
			else if (!isComplete)
			{
				_showArrowRoutine = StartCoroutine(ShowArrowRoutine(currentStep));
			}
		}

		/// <summary>
		/// Waits out the step's arrow delay, then attaches the arrow to its anchor and shows it.
		/// The next arrow update stops this routine if the step changes first.
		/// </summary>
		private IEnumerator ShowArrowRoutine(FTUEStep currentStep)
		{
			// A negative delay skips the wait, and the arrow shows on the routine's first run.
			if (currentStep?.ShowArrowDelay > 0f)
			{
				yield return new WaitForSeconds(currentStep.ShowArrowDelay);
			}

			_arrowTransform.SetParent(GameObject.Find(currentStep.ArrowAnchorName).transform, false);
			_ftueArrowAnimator.SetBool(ArrowShowParam, true);
		}

		private void OnApplicationReload(SceneLocation restartLocation)
		{
			// Reload leaves the overlay passive: input passes through, and the title, grip, text
			// box and arrow are hidden, with any pending arrow reveal stopped.
			_inputBlockerGraphic.enabled = false;

			_ftueTitleAnimator.SetBool(TitleShowParam, false);
			_ftueGripAnimator.SetBool(GripShowParam, false);

			UpdateTextBox(null);
			UpdateArrow(null, false);
		}

		private void OnFTUEEnded()
		{
			// Hides the whole overlay canvas until the started signal enables it again.
			_mainCanvas.enabled = false;
		}

		private void OnFTUEStarted()
		{
			_mainCanvas.enabled = true;
		}
	}
}
