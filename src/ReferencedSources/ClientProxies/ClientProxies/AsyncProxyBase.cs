/*
 * Caches the service's version data for a proxy whose contract offers GetVersion as a Begin/End
 * pair. GetVersion fetches it on first use and keeps it. Each connect resets the cache,
 * pre-filling ContractVersionData.None on the legacy endpoint so no call is made there. Each
 * disconnect clears it.
 */
using EvveVex.Executive;

namespace ClientProxies
{
    public class AsyncProxyBase<TService> : AbstractProxy<TService>
        where TService : class, IAsyncVersionService
    {
        private VersionData mVersionData;

        public AsyncProxyBase(string netAddress)
            : this(new StaticProxyConnector(netAddress, null, false))
        { }

        private readonly object mLock = new object();

        public AsyncProxyBase(IProxyConnector connector)
            : base(connector)
        {
        }

        public VersionData GetVersion()
        {
            // Passing a null callback and state and calling End at once makes the fetch blocking;
            // the assignment stores the result, so later calls skip the service.
            lock (this.mLock)
                return this.mVersionData ??
                    (this.mVersionData = this.Service == null ? null : this.Service.EndGetVersion(Service.BeginGetVersion(null, null)));
        }

        protected override void OnServiceConnected()
        {
            this.mVersionData = this.LegacyEndpoint ? new VersionData { ContractVersion = ContractVersionData.None } : null;
            base.OnServiceConnected();
        }

        protected override void OnServiceDisconnected()
        {
            this.mVersionData = null;
            base.OnServiceDisconnected();
        }
    }
}
