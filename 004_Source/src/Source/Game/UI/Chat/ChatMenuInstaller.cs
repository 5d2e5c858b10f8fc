using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Chat
{
    /// <summary>
    /// MonoInstaller for the chat menu. Bindings are used to inject dependencies
    /// into dependent objects when constructing them
    /// </summary>
    public sealed class ChatMenuInstaller : MonoInstaller
    {
        [SerializeField] private ChatMenuView       _chatMenuPrefab;
        [SerializeField] private ChatEntry _chatEntryPrefab;
        [SerializeField] private int                _chatEntryPoolSize = 10;

        public override void InstallBindings( IContainer container )
        {
            //===============================================
            // Bind the factory pool for history generation
            //===============================================
            ChatEntryFactory factory = new ChatEntryFactory(_chatEntryPrefab, _chatEntryPoolSize );
            // A single pool shared by every injected consumer. The controller reads its Objects
            // list when resizing entries, so the pool must expose every entry it has created.
            container.Bind<IFactory<ChatEntry>>().AsSingle( factory );

            //========================================================
            // Bind the prefab and create it as dependency in this container
            // during runtime and have it injected
            //========================================================
            container.Bind<IChatMenuView>().AsPrefab( _chatMenuPrefab );

            //============
            // Controllers
            //============
            container.Bind<IChatMenuController>().AsSingle<ChatMenuController>().WithArguments( _chatEntryPrefab ).NonLazy();

            // Signals
            container.BindSelf<HideChatMenuSignal>();
            container.BindSelf<ShowPlayerChatMessageSignal>();
        }
    }
}
