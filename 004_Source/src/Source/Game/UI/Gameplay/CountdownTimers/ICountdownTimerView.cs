/*
 * Initialized, ticked view for a countdown: it shows text, toggles visibility and plays cues for
 * three, two, one, starting, fight, one minute left, overtime and round over.
 */
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
    public interface ICountdownTimerView : IInitialize, ITickable
    {
        void ShowCountdown(string text);
        void Display(bool show);
        void PlayThreeAudio();
        void PlayTwoAudio();
        void PlayOneAudio();
        void PlayStartingAudio();
        void PlayFightAudio();
        void PlayOneMinuteRemainingAudio();
        void PlayOvertimeAudio();
        void PlayRoundOverAudio();
    }
}
