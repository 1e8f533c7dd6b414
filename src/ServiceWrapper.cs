namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens the channel to a remote service: valueA is the server (host or host:port) and valueB
    /// the service name, reached at net.tcp://valueA/valueB, which gives the session that the
    /// service contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// Channel to the service.
        /// </summary>
        public T Channel { get; private set; }
    }
}
