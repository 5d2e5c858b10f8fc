/*
 * Equality comparer for input keys that hands both equality and hashing to the Key type's own
 * Equals and GetHashCode.
 */
using System.Collections.Generic;

namespace Source.Game.UI.Menus.Settings
{
  internal class KeyActionComparer : IEqualityComparer<Source.Game.InputDevices.Key>
  {
    public bool Equals(Source.Game.InputDevices.Key x, Source.Game.InputDevices.Key y)
    {
      return x.Equals(y);
    }

    public int GetHashCode(Source.Game.InputDevices.Key key)
    {
      return key.GetHashCode();
    }
  }
}
