using UnityEngine;

namespace Source.Core.Attributes
{
    /// <summary>
    /// Makes an enum flag field appear as a drop-down menu with checkboxes
    /// </summary>
    public sealed class EnumFlagAttribute : PropertyAttribute
    {
        public EnumFlagAttribute() { }
    }
}
