/*
 * Two contracts. IProxyConnector supplies the address, credential, binding and endpoint address a
 * proxy connects with, and announces address changes. IProxyBase is a proxy's connect, disconnect
 * and reconnect lifecycle together with its connection-state events.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using EvveVex.Executive;

namespace ClientProxies {
    #region IProxyConnector

    public interface IProxyConnector {
        bool CustomAuthentication { get; }

        string HostAddress { get; }

        NetworkCredential Credential { get; }

        Binding GetBinding();

        EndpointAddress GetEndpointAddress <TService>( Binding binding, bool useLegacyAddress );

        /// <summary>
        /// The implementations here raise it with the new address; StaticProxyConnector skips null
        /// or unchanged values.
        /// </summary>
        event EventHandler <HostAddressEventArgs> AddressChanged;

        IEndpointBehavior EndpointBehavior { get; set; }
    }

    #endregion

    #region IProxyBase

    public interface IProxyBase : IDisposable {
        void WaitConnect();
        void WaitConnect( TimeSpan timeout );
        void Connect();
        void ConnectAsync();
        void Disconnect();
        void Reconnect();
        void ReconnectAsync();

        bool IsConnected { get; }
        string ServiceName { get; }
        EndpointAddress EndpointAddress { get; }

        event EventHandler ServiceDisconnected;
        event EventHandler ServiceConnected;
        event EventHandler ServiceEndpointChanged;
        event EventHandler ServiceFailed;
        event EventHandler ServiceFaulted;
    }

    #endregion
}
