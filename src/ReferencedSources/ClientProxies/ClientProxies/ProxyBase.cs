/*
 * Caches the service's version data for a proxy with a synchronous GetVersion: the first call
 * fetches and stores it, and later calls return the stored value. Each connect resets the cache,
 * pre-filling ContractVersionData.None on the legacy endpoint. Each disconnect clears it.
 */
using EvveVex.Executive;

namespace ClientProxies
{
    public class ProxyBase<TService> : AbstractProxy<TService>
        where TService : class, IVersionService
    {
        private VersionData mVersionData;

        public ProxyBase(string netAddress)
            : this(new StaticProxyConnector(netAddress, null, false))
        { }

        private readonly object mLock = new object();

        public ProxyBase(IProxyConnector connector)
            : base(connector)
        {
        }

        public VersionData GetVersion()
        {
            lock (this.mLock)
                return this.mVersionData ?? (this.mVersionData = this.Service == null ? null : this.Service.GetVersion());
        }

        protected override void OnServiceConnected()
        {
            // A null cache makes the next GetVersion ask the service afresh.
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
