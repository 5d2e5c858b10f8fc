using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class GameObjectExtensions
{
    /// <summary>
    /// This is a simple set layer that recurses throw its children
    /// </summary>
    public static void SetLayerRecursively(this GameObject go, int layer)
    {
        go.transform.SetLayerRecursively(layer);
    }
}
