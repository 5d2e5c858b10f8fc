using System;
using UnityEngine;

namespace Source.Core.Attributes
{
    /// <summary>
    /// Makes a field based on the specified type.
    /// Useful to inspect assets in the inspector.
    /// or select UnityObjects of different type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class ObjectFieldAttribute : PropertyAttribute
    {
        public Type FieldType { get; set; }

        public ObjectFieldAttribute(Type fieldType)
        {
            this.FieldType = fieldType;
        }
    }
}
