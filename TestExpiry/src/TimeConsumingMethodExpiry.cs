/*
 * Hosts TestService in-process over net.tcp and calls a method that sleeps two seconds through a
 * client proxy, printing how long each call takes so the caching attributes' effect shows up as
 * time. The first loop makes five calls back to back. After Enter, the second loop calls Update
 * after each call. It then prints DependencyManager.Count and closes the proxy and the host.
 */
using System;
using System.ServiceModel;
using WcfCachingBehavior;
using System.Diagnostics;
using System.Threading;
namespace TestExpiry {



    /// <summary>
    /// Declares no members of its own; it serves as the type passed to both attributes on
    /// TestService.
    /// </summary>
    class FirstExpirer: WcfMonitor {
    }


    [ServiceContract]
    interface ITestService{
        [OperationContract]
        string TimeConsumingMethod();
        [OperationContract]
        void Update();
    }

    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    class TestService : ITestService {

        /// <summary>
        /// The same FirstExpirer type appears on Update, the only link the shown code makes between
        /// the two methods.
        /// </summary>
        [CachingBehavior(0.3, null, typeof(FirstExpirer))]
        public string TimeConsumingMethod()
        {
            var timeToWait = 2000;
            // Whenever this body runs, the call takes at least 2000 ms, so printed times well
            // below that mean the body did not run.
            Thread.Sleep(timeToWait);
            return string.Format("Done waiting for {0} milliseconds",timeToWait);
        }
        [ExpiryBehavior(typeof(FirstExpirer))]
        public void Update()
        {
        }
    }
    class Program
    {
        static void Main(string[] args)
        {
           
            var baseAddress = "net.tcp://localhost:8733/whatever";
            Stopwatch stopwatch = null;
            // The using block disposes the host even if a call throws.
            using (var host = new ServiceHost(typeof(TestService), new System.Uri(baseAddress)))
            {
                host.Open();
                var proxy = ChannelFactory<ITestService>.CreateChannel(new NetTcpBinding(), new System.ServiceModel.EndpointAddress(new Uri(baseAddress)));
                for (int i = 0; i < 5; i++)
                {
                    // A fresh stopwatch each pass times one full round trip.
                    stopwatch = Stopwatch.StartNew();
                    Console.WriteLine(proxy.TimeConsumingMethod());
                    stopwatch.Stop();
                    Console.WriteLine("It took {0} milliseconds",stopwatch.ElapsedMilliseconds);
                }
                Console.WriteLine("Hit Enter to continue");
                // Pauses so the first loop's timings can be read before the second loop starts.
                Console.ReadLine();
                for (int i = 0; i < 5; i++)
                {
                    stopwatch = Stopwatch.StartNew();
                    Console.WriteLine(proxy.TimeConsumingMethod());
                    stopwatch.Stop();
                    Console.WriteLine("It took {0} milliseconds", stopwatch.ElapsedMilliseconds);
                    proxy.Update(); // causes cache entry to expire;
                }
                Console.WriteLine("Count==={0}",DependencyManager.Count);
                ((IClientChannel)proxy).Close();
                host.Close();
            }
            Console.WriteLine("Hit Enter to Terminate!!");
            Console.ReadLine();
        }
    }
}
