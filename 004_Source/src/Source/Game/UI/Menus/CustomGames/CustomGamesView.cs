/*
 * Switches the custom games menu between its create and join panels using two tab buttons. It also
 * fills the create panel's friend invite list when the menu opens and clears it when the menu
 * closes. _isInCreateScreen records which panel is shown, and Awake opens on the create panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.CustomGames
{
    public sealed class CustomGamesView : MenuView
    {
        [SerializeField]
        private Button _createNavButton;

        [SerializeField]
        private TextMeshProUGUI _createNavText;

        [SerializeField]
        private Button _joinNavButton;

        [SerializeField]
        private TextMeshProUGUI _joinNavText;

        [SerializeField]
        private CreateCustomGameController _createCustomGameController;

        [SerializeField]
        private JoinCustomGameController _joinCustomGameController;

        /// <summary>
        /// Gray text marks the tab whose panel is hidden, and white text marks the tab whose panel
        /// is shown.
        /// </summary>
        private Color UnselectedButtonTextColor = new Color(0.6f, 0.6f, 0.6f);
        private Color SelectedButtonTextColor = Color.white;
        /// <summary>
        /// Starts false so that the create tab call in Awake gets past its guard and runs.
        /// </summary>
        private bool _isInCreateScreen = false;

        protected override void Awake()
        {
            base.Awake();

            if (_createNavButton != null)
            {
                _createNavButton.onClick.AddListener(OnCreateNavButtonClicked);
            }
            else
            {
                LogError($"{nameof(_createNavButton)} is null!");
            }

            if (_createNavText == null)
            {
                LogError($"{nameof(_createNavText)} is null!");
            }

            if (_joinNavButton != null)
            {
                _joinNavButton.onClick.AddListener(OnJoinNavButtonClicked);
            }
            else
            {
                LogError($"{nameof(_joinNavButton)} is null!");
            }

            if (_joinNavText == null)
            {
                LogError($"{nameof(_joinNavText)} is null!");
            }

            if (_createCustomGameController == null)
            {
                LogError($"{nameof(_createCustomGameController)} is null!");
            }

            if (_joinCustomGameController == null)
            {
                LogError($"{nameof(_joinCustomGameController)} is null!");
            }

            // Sets the starting state, with the create panel active and the join panel hidden.
            OnCreateNavButtonClicked();
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            base.OnMenuTransitionIn(menuContext);
            // Fills the invite list each time the menu opens; OnMenuTransitionOut clears it.
            _createCustomGameController.Populate();
        }
        protected override void OnMenuTransitionOut()
        {
            base.OnMenuTransitionOut();
            _createCustomGameController.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_createNavButton != null)
            {
                _createNavButton.onClick.RemoveListener(OnCreateNavButtonClicked);
            }

            if (_joinNavButton != null)
            {
                _joinNavButton.onClick.RemoveListener(OnJoinNavButtonClicked);
            }
        }

        private void OnCreateNavButtonClicked()
        {
            // Pressing the tab that is already shown does nothing.
            if (_isInCreateScreen)
            {
                return;
            }

            _createCustomGameController.gameObject.SetActive(true);
            _createNavText.color = SelectedButtonTextColor;
            // The shown tab's button is disabled and the other one is enabled, so only the hidden
            // panel's tab can be pressed.
            _createNavButton.interactable = false;

            _joinCustomGameController.gameObject.SetActive(false);
            _joinNavText.color = UnselectedButtonTextColor;
            _joinNavButton.interactable = true;

            _isInCreateScreen = true;
        }

        private void OnJoinNavButtonClicked()
        {
            if (!_isInCreateScreen)
            {
                return;
            }

            _createCustomGameController.gameObject.SetActive(false);
            _createNavText.color = UnselectedButtonTextColor;
            _createNavButton.interactable = true;

            _joinCustomGameController.gameObject.SetActive(true);
            _joinNavText.color = SelectedButtonTextColor;
            _joinNavButton.interactable = false;

            _isInCreateScreen = false;
        }
    }
}
