using EvveVex.Executive;

namespace ClientProxies
{
    /// <summary>
    /// Implements the callback contract itself, so incoming executive notifications land on this
    /// object.
    /// </summary>
    public class ExecutiveServicesProxy : AsyncSimpleServiceProxy<IAsyncExecutiveService, IExecutiveServiceCallback>, IExecutiveServiceCallback, IClientServiceProxy
    {
        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutiveServicesProxy"/> class.
        /// </summary>
        /// <param name="connector">The connector.</param>
        public ExecutiveServicesProxy(IProxyConnector connector)
            : base(connector)
        {
        }

        #endregion Public constructors

        #region Public properties

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public string Caption { get { return "Executive Services"; } }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Begins the get controller address.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the asynchronous.</param>
        /// <returns>IAsyncResult.</returns>
        public System.IAsyncResult BeginGetControllerAddress(System.AsyncCallback callback, object asyncState)
        {
            // Each call reads Service anew and throws CommunicationException when not connected. A
            // Begin and its End must reach the same connection; a reconnect in between sends End
            // to a new channel.
            return Service.BeginGetControllerAddress(callback, asyncState);
        }

        /// <summary>
        /// Ends the get controller address.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>System.String.</returns>
        public string EndGetControllerAddress(System.IAsyncResult result)
        {
            return Service.EndGetControllerAddress(result);
        }

        /// <summary>
        /// Begins the diagnostic method.
        /// </summary>
        /// <param name="opcode">The opcode.</param>
        /// <param name="inParams">The in parameters.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the asynchronous.</param>
        /// <returns>IAsyncResult.</returns>
        public System.IAsyncResult BeginDiagnosticMethod(DiagnosticOpcode opcode, string[] inParams, System.AsyncCallback callback, object asyncState)
        {
            return Service.BeginDiagnosticMethod(opcode, inParams, callback, asyncState);
        }

        /// <summary>
        /// Ends the diagnostic method.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>System.String[].</returns>
        public string[] EndDiagnosticMethod(System.IAsyncResult result)
        {
            return Service.EndDiagnosticMethod(result);
        }

        /// <summary>
        /// Begins the set diagnostic mode.
        /// </summary>
        /// <param name="inParam">if set to <c>true</c> [in parameter].</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the asynchronous.</param>
        /// <returns>IAsyncResult.</returns>
        public System.IAsyncResult BeginSetDiagnosticMode(bool inParam, System.AsyncCallback callback, object asyncState)
        {
            // No End counterpart is exposed here.
            return Service.BeginSetDiagnosticMode(inParam, callback, asyncState);
        }

        /// <summary>
        /// Executives the started.
        /// </summary>
        public void ExecutiveStarted()
        { }

        /// <summary>
        /// Executives the stopped.
        /// </summary>
        public void ExecutiveStopped()
        { }

        /// <summary>
        /// Controllers the changed.
        /// </summary>
        /// <param name="controllerAddress">The controller address.</param>
        public void ControllerChanged(string controllerAddress)
        { }

        /// <summary>
        /// Controllers the started.
        /// </summary>
        public void ControllerStarted()
        { }

        #endregion Public methods
    }
}
