/*
 * Compares strings with string.Equals and string.GetHashCode, so matching is ordinal and
 * case-sensitive; a null x or a null key throws NullReferenceException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Source.Core.ResourceServices
{
    public sealed class StringComparer : IEqualityComparer<string>
    {
        public StringComparer()
        {

        }

        public bool Equals(string x, string y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(string obj)
        {
            return obj.GetHashCode();
        }
    }
}
