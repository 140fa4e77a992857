/*
 * Base for types that turn one parameter value into a cache-key string.
 */
namespace WcfCachingBehavior.Base
{
	public abstract class KeyGeneratorbase<T>
	{
		public abstract string GetKey(T parameter);
	}
}
