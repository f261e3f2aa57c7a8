/*
 * Builds a typed list from a DataTable by casting the first column of each row, in row order.
 */
namespace DBWrapper.Extensions
{
    using System.Collections.Generic;
    using System.Data;

    internal static class DataTableExtensions
    {
        public static List<TData> GetList<TData>(this DataTable dataTable)
        {
            var retVal = new List<TData>();

            foreach (DataRow dataRow in dataTable.Rows)
            {
                // The cast throws InvalidCastException when the value, including DBNull, is not a
                // TData; an empty table yields an empty list.
                retVal.Add((TData)dataRow[0]);
            }

            return retVal;
        }
    }
}
