/*
 * Tests how an agent's region connector keeps one node connector per node as the StandIn region
 * adds, connects and removes nodes. It also tests how resetting and changing the connector's
 * address rebuild those node connectors. ConnectorCount counts every connector, while
 * ConnectedNodeCount and ConnectedNodes cover only the connected ones, so the tests check both.
 */
using System.Linq;
using System.Threading;
using EvveVex.Executive;
using Xunit;
using static ClientProxies.Tests.StandIn;

namespace ClientProxies.Tests {
    public class RegionConnectorTests {
        [Fact]
        public void NodesAddedAndRemovedUpdateTheConnectedNodes() {
            using ( var standIn = new StandIn() )
            using ( var agent = Agents.Create() ) {
                var connector = agent.Connector;
                var changes = 0;
                connector.ConnectedNodesChanged += ( s, e ) => Interlocked.Increment( ref changes );
                agent.Connect( standIn.Address( 1 ), null );
                Assert.True( Eventually( () => connector.ConnectedNodeCount == 2 ) );
                // Changes are counted from here, so that events from the initial connect do not
                // satisfy the later check.
                var before = changes;

                // StandIn reserves nodes + 2 ports, so a third node fits at Address(3), which is
                // Port + 2.
                standIn.Region.AddNode();
                Assert.True( Eventually( () => connector.ConnectedNodeCount == 3 ) );
                Assert.Equal( 3, connector.ConnectorCount );
                Assert.Contains( standIn.Address( 3 ), connector.ConnectedNodes );
                Assert.True( Eventually( () => changes > before ) );

                standIn.Region.RemoveNode( 3 );
                Assert.True( Eventually( () => connector.ConnectorCount == 2 ) );
                Assert.DoesNotContain( standIn.Address( 3 ), connector.ConnectedNodes );
            }
        }

        [Fact]
        public void NodeNotificationsFollowTheNodesState() {
            using ( var standIn = new StandIn() )
            using ( var agent = Agents.Create() ) {
                var connector = agent.Connector;
                agent.Connect( standIn.Address( 1 ), null );
                Assert.True( Eventually( () => connector.ConnectedNodeCount == 2 ) );
                // The node is marked as not connected, and the test announces it itself with
                // NodeAdded.
                var node = standIn.Region.AddNode( false ).Data;
                node.Connected = false;

                // A node added twice is one connector, not connected until the node connects.
                standIn.Region.Push( n => n.Services.RegionServices, c => c.NodeAdded( node ) );
                // The second NodeAdded is a duplicate, so the count settles at 3, not 4.
                standIn.Region.Push( n => n.Services.RegionServices, c => c.NodeAdded( node ) );
                Assert.True( Eventually( () => connector.ConnectorCount == 3 ) );
                standIn.Region.Push( n => n.Services.RegionServices, c => c.NodeConnected( node ) );
                Assert.True( Eventually( () => connector.ConnectedNodes.Contains( node.HostAddress ) ) );
                Assert.Equal( 3, connector.ConnectorCount );

                // Removing a node the region does not know changes nothing.
                standIn.Region.Push( n => n.Services.RegionServices, c => c.NodeRemoved( "node9" ) );
                // Removing the node by its Id drops its connector, leaving the original two nodes,
                // both connected.
                standIn.Region.Push( n => n.Services.RegionServices, c => c.NodeRemoved( node.Id ) );
                Assert.True( Eventually( () => connector.ConnectorCount == 2 ) );
                Assert.Equal( 2, connector.ConnectedNodeCount );
            }
        }

        [Fact]
        public void ResetAddressThenChangeAddressConnectsAgain() {
            using ( var standIn = new StandIn() )
            using ( var agent = Agents.Create() ) {
                var connector = agent.Connector;
                agent.Connect( standIn.Address( 1 ), null );
                Assert.True( Eventually( () => connector.ConnectedNodeCount == 2 && agent.ExecutiveProxy.IsConnected ) );

                // ResetAddress takes effect before it returns: the connector is disconnected and
                // no node connectors are left.
                connector.ResetAddress();
                Assert.False( connector.IsConnected );
                Assert.Equal( 0, connector.ConnectorCount );

                // Changing the address to node 2 connects again, while ServiceHostAddress stays
                // node 1, where the controller runs.
                Assert.True( connector.ChangeAddress( standIn.Address( 2 ) ) );
                Assert.True( Eventually( () => connector.IsConnected && connector.ConnectedNodeCount == 2 ) );
                Assert.Equal( standIn.Address( 1 ), connector.ServiceHostAddress );
            }
        }
    }
}
