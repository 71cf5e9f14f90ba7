// Stand-in for the storage controller product's EvveVex.Executive library, which can't be had here:
// the helpers the client calls (events, bindings, addresses, versions, subscriber context).
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace EvveVex.Executive {
    public static class EventHandlerExtender {
        public static void Raise( this EventHandler handler, object sender, EventArgs e ) {
            if ( handler != null ) handler( sender, e );
        }

        public static void Raise <T>( this EventHandler <T> handler, object sender, T e ) {
            if ( handler != null ) handler( sender, e );
        }

        public static void Raise( this Action handler ) {
            if ( handler != null ) handler();
        }

        public static void Raise <T1, T2, T3>( this Action <T1, T2, T3> handler, T1 arg1, T2 arg2, T3 arg3 ) {
            if ( handler != null ) handler( arg1, arg2, arg3 );
        }
    }

    public static class PublicServiceBindings {
        public static readonly NetTcpBinding NetTcp = new NetTcpBinding( SecurityMode.None );

        // Custom (user name) authentication is not rebuilt: a binding of its own, without security.
        public static readonly NetTcpBinding CustomAuthNetTcp = new NetTcpBinding( SecurityMode.None );
    }

    public static class PublicServiceAddress {
        public const int DefaultPort = 3794;

        public static Uri GetTcpAddressEx <TService>( Binding binding, string hostAddress, bool legacyAddress ) {
            var endPoint = ParseEndPoint( hostAddress );
            return new Uri( string.Format( "{0}://{1}:{2}/{3}", binding.Scheme, endPoint.Host, endPoint.Port, GetPath <TService>( legacyAddress ) ) );
        }

        public static Uri GetNamedPipeAddressEx <TService>( string hostAddress, bool legacyAddress ) {
            return new Uri( string.Format( "net.pipe://{0}/{1}", ParseEndPoint( hostAddress ).Host, GetPath <TService>( legacyAddress ) ) );
        }

        private static DnsEndPoint ParseEndPoint( string hostAddress ) {
            DnsEndPoint endPoint;
            if ( !hostAddress.TryParseEndPoint( out endPoint ) ) throw new ArgumentException( "Not a host[:port] address: " + hostAddress );
            return endPoint;
        }

        // Sync and async twins carry the same contract name, so they share one address.
        private static string GetPath <TService>( bool legacyAddress ) {
            var contract = (ServiceContractAttribute)Attribute.GetCustomAttribute( typeof( TService ), typeof( ServiceContractAttribute ), false );
            var name = contract != null && contract.Name != null ? contract.Name : typeof( TService ).Name;
            return legacyAddress ? name : "EvveVex/" + name;
        }
    }

    public static class Versioning {
        /// <summary>The contract version this client is built for.</summary>
        public static readonly ContractVersionData ContractVersion = new ContractVersionData { Major = 2, Minor = 1 };

        public static bool EnsureVersionCompatibility( VersionData version, out string error ) {
            var server = version.ContractVersion ?? ContractVersionData.None;
            error = null;
            if ( server.Major == ContractVersion.Major && server.Minor >= ContractVersion.Minor ) return true;
            error = string.Format( "The controller's contract version {0} is not supported: this client needs version {1}.", server, ContractVersion );
            return false;
        }
    }

    /// <summary>Carries the subscriber's name in a header of the outgoing Subscribe call.</summary>
    public class SubscriberContext {
        private const string HEADER_NAME = "Subscriber";
        private const string HEADER_NAMESPACE = "urn:EvveVex.Executive";

        public SubscriberContext( string name ) { Name = name; }

        public string Name { get; private set; }

        public static SubscriberContext Current {
            get {
                var context = OperationContext.Current;
                var index = context == null ? -1 : context.IncomingMessageHeaders.FindHeader( HEADER_NAME, HEADER_NAMESPACE );
                return index < 0 ? null : new SubscriberContext( context.IncomingMessageHeaders.GetHeader <string>( index ) );
            }
            set {
                OperationContext.Current.OutgoingMessageHeaders.Add( MessageHeader.CreateHeader( HEADER_NAME, HEADER_NAMESPACE, value.Name ) );
            }
        }
    }

    public static class Extensions {
        /// <summary>The version of a callback contract: the number of notifications it declares.</summary>
        public static int GetCallbackVersion( this Type callbackContract ) {
            return callbackContract.GetMethods().Count( m => m.IsDefined( typeof( OperationContractAttribute ), false ) );
        }

        /// <summary>Parses "host[:port]"; the port defaults to <see cref="PublicServiceAddress.DefaultPort"/>.</summary>
        public static bool TryParseEndPoint( this string address, out DnsEndPoint endPoint ) {
            endPoint = null;
            var parts = ( address ?? string.Empty ).Trim().Split( ':' );
            var port = PublicServiceAddress.DefaultPort;
            if ( parts.Length > 2 || parts[0].Length == 0 ) return false;
            if ( parts.Length == 2 && ( !int.TryParse( parts[1], out port ) || port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort ) ) return false;
            endPoint = new DnsEndPoint( parts[0], port );
            return true;
        }

        public static bool IsLocal( this DnsEndPoint endPoint ) {
            IPAddress address;
            return string.Equals( endPoint.Host, "localhost", StringComparison.OrdinalIgnoreCase )
                   || string.Equals( endPoint.Host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase )
                   || string.Equals( endPoint.Host, Environment.MachineName, StringComparison.OrdinalIgnoreCase )
                   || IPAddress.TryParse( endPoint.Host, out address ) && IPAddress.IsLoopback( address );
        }
    }
}
