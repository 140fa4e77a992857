/*
 * Keeps one process-wide registry of monitors keyed by UniqueKey, so monitors created separately
 * with the same key resolve to a single stored instance.
 */
using System.Collections.Concurrent;

namespace WcfCachingBehavior
{
    public sealed class DependencyManager
    {
        static ConcurrentDictionary<string, WcfMonitorbase> _allDependencies = new ConcurrentDictionary<string, WcfMonitorbase>();

        /// <summary>
        /// Returns the monitor stored for the UniqueKey, storing the argument when the key is new.
        /// </summary>
        public static WcfMonitorbase GetOrAdd(WcfMonitorbase depedency)
        {
            // When the key already exists, the argument is not stored and the earlier instance is
            // returned; for example, two new WcfMonitor objects both yield the first one.
            return _allDependencies.GetOrAdd(depedency.UniqueKey, depedency);
        }


        public static WcfMonitorbase Remove(WcfMonitorbase depedency)
        {
            return DependencyManager.Remove(depedency.UniqueKey);
        }

        public static WcfMonitorbase Remove(string depedencyKey)
        {
            WcfMonitorbase deletedDepedency;

            // Returns null when nothing is stored under the key.
            _allDependencies.TryRemove(depedencyKey, out deletedDepedency);
            return deletedDepedency;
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
