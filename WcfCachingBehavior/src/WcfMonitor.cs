/*
 * Every WcfMonitor instance reports the same UniqueKey, so DependencyManager stores at most one of
 * them.
 */
using System.Runtime.Caching;

namespace WcfCachingBehavior
{
    public class WcfMonitor : WcfMonitorbase
    {
        public override string UniqueKey
        {
            get
            {

                return "0000-0000-0000-0000";
            }

        }

    }
}
