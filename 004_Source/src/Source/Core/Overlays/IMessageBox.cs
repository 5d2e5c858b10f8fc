using Source.Core.WebServices.Responses;
using System;

namespace Source.Core.Overlays
{
    public delegate void MessageCallbackHandler();

    /// <summary>
    /// The int values follow declaration order, so inserting a member shifts every later value.
    /// </summary>
    public enum MessageBoxType : int
    {
        /// <summary>
        /// Closes the MessageBox
        /// </summary>
        X,
        /// <summary>
        /// Confirms and closes the MessageBox
        /// </summary>
        Confirm,
        /// <summary>
        /// Confirms or Cancels and closes the MessageBox
        /// </summary>
        ConfirmCancel,
        /// <summary>
        /// Confirms and closes the MessageBox or Cancels for a call back to try again
        /// </summary>
        ConfirmX,
        /// <summary>
        /// Confirms and closes the MessageBox or Cancels for a call back to try again
        /// </summary>
        ConfirmCancelX
    }
    public interface IMessageBox
    {
        bool Visible { get; }
        MessageBoxType Type { get; set; }
        /// <summary>
        /// Default button labels are uppercase literals; callbacks may be null, in which case
        /// pressing the button only closes the box.
        /// </summary>
        void Show(string title, string description, MessageBoxType type = MessageBoxType.Confirm, string confirmText = "CONFIRM", string cancelText = "CANCEL", MessageCallbackHandler confirmCallback = null, MessageCallbackHandler cancelCallback = null);
        /// <summary>
        /// Two overloads let callers report either a full response or a bare error code.
        /// </summary>
        void ShowServerError(Response response);
        void ShowServerError(int errorCode);
        void Close();
        void UpdateDescription(string description);
    }
}
