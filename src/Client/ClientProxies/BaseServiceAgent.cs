/*
 * Ties a storage proxy and an executive proxy to one RegionConnector. Connect points the connector
 * at an address and waits up to 40 seconds for its ServiceConnected event. It then rejects an
 * incompatible server version, and only after that connects the storage proxy. Connect and
 * disconnect events from the storage proxy become OnConnectionChanged notifications, posted to the
 * synchronization context captured at construction. Init must run before Connect, since both use
 * StorageProxy and Init makes the event subscriptions.
 */
using System;
using System.Net;
using System.Security.Principal;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using EvveVex.Executive;

namespace ClientProxies {

    public class BaseServiceAgent <TProxy>
        : IBaseServiceAgent <TProxy>
        where TProxy : BaseStorageServicesProxy, new() {

        #region Private Readonly

        private static readonly TimeSpan CONNECT_TO_SERVER_TIMEOUT = TimeSpan.FromSeconds(40);
        private readonly RegionConnector mConnector;

        #endregion

        #region Events

        /// <summary>
        /// The arguments are the storage proxy's connected state, the controller address and the
        /// user name built in ServiceConnectionChanged.
        /// </summary>
        public event Action <bool, string, string> OnConnectionChanged;

        #endregion

        #region Public Properties

        public TProxy StorageProxy { get; protected set; }

        public ExecutiveServicesProxy ExecutiveProxy { get; protected set; }

        public RegionConnector Connector { get { return mConnector; } }

        public VersionData ServiceVersion { get; private set; }

        #endregion

        #region Construction / Destruction

        public BaseServiceAgent()
            : this(null) {}

        public BaseServiceAgent( IEndpointBehavior endpointBehavior ) {
            // Captured here so that connection notifications later reach the context that created
            // the agent, whatever thread raised the event.
            mSyncContext = SynchronizationContext.Current;
            mConnector = new RegionConnector { EndpointBehavior = endpointBehavior };
        }

        public void Init( TProxy storageServicesProxy ) {
            StorageProxy = storageServicesProxy;
            ExecutiveProxy = new ExecutiveServicesProxy(mConnector);

            StorageProxy.ConfigChanged += OnRegionProxyConfigChanged;
            // Connector connection events drive the handshake in Connect and the version check
            // after later reconnects; see OnConnectorConnected.
            mConnector.ServiceConnected += OnConnectorConnected;
            StorageProxy.ServiceConnected += ServiceConnected;
            StorageProxy.ServiceDisconnected += ServiceDisconnected;
        }

        private void OnRegionProxyConfigChanged() {
            OnRegionProxyConfigChangedEx();
        }

        protected virtual void OnRegionProxyConfigChangedEx() {
            
        }

        public void Dispose() {
            mDisposing = true;
            // An exception in any step is swallowed and skips the steps after it.
            try {
                mConnector.Dispose();
                StorageProxy.Dispose();
                ExecutiveProxy.Dispose();
            }
            catch {
                ;
            }
        }

        #endregion

        #region Callback Methods

        protected void ServiceConnected( object sender, EventArgs e ) {
            ServiceConnectionChanged(true);
        }

        protected void ServiceDisconnected( object sender, EventArgs e ) {
            ServiceConnectionChanged(false);
        }

        private void ServiceConnectionChanged( bool connecting ) {
            bool connected;
            string netAddress;
            string user;
            // Locking on StorageProxy serializes this method with the disconnect in
            // EnsureVersionCompatibility, which takes the same lock.
            lock ( StorageProxy ) {
                connected = StorageProxy.IsConnected;
                netAddress = mConnector.ServiceHostAddress;
                if ( mConnector.Credential != null ) {
                    // With domain D and user name U the user reads "D\U"; without a domain it is
                    // just U; with no credential the current Windows identity name is used.
                    user = string.IsNullOrEmpty(mConnector.Credential.Domain)
                                        ? mConnector.Credential.UserName
                                        : mConnector.Credential.Domain + @"\" + mConnector.Credential.UserName;
                }
                else {
                    user = WindowsIdentity.GetCurrent().Name;
                }

                // The values are copied to locals first because the posted delegate may run after
                // the lock is released.
                InvokeInContext(
                    o => EventHandlerExtender.Raise( OnConnectionChanged, connected, netAddress, user )
                );

                ServiceConnectionChangedEx(connected);
            }
        }

        protected virtual void ServiceConnectionChangedEx( bool connected ) {
        }

        #endregion

        #region Private Fields

        private bool mDisposing;
        private readonly SynchronizationContext mSyncContext;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Executes the delegate in its original synchronization context
        /// </summary>
        /// <param name="action">The method to be executed</param>
        protected void InvokeInContext( SendOrPostCallback action ) {
            // Post queues the delegate asynchronously, so handlers run later on the captured
            // context; with no context the delegate runs at once on the calling thread.
            if ( mSyncContext != null )
                mSyncContext.Post( action, null );
            else
                action(null);
        }

        protected void OnConnectorConnected( object o, EventArgs e ) {
            // During Connect the event only releases the waiting loop, and Connect checks the
            // version itself. Otherwise this is a reconnect, so the version is checked without
            // throwing.
            if ( mConnecting ) 
                mConnected.Set();
            else
                EnsureVersionCompatibility( false );
        }

        private void EnsureVersionCompatibility( bool throwException ) {
            this.ServiceVersion = mConnector.GetVersion();
            var version = this.ServiceVersion;
            string error;
            if ( version != null && !Versioning.EnsureVersionCompatibility(version, out error)) {
                lock ( StorageProxy ) {
                    // On an incompatible version the agent disconnects; only the call from Connect
                    // goes on to throw the error text.
                    Disconnect();
                }
                if ( throwException ) throw new NotSupportedException( error );
            }
        }

        #endregion

        #region ProxyMethods

        public void Connect( string netAddress, NetworkCredential credential ) {
            mConnecting = true;
            try {
                // Dropping any prior connection and then clearing the event keeps a stale signal
                // from ending the wait early.
                Disconnect();
                mConnected.Reset();

                // ChangeAddress returns false when no address connected synchronously, and the
                // exception it recorded is rethrown.
                if ( !mConnector.ChangeAddress( netAddress, credential ) ) throw mConnector.LastException;
                var timeoutMs = (int) CONNECT_TO_SERVER_TIMEOUT.TotalMilliseconds;
                // Example: 40000 ms allows up to 40 one-second waits. A signal in the last wait
                // breaks with 1000 left, so only a wait that never succeeds ends at 0.
                for ( ; timeoutMs > 0; timeoutMs -= 1000 ) {
                    if ( mConnected.WaitOne( 1000 ) ) break;
                }
                if ( timeoutMs <= 0 ) {
                    // On timeout the connector is dropped, and its recorded exception, if any, is
                    // thrown in preference to the generic timeout.
                    mConnector.Disconnect( true );
                    if ( mConnector.LastException != null ) throw mConnector.LastException;
                    throw new TimeoutException("Timed out while waiting for a controller to become available.");
                }
                EnsureVersionCompatibility(true);
                StorageProxy.Connect();
            }
            finally {
                // Cleared even on failure, so later connector events take the reconnect path in
                // OnConnectorConnected.
                mConnecting = false;
            }
        }

        public virtual void Disconnect() {
            // With no node connectors the call returns at once, leaving StorageProxy and
            // ServiceVersion untouched.
            if (mConnector.ConnectorCount == 0) return;
            mConnector.ResetAddress();
            StorageProxy.Disconnect();

            this.ServiceVersion = null;
        }

        public string HostAddress { get { return mConnector.ServiceHostAddress; } }

        #endregion

        #region Public Properties

        protected bool Disposing { get { return mDisposing; } }

        #endregion

        private volatile bool mConnecting;
        private readonly AutoResetEvent mConnected = new AutoResetEvent( false );
    }
}
