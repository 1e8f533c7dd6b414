namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens the channel to a remote service: servidor is the server (host or host:port) and
    /// servicio the service name, reached at net.tcp://servidor/servicio, which gives the session
    /// that the service contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// Channel to the service.
        /// </summary>
        public T Channel { get; private set; }
    }
}
