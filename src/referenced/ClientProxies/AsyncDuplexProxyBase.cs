using System;
using System.Threading.Tasks;
using EvveVex.Executive;

namespace ClientProxies
{
    /// <summary>
    /// Intermediate class to be used to create bidirectional service connections with a service.
    /// Unlike DuplexProxyBase, this implies the service exposes asynchronous calls for GetVersion and Subscribe.
    /// </summary>
    public class AsyncDuplexProxyBase<TService, TServiceCallback> : AbstractDuplexProxy<TService, TServiceCallback>
        where TService : class, IAsyncVersionService, IAsyncSubscriptionService
        where TServiceCallback : class
    {
        /// <summary>
        /// Cached service version; null means it has not been fetched yet. It is reset on every
        /// connect and disconnect, so it never outlives the connection it came from.
        /// </summary>
        private VersionData mVersionData;
        private readonly object mLock = new object();

        public AsyncDuplexProxyBase(string netAddress, System.Net.NetworkCredential credential = null, bool customAuthentication = false)
            : base(netAddress, credential, customAuthentication)
        { }

        public AsyncDuplexProxyBase(IProxyConnector connector)
            : base(connector)
        { }

        public AsyncDuplexProxyBase(IProxyConnector connector, TServiceCallback callback)
            : base(connector, callback)
        { }

        /// <summary>
        /// Fetches the version once per connection and blocks the caller until the reply arrives.
        /// With no Service it returns null without caching, so a later call tries again; a null
        /// reply is also fetched again on each call.
        /// </summary>
        public VersionData GetVersion()
        {
            lock (mLock)
            { 
                if (mVersionData == null)
                {
                    // Calling End right after Begin makes this a synchronous call, so no callback
                    // or state is passed. Because the lock is held, concurrent callers wait for
                    // this one fetch instead of each sending their own.
                    mVersionData = (Service == null) ? null : Service.EndGetVersion(Service.BeginGetVersion(null, null));
                }

                return mVersionData;
            }
        }

        /// <summary>
        /// Only works for an IAsyncResult that is a Task&lt;VersionData&gt;; anything else throws
        /// InvalidCastException. Result blocks until the task completes and wraps any failure in
        /// AggregateException.
        /// </summary>
        public VersionData EndGetVersion(IAsyncResult result)
        {
            return ((Task<VersionData>)result).Result;
        }

        #region AbstractProxy members

        /// <summary>
        /// Subscribes to all given callbacks, using the version of the proxy without prior checks.
        /// </summary>
        protected override void Subscribe(TService service)
        {
            // Null means subscribe to nothing, which is not the same as an empty array.
            if (CallbacksToSubscribe == null)
            {
                return;
            }

            // An empty array subscribes to every callback and announces the callback contract
            // version; a non-empty array subscribes only to the named callbacks.
            if (CallbacksToSubscribe.Length == 0)
            {
                service.EndSubscribeAll(service.BeginSubscribeAll(typeof(TServiceCallback).GetCallbackVersion(), null, null));
            }
            else
            {
                service.EndSubscribe(service.BeginSubscribe(CallbacksToSubscribe, null, null));
            }
        }

        /// <summary>
        /// Executes when a connection has been established by the proxy to the server. 
        /// </summary>
        protected override void OnServiceConnected()
        {
            // Legacy endpoints get a fixed version with ContractVersion None, so GetVersion never
            // asks them. Other endpoints clear the cache so the new connection gets queried. This
            // runs before the base call, so the cache is already current when the base call runs.
            mVersionData = LegacyEndpoint ? new VersionData { ContractVersion = ContractVersionData.None } : null;

            base.OnServiceConnected();
        }

        /// <summary>
        /// Executes when a connection to the server has been lost. 
        /// </summary>
        protected override void OnServiceDisconnected()
        {
            // Cleared so that a later connection, possibly to a different server, never reports
            // this server's version.
            mVersionData = null;
            base.OnServiceDisconnected();
        }

        #endregion
    }
}
