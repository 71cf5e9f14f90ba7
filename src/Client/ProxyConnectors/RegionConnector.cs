/*
 * Connects to a region controller by way of per-node executive connectors, keyed
 * case-insensitively by host address and tried in turn. The controller address a node reports is
 * written by OnAddressChanged into the base Connector, cast to StaticProxyConnector. Once
 * connected, the node list read from the controller replaces the connector set, and region
 * callbacks keep it current. Two one-shot timers retry connections: one over the node connectors
 * while none is connected, one on the region service after a fault. mRegionConnectorLock guards
 * both dictionaries and both timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using EvveVex.Executive;

namespace ClientProxies {
    public class RegionConnector
        : DuplexProxyBase< IRegionServices, IRegionServicesCallback >,
          IRegionServicesCallback,
          IConfigurationServiceCallback,
          INodeServiceCallback,
          IProxyConnector {
        #region Public Event Handlers

        public event EventHandler <ConnectedNodesEventArgs> ConnectedNodesChanged;

        #endregion

        #region Construction

        /// <summary>
        /// With no addresses, ChangeAddress must supply them before any node can connect.
        /// </summary>
        public RegionConnector( bool customAuthentication = false )
            : this( new string[0], null, customAuthentication ) { }

        public RegionConnector( string netAddress, NetworkCredential credential = null )
            : this( new[] { netAddress }, credential, false ) { }

        /// <summary>
        /// The base proxy starts with an empty address; the real address arrives later through
        /// OnAddressChanged.
        /// </summary>
        public RegionConnector( string[] netAddresses, NetworkCredential credential = null, bool customAuthentication = false )
            : base( string.Empty, credential, customAuthentication ) {
            mConnectors = new Dictionary <string, NodeConnector>( StringComparer.CurrentCultureIgnoreCase );

            mNodes = new Dictionary <string, RegionNodeData>( StringComparer.CurrentCultureIgnoreCase );
            CustomAuthentication = customAuthentication;

            // Duplicate addresses get a single connector, compared ignoring case under the current
            // culture; for example "Host" and "host" share one.
            Array.ForEach(
                netAddresses,
                addr => {
                    if ( !mConnectors.ContainsKey( addr ) ) mConnectors.Add( addr, CreateNodeConnector( addr, credential ) );
                }
            );
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Number of nodes currently connected thru this connector
        /// </summary>
        public int ConnectedNodeCount {
            get {
                lock (mRegionConnectorLock ) {
                    // Counts under the lock so that OnServiceConnected cannot swap the dictionary
                    // mid-count.
                    return mConnectors.Count( pair => pair.Value.IsConnected );
                }
            }
        }

        /// <summary>
        /// Addess of the nodes currently connected thru this connector
        /// </summary>
        public string[] ConnectedNodes {
            get {
                lock (mRegionConnectorLock ) {
                    var list = new List <string>( mConnectors.Count );
                    // Returns a copy, so callers can keep it without holding the lock.
                    list.AddRange( from pair in mConnectors where pair.Value.IsConnected select pair.Value.ServiceHostAddress );

                    return list.ToArray();
                }
            }
        }

        /// <summary>
        /// Counts all node connectors, connected or not; BaseServiceAgent.Disconnect treats zero as
        /// nothing to reset.
        /// </summary>
        public int ConnectorCount {
            get {
                lock (mRegionConnectorLock ) {
                    return mConnectors.Count;
                }
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnServiceConnected() {
            // A connection makes the fault-retry timer unneeded, so it is stopped first.
            StopRegionControllerPinger();
            Trace("RegionConnector.OnServiceConnected to {0} called.", ServiceHostAddress);

            RegionNodeData[] regionNodes;
            try
            {
                // If the node list cannot be read, the failure is recorded and the method returns
                // without raising AddressChanged or running the base handler.
                regionNodes = Service.GetNodes();
            }
            catch (CommunicationException ex)
            {
                LastException = ex;
                return;
            }

            try {
                // The new set is built on the side and swapped in at the end. Connectors for
                // listed addresses are moved over and reused; the others are created.
                var connectors = new Dictionary<string, NodeConnector>( StringComparer.CurrentCultureIgnoreCase );
                lock ( mRegionConnectorLock ) {
                    mNodes.Clear();
                    Array.ForEach(
                        regionNodes, node => {
                            mNodes.Add( node.Id, node );

                            NodeConnector connector;
                            if ( mConnectors.TryGetValue( node.HostAddress, out connector ) )
                                mConnectors.Remove( node.HostAddress );
                            else
                                connector = CreateNodeConnector( node.HostAddress, Credential );

                            // A second node with an already listed host address is dropped: its
                            // fresh connector is disposed and its id is removed from mNodes.
                            if ( connectors.ContainsKey( node.HostAddress ) ) {
                                mNodes.Remove( node.Id );
                                RemoveConnector( connector );
                                return;
                            }
                            else
                                connectors.Add( node.HostAddress, connector );

                            // Only nodes the controller marks as connected get a connect attempt
                            // now; the others wait for a NodeConnected callback.
                            if ( node.Connected ) connector.ConnectAsync();
                        }
                    );
                    // Whatever remains in mConnectors belongs to addresses the controller did not
                    // list. These connectors are disposed, and the node pinger stopped, before the
                    // swap.
                    RemoveAllConnectors();
                    mConnectors = connectors;
                }
            }
            catch ( Exception ex ) {
                // Any failure while rebuilding, such as a duplicate node id, is recorded.
                // mConnectors is then not replaced, but AddressChanged and the base handler still
                // run.
                LastException = ex;
            }

            EventHandlerExtender.Raise( AddressChanged, this, new HostAddressEventArgs { HostAddress = ServiceHostAddress } );
            base.OnServiceConnected();
            Trace("RegionConnector.OnServiceConnected exited.");
        }

        protected override void OnServiceDisconnected() {
            lock ( mRegionConnectorLock ) {
                // Node records are cleared on disconnect but node connectors are kept, so the node
                // pinger can still retry them.
                mNodes.Clear();
            }
            base.OnServiceDisconnected();
        }

        private NodeConnector CreateNodeConnector( string netAddress, NetworkCredential credential ) {
            // Every connector is wired to these three handlers here; RemoveConnector and
            // RemoveRegionNode undo exactly these subscriptions.
            var connector = new NodeConnector(netAddress, credential, CustomAuthentication);
            connector.AddressChanged += OnAddressChanged;
            connector.ServiceConnected += OnNodeConnected;
            connector.ServiceDisconnected += OnNodeDisconnected;
            return connector;
        }

        #endregion

        #region Node Connectors List

        private void AddRegionNode( RegionNodeData node ) {
            lock ( mRegionConnectorLock ) {
                // Ignored when the id or the host address is already known, so repeated callbacks
                // add nothing.
                if ( mNodes.ContainsKey( node.Id ) || mConnectors.ContainsKey( node.HostAddress ) ) {
                    return;
                }
                mNodes.Add(node.Id, node);
                var connector = CreateNodeConnector(node.HostAddress, Credential);
                mConnectors.Add(node.HostAddress, connector);
                if (node.Connected)
                    connector.ConnectAsync();
            }
        }

        private void RemoveRegionNode( string nodeId ) {
            NodeConnector connector;
            lock ( mRegionConnectorLock ) {
                RegionNodeData regionNode;
                if ( !mNodes.TryGetValue( nodeId, out regionNode ) ) return;
                // Unsubscribing happens under the lock, but Dispose runs after the lock is
                // released, so a slow dispose does not block other users of the lock.
                connector = mConnectors[regionNode.HostAddress];
                mConnectors.Remove( regionNode.HostAddress );
                mNodes.Remove( nodeId );
                connector.AddressChanged -= OnAddressChanged;
                connector.ServiceConnected -= OnNodeConnected;
                connector.ServiceDisconnected -= OnNodeDisconnected;
            }
            connector.Dispose();
        }

        #endregion

        #region Fail-Over Synthesis

        /// <summary>
        /// Throws ObjectDisposedException after disposal. It drops the region connection and all
        /// node connectors and clears the address; a null address raises no AddressChanged in
        /// StaticProxyConnector.
        /// </summary>
        public void ResetAddress() {
            lock ( mRegionConnectorLock ) {
                CheckIfDisposed();
                Disconnect();
                RemoveAllConnectors();
                mNodes.Clear();
                ( (StaticProxyConnector)Connector ).HostAddress = null;
            }
        }

        public bool ChangeAddress( string newAddress, NetworkCredential credential = null ) {
            return ChangeAddress( new[] { newAddress }, credential );
        }

        public bool ChangeAddress( string[] newAddresses, NetworkCredential credential ) {
            lock ( mRegionConnectorLock ) {
                // Resetting first disposes the connectors for the previous addresses before the
                // new ones are added.
                ResetAddress();
                ( (StaticProxyConnector) Connector ).Credential = credential;
                Array.ForEach(
                    newAddresses,
                    addr => {
                        if ( !mConnectors.ContainsKey( addr ) ) mConnectors.Add( addr, CreateNodeConnector( addr, credential ) );
                    }
                );
                // True only if some node connected synchronously; otherwise the node pinger keeps
                // retrying in the background.
                return TryConnect();
            }
        }

        private bool TryConnect() {
            // Tries connectors in dictionary enumeration order and stops at the first success.
            if ( mConnectors.Values.FirstOrDefault( TryConnect ) != null ) return true;
            StartNodeConnectorsPinger();
            return false;
        }

        private bool TryConnect( NodeConnector connector ) {
            try {
                connector.Connect();
                return true;
            }
            catch ( Exception ex ) {
                ( (StaticProxyConnector)Connector ).HostAddress = null;
                // Each failure clears the host address and overwrites LastException, so after all
                // connectors fail it holds the last one's error.
                LastException = ex;
                return false;
            }
        }

        #endregion

        #region Connector Pinger

        private void PingNodeConnectors( object state ) {
            HashSet <NodeConnector> connectors;
            lock ( mRegionConnectorLock ) {
                // A null timer means the pinger was stopped while this callback was queued.
                if ( mNodeConnectorsPinger == null ) return;
                // The snapshot lets the blocking connect attempts below run outside the lock.
                connectors = new HashSet<NodeConnector>(mConnectors.Values);
            }

            // After a success the one-shot timer is left unscheduled; OnNodeConnected clears the
            // field.
            if ( connectors.FirstOrDefault( TryConnect ) != null ) {
                Trace( "RegionConnector stopped pinger, due to a successful connect" );
                return;
            }

            lock ( mRegionConnectorLock ) {
                if ( mNodeConnectorsPinger == null ) return;
                // Back-off: the delays go 5, 10, 15 and 20 seconds, then stay at
                // REGION_CONTROLLER_PING_INTERVAL.
                if ( mNodeConnectorsPingPeriod < TimeSpan.FromSeconds( REGION_CONTROLLER_PING_INTERVAL ) )
                    mNodeConnectorsPingPeriod += TimeSpan.FromSeconds( 5 );
                mNodeConnectorsPinger.Change( mNodeConnectorsPingPeriod, Timeout.InfiniteTimeSpan );
            }
        }

        private void StartNodeConnectorsPinger() {
            // At most one pinger runs at a time, and none starts after disposal. Every caller
            // holds mRegionConnectorLock.
            if ( mNodeConnectorsPinger != null || IsDisposed ) return;
            Trace("RegionConnector started pinger");
            mNodeConnectorsPingPeriod = TimeSpan.FromSeconds( 5 );
            mNodeConnectorsPinger = new Timer( PingNodeConnectors, null, mNodeConnectorsPingPeriod, Timeout.InfiniteTimeSpan );
        }

        private void StopNodeConnectorsPinger() {
            if ( mNodeConnectorsPinger != null ) {
                mNodeConnectorsPinger.Dispose();
                mNodeConnectorsPinger = null;
                Trace("RegionConnector stopped pinger");
            }
        }

        #endregion

        #region Controller Pinger

        private void PingRegionController( object state ) {
            lock ( mRegionConnectorLock ) {
                if ( mRegionControllerPinger == null ) return;
                try {
                    // Connect runs while the lock is held, so other locked members wait for this
                    // attempt.
                    Connect();
                }
                catch ( Exception ex ) {
                    LastException = ex;
                    if ( mRegionControllerPinger == null ) return;
                    // Only a failure reschedules, at the fixed 20-second interval. A success
                    // leaves the timer idle, and OnServiceConnected disposes it.
                    mRegionControllerPinger.Change( TimeSpan.FromSeconds( REGION_CONTROLLER_PING_INTERVAL ),
                                              Timeout.InfiniteTimeSpan );
                }
            }
        }

        private void StartRegionControllerPinger() {
            lock ( mRegionConnectorLock ) {
                // The first attempt fires 20 seconds after the fault.
                if ( mRegionControllerPinger != null || IsDisposed ) return;
                mRegionControllerPinger = new Timer( PingRegionController, null,
                                                     TimeSpan.FromSeconds( REGION_CONTROLLER_PING_INTERVAL ),
                                                     Timeout.InfiniteTimeSpan );
            }
        }

        private void StopRegionControllerPinger() {
            lock ( mRegionConnectorLock ) {
                if ( mRegionControllerPinger != null ) {
                    mRegionControllerPinger.Dispose();
                    mRegionControllerPinger = null;
                }
            }
        }

        #endregion

        #region NodeConnector Events

        public void OnNodeConnected( object sender, EventArgs e ) {
            if ( IsDisposed ) return;
            var connector = (NodeConnector)sender;
            Trace("RegionConnector.OnNodeConnected called by NodeConnector {0}", connector.ServiceHostAddress);

            lock ( mRegionConnectorLock ) {
                // A connected node ends the node retry loop.
                StopNodeConnectorsPinger();

                // connector.HostAddress is the controller address the node reported, and it
                // becomes this connector's target.
                OnAddressChanged( this, new HostAddressEventArgs { HostAddress = connector.HostAddress } );
            }
            // Raised outside the lock; the count is read again here and may already differ.
            EventHandlerExtender.Raise( ConnectedNodesChanged, this, new ConnectedNodesEventArgs { ConnectedNodes = ConnectedNodeCount } );
        }

        // tries to connect to another controller address.
        protected override void OnServiceFaulted( object sender, EventArgs e ) {
            Trace("RegionConnector faulted");
            base.OnServiceFaulted( sender, e );
            // there is a chance that this connector
            // can't raise a ServiceConnected event,
            // so we also need to start pinger here
            StartRegionControllerPinger();
        }

        public void OnNodeDisconnected( object sender, EventArgs e ) {
            Trace("RegionConnector.OnNodeDisconnected called by NodeConnector {0}", ( (NodeConnector)sender ).ServiceHostAddress);

            lock ( mRegionConnectorLock ) {
                if ( IsDisposed ) return;
                // The node pinger restarts only when the last node has dropped.
                if ( ConnectedNodeCount == 0 ) StartNodeConnectorsPinger();
            }
            EventHandlerExtender.Raise( ConnectedNodesChanged, this, new ConnectedNodesEventArgs { ConnectedNodes = ConnectedNodeCount } );
        }

        public void OnAddressChanged( object sender, HostAddressEventArgs e ) {
            Trace("RegionConnector.OnAddressChanged called with {0}", e.HostAddress);
            if ( IsDisposed ) return;
            // The StaticProxyConnector setter ignores repeated assignments of the same address.
            lock ( mRegionConnectorLock ) {
                ( (StaticProxyConnector)Connector ).HostAddress = e.HostAddress;
            }
        }

        #endregion

        #region IDisposable Members

        private void RemoveConnector( NodeConnector connector ) {
            // Unsubscribing first keeps events raised during disposal from reaching this object's
            // handlers; dispose errors are ignored.
            connector.AddressChanged -= OnAddressChanged;
            connector.ServiceConnected -= OnNodeConnected;
            connector.ServiceDisconnected -= OnNodeDisconnected;
            try {
                connector.Dispose();
            }
            catch {
            }
        }

        /// <summary>
        /// Callers hold mRegionConnectorLock. The node pinger is stopped because it would only
        /// retry connectors that are being discarded.
        /// </summary>
        private void RemoveAllConnectors() {
            StopNodeConnectorsPinger();
            foreach ( var pair in mConnectors ) RemoveConnector( pair.Value );
            mConnectors.Clear();
        }

        protected override void Dispose( bool disposing ) {
            try {
                // Exceptions from teardown or from the base dispose are swallowed.
                lock ( mRegionConnectorLock ) {
                    RemoveAllConnectors();
                    StopNodeConnectorsPinger();
                    StopRegionControllerPinger();
                }
                base.Dispose( disposing );
            }
            catch {
            }
        }

        private void CheckIfDisposed() {
            if ( IsDisposed ) throw new ObjectDisposedException( "RegionConnector is already disposed." );
        }

        #endregion

        #region IProxyConnector

        public bool CustomAuthentication { get; private set; }

        /// <summary>
        /// Reading the address may trigger synchronous connect attempts on the node connectors and
        /// start the node pinger. It returns ServiceHostAddress even when those attempts fail.
        /// </summary>
        public string HostAddress {
            get {
                lock ( mRegionConnectorLock ) {
                    CheckIfDisposed();
                    if ( !IsConnected ) TryConnect();
                    return ServiceHostAddress;
                }
            }
        }

        public System.ServiceModel.Description.IEndpointBehavior EndpointBehavior { get; set; }

        public System.ServiceModel.Channels.Binding GetBinding() {
            CheckIfDisposed();
            return ProxyEndpointResolver.GetBinding( HostAddress, CustomAuthentication );
        }

        public System.ServiceModel.EndpointAddress GetEndpointAddress <TService>( System.ServiceModel.Channels.Binding binding, bool useLegacyAddress ) {
            CheckIfDisposed();
            return ProxyEndpointResolver.GetEndpointAddress <TService>( binding, HostAddress, useLegacyAddress );
        }

        public event EventHandler <HostAddressEventArgs> AddressChanged;

        #endregion

        #region IRegionServicesCallback Implementation

        /// <summary>
        /// Callback exceptions are swallowed here and in NodeRemoved and NodeConnected, so they do
        /// not propagate to the caller of the callback.
        /// </summary>
        public void NodeAdded( RegionNodeData node ) { try { AddRegionNode( node ); } catch { } }

        public void NodeRemoved( string nodeId ) { try { RemoveRegionNode( nodeId ); } catch { } }

        public void NodeConnected( RegionNodeData node ) {
            try {
                lock ( mRegionConnectorLock ) {
                    NodeConnector connector;
                    // A node whose address has no connector is ignored.
                    if ( mConnectors.TryGetValue( node.HostAddress, out connector ) ) {
                        connector.ConnectAsync();
                    }
                }
            }
            catch { }
        }

        public void NodeDisconnected( RegionNodeData node ) { }

        public void ConfigurationReset( ConfigurationData config ) { }

        public void ConfigurationChanged( ConfigurationData config ) { }

        #region Debugging Trace

        /// <summary>
        /// Formats the message with a local-time prefix.
        /// </summary>
        private void Trace(string format, params string[] args) {
            var message = new StringBuilder();
            message.AppendFormat("[{0}] ", DateTime.Now);
            message.AppendFormat(format, args);
        }

        #endregion

        #endregion

        readonly object mRegionConnectorLock = new object();
        /// <summary>
        /// Period of the region controller pinger and the cap of the node pinger back-off.
        /// </summary>
        const int REGION_CONTROLLER_PING_INTERVAL = 20; // seconds
        private System.Threading.Timer mRegionControllerPinger;

        private volatile System.Threading.Timer mNodeConnectorsPinger;

        private TimeSpan mNodeConnectorsPingPeriod;

        /// <summary>
        /// Not readonly because OnServiceConnected swaps in a rebuilt dictionary.
        /// </summary>
        private Dictionary <string, NodeConnector> mConnectors;

        /// <summary>
        /// Node records keyed by node id; RemoveRegionNode uses them to find a node's connector by
        /// host address.
        /// </summary>
        private readonly Dictionary <string, RegionNodeData> mNodes;
    }
}
