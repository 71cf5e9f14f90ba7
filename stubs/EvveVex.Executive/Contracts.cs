// Stand-in for the storage controller product's EvveVex.Executive library, which can't be had here:
// the service and callback contracts the client uses. Each async contract is the twin of a sync
// contract of the same Name, so that a sync server serves it.
using System;
using System.ServiceModel;

namespace EvveVex.Executive {
    #region Service Contracts

    [ServiceContract( Name = "VersionService", Namespace = "urn:EvveVex.Executive" )]
    public interface IVersionService {
        [OperationContract] VersionData GetVersion();
    }

    [ServiceContract( Name = "SubscriptionService", Namespace = "urn:EvveVex.Executive" )]
    public interface ISubscriptionService {
        [OperationContract] void Subscribe( string[] callbacks );
        [OperationContract] void SubscribeAll( int callbackVersion );
    }

    [ServiceContract( Name = "VersionService", Namespace = "urn:EvveVex.Executive" )]
    public interface IAsyncVersionService {
        [OperationContract( AsyncPattern = true )] IAsyncResult BeginGetVersion( AsyncCallback callback, object asyncState );
        VersionData EndGetVersion( IAsyncResult result );
    }

    [ServiceContract( Name = "SubscriptionService", Namespace = "urn:EvveVex.Executive" )]
    public interface IAsyncSubscriptionService {
        [OperationContract( AsyncPattern = true )] IAsyncResult BeginSubscribe( string[] callbacks, AsyncCallback callback, object asyncState );
        void EndSubscribe( IAsyncResult result );
        [OperationContract( AsyncPattern = true )] IAsyncResult BeginSubscribeAll( int callbackVersion, AsyncCallback callback, object asyncState );
        void EndSubscribeAll( IAsyncResult result );
    }

    [ServiceContract( Name = "PublicService", Namespace = "urn:EvveVex.Executive" )]
    public interface IAsyncPublicService : IAsyncVersionService, IAsyncSubscriptionService {}

    [ServiceContract( Name = "ExecutiveService", Namespace = "urn:EvveVex.Executive", CallbackContract = typeof( IExecutiveServiceCallback ) )]
    public interface IAsyncExecutiveService : IAsyncPublicService {
        [OperationContract( AsyncPattern = true )] IAsyncResult BeginGetControllerAddress( AsyncCallback callback, object asyncState );
        string EndGetControllerAddress( IAsyncResult result );
        [OperationContract( AsyncPattern = true )] IAsyncResult BeginDiagnosticMethod( DiagnosticOpcode opcode, string[] inParams, AsyncCallback callback, object asyncState );
        string[] EndDiagnosticMethod( IAsyncResult result );
        [OperationContract( AsyncPattern = true )] IAsyncResult BeginSetDiagnosticMode( bool inParam, AsyncCallback callback, object asyncState );
        void EndSetDiagnosticMode( IAsyncResult result );
    }

    [ServiceContract( Name = "RegionServices", Namespace = "urn:EvveVex.Executive", CallbackContract = typeof( IRegionServicesCallback ) )]
    public interface IRegionServices : IVersionService, ISubscriptionService {
        [OperationContract] RegionNodeData[] GetNodes();
    }

    [ServiceContract( Name = "StorageServices", Namespace = "urn:EvveVex.Executive", CallbackContract = typeof( IStorageServicesCallback ) )]
    public interface IAsyncStorageServices : IAsyncPublicService {}

    #endregion

    #region Callback Contracts

    public interface IExecutiveServiceCallback {
        [OperationContract( IsOneWay = true )] void ExecutiveStarted();
        [OperationContract( IsOneWay = true )] void ExecutiveStopped();
        [OperationContract( IsOneWay = true )] void ControllerChanged( string controllerAddress );
        [OperationContract( IsOneWay = true )] void ControllerStarted();
    }

    public interface IRegionServicesCallback {
        [OperationContract( IsOneWay = true )] void NodeAdded( RegionNodeData node );
        [OperationContract( IsOneWay = true )] void NodeRemoved( string nodeId );
        [OperationContract( IsOneWay = true )] void NodeConnected( RegionNodeData node );
        [OperationContract( IsOneWay = true )] void NodeDisconnected( RegionNodeData node );
        [OperationContract( IsOneWay = true )] void ConfigurationReset( ConfigurationData config );
        [OperationContract( IsOneWay = true )] void ConfigurationChanged( ConfigurationData config );
    }

    // The storage notifications are all declared on IStorageServicesCallback; these name their groups.
    public interface IBackendServicesCallback {}
    public interface IPhysicalDiskServiceCallback {}
    public interface ILogicalDiskServiceCallback {}
    public interface IDiskPoolServiceCallback {}
    public interface IDiagnosticServicesCallback {}
    public interface IMonitorServiceCallback {}
    public interface ILogServiceCallback {}
    public interface IPerformanceRecordingServiceCallback {}
    public interface IPerformanceRecordingServiceCallbackDeprecated {}
    public interface IInteractorServiceCallback {}
    public interface IHostServicesCallback {}
    public interface IServerLocalityServiceCallback {}
    public interface IConfigurationServiceCallback {}
    public interface INodeServiceCallback {}
    public interface IReplicationServicesCallback {}
    public interface IMirrorServiceCallback {}
    public interface IAsyncReplicationServiceCallback {}
    public interface ISnapshotServiceCallback {}
    public interface IRollbackServiceCallback {}
    public interface ISecurityServicesCallback {}
    public interface IAuthorizationServiceCallback {}
    public interface IKmipServiceCallback {}
    public interface ISupportServicesCallback {}
    public interface ITaskServiceCallback {}
    public interface ITransportServicesCallback {}
    public interface IVirtualizationServicesCallback {}
    public interface IMappingServiceCallback {}
    public interface IVirtualDiskServiceCallback {}
    public interface IStorageProfileServiceCallback {}
    public interface IVirtualDiskTemplateServiceCallback {}
    public interface IWitnessServiceCallback {}

    #endregion
}
