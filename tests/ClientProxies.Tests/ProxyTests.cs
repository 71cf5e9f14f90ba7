/*
 * Tests single proxies over connectors built by hand: StaticProxyConnector for one address,
 * NodeConnector, and RegionConnector for the controller. CredentialsProbe is attached as an
 * endpoint behavior and records the ClientCredentials of each channel as it is built. This lets
 * the tests see which user name, password or Windows credential went onto the channel. The
 * remaining tests cover connection events, the failures of a proxy with nothing to reach, and
 * which address changes raise ServiceEndpointChanged.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Threading;
using EvveVex.Executive;
using Xunit;
using static ClientProxies.Tests.StandIn;

namespace ClientProxies.Tests {
    public class ProxyTests {
        [Fact]
        public void SingleAddressProxiesConnectReadTheVersionAndReconnect() {
            using ( var standIn = new StandIn( 1 ) ) {
                // Both proxies share one connector, and each reads the same 2.1 version from node
                // 1.
                var connector = new StaticProxyConnector( standIn.Address( 1 ) );
                using ( var proxy = new ProxyBase <IVersionService>( connector ) )
                using ( var asyncProxy = new AsyncProxyBase <IAsyncVersionService>( connector ) ) {
                    int connected = 0, disconnected = 0;
                    proxy.ServiceConnected += ( s, e ) => connected++;
                    proxy.ServiceDisconnected += ( s, e ) => disconnected++;

                    proxy.WaitConnect( TimeSpan.FromSeconds( 10 ) );
                    Assert.True( proxy.IsConnected );
                    Assert.Equal( "2.1", proxy.GetVersion().ContractVersion.ToString() );
                    asyncProxy.Connect();
                    Assert.Equal( "2.1", asyncProxy.GetVersion().ContractVersion.ToString() );

                    // The counts reach 2. The connects come from WaitConnect and from Reconnect,
                    // and the disconnects come from Reconnect and from Disconnect.
                    proxy.Reconnect();
                    Assert.True( proxy.IsConnected );
                    Assert.Equal( 2, connected );
                    proxy.Disconnect();
                    Assert.False( proxy.IsConnected );
                    Assert.Equal( 2, disconnected );
                }
            }
        }

        [Fact]
        public void CustomAuthenticationPutsTheUserOnTheChannel() {
            using ( var standIn = new StandIn( 1 ) ) {
                var probe = new CredentialsProbe();
                // The third argument true selects custom authentication. The probe must then see
                // the user name and password, with certificate validation switched on.
                var custom = new StaticProxyConnector( standIn.Address( 1 ), new NetworkCredential( "alice", "secret" ), true ) { EndpointBehavior = probe };
                Assert.Same( PublicServiceBindings.CustomAuthNetTcp, custom.GetBinding() );
                using ( var proxy = new ProxyBase <IVersionService>( custom ) ) {
                    proxy.Connect();
                    Assert.NotNull( proxy.GetVersion() );
                    Assert.Equal( "alice", probe.Credentials.UserName.UserName );
                    Assert.Equal( "secret", probe.Credentials.UserName.Password );
                    Assert.NotEqual( X509CertificateValidationMode.None, probe.Credentials.ServiceCertificate.Authentication.CertificateValidationMode );
                }
                using ( var node = new NodeConnector( standIn.Address( 1 ), new NetworkCredential( "bob", "pw" ), true ) ) {
                    Assert.Same( PublicServiceBindings.CustomAuthNetTcp, node.GetBinding() );
                }

                var plainProbe = new CredentialsProbe();
                // Without that flag no user name is set, and the NetworkCredential object itself
                // is handed over as the Windows client credential.
                var plain = new StaticProxyConnector( standIn.Address( 1 ), new NetworkCredential( "alice", "secret" ) ) { EndpointBehavior = plainProbe };
                using ( var proxy = new ProxyBase <IVersionService>( plain ) ) {
                    proxy.Connect();
                    Assert.Null( plainProbe.Credentials.UserName.UserName );
                    Assert.Same( plain.Credential, plainProbe.Credentials.Windows.ClientCredential );
                }

                var regionProbe = new CredentialsProbe();
                // The RegionConnector starts without an address. ChangeAddress returns true at
                // once, and the executive proxy connects afterwards with bob as the user.
                var region = new RegionConnector( true ) { EndpointBehavior = regionProbe };
                using ( var executive = new ExecutiveServicesProxy( region ) ) {
                    Assert.True( region.ChangeAddress( standIn.Address( 1 ), new NetworkCredential( "bob", "pw" ) ) );
                    Assert.True( Eventually( () => executive.IsConnected ) );
                    Assert.Same( PublicServiceBindings.CustomAuthNetTcp, region.GetBinding() );
                    Assert.Equal( "bob", regionProbe.Credentials.UserName.UserName );
                }
                region.Dispose();
            }
        }

        [Fact]
        public void ServiceOfADisconnectedProxyThrows() {
            // With no connection made, reading Service throws CommunicationException rather than
            // handing back a channel.
            using ( var proxy = new ProxyBase <IVersionService>( "localhost:1" ) ) {
                Assert.Throws <CommunicationException>( () => proxy.Service );
            }
        }

        [Fact]
        public void WaitConnectGivesUpWithTheLastError() {
            using ( var proxy = new ProxyBase <IVersionService>( "localhost:" + FreePorts( 1 ) ) ) {
                var failures = 0;
                proxy.ServiceFailed += ( s, e ) => failures++;
                // WaitConnect gives up after 2 seconds and throws the same exception object that
                // LastException holds. ServiceFailed must have fired at least once by then.
                var error = Assert.ThrowsAny <SocketException>( () => proxy.WaitConnect( TimeSpan.FromSeconds( 2 ) ) );
                Assert.Same( proxy.LastException, error );
                Assert.True( failures > 0 );
            }
        }

        [Fact]
        public void EndpointChangeToTheSameAddressIsIgnored() {
            using ( var standIn = new StandIn() )
            using ( var agent = Agents.Create() ) {
                agent.Connect( standIn.Address( 1 ), null );
                var proxy = agent.StorageProxy;
                Assert.True( Eventually( () => proxy.IsConnected ) );
                var changes = 0;
                // Interlocked is used because the event is raised on threads other than the
                // test's.
                proxy.ServiceEndpointChanged += ( s, e ) => Interlocked.Increment( ref changes );

                // No ServiceEndpointChanged may follow, and the proxy stays connected; the move
                // below must raise it exactly once.
                agent.Connector.Reconnect(); // announces the same controller address again
                Assert.Equal( 0, changes );
                Assert.True( proxy.IsConnected );

                standIn.Region.MoveController( 2 );
                Assert.True( Eventually( () => changes == 1 ) );
            }
        }
    }
}
