/// <summary>
/// Invoked when a text popup finishes its animation
/// </summary>
public delegate void AnimationCompleteEvent(TextPopup instance);
