using System.Collections.Concurrent;

namespace WcfCachingBehavior
{
    /// <summary>
    /// Process-wide registry of monitors, one per UniqueKey.
    /// </summary>
    public sealed class DependencyManager
    {
        static ConcurrentDictionary<string, WcfMonitorbase> _allDependencies = new ConcurrentDictionary<string, WcfMonitorbase>();

        /// <summary>
        /// Returns the stored monitor for a new key; for a key already present, returns the
        /// argument itself rather than the stored one.
        /// </summary>
        public static WcfMonitorbase GetOrAdd(WcfMonitorbase depedency)
        {
            // ContainsKey then GetOrAdd is not atomic, but GetOrAdd alone keeps the entry unique.
            if (!_allDependencies.ContainsKey(depedency.UniqueKey))
                return _allDependencies.GetOrAdd(depedency.UniqueKey, depedency);
            return depedency;
        }


        public static WcfMonitorbase Remove(WcfMonitorbase depedency)
        {
            return DependencyManager.Remove(depedency.UniqueKey);
        }

        /// <summary>
        /// Returns the removed monitor, or null when the key was not registered.
        /// </summary>
        public static WcfMonitorbase Remove(string depedencyKey)
        {
            WcfMonitorbase _deletedDepedency = null;

            _allDependencies.TryRemove(depedencyKey, out _deletedDepedency);
            return _deletedDepedency;
        }


        public static int Count
        {
            get
            {
                return _allDependencies.Count;
            }
        }
    }
}
