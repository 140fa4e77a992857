/*
 * Cache change monitor whose instances are grouped by UniqueKey through DependencyManager. Expire
 * takes the registered instance for the key out of DependencyManager, raises the change
 * notification on it, disposes it, then raises Expired so subscribers can drop cache keys tied to
 * it.
 */
using System;
using System.Runtime.Caching;

namespace WcfCachingBehavior
{
    public abstract class WcfMonitorbase : ChangeMonitor
    {
        #region Internal Event for WcfMonitor

        internal delegate void ExpiredHandler(object sender, EventArgs e);

        internal event ExpiredHandler Expired;

        #endregion

        #region Fields

        private string uniqueId;

        #endregion

        #region Properties
        public abstract string UniqueKey { get; }

        protected override void Dispose(bool disposing)
        {

        }

        public override string UniqueId
        {
            get
            {
                if (string.IsNullOrEmpty(this.uniqueId))
                {
                    // Made once per instance on first read, unlike UniqueKey, which can be shared.
                    this.uniqueId = Guid.NewGuid().ToString();
                }

                return this.uniqueId;
            }
        }

        #endregion

        #region Constructors

        public WcfMonitorbase()
        {
            // ChangeMonitor expects InitializationComplete at the end of the derived constructor.
            this.InitializationComplete();
        }
        #endregion

        #region Methods

        public void Expire()
        {
            // Acts on the stored instance rather than on this one; when nothing is stored for the
            // key, nothing happens.
            var d = DependencyManager.Remove(UniqueKey);

            if (null != d)
            {
                d.OnChanged(null);
                d.Dispose();
                if (null != d.Expired)
                    d.Expired(d, new EventArgs());
            }
        }

        #endregion
    }

}
