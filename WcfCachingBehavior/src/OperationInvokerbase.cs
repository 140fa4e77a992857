/*
 * Wraps the invoker an operation already has and forwards every IOperationInvoker member to it
 * unchanged, so subclasses override only what they alter. Subclasses call GenerateKey to build a
 * cache key from the service type, the operation name and each input, then read and write results
 * through CacheProvider. Null, value-type and string inputs are formatted directly. Any other
 * input needs a configured key generator type, which is found by its generic argument and called
 * by reflection.
 */
using System;
using System.Reflection;
using System.Runtime.Caching;
using System.ServiceModel.Dispatcher;
using System.Linq;
using System.Text;

namespace WcfCachingBehavior
{
    public abstract class OperationInvokerbase : IOperationInvoker
    {
        IOperationInvoker _originalInvoker = null;
        string _operationName = null;
        protected Type[] _WcfMonitorTypes;
        Type[] _keyGeneratorTypes;

        public OperationInvokerbase(IOperationInvoker invoker, string operationName,Type[] keyGeneratorTypes, Type[] WcfMonitorTypes)
        {
            _originalInvoker = invoker;
            _operationName = operationName;
            _WcfMonitorTypes = WcfMonitorTypes;
            _keyGeneratorTypes = keyGeneratorTypes; 
        }

        #region IOperationInvoker
        public virtual object[] AllocateInputs()
        {
            return _originalInvoker.AllocateInputs();
        }
        public virtual object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            return _originalInvoker.Invoke(instance, inputs, out outputs);
        }
        public virtual IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            return _originalInvoker.InvokeBegin(instance, inputs, callback, state);
        }
        public virtual object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            return _originalInvoker.InvokeEnd(instance, out outputs, result);
        } 
        public virtual bool IsSynchronous
        {
            get { return _originalInvoker.IsSynchronous; }
        }

        #endregion



        /// <summary>
        /// Example: for a service of type N.Svc, operation Get and inputs (5, null), the key is
        /// "N.Svc.Get.5,\0,"; with no inputs it is "N.Svc.Get.".
        /// </summary>
        protected string GenerateKey(object instance, object[] inputs)
        {
            StringBuilder keyBuilder = new StringBuilder();
            // A null instance throws NullReferenceException here.
            keyBuilder.Append(instance.GetType().FullName);
            keyBuilder.Append(".");
            keyBuilder.Append(_operationName);
            keyBuilder.Append(".");

            foreach (object parameter in inputs)
            {
                // Null is appended as "\0", value types and strings as their ToString text with "\"
                // and "," escaped, each followed by a comma, e.g. inputs (5, "a,b") give "5,a\,b,".
                if (null == parameter || parameter is ValueType || parameter is string)
                {
                    keyBuilder.Append(null == parameter ? @"\0" : parameter.ToString().Replace(@"\", @"\\").Replace(",", @"\,"));
                    keyBuilder.Append(",");
                }
                else
                {
                    // A generator matches when its own first generic argument, or else its base
                    // type's, equals the input's exact runtime type. So a KeyGeneratorbase<Order>
                    // subclass matches Order inputs but not inputs of a type derived from Order,
                    // and SingleOrDefault throws if two generators match.
                    Type parameterType = parameter.GetType();

                    // find the key generator type whose generic argument is the type it can generate a key for
                    var keyGeneratorType = _keyGeneratorTypes.SingleOrDefault(x => x.IsGenericType ? x.GetGenericArguments()[0] == parameterType : x.BaseType.GetGenericArguments()[0] == parameterType);
                    if (null == keyGeneratorType)
                        throw new InvalidOperationException(string.Format("There is no Key Generator provided for type {0}", parameterType.FullName));
                    // use the KeyGenerator to give us the cache key for the parameter
                    var keyGenerator = Activator.CreateInstance(keyGeneratorType);
                    // GetKey is looked up by name and called by reflection, so the generator type
                    // needs a public parameterless constructor and a public GetKey method.
                    MethodInfo generateKeyMethod = keyGeneratorType.GetMethod("GetKey");
                    object key = generateKeyMethod.Invoke(keyGenerator, new object[]{parameter});
                    // Generator keys are escaped and separated the same way.
                    keyBuilder.Append(Convert.ToString(key).Replace(@"\", @"\\").Replace(",", @"\,"));
                    keyBuilder.Append(",");
                    
                }
            }
            return keyBuilder.ToString();
        }

        /// <summary>
        /// MemoryCache.Default is one cache for the whole process, so an entry written by one
        /// invoker can be read or removed by any other invoker that builds the same key.
        /// </summary>
        public ObjectCache CacheProvider
        {
            get { return MemoryCache.Default; }
        }
    }
}
