/*
 * Defines the DebugButton marker attribute, which tags scripter methods as menu entries, and the
 * base class for debug menus. DebugView parents a menu through Configure before each Display. By
 * default a menu is labelled with its type name, is not a pop-up, and shows or hides by toggling
 * its GameObject. Subclasses override MenuItemName, Popup and Display to change this.
 */
using System;

namespace Source.Core.Debugging
{
    /// <summary>
    /// Carries no data; only its presence on a public method matters.
    /// </summary>
    public class DebugButton : Attribute
    {
        public DebugButton()
        {
        }
    }

    public abstract class DebugMenu : SYBEVAN.SYBEVANBehaviour, IDebugMenu, SYBEVAN.DependencyInjection.IInitialize, Source.Game.UI.IDisplayable
    {
        /// <summary>
        /// _panelParent is the menu container inside the panel and _canvasParent is the canvas
        /// itself; both are set by Configure.
        /// </summary>
        protected UnityEngine.Transform _panelParent;

        protected UnityEngine.Transform _canvasParent;

        [UnityEngine.SerializeField]
        protected UnityEngine.CanvasGroup _canvasGroup;

        protected DebugMenu()
        {
        }

        #region IDebugMenu

        public virtual string MenuItemName
        {
            get
            {
                string name = string.Empty;

                var type = this.GetType();

                if (type != null)
                {
                    name = type.Name;
                }

                return name;
            }
        }

        public bool Visible
        {
            get
            {
                // Reads the object's own active flag, so a menu reports visible even when a parent
                // is inactive.
                return this.gameObject.activeSelf;
            }
        }

        public virtual bool Popup
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region IInitialize

        public virtual void Initialize()
        {
            if (_canvasGroup == null)
            {
                this.LogError("Canvas group reference not set! GameObject: {0}", this.name);
            }
        }

        #endregion

        public void Configure(UnityEngine.Transform panelParent, UnityEngine.Transform canvasParent)
        {
            _panelParent = panelParent;
            _canvasParent = canvasParent;

            if (_transform != null)
            {
                // Re-parenting happens before the null checks, so a null panel parent moves the
                // menu to the scene root.
                _transform.SetParent(_panelParent, false);
            }

            if (_panelParent == null)
            {
                this.LogError("Panel parent reference not found! GameObject: {0}", this.name);
            }

            if (_canvasParent == null)
            {
                this.LogError("Canvas parent reference not found! GameObject: {0}", this.name);
            }
        }

        #region IDisplayable

        public virtual void Display(bool show = true)
        {
            this.gameObject.SetActive(show);
        }

        #endregion
    }
}
