/*
 * Pool factory for invite rows; it hands the prefab and an initial size, ten by default, to
 * MonoFactory.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.UI.InviteFriends
{
  public sealed class FriendInviteEntryFactory : MonoFactory<FriendInviteEntry>
  {
    public FriendInviteEntryFactory(FriendInviteEntry prefab, int initialSize = 10) : base(prefab, initialSize)
    {
    }
  }
}
