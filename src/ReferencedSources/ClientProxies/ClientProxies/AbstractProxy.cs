namespace ClientProxies
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Security;
    using System.Text;
    using System.Threading;

    using EvveVex.Executive;

    /// <summary>
    /// Defines the <see cref="AbstractProxy{TService}" />.
    /// </summary>
    /// <typeparam name="TService">.</typeparam>
    public class AbstractProxy<TService> : IProxyBase, IDisposable
        where TService : class
    {
        /// <summary>
        /// Defines the DEFAULT_CONNECT_TIMEOUT.
        /// </summary>
        private const int DEFAULT_CONNECT_TIMEOUT = 120;

        /// <summary>
        /// Defines the MAX_ITEMS_IN_OBJECT_GRAPH.
        /// </summary>
        private const int MAX_ITEMS_IN_OBJECT_GRAPH = 1048576;

        /// <summary>
        /// Defines the mServiceName.
        /// </summary>
        private readonly string mServiceName;

        /// <summary>
        /// Defines the mConnector.
        /// </summary>
        private IProxyConnector mConnector;

        /// <summary>
        /// Defines the mFactory.
        /// </summary>
        private ChannelFactory<TService> mFactory;

        /// <summary>
        /// Defines the mBinding.
        /// </summary>
        private Binding mBinding;

        /// <summary>
        /// Defines the mEndpointAddress.
        /// </summary>
        private EndpointAddress mEndpointAddress;

        /// <summary>
        /// Defines the mHostAddress.
        /// </summary>
        private string mHostAddress;

        /// <summary>
        /// Defines the mDisposed.
        /// </summary>
        private bool mDisposed;

        /// <summary>
        /// Defines the mService.
        /// </summary>
        private volatile TService mService;

        /// <summary>
        /// Defines the mLastException.
        /// </summary>
        private Exception mLastException;

        /// <summary>
        /// Defines the mLegacyEndpoint.
        /// </summary>
        private volatile bool mLegacyEndpoint;

        /// <summary>
        /// Defines the mConnecting.
        /// </summary>
        private volatile bool mConnecting;

        /// <summary>
        /// Occurs when [service disconnected].
        /// </summary>
        public event EventHandler ServiceDisconnected;

        /// <summary>
        /// Occurs when [service connected].
        /// </summary>
        public event EventHandler ServiceConnected;

        /// <summary>
        /// Occurs when [service endpoint changed].
        /// </summary>
        public event EventHandler ServiceEndpointChanged;

        /// <summary>
        /// Occurs when [service failed].
        /// </summary>
        public event EventHandler ServiceFailed;

        /// <summary>
        /// Occurs when [service faulted].
        /// </summary>
        public event EventHandler ServiceFaulted;

        /// <summary>
        /// Gets a value indicating whether [legacy endpoint].
        /// </summary>
        protected bool LegacyEndpoint
        {
            get { return this.mLegacyEndpoint; }
        }

        /// <summary>
        /// Gets or sets the last exception.
        /// </summary>
        /// <value>The last exception.</value>
        public Exception LastException
        {
            get { return this.mLastException; }
            protected set
            {
                // A non-null value raises ServiceFailed on the setting thread, which may be a pool
                // thread. Null clears it without an event.
                this.mLastException = value;
                if (this.mLastException != null)
                {
                    EventHandlerExtender.Raise(this.ServiceFailed, this, null);
                }
            }
        }

        /// <summary>
        /// Gets the service host address.
        /// </summary>
        /// <value>The service host address.</value>
        public string ServiceHostAddress
        {
            get { return this.mHostAddress; }
        }

        /// <summary>
        /// Gets the credential.
        /// </summary>
        /// <value>The credential.</value>
        public NetworkCredential Credential
        {
            // Requires a connector; SetConnector accepts null.
            get { return this.mConnector.Credential; }
        }

        /// <summary>
        /// Gets the connector.
        /// </summary>
        /// <value>The connector.</value>
        public IProxyConnector Connector
        {
            get { return this.mConnector; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractProxy{TService}"/> class.
        /// </summary>
        /// <param name="netAddress">The net address.</param>
        public AbstractProxy(string netAddress)
            : this(new StaticProxyConnector(netAddress, null, false))
        { }

        /// <summary>
        /// Defines the mLock.
        /// </summary>
        private readonly object mLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractProxy{TService}"/> class.
        /// </summary>
        /// <param name="connector">The connector.</param>
        public AbstractProxy(IProxyConnector connector)
        {
            this.SetConnector(connector);
            // The full type name of the contract, used in trace and error messages.
            this.mServiceName = typeof(TService).ToString();
        }

        /// <summary>
        /// Sets the connector.
        /// </summary>
        /// <param name="connector">The connector.</param>
        public void SetConnector(IProxyConnector connector)
        {
            // Unsubscribe first, so an address change on the old connector no longer triggers a
            // reconnect.
            if (this.mConnector != null)
            {
                this.mConnector.AddressChanged -= this.OnServiceEndpointChanged;
            }
            this.mConnector = connector;
            if (this.mConnector != null)
            {
                this.mConnector.AddressChanged += this.OnServiceEndpointChanged;
            }
        }

        /// <summary>
        /// Gets the factory.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <returns>ChannelFactory&lt;TService&gt;.</returns>
        protected virtual ChannelFactory<TService> GetFactory(Binding binding)
        {
            // The factory is reused only for the same binding instance (reference comparison); any
            // other binding object creates a new factory.
            if (this.mFactory == null || this.mBinding != binding)
            {
                this.mBinding = binding;
                this.mFactory = new ChannelFactory<TService>(binding);
            }
            return this.mFactory;
        }

        /// <summary>
        /// Creates the channel.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="address">The address.</param>
        /// <returns>TService.</returns>
        protected virtual TService CreateChannel(Binding binding, EndpointAddress address)
        {
            var factory = this.GetFactory(binding);
            var credentials = factory.Credentials;
            // The credentials of an opened factory are read-only: a factory gets them once, when it is new.
            var newFactory = factory.State == CommunicationState.Created;
            // The binding is matched by reference against the shared instance. A null credential
            // becomes an empty user name and password.
            if (newFactory && binding == PublicServiceBindings.CustomAuthNetTcp)
            {
                credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;
                credentials.UserName.UserName = this.mConnector.Credential != null ? this.mConnector.Credential.UserName : string.Empty;
                credentials.UserName.Password = this.mConnector.Credential != null ? this.mConnector.Credential.Password : string.Empty;
            }
            else if (newFactory)
            {
                credentials.Windows.ClientCredential = this.mConnector.Credential;
                // Identification lets the service identify the caller but not impersonate it.
                credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Identification;
            }

            // Runs on every call, including for a reused factory, so the limit always reads
            // 1048576 (2^20) items.
            foreach (var operation in factory.Endpoint.Contract.Operations)
            {
                var behavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (behavior != null)
                {
                    behavior.MaxItemsInObjectGraph = MAX_ITEMS_IN_OBJECT_GRAPH;
                }
            }

            // The Contains check keeps a reused factory from getting the same behavior twice.
            if (this.mConnector.EndpointBehavior != null && !factory.Endpoint.EndpointBehaviors.Contains(this.mConnector.EndpointBehavior))
            {
                factory.Endpoint.EndpointBehaviors.Add(this.mConnector.EndpointBehavior);
            }

            return factory.CreateChannel(address);
        }

        /// <summary>
        /// Opens the specified service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="customTimeout">if set to <c>true</c> [custom timeout].</param>
        protected virtual void Open(TService service, bool customTimeout = false)
        {
            if (customTimeout)
            {
                // Minutes, with a default of 2. A missing, non-numeric or zero setting leaves 2,
                // because a failed TryParse writes 0.
                int customTimeoutInMinutes = 2;
                // Opens the configuration file next to this assembly, "<assembly path>.config",
                // not the host program's file.
                var config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                if (config.AppSettings.Settings["CustomTimeout"] != null)
                {
                    int.TryParse(config.AppSettings.Settings["CustomTimeout"].Value, out customTimeoutInMinutes);
                    if (customTimeoutInMinutes == 0)
                    {
                        customTimeoutInMinutes = 2;
                    }
                }

                ((ICommunicationObject)service).Open(new TimeSpan(0, 0, customTimeoutInMinutes, 0));
                Trace(string.Format("Timeout set to {0}", customTimeoutInMinutes));
            }
            else
            {
                ((ICommunicationObject)service).Open();
            }
        }

        /// <summary>
        /// Waits the connect.
        /// </summary>
        public void WaitConnect()
        {
            // 120 seconds.
            this.WaitConnect(TimeSpan.FromSeconds(DEFAULT_CONNECT_TIMEOUT));
        }

        /// <summary>
        /// Waits the connect.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <exception cref="System.Exception">If an error occurs establishing connections.</exception>
        public void WaitConnect(TimeSpan timeout)
        {
            // Retries about once a second until the timeout; each failure sets LastException and
            // so raises ServiceFailed. With 120 s and fast failures that is about 120 attempts.
            var start = DateTime.Now;

            while (DateTime.Now - start <= timeout)
            {
                try
                {
                    this.Connect();
                }
                catch (Exception ex)
                {
                    this.LastException = ex;

                    // Try again
                    Thread.Sleep(1000);
                    continue;
                }

                // Connect call was successful so the connection is established.
                return;
            }

            // Rethrows only the last failure, and only when still not connected. A timeout below
            // zero skips the loop and may rethrow an earlier stored failure.
            if (!this.IsConnected && this.mLastException != null)
            {
                throw this.mLastException;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to fall back to the legacy endpoint
        /// if connecting to the current endpoint fails.
        /// </summary>
        public bool FailbackToLegacyEndpoint { get; protected set; }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        /// <exception cref="System.Exception">
        /// If an connection fails to be established.
        /// </exception>
        public void Connect()
        {
            // Store local references to the connection state
            Binding defaultBinding;
            // Whether to fall back to legacy endpoint
            var failbackToLegacyEndpoint = this.FailbackToLegacyEndpoint;

            // Local state to determine if we are re-using the legacy endpoint.
            var usingLegacyEndpoint = false;

            TService service = null;
            EndpointAddress currentAddress, legacyAddress;
            string hostAddress;
            var connected = false;

            // Connector state is taken under the lock, and the channel is opened outside it
            // because Open blocks.
            lock (this.mLock)
            {
                // Returns without error when already connected or disposed.
                if (this.IsConnected || this.mDisposed)
                {
                    return;
                }

                // Marks an attempt in progress. Disconnect clears it, and the result is then
                // discarded below.
                this.mConnecting = true;
                defaultBinding = this.mConnector.GetBinding();
                // Both addresses are resolved up front from one binding, so the legacy fallback
                // uses the same binding.
                currentAddress = this.mConnector.GetEndpointAddress<TService>(defaultBinding, false);
                legacyAddress = this.mConnector.GetEndpointAddress<TService>(defaultBinding, true);
                hostAddress = this.mConnector.HostAddress;
            }

            try
            {
                try
                {
                    Trace("Connecting {0} to {1}...", this.ServiceName, hostAddress);
                    service = this.CreateChannel(defaultBinding, currentAddress);
                    try
                    {
                        // The first Open uses the default timeout. A TimeoutException aborts that
                        // channel and retries once with the configured custom timeout.
                        this.Open(service);
                        Trace("Connected {0}.", this.ServiceName);
                    }
                    catch (TimeoutException)
                    {
                        ((ICommunicationObject)service).Abort();
                        Trace("Connecting {0} to {1} with additional timeout...", this.ServiceName, hostAddress);
                        service = this.CreateChannel(defaultBinding, currentAddress);
                        this.Open(service, true);
                        Trace("Connected {0}.", this.ServiceName);
                    }
                }
                catch (Exception ex) when ((ex is EndpointNotFoundException || ex is ProtocolException || ex is TimeoutException) && failbackToLegacyEndpoint)
                {
                    // Fallback happens only when FailbackToLegacyEndpoint was set at the start of
                    // the call. It also covers a timeout of the retry. A failure here reaches the
                    // outer catch.
                    if (service != null) ((ICommunicationObject)service).Abort();
                    service = this.CreateChannel(defaultBinding, legacyAddress);
                    this.Open(service);
                    // Records the legacy address so EndpointAddress reports the endpoint actually
                    // in use.
                    currentAddress = legacyAddress;
                    usingLegacyEndpoint = true;
                }
            }
            catch (Exception ex)
            {
                // Aborts whichever channel was created last, then rethrows to the caller.
                if (service != null) ((ICommunicationObject)service).Abort();
                Trace("Failed to connect {0}: {1}.", this.ServiceName, ex.Message);
                throw;
            }

            lock (this.mLock)
            {
                // The channel is published only if no Disconnect intervened, no concurrent Connect
                // published first, and the proxy is not disposed.
                if (this.mConnecting)
                {
                    this.mLegacyEndpoint = usingLegacyEndpoint;

                    if (this.mService == null && !this.mDisposed)
                    {
                        this.mService = service;

                        this.mHostAddress = hostAddress;
                        this.mEndpointAddress = currentAddress;

                        connected = true;
                        // Clearing to null raises no ServiceFailed.
                        this.LastException = null;
                        ((ICommunicationObject)this.mService).Faulted += this.OnServiceFaulted;
                    }

                    this.mConnecting = false;
                }
            }

            if (connected)
            {
                // ServiceConnected is raised outside the lock.
                this.OnServiceConnected();
                return;
            }

            try
            {
                // A channel that was opened but not published is discarded. Duplex channels are
                // aborted, the others closed, and errors are ignored.
                if (service is IDuplexContextChannel) ((ICommunicationObject)service).Abort(); else ((ICommunicationObject)service).Close();
            }
            catch { }
        }

        /// <summary>
        /// Connects the asynchronous.
        /// </summary>
        public void ConnectAsync()
        {
            // Checked again on the worker, since the state can change before it runs.
            if (this.IsConnected)
            {
                return;
            }

            ThreadPool.UnsafeQueueUserWorkItem(
                    state =>
                    {
                        try
                        {
                            if (this.IsConnected)
                            {
                                return;
                            }

                            this.Connect();
                        }
                        catch (Exception e)
                        {
                            // Failures are not thrown; they go to LastException, which raises
                            // ServiceFailed.
                            this.LastException = e;
                        }
                    }, null);
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        public void Disconnect()
        {
            this.Disconnect(true);
        }

        /// <summary>
        /// Disconnects the specified close.
        /// </summary>
        /// <param name="close">if set to <c>true</c> [close].</param>
        public virtual void Disconnect(bool close)
        {
            ICommunicationObject service;
            lock (this.mLock)
            {
                // Clearing this cancels publication by a Connect still in progress.
                this.mConnecting = false;
                if (this.mService == null)
                {
                    return;
                }

                // The channel is detached under the lock, so IsConnected is false and Service
                // throws before the slow close outside the lock.
                service = (ICommunicationObject)this.mService;
                this.mService = default(TService);
                this.mLegacyEndpoint = false;
            }

            try
            {
                Trace("Disconnecting {0}...", this.ServiceName);
                try
                {
                    // Unsubscribe first, so a fault during shutdown does not re-enter Disconnect.
                    service.Faulted -= this.OnServiceFaulted;
                    // A graceful close happens only for an opened non-duplex channel when
                    // requested. The Abort in finally always follows.
                    if (service.State == CommunicationState.Opened && close && !(service is IDuplexContextChannel))
                    {
                        service.Close();
                    }
                }
                finally
                {
                    service.Abort();
                }
                if (!(service is IDuplexContextChannel)) ((IDisposable)service).Dispose();
                Trace("Disconnected {0}.", this.ServiceName);
            }
            catch { }
            // Raised even when shutdown threw, but only if a channel was attached.
            this.OnServiceDisconnected();
        }

        /// <summary>
        /// Reconnects this instance.
        /// </summary>
        public void Reconnect()
        {
            this.Disconnect();
            this.Connect();
        }

        /// <summary>
        /// Reconnects the asynchronous.
        /// </summary>
        public void ReconnectAsync()
        {
            ThreadPool.UnsafeQueueUserWorkItem((state) =>
            {
                try
                {
                    this.Reconnect();
                }
                catch (Exception e)
                {
                    this.LastException = e;
                }
            }, null);
        }

        /// <summary>
        /// Gets the endpoint address.
        /// </summary>
        /// <value>The endpoint address.</value>
        public EndpointAddress EndpointAddress
        {
            get { return this.mEndpointAddress; }
        }

        /// <summary>
        /// Called when [service endpoint changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="HostAddressEventArgs"/> instance containing the event data.</param>
        protected virtual void OnServiceEndpointChanged(object sender, HostAddressEventArgs e)
        {
            lock (this.mLock)
            {
                // The same host while connected is ignored. Otherwise the event is raised and a
                // reconnect is queued.
                if (this.ServiceHostAddress == e.HostAddress && this.IsConnected)
                {
                    Trace("OnServiceEndpointChanged for {0} called with same address, ignoring.", this.ServiceName);
                    return;
                }
            }
            Trace("OnServiceEndpointChanged for {0} called, (re)connecting...", this.ServiceName);

            EventHandlerExtender.Raise(this.ServiceEndpointChanged, sender, e);

            try
            {
                // This only queues work; the catch covers failure to queue. Reconnect failures go
                // to LastException on the worker.
                this.ReconnectAsync();
            }
            catch (Exception ex)
            {
                this.LastException = ex;
            }
        }

        /// <summary>
        /// Called when [service faulted].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnServiceFaulted(object sender, EventArgs e)
        {
            Trace("OnServiceFaulted for {0} called, disconnecting...", this.ServiceName);

            // Handlers run while the faulted channel is still attached, before Disconnect detaches
            // it.
            EventHandlerExtender.Raise(this.ServiceFaulted, this, e);

            this.Disconnect();
        }

        /// <summary>
        /// Called when [service connected].
        /// </summary>
        protected virtual void OnServiceConnected()
        {
            EventHandlerExtender.Raise(this.ServiceConnected, this, null);
        }

        /// <summary>
        /// Called when [service disconnected].
        /// </summary>
        protected virtual void OnServiceDisconnected()
        {
            EventHandlerExtender.Raise(this.ServiceDisconnected, this, null);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            // A faulted or closing channel that is still attached reports false.
            get { lock (this.mLock) { return this.mService != null && ((ICommunicationObject)this.mService).State == CommunicationState.Opened; } }
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <value>The service.</value>
        /// <exception cref="CommunicationException">
        /// If the service port is not connected.
        /// </exception>
        public TService Service
        {
            get
            {
                lock (this.mLock)
                {
                    if (this.mService == null)
                    {
                        throw new CommunicationException(string.Format("Service {0} is not connected.", this.mServiceName));
                    }
                    return this.mService;
                }
            }
        }

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get { return this.mServiceName; }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AbstractProxy{TService}"/> class.
        /// </summary>
        ~AbstractProxy()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
            get { return this.mDisposed; }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource.
            if (this.mDisposed)
            {
                return;
            }

            try
            {
                // Disconnect errors are ignored, so the unsubscription and the disposed flag still
                // happen.
                this.Disconnect();
            }
            catch { }
            if (this.mConnector != null)
            {
                this.mConnector.AddressChanged -= this.OnServiceEndpointChanged;
            }
            // Set after Disconnect; Connect returns early once it is true.
            this.mDisposed = true;
        }

        /// <summary>
        /// Traces the specified format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        private static void Trace(string format, params string[] args)
        {
            StringBuilder sb = new StringBuilder(string.Empty);
            sb.AppendFormat("[{0}] ", DateTime.Now);
            // Arguments are strings only (params string[]).
            sb.AppendFormat(format, args);
        }
    }
}
