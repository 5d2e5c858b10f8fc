using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Installers;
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
        #endregion

        #region MonoInstaller
        public override void InstallBindings(IContainer container)
        {
            // Services
            container.Bind<IMessageBox>().AsPrefab(_messageBoxPrefab);
        }
        #endregion
    }
}
