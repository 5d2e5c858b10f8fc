using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
using Source.Game.UI.OtherMenus;
using UnityEngine;
using UnityEngine.UI;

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
        [SerializeField]
        private BlockingMessage _blockingMessagePrefab;
        #endregion

        #region MonoInstaller
        public override void InstallBindings(IContainer container)
        {
            // Services: the dialog outlives the scene that first asks for it, as the menus confirm
            // through the box made during boot.
            container.Bind<IMessageBox>().AsPrefab(_messageBoxPrefab, true);
            // The overlay menus (alias, ID login) open over every scene, so project services such
            // as the tutorial and the boot can open them; their messages need the blocking message
            // there too (the Menus scene binds its own over it).
            container.BindSelf<OtherMenuOpenedSignal>();
            container.BindSelf<OtherMenuClosedSignal>();
            container.Bind<OtherMenuSystem>().AsPrefab(_otherMenuSystemPrefab, true);
            container.Bind<BlockingMessage>().AsPrefab(_blockingMessagePrefab, true);
        }
        #endregion
    }
}
