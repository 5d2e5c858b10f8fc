/// <summary>
/// contract for dialogs
/// </summary>
public interface IDialogInterface {
    /// <summary>
    /// Show the specified message with specified buttonType.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="buttonType">Button type.</param>
    void Show(string message, PlatformDialog.Type buttonType);

    /// <summary>
    /// Show the specified title, message with specified buttonType.
    /// </summary>
    /// <param name="title">Title.</param>
    /// <param name="message">Message.</param>
    /// <param name="buttonType">Button type.</param>
    void Show(string title, string message, PlatformDialog.Type buttonType);

    /// <summary>
    /// Changes the positive button label.
    /// </summary>
    /// <param name="positive">Positive button label.</param>
    void SetButtonLabel(string positive);

    /// <summary>
    /// Changes the buttons labels.
    /// </summary>
    /// <param name="positive">Positive button label.</param>
    /// <param name="negative">Negative button label.</param>
    void SetButtonLabel(string positive, string negative);

    /// <summary>
    /// Dismiss this dialog.
    /// </summary>
    void Dismiss();
}
