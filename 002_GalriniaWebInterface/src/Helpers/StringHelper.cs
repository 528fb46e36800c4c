/*
 * Copies a non-null string into a new instance via String.Copy and returns null for null input.
 */
using System;

namespace Galrinia.WebInterface.Helpers
{
    public class StringHelper
    {
        public static string StringCopy(string source)
        {
            if (source != null)
                return String.Copy(source);

            return null;
        }
    }
}
