/*
 * Agent whose Connect and Disconnect do nothing, whose version is null and whose host address is
 * empty. Its proxies are backed by a NullProxyConnector unless the caller supplies them to Init.
 */
using System;
using System.Net;
using System.ServiceModel.Channels;
using EvveVex.Executive;

namespace ClientProxies {
    public class NullBaseServiceAgent <TProxy>
        : IBaseServiceAgent <TProxy>
        where TProxy : BaseStorageServicesProxy, new() {
        private readonly IProxyConnector mConnector;

        #region Public Properties

        public IProxyConnector Connector {
            get { return mConnector; }
        }

        public TProxy StorageProxy { get; protected set; }

        public ExecutiveServicesProxy ExecutiveProxy { get; protected set; }

        public event Action <bool, string, string> OnConnectionChanged {
            add { mOnConnectionChanged += value; }
            remove { mOnConnectionChanged -= value; }
        }

        #endregion

        #region Construction

        public NullBaseServiceAgent() {
            mConnector = new NullProxyConnector();
        }

        #endregion

        #region IBaseServiceAgent<TProxy> Implementation

        #region IDisposable Implementation

        public void Dispose() {
            // Dispose requires Init to have run first, since it calls both proxies.
            StorageProxy.Dispose();
            ExecutiveProxy.Dispose();
        }

        #endregion

        public void Init() {
            // default(TProxy) is null for the class-constrained TProxy, so both proxies are
            // created here.
            Init( default(TProxy), null );
        }

        public void Init( TProxy asyncStorageServicesProxy, ExecutiveServicesProxy executiveServicesProxy ) {
            StorageProxy = asyncStorageServicesProxy ?? new TProxy();
            // Only a proxy created here is given the null connector; a supplied proxy keeps its
            // own.
            if ( asyncStorageServicesProxy == null ) StorageProxy.SetConnector( mConnector );
            ExecutiveProxy = executiveServicesProxy ?? new ExecutiveServicesProxy( mConnector );
        }

        public void StartRefresh() {}

        /// <summary>
        /// Always reports not refreshing, and StartRefresh does nothing.
        /// </summary>
        public bool IsRefreshing { get { return false;}}

        public void Connect( string netAddress, NetworkCredential credential ) {}

        public void Disconnect() {}

        #endregion

        private Action <bool, string, string> mOnConnectionChanged;

        public VersionData ServiceVersion { get { return null; } }

        public string HostAddress { get { return ""; } }
    }
}
