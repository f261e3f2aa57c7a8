/*
 * Converts between .NET field values and SQLite storage: booleans as integers, DateTime as Julian
 * day numbers, and other values passed through or quoted as text. SetSQLValue assigns a database
 * value to a field, and ConvertToSQLValue renders a field as an SQL literal. GetAllFields lists
 * non-public instance fields of a type and of its direct base.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SqliteProcessing
{
    public static class SQLiteDataTypesConverter
    {
        public static void SetSQLValue(this FieldInfo fieldInfo, object obj, object value)
        {
            var fieldType = fieldInfo.FieldType;
            if (value is DBNull)
            {
                // DBNull becomes the field type's default: 0, false, DateTime.MinValue or null.
                value = fieldType.IsValueType ? Activator.CreateInstance(fieldType) : null;
                fieldInfo.SetValue(obj, value);
                return;
            }

            if (fieldType == typeof(bool))
            {
                // Expects a boxed long, and any value above zero is true: 1 gives true, 0 gives
                // false.
                fieldInfo.SetValue(obj, (long)value > 0);
            }
            else if (fieldType == typeof(DateTime))
            {
                // Expects a boxed double holding a Julian day number.
                fieldInfo.SetValue(obj, FromJulianDate((double)value));
            }
            else
            {
                fieldInfo.SetValue(obj, value);
            }
        }

        public static string ConvertToSQLValue(this FieldInfo fieldInfo, object obj)
        {
            var fieldValue = fieldInfo.GetValue(obj);
            var fieldType = fieldInfo.FieldType;

            // Null and the empty string are handled first, so they become null and '' rather than
            // a general quoted value.
            if (fieldValue == null)
            {
                return "null";
            }
            else if(fieldValue as string == "")
            {
                return "''";
            }
            else if (fieldType == typeof(bool))
            {
                return (bool)fieldValue ? "1" : "0";
            }
            else if (fieldType == typeof(DateTime))
            {
                // ToString follows the current culture, so a decimal comma is turned into a dot:
                // 2451544,5 becomes 2451544.5.
                return ((DateTime)fieldValue).ToJulianDate().ToString().Replace(",", ".");
            }
            else
            {
                // Single quotes are doubled for SQL, so O'Neil becomes 'O''Neil'; numbers are
                // quoted too, so 42 becomes '42'.
                return string.Format("'{0}'", fieldValue.ToString().Replace("'", "''"));
            }
        }

        public static double ToJulianDate(this DateTime date)
        {
            // OLE Automation dates count days from 30 December 1899, Julian day 2415018.5; 1
            // January 2000 at midnight is 36526, giving 2451544.5.
            return date.ToOADate() + 2415018.5;
        }

        public static DateTime FromJulianDate(this double date)
        {
            // Values below 1 give DateTime.MinValue, so a stored 0 reads back as MinValue.
            return (date < 1) ? DateTime.MinValue : DateTime.FromOADate(date - 2415018.5);
        }

        public static List<FieldInfo> GetAllFields(this Type type)
        {
            var result = new List<FieldInfo>();
            // Private fields are taken from the type itself and non-public fields from one base
            // level; no further ancestor is queried.
            result.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic));
            if(type.BaseType != null)
            {
                result.AddRange(type.BaseType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic));
            }

            return result;
        }
    }
}
