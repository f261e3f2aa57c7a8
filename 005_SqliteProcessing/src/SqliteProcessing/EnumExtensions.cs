/*
 * Defines attributes that carry one string, used to name tables and columns. Extension methods
 * read such an attribute from a field or a type and return "" when it is absent.
 */
using System;
using System.Reflection;

namespace SqliteProcessing
{
    public static class EnumExtensions
    {
        /// <summary>
        /// T is unconstrained here, so an attribute found that is not a StringAttribute also yields
        /// "".
        /// </summary>
        public static string GetAttributeValue<T>(this FieldInfo fieldInfo)
        {
            var result = Attribute.GetCustomAttribute(fieldInfo, typeof(T)) as StringAttribute;
            return (result != null) ? result.Value : "";
        }

        public static string GetAttributeValue<T>(this Type type) where T : StringAttribute
        {
            var result = Attribute.GetCustomAttribute(type, typeof(T)) as T;
            return (result == null) ? "" : result.GetValue();
        }
    }

    /// <summary>
    /// Value and GetValue return the same text given to the constructor.
    /// </summary>
    public class StringAttribute : Attribute
    {
        public string Value;

        public StringAttribute(string value)
        {
            Value = value;
        }

        public string GetValue()
        {
            return Value;
        }
    }

    public class SQLiteColumnName : StringAttribute
    {
        public SQLiteColumnName(string columnName)
            : base(columnName)
        {

        }
    }

    public class SQLiteTable : StringAttribute
    {
        public SQLiteTable(string tableName)
            : base(tableName)
        {

        }
    }
}
