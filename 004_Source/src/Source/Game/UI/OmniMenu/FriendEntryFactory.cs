/*
 * Pools FriendEntry rows made from one prefab, starting with ten unless told otherwise.
 */
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.OmniMenu
{
    public sealed class FriendEntryFactory : MonoFactory<FriendEntry>
    {
        /// <inheritdoc />
        public FriendEntryFactory(FriendEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
