/*
 * Pooled popup text that plays an animator trigger and reports when its animation has finished.
 * PlayAnimation marks it unfinished, and EndPopupAnimation, called through an animation-event
 * relay, raises AnimationComplete and then marks it finished.
 */
using SYBEVAN.DependencyInjection.Factories;
using TMPro;
using UnityEngine;

public class TextPopup : MonoPoolable
{
  public event AnimationCompleteEvent AnimationComplete;

  public bool IsFinishedPlaying => _isFinishedPlaying;

  [SerializeField] private Animator _animator = null;
  [SerializeField] private TextMeshProUGUI _text = null;

  private bool _isFinishedPlaying = false;

  public void PlayAnimation()
  {
    if (_animator != null)
    {
      // Without an animator, the finished flag is not reset.
      _isFinishedPlaying = false;
      _animator.SetTrigger("Popup");
    }
  }

  public void SetText(string text)
  {
    if (_text != null)
    {
      _text.text = text;
    }
  }
   
  public void EndPopupAnimation()
  {
    // Handlers run before the flag is set, so inside them IsFinishedPlaying still reads false.
    AnimationComplete?.Invoke(this);
    _isFinishedPlaying = true;
  }
}
