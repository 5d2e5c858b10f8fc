/*
 * Converts integer milliseconds to float seconds: 1500 gives 1.5.
 */
using System.Runtime.CompilerServices;

public static class IntExtensions
  {
    public static float ToSeconds(this int value)
    {
      return value * 0.001f;
    }
  }
