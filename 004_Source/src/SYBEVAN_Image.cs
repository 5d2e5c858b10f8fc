using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Image whose culling override does nothing.
/// </summary>
public class SYBEVAN_Image : Image
{
    /// <summary>
    /// Left empty so culling triggers no rebatch.
    /// </summary>
    public override void Cull(Rect clipRect, bool validRect)
    {
	// No rebatch here, let Unity handle it.
    }
}
