/*
 * Takes the in-game menu controller and the chat menu controller through injected properties, and
 * in LateInitialize logs an error for each one that is still null; it does nothing else with them.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Game.UI.Chat;

namespace Source.Game.UI.InGameMenu
{
    public sealed class InGameMenuInjector : SYBEVANBehaviour, ILateInitialize
    {
        private IInGameMenuController _ingameController;
        [Inject]
        public IInGameMenuController InGameController
        {
            get {return _ingameController;}
            set {_ingameController = value;}
        }

        private IChatMenuController _chatmenuController;
        [Inject]
        public IChatMenuController ChatMenuController
        {
            get
            {
                return _chatmenuController;
            }
            set
            {
                _chatmenuController = value;
            }
        }
        /// <summary>
        /// Only checks and logs; it does not retry resolving a missing reference.
        /// </summary>
        public void LateInitialize()
        {
            
            if (_ingameController == null)
            {
                LogError("In game menu controller reference not injected!");
            }
            if (_chatmenuController == null)
            {
                LogError("Chat menu controller reference not injected!");
            }
        }
    }
}
