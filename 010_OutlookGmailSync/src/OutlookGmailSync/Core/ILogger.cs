namespace OutlookGmailSync.Core
{
    /// <summary>
    /// A unit of work whose progress (0-100) can be read by the one that started it.
    /// </summary>
    public interface ILogger
    {
        int Completeness { get; }
    }
}
