/*
 * Connector with a settable host address and credential that builds bindings and endpoint
 * addresses from the current address through ProxyEndpointResolver. RegionConnector writes into it
 * as nodes report the controller address.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using EvveVex.Executive;

// ReSharper disable once CheckNamespace
namespace ClientProxies {
    public class StaticProxyConnector : IProxyConnector {
        /// <summary>
        /// Volatile because RegionConnector sets it from timer and callback threads.
        /// </summary>
        protected volatile string mHostAddress;

        public StaticProxyConnector( string hostAddress,
                                     NetworkCredential credential = null,
                                     bool customAuthentication = false ) {
            mHostAddress = hostAddress;
            Credential = credential;
            CustomAuthentication = customAuthentication;
        }

        #region IProxyConnector Implementation

        public bool CustomAuthentication { get; private set; }

        public string HostAddress {
            get { return mHostAddress; }
            set {
                // Equal values, compared ordinally, are ignored, so repeated reports of the same
                // address raise nothing. Clearing to null also raises nothing, and a later
                // non-null value raises AddressChanged again.
                if ( mHostAddress == value ) return;
                mHostAddress = value;
                if ( value == null ) return;
                EventHandlerExtender.Raise( AddressChanged, this, new HostAddressEventArgs { HostAddress = value } );
            }
        }

        public NetworkCredential Credential { get; set; }

        public IEndpointBehavior EndpointBehavior { get; set; }

        public Binding GetBinding() { 
            return ProxyEndpointResolver.GetBinding(HostAddress, CustomAuthentication); 
        }

        public EndpointAddress GetEndpointAddress <TService>( Binding binding, bool useLegacyAddress ) {
            return ProxyEndpointResolver.GetEndpointAddress <TService>( binding, HostAddress, useLegacyAddress );
        }

        public event EventHandler <HostAddressEventArgs> AddressChanged;

        #endregion
    }
}
