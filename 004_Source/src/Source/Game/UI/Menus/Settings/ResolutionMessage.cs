/*
 * Timed confirmation popup for a resolution change. ShowConfirmation stores the callback, resets
 * the clock and shows the popup. While the timer runs, Tick counts down and updates the text and
 * fill image. Yes reports true, while No or running out of time reports false, and each of these
 * stops the timer and hides the popup.
 */
using SYBEVAN.Tickers;
using SYBEVAN.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Settings
{
  public sealed class ResolutionMessage : SYBEVAN.SYBEVANBehaviour, ITickable
  {
    [SerializeField]
    private TextMeshProUGUI _timerText;

    [SerializeField]
    private Image _timerImage;

    [SerializeField]
    private Button _yesButton;

    [SerializeField]
    private Button _noButton;

    [SerializeField]
    private float _maxTime = 15.0f;

    private UIElementHandler<bool> _acceptResolutionCallback;

    private bool _startTimer;
    private float _currentTime;

    private GameObject _gameObject;

    protected override void Awake()
    {
      base.Awake();
      _gameObject = this.gameObject;
      // Starts hidden until ShowConfirmation activates it.
      _gameObject.SetActive(false);
      _yesButton.onClick.AddListener(OnYesButtonClicked);
      _noButton.onClick.AddListener(OnNoButtonClicked);
    }

    public void Tick()
    {
      if (_startTimer == true)
      {
        _currentTime += Time.deltaTime;
        // Truncates the remaining seconds, e.g. with _maxTime 15 and 3.4 elapsed it shows 11.
        _timerText.text = LUTUtility.GetIntStringFromLUT((int) (_maxTime - _currentTime));
        // Drains from full to empty over _maxTime; at 3.4 of 15 seconds it is about 0.77.
        _timerImage.fillAmount = 1.0f - (_currentTime / _maxTime);

        // Timing out counts as a rejection, so the callback gets false.
        if (_currentTime >= _maxTime)
        {
          _startTimer = false;
          _acceptResolutionCallback?.Invoke(false);
          _gameObject.SetActive(false);
        }
      }
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      _yesButton.onClick.RemoveListener(OnYesButtonClicked);
      _noButton.onClick.RemoveListener(OnNoButtonClicked);
    }

    public void ShowConfirmation(UIElementHandler<bool> acceptCallback)
    {
      _acceptResolutionCallback = acceptCallback;
      _startTimer = true;
      _currentTime = 0.0f;
      _gameObject.SetActive(true);
    }

    private void OnYesButtonClicked()
    {
      _startTimer = false;
      _acceptResolutionCallback?.Invoke(true);
      _gameObject.SetActive(false);
    }

    private void OnNoButtonClicked()
    {
      _startTimer = false;
      _acceptResolutionCallback?.Invoke(false);
      _gameObject.SetActive(false);
    }
  }
}
