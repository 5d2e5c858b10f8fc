/*
 * Turns presses of this selection button into a BackButtonPressedSignal fire; the handler is
 * attached in Initialize and removed in OnDestroy.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.UI;
using Source.Game.UI.Signals;

namespace Source.Game.UI.Menus
{
    public class MenusBackButton : SelectionButton, IInitialize
    {
        private BackButtonPressedSignal _backButtonPressedSignal;

        [Inject]
        public BackButtonPressedSignal BackButtonPressedSignal { set { _backButtonPressedSignal = value; } }

        public void Initialize()
        {
            ButtonPressed += PressedHandler;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            ButtonPressed -= PressedHandler;
        }


        public void PressedHandler(SelectionButton button)
        {
            // With no injected signal, a press does nothing.
            if (_backButtonPressedSignal != null)
            {
                _backButtonPressedSignal.Fire();
            }
        }
    }
}
