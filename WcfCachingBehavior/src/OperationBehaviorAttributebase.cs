using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WcfCachingBehavior
{
    /// <summary>
    /// Base for operation attributes; every IOperationBehavior member is a no-op, so derived
    /// attributes override only the hooks they need, usually ApplyDispatchBehavior.
    /// </summary>
    public abstract class OperationBehaviorAttributebase : Attribute, IOperationBehavior
    {
        #region IOperationBehavior
        /// <summary>
        /// Passes data at runtime to bindings so that they can support the behavior.
        /// </summary>
        public virtual void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        { }



        /// <summary>
        /// Called during client-side proxy generation so that the operation can be affected by the behavior.
        /// </summary>
        public virtual void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        { }

        /// <summary>
        /// Called during service-side dispatcher generation so that the operation can be affected by the behavior.
        /// </summary>
        public virtual void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        { }

        /// <summary>
        /// Called when the operation is being validated.
        /// </summary>
        public virtual void Validate(OperationDescription operationDescription)
        { }

        #endregion
    }
}
