using UnityEngine;

namespace Source.Core.Attributes
{
    /// <summary>
    /// This attribute can be used to see a field in the inspector window
    /// that you are prevented from editing.
    /// </summary>
    public sealed class ReadOnlyAttribute : PropertyAttribute
    {
        public ReadOnlyAttribute() { }
    }
}
