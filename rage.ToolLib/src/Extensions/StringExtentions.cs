/*
 * Adds a Replace overload that finds oldValue under any StringComparison, such as one that ignores
 * case, and copies the text between matches into a StringBuilder.
 */
using System;
using System.Linq;
using System.Text;

namespace rage.ToolLib.Extensions
{
    public static class StringExtentions
    {
        //Allows a string to be replaced using other StringComparision methods that ignores casing
        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparison)
        {
            // An empty oldValue returns the input unchanged; otherwise IndexOf would match at the
            // same spot every time and the loop would not advance.
            if (oldValue != null && oldValue.Length == 0)
                return str;

            StringBuilder sb = new StringBuilder();

            int previousIndex = 0;
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                index += oldValue.Length;

                previousIndex = index;
                // The search resumes after the match, so inserted text is never rescanned:
                // replacing "a" with "aa" in "Aa", ignoring case, gives "aaaa".
                index = str.IndexOf(oldValue, index, comparison);
            }
            // Appends the text after the last match, or the whole string when nothing matched.
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }
    }
}
