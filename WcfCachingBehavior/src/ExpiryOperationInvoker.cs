using System;
using System.Runtime.Caching;
using System.ServiceModel.Dispatcher;

namespace WcfCachingBehavior
{
    internal class ExpiryOperationInvoker : OperationInvokerbase
    {
        string _operationName;

        public ExpiryOperationInvoker(IOperationInvoker invoker, string operationName,Type[] keyGeneratorTypes,Type[] WcfMonitorTypes)
            : base(invoker,operationName,keyGeneratorTypes, WcfMonitorTypes)
        {
            _operationName = operationName;
            
        }
       
        /// <summary>
        /// Clears entries after calling the real operation, so a call made afterwards, or one that
        /// cached during it, re-runs it instead of reading stale results.
        /// </summary>
        public override object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            var key = this.GenerateKey(instance, inputs);
            var result = base.Invoke(instance, inputs, out outputs);
            
            //Delete Key-Association
            if (this.CacheProvider.Contains(key))
            {
                this.CacheProvider.Remove(key);
            }
            //Delete Monitor-Association
            if (null != this._WcfMonitorTypes)
            {
                foreach (var monitorType in _WcfMonitorTypes)
                {
                    var monitor = (WcfMonitor)Activator.CreateInstance(monitorType);
                    // Expire raises Expired on the registered monitor sharing this UniqueKey, and
                    // that runs the caching invokers' cleanup.
                    monitor.Expire();
                    DependencyManager.Remove(monitor.UniqueKey);

                }
            }

            return result;
        }

        
    }
}
