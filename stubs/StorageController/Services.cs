// Stand-in for the storage controller, which can't be had here: the services one node of the region
// serves, with the sync twins of the client's async contracts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using EvveVex.Executive;

namespace StorageController {
    [ServiceContract( Name = "ExecutiveService", Namespace = "urn:EvveVex.Executive", CallbackContract = typeof( IExecutiveServiceCallback ) )]
    public interface IExecutiveService : IVersionService, ISubscriptionService {
        [OperationContract] string GetControllerAddress();
        [OperationContract] string[] DiagnosticMethod( DiagnosticOpcode opcode, string[] inParams );
        [OperationContract] void SetDiagnosticMode( bool inParam );
    }

    [ServiceContract( Name = "StorageServices", Namespace = "urn:EvveVex.Executive", CallbackContract = typeof( IStorageServicesCallback ) )]
    public interface IStorageServices : IVersionService, ISubscriptionService {}

    /// <summary>The callback channels subscribed to one service of a node.</summary>
    public class Subscribers <TCallback> where TCallback : class {
        private readonly List <TCallback> mChannels = new List <TCallback>();

        public void Add( string service ) {
            var subscriber = SubscriberContext.Current;
            lock ( mChannels ) mChannels.Add( OperationContext.Current.GetCallbackChannel <TCallback>() );
            Console.WriteLine( "{0} subscribed to {1}", subscriber == null ? "A client" : subscriber.Name, service );
        }

        /// <summary>Sends the notification to every subscriber; one whose channel is gone is dropped.</summary>
        public int Push( Action <TCallback> notification ) {
            TCallback[] channels;
            lock ( mChannels ) channels = mChannels.ToArray();
            var delivered = 0;
            foreach ( var channel in channels ) {
                try {
                    if ( ( (ICommunicationObject)channel ).State != CommunicationState.Opened ) throw new CommunicationObjectAbortedException();
                    notification( channel );
                    delivered++;
                }
                catch ( Exception ) {
                    lock ( mChannels ) mChannels.Remove( channel );
                }
            }
            return delivered;
        }
    }

    /// <summary>The executive, region, storage and version services of one node.</summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple )]
    public class NodeServices : IExecutiveService, IRegionServices, IStorageServices {
        private readonly Region mRegion;
        private readonly string mNodeId;

        public NodeServices( Region region, string nodeId ) {
            mRegion = region;
            mNodeId = nodeId;
            Executive = new Subscribers <IExecutiveServiceCallback>();
            RegionServices = new Subscribers <IRegionServicesCallback>();
            Storage = new Subscribers <IStorageServicesCallback>();
        }

        public Subscribers <IExecutiveServiceCallback> Executive { get; private set; }
        public Subscribers <IRegionServicesCallback> RegionServices { get; private set; }
        public Subscribers <IStorageServicesCallback> Storage { get; private set; }

        public VersionData GetVersion() {
            return new VersionData { ContractVersion = mRegion.ContractVersion };
        }

        public void Subscribe( string[] callbacks ) { AddSubscriber(); }

        public void SubscribeAll( int callbackVersion ) { AddSubscriber(); }

        private void AddSubscriber() {
            var contract = OperationContext.Current.EndpointDispatcher.ContractName;
            var service = contract + " of " + mNodeId;
            if ( contract == "ExecutiveService" ) Executive.Add( service );
            else if ( contract == "RegionServices" ) RegionServices.Add( service );
            else Storage.Add( service );
        }

        public string GetControllerAddress() { return mRegion.ControllerAddress; }

        public string[] DiagnosticMethod( DiagnosticOpcode opcode, string[] inParams ) {
            return opcode == DiagnosticOpcode.Reverse ? inParams.Reverse().ToArray() : inParams;
        }

        public void SetDiagnosticMode( bool inParam ) {
            mRegion.DiagnosticMode = inParam;
            Console.WriteLine( "Diagnostic mode {0}", inParam ? "on" : "off" );
        }

        public RegionNodeData[] GetNodes() { return mRegion.GetNodes(); }
    }
}
