/*
 * Selects whether the resolver sends DNS queries over UDP or TCP.
 */
namespace Heijden.DNS
{
    public enum TransportType
    {
        Udp=0
        ,Tcp=1
    }
}
