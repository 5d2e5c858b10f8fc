// Stand-in for the Android LocalNotification plugin (no device here): keeps the scheduled notifications by ID until they are cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    private static readonly Dictionary<int, DateTime> _scheduled = new Dictionary<int, DateTime>();

    /// <summary>
    /// The time each scheduled notification is due, keyed by its ID.
    /// </summary>
    public static IReadOnlyDictionary<int, DateTime> Scheduled
    {
        get { return _scheduled; }
    }

    public static int SendNotification(int id, TimeSpan delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string soundName = null, string channel = "default")
    {
        lock (_scheduled)
        {
            _scheduled[id] = DateTime.UtcNow + delay;
        }
        return id;
    }

    public static void CancelNotification(int id)
    {
        lock (_scheduled)
        {
            _scheduled.Remove(id);
        }
    }
}
