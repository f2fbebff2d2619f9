namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a channel of the contract T to the application server, which answers at
    /// net.tcp://host:port/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            this.Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
