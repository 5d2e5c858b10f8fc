/*
 * A pool of chat entries that survive scene loads: after base initialization, each object in the
 * pool collection is marked DontDestroyOnLoad.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.UI.Chat
{
    public sealed class ChatEntryFactory : MonoFactory<ChatEntry>
    {
        public ChatEntryFactory(ChatEntry entry, int defaultSize) : base(entry, defaultSize)
        { }

        public override void Initialize()
        {
            base.Initialize();

            foreach (ChatEntry entry in _objects)
            {
                Object.DontDestroyOnLoad(entry.gameObject);
            }
        }
    }
}
