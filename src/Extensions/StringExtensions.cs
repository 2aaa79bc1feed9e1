/*
 * True when the value matches any given value, compared ordinally and ignoring case; an empty list
 * of values gives false.
 */
using System;
using System.Linq;

namespace SetupHelper.Extensions
{
    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string value, params string[] values)
        {
            return values.Any(v => string.Equals(value, v, StringComparison.OrdinalIgnoreCase));
        }
    }
}
