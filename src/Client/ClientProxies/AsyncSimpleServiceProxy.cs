/*
 * Duplex proxy for an IAsyncPublicService that never falls back to a legacy endpoint. After a
 * fault, it starts an asynchronous reconnect if its connector is itself a proxy that still reports
 * being connected.
 */
using System;
using System.ServiceModel;
using EvveVex.Executive;
namespace ClientProxies {
    public class AsyncSimpleServiceProxy< TService, TServiceCallback >
        : AsyncDuplexProxyBase <TService, TServiceCallback>
        where TService : class, IAsyncPublicService
        where TServiceCallback : class {

        public AsyncSimpleServiceProxy(IProxyConnector connector)
            : base( connector ) {
            FailbackToLegacyEndpoint = false;
        }

        protected override void OnServiceFaulted( object sender, EventArgs e ) {
            base.OnServiceFaulted( sender, e );
            if ( Connector is IProxyBase && ( (IProxyBase)Connector ).IsConnected )
            {
                // A failure to start reconnecting is stored in LastException instead of being
                // thrown out of the fault handler.
                try
                {
                    ConnectAsync();
                }
                catch (Exception ex)
                {
                    LastException = ex;
                }
            }
        }


    }
}
