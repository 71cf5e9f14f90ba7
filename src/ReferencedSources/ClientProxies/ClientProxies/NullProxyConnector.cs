using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ClientProxies
{
    /// <summary>
    /// Connector without a host. It has the none address, an element-less CustomBinding and no
    /// credential, and it never raises AddressChanged.
    /// </summary>
    public class NullProxyConnector : IProxyConnector
    {
        #region Private fields

        private readonly string mHostAddress;
        private readonly NetworkCredential mNetworkCredential;
        private readonly Binding mBinding;
        private readonly EndpointAddress mEndpointAddress;

        #endregion Private fields

        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NullProxyConnector"/> class.
        /// </summary>
        public NullProxyConnector()
        {
            // The WCF "none" address, also reported as HostAddress.
            this.mHostAddress = EndpointAddress.NoneUri.ToString();
            this.mNetworkCredential = null;
            // A CustomBinding with no binding elements has no transport.
            this.mBinding = new CustomBinding();
            this.mEndpointAddress = new EndpointAddress(this.mHostAddress);
        }
        #endregion Public constructors

        #region Public events

        /// <summary>
        /// Occurs when [address changed].
        /// </summary>
        public event EventHandler<HostAddressEventArgs> AddressChanged;
        #endregion Public events

        #region Public properties
        /// <summary>
        /// Gets a value indicating whether [custom authentication].
        /// Not used, always returns <c>false</c>.
        /// </summary>
        /// <value><c>true</c> if [custom authentication]; otherwise, <c>false</c>.</value>
        public bool CustomAuthentication
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the host address.
        /// </summary>
        public string HostAddress
        {
            get { return this.mHostAddress; }
        }

        /// <summary>
        /// Gets the network credential.
        /// </summary>
        public NetworkCredential Credential
        {
            get { return this.mNetworkCredential; }
        }

        /// <summary>
        /// Gets the endpoint behavior.
        /// </summary>
        /// <value>The endpoint behavior.</value>
        public IEndpointBehavior EndpointBehavior
        {
            get;
            set;
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Gets the endpoint address for the service of type TService.
        /// </summary>
        /// <typeparam name="TService">Type of service.</typeparam>
        /// <param name="binding">The binding.</param>
        /// <returns>EndpointAddress.</returns>
        public EndpointAddress GetEndpointAddress<TService>(Binding binding, bool legacyAddress)
        {
            // The same address for every service type and binding, with or without the legacy
            // flag, so a legacy fallback retries this address.
            return this.mEndpointAddress;
        }

        /// <summary>
        /// Returns the binding to use when connecting.
        /// </summary>
        /// <returns>Binding.</returns>
        public Binding GetBinding()
        {
            return this.mBinding;
        }

        #endregion Public methods
    }
}
