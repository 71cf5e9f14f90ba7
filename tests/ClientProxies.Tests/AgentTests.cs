/*
 * Exercises the service agent end to end against a StandIn region on free localhost ports, one
 * port per node. Most tests connect and then poll with Eventually, because node connectors,
 * proxies and OnConnectionChanged events settle on other threads after Connect returns.
 * RecordChanges turns each event into a string such as "True localhost:5000 corp\alice", which
 * several tests match. The cases cover reaching the controller through another node, refused and
 * unsupported connections, reconnecting, notifications, executive calls, a moving controller and
 * the offline agent.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using EvveVex.Executive;
using Xunit;
using static ClientProxies.Tests.StandIn;

namespace ClientProxies.Tests {
    public class AgentTests {
        [Fact]
        public void ConnectReachesTheControllerThroughANode() {
            // A default StandIn has two nodes, on Port and Port + 1. The agent connects to node 2,
            // yet the assertions expect node 1 as host address, so the agent has to reach the
            // controller from a node that is not the controller.
            using ( var standIn = new StandIn() )
            using ( var agent = Agents.Create() ) {
                var changes = Agents.RecordChanges( agent );
                agent.Connect( standIn.Address( 2 ), new NetworkCredential( "alice", "secret", "corp" ) );

                Assert.True( Eventually( () => changes.Contains( "True " + standIn.Address( 1 ) + @" corp\alice" ) ) );
                Assert.Equal( standIn.Address( 1 ), agent.HostAddress );
                // No version was passed to StandIn, so the region reports
                // Versioning.ContractVersion, which this assertion takes to be 2.1.
                Assert.Equal( "2.1", agent.ServiceVersion.ContractVersion.ToString() );
                Assert.True( agent.StorageProxy.IsConnected );
                // The nodes are sorted because the test relies on no order kept by the connector;
                // the entry node and the controller must both be connected.
                Assert.True( Eventually( () => agent.Connector.ConnectedNodes.OrderBy( a => a ).SequenceEqual( new[] { standIn.Address( 1 ), standIn.Address( 2 ) } ) ) );
                Assert.True( Eventually( () => agent.ExecutiveProxy.IsConnected ) );
                Assert.Equal( standIn.Address( 1 ), agent.ExecutiveProxy.ServiceHostAddress );
            }
        }

        [Fact]
        public void ConnectWithNothingListeningThrowsAtOnce() {
            using ( var agent = Agents.Create() ) {
                var watch = Stopwatch.StartNew();
                // FreePorts stops its listeners before returning, so nothing listens on that port
                // and the connect is refused. The 10 second limit checks that the refusal comes
                // back at once instead of being waited out.
                Assert.ThrowsAny <SocketException>( () => agent.Connect( "localhost:" + FreePorts( 1 ), null ) );
                Assert.True( watch.Elapsed < TimeSpan.FromSeconds( 10 ) );
                Assert.Null( agent.ServiceVersion );
            }
        }

        /// <summary>
        /// Major 3 is another major version, and 2.0 is below the default 2.1. Either must throw a
        /// NotSupportedException whose message names the version, say "3.0", and must leave the
        /// connector and the storage proxy disconnected.
        /// </summary>
        [Theory]
        [InlineData( 3, 0 )] // another major version
        [InlineData( 2, 0 )] // older than the client needs
        public void ConnectToAnUnsupportedControllerThrowsAndStaysDisconnected( int major, int minor ) {
            using ( var standIn = new StandIn( 1, new ContractVersionData { Major = major, Minor = minor } ) )
            using ( var agent = Agents.Create() ) {
                var error = Assert.Throws <NotSupportedException>( () => agent.Connect( standIn.Address( 1 ), null ) );
                Assert.Contains( major + "." + minor, error.Message );
                Assert.Null( agent.ServiceVersion );
                Assert.False( agent.Connector.IsConnected );
                Assert.False( agent.StorageProxy.IsConnected );
            }
        }

        [Fact]
        public void ConnectAcceptsANewerMinorVersion() {
            using ( var standIn = new StandIn( 1, new ContractVersionData { Major = 2, Minor = 5 } ) )
            using ( var agent = Agents.Create() ) {
                // A larger minor number within major 2 is accepted, and the reported version is
                // the region's, 2.5.
                agent.Connect( standIn.Address( 1 ), null );
                Assert.Equal( "2.5", agent.ServiceVersion.ContractVersion.ToString() );
                Assert.True( agent.StorageProxy.IsConnected );
            }
        }

        [Fact]
        public void DisconnectIsPromptAndConnectingAgainWorks() {
            using ( var standIn = new StandIn() )
            using ( var agent = Agents.Create() ) {
                var changes = Agents.RecordChanges( agent );
                // No credential is passed below, so the recorded user is the current Windows
                // account name.
                var user = WindowsIdentity.GetCurrent().Name;
                agent.Connect( standIn.Address( 1 ), null );
                Assert.True( Eventually( () => changes.Contains( "True " + standIn.Address( 1 ) + " " + user ) ) );

                var watch = Stopwatch.StartNew();
                // Disconnect has to return within 5 seconds. Afterwards the last recorded event
                // must start with "False ", the version must be cleared and no node connectors may
                // remain.
                agent.Disconnect();
                Assert.True( watch.Elapsed < TimeSpan.FromSeconds( 5 ) );
                Assert.True( Eventually( () => changes.Last().StartsWith( "False " ) ) );
                Assert.Null( agent.ServiceVersion );
                Assert.False( agent.StorageProxy.IsConnected );
                Assert.Equal( 0, agent.Connector.ConnectorCount );

                agent.Connect( standIn.Address( 1 ), null );
                Assert.True( Eventually( () => changes.Last().StartsWith( "True " ) && agent.StorageProxy.IsConnected ) );
                Assert.NotNull( agent.ServiceVersion );
            }
        }

        [Fact]
        public void StorageNotificationsReachTheProxyAndConfigurationChangesTheAgent() {
            using ( var standIn = new StandIn( 1 ) )
            using ( var agent = new ConfigCountingAgent() ) {
                agent.Connect( standIn.Address( 1 ), null );
                var proxy = agent.StorageProxy;

                // PushUntil pushes up to 10 times and waits a second after each push, since a push
                // made while the proxy is still subscribing may be lost.
                Assert.True( PushUntil( () => standIn.Region.Notify( "PhysicalDiskAdded", "d1" ), () => proxy.Got( "PhysicalDiskAdded d1" ) ) );
                Assert.True( PushUntil( () => standIn.Region.Notify( "LogicalDiskChanged", "ld1" ), () => proxy.Got( "LogicalDiskChanged ld1" ) ) );
                Assert.True( PushUntil( () => standIn.Region.Notify( "ConfigurationChanged", "c1" ), () => agent.ConfigChanges > 0 ) );
                // The count is taken again here because repeated pushes of c1 may already have
                // raised it above 1, so the reset is checked as a further increase.
                var changes = agent.ConfigChanges;
                Assert.True( PushUntil( () => standIn.Region.Notify( "ConfigurationReset", "c2" ), () => agent.ConfigChanges > changes ) );
            }
        }

        [Fact]
        public void ExecutiveProxyAnswersFromTheController() {
            using ( var standIn = new StandIn() )
            using ( var agent = Agents.Create() ) {
                agent.Connect( standIn.Address( 2 ), null );
                var executive = agent.ExecutiveProxy;
                executive.WaitConnect( TimeSpan.FromSeconds( 10 ) );

                // Although the agent connected through node 2, the executive still reports node 1
                // as the controller address. Reverse must return the strings in reverse order.
                Assert.Equal( standIn.Address( 1 ), executive.EndGetControllerAddress( executive.BeginGetControllerAddress( null, null ) ) );
                Assert.Equal( new[] { "c", "b", "a" },
                              executive.EndDiagnosticMethod( executive.BeginDiagnosticMethod( DiagnosticOpcode.Reverse, new[] { "a", "b", "c" }, null, null ) ) );
                Assert.True( executive.BeginSetDiagnosticMode( true, null, null ).AsyncWaitHandle.WaitOne( TimeSpan.FromSeconds( 10 ) ) );
                Assert.True( standIn.Region.DiagnosticMode );
            }
        }

        [Fact]
        public void ProxiesFollowTheControllerToAnotherNode() {
            using ( var standIn = new StandIn() )
            using ( var agent = Agents.Create() ) {
                agent.Connect( standIn.Address( 1 ), null );
                // Both nodes and the executive proxy must be up before the move, so that the move
                // is seen as a change to an established connection.
                Assert.True( Eventually( () => agent.Connector.ConnectedNodeCount == 2 && agent.ExecutiveProxy.IsConnected ) );

                standIn.Region.MoveController( 2 );

                Assert.True( Eventually( () => agent.HostAddress == standIn.Address( 2 ) ) );
                Assert.True( Eventually( () => agent.StorageProxy.IsConnected && agent.StorageProxy.ServiceHostAddress == standIn.Address( 2 ) ) );
                Assert.True( Eventually( () => agent.ExecutiveProxy.IsConnected && agent.ExecutiveProxy.ServiceHostAddress == standIn.Address( 2 ) ) );
            }
        }

        [Fact]
        public void OfflineAgentDoesNothing() {
            var agent = new NullBaseServiceAgent <RecordingProxy>();
            agent.Init();
            Assert.IsType <NullProxyConnector>( agent.StorageProxy.Connector );
            Assert.IsType <NullProxyConnector>( agent.ExecutiveProxy.Connector );

            // The null agent's proxies get NullProxyConnector. Connect, Disconnect and Dispose
            // must connect nothing even when given an address, while Dispose still disposes the
            // storage proxy.
            agent.Connect( "localhost:1", null );
            Assert.False( agent.StorageProxy.IsConnected );
            Assert.Equal( "", agent.HostAddress );
            Assert.Null( agent.ServiceVersion );
            agent.Disconnect();
            agent.Dispose();
            Assert.True( agent.StorageProxy.IsDisposed );
        }
    }
}
