// Stand-in for the storage controller product's EvveVex.Executive library, which can't be had here:
// the data contracts that the services and notifications carry, with only the members the client reads.
using System.Runtime.Serialization;

[assembly: ContractNamespace( "urn:EvveVex.Executive", ClrNamespace = "EvveVex.Executive" )]

namespace EvveVex.Executive {
    [DataContract]
    public class VersionData {
        [DataMember] public ContractVersionData ContractVersion { get; set; }
    }

    [DataContract]
    public class ContractVersionData {
        public static readonly ContractVersionData None = new ContractVersionData();

        [DataMember] public int Major { get; set; }
        [DataMember] public int Minor { get; set; }

        public override string ToString() { return Major + "." + Minor; }
    }

    public enum DiagnosticOpcode { Echo, Reverse }

    /// <summary>The object a notification is about, known by its id.</summary>
    [DataContract]
    public class NotificationData {
        [DataMember] public string Id { get; set; }
    }

    [DataContract]
    public class RegionNodeData : NotificationData {
        [DataMember] public string HostAddress { get; set; }
        [DataMember] public bool Connected { get; set; }
    }

    [DataContract] public class ConfigurationData : NotificationData {}
    [DataContract] public class AsyncReplicationData : NotificationData {}
    [DataContract] public class ClientHostData : NotificationData {}
    [DataContract] public class ClientServerRelationData : NotificationData {}
    [DataContract] public class DataStoreEndpointData : NotificationData {}
    [DataContract] public class DiskPathData : NotificationData {}
    [DataContract] public class DiskPoolData : NotificationData {}
    [DataContract] public class DvaPoolData : NotificationData {}
    [DataContract] public class DvaPoolDeviceData : NotificationData {}
    [DataContract] public class DvaPoolDiskData : NotificationData {}
    [DataContract] public class DvaPoolVolData : NotificationData {}
    [DataContract] public class HostGroupData : NotificationData {}
    [DataContract] public class KmipEndpointData : NotificationData {}
    [DataContract] public class LogMessage : NotificationData {}
    [DataContract] public class LogicalDiskData : NotificationData {}
    [DataContract] public class MirrorData : NotificationData {}
    [DataContract] public class MirrorRelationData : NotificationData {}
    [DataContract] public class MonitorData : NotificationData {}
    [DataContract] public class MonitorTemplateData : NotificationData {}
    [DataContract] public class OperationData : NotificationData {}
    [DataContract] public class OwnershipData : NotificationData {}
    [DataContract] public class PartnershipData : NotificationData {}
    [DataContract] public class PerfRecordingStatisticsData : NotificationData {}
    [DataContract] public class PerformanceInstanceData : NotificationData {}
    [DataContract] public class PerformanceRecordingSessionData : NotificationData {}
    [DataContract] public class PhysicalDiskData : NotificationData {}
    [DataContract] public class PoolMemberData : NotificationData {}
    [DataContract] public class PortConnectionData : NotificationData {}
    [DataContract] public class RecordingEndpointData : NotificationData {}
    [DataContract] public class RoleData : NotificationData {}
    [DataContract] public class RollbackData : NotificationData {}
    [DataContract] public class ScsiPortData : NotificationData {}
    [DataContract] public class ServerHostData : NotificationData {}
    [DataContract] public class ServerHostGroupData : NotificationData {}
    [DataContract] public class ServerLocalityData : NotificationData {}
    [DataContract] public class SharedDiskPoolData : NotificationData {}
    [DataContract] public class SharedPhysicalDiskData : NotificationData {}
    [DataContract] public class SnapshotData : NotificationData {}
    [DataContract] public class SnapshotGroupData : NotificationData {}
    [DataContract] public class StorageProfileData : NotificationData {}
    [DataContract] public class TaskActionData : NotificationData {}
    [DataContract] public class TaskData : NotificationData {}
    [DataContract] public class TaskTriggerData : NotificationData {}
    [DataContract] public class UserData : NotificationData {}
    [DataContract] public class UserRoleRelationData : NotificationData {}
    [DataContract] public class VVOLBindingData : NotificationData {}
    [DataContract] public class VimClusterData : NotificationData {}
    [DataContract] public class VimConnectorData : NotificationData {}
    [DataContract] public class VimDatacenterData : NotificationData {}
    [DataContract] public class VimDatastoreData : NotificationData {}
    [DataContract] public class VirtualDiskData : NotificationData {}
    [DataContract] public class VirtualDiskGroupData : NotificationData {}
    [DataContract] public class VirtualDiskTemplateData : NotificationData {}
    [DataContract] public class VirtualLogicalUnitData : NotificationData {}
    [DataContract] public class VirtualTargetDeviceData : NotificationData {}
    [DataContract] public class VirtualTargetDomainData : NotificationData {}
    [DataContract] public class WitnessData : NotificationData {}
    [DataContract] public class iScsiSessionData : NotificationData {}
    [DataContract] public class iScsiTargetData : NotificationData {}
}
