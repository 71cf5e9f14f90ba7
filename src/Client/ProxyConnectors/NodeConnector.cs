/*
 * Duplex proxy to one node's executive service that also serves as a connector pointing at the
 * region controller. On connecting, it asks the node for the controller address and keeps it. The
 * ControllerChanged callback replaces that address and raises AddressChanged. Bindings and
 * endpoints are built from the controller address, not from the node's own address.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using EvveVex.Executive;

namespace ClientProxies {
    public class NodeConnector
        : AsyncDuplexProxyBase <IAsyncExecutiveService, IExecutiveServiceCallback>,
          IExecutiveServiceCallback,
          IProxyConnector {
        private volatile string mControllerAddress;
        public NodeConnector( string netAddress, System.Net.NetworkCredential credential, bool customAuthentication )
            : base( netAddress, credential, customAuthentication ) {
            CustomAuthentication = customAuthentication;
        }

        protected override void OnServiceConnected() {
            try {
                // Calling Begin and then End at once makes a blocking call. If it fails, the
                // connector disconnects and the base connected handling is skipped.
                mControllerAddress = Service.EndGetControllerAddress( Service.BeginGetControllerAddress( null, null ) );
            }
            catch {
                Disconnect();
                return;
            }
            base.OnServiceConnected();
        }

        protected override void OnServiceDisconnected() {
            // Cleared so that the controller address from an earlier connection is not kept after
            // disconnect.
            mControllerAddress = null;
            base.OnServiceDisconnected();
        }

        #region IExecutiveServiceCallback Implementation

        public void ExecutiveStarted() {}

        public void ExecutiveStopped() {}

        public void ControllerChanged( string controllerAddress ) {
            try {
                mControllerAddress = controllerAddress;
                // Exceptions thrown by AddressChanged handlers are swallowed.
                EventHandlerExtender.Raise(AddressChanged, this, new HostAddressEventArgs { HostAddress = controllerAddress });
            }
            catch ( Exception ){}
        }

        public void ControllerStarted() {}

        #endregion

        #region IProxyConnector Implementation

        public bool CustomAuthentication { get;
            private set; }

        public string HostAddress {
            get {
                // Reading the address connects synchronously when not connected, and can return
                // null if no controller address was obtained.
                if (! IsConnected) Connect();
                return mControllerAddress;
            }
        }

        public IEndpointBehavior EndpointBehavior { get; set; }

        public Binding GetBinding() {
            return ProxyEndpointResolver.GetBinding( HostAddress, CustomAuthentication );
        }

        public EndpointAddress GetEndpointAddress <TService>( Binding binding, bool useLegacyAddress ) {
            return ProxyEndpointResolver.GetEndpointAddress <TService>( binding, HostAddress, useLegacyAddress );
        }

        public event EventHandler <HostAddressEventArgs> AddressChanged;

        #endregion
    }
}
