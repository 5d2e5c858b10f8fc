/*
 * Fills the rank section of the end-of-round screen. It shows the XP gained, a level slider
 * animated from the old rank and XP to the new ones, and a rank icon that can switch from the old
 * rank sprite to the new one. The slider is given GetXPToCompleteLevel, which reads level
 * thresholds from the injected data service; the sprites come from the injected rank atlas.
 * Initialize checks the services and Awake the serialized views, only by logging.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.WebServices;
using Source.Game.Atlases;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class RankContentsView : SYBEVANBehaviour, IInitialize
    {
        private const string RankPrefix = "Rank";

        private const string RankUpParam = "RankUp";

        [SerializeField]
        private AE_AnimateSlider _levelXPView;

        [SerializeField]
        private TMP_Text _xpGainText;

        [SerializeField]
        private AE_SwitchIcon _rankIcon;

        private IDataService _dataService;
        private IRankAtlas _rankAtlas;

        [Inject]
        public IDataService DataService
        {
            set
            {
                _dataService = value;
            }
        }

        [Inject]
        public IRankAtlas RankAtlas
        {
            set
            {
                _rankAtlas = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (_levelXPView == null)
            {
                LogError(
                    "_levelXPView is null!");
            }

            if (_xpGainText == null)
            {
                LogError(
                    "_xpGainText is null!");
            }

            if (_rankIcon == null)
            {
                LogError(
                    "_rankIcon is null!");
            }
        }

        public void Initialize()
        {
            if (_dataService == null)
            {
                LogError(
                    "_dataService is null!");
            }

            if (_rankAtlas == null)
            {
                LogError(
                    "_rankAtlas is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _dataService = null;
            _rankAtlas = null;
        }

        public void Populate(
            int oldRank,
            int newRank,
            int oldXP,
            int newXP)
        {
            if (_xpGainText != null)
            {
                // For example, 1200 to 1500 shows "+300". The plus sign is added whatever the
                // difference is.
                _xpGainText.text = "+" + (newXP - oldXP);
            }

            if (_levelXPView != null)
            {
                _levelXPView.Populate(
                    RankUpParam,
                    oldRank,
                    newRank,
                    oldXP,
                    newXP,
                    GetXPToCompleteLevel);
            }

            if (_rankIcon != null)
            {
                // The original sprite always shows the old rank.
                _rankIcon.originalSprite = _rankAtlas.GetSprite(
                    oldRank);

                // With no rank change, the level-up sprite equals the original, so any switch
                // shows the same icon.
                if (oldRank == newRank)
                {
                    _rankIcon.levelUpSprite = _rankIcon.originalSprite;
                }
                else
                {
                    _rankIcon.levelUpSprite = _rankAtlas.GetSprite(
                        newRank);
                }
            }
        }

        /// <summary>
        /// Threshold stored for the level itself, or 0 when the data service has no info for it.
        /// </summary>
        private int GetLevelXP(int level)
        {
            int xpRequired = 0;

            var levelInfo = _dataService.GetLevel(level);
            if (levelInfo != null)
            {
                xpRequired = levelInfo.XPRequireed;
            }

            return xpRequired;
        }

        /// <summary>
        /// Gives the threshold stored for the next level; for level 4 it returns level 5's
        /// XPRequireed. When level + 1 has no data, it falls back to the level's own threshold, and
        /// to 0 if that is missing too.
        /// </summary>
        private int GetXPToCompleteLevel(int level)
        {
            int xpRequired = 0;

            var nextLevel = level + 1;
            var levelInfo = _dataService.GetLevel(
                    nextLevel);

            if (levelInfo != null)
            {
                xpRequired = levelInfo.XPRequireed;
            }
            else
            {
                xpRequired = GetLevelXP(level);
            }

            return xpRequired;
        }
    }
}
