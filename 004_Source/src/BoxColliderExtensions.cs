/*
 * Builds an axis-aligned world Bounds for a BoxCollider from its transform's position and lossy
 * scale. A null collider or transform yields a unit box at the origin, logged when a logger is
 * passed.
 */
using SYBEVAN.Logging;
using UnityEngine;

public static class BoxColliderExtensions
{
    public static Bounds GetWorldSpaceBounds(this BoxCollider boxCollider, ISBMLog logger = null)
    {
        bool shouldReturnFallbackImmediately = false;

        if (boxCollider == null)
        {
            shouldReturnFallbackImmediately = true;
            logger?.LogError("boxCollider is null in GetWorldSpaceBounds");
        }
        else if (boxCollider.transform == null)
        {
            shouldReturnFallbackImmediately = true;
            logger?.LogError("boxCollider.transform is null in GetWorldSpaceBounds");
        }

        if (shouldReturnFallbackImmediately)
        {
            return new Bounds(Vector3.zero, Vector3.one);
        }

        var boxTransform = boxCollider.transform;
        var lossyScale = boxTransform.lossyScale;
        // Position (5,0,0), center (0,1,0) and lossy scale (2,2,2) give world center (5,2,0); a
        // unit size becomes (2,2,2).
        var worldCenter = boxTransform.position + Vector3.Scale(boxCollider.center, lossyScale);
        var worldSize = Vector3.Scale(boxCollider.size, lossyScale);

        return new Bounds(worldCenter, worldSize);
    }
}
