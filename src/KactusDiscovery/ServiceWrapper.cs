using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the session channel to the application server. valueA is the server's host and
    /// valueB its port; the service's path is the contract's name less its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            // Windows transport security is not available under Mono, so the binding has none.
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name.Substring(1));
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            Channel = factory.CreateChannel();
        }
    }
}
