// Stand-in for Outlook's object model: the filters of Items.Find/Restrict and the property names of
// Items.Sort in the stand-in Outlook (not Outlook; see the README). It reads the forms the project's code
// writes: Jet filters such as "[Email1Address]='a@b.c' or [FullName]='O''Neil'" and
// "[LastModificationTime] > '5 Mar 2021 09:07'", and DASL filters ("@SQL=" and quoted MAPI property
// names) on a task's completion flag and date. A condition is a property, an operator (= <> < > <= >=)
// and a value; conditions join with AND, OR, NOT and parentheses. A property that no stand-in item has
// makes the filter invalid, as in Outlook.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class ItemFilter
    {
        private const int InvalidCondition = unchecked((int)0x80020009);
        private static readonly Type[] ItemClasses =
            { typeof(MailItemClass), typeof(ContactItemClass), typeof(AppointmentItemClass), typeof(TaskItemClass) };

        /// <summary>The MAPI properties that DASL filters name, read from the stand-in's items.</summary>
        private static readonly Dictionary<string, Func<object, object>> DaslProperties = new Dictionary<string, Func<object, object>>(StringComparer.OrdinalIgnoreCase)
        {
            // PidLidTaskDateCompleted and PidLidTaskComplete.
            { "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/810F0040", item => (item as TaskItemClass)?.DateCompleted },
            { "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B", item => (item as TaskItemClass)?.Complete },
        };

        /// <summary>The test that a filter makes of an item; a filter the stand-in cannot read throws as Outlook does.</summary>
        public static Func<object, bool> Parse(string filter)
        {
            var parser = new Parser(filter ?? string.Empty);
            return parser.Parse();
        }

        /// <summary>A property name as Sort takes it ("[Start]" or "Start"); one that no stand-in item has throws.</summary>
        public static string CheckedPropertyName(string property)
        {
            string name = (property ?? string.Empty).Trim();
            if (name.StartsWith("[") && name.EndsWith("]")) { name = name.Substring(1, name.Length - 2); }
            if (!ItemClasses.Any(t => Property(t, name) != null))
            {
                throw new COMException(string.Format("The property \"{0}\" in the condition is not valid.", name), InvalidCondition);
            }
            return name;
        }

        /// <summary>The value of a named property of an item, or null when the item has no such property.</summary>
        public static object PropertyValue(object item, string name) => Property(item.GetType(), name)?.GetValue(item, null);

        private static PropertyInfo Property(Type type, string name) =>
            type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

        private static bool Compare(object value, string op, string literal, bool dasl)
        {
            if (value == null) { return false; }
            int order;
            switch (value)
            {
                case DateTime date:
                    // Outlook compares dates to the minute; DASL values are UTC, Jet values local time.
                    DateTime itemTime = date;
                    if (dasl && date < StandInItem.NoDate) { itemTime = ToUtc(date); }
                    order = Minutes(itemTime).CompareTo(Minutes(ParseDate(literal)));
                    break;
                case bool flag:
                    order = flag.CompareTo(ParseBool(literal));
                    break;
                case string text:
                    order = string.Compare(text, literal, StringComparison.OrdinalIgnoreCase);
                    break;
                default:
                    if (value is Enum || value is int || value is long || value is short)
                    {
                        order = Convert.ToInt64(value).CompareTo(long.Parse(literal, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        order = string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), literal, StringComparison.OrdinalIgnoreCase);
                    }
                    break;
            }
            switch (op)
            {
                case "=": return order == 0;
                case "<>": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                default: return order >= 0;
            }
        }

        private static DateTime ToUtc(DateTime local)
        {
            try { return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), TimeZoneInfo.Local); }
            catch (ArgumentException) { return local; }
        }

        private static long Minutes(DateTime date) => date.Ticks / TimeSpan.TicksPerMinute;

        private static readonly string[] DateFormats =
            { "d MMM yyyy HH:mm", "d MMM yyyy H:mm", "d MMM yyyy", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd", "MM/dd/yyyy HH:mm", "MM/dd/yyyy h:mm tt", "MM/dd/yyyy" };

        /// <summary>A date as the project writes it (FormatForFind: "5 Mar 2021 09:07"), or in the invariant or current culture.</summary>
        private static DateTime ParseDate(string literal)
        {
            if (DateTime.TryParseExact(literal.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime date)
                || DateTime.TryParse(literal, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date)
                || DateTime.TryParse(literal, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date))
            {
                return date;
            }
            throw new COMException(string.Format("The value \"{0}\" in the condition is not a date.", literal), InvalidCondition);
        }

        private static bool ParseBool(string literal)
        {
            string value = literal.Trim();
            if (bool.TryParse(value, out bool flag)) { return flag; }
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number)) { return number != 0; }
            throw new COMException(string.Format("The value \"{0}\" in the condition is not a yes/no value.", literal), InvalidCondition);
        }

        /// <summary>A recursive-descent reader of one filter: OR of AND of NOT of a condition or a bracketed filter.</summary>
        private class Parser
        {
            private readonly string text;
            private readonly bool dasl;
            private int position;

            public Parser(string filter)
            {
                text = filter.Trim();
                if (text.StartsWith("@SQL=", StringComparison.OrdinalIgnoreCase))
                {
                    dasl = true;
                    text = text.Substring("@SQL=".Length);
                }
            }

            public Func<object, bool> Parse()
            {
                var test = Or();
                SkipSpace();
                if (position < text.Length) { throw Invalid(); }
                return test;
            }

            private Func<object, bool> Or()
            {
                var left = And();
                while (Word("or"))
                {
                    var l = left; var r = And();
                    left = item => l(item) || r(item);
                }
                return left;
            }

            private Func<object, bool> And()
            {
                var left = Not();
                while (Word("and"))
                {
                    var l = left; var r = Not();
                    left = item => l(item) && r(item);
                }
                return left;
            }

            private Func<object, bool> Not()
            {
                if (Word("not"))
                {
                    var inner = Not();
                    return item => !inner(item);
                }
                SkipSpace();
                if (Peek() == '(')
                {
                    position++;
                    var inner = Or();
                    SkipSpace();
                    if (Peek() != ')') { throw Invalid(); }
                    position++;
                    return inner;
                }
                return Condition();
            }

            private Func<object, bool> Condition()
            {
                SkipSpace();
                Func<object, object> read;
                if (Peek() == '[')
                {
                    int end = text.IndexOf(']', position);
                    if (end < 0) { throw Invalid(); }
                    string name = CheckedPropertyName(text.Substring(position, end - position + 1));
                    position = end + 1;
                    read = item => PropertyValue(item, name);
                }
                else if (Peek() == '"')
                {
                    string name = Quoted('"');
                    if (!DaslProperties.TryGetValue(name, out read))
                    {
                        throw new COMException(string.Format("The property \"{0}\" in the condition is not valid.", name), InvalidCondition);
                    }
                }
                else
                {
                    throw Invalid();
                }

                SkipSpace();
                string op = new[] { "<>", "<=", ">=", "=", "<", ">" }.FirstOrDefault(o => string.CompareOrdinal(text, position, o, 0, o.Length) == 0);
                if (op == null) { throw Invalid(); }
                position += op.Length;

                SkipSpace();
                string literal;
                if (Peek() == '\'') { literal = Quoted('\''); }
                else
                {
                    int start = position;
                    while (position < text.Length && !char.IsWhiteSpace(text[position]) && text[position] != ')') { position++; }
                    literal = text.Substring(start, position - start);
                    if (literal.Length == 0) { throw Invalid(); }
                }
                bool isDasl = dasl;
                return item => Compare(read(item), op, literal, isDasl);
            }

            /// <summary>A quoted string; the quote doubled stands for itself, as in O''Neil.</summary>
            private string Quoted(char quote)
            {
                var value = new StringBuilder();
                position++;
                while (true)
                {
                    if (position >= text.Length) { throw Invalid(); }
                    char c = text[position++];
                    if (c == quote)
                    {
                        if (Peek() == quote) { value.Append(quote); position++; continue; }
                        return value.ToString();
                    }
                    value.Append(c);
                }
            }

            private bool Word(string word)
            {
                SkipSpace();
                if (position + word.Length <= text.Length
                    && string.Compare(text, position, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                    && (position + word.Length == text.Length || !char.IsLetterOrDigit(text[position + word.Length])))
                {
                    position += word.Length;
                    return true;
                }
                return false;
            }

            private char Peek() => position < text.Length ? text[position] : '\0';

            private void SkipSpace()
            {
                while (position < text.Length && char.IsWhiteSpace(text[position])) { position++; }
            }

            private COMException Invalid() =>
                new COMException(string.Format("Cannot parse condition. Error at \"{0}\".", position < text.Length ? text.Substring(position) : text), InvalidCondition);
        }
    }
}
