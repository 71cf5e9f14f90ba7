using System;
using EvveVex.Executive;

namespace ClientProxies
{
    /// <summary>
    ///     Basic connectivity to a particular storage services host.
    /// </summary>
    public class BaseStorageServicesProxy : AsyncSimpleServiceProxy<IAsyncStorageServices, IStorageServicesCallback>,
        IBackendServicesCallback, IPhysicalDiskServiceCallback, ILogicalDiskServiceCallback, IDiskPoolServiceCallback,
        IStorageServicesCallback, IDiagnosticServicesCallback, IMonitorServiceCallback, ILogServiceCallback,
        IPerformanceRecordingServiceCallback, IPerformanceRecordingServiceCallbackDeprecated, IInteractorServiceCallback,
        IHostServicesCallback, IServerLocalityServiceCallback, IRegionServicesCallback, IConfigurationServiceCallback,
        INodeServiceCallback, IReplicationServicesCallback, IMirrorServiceCallback, IAsyncReplicationServiceCallback,
        ISnapshotServiceCallback, IRollbackServiceCallback, ISecurityServicesCallback, IAuthorizationServiceCallback,
        IKmipServiceCallback, ISupportServicesCallback, ITaskServiceCallback, ITransportServicesCallback,
        IVirtualizationServicesCallback, IMappingServiceCallback, IVirtualDiskServiceCallback, IStorageProfileServiceCallback,
        IVirtualDiskTemplateServiceCallback, IWitnessServiceCallback, IClientServiceProxy, IProxyBase, IDisposable
	{
        /// <summary>
        ///     Creates an instance of the <see cref="BaseStorageServicesProxy"/> class that represents a
        ///     proxy to the Storage Services instance running at the given network address.
        /// </summary>
        public BaseStorageServicesProxy()            
            : this(null)
	    {
	        
	    }
        
        /// <summary>
        ///     Creates an instance of the <see cref="BaseStorageServicesProxy"/> class with the
        ///     specified proxy connector.
        /// </summary>
        public BaseStorageServicesProxy(IProxyConnector connector)            
            :base(connector)
        {
            // In the Subscribe overrides of the duplex proxy bases, an empty array selects
            // SubscribeAll, while null skips subscribing altogether. An empty array is set here,
            // not null.
            CallbacksToSubscribe = new string[0];
        }

        /// <summary>
        ///     Gets the title of the service proxy.
        ///     This will typically be about
        ///     three to twenty characters long.
        /// </summary>
        public string Caption
        {
            get { return "Storage Services"; }
        }

        #region IPhysicalDiskServiceCallback Members

        /// <summary>
        ///     Notification function for when a PhysicalDisk is added.
        /// </summary>
        /// <param name="disk">The added disk</param>
        public virtual void PhysicalDiskAdded(PhysicalDiskData disk)
        {
            
        }

        /// <summary>
        ///     Notification function for when a PhysicalDisk is removed.
        /// </summary>
        /// <param name="diskId">The removed disk</param>
        public virtual void PhysicalDiskRemoved(string diskId)
        {

        }

        /// <summary>
        ///     Notification function for when a PhysicalDisk is changed.
        /// </summary>
        /// <param name="disk">The changed disk</param>
        public virtual void PhysicalDiskChanged(PhysicalDiskData disk)
        {

        }

        /// <summary>
        ///     Notification function for when a DiskPath is added.
        /// </summary>
        /// <param name="path">The added path</param>
        public virtual void DiskPathAdded(DiskPathData path)
        {

        }

        /// <summary>
        ///     Notification function for when a DiskPath is removed.
        /// </summary>
        /// <param name="pathId">The removed path</param>
        public virtual void DiskPathRemoved(string pathId)
        {

        }

        /// <summary>
        ///     Notification function for when a DiskPath is changed.
        /// </summary>
        /// <param name="path">The changed path</param>
        public virtual void DiskPathChanged(DiskPathData path)
        {

        }

        /// <summary>
        ///     Notification function for when a Shared PhysicalDisk is added.
        /// </summary>
        /// <param name="disk">The added disk</param>
        public virtual void SharedPhysicalDiskAdded(SharedPhysicalDiskData disk)
        {

        }

        /// <summary>
        ///     Notification function for when a Shared PhysicalDisk is removed.
        /// </summary>
        /// <param name="diskId">The removed disk</param>
        public virtual void SharedPhysicalDiskRemoved(string diskId)
        {

        }

        /// <summary>
        ///     Notification function for when a Shared PhysicalDisk is changed.
        /// </summary>
        /// <param name="disk">The changed disk</param>
        public virtual void SharedPhysicalDiskChanged(SharedPhysicalDiskData disk)
        {

        }
        
        #endregion

        #region ILogicalDiskServiceCallback Members

        /// <summary>
        ///     Notification function for when a Logical Disk is added.
        /// </summary>
        /// <param name="logicaldisk">The added logical disk</param>
        public virtual void LogicalDiskAdded(LogicalDiskData logicaldisk)
        {

        }

        /// <summary>
        ///     Notification function for when a Logical Disk is removed.
        /// </summary>
        /// <param name="logicalDiskId">The removed logical disk</param>
        public virtual void LogicalDiskRemoved(string logicalDiskId)
        {

        }

        /// <summary>
        ///     Notification function for when a Logical Disk is changed.
        /// </summary>
        /// <param name="disk">The changed logical disk</param>
        public virtual void LogicalDiskChanged(LogicalDiskData disk)
        {

        }

        #endregion

        #region IDiskPoolServiceCallback Members

        /// <summary>
        ///     Notification function for when a DiskPool is added.
        /// </summary>
        /// <param name="pool">The added pool</param>
        public virtual void DiskPoolAdded(DiskPoolData pool)
        {
            
        }

        /// <summary>
        ///     Notification function for when a DiskPool is removed.
        /// </summary>
        /// <param name="poolId">The removed pool</param>
        public virtual void DiskPoolRemoved(string poolId)
        {

        }

        /// <summary>
        ///     Notification function for when a DiskPool is changed.
        /// </summary>
        /// <param name="pool">The changed pool</param>
        public virtual void DiskPoolChanged(DiskPoolData pool)
        {

        }

        /// <summary>
        ///     Notification function for when a SharedDiskPool is added.
        /// </summary>
        /// <param name="sharedPool">The added shared pool</param>
        public virtual void SharedDiskPoolAdded(SharedDiskPoolData sharedPool)
        {

        }

        /// <summary>
        ///     Notification function for when a SharedDiskPool is removed.
        /// </summary>
        /// <param name="sharedPoolId">The removed shared pool</param>
        public virtual void SharedDiskPoolRemoved(string sharedPoolId)
        {

        }

        /// <summary>
        ///     Notification function for when a SharedDiskPool is changed.
        /// </summary>
        /// <param name="sharedPool">The changed shared pool</param>
        public virtual void SharedDiskPoolChanged(SharedDiskPoolData sharedPool)
        {

        }

        /// <summary>
        ///     Notification function for when a PoolMember is added.
        /// </summary>
        /// <param name="relation">The added relation</param>
        public virtual void PoolMemberAdded(PoolMemberData relation)
        {

        }

        /// <summary>
        ///     Notification function for when a PoolMember is removed.
        /// </summary>
        /// <param name="relationId">The removed relation ID</param>
        public virtual void PoolMemberRemoved(string relationId)
        {

        }

        /// <summary>
        ///     Notification function for when a PoolMember is changed.
        /// </summary>
        /// <param name="relation">The changed member</param>
        public virtual void PoolMemberChanged(PoolMemberData relation)
        {

        }

        /// <summary>
        ///     Notification function for when a DVA disk pool is added.
        /// </summary>
        /// <param name="pool">The added pool</param>
        public virtual void DvaPoolAdded(DvaPoolData pool)
        {

        }

        /// <summary>
        ///     Notification function for when a DVA disk pool is removed.
        /// </summary>
        /// <param name="poolId">The removed pool ID</param>
        public virtual void DvaPoolRemoved(string poolId)
        {

        }

        /// <summary>
        ///     Notification function for when a DVA disk pool is changed.
        /// </summary>
        /// <param name="pool">The changed disk pool</param>
        public virtual void DvaPoolChanged(DvaPoolData pool)
        {

        }

        /// <summary>
        ///     Notification function for when a disk is added to a DVA disk pool.
        /// </summary>
        /// <param name="disk">The added disk</param>
        public virtual void DvaPoolDiskAdded(DvaPoolDiskData disk)
        {

        }

        /// <summary>
        ///     Notification function for when a disk is removed from a DVA disk pool.
        /// </summary>
        /// <param name="diskId">The removed disk ID</param>
        public virtual void DvaPoolDiskRemoved(string diskId)
        {

        }

        /// <summary>
        ///     Notification function for when a disk in a DVA disk pool is changed.
        /// </summary>
        /// <param name="disk">The changed disk</param>
        public virtual void DvaPoolDiskChanged(DvaPoolDiskData disk)
        {

        }

        /// <summary>
        ///     Notification function for when a device is added to a DVA disk pool.
        /// </summary>
        /// <param name="device">The added device</param>
        public virtual void DvaPoolDeviceAdded(DvaPoolDeviceData device)
        {

        }

        /// <summary>
        ///     Notification function for when a device is removed from a DVA disk pool.
        /// </summary>
        /// <param name="deviceId">The removed device ID</param>
        public virtual void DvaPoolDeviceRemoved(string deviceId)
        {

        }

        /// <summary>
        ///     Notification function for when a device in a DVA disk pool is changed.
        /// </summary>
        /// <param name="device">The changed device</param>
        public virtual void DvaPoolDeviceChanged(DvaPoolDeviceData device)
        {

        }

        /// <summary>
        ///     Notification function for when a volume is added to a DVA disk pool.
        /// </summary>
        /// <param name="vol">The added volume</param>
        public virtual void DvaPoolVolAdded(DvaPoolVolData vol)
        {

        }

        /// <summary>
        ///     Notification function for when a volume is removed from a DVA disk pool.
        /// </summary>
        /// <param name="volId">The removed volume ID</param>
        public virtual void DvaPoolVolRemoved(string volId)
        {

        }

        /// <summary>
        ///     Notification function for when a volume in a DVA disk pool is changed.
        /// </summary>
        /// <param name="vol">The changed volume</param>
        public virtual void DvaPoolVolChanged(DvaPoolVolData vol)
        {

        }

        #endregion

        #region IMonitorServiceCallback Members


        /// <summary>
        ///     Notification function for when a Monitor is added.
        /// </summary>
        /// <param name="monitor">The added Monitor</param>
        public virtual void MonitorAdded(MonitorData monitor)
        {
            
        }

        /// <summary>
        ///     Notification function for when a Monitor is removed.
        /// </summary>
        /// <param name="monitorId">The removed Monitor</param>
        public virtual void MonitorRemoved(string monitorId)
        {

        }

        /// <summary>
        ///     Notification function for when a Monitor is changed.
        /// </summary>
        /// <param name="monitor">The changed Monitor</param>
        public virtual void MonitorChanged(MonitorData monitor)
        {

        }

        /// <summary>
        ///     Notification function for when a Monitor Template is added.
        /// </summary>
        /// <param name="template">The added template</param>
        public virtual void TemplateAdded(MonitorTemplateData template)
        {
            
        }

        /// <summary>
        ///     Notification function for when a Monitor Template is removed.
        /// </summary>
        /// <param name="templateId">The removed template</param>
        public virtual void TemplateRemoved(string templateId)
        {

        }

        /// <summary>
        ///     Notification function for when a Monitor Template is changed.
        /// </summary>
        /// <param name="template">The changed template</param>
        public virtual void TemplateChanged(MonitorTemplateData template)
        {

        }

        #endregion

        #region ILogServiceCallback Members

        /// <summary>
        ///     Notification function for when new log messages have been logged. 
        /// </summary>
        public virtual void NewMessagesLogged(LogMessage[] messages)
        {
            
        }

        /// <summary>
        ///     Notification function for when log messages have been acknowledged. 
        /// </summary>
        public virtual void NewMessagesAcknowledged()
        {

        }

        #endregion

        #region IPerformanceRecordingServiceCallback Members

        /// <summary>
        ///     Notification function for when data for a session has been added. 
        /// </summary>
        public virtual void RecordingSessionDataAdded(PerformanceRecordingSessionData sessionData)
        {
            
        }

        /// <summary>
        ///     Notification function for when data for a session has been removed. 
        /// </summary>
        public virtual void RecordingSessionDataRemoved(string sessionId)
        {

        }

        /// <summary>
        ///     Notification function for when data for a session has been changed. 
        /// </summary>
        public virtual void RecordingSessionDataChanged(PerformanceRecordingSessionData sessionData)
        {

        }

        /// <summary>
        ///     Notification function for when data for an endpoint has been added. 
        /// </summary>
        public virtual void RecordingEndpointAdded(RecordingEndpointData recordingEndpointData)
        {

        }

        /// <summary>
        ///     Notification function for when data for an endpoint has been removed. 
        /// </summary>
        public virtual void RecordingEndpointRemoved(string recordingEndpointId)
        {

        }

        /// <summary>
        ///     Notification function for when data for an endpoint has been changed. 
        /// </summary>
        public virtual void RecordingEndpointChanged(RecordingEndpointData recordingEndpointData)
        {

        }

        /// <summary>
        ///     Notification function for when the endpoints demands a change of the datastore endpoint. 
        /// </summary>
        [Obsolete]
        public virtual void DataStoreEndpointChanged(DataStoreEndpointData dataStoreEndpointData)
        {

        }

        /// <summary>
        ///     Notification function for when performance instance data was changed. 
        /// </summary>
        public virtual void PerformanceInstanceDataChanged(string endpointId, PerformanceInstanceData[] instances)
        {

        }

        /// <summary>
        ///     Notification function for when performance instance data was removed. 
        /// </summary>
        public virtual void PerformanceInstanceDataRemoved(string endpointId, string[] instances)
        {

        }

        /// <summary>
        ///     Notification function for when performance recording statistics were changed. 
        /// </summary>
        public virtual void RecordingStatisticsChanged(PerfRecordingStatisticsData statistics)
        {

        }

        #endregion

        #region IDiagnosticServicesCallback Members

        /// <summary>
        ///     Notification function for when an operation has been changed
        /// </summary>
        public virtual void OperationStateChanged(OperationData operation)
        {
            
        }

        /// <summary>
        ///     Notification function for when an operation has been removed
        /// </summary>
        public virtual void OperationRemoved(string operationId)
        {

        }

        #endregion

        #region Client Service

        /// <summary>
        ///     Notification function for when a host group is added.
        /// </summary>
        public virtual void HostGroupAdded(HostGroupData group)
        {

        }

        /// <summary>
        ///     Notification function for when a host group is removed.
        /// </summary>
        public virtual void HostGroupRemoved(string groupId)
        {

        }

        /// <summary>
        ///     Notification function for when a host group is changed.
        /// </summary>
        public virtual void HostGroupChanged(HostGroupData group)
        {

        }

        /// <summary>
        ///     Notification function for when a client host is added.
        /// </summary>
        public virtual void ClientHostAdded(ClientHostData host)
        {

        }

        /// <summary>
        ///     Notification function for when a client host is removed.
        /// </summary>
        public virtual void ClientHostRemoved(string clientId)
        {

        }

        /// <summary>
        ///     Notification function for when a vim connector is added.
        /// </summary>
        public virtual void VimConnectorAdded(VimConnectorData connector)
        {

        }

        /// <summary>
        ///     Notification function for when a vim connector is removed.
        /// </summary>
        public virtual void VimConnectorRemoved(string connectorId)
        {

        }

        /// <summary>
        ///     Notification function for when a vim connector is changed.
        /// </summary>
        public virtual void VimConnectorChanged(VimConnectorData connector)
        {

        }

        /// <summary>
        ///     Notification function for when a vim datacenter is added.
        /// </summary>
        public virtual void VimDatacenterAdded(VimDatacenterData datacenter)
        {

        }

        /// <summary>
        ///     Notification function for when a vim datacenter is removed.
        /// </summary>
        public virtual void VimDatacenterRemoved(string datacenterId)
        {

        }

        /// <summary>
        ///     Notification function for when a vim datacenter is changed.
        /// </summary>
        public virtual void VimDatacenterChanged(VimDatacenterData datacenter)
        {

        }

        /// <summary>
        ///     Notification function for when a vim cluster is added.
        /// </summary>
        public virtual void VimClusterAdded(VimClusterData cluster)
        {

        }

        /// <summary>
        ///     Notification function for when a vim cluster is removed.
        /// </summary>
        public virtual void VimClusterRemoved(string clusterId)
        {

        }

        /// <summary>
        ///     Notification function for when a vim cluster is changed.
        /// </summary>
        public virtual void VimClusterChanged(VimClusterData cluster)
        {

        }

        /// <summary>
        ///     Notification function for when a vim datastore is added.
        /// </summary>
        public virtual void VimDatastoreAdded(VimDatastoreData datastore)
        {

        }

        /// <summary>
        ///     Notification function for when a vim datastore is removed.
        /// </summary>
        public virtual void VimDatastoreRemoved(string datastoreId)
        {

        }

        /// <summary>
        ///     Notification function for when a vim datastore is changed.
        /// </summary>
        public virtual void VimDatastoreChanged(VimDatastoreData datastore)
        {

        }

        /// <summary>
        ///     Notification function for when a client host is changed.
        /// </summary>
        public virtual void ClientHostChanged(ClientHostData host)
        {

        }

        /// <summary>
        ///     Notification function for when a server host is added.
        /// </summary>
        public virtual void ServerHostAdded(ServerHostData host)
        {

        }

        /// <summary>
        ///     Notification function for when a server host is removed.
        /// </summary>
        public virtual void ServerHostRemoved(string serverId)
        {

        }

        /// <summary>
        ///     Notification function for when a server host is changed.
        /// </summary>
        public virtual void ServerHostChanged(ServerHostData host)
        {

        }

        /// <summary>
        ///     Notification function for when a server host group is added.
        /// </summary>
        public virtual void ServerHostGroupAdded(ServerHostGroupData hostGroup)
        {

        }

        /// <summary>
        ///     Notification function for when a server host group is removed.
        /// </summary>
        public virtual void ServerHostGroupRemoved(string groupId)
        {

        }

        /// <summary>
        ///     Notification function for when a server host group is changed.
        /// </summary>
        public virtual void ServerHostGroupChanged(ServerHostGroupData hostGroup)
        {

        }

        /// <summary>
        ///     Notification function for when a partnership is added.
        /// </summary>
        public virtual void PartnershipAdded(PartnershipData partnership)
        {

        }

        /// <summary>
        ///     Notification function for when a partnership is removed.
        /// </summary>
        public virtual void PartnershipRemoved(string partnershipId)
        {

        }

        /// <summary>
        ///     Notification function for when a partnership is changed.
        /// </summary>
        public virtual void PartnershipChanged(PartnershipData partnership)
        {

        }

        /// <summary>
        ///     Notification function for when a client server relation is added.
        /// </summary>
        public virtual void ClientServerRelationAdded(ClientServerRelationData relation)
        {

        }

        /// <summary>
        ///     Notification function for when a client server relation is removed.
        /// </summary>
        public virtual void ClientServerRelationRemoved(string relationId)
        {

        }

        /// <summary>
        ///     Notification function for when a client server relation is changed.
        /// </summary>
        public virtual void ClientServerRelationChanged(ClientServerRelationData relation)
        {

        }

        /// <summary>
        ///     Notification function for when a server locality is added.
        /// </summary>
        public virtual void ServerLocalityAdded(ServerLocalityData locality)
        {

        }

        /// <summary>
        ///     Notification function for when a server locality is removed.
        /// </summary>
        public virtual void ServerLocalityRemoved(string localityId)
        {

        }

        /// <summary>
        ///     Notification function for when a server locality is changed.
        /// </summary>
        public virtual void ServerLocalityChanged(ServerLocalityData locality)
        {

        }

        #endregion

        #region IConfigurationServiceCallback Members

        /// <summary>
        ///     Event that is raised when the configuration changes.
        /// </summary>
        public event Action ConfigChanged;

        /// <summary>
        ///     Notification function for when the configuration has been reset. 
        /// </summary>
        public virtual void ConfigurationReset(ConfigurationData config)
        {
            // A reset and a change raise the same parameterless event. Subscribers cannot tell
            // them apart and do not receive the ConfigurationData. A subclass that needs the data
            // has to override this method.
            ConfigChanged.Raise();
        }

        /// <summary>
        ///     Notification function for when the configuration has been changed. 
        /// </summary>
        public virtual void ConfigurationChanged(ConfigurationData config)
        {
            // Raises the same event as ConfigurationReset. Keep the two in step if either one
            // changes.
            ConfigChanged.Raise();
        }

        #endregion

        #region INodeServiceCallback Members

        /// <summary>
        ///     Notification function for when a node has been added to the region.
        /// </summary>
        public virtual void NodeAdded(RegionNodeData node)
        {
            
        }

        /// <summary>
        ///     Notification function for when a node has been removed from the region.
        /// </summary>
        public virtual void NodeRemoved(string nodeId)
        {

        }

        /// <summary>
        ///     Notification function for when a node has connected to the region.
        /// </summary>
        public virtual void NodeConnected(RegionNodeData node)
        {

        }

        /// <summary>
        ///     Notification function for when a node has disconnected from the region.
        /// </summary>
        public virtual void NodeDisconnected(RegionNodeData node)
        {

        }

        #endregion

        #region IReplicationServicesCallback Members

        /// <summary>
        ///     Notification function for when a local mirror was added. 
        /// </summary>
        [Obsolete]
        public virtual void MirrorAdded(MirrorData mirror)
        {

        }

        /// <summary>
        ///     Notification function for when a local mirror was removed. 
        /// </summary>
        [Obsolete]
        public virtual void MirrorRemoved(string mirrorId)
        {

        }

        /// <summary>
        ///     Notification function for when a local mirror was changed. 
        /// </summary>
        [Obsolete]
        public virtual void MirrorChanged(MirrorData mirror)
        {

        }

        /// <summary>
        ///     Notification function for when a mirror relation gets added. 
        /// </summary>
        public virtual void MirrorRelationAdded(MirrorRelationData mirrorRelation)
        {

        }

        /// <summary>
        ///     Notification function for when a mirror relation gets removed. 
        /// </summary>
        public virtual void MirrorRelationRemoved(string mirrorRelationId)
        {

        }

        /// <summary>
        ///     Notification function for when a mirror relation gets changed. 
        /// </summary>
        public virtual void MirrorRelationChanged(MirrorRelationData mirrorRelation)
        {

        }

        /// <summary>
        ///     Notification function for when a local async replication was added. 
        /// </summary>
        public virtual void ReplicationAdded(AsyncReplicationData replication)
        {

        }

        /// <summary>
        ///     Notification function for when a local async replication was removed. 
        /// </summary>
        public virtual void ReplicationRemoved(string replicationId)
        {

        }

        /// <summary>
        ///     Notification function for when a local async replication was changed. 
        /// </summary>
        public virtual void ReplicationChanged(AsyncReplicationData replication)
        {

        }

        /// <summary>
        ///     Notification function for when a checksum transfer of a replication has been requested. 
        /// </summary>
        public virtual void ChecksumTransferRequested(AsyncReplicationData replication)
        {

        }

        #endregion

        #region ISnapshotServicesCallback Members

        /// <summary>
        ///     Notification function for when a snapshot is added.
        /// </summary>
        public virtual void SnapshotAdded(SnapshotData snapshot)
        {

        }

        /// <summary>
        ///     Notification function for when a snapshot is removed.
        /// </summary>
        public virtual void SnapshotRemoved(string snapshotId)
        {

        }

        /// <summary>
        ///     Notification function for when a snapshot is changed.
        /// </summary>
        public virtual void SnapshotChanged(SnapshotData snapshot)
        {

        }

        /// <summary>
        ///     Notification function for when a snapshot group gets changed.
        /// </summary>
        public virtual void SnapshotGroupChanged(SnapshotGroupData snapshotGroup)
        {

        }

        #endregion

        #region Rollback Service

        /// <summary>
        ///     Notification function for when a rollback is added.
        /// </summary>
        public virtual void RollbackAdded(RollbackData rollback)
        {

        }

        /// <summary>
        ///     Notification function for when a rollback is removed.
        /// </summary>
        public virtual void RollbackRemoved(string rollbackId)
        {

        }

        /// <summary>
        ///     Notification function for when a rollback is changed.
        /// </summary>
        public virtual void RollbackChanged(RollbackData rollback)
        {

        }

        #endregion

        #region Security Service

        /// <summary>
        ///     Notification function for when a user is added.
        /// </summary>
        public virtual void UserAdded(UserData user)
        {

        }

        /// <summary>
        ///     Notification function for when a user is removed.
        /// </summary>
        public virtual void UserRemoved(string userId)
        {

        }

        /// <summary>
        ///     Notification function for when a user is changed.
        /// </summary>
        public virtual void UserChanged(UserData user)
        {

        }

        /// <summary>
        ///     Notification function for when a role is added.
        /// </summary>
        public virtual void RoleAdded(RoleData role)
        {

        }

        /// <summary>
        ///     Notification function for when a role is removed.
        /// </summary>
        public virtual void RoleRemoved(string roleId)
        {

        }

        /// <summary>
        ///     Notification function for when a role is changed.
        /// </summary>
        public virtual void RoleChanged(RoleData role)
        {

        }

        /// <summary>
        ///     Notification function for when ownership display names are added.
        /// </summary>
        public virtual void OwnershipAdded(OwnershipData ownership)
        {

        }

        /// <summary>
        ///     Notification function for when ownership display names are removed.
        /// </summary>
        public virtual void OwnershipRemoved(string ownershipId)
        {

        }

        /// <summary>
        ///     Notification function for when ownership display names are changed.
        /// </summary>
        public virtual void OwnershipChanged(OwnershipData ownership)
        {

        }

        /// <summary>
        ///     Notification function for when a user-role relation is added.
        /// </summary>
        public virtual void UserRoleRelationAdded(UserRoleRelationData relation)
        {

        }

        /// <summary>
        ///     Notification function for when a user-role relation is removed.
        /// </summary>
        public virtual void UserRoleRelationRemoved(string relationId)
        {

        }

        /// <summary>
        ///     Notification function for when a user-role relation is changed.
        /// </summary>
        public virtual void UserRoleRelationChanged(UserRoleRelationData relation)
        {

        }

        #endregion

        #region KMIP Service

        /// <summary>
        ///     Notification function for when a KMIP endpoint is added.
        /// </summary>
        public virtual void KmipEndpointAdded(KmipEndpointData endpoint)
        {

        }

        /// <summary>
        ///     Notification function for when a KMIP endpoint is removed.
        /// </summary>
        public virtual void KmipEndpointRemoved(string endpointId)
        {

        }

        /// <summary>
        ///     Notification function for when a KMIP endpoint is changed.
        /// </summary>
        public virtual void KmipEndpointChanged(KmipEndpointData endpoint)
        {

        }

        #endregion

        #region Task Service

        /// <summary>
        ///     Notification function for when a task is added.
        /// </summary>
        public virtual void TaskAdded(TaskData task)
        {

        }

        /// <summary>
        ///     Notification function for when a task is removed.
        /// </summary>
        public virtual void TaskRemoved(string taskId)
        {

        }

        /// <summary>
        ///     Notification function for when a task is changed.
        /// </summary>
        public virtual void TaskChanged(TaskData task)
        {

        }

        /// <summary>
        ///     Notification function for when a task action is added.
        /// </summary>
        public virtual void ActionAdded(TaskActionData action)
        {

        }

        /// <summary>
        ///     Notification function for when a task action is removed.
        /// </summary>
        public virtual void ActionRemoved(string actionId)
        {

        }

        /// <summary>
        ///     Notification function for when a task action is changed.
        /// </summary>
        public virtual void ActionChanged(TaskActionData action)
        {

        }

        /// <summary>
        ///     Notification function for when a task trigger is added.
        /// </summary>
        public virtual void TriggerAdded(TaskTriggerData trigger)
        {

        }

        /// <summary>
        ///     Notification function for when a task trigger is removed.
        /// </summary>
        public virtual void TriggerRemoved(string triggerId)
        {

        }

        /// <summary>
        ///     Notification function for when a task trigger is changed.
        /// </summary>
        public virtual void TriggerChanged(TaskTriggerData trigger)
        {

        }

        #endregion

        #region ITransportServices Members

        /// <summary>
        ///     Notification function for when a port is added.
        /// </summary>
        public virtual void PortAdded(ScsiPortData port)
        {

        }

        /// <summary>
        ///     Notification function for when a port is removed.
        /// </summary>
        public virtual void PortRemoved(string portId)
        {

        }

        /// <summary>
        ///     Notification function for when a port is changed.
        /// </summary>
        public virtual void PortChanged(ScsiPortData port)
        {

        }

        /// <summary>
        ///     Notification function for when a port connection is added.
        /// </summary>
        public virtual void ConnectionAdded(PortConnectionData con)
        {

        }

        /// <summary>
        ///     Notification function for when a port connection is removed.
        /// </summary>
        public virtual void ConnectionRemoved(string connId)
        {

        }

        /// <summary>
        ///     Notification function for when a port connection is changed.
        /// </summary>
        public virtual void ConnectionChanged(PortConnectionData con)
        {

        }

        /// <summary>
        ///     Notification function for when a session is added.
        /// </summary>
        public virtual void iScsiSessionAdded(iScsiSessionData session)
        {

        }

        /// <summary>
        ///     Notification function for when a session is removed.
        /// </summary>
        public virtual void iScsiSessionRemoved(string sessionId)
        {

        }

        /// <summary>
        ///     Notification function for when a session is changed.
        /// </summary>
        public virtual void iScsiSessionChanged(iScsiSessionData session)
        {

        }

        /// <summary>
        ///     Notification function for when a target is added.
        /// </summary>
        public void iScsiTargetAdded(iScsiTargetData target)
        {

        }

        /// <summary>
        ///     Notification function for when a target is removed.
        /// </summary>
        public void iScsiTargetRemoved(string targetId)
        {

        }

        /// <summary>
        ///     Notification function for when a target is changed.
        /// </summary>
        public void iScsiTargetChanged(iScsiTargetData target)
        {

        }

        #endregion

        #region IVirtualizationServices Members

        /// <summary>
        ///     Notification function for when a logical unit is added.
        /// </summary>
        public virtual void LogicalUnitAdded(VirtualLogicalUnitData logicalUnit)
        {

        }

        /// <summary>
        ///     Notification function for when a logical unit is removed.
        /// </summary>
        public virtual void LogicalUnitRemoved(string logicalUnitId)
        {

        }

        /// <summary>
        ///     Notification function for when a logical unit is changed.
        /// </summary>
        public virtual void LogicalUnitChanged(VirtualLogicalUnitData logicalUnit)
        {

        }

        /// <summary>
        ///     Notification function for when a target device is added.
        /// </summary>
        public virtual void TargetDeviceAdded(VirtualTargetDeviceData targetDevice)
        {

        }

        /// <summary>
        ///     Notification function for when a target device is removed.
        /// </summary>
        public virtual void TargetDeviceRemoved(string targetDeviceId)
        {

        }

        /// <summary>
        ///     Notification function for when a target device is changed.
        /// </summary>
        public virtual void TargetDeviceChanged(VirtualTargetDeviceData targetDevice)
        {

        }

        /// <summary>
        ///     Notification function for when a target domain is added.
        /// </summary>
        public virtual void TargetDomainAdded(VirtualTargetDomainData targetDomain)
        {

        }

        /// <summary>
        ///     Notification function for when a target domain is removed.
        /// </summary>
        public virtual void TargetDomainRemoved(string targetDomainId)
        {

        }

        /// <summary>
        ///     Notification function for when a target domain is changed.
        /// </summary>
        public virtual void TargetDomainChanged(VirtualTargetDomainData targetDomain)
        {

        }

        /// <summary>
        ///     Notification function for when a vvol binding is added.
        /// </summary>
        public virtual void VvolBindingAdded(VVOLBindingData binding)
        {

        }

        /// <summary>
        ///     Notification function for when a vvol binding is removed.
        /// </summary>
        public virtual void VvolBindingRemoved(VVOLBindingData binding)
        {

        }

        /// <summary>
        ///     Notification function for when a vvol binding is changed.
        /// </summary>
        public virtual void VvolBindingChanged(VVOLBindingData binding)
        {

        }

        #endregion

        #region Virtual Disk Service

        /// <summary>
        ///     Notification function for when a storage profile is added.
        /// </summary>
        public virtual void StorageProfileAdded(StorageProfileData profile)
        {

        }

        /// <summary>
        ///     Notification function for when a storage profile is removed.
        /// </summary>
        public virtual void StorageProfileRemoved(string profileId)
        {

        }

        /// <summary>
        ///     Notification function for when a storage profile is changed.
        /// </summary>
        public virtual void StorageProfileChanged(StorageProfileData profile)
        {

        }

        /// <summary>
        ///     Notification function for when a virtual disk is added.
        /// </summary>
        public virtual void VirtualDiskAdded(VirtualDiskData virtualDisk)
        {

        }

        /// <summary>
        ///     Notification function for when a virtual disk is removed.
        /// </summary>
        public virtual void VirtualDiskRemoved(string virtualDiskId)
        {

        }

        /// <summary>
        ///     Notification function for when a virtual disk is changed.
        /// </summary>
        public virtual void VirtualDiskChanged(VirtualDiskData virtualDisk)
        {

        }

        /// <summary>
        ///     Notification function for when a virtual disk group is added.
        /// </summary>
        public virtual void VirtualDiskGroupAdded(VirtualDiskGroupData virtualDiskGroup)
        {

        }

        /// <summary>
        ///     Notification function for when a virtual disk group is removed.
        /// </summary>
        public virtual void VirtualDiskGroupRemoved(string virtualDiskGroupId)
        {

        }

        /// <summary>
        ///     Notification function for when a virtual disk group is changed.
        /// </summary>
        public virtual void VirtualDiskGroupChanged(VirtualDiskGroupData virtualDiskGroup)
        {

        }

        /// <summary>
        ///     Notification function for when a virtual disk template is added.
        /// </summary>
        public virtual void VirtualDiskTemplateAdded(VirtualDiskTemplateData template)
        {

        }

        /// <summary>
        ///     Notification function for when a virtual disk template is removed.
        /// </summary>
        public virtual void VirtualDiskTemplateRemoved(string templateId)
        {

        }

        /// <summary>
        ///     Notification function for when a virtual disk template is changed.
        /// </summary>
        public virtual void VirtualDiskTemplateChanged(VirtualDiskTemplateData template)
        {

        }

        /// <summary>
        ///     Notification function for when a witness is added.
        /// </summary>
        public virtual void WitnessAdded(WitnessData witness)
        {

        }

        /// <summary>
        ///     Notification function for when a witness is removed.
        /// </summary>
        public virtual void WitnessRemoved(string witnessId)
        {

        }

        /// <summary>
        ///     Notification function for when a witness is changed.
        /// </summary>
        public virtual void WitnessChanged(WitnessData witness)
        {

        }

		#endregion
    }

    /// <summary>
    /// Builds a service agent and its proxy and wires them to each other.
    /// </summary>
    public static class ServiceProxyUtilities
    {
        /// <summary>
        /// The order matters. The agent is created first because its Connector is handed to the
        /// proxy. The proxy is built through the parameterless constructor, which passes a null
        /// connector, so the connector is attached afterwards. Init runs last, once the proxy
        /// already holds that connector.
        /// </summary>
        public static IBaseServiceAgent<TProxy> CreateServiceAgent<TProxy>(System.ServiceModel.Description.IEndpointBehavior endpointBehavior) where TProxy : BaseStorageServicesProxy, new()
        {
            // endpointBehavior may be null; the overload below always passes null.
            var serviceAgent = new BaseServiceAgent<TProxy>(endpointBehavior);
            var proxy = new TProxy();
            proxy.SetConnector(serviceAgent.Connector);
            serviceAgent.Init(proxy);
            return serviceAgent;
        }

        public static IBaseServiceAgent<TProxy> CreateServiceAgent<TProxy>() where TProxy : BaseStorageServicesProxy, new()
        {
            // Overload for callers that have no endpoint behavior to add.
            return CreateServiceAgent<TProxy>(null);
        }
    }
 }
