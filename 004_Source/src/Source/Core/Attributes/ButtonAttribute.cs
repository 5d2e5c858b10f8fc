/*
 * Marks a method with an optional label and a pixel spacing value, exposed read-only as Text and
 * Spacing.
 */
using System;

namespace Source.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, int pixelSpacing = 0)
        {
            Text = text;
            Spacing = pixelSpacing;
        }

        public string Text { get; private set; }
        public int Spacing { get; private set; }
    }
}
