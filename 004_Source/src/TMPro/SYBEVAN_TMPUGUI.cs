using UnityEngine;
using TMPro;

namespace TMPro
{
    /// <summary>
    /// Text whose culling override does nothing.
    /// </summary>
    public class SYBEVAN_TMPUGUI : TextMeshProUGUI
    {
        /// <summary>
        /// Left empty so culling triggers no rebatch.
        /// </summary>
        public override void Cull(Rect clipRect, bool validRect)
        {
	    // No rebatch here, let Unity handle it.
        }
    }
}
