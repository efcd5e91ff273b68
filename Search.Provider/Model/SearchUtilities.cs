using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Search.Provider.Model
{
    /// <summary>
    /// Helper methods for processing strings.
    /// </summary>
    public static class SearchUtilities
    {
        /// <summary>
        /// Returns whether the given escaped <paramref name="words"/> are exactly all of the given <paramref name="keywords"/>.
        /// </summary>
        /// <param name="words">Escaped words.</param>
        /// <param name="keywords">Keywords to check.</param>
        /// <returns></returns>
        public static bool SearchKeywordMatchesEscapedWords(this string words, IEnumerable<string> keywords)
        {
            if (keywords == null)
                return false;
            // Make a string of delimited words for matching against the keywords given.
            string delimitedWords = AddDelimitersToString(words);

            foreach (string keyword in keywords)
            {
                // The keyword is escaped into the pattern and only anchored at its start, so
                // "cat" also matches "catalog"; every keyword must match somewhere.
                if (!Regex.IsMatch(delimitedWords, @"\b" + Regex.Escape(keyword), RegexOptions.IgnoreCase))
                {
                    return false;
                }
            }
            // An empty keyword list matches any text, even empty text.
            return true;
        }

        /// <summary>
        /// Splits the given combined string into a list of words.
        /// </summary>
        /// <param name="combined">String to add delimiters and split.</param>
        /// <returns></returns>
        public static IEnumerable<string> DivideStringIntoEscapedWords(this string combined)
        {
            // Make a string of delimited words for matching against the keywords given.
            string delimitedWords = AddDelimitersToString(combined);

            // Splitting on each non-word character yields empty entries wherever two delimiters
            // sit together or at either end.
            return Regex.Split(delimitedWords, @"\W");
        }

        private static string AddDelimitersToString(string notExpanded)
        {
            // Null or empty input becomes an empty string, so callers never see null.
            if (string.IsNullOrEmpty(notExpanded))
                return string.Empty;
            StringBuilder delimited = new StringBuilder(notExpanded.Length);
            bool isLastLetterCJK = false;
            foreach (char c in notExpanded)
            {
                // Every character after a CJK character is preceded by a space, so "中文x" becomes
                // "中 文 x" and each ideograph ends up as its own word.
                if (isLastLetterCJK)
                {
                    delimited.Append(' ');
                }
                // These are the CJK Unified Ideographs, Extension A and Compatibility Ideographs
                // blocks; characters outside them, including kana and hangul, stay joined to their
                // neighbours.
                bool isCJK = (c >= '\u4E00' && c <= '\u9FFF') || (c >= '\u3400' && c <= '\u4DFF') || (c >= '\uF900' && c <= '\uFAFF');
                if (isCJK)
                {
                    // A space goes before the first CJK character of a run unless it starts the
                    // string, so "ab中" becomes "ab 中".
                    if (delimited.Length > 0 && !isLastLetterCJK)
                    {
                        delimited.Append(' ');
                    }
                    isLastLetterCJK = true;
                }
                else
                {
                    isLastLetterCJK = false;
                }
                delimited.Append(c);
            }
            return delimited.ToString();
        }
    }
}
