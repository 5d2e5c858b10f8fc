/*
 * On initialization, optionally shows a message box built from the inspector-set title,
 * description, type and button texts through the injected IMessageBox.
 */
using Source.Core.Overlays;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Test.UI
{
    public sealed class TestGenericPopup : SYBEVANBehaviour, IInitialize
    {
        // Properties
        [SerializeField] private bool _showPopup;
        [SerializeField] private MessageBoxType _messageBoxType;
        [SerializeField] private string _title;
        [SerializeField, TextArea] private string _description;
        [SerializeField] private string _confirmText;
        [SerializeField] private string _cancelText;
        
        // Services
        private IMessageBox _messageBox;

        [Inject]
        private IMessageBox MessageBox
        {
            set => _messageBox = value;
        }

        public void Initialize()
        {
            if (_showPopup)
            {
                ShowPopup();
            }
        }

        private void ShowPopup()
        {
            // ShowPopup is passed as both the confirm and cancel callbacks, so if the message box
            // invokes either one, the same popup is shown again.
            _messageBox.Show(_title, _description, _messageBoxType, _confirmText, _cancelText, ShowPopup, ShowPopup);
        }
    }
}
