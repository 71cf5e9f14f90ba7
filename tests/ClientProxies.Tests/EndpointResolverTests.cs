/*
 * Checks the static helpers of ProxyEndpointResolver that decide whether a host is local, which
 * binding a connector uses and what endpoint address a service contract gets.
 */
using System.Net;
using System.ServiceModel;
using EvveVex.Executive;
using Xunit;

namespace ClientProxies.Tests {
    public class EndpointResolverTests {
        [Fact]
        public void IsLocalKnowsThisMachine() {
            // Null and blank hosts count as local, while a port that is not a number makes the
            // host not local.
            Assert.True( ProxyEndpointResolver.IsLocal( null ) );
            Assert.True( ProxyEndpointResolver.IsLocal( " " ) );
            Assert.True( ProxyEndpointResolver.IsLocal( "localhost:3794" ) );
            Assert.True( ProxyEndpointResolver.IsLocal( Dns.GetHostName() ) );
            Assert.False( ProxyEndpointResolver.IsLocal( "storage-node-7:3794" ) );
            Assert.False( ProxyEndpointResolver.IsLocal( "localhost:port" ) );
        }

        [Fact]
        public void GetBindingChoosesTheCustomAuthenticationBinding() {
            // The flag selects between two shared binding instances, so Assert.Same is used.
            Assert.Same( PublicServiceBindings.NetTcp, ProxyEndpointResolver.GetBinding( "localhost", false ) );
            Assert.Same( PublicServiceBindings.CustomAuthNetTcp, ProxyEndpointResolver.GetBinding( "localhost", true ) );
        }

        [Fact]
        public void GetEndpointAddressNamesTheHostAndService() {
            var address = ProxyEndpointResolver.GetEndpointAddress <IAsyncExecutiveService>( PublicServiceBindings.NetTcp, "node-a:4000", false );
            Assert.Equal( "net.tcp://node-a:4000/EvveVex/ExecutiveService", address.Uri.ToString() );
            Assert.IsType <UpnEndpointIdentity>( address.Identity );

            // With the third argument true and no port given, the address gets port 3794 and no
            // EvveVex segment.
            var legacy = ProxyEndpointResolver.GetEndpointAddress <IRegionServices>( PublicServiceBindings.NetTcp, "node-a", true );
            Assert.Equal( "net.tcp://node-a:3794/RegionServices", legacy.Uri.ToString() );

            var custom = ProxyEndpointResolver.GetEndpointAddress <IAsyncStorageServices>( PublicServiceBindings.CustomAuthNetTcp, "node-a:4000", false );
            Assert.Equal( "EvveVex", custom.Identity.IdentityClaim.Resource );

            // A named pipe address keeps the host and drops the port.
            var pipe = ProxyEndpointResolver.GetEndpointAddress <IVersionService>( new NetNamedPipeBinding(), "node-a:4000", false );
            Assert.Equal( "net.pipe://node-a/EvveVex/VersionService", pipe.Uri.ToString() );
        }
    }
}
