using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using EvveVex.Executive;
using StorageController;
using Xunit;

// One test at a time, without xunit's synchronization context that runs work on a couple of threads.
[assembly: CollectionBehavior( DisableTestParallelization = true, MaxParallelThreads = -1 )]

namespace ClientProxies.Tests {
    /// <summary>The stand-in controller's region, hosted in process on free localhost ports.</summary>
    public sealed class StandIn : IDisposable {
        /// <summary>
        /// This lets the pool start up to 32 threads without delay. The tests block threads in
        /// waits while proxies need pool threads for their callbacks.
        /// </summary>
        static StandIn() { ThreadPool.SetMinThreads( 32, 32 ); }

        public StandIn( int nodes = 2, ContractVersionData version = null ) {
            PlainHost();
            // Reserves nodes + 2 consecutive ports. With the default 2 nodes that is Port to Port
            // + 3, and a node added later, such as node 3, takes Port + 2.
            Port = FreePorts( nodes + 2 );
            Region = new Region( Port, nodes, version ?? Versioning.ContractVersion );
        }

        public int Port { get; private set; }
        public Region Region { get; private set; }

        /// <summary>
        /// Nodes are numbered from 1: Address(1) is Port, and Address(2) is Port + 1.
        /// </summary>
        public string Address( int node ) { return "localhost:" + ( Port + node - 1 ); }

        public void Dispose() { Region.Dispose(); }

        /// <summary>
        /// Hosts the test as a console program does, with no synchronization context for the proxies
        /// to capture: xunit's waits for every callback posted to it before it ends a test.
        /// </summary>
        public static void PlainHost() { SynchronizationContext.SetSynchronizationContext( null ); }

        /// <summary>A port from which <paramref name="count"/> ports in a row are free.</summary>
        public static int FreePorts( int count ) {
            // If any port in the run is taken, a new run is tried from a fresh port chosen by the
            // system.
            while ( true ) {
                var listeners = new List <TcpListener>();
                try {
                    // Port 0 lets the system pick a free port, which becomes the first of the run.
                    listeners.Add( new TcpListener( IPAddress.Loopback, 0 ) );
                    listeners[0].Start();
                    var port = ( (IPEndPoint)listeners[0].LocalEndpoint ).Port;
                    for ( var i = 1; i < count; i++ ) {
                        listeners.Add( new TcpListener( IPAddress.Loopback, port + i ) );
                        listeners[i].Start();
                    }
                    return port;
                }
                catch ( SocketException ) {}
                finally {
                    // The listeners are stopped before returning, so the ports are only known to
                    // be free when the check is made.
                    foreach ( var listener in listeners ) listener.Stop();
                }
            }
        }

        /// <summary>Waits a few seconds for the condition.</summary>
        public static bool Eventually( Func <bool> condition, int seconds = 10 ) {
            var watch = Stopwatch.StartNew();
            // The condition is tested before any sleep, so a condition that already holds returns
            // at once. Otherwise it is polled every 50 ms.
            while ( !condition() ) {
                if ( watch.Elapsed > TimeSpan.FromSeconds( seconds ) ) return false;
                Thread.Sleep( 50 );
            }
            return true;
        }

        /// <summary>Pushes until the notification has arrived: a subscriber may be reconnecting.</summary>
        public static bool PushUntil( Action push, Func <bool> arrived ) {
            // Up to 10 pushes, each given 1 second to arrive, so about 10 seconds in all.
            for ( var i = 0; i < 10; i++ ) {
                push();
                if ( Eventually( arrived, 1 ) ) return true;
            }
            return false;
        }
    }

    public static class Agents {
        public static BaseServiceAgent <RecordingProxy> Create() {
            StandIn.PlainHost();
            // The context is cleared before the agent is created, so its proxies capture none.
            return (BaseServiceAgent <RecordingProxy>)ServiceProxyUtilities.CreateServiceAgent <RecordingProxy>();
        }

        /// <summary>The agent's OnConnectionChanged events, as "connected address user".</summary>
        public static ConcurrentQueue <string> RecordChanges( IBaseServiceAgent <BaseStorageServicesProxy> agent ) {
            var changes = new ConcurrentQueue <string>();
            // The bool prints as "True" or "False", which the tests match with StartsWith.
            agent.OnConnectionChanged += ( connected, address, user ) => changes.Enqueue( connected + " " + address + " " + user );
            return changes;
        }
    }

    /// <summary>A storage proxy that records the notifications it handles.</summary>
    public class RecordingProxy : BaseStorageServicesProxy {
        public readonly ConcurrentQueue <string> Received = new ConcurrentQueue <string>();

        public override void PhysicalDiskAdded( PhysicalDiskData disk ) { Received.Enqueue( "PhysicalDiskAdded " + disk.Id ); }

        public override void LogicalDiskChanged( LogicalDiskData disk ) { Received.Enqueue( "LogicalDiskChanged " + disk.Id ); }

        public bool Got( string notification ) { return Received.Contains( notification ); }
    }

    /// <summary>An agent that counts configuration changes, wired as ServiceProxyUtilities wires one.</summary>
    public class ConfigCountingAgent : BaseServiceAgent <RecordingProxy> {
        public int ConfigChanges;

        public ConfigCountingAgent() {
            var proxy = new RecordingProxy();
            // The proxy must share the agent's Connector before Init wires it in.
            proxy.SetConnector( Connector );
            Init( proxy );
        }

        protected override void OnRegionProxyConfigChangedEx() { Interlocked.Increment( ref ConfigChanges ); }
    }

    /// <summary>Keeps the client credentials of the channels it is applied to.</summary>
    public class CredentialsProbe : IEndpointBehavior {
        public volatile System.ServiceModel.Description.ClientCredentials Credentials;

        public void AddBindingParameters( ServiceEndpoint endpoint, BindingParameterCollection bindingParameters ) {}

        public void ApplyClientBehavior( ServiceEndpoint endpoint, ClientRuntime clientRuntime ) {
            // Each channel this is applied to replaces the credentials, so only the most recently
            // applied channel's are kept.
            Credentials = endpoint.Behaviors.Find <System.ServiceModel.Description.ClientCredentials>();
        }

        public void ApplyDispatchBehavior( ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher ) {}

        public void Validate( ServiceEndpoint endpoint ) {}
    }
}
