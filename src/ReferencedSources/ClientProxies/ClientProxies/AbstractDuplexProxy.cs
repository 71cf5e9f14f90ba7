using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace ClientProxies
{
    using System.Reflection;
    using System.ServiceModel.Description;

    using EvveVex.Executive;

    /// <summary>
    /// Abstract proxy base class
    /// </summary>
    /// <typeparam name="TService">The service contract type</typeparam>
    /// <typeparam name="TServiceCallback">The service callback contract type</typeparam>
    public abstract class AbstractDuplexProxy<TService, TServiceCallback> : AbstractProxy<TService>, IEndpointBehavior, IOperationBehavior where TService : class where TServiceCallback : class
    {
        #region Private fields

        private readonly TServiceCallback mCallback;
        private readonly CallbackQueue mCallbackQueue;

        #endregion Private fields

        #region Public constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="netAddress">The host's network address</param>
        protected AbstractDuplexProxy(string netAddress, NetworkCredential credential = null, bool customAuthentication = false)
            : this(new StaticProxyConnector(netAddress, credential, customAuthentication))
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connector">The connector</param>
        protected AbstractDuplexProxy(IProxyConnector connector) : base(connector)
        {
            // The proxy is its own callback target only when the derived class implements
            // TServiceCallback; otherwise the cast yields null and the queue gets a null target.
            this.mCallback = this as TServiceCallback;
            // The queue captures SynchronizationContext.Current now, so the thread that constructs
            // the proxy decides where callbacks run.
            this.mCallbackQueue = new CallbackQueue(this.mCallback);

            // Collects method names from the callback contract and every interface it extends.
            // Every public member must be a method, otherwise the cast throws.
            this.CallbacksToSubscribe = GetMembers(typeof(TServiceCallback)).Cast<MethodInfo>().Select(mi => mi.Name).ToArray();
        }

        /// <summary>
        /// Gets the members.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>IEnumerable&lt;MemberInfo&gt;.</returns>
        private static IEnumerable<MemberInfo> GetMembers(Type type)
        {
            // A set, because the same member is reached again through each interface that inherits
            // it.
            var members = new HashSet<MemberInfo>();
            GetMembersRecursively(type, members);
            return members;
        }

        /// <summary>
        /// Gets the members recursively.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="members">The members.</param>
        private static void GetMembersRecursively(Type type, HashSet<MemberInfo> members)
        {
            // An interface type does not report the members of the interfaces it extends, so those
            // are walked separately below.
            var typeMembers = type.GetMembers(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public);

            members.UnionWith(typeMembers);
            foreach (var baseInterface in type.GetInterfaces())
            {
                GetMembersRecursively(baseInterface, members);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connector">The connector</param>
        /// <param name="callback">The service callback implementation</param>
        protected AbstractDuplexProxy(IProxyConnector connector, TServiceCallback callback)
            : base(connector)
        {
            // This constructor leaves CallbacksToSubscribe null; only the connector-only
            // constructor fills it.
            this.mCallback = callback;
            this.mCallbackQueue = new CallbackQueue(this.mCallback);
        }

        #endregion Public constructors

        #region Protected properties

        /// <summary>
        /// Gets or sets the callbacks to subscribe.
        /// </summary>
        protected string[] CallbacksToSubscribe { get; set; }

        #endregion Protected properties

        #region Private methods

        /// <summary>
        /// Invokes the callback.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="inArgs">The in arguments.</param>
        private void InvokeCallback(MethodBase method, object[] inArgs)
        {
            // The callback does not run on the dispatcher thread; it is only queued, so the
            // dispatch returns at once.
            this.mCallbackQueue.QueueOperation(method, inArgs);
        }

        #endregion Private methods

        #region Protected methods

        /// <summary>
        /// Gets the factory.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <returns>ChannelFactory&lt;TService&gt;.</returns>
        protected override ChannelFactory<TService> GetFactory(Binding binding)
        {
            // The InstanceContext wraps this proxy, so incoming callback messages are dispatched
            // to it. Unlike the base class, a new factory is built on every call.
            return new DuplexChannelFactory<TService>(new InstanceContext(this), binding);
        }

        /// <summary>
        /// Opens the specified service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="customTimeout">if set to <c>true</c> [custom timeout].</param>
        protected override void Open(TService service, bool customTimeout = false)
        {
            base.Open(service, customTimeout);
            // Subscribe must run after Open and inside a scope on this channel, so that the
            // subscription call and SubscriberContext use the new channel's operation context.
            using (new OperationContextScope((IContextChannel)service))
            {
                // One context per subscription, named after the runtime type of the proxy, for
                // example the name of the derived proxy class.
                SubscriberContext.Current = new SubscriberContext(this.GetType().Name);
                Subscribe(service);
            }
        }

        /// <summary>
        /// Subscribes to the service callbacks.
        /// </summary>
        protected abstract void Subscribe(TService service);

        #endregion Protected methods

        #region Public methods

        /// <summary>
        /// Adds the binding parameters.
        /// </summary>
        public virtual void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Applies the client behavior.
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <param name="clientRuntime">The client runtime.</param>
        public virtual void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Registering this object on each operation makes the runtime call
            // ApplyDispatchBehavior(OperationDescription, DispatchOperation) for every callback
            // operation.
            foreach (var operationDescription in endpoint.Contract.Operations)
            {
                operationDescription.Behaviors.Add(this);
            }
        }

        /// <summary>
        /// Applies the dispatch behavior.
        /// </summary>
        /// <param name="operationDescription">The operation description.</param>
        /// <param name="dispatchOperation">The dispatch operation.</param>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            // Replaces the default invoker so that every callback goes through the queue instead
            // of running inline on the channel thread.
            dispatchOperation.Invoker = new CallbackOperationInvoker(this.mCallback, dispatchOperation);
        }

        /// <summary>
        /// Applies the dispatch behavior.
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <param name="endpointDispatcher">The endpoint dispatcher.</param>
        public virtual void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        /// <summary>
        /// Adds the binding parameters.
        /// </summary>
        /// <param name="operationDescription">The operation description.</param>
        /// <param name="bindingParameters">The binding parameters.</param>
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Applies the client behavior.
        /// </summary>
        /// <param name="operationDescription">The operation description.</param>
        /// <param name="clientOperation">The client operation.</param>
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        /// <summary>
        /// Validates the specified endpoint.
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        public virtual void Validate(ServiceEndpoint endpoint)
        {
        }

        /// <summary>
        /// Validate the specified operation description.
        /// </summary>
        /// <param name="operationDescription">The operation description.</param>
        public void Validate(OperationDescription operationDescription)
        {
        }

        #endregion Public methods

        #region Public properties

        /// <summary>
        /// Gets or sets a value indicating whether to call callback methods sequentially.
        /// </summary>
        /// <value><c>true</c> if [sequential callback processing]; otherwise, <c>false</c>.</value>
        public virtual bool SequentialCallbackProcessing
        {
            get { return this.mCallbackQueue.SequentialCallbackProcessing; }
            set { this.mCallbackQueue.SequentialCallbackProcessing = value; }
        }

        #endregion Public properties

        /// <summary>
        /// Synchronized queue for callback operations.
        /// </summary>
        private class CallbackQueue
        {
            #region Private fields

            private readonly SynchronizationContext mSynchronizationContext;
            private readonly TServiceCallback mTarget;
            private readonly Queue<OperationInvocation> mOperations;
            /// <summary>
            /// True while a SingleInvoke work item is pending or running. At most one pool worker
            /// drains the queue, so queued callbacks run one at a time in arrival order.
            /// </summary>
            private bool mInvocationQueued;

            #endregion

            #region Internal constructors

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="target"></param>
            internal CallbackQueue(TServiceCallback target)
            {
                this.mTarget = target;
                // The initial capacity is 8; the queue grows as needed.
                this.mOperations = new Queue<OperationInvocation>(8);
                this.mSynchronizationContext = SynchronizationContext.Current;
            }

            #endregion Internal constructors

            #region Internal methods

            /// <summary>
            /// Queue operation
            /// </summary>
            /// <param name="method">The method.</param>
            /// <param name="inArgs">The in arguments.</param>
            internal void QueueOperation(MethodBase method, object[] inArgs)
            {
                // This lock guards both mOperations and mInvocationQueued. ScheduleInvocation
                // relies on the caller holding it.
                lock (this.mOperations)
                {
                    // Are we running the client callbacks on the clients 
                    // UI (synchronization) thread?
                    if (this.mSynchronizationContext != null && !this.SequentialCallbackProcessing)
                    {
                        // NOTE: Do not use this.mSynchronizationContext.OperationStarted() here as it seems
                        // that the AsyncOperation is not removed from the context's operation list 
                        // if the client program is closing (or has been closed) when the callback is made,
                        // hence causing the client program to hang on referencing the (possibly disposed) 
                        // synchronization context.
                        this.mSynchronizationContext.Post(this.InvokeMethod,
                        new OperationInvocation
                        {
                            Method = method,
                            InArgs = inArgs
                        });
                    }
                    else
                    {
                        // Taken when no context was captured or sequential processing is on. The
                        // calls are serialized through the single worker.
                        this.mOperations.Enqueue(new OperationInvocation
                        {
                            Method = method,
                            InArgs = inArgs
                        });

                        // Schedule invocation in the thread pool
                        ScheduleInvocation();
                    }
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether [sequential callback processing].
            /// </summary>
            /// <value><c>true</c> if [sequential callback processing]; otherwise, <c>false</c>.</value>
            internal bool SequentialCallbackProcessing { get; set; }

            #endregion Internal methods

            #region Private methods

            /// <summary>
            /// Invoke operations
            /// </summary>
            /// <param name="state">The state.</param>
            private void InvokeMethod(object state)
            {
                // Exceptions propagate to the caller. On the Post path they surface on the
                // context's thread; on the SingleInvoke path they are swallowed there. A failure
                // thrown by the callback arrives wrapped in TargetInvocationException.
                var invoke = (OperationInvocation)state;
                try
                {
                    invoke.Method.Invoke(this.mTarget, invoke.InArgs);
                }
                catch (TargetInvocationException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            /// <summary>
            /// Schedule invocation in the thread pool
            /// </summary>
            private void ScheduleInvocation()
            {
                // Nothing to do when the queue is empty or a worker already owns it.
                if (this.mOperations.Count == 0 || this.mInvocationQueued)
                    return;

                this.mInvocationQueued = true;
                // UnsafeQueueUserWorkItem does not flow the caller's ExecutionContext to the
                // worker.
                ThreadPool.UnsafeQueueUserWorkItem(this.SingleInvoke, null);
            }

            /// <summary>
            /// Operation invocation
            /// </summary>
            /// <param name="state">The operation state</param>
            private void SingleInvoke(object state)
            {
                // Only one operation is dequeued under the lock, and it is invoked outside the
                // lock, so new callbacks can be queued while one runs.
                OperationInvocation op;
                lock (this.mOperations)
                {
                    if (this.mOperations.Count == 0)
                    {
                        // Clearing the flag on an empty queue lets the next QueueOperation
                        // schedule a fresh worker.
                        this.mInvocationQueued = false;
                        return;
                    }
                    op = this.mOperations.Dequeue();
                }
                try
                {
                    // Send blocks until the context has run the callback, so the next one is not
                    // dequeued before this one completes.
                    if (this.mSynchronizationContext != null)
                    {
                        // Synchronous call to treat callbacks sequentially.
                        this.mSynchronizationContext.Send(this.InvokeMethod, op);
                    }
                    else
                    {
                        this.InvokeMethod(op);
                    }
                }
                catch (Exception)
                {
                    // A failing callback must neither end the process nor stop the callbacks queued after it.
                }
                // Clearing the flag and rescheduling under the same lock means an operation queued
                // meanwhile is never left without a worker. Each operation gets its own work item,
                // which frees the pool thread between callbacks.
                lock (this.mOperations)
                {
                    this.mInvocationQueued = false;
                    this.ScheduleInvocation();
                }
            }

            #endregion Private methods

            #region Private classes

            /// <summary>
            /// Operation invocation
            /// </summary>
            private class OperationInvocation
            {
                /// <summary>
                /// Method
                /// </summary>
                public MethodBase Method;

                /// <summary>
                /// Method in-arguments
                /// </summary>
                public object[] InArgs;
            }

            #endregion Private classes
        }

        /// <summary>
        /// Callback operation invoker.
        /// </summary>
        private class CallbackOperationInvoker : IOperationInvoker
        {
            #region Public constructors

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="target">The target.</param>
            /// <param name="operation">The dispatch operation.</param>
            public CallbackOperationInvoker(TServiceCallback target, DispatchOperation operation)
            {
                // The inner invoker is kept only for AllocateInputs and IsSynchronous.
                this.mInner = operation.Invoker;
                // Looked up by operation name on the runtime type. The callback method must carry
                // the operation's name, and an overloaded name makes GetMethod throw
                // AmbiguousMatchException.
                this.mMethod = target.GetType().GetMethod(operation.Name);
            }

            #endregion Public constructors

            #region Private fields

            private readonly IOperationInvoker mInner;
            private readonly MethodInfo mMethod;

            #endregion Private fields

            #region Public methods

            /// <summary>
            /// Allocate inputs
            /// </summary>
            /// <returns></returns>
            public object[] AllocateInputs()
            {
                return this.mInner.AllocateInputs();
            }

            /// <summary>
            /// Sync invocation
            /// </summary>
            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                ((AbstractDuplexProxy<TService, TServiceCallback>)instance).InvokeCallback(this.mMethod, inputs);
                // Returns before the callback has run, so the sender sees it as complete. Return
                // values and out parameters are always null.
                outputs = null;
                return null;
            }

            /// <summary>
            /// Not supported.
            /// </summary>
            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                // The asynchronous path does no work and returns null.
                return null;
            }

            /// <summary>
            /// Not supported.
            /// </summary>
            /// <param name="instance"></param>
            /// <param name="outputs"></param>
            /// <param name="result"></param>
            /// <returns></returns>
            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                outputs = null;
                return null;
            }

            /// <summary>
            /// Whether the inner invoker is synchronous
            /// </summary>
            public bool IsSynchronous
            {
                // Reports the inner invoker's mode, although Invoke itself only queues.
                get { return this.mInner.IsSynchronous; }
            }
            #endregion Public methods
        }
    }
}
