using System;
using System.Runtime.Caching;
using System.ServiceModel.Dispatcher;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WcfCachingBehavior
{
    /// <summary>
    /// Returns the cached result and out-parameters on a hit, and on a miss runs the operation and
    /// stores both.
    /// </summary>
    class CachingOperationInvoker : OperationInvokerbase
    {
        double _cachingInMinutes;
        string _operationName;
        /// <summary>
        /// Static and shared by every instance, so a monitor's keys from every invoker stay together.
        /// </summary>
        static ConcurrentDictionary<WcfMonitor, List<string>> _monitors = new ConcurrentDictionary<WcfMonitor, List<string>>();


        public CachingOperationInvoker(IOperationInvoker invoker, double cachingInMinutes, string operationName,Type[] keyGeneratorTypes,Type[] WcfMonitorTypes)
            : base(invoker, operationName,keyGeneratorTypes, WcfMonitorTypes)
        {
            _cachingInMinutes = cachingInMinutes;
            _operationName = operationName;
        }

        public override Object Invoke(Object instance, Object[] inputs, out Object[] outputs)
        {
            var key = this.GenerateKey(instance, inputs);

            // One read, so an entry that expires meanwhile is a miss rather than a null.
            var cachedItem = (Object[])this.CacheProvider[key];
            if (null != cachedItem)
            {
                // Cached entries are { return value, out-parameter array }, as stored by the Add
                // below.
                outputs = (Object[])cachedItem[1];

                return cachedItem[0];
            }

            var resultNotCached = base.Invoke(instance, inputs, out outputs);

            // Add leaves an existing entry unchanged when another request stored the same key
            // first.
            this.CacheProvider.Add(key, new Object[] { resultNotCached, outputs }, this.GetPolicy());

            //Register for dependency if any other monitors are configured .
            // determine if there is a monitor defined, if there is then associating this invocation with the monitor
            if (null != _WcfMonitorTypes)
            {
                    foreach (var monitorType in this._WcfMonitorTypes)
                    {
                        var monitor = (WcfMonitor)Activator.CreateInstance(monitorType);
                    // Subscribes this invoker, so the handler below removes the cached keys once
                    // the monitor expires.
                    monitor.Expired += monitor_Expired; //attaches monitor expiration to method to run when monitor expires
                        monitor = (WcfMonitor)DependencyManager.GetOrAdd(monitor);
                    List<string> keys = _monitors.GetOrAdd(monitor, new List<string>());
                    lock (keys)
                        keys.Add(key);
                     }
            }
            
            return resultNotCached;
        }

        //Method to remove cahce with key association when monitor expires.
       void monitor_Expired(object sender, EventArgs e)
	   {
		  List<string> keys;
          // Resolves the sender through DependencyManager so the lookup uses the registered
          // instance.
          var m =  DependencyManager.GetOrAdd((WcfMonitor)sender);
          _monitors.TryGetValue((WcfMonitor)m, out keys);
          if (null != keys)
                 lock (keys)
                 {
                     foreach(string k in keys)
                     {
                        CacheProvider.Remove(k);
                     }
                 }
	   }
        private CacheItemPolicy GetPolicy()
        {
            // Absolute expiry: the entry is dropped after the set minutes however often it is
            // read.
            return new CacheItemPolicy
            {
                AbsoluteExpiration = DateTime.Now.AddMinutes(this._cachingInMinutes),
                RemovedCallback = OnItemRemoved
            };
        }


        /// <summary>
        /// Every removal reason is accepted and nothing more is done.
        /// </summary>
        private void OnItemRemoved(CacheEntryRemovedArguments arguments)
        {
            switch (arguments.RemovedReason)
            {
                case CacheEntryRemovedReason.CacheSpecificEviction:
                    break;
                case CacheEntryRemovedReason.ChangeMonitorChanged:
                    break;
                case CacheEntryRemovedReason.Evicted:
                    break;
                case CacheEntryRemovedReason.Expired:
                    break;
                case CacheEntryRemovedReason.Removed:
                    break;
            }
        }
    }
}
