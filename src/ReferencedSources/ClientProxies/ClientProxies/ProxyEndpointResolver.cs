/*
 * Works out, per host address, whether a host is local and which binding and endpoint address a
 * proxy uses. IsLocal remembers its answer per trimmed address in a case-insensitive dictionary.
 * GetBinding picks one of two shared bindings. GetEndpointAddress builds either a named-pipe
 * address or a TCP address with an identity chosen by binding.
 */
namespace ClientProxies
{
    using System.Collections.Generic;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    using EvveVex.Executive;

    public static class ProxyEndpointResolver
    {
        private static Dictionary<string, bool> sHostAddresses;

        static ProxyEndpointResolver()
        {
            sHostAddresses = new Dictionary<string, bool>(System.StringComparer.CurrentCultureIgnoreCase);
        }

        public static bool IsLocal(string hostAddress)
        {
            // A null or blank address counts as local and is never cached.
            if (hostAddress == null)
            {
                return true;
            }

            hostAddress = hostAddress.Trim();
            if (string.IsNullOrEmpty(hostAddress))
            {
                return true;
            }

            // Lookup and insert share one lock, so two threads cannot both add the same key, which
            // would make Add throw.
            lock (sHostAddresses)
            {
                bool islocal;
                if (sHostAddresses.TryGetValue(hostAddress, out islocal))
                    return islocal;

                DnsEndPoint dnsEndpoint;

                // An address that does not parse as an endpoint is cached as not local.
                islocal = hostAddress.TryParseEndPoint(out dnsEndpoint) ? dnsEndpoint.IsLocal() : false;

                sHostAddresses.Add(hostAddress, islocal);

                return islocal;
            }
        }

        public static Binding GetBinding(string hostAddress, bool customAuthentication)
        {
            if (!customAuthentication)
            {
                return PublicServiceBindings.NetTcp;
            }

            return PublicServiceBindings.CustomAuthNetTcp;
        }

        public static EndpointAddress GetEndpointAddress<TService>(Binding binding, string hostAddress, bool useLegacyAddress)
        {
            if (binding is NetNamedPipeBinding)
            {
                return new EndpointAddress(PublicServiceAddress.GetNamedPipeAddressEx<TService>(hostAddress, useLegacyAddress));
            }

            // Only the custom-authentication binding gets a DNS identity; any other TCP binding
            // gets a UPN identity.
            EndpointIdentity identity = binding == PublicServiceBindings.CustomAuthNetTcp ? EndpointIdentity.CreateDnsIdentity("EvveVex") : EndpointIdentity.CreateUpnIdentity("domain\\user");

            return new EndpointAddress(PublicServiceAddress.GetTcpAddressEx<TService>(binding, hostAddress, useLegacyAddress), identity);
        }
    }
}
