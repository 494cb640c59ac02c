using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the session channel to the application server at host and port. The service's path
    /// is the contract's name less its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            // Windows transport security is not available under Mono, so the binding has none.
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1));
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            Channel = factory.CreateChannel();
        }
    }
}
