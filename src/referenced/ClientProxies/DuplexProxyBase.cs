using System;
using System.Net;
using System.ServiceModel;
using EvveVex.Executive;

namespace ClientProxies
{
    /// <summary>
    /// Intermediate class to be used to create bidirectional service connections with a service.
    /// </summary>
    public class DuplexProxyBase<TService, TServiceCallback> : AbstractDuplexProxy<TService, TServiceCallback>
        where TService : class, IVersionService, ISubscriptionService
        where TServiceCallback : class
    {
        /// <summary>
        /// Cached service version; null means it has not been fetched yet. Reset on every connect
        /// and disconnect so it never outlives its connection.
        /// </summary>
        private VersionData mVersionData;
        private readonly object mLock = new object();

        public DuplexProxyBase(string netAddress, NetworkCredential credential = null, bool customAuthentication = false)
			: base(netAddress, credential, customAuthentication)
        { }
        
		public DuplexProxyBase(IProxyConnector connector)
            : base(connector)
        { }

        public DuplexProxyBase(IProxyConnector connector, TServiceCallback callback)
			: base(connector, callback)
		{ }

        /// <summary>
        ///     Returns the version of the service being interfaced with.
        /// </summary>
        public VersionData GetVersion()
        {
            lock (mLock)
            { 
                // Fetches synchronously while holding the lock, so concurrent callers wait for one
                // call. A null Service returns null without caching. A null reply is not cached
                // either, so it is fetched again next time.
                return mVersionData ?? (mVersionData = (Service == null) ? null : Service.GetVersion());
            }
        }

        #region AbstractProxy members
        
        protected override void Subscribe(TService service)
        {
            // Null means subscribe to nothing; an empty array means subscribe to everything.
            if (CallbacksToSubscribe == null)
            {
                return;
            }

            if (CallbacksToSubscribe.Length == 0)
            {
                // Announces the callback contract version when subscribing to all callbacks.
                service.SubscribeAll(typeof(TServiceCallback).GetCallbackVersion());
            }
            else
            {
                service.Subscribe(CallbacksToSubscribe);
            } 
        }

        /// <summary>
        /// Executes when a connection has been established by the proxy to the server. 
        /// </summary>
        protected override void OnServiceConnected()
        {
            // Legacy endpoints get a fixed version with ContractVersion None, so GetVersion never
            // queries them. Set before the base call so the cache is current when the base call
            // runs.
            mVersionData = LegacyEndpoint ? new VersionData { ContractVersion = ContractVersionData.None } : null;

            base.OnServiceConnected();
        }

        /// <summary>
        /// Executes when a connection to the server has been lost. 
        /// </summary>
        protected override void OnServiceDisconnected()
        {
            // Cleared so a later connection never reports this server's version.
            mVersionData = null;
            base.OnServiceDisconnected();
        }

        #endregion
    }
}
