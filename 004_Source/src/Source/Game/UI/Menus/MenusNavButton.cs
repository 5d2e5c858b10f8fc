/*
 * A navigation button that, after the base press handling, fires a scroll transition request for
 * its serialized screen; Initialize is an empty virtual hook for subclasses.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.UI;
using Source.Game.UI.Signals;
using UnityEngine;

namespace Source.Game.UI.Menus
{
    /// <summary>
    /// Navigation bar button that scrolls the menus to its screen when pressed.
    /// </summary>
    public class MenusNavButton : SelectionButton, IInitialize
    {
        [SerializeField]
        private ScreenId _screenId;

        /// <summary>
        /// Protected so that subclasses can fire their own screen requests.
        /// </summary>
        [Inject]
        protected RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        public ScreenId ScreenId => _screenId;

        public virtual void Initialize()
        {
        }

        protected override void OnButtonPressed()
        {
            base.OnButtonPressed();

            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, _screenId, true);
        }
    }
}
