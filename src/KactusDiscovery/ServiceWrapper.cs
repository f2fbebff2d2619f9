namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a channel of the contract T to the application server: valueA is the server's host
    /// name, valueB its TCP port, and the service answers at net.tcp://host:port/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            this.Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
