/*
 * Smallest contract for an object stored as a database row, giving access to its row id.
 */
using System.Data.SQLite;

namespace DBWrapper.Interfaces
{
    public interface IDBRecord
    {
        long DbId { get; set; }
    }
}
