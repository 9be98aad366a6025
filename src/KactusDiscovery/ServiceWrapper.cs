namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a WCF session channel of contract T to the application server on net.tcp.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// valueA is the application server's host name and valueB its port; the endpoint is
        /// named after the contract.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(
                new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            this.Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The client channel; it also implements IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
