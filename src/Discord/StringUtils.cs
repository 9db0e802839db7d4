// Project type: string helpers.
using System;
using System.Text;

namespace Discord
{
    public static class StringUtils
    {
        private static string[] s_IntStrings = new string[1024];

        /// <summary>
        /// Applies the function to every character in place and returns the result.
        /// </summary>
        public static string ExecuteOnCharacters(StringBuilder builder, Func<char, char> function)
        {
            for (int i = 0; i < builder.Length; ++i)
            {
                builder[i] = function(builder[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// ToString without allocating again for 0 to 1023, whose strings are kept once made.
        /// </summary>
        public static string ToStringLookup(this int value)
        {
            if (value < 0 || value >= s_IntStrings.Length)
                return value.ToString();

            string text = s_IntStrings[value];
            if (text == null)
            {
                text = value.ToString();
                s_IntStrings[value] = text;
            }
            return text;
        }
    }
}
