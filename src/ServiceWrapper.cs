using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the back end: valueA is its host:port and valueB its service name.
    /// The binding carries a session, as the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        readonly ChannelFactory<T> g_factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            g_factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
        }

        public T Channel
        {
            get
            {
                return g_factory.CreateChannel();
            }
        }
    }
}
