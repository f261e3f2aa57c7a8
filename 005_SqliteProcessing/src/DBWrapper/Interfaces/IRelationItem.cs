/*
 * Contract for one side of a relation, which can be marked read-only.
 */
using System.Data.SQLite;

namespace DBWrapper.Interfaces
{
    public interface IRelationItem
    {
        bool IsReadOnly { get; set; }
    }
}
