/*
 * Log entry severities, numbered from 1, so 0 matches none.
 */
namespace Shared.Managers
{
    public enum LogMessageType
    {
        Error = 1,
        Success = 2,
        Warning = 3,
    }
}
