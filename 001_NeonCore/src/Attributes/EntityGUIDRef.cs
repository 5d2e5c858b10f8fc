using System;

namespace Neon.Core.Attributes
{
    /// <summary>
    /// Marks a string field that holds the GUID of another entity in the entity table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class EntityGUIDRef : Attribute
    {
    }
}
