/*
 * Helpers that pull text out of a regex Match and return null instead of an empty value when a
 * group is absent or captured nothing.
 */
namespace Linkify.utility
{
    using System.Text.RegularExpressions;

    public static class RxHelper
    {
        /// <summary>
        /// Convert a CaptureCollection to a string array; NULL if it's empty
        /// </summary>
        public static string[] ToStrings(CaptureCollection captures)
        {
            // Collects every capture of a repeated group; (\w)+ on "ab" gives "a" and "b".
            if (captures == null || captures.Count == 0)
                return null;
            string[] sa = new string[captures.Count];
            for(int i=0; i<captures.Count; i++)
                sa[i] = captures[i].Value;
            return sa;
        }

        /// <summary>
        /// A null name picks group 1 when the pattern has any capture group, otherwise the whole
        /// match. A group with no captures, such as one from a failed match or one that did not
        /// take part, gives null.
        /// </summary>
        public static Group GetNamedGroup(Match m, string name)
        {
            Group g = null;
            if (name != null)
            {
                g = m.Groups[name];
            }
            else
            {
                if (m.Groups.Count > 1)
                    g = m.Groups[1];
                else
                    g = m.Groups[0];
            }
            if (g.Captures.Count == 0)
                return null;
            else
                return g;
        }
        /// <summary>
        /// Retrieve a value from a Match object, or null if it's not present.
        /// </summary>
        /// <param name="m">M.</param>
        /// <param name="name">Name.</param>
        public static string GetValue(Match m, string name)
        {
            if (m == null)
                return null;
            Group g = GetNamedGroup(m, name);
            if (g == null)
                return null;
            return g.Value;
        }

        public static string GetValue(Match m)
        {
            return GetValue(m, null);
        }

        public static string[] GetValues(Match m, string name)
        {
            if (m == null)
                return null;
            Group g = GetNamedGroup(m, name);
            if (g == null)
                return null;
            return ToStrings(g.Captures);
        }
    }
}
