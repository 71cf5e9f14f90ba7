/*
 * Connects a service agent to the address given on the command line and prints the notifications
 * it subscribes to. It then queries the executive service once, and disconnects when Enter is
 * pressed. The storage proxy subclass turns disk and node notifications into console lines. Main
 * hooks the connection, configuration, node and address events before calling Connect, so events
 * raised during connection are printed too. Exit code 2 means bad arguments, 1 a failed
 * connection, and 0 a normal run.
 */
using System;
using System.Net;
using System.Threading;
using ClientProxies;
using EvveVex.Executive;

namespace AgentExample {
    /// <summary>A storage proxy that prints the notifications it handles.</summary>
    public class PrintingStorageProxy : BaseStorageServicesProxy {
        public override void PhysicalDiskAdded( PhysicalDiskData disk ) { Console.WriteLine( "PhysicalDiskAdded {0}", disk.Id ); }

        public override void PhysicalDiskRemoved( string diskId ) { Console.WriteLine( "PhysicalDiskRemoved {0}", diskId ); }

        public override void LogicalDiskChanged( LogicalDiskData disk ) { Console.WriteLine( "LogicalDiskChanged {0}", disk.Id ); }

        public override void NodeAdded( RegionNodeData node ) { Console.WriteLine( "NodeAdded {0} at {1}", node.Id, node.HostAddress ); }

        public override void NodeRemoved( string nodeId ) { Console.WriteLine( "NodeRemoved {0}", nodeId ); }
    }

    public static class Program {
        public static int Main( string[] args ) {
            // Accepts either an address alone, or an address followed by user and password; any
            // other argument count prints usage.
            if ( args.Length != 1 && args.Length != 3 ) {
                Console.Error.WriteLine( "Usage: AgentExample.exe host:port [user password]" );
                return 2;
            }
            // Raises the thread pool's minimum worker and I/O threads to 32, so the pool grows to
            // that many threads without its usual ramp-up delay.
            ThreadPool.SetMinThreads( 32, 32 );
            // With only an address given, Connect receives a null credential.
            var credential = args.Length == 3 ? new NetworkCredential( args[1], args[2] ) : null;

            using ( var agent = (BaseServiceAgent <PrintingStorageProxy>)ServiceProxyUtilities.CreateServiceAgent <PrintingStorageProxy>() ) {
                agent.OnConnectionChanged += ( connected, address, user ) =>
                    Console.WriteLine( "OnConnectionChanged: connected={0} address={1} user={2}", connected, address, user );
                agent.StorageProxy.ConfigChanged += () => Console.WriteLine( "Configuration changed" );
                agent.Connector.ConnectedNodesChanged += ( s, e ) =>
                    Console.WriteLine( "Connected nodes: {0} ({1})", e.ConnectedNodes, string.Join( ", ", agent.Connector.ConnectedNodes ) );
                agent.Connector.AddressChanged += ( s, e ) => Console.WriteLine( "Controller at {0}: HostAddress {1}", e.HostAddress, agent.HostAddress );

                try {
                    agent.Connect( args[0], credential );
                }
                catch ( Exception ex ) {
                    // Any exception from Connect ends the run with code 1, and the using block
                    // still disposes the agent.
                    Console.WriteLine( "Connection failed: {0}: {1}", ex.GetType().Name, ex.Message );
                    return 1;
                }
                Console.WriteLine( "HostAddress: {0}", agent.HostAddress );
                Console.WriteLine( "ServiceVersion: {0}", agent.ServiceVersion.ContractVersion );
                Console.WriteLine( "Connected nodes: {0}", string.Join( ", ", agent.Connector.ConnectedNodes ) );

                var executive = agent.ExecutiveProxy;
                executive.WaitConnect( TimeSpan.FromSeconds( 10 ) );
                // Each End call blocks until its Begin call completes, so these asynchronous calls
                // run one after another; no callback or state is passed.
                Console.WriteLine( "Controller address: {0}", executive.EndGetControllerAddress( executive.BeginGetControllerAddress( null, null ) ) );
                var answer = executive.EndDiagnosticMethod( executive.BeginDiagnosticMethod( DiagnosticOpcode.Reverse, new[] { "one", "two" }, null, null ) );
                Console.WriteLine( "Diagnostic Reverse(one, two): {0}", string.Join( ", ", answer ) );

                Console.WriteLine( "Press Enter to disconnect." );
                Console.ReadLine();
                // Disconnect runs explicitly before the using block disposes the agent.
                agent.Disconnect();
                Console.WriteLine( "Disconnected." );
            }
            return 0;
        }
    }
}
