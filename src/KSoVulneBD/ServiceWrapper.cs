/*
 * Opens a net.tcp WCF client channel for interface T, with security off, at an address ending in
 * T's type name; Channel returns that single channel.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string servidor, string puerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            channel = new ChannelFactory<T>(binding, direccion).CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
