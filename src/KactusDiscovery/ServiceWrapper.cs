using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Connects to the application server at net.tcp://host:port/, on the endpoint named after
    /// the contract T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            KnownTypesBehavior.Apply(factory.Endpoint);
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
