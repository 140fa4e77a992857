/*
 * Hosts CacheService in-process over BasicHttpBinding and calls it through a client proxy, so
 * every call goes through the caching and expiry attributes on the service methods.
 * CacheService.Runs is a static counter that each real execution increments and puts into its
 * result. That lets a test tell a cached reply (same value, counter unchanged) from a fresh run
 * (new value). Each test gets a new CachingTests instance, which opens the host on a fixed port in
 * its constructor and closes it in Dispose.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.ServiceModel.Dispatcher;
using WcfCachingBehavior.Base;
using Xunit;

namespace WcfCachingBehavior.Tests
{
    [DataContract]
    public class Person
    {
        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class Pet
    {
        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Keys a Person only by its Name, so two separate Person objects named "ann" share one cache
    /// entry.
    /// </summary>
    public class PersonKey : KeyGeneratorbase<Person>
    {
        public override string GetKey(Person parameter)
        {
            return parameter.Name;
        }
    }

    /// <summary>
    /// Empty subclass used as a shared tag: Get and Who name it in their caching attributes, and
    /// Update names it in its expiry attribute.
    /// </summary>
    public class Orders : WcfMonitor
    {
    }

    [ServiceContract]
    public interface ICacheService
    {
        [OperationContract]
        string Get(string id, string tag, out int runs);
        [OperationContract]
        int Brief(int id);
        [OperationContract]
        string Who(Person p);
        [OperationContract]
        string Feed(Pet p);
        [OperationContract]
        void Update();
    }

    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class CacheService : ICacheService
    {
        /// <summary>
        /// Static, so the count carries across calls and across tests; assertions compare against
        /// values read earlier rather than fixed numbers.
        /// </summary>
        public static int Runs;
        /// <summary>
        /// Hook that a test replaces so it can run code while Update's expiry is under way.
        /// </summary>
        public static Action DuringUpdate = () => { };

        [CachingBehavior(5, null, typeof(Orders))]
        public string Get(string id, string tag, out int runs)
        {
            // The out value comes from the counter too, so a cached reply must give back the
            // stored out parameter, not only the return value.
            runs = ++Runs;
            return tag + runs;
        }

        [CachingBehavior(0.01, null)]
        public int Brief(int id)
        {
            return ++Runs;
        }

        [CachingBehavior(5, new[] { typeof(PersonKey) }, typeof(Orders))]
        public string Who(Person p)
        {
            return p.Name + ++Runs;
        }

        [CachingBehavior(5, new[] { typeof(PersonKey) })]
        public string Feed(Pet p)
        {
            return p.Name + ++Runs;
        }

        [ExpiryBehavior(typeof(Orders))]
        public void Update()
        {
            DuringUpdate();
        }
    }

    /// <summary>
    /// Hosts CacheService over BasicHttpBinding, so a server-side exception reaches the client
    /// as a FaultException under Mono.
    /// </summary>
    public class CachingTests : IDisposable
    {
        /// <summary>
        /// Fixed port with one host per test, so the tests cannot run at the same time.
        /// </summary>
        const string Address = "http://localhost:8741/cache";
        readonly ServiceHost _host = new ServiceHost(typeof(CacheService));
        readonly ICacheService _proxy;

        public CachingTests()
        {
            _host.AddServiceEndpoint(typeof(ICacheService), new BasicHttpBinding(), Address);
            _host.Open();
            _proxy = ChannelFactory<ICacheService>.CreateChannel(new BasicHttpBinding(), new EndpointAddress(Address));
        }

        public void Dispose()
        {
            ((IClientChannel)_proxy).Abort();
            _host.Close();
        }

        [Fact]
        public void SameArgumentsReturnCachedResultAndOutputs()
        {
            int runs, cachedRuns;
            var result = _proxy.Get("1", "same", out runs);
            // Same arguments: the second call must return the first result and out value, and Runs
            // must not have moved.
            Assert.Equal(result, _proxy.Get("1", "same", out cachedRuns));
            Assert.Equal(runs, cachedRuns);
            Assert.Equal(runs, CacheService.Runs);

            Assert.NotEqual(result, _proxy.Get("2", "same", out cachedRuns));
            Assert.Equal(runs + 1, CacheService.Runs);

            // Arguments joined as "a,b"+"c" and "a"+"b,c" must still map to different entries.
            Assert.NotEqual(_proxy.Get("a,b", "c", out runs), _proxy.Get("a", "b,c", out runs));
            var none = _proxy.Get("n", null, out runs);
            // A null tag caches like any value but must not share an entry with an empty string.
            Assert.Equal(none, _proxy.Get("n", null, out runs));
            Assert.NotEqual(none, _proxy.Get("n", "", out runs));
        }

        [Fact]
        public void EntryRunsAgainOnceItsMinutesHavePassed()
        {
            var result = _proxy.Brief(1);
            Assert.Equal(result, _proxy.Brief(1));
            // The test expects an entry with a duration of 0.01 to be stale after a 1.5-second
            // sleep.
            Thread.Sleep(1500);
            Assert.NotEqual(result, _proxy.Brief(1));
        }

        [Fact]
        public void KeyGeneratorKeysDataContractParameters()
        {
            var ann = _proxy.Who(new Person { Name = "ann" });
            Assert.Equal(ann, _proxy.Who(new Person { Name = "ann" }));
            Assert.NotEqual(ann, _proxy.Who(new Person { Name = "bob" }));

            // Pet has no key generator, so the call faults; IncludeExceptionDetailInFaults lets
            // the server message reach the client.
            var fault = Assert.ThrowsAny<FaultException>(() => _proxy.Feed(new Pet { Name = "rex" }));
            Assert.Contains("There is no Key Generator provided for type", fault.Message);
        }

        [Fact]
        public void ExpiryClearsEveryResultTiedToItsMonitor()
        {
            int runs;
            var first = _proxy.Get("3", "x", out runs);
            var second = _proxy.Get("4", "y", out runs);
            var carl = _proxy.Who(new Person { Name = "carl" });
            // A second host of the same service is opened and aborted before the expiry, so the
            // checks below also cover that case.
            var other = new ServiceHost(typeof(CacheService));
            other.AddServiceEndpoint(typeof(ICacheService), new BasicHttpBinding(), "http://localhost:8742/cache");
            other.Open();
            other.Abort();

            _proxy.Update();
            Assert.Equal(0, DependencyManager.Count);

            Assert.NotEqual(first, _proxy.Get("3", "x", out runs));
            Assert.NotEqual(second, _proxy.Get("4", "y", out runs));
            Assert.NotEqual(carl, _proxy.Who(new Person { Name = "carl" }));

            // Takes the dispatcher's invoker for Who so a call can be made on the server side in
            // the middle of Update.
            var who = ((ChannelDispatcher)_host.ChannelDispatchers[0]).Endpoints[0].DispatchRuntime.Operations["Who"].Invoker;
            string dan = null;
            CacheService.DuringUpdate = () => { object[] outputs; dan = (string)who.Invoke(new CacheService(), new object[] { new Person { Name = "dan" } }, out outputs); };
            _proxy.Update();
            // A result cached for "dan" while Update was running must not survive the expiry.
            Assert.NotEqual(dan, _proxy.Who(new Person { Name = "dan" }));
        }
    }
}
