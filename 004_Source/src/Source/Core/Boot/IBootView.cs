/*
 * Defines what a boot screen view offers: two login-button events for listeners to subscribe to,
 * calls that update the progress value and its title or description text, and calls that show or
 * hide the boot UI or toggle the login panel.
 */
namespace Source.Core.Boot
{
    public delegate void BootButtonPressed();

    public interface IBootView
    {
        event BootButtonPressed GuestLoginPressed;
        event BootButtonPressed MidatorLoginPressed;
		
        void UpdateProgress(string title, string description, float progress);
        void UpdateDescription(string description);
        void UpdateProgress(float progress);

        void ToggleLoginPanel(bool enabled);
        void ShowBootUI();
        void HideBootUI();
    }
}
