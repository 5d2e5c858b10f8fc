using System;
using SYBEVAN;
using SYBEVAN.DependencyInjection;

namespace Source.Game.UI.OtherMenus
{
    /// <summary>
    /// A popup that OtherMenuSystem opens one at a time over the menus. Its prefab's context injects
    /// it, which runs Initialize; disposing the context runs Dispose.
    /// </summary>
    public abstract class OtherMenu : SYBEVANBehaviour, IInitialize, IDisposable
    {
        #region Dependency Injection

        // Protected so the injector, which reads the runtime type's properties, finds it on every
        // menu type.
        [Inject]
        protected OtherMenuSystem OtherMenuSystem { get; set; }

        #endregion

        #region IInitialize

        public virtual void Initialize()
        {
        }

        #endregion

        #region IDisposable

        public virtual void Dispose()
        {
        }

        #endregion

        #region Other Menu

        /// <summary>
        /// Opens another menu in place of this one.
        /// </summary>
        protected T Open<T>() where T : OtherMenu
        {
            return OtherMenuSystem != null ? OtherMenuSystem.Open<T>() : null;
        }

        /// <summary>
        /// Closes this menu: through the system while it is the open menu, else by destroying it.
        /// </summary>
        public void Close()
        {
            if (OtherMenuSystem != null && OtherMenuSystem.OpenMenu == this)
            {
                OtherMenuSystem.Close();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        #endregion
    }
}
