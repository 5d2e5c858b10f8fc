/*
 * A lobby selection button that shows its panel when selected and hides it when deselected.
 * Initialize decides its visibility. A Summary button is active only when the injected round-end
 * stats exist with a result other than Invalid and the build's feature settings enable the lobby
 * summary. Buttons of other types keep their current active state.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.ArmajetClientService;
using Source.Core.Settings;
using Source.Core.UI;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbyNavigationButton
        : SelectionButton,
            IInitialize
    {
        private BuildSettings _buildSettings;
        private RoundEndStats _roundEndStats;

        [SerializeField]
        private GameObject _panel;

        [SerializeField]
        private LobbyButtonType _buttonType;

        [Inject]
        public BuildSettings BuildSettings
        {
            set
            {
                _buildSettings = value;
            }
        }

        [Inject]
        public RoundEndStats RoundEndStats
        {
            set
            {
                _roundEndStats = value;
            }
        }

        public LobbyButtonType LobbyButtonType => _buttonType;

        protected override void Awake()
        {
            base.Awake();

            if (_panel == null)
            {
                LogError(
                    "Panel reference not set! GameObject: {0}",
                    name);
            }
        }

        public void Initialize()
        {
            ShowButton();
        }

        public void ShowButton()
        {
            // Null stats count as having no round to summarise.
            bool displaySummary = _roundEndStats != null
                && _roundEndStats.RoundResult != RoundResult.Invalid;

            if (_buttonType == LobbyButtonType.Summary)
            {
                // Because of short-circuiting, the build settings are read only when there is a
                // round result to show.
                gameObject.SetActive(
                    displaySummary
                        && _buildSettings.FeatureSettings.LobbySummary);
            }
        }

        public override void Select()
        {
            base.Select();

            // Select and Deselect both need _panel assigned; Awake only logs when it is missing.
            _panel.SetActive(true);
        }

        public override void Deselect()
        {
            base.Deselect();

            _panel.SetActive(false);
        }
    }
}
