/*
 * Lazily creates one process-wide concurrent dictionary from string keys to objects, exposed
 * through the Cache property.
 */
using System.Collections.Concurrent;

namespace OutlookGmailSync.Managers
{
    static class CacheManager
    {
        private static ConcurrentDictionary<string, object> _cache;

        public static ConcurrentDictionary<string, object> Cache
        {
            get
            {
                if (_cache == null)
                    _cache = new ConcurrentDictionary<string, object>();
                return _cache;
            }
        }
    }
}
