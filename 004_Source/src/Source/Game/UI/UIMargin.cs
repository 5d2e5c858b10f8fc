/*
 * Shows or hides this margin object whenever the injected navigation toggle signal fires: the
 * injector sets the signal, Initialize subscribes to it, each raised value sets the object active
 * or inactive, and OnDestroy unsubscribes.
 */
using Source.Game.UI.Menus;
using UnityEngine;
using UnityEngine.UI;


namespace Source.Game.UI
{
    public sealed class UIMargin : SYBEVAN.SYBEVANBehaviour, SYBEVAN.DependencyInjection.IInitialize
    {
        NavigationToggleSignal _navigationToggleSignal;

        [SYBEVAN.DependencyInjection.Inject]
        public NavigationToggleSignal NavigationToggleSignal { set { _navigationToggleSignal = value; } }

        public void Initialize()
        {
            // If the signal was not injected before Initialize, only an error is logged and the
            // margin never reacts to toggles.
            if (_navigationToggleSignal != null)
                _navigationToggleSignal.Event += OnNavigationToggleSignal;
            else
                LogError("Navigation toggle failed to inject! GameObject: {0}", name);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_navigationToggleSignal != null)
            {
                _navigationToggleSignal.Event -= OnNavigationToggleSignal;
                // Nulling the field makes any later OnDestroy skip the unsubscribe.
                _navigationToggleSignal = null;
            }
        }

        private void OnNavigationToggleSignal(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
