/*
 * Fluent wrapper over string.Join, which treats null elements as empty strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.KzdLib.Foundation
{
    public static class StringExtension
    {
        public static string JoinStrings(this IEnumerable<string> source, string separator)
        {
            return string.Join(separator, source);
        }
    }
}
