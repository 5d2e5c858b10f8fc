using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.UI.OtherMenus;
using UnityEngine;

namespace Source.Core.Overlays
{
    /// <summary>
    /// Binds the dialog to its interface from the prefab.
    /// </summary>
    public sealed class MessageBoxInstaller : MonoInstaller
    {
        #region Serialized Fields
        [SerializeField]
        private MessageBox _messageBoxPrefab;
        [SerializeField]
        private OtherMenuSystem _otherMenuSystemPrefab;
        #endregion

        #region MonoInstaller
        public override void InstallBindings(IContainer container)
        {
            // Services
            container.Bind<IMessageBox>().AsPrefab(_messageBoxPrefab);
            // The overlay menus (alias, ID login) open over every scene, so project services such
            // as the tutorial and the boot can open them.
            container.BindSelf<OtherMenuOpenedSignal>();
            container.BindSelf<OtherMenuClosedSignal>();
            container.Bind<OtherMenuSystem>().AsPrefab(_otherMenuSystemPrefab, true);
        }
        #endregion
    }
}
