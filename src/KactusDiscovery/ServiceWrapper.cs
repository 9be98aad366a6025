namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a WCF session channel of contract T to the application server on net.tcp.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Connects to the application server at host and port; the endpoint is named after the
        /// contract.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(
                new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            this.Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The client channel; it also implements IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
