/*
 * Operation attribute that swaps the dispatch invoker for an ExpiryOperationInvoker carrying the
 * monitor types to expire.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WcfCachingBehavior
{
    /// <summary>
    /// Operation attribute that clears cached results once the operation has run.
    /// </summary>
    public class ExpiryBehavior : OperationBehaviorAttributebase
    {
        Type[] _WcfMonitorTypes;
        public ExpiryBehavior(params Type[] WcfMonitorTypes)
        {
            _WcfMonitorTypes = WcfMonitorTypes;
        }

        #region IOperationBehavior


        public override void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            // No key generator types are passed, so this operation's key can be built only from
            // null, value-type and string inputs.
            dispatchOperation.Invoker = new ExpiryOperationInvoker(dispatchOperation.Invoker, operationDescription.Name,null,_WcfMonitorTypes);
        }
        #endregion
    }
}
