/*
 * String helpers for translation, formatting, and cleaning phone numbers and lists. Phone text is
 * reduced to keypad digits, whitespace and newlines are flattened, and list separators are
 * rewritten to the current culture's character. Translate checks a flag computed once when the
 * class is first used to decide whether it may reach the WPF-based translation manager. The phone,
 * list and newline helpers turn null or empty input into an empty string, while Truncate returns
 * null unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Shared.Localizations;

namespace Shared.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The translations are WPF resources; where WPF is absent (Mono) the text stays untranslated.
        /// </summary>
        private static readonly bool fTranslationsAvailable =
            Type.GetType("System.Windows.ResourceDictionary, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null;

        public static string Translate(this string key, string defaultValue = null)
        {
            if (!fTranslationsAvailable)
            {
                // Without WPF, a non-empty defaultValue wins; otherwise the key itself is shown.
                return string.IsNullOrEmpty(defaultValue) ? key : defaultValue;
            }
            return TranslateWithManager(key, defaultValue);
        }

        /// <summary>
        /// Kept out of line so that compiling Translate does not load TranslationManager; it is
        /// touched only when translations are available.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string TranslateWithManager(string key, string defaultValue)
        {
            return TranslationManager.Instance.Translate(key, defaultValue);
        }

        public static string Truncate(this string str, int maxLength)
        {
            // Shorter strings and null are returned as they are.
            if (str != null && str.Length > maxLength)
            {
                return str.Substring(0, maxLength);
            }

            return str;
        }

        public static string Apply(this string str, params object[] args)
        {
            return string.Format(str, args);
        }

        public static string AddTitle(this string value, string title)
        {
            // {2} is the newline, so the output starts and ends with a newline and has rule lines
            // above the title, between title and value, and below the value.
            return ("{2}=======================================================================" +
                   "{2}{0}" +
                   "{2}=======================================================================" +
                   "{2}{1}" +
                   "{2}=======================================================================" +
                   "{2}").Apply(title, value, Environment.NewLine);
        }

        /// <summary>
        /// Maps letters to phone keypad digits, then drops every non-digit; "tel:+1-800-FLOWERS"
        /// becomes "18003569377".
        /// </summary>
        public static string PhoneNumeralsOnly(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            /* From docs : tel:lowercase-alpha / tel:local-number / global-phone-number
             * 
             * Remove following 'tel:' scheme string if it exists */
            value = value.Replace("tel:", string.Empty);

            var dictionary = new Dictionary<string, int>
            {
                { "abc", 2 },
                { "def", 3 },
                { "ghi", 4 },
                { "jkl", 5 },
                { "mno", 6 },
                { "pqrs", 7 },
                { "tuv", 8 },
                { "wxyz", 9 }
            };

            foreach (var pair in dictionary)
            {
                // Each pattern is a character class with both cases, such as "[abcABC]", and every
                // match becomes that key's digit.
                value = Regex.Replace(value, "[{0}{1}]".Apply(pair.Key.ToLower(), pair.Key.ToUpper()),
                    "{0}".Apply(pair.Value));
            }

            value = Regex.Replace(value, @"\D+", "");

            return value;
        }

        /// <summary>
        /// Same mapping as PhoneNumeralsOnly, but a leading plus survives.
        /// </summary>
        public static string PhoneNumeralsOnlyAndPlus(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            /* From docs : tel:lowercase-alpha / tel:local-number / global-phone-number
             * 
             * Remove following 'tel:' scheme string if it exists */
            value = value.Replace("tel:", string.Empty);

            var dictionary = new Dictionary<string, int>
            {
                { "abc", 2 },
                { "def", 3 },
                { "ghi", 4 },
                { "jkl", 5 },
                { "mno", 6 },
                { "pqrs", 7 },
                { "tuv", 8 },
                { "wxyz", 9 }
            };

            foreach (var pair in dictionary)
            {
                value = Regex.Replace(value, "[{0}{1}]".Apply(pair.Key.ToLower(), pair.Key.ToUpper()),
                    "{0}".Apply(pair.Value));
            }

            // Every character except digits and '+' is removed here.
            value = Regex.Replace(value, @"[^\+\d]", "");
            if (value.Length > 1)
            {
                // The first character is kept and every later '+' is stripped: "+1+2" gives "+12"
                // and "1+2" gives "12". A one-character result is left as it is.
                value = value.Substring(0, 1) + Regex.Replace(value.Substring(1), @"\++", "");
            }

            return value;
        }

        public static string TrimPhone(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Only spaces, tabs, line feeds and carriage returns are trimmed, not other
            // whitespace.
            return value.Trim(' ', '\t', '\n', '\r');
        }

        public static string ReplacePhone(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            value = value.Replace('\t', ' ');
            // Full newline sequences are replaced before single characters, so "a\r\nb" becomes "a
            // b" with one space, not two.
            value = value.Replace(Environment.NewLine, " ");
            value = value.Replace("\r\n", " ");
            value = value.Replace('\n', ' ');
            value = value.Replace('\r', ' ');

            return value;
        }

        public static string CleanOutlookList(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Bugfix for Greek language ListSeparator
            Thread.CurrentThread.CurrentCulture.ClearCachedData();
            var listSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator.Substring(0, 1);

            // Separator-plus-space and the comma or semicolon forms with a space are collapsed
            // before bare commas and semicolons, so with ";" as separator "a, b;c" becomes
            // "a;b;c".
            value = value.Replace("{0} ".Apply(listSeparator), listSeparator);
            value = value.Replace(", ", listSeparator);
            value = value.Replace("; ", listSeparator);
            value = value.Replace(",", listSeparator);
            value = value.Replace(";", listSeparator);

            return value;
        }

        public static string TrimEndNewLine(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Only one trailing Environment.NewLine is removed; other line endings stay.
            if (value.EndsWith(Environment.NewLine))
            {
                value = value.Substring(0, value.Length - Environment.NewLine.Length);
            }

            return value;
        }

        /// <summary>
        /// Returns the text before the first occurrence of substring, or the whole value when it
        /// does not occur: "name@host" with "@" gives "name".
        /// </summary>
        public static string LeftTill(this string value, string substring)
        {
            if (!value.Contains(substring))
            {
                return value;
            }

            var separatorPos = value.IndexOf(substring);
            return value.Substring(0, Math.Min(value.Length, separatorPos));
        }
    }
}
