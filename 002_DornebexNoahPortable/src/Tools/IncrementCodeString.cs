/*
 * Produces the next code in a sequence by incrementing a string like an odometer. The shape of the
 * start code picks the alphabet: all digits, uppercase letters A–Z only, or a fixed prefix
 * followed by trailing digits. The chosen alphabet is then applied to current. Every mode ends in
 * IncrementCodeByPattern, which carries from the rightmost character leftwards and lengthens the
 * string when every position wraps.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Dornebex.Noah.Portable.Tools
{
    public static class IncrementCodeString
    {
        /// <summary>
        /// The lazy prefix plus trailing digits splits "INV-099" into "INV-" and "099". A pure
        /// number also matches, which is why the number test runs first.
        /// </summary>
        static readonly Regex exIsAlphanumeric = new Regex(@"^(.*?)(\d+)$", RegexOptions.Compiled);
        static readonly Regex exIsNumber = new Regex(@"^\d+$", RegexOptions.Compiled);
        /// <summary>
        /// Only uppercase letters count as text, so lowercase or mixed letter codes with no
        /// trailing digits get null.
        /// </summary>
        static readonly Regex exIsText = new Regex(@"^[ABCDEFGHIJKLMNOPQRSTUVWXYZ]+$", RegexOptions.Compiled);

        static readonly string textCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        static readonly string numberCharacters = "0123456789";

        public static string IncementCode(string start, string current)
        {
            if (exIsNumber.IsMatch(start))
            {
                return IncementNumberCode(current);
            }
            else if (exIsAlphanumeric.IsMatch(start))
            {
                // The match is taken on current, not start. If current has no trailing digits,
                // both groups are empty and the result is "1".
                var match = exIsAlphanumeric.Match(current);

                return match.Groups[1].Value + IncementNumberCode(match.Groups[2].Value);
            }
            else if (exIsText.IsMatch(start))
            {
                return IncementTextCode(current);
            }

            return null;
        }

        static string IncementTextCode(string current)
        {
            return IncrementCodeByPattern(textCharacters, current, 0);
        }

        static string IncementNumberCode(string current)
        {
            return IncrementCodeByPattern(numberCharacters, current, 1);
        }

        /// <summary>
        /// fillCharacter indexes pattern for the character prepended on full overflow: index 1
        /// turns "99" into "100", and index 0 turns "ZZ" into "AAA".
        /// </summary>
        static string IncrementCodeByPattern(string pattern, string current, int fillCharacter)
        {
            current = current.Trim();

            StringBuilder sb = new StringBuilder();
            sb.Append(current);

            bool notIncremented = true;
            for (int i = sb.Length - 1; i >= 0; i--)
            {
                // A character not in pattern gives -1, so it is replaced by pattern[0] and the
                // carry stops there.
                var index = pattern.IndexOf(sb[i]);
                if (index < pattern.Length - 1)
                {
                    sb[i] = pattern[index + 1];
                    notIncremented = false;
                    break;
                }
                else
                {
                    // A wrapped position resets to the first character and the carry moves left,
                    // e.g. "129" becomes "120" and then "130".
                    sb[i] = pattern[0];
                }
            }

            // Reached only when every position wrapped, including an empty string after Trim, so
            // "" becomes "1" or "A".
            if (notIncremented)
            {
                sb.Insert(0, pattern[fillCharacter]);
            }

            return sb.ToString();
        }
    }
}
