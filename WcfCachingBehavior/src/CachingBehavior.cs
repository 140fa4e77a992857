/*
 * Operation attribute that swaps the operation's dispatch invoker for a CachingOperationInvoker.
 * It hands the invoker the expiry time in minutes, the operation name, the key generator types and
 * the monitor types.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Runtime.Caching;

namespace WcfCachingBehavior
{
    public class CachingBehavior : OperationBehaviorAttributebase
    {
        private double _cachingInMinutes;
        private Type[] _WcfMonitorTypes;
        private Type[] _keyGeneratorTypes;


        /// <summary>
        /// Key generators are needed only for inputs that are not null, not value types and not
        /// strings; monitor types come last as params.
        /// </summary>
        public CachingBehavior(double cachingInMinutes, Type[] keyGeneratorTypes, params Type[] WcfMonitorTypes)
        {
            _cachingInMinutes = cachingInMinutes;
            _WcfMonitorTypes = WcfMonitorTypes;
            _keyGeneratorTypes = keyGeneratorTypes;
        }


        public override void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Invoker = new CachingOperationInvoker(dispatchOperation.Invoker, _cachingInMinutes, operationDescription.Name,_keyGeneratorTypes,_WcfMonitorTypes);
        }
    }
}
