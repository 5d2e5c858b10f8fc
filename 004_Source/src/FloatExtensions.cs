/*
 * Converts millisecond floats to seconds, formats a second count as minutes and two-digit seconds,
 * and tests for approximate zero.
 */
using JetBrains.Annotations;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class FloatExtensions
  {
    public static float ToSeconds(this float value)
    {
      return value * 0.001f;
    }

    public static string ToTime(this float time)
    {
      TimeSpan t = TimeSpan.FromSeconds((double) time); 
      // Uses only the minutes component, so hours drop out: 3725 seconds gives "2:05".
      return string.Format("{0:D1}:{1:D2}", (object) t.Minutes, (object) t.Seconds);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsZero(this float value)
    {
      return Mathf.Approximately(value, 0f);
    }
  }
