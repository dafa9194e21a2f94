using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF net.tcp hacia el servicio T del servidor de aplicaciones Kactus (host:puerto).
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            // The endpoint path is the interface name without its first letter, so IKNmRacumWCF
            // gives /KNmRacumWCF.
            string servicio = typeof(T).Name.Substring(1);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
