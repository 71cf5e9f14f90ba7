// Stand-in for the storage controller, which can't be had here: the nodes of one region on localhost,
// which one of them is the controller, and the notifications the region pushes to its subscribers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using EvveVex.Executive;

namespace StorageController {
    public class Node {
        private readonly ServiceHost mHost;

        public Node( Region region, int number, int port ) {
            Number = number;
            Id = "node" + number;
            HostAddress = "localhost:" + port;
            Services = new NodeServices( region, Id );
            mHost = new ServiceHost( Services );
            AddEndpoint <IExecutiveService>();
            AddEndpoint <IRegionServices>();
            AddEndpoint <IStorageServices>();
            AddEndpoint <IVersionService>(); // the version service alone, for single-address proxies
        }

        public int Number { get; private set; }
        public string Id { get; private set; }
        public string HostAddress { get; private set; }
        public NodeServices Services { get; private set; }

        public RegionNodeData Data { get { return new RegionNodeData { Id = Id, HostAddress = HostAddress, Connected = true }; } }

        private void AddEndpoint <TService>() {
            var binding = PublicServiceBindings.NetTcp;
            mHost.AddServiceEndpoint( typeof( TService ), binding, PublicServiceAddress.GetTcpAddressEx <TService>( binding, HostAddress, false ) );
        }

        public void Open() { mHost.Open(); }

        public void Close() { mHost.Close(); }
    }

    public class Region : IDisposable {
        private readonly List <Node> mNodes = new List <Node>();
        private readonly int mPort;
        private volatile Node mController;

        /// <summary>Hosts <paramref name="nodes"/> nodes on localhost ports <paramref name="port"/>, port + 1, ...</summary>
        public Region( int port, int nodes, ContractVersionData contractVersion ) {
            mPort = port;
            ContractVersion = contractVersion;
            for ( var i = 0; i < nodes; i++ ) AddNode( false );
            mController = mNodes[0];
        }

        public ContractVersionData ContractVersion { get; private set; }

        public bool DiagnosticMode { get; set; }

        public string ControllerAddress { get { return mController.HostAddress; } }

        public RegionNodeData[] GetNodes() {
            lock ( mNodes ) return mNodes.Select( n => n.Data ).ToArray();
        }

        private Node Find( int number ) {
            lock ( mNodes ) return mNodes.FirstOrDefault( n => n.Number == number );
        }

        /// <summary>Adds a node on the next port; with <paramref name="notify"/>, tells the region and storage subscribers.</summary>
        public Node AddNode( bool notify = true ) {
            Node node;
            lock ( mNodes ) {
                var number = mNodes.Count == 0 ? 1 : mNodes.Max( n => n.Number ) + 1;
                node = new Node( this, number, mPort + number - 1 );
                node.Open();
                mNodes.Add( node );
            }
            if ( !notify ) return node;
            Push( n => n.Services.RegionServices, c => c.NodeAdded( node.Data ) );
            Push( n => n.Services.Storage, c => c.NodeAdded( node.Data ) );
            return node;
        }

        /// <summary>Removes node <paramref name="number"/>, other than the controller, and tells the region and storage subscribers.</summary>
        public Node RemoveNode( int number ) {
            var node = Find( number );
            if ( node == null || node == mController ) return null;
            lock ( mNodes ) mNodes.Remove( node );
            node.Close();
            Push( n => n.Services.RegionServices, c => c.NodeRemoved( node.Id ) );
            Push( n => n.Services.Storage, c => c.NodeRemoved( node.Id ) );
            return node;
        }

        /// <summary>Makes node <paramref name="number"/> the controller and tells the executive subscribers.</summary>
        public Node MoveController( int number ) {
            var node = Find( number );
            if ( node == null ) return null;
            mController = node;
            Push( n => n.Services.Executive, c => c.ControllerChanged( node.HostAddress ) );
            return node;
        }

        /// <summary>
        /// Pushes the storage notification named <paramref name="notification"/> about the object
        /// <paramref name="id"/>; the number of subscribers reached, or -1 for an unknown notification.
        /// </summary>
        public int Notify( string notification, string id ) {
            var method = typeof( IStorageServicesCallback ).GetMethod( notification );
            if ( method == null ) return -1;
            var args = method.GetParameters().Select( p => CreateArgument( p.ParameterType, id ) ).ToArray();
            return Push( n => n.Services.Storage, c => method.Invoke( c, args ) );
        }

        private static object CreateArgument( Type type, string id ) {
            if ( type == typeof( string ) ) return id;
            if ( type.IsArray ) {
                var array = Array.CreateInstance( type.GetElementType(), 1 );
                array.SetValue( CreateArgument( type.GetElementType(), id ), 0 );
                return array;
            }
            var data = (NotificationData)Activator.CreateInstance( type );
            data.Id = id;
            return data;
        }

        /// <summary>Pushes a notification to the subscribers of every node; the number reached.</summary>
        // From a thread of its own: every open duplex channel holds a thread of Mono's pool.
        public int Push <TCallback>( Func <Node, Subscribers <TCallback>> subscribers, Action <TCallback> notification )
            where TCallback : class {
            Node[] nodes;
            lock ( mNodes ) nodes = mNodes.ToArray();
            var delivered = 0;
            var thread = new Thread( () => delivered = nodes.Sum( n => subscribers( n ).Push( notification ) ) );
            thread.Start();
            thread.Join();
            return delivered;
        }

        public void Dispose() {
            lock ( mNodes ) foreach ( var node in mNodes ) node.Close();
        }
    }
}
