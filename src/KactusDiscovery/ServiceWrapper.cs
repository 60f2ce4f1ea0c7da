using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the service named after T at net.tcp://host:port, over a
    /// NetTcpBinding without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
            // The factory is only this channel's: it goes when the channel is closed or aborted.
            ((ICommunicationObject)Channel).Closed += delegate { factory.Abort(); };
        }

        public T Channel { get; private set; }
    }
}
