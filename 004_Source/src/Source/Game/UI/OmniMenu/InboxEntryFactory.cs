/*
 * Builds InboxEntry instances from a prefab, starting with ten unless another initial size is
 * passed.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.UI.OmniMenu
{
    public sealed class InboxEntryFactory : MonoFactory<InboxEntry>
    {
        /// <inheritdoc />
        public InboxEntryFactory(InboxEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
