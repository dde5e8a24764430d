using System;

namespace NLog.Conditions
{
    /// <summary>
    /// Condition methods container.
    /// </summary>
    [ConditionMethodsAttribute()]
    public class ConditionMethods
    {
        /// <summary>
        /// Compares two values for equality.
        /// </summary>
        /// <param name="o1">The first value.</param>
        /// <param name="o2">The second value.</param>
        /// <returns>True when the values are equal, false otherwise.</returns>
        [ConditionMethodAttribute("equals")]
        public static bool Equals2(object o1, object o2)
        {
            // Equality follows o1's own Equals override. A null o1 throws a NullReferenceException
            // instead of returning false.
            return o1.Equals(o2);
        }

        /// <summary>
        /// Determines whether the second string occurs within the first one.
        /// </summary>
        /// <param name="s1">String to search in.</param>
        /// <param name="s2">String to search for.</param>
        /// <returns>The result of <c>s1.IndexOf(s2) &gt;= 0</c>.</returns>
        [ConditionMethodAttribute("contains")]
        public static bool Contains(string s1, string s2)
        {
            // This is a case-sensitive search using the current culture. An empty s2 always
            // matches.
            return s1.IndexOf(s2) >= 0;
        }

        [ConditionMethodAttribute("starts-with")]
        public static bool StartsWith(string s1, string s2)
        {
            // The comparison is case-sensitive and uses the current culture. A null s1 throws.
            return s1.StartsWith(s2);
        }

        [ConditionMethodAttribute("ends-with")]
        public static bool EndsWith(string s1, string s2)
        {
            return s1.EndsWith(s2);
        }

        [ConditionMethodAttribute("length")]
        public static int Length(string s)
        {
            // Counts UTF-16 code units, not visible characters.
            return s.Length;
        }
    }
}
